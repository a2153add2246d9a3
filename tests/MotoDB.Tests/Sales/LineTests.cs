/*
 * Tests how SVPozycje changes document lines: unlinking WZ lines from an invoice, editing price
 * and quantity, transfer (MM) lines with their regeneration twin, splitting a line, and changing
 * line targets. Most tests build on Fixture. That gives WZ 92600 with lines worth 20, 30 and 5
 * net, the first two on open invoice 92600. Every test then checks the effect through Scalar
 * queries on the line, document and stock tables. On failure, the latest logged error is used as
 * the assertion message.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Document lines: linking WZ lines to sales documents, editing and splitting lines.</summary>
    public class LineTests
    {
        /// <summary>WZ 92600 (branch 92, customer 92001) with lines 92600, 92601 (both for invoice 92600) and 92602 (not linked).</summary>
        static void Fixture()
        {
            // Base supplies articles 92001 and 92002 and customer 92001 that the fixture lines
            // refer to.
            Base();
            // Deletes use the whole 926xx range and doksp_id 92600, so rows added by earlier runs
            // (split or cancelled lines) are removed too.
            Exec(@"delete from pozycja where poz_id between 92600 and 92699 or doksp_id = 92600; delete from dokument_mag where dokmag_id between 92600 and 92699; delete from dokument_sp where doksp_id between 92600 and 92699;
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, filia_id) values (92600, 'F/92/6', 'F', 'Z', 92001, 1, 0, 1, 92);
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, skonto, kurs, znacznik_mag) values (92600, 'WZ/92/6', 'W', 'W', 92001, 92, 92, 0, 1, 0);
                   insert into pozycja(poz_id, dokmag_id, doksp_id, art_id, ilosc, cena, nr_stawki_vat, status, docelowo, nr_magazynu_poz, wartosc_vat, uzyt_id, zrodlo) values
                       (92600, 92600, 92600, 92001, 2, 10, 92, 'O', 'F', 92, 4.6, 1, 'W'), (92601, 92600, 92600, 92002, 1, 30, 92, 'O', 'F', 92, 6.9, 1, 'W'),
                       (92602, 92600, null, 92002, 1, 5, 92, 'O', 'N', 92, 1.15, 1, 'W')");
        }

        [Fact]
        public void UnlinkingLinesKeepsTheLinkSummary()
        {
            Fixture();
            var sv = new SVPozycje();
            Assert.True(sv.OdepnijPozycjeOdDokSp(new[] { 92601 }, 0, 1), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja where poz_id = 92601 and doksp_id is not null"));
            // Part of the lines on an invoice, part not: 'A'; an invoice line left without its document: "N" first; mixed targets: 'M'.
            Assert.Equal("M|A|NTN|Z", Scalar<string>("select docelowo || '|' || dok_sprzedazy || '|' || dok_sprzedazy_fgn || '|' || status from dokument_mag where dokmag_id = 92600"));
            // The invoice keeps its link to the WZ number even though one of its lines left.
            Assert.Equal("WZ/92/6", Scalar<string>("select nr_dok_powiazanego from dokument_sp where doksp_id = 92600"));
            // Invoice net is recalculated from the remaining line only: 2 × 10 = 20.
            Assert.Equal(20m, Scalar<decimal>("select netto from dokument_sp where doksp_id = 92600"));

            // The result is filtered to the fixture's id range because other rows of the same
            // customer may exist.
            var free = sv.ZaladujWszystkiePozycjeKontrahenta(92001, "W", 92).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["poz_id"])).Where(p => p >= 92600 && p < 92700).OrderBy(p => p);
            // 92601 is now free and 92602 never was linked; 92600, still on the invoice, is not
            // listed.
            Assert.Equal(new[] { 92601, 92602 }, free);
            var sums = sv.WartoscNieprzypisanychPozycji(92001, 92).Rows.Cast<DataRow>().ToDictionary(r => r["docelowo"].ToString(), r => Convert.ToDecimal(r["suma_netto"]));
            // The invoice is still open ('Z'), so its line counts too.
            Assert.Equal(50m, sums["F"]);
            Assert.Equal(5m, sums["N"]);
        }
    
        [Fact]
        public void EditingAWzLinePriceAndCuttingItsQuantity()
        {
            Fixture();
            // Sets the WZ stock to the line's quantity of 2 and removes old return rows, so the
            // later checks read exact values.
            Exec("update magazyn set stan_rezerwacji = 0, stan_wz = 2, stan_calkowity = 10 where art_id = 92001 and nr_magazynu = 92; delete from pozycja_wz_zwrot where poz_id = 92600");
            var sv = new SVPozycje();
            // Returns 0 on success. The VAT 5.52 is 23% of 2 × 12, and quantity stays 2.
            Assert.Equal(0, sv.UpdatePozycjiNaWz(92600, 12m, 5.52m, 0m, 2m, "Nowa", 'N', 'F', 1, 0, 92, false, out _));
            // Changing the name sets zmien_nazwa_modyf to 'T'.
            Assert.Equal("12.0000|Nowa|T", Scalar<string>("select cena || '|' || zmieniona_nazwa || '|' || zmien_nazwa_modyf from pozycja where poz_id = 92600"));
            Assert.Equal(54m, Scalar<decimal>("select netto from dokument_sp where doksp_id = 92600"));
            // Cutting 2 to 1: the line keeps 1, a cancelled ('S') twin records the removed quantity, the WZ stock drops by 1.
            int r = sv.UpdatePozycjiNaWz(92600, 12m, 2.76m, 0m, 1m, "Nowa", 'N', 'F', 1, 0, 92, false, out var zwroty);
            Assert.True(r == 0, Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(1m, Scalar<decimal>("select ilosc from pozycja where poz_id = 92600"));
            Assert.Equal(1, Scalar<int>("select count(*) from pozycja where dokmag_id = 92600 and art_id = 92001 and status = 'S' and ilosc = 1"));
            Assert.Equal(1m, Scalar<decimal>("select stan_wz from magazyn where art_id = 92001 and nr_magazynu = 92"));
            // The removed unit is also recorded in pozycja_wz_zwrot; the delete at the start of
            // the test makes this sum exact.
            Assert.Equal(1m, Scalar<decimal>("select sum(ilosc_zwracana) from pozycja_wz_zwrot where poz_id = 92600"));
        }

        [Fact]
        public void TransferLinesReserveWhatIsFreeWithTheirRegenerationTwin()
        {
            Base();
            // Article 92001 gets regeneration twin 92002. Free stock of 92001 is 5 − 1 reserved −
            // 1 on WZ = 3.
            Exec(@"delete from pozycja where doksp_id = 92650; delete from dokument_sp where doksp_id = 92650;
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, filia_id) values (92650, 'MM/92', 'M', 'Z', 92001, 1, 0, 1, 92);
                   update artykul set regeneracja_id = 92002 where art_id = 92001;
                   update magazyn set stan_calkowity = 5, stan_rezerwacji = 1, stan_wz = 1, cena_zakupu_fifo = 3 where art_id = 92001 and nr_magazynu = 92;
                   update magazyn set stan_calkowity = 9, stan_rezerwacji = 0, stan_wz = 0, cena_zakupu_fifo = 2 where art_id = 92002 and nr_magazynu = 92");
            var sv = new SVPozycje();
            // 10 wanted, 3 free: 3 are taken, and the regeneration twin goes along at its FIFO price.
            string[] r = sv.StworzPozycjeMM(92650, 92001, 92, 10m, 7m, 92, 1, 0).Split('|');
            Assert.Equal(3m, decimal.Parse(r[1], System.Globalization.CultureInfo.InvariantCulture));
            int poz = int.Parse(r[0]), reg = int.Parse(r[2]);
            Assert.Equal(reg, Scalar<int>("select reg_id from pozycja where poz_id = :poz", new { poz }));
            // The twin takes the FIFO price of 92002 (2) and the same quantity of 3.
            Assert.Equal("2.0000|3.000", Scalar<string>("select cena || '|' || ilosc from pozycja where poz_id = :reg", new { reg }));
            // Reservations rise by 3 on both articles: 1 → 4 and 0 → 3.
            Assert.Equal("4.0000|3.0000", Scalar<string>("select string_agg(stan_rezerwacji::text, '|' order by art_id) from magazyn where art_id in (92001, 92002) and nr_magazynu = 92"));
            // With nothing free left, the result starts with "BRAK" instead of an id.
            Assert.StartsWith("BRAK", sv.StworzPozycjeMM(92650, 92001, 92, 1m, 7m, 92, 1, 0));
            // Each entry is "line id|article|quantity". Removing the line also removes its twin
            // and gives back both reservations.
            Assert.True(sv.UsunPozycjeMM(new[] { poz + "|92001|3" }, 92));
            Assert.Equal("1.0000|0.0000", Scalar<string>("select string_agg(stan_rezerwacji::text, '|' order by art_id) from magazyn where art_id in (92001, 92002) and nr_magazynu = 92"));
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja where doksp_id = 92650"));
            // Editing a transfer line replaces it with a new one for the new quantity.
            int edit = int.Parse(sv.StworzPozycjeMM(92650, 92001, 92, 1m, 7m, 92, 1, 0).Split('|')[0]), old = edit;
            // edit is passed by ref and comes back holding the id of the replacement line.
            Assert.True(sv.EdytujPozycjeMM(92650, ref edit, 92001, 92, 1m, 2m, 7m, 92, 1));
            Assert.NotEqual(old, edit);
            Assert.Equal(2m, Scalar<decimal>("select ilosc from pozycja where poz_id = :edit", new { edit }));
            // A PZM copies the lines of its PWM.
            Exec("delete from pozycja where dokmag_id in (92651, 92652); insert into pozycja(dokmag_id, art_id, ilosc, cena, status) values (92651, 92001, 4, 3, 'O'), (92651, 92002, 1, 2, 'O')");
            sv.UtworzPozycjePzMNaPodstawiePwM(92651, 92652);
            // The copies on PZM 92652 keep the quantities, ordered by article.
            Assert.Equal("4.000|1.000", Scalar<string>("select string_agg(ilosc::text, '|' order by art_id) from pozycja where dokmag_id = 92652"));
        }

        [Fact]
        public void SplittingALineMovesPartOfItToANewLine()
        {
            Fixture();
            Assert.True(new SVPozycje().RozdzielPozycje(92600, 2m, 1m, 10m, 23m, 0m, "", 'N', 'F', 0, 1, 92), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            // The original keeps 2 - 1 with its VAT; the new line on the same WZ and invoice holds 1.
            Assert.Equal("1.000|2.30", Scalar<string>("select ilosc || '|' || wartosc_vat from pozycja where poz_id = 92600"));
            Assert.Equal(1m, Scalar<decimal>("select ilosc from pozycja where dokmag_id = 92600 and doksp_id = 92600 and art_id = 92001 and poz_id <> 92600 and status = 'O'"));
            // The WZ net is recalculated over all lines: 1 × 10 + 1 × 10 + 30 + 5 = 55.
            Assert.Equal(55m, Scalar<decimal>("select netto from dokument_mag where dokmag_id = 92600"));
        }

        [Fact]
        public void ChangingTargetAndEditingALine()
        {
            Fixture();
            var sv = new SVPozycje();
            // The line and its given twin take the new target; the link summary follows.
            Assert.True(sv.ZmienDocelowoPozycji(new[] { "92602|F|0", "92600|N|92601" }, 92600, "W", 1), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            // 92600 and its twin 92601 become 'N'; 92602 becomes 'F'.
            Assert.Equal("N|N|F", Scalar<string>("select string_agg(docelowo, '|' order by poz_id) from pozycja where poz_id in (92600, 92601, 92602)"));
            // Sets price 7, 10% discount, a changed name and the rigid-price flag on 92602.
            Assert.True(sv.EdytujPozycjeRezerwacji(92602, 7m, 10m, 'F', "Inna", 'T', 1, 0, false), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal("7.0000|10.00|Inna|T", Scalar<string>("select cena || '|' || rabat_procentowy || '|' || zmieniona_nazwa || '|' || sztywna_cena from pozycja where poz_id = 92602"));
            // The batch edit stores the margin of the new price: (8 - 4) / 8.
            Exec("update pozycja set srednia_cena_zakupu = 4 where poz_id = 92602");
            Assert.True(sv.EdytujPozycjeRezerwacjiMulti(new[] { "92602|8|10|N" }, 'B', 'B', 1, 0), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(50m, Scalar<decimal>("select marza_wz from pozycja where poz_id = 92602"));
        }
}
}
