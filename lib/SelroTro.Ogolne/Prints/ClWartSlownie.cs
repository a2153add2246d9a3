/*
 * Turns an amount into Polish words. WartoscSlownieWaluta rounds the absolute value and splits it
 * into whole units and grosze. Slownie spells a whole number by cutting it into three-digit
 * groups, Trojka spells one group, and Forma picks the grammatical form of each group's order
 * name.
 */
using System;
using System.Collections.Generic;

namespace SelroTro.Ogolne.Prints
{
    /// <summary>An amount in Polish words, e.g. 1234.5 PLN -> "jeden tysiąc dwieście trzydzieści cztery PLN 50/100".</summary>
    public class ClWartSlownie
    {
        /// <summary>
        /// Index 0 is empty, so a zero digit adds no word once Trojka drops the empty strings.
        /// </summary>
        private static readonly string[] Jednosci = { "", "jeden", "dwa", "trzy", "cztery", "pięć", "sześć", "siedem", "osiem", "dziewięć" };
        private static readonly string[] Nastki = { "dziesięć", "jedenaście", "dwanaście", "trzynaście", "czternaście", "piętnaście", "szesnaście", "siedemnaście", "osiemnaście", "dziewiętnaście" };
        /// <summary>
        /// Indexes 0 and 1 are empty because 10 to 19 are spelled from Nastki instead.
        /// </summary>
        private static readonly string[] Dziesiatki = { "", "", "dwadzieścia", "trzydzieści", "czterdzieści", "pięćdziesiąt", "sześćdziesiąt", "siedemdziesiąt", "osiemdziesiąt", "dziewięćdziesiąt" };
        private static readonly string[] Setki = { "", "sto", "dwieście", "trzysta", "czterysta", "pięćset", "sześćset", "siedemset", "osiemset", "dziewięćset" };
        /// <summary>
        /// Order names indexed [order][form]: form 0 for exactly one, form 1 for endings 2 to 4
        /// outside 12 to 14, form 2 otherwise. Order 0 (units) has no name.
        /// </summary>
        private static readonly string[][] Rzedy =
        {
            new[] { "", "", "" },
            new[] { "tysiąc", "tysiące", "tysięcy" },
            new[] { "milion", "miliony", "milionów" },
            new[] { "miliard", "miliardy", "miliardów" },
        };

        private readonly bool _groszeSlownie;

        /// <param name="groszeSlownie">true: the fraction in words too ("... PLN pięćdziesiąt gr"); false: as "50/100".</param>
        public ClWartSlownie(bool groszeSlownie)
        {
            _groszeSlownie = groszeSlownie;
        }

        public string WartoscSlownieWaluta(decimal wartosc, string waluta)
        {
            string minus = wartosc < 0 ? "minus " : "";
            // Rounding happens before the split. For example, 1234.567 becomes 1234.57, which
            // gives calosc 1234 and grosze 57.
            wartosc = Math.Round(Math.Abs(wartosc), 2, MidpointRounding.AwayFromZero);
            long calosc = (long)Math.Truncate(wartosc);
            int grosze = (int)((wartosc - calosc) * 100);
            string tekst = minus + Slownie(calosc) + " " + waluta;
            // When grosze are spelled out and there are none, Slownie(0) yields "zero", so the
            // text ends in "zero gr".
            return _groszeSlownie ? tekst + " " + Slownie(grosze) + " gr" : tekst + " " + grosze.ToString("00") + "/100";
        }

        public static string Slownie(long liczba)
        {
            if (liczba == 0) return "zero";
            var czesci = new List<string>();
            // Takes the lowest group first, dividing by 1000 on each pass while rzad counts the
            // order.
            for (int rzad = 0; liczba > 0; rzad++, liczba /= 1000)
            {
                int trojka = (int)(liczba % 1000);
                // A zero group adds nothing, so 1000000 gives just "milion".
                if (trojka == 0) continue;
                string slowa = Trojka(trojka);
                if (rzad > 0)
                    slowa = trojka == 1 ? Rzedy[rzad][0] : slowa + " " + Rzedy[rzad][Forma(trojka)];
                // Inserting at the front puts the higher orders first, because they are reached
                // last.
                czesci.Insert(0, slowa);
            }
            return string.Join(" ", czesci);
        }

        private static string Trojka(int n)
        {
            var slowa = new List<string> { Setki[n / 100] };
            int reszta = n % 100;
            if (reszta >= 10 && reszta < 20) slowa.Add(Nastki[reszta - 10]);
            else { slowa.Add(Dziesiatki[reszta / 10]); slowa.Add(Jednosci[reszta % 10]); }
            // Dropping the empty strings leaves 100 as "sto" and 5 as "pięć", with no stray
            // spaces.
            return string.Join(" ", slowa.FindAll(s => s.Length > 0));
        }

        private static int Forma(int n)
        {
            if (n == 1) return 0;
            int j = n % 10, d = n % 100;
            // For example, 22 has j=2 and d=22, which gives form 1 ("tysiące"). For 12, d=12 gives
            // form 2 ("tysięcy"), and 25 also gives form 2.
            return j >= 2 && j <= 4 && (d < 12 || d > 14) ? 1 : 2;
        }
    }
}
