/*
 * Shared fixture for the delivery tests: connection helpers, rebuilding branch 985 and articles, a
 * builder for line records, a helper that takes a delivery to a PZ, and a reader for the last
 * logged error. Branch must run before Article and Received, because articles use VAT rate 985 and
 * the documents use the branch, the register, the supplier, the user and the payment method it
 * creates. Each helper call opens and disposes its own connection.
 */
using System;
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Direct SQL for the deliveries tests' own rows (ids 98500-98899; branch/warehouse 985, numbering register 98500).</summary>
    internal static class Db
    {
        /// <summary>
        /// Branch and warehouse share 985; supplier, user and payment method share 98500.
        /// </summary>
        public const int Filia = 985, Mag = 985, Kontr = 98500, Uzyt = 98500, Plat = 98500;

        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Branch 985 with its main warehouse, a numbering register for the delivery kinds, supplier and user 98500;
        /// the documents and lines of the supplier from earlier runs are removed.</summary>
        public static void Branch()
        {
            // Shared dictionaries (VAT 985, currency 1, the history tables) are inserted only if
            // missing, so existing rows are kept. The history table numbers follow ordinality:
            // POZYCJA 98500, DOKUMENT_MAG 98501, DOKUMENT_SP 98502, and a name already registered
            // is skipped. Register 98500 gets one row per kind, e.g. 'V' with format "V985 {NR}"
            // and counter 0. Deletes run children first: claims before the contractor, sources
            // before lines.
            Exec(@"insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (985, 23, '23%') on conflict do nothing;
                   insert into s_waluta (nr_waluty, symbol, nazwa) values (1, 'PLN', 'Złoty') on conflict do nothing;
                   insert into h_tabele (nr_tabeli, nazwa, h_nazwa) select 98499 + n, t, 'h_zmiany' from unnest(array['POZYCJA', 'DOKUMENT_MAG', 'DOKUMENT_SP']) with ordinality u(t, n)
                       where not exists (select 1 from h_tabele where nazwa = t);
                   delete from s_filia where filia_id = 985; delete from s_magazyn where nr_magazynu = 985;
                   insert into s_filia (filia_id, nazwa, num_id) values (985, 'F985', 98500);
                   insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (985, 'M985', 985, 'T');
                   delete from dokumenty_numeracja where num_id = 98500;
                   insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) select r, r || '985 {NR}', 'N', 0, 98500 from unnest(array['D','P','C','V','?','B','4','I','(','K','Z','W',')','X']) r;
                   delete from s_sposob_platnosci where nr_sposobu_platnosci = 98500;
                   insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, rozliczenia, gotowka) values (98500, 'Przelew 985', 'T', 'N');
                   insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) select '(', 'KOM/{NR}', 'N', 0, 0   -- consignment receipts are numbered in branch 1
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = '(' and num_id in (0, coalesce((select num_id from s_filia where filia_id = 1), 0)));
                   delete from wierzytelnosc where kontr_id = 98500; delete from kontrahent where kontr_id = 98500; insert into kontrahent (kontr_id, skrot, nazwa) values (98500, 'DOST985', 'Dostawca 985');
                   delete from uzytkownik where uzyt_id = 98500; insert into uzytkownik (uzyt_id, login, nazwisko_imie, filia_id) values (98500, 'U985', 'Uzyt 985', 985);
                   delete from pozycja_dostawa_ceny_zbytu where doksp_id in (select doksp_id from dokument_sp where kontr_id = 98500);
                   delete from pozycja_zrodlo where poz_id in (select poz_id from pozycja where kontr_id = 98500 or art_id between 98500 and 98899);
                   delete from pozycja where kontr_id = 98500 or art_id between 98500 and 98899;
                   delete from dokument_sp where kontr_id = 98500; delete from dokument_mag where kontr_id = 98500");
        }

        /// <summary>Fresh article with an empty stock row (mag_id = art id) in warehouse 985.</summary>
        public static void Article(int artId, string prefiks = "D98", decimal stan = 0)
        {
            // The stock row uses the article id as mag_id, and the article uses VAT rate 985 from
            // Branch.
            Exec(@"delete from artykul where art_id = :artId; delete from magazyn where art_id = :artId or mag_id = :artId;
                   insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa, rodzaj, aktywny, nr_stawki_vat) values (:artId, :prefiks, :ind, :pi, 'ART', 'T', 'T', 985);
                   insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity) values (:artId, :artId, 985, :stan)",
                new { artId, prefiks, ind = "I" + artId, pi = prefiks + "I" + artId, stan });
        }

        /// <summary>A delivery line record as the client sends it: "key&lt;=&gt;?|?|price|vat value|vat rate|qty|qty in delivery|prefix|index|reg line|original line".</summary>
        public static string Line(int artId, decimal qty, decimal price, string prefiks = "D98") =>
            FormattableString.Invariant($"<=>0|0|{price}|0|985|{qty}|{qty}|{prefiks}|I{artId}|0|0");
    
        /// <summary>Delivery of the lines received in full on a PZ; returns the PZ id.</summary>
        public static int Received(out int pzd, params string[] lines)
        {
            var sv = new SVDostawa();
            // Creates the PzD for the given lines with supplier, user, branch and payment method
            // from the constants; the new id comes back through pzd.
            pzd = sv.UtworzNowePzD(lines, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985", 1, 0m, 0,
                'N', Filia, 'P', false, false, false, false, true, "", out _);
            // Creates the PZ from the PzD just made and returns its id through pz.
            sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz);
            return pz;
        }

        /// <summary>
        /// Latest error text logged for the named function, or null when none.
        /// </summary>
        public static string Err(string f) => Scalar<string>("select opis from log_bledow where funkcja = :f order by data desc limit 1", new { f });
    }
}
