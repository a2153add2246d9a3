/*
 * Tests how a goods exchange (ZT) takes its lines off stock, using the shared helpers Base, Exec
 * and Scalar from the static import. The test resets its own rows, creates the exchange and its WZ
 * draft, and adds a return line. It then saves the draft several times and finally saves it as
 * final. After each stage it reads the stock row of article 92001 in warehouse 92.
 */
using System;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Taking the lines of a goods exchange (ZT) off stock.</summary>
    public class GoodsExchangeTests
    {
        [Fact]
        public void ADraftTakesNothingOffStockAndTheFinalSaveTakesItOnce()
        {
            // Base runs before the test's own SQL, so the rows it sets up are present when the SQL
            // below refers to them.
            Base();
            Exec(@"delete from pozycja_zrodlo where pz_id = 92950; delete from pozycja where poz_id = 92950 or dokmag_id in (select dokmag_id from dokument_mag where filia_id = 92 and rodzaj in ('V', 'B'))
                       or doksp_id in (select doksp_id from dokument_sp where filia_id = 92 and rodzaj = '?');
                   delete from dokument_mag where dokmag_id = 92950 or (filia_id = 92 and rodzaj in ('V', 'B')); delete from dokument_sp where filia_id = 92 and rodzaj = '?';
                   delete from s_filia where filia_id = 92; insert into s_filia(filia_id, nazwa, num_id) values (92, 'F92', 92000);
                   delete from dokumenty_numeracja where num_id = 92000;
                   insert into dokumenty_numeracja(rodzaj, format, zerowanie, numer, num_id) select r, r || '92 {NR}', 'N', 0, 92000 from unnest(array['?', 'V', 'B']) r;
                   update magazyn set stan_calkowity = 5 where art_id = 92001 and nr_magazynu = 92;
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, kurs, data_wystawienia) values (92950, 'P92', 'P', 'W', 92001, 92, 92, 1, now());
                   insert into pozycja(poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, nr_stawki_vat, status, nr_magazynu_poz, data_modyfikacji) values
                       (92950, 92950, 92001, 5, 5, 0, 10, 92, 'O', 92, now())");
            // Reads the stock row as total/reserved/WZ with trailing zeros trimmed, so a total of
            // 5.000 reads as "5".
            string Stan() => Scalar<string>("select trim_scale(stan_calkowity) || '/' || trim_scale(stan_rezerwacji) || '/' || trim_scale(stan_wz) from magazyn where art_id = 92001 and nr_magazynu = 92");
            var sv = new SVDostawa();
            // Passing 0 for both document ids creates a new exchange; its id comes back in zt and
            // the WZ draft id in wzd.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(0, 0, 1, "PC92", 92, "zt", 92001, 92001, 92, 0, 1, false, false, 'N', true, out int zt, out int wzd, out _));
            int poz = sv.UtworzPozycjeZwrotu(92001, 92950, DateTime.Today, 2, 10m, 92, 1, 92, wzd, "", 92001, zt);
            Assert.True(poz > 0);
            // The draft with its return line of 2 is saved twice: the stock stays.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(wzd, zt, 1, "PC92", 92, "zt", 92001, 92001, 92, 0, 1, false, false, 'N', true, out zt, out _, out _));
            // The second identical save checks that repeating the draft save is idempotent for
            // stock.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(wzd, zt, 1, "PC92", 92, "zt", 92001, 92001, 92, 0, 1, false, false, 'N', true, out zt, out _, out _));
            Assert.Equal("5/0/2", Stan());
            // The edit lowers the return line from 2 to 1; the final save then takes one unit off,
            // 5 to 4.
            Assert.True(sv.EdytujPozycjeZwrotu(poz, 1, 92, "", 1, 0, 92, out _));
            // The flag at the twelfth argument is now true and the last flag false, which makes
            // this the final save. On failure, the assertion message is the latest logged error of
            // this function.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(wzd, zt, 1, "PC92", 92, "zt", 92001, 92001, 92, 0, 1, true, false, 'N', false, out int zt2, out _, out _),
                Scalar<string>("select opis from log_bledow where funkcja = 'ZapiszDokumentZamianyTowarowej' order by data desc limit 1"));
            // The final number comes from the '?' numbering row inserted above, whose format is
            // '?92 {NR}'.
            Assert.StartsWith("?92 ", Scalar<string>("select numer from dokument_sp where doksp_id = :zt2", new { zt2 }));
            Assert.Equal("4/0/0", Stan());
        }
    }
}
