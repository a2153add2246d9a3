/*
 * Builds a WZ issue in the database with raw SQL, runs `SVSprzedaz.ZakonczSkanowanieWZ` on it as
 * user 1, then checks the returned `EWynikKonczeniaWz` and the rows the call leaves behind. The
 * tests cover a plain WZ, a WZ tied to an issued invoice and a WZ tied to an 'M' sale document.
 * Each test first deletes what an earlier run under the same ids left, then sets
 * `ustawienia.kontr_id_tech` to contractor 92009. The assertions then read the 'X' documents of
 * that contractor and the lock row in `wydanie_wz_blokada`. All three tests share the database,
 * its settings row and the 'X' numbering row.
 */
using System;
using SelroTro.MotoCls;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Finishing the scanner picking of a WZ: the shortages go to the technical contractor's reservation.</summary>
    public class ScanTests
    {
        [Fact]
        public void ShortagesOfAPickedWzAreReservedForTheTechnicalContractor()
        {
            Base();
            // The reservation lines of contractor 92009 are deleted along with the WZ, because the
            // final sum reads every open 'X' line of that contractor and would otherwise count
            // earlier runs. The settings insert only runs when the table is empty, and the update
            // that follows sets `kontr_id_tech` either way. The two WZ lines order 3 and 2 pieces,
            // with 1 and 0 scanned, so 2 + 2 = 4 pieces are missing.
            Exec(@"delete from pozycja where dokmag_id = 92950 or dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 92009);
                   delete from dokument_mag where dokmag_id = 92950 or kontr_id = 92009; delete from wydanie_wz_blokada where dokmag_id = 92950; delete from magazyn_wydanie where dokmag_id = 92950;
                   insert into kontrahent(kontr_id, skrot, nazwa, nr_waluty) values (92009, 'TECH92', 'Techniczny', 1);
                   insert into ustawienia(kontr_id_tech) select '92009' where not exists (select 1 from ustawienia); update ustawienia set kontr_id_tech = '92009';
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'X', 0, 'RZ/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'X' and num_id = 0);
                   update magazyn set stan_calkowity = 10, stan_rezerwacji = 0, stan_wz = 5 where art_id = 92001 and nr_magazynu = 92;
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, kurs, znacznik_mag) values (92950, 'WZ/92/95', 'W', 'Z', 92001, 92, 92, 1, 0);
                   insert into wydanie_wz_blokada(dokmag_id, uzyt_id, obsluzono) values (92950, 1, 'N'); insert into magazyn_wydanie(dokmag_id, status) values (92950, 2);
                   insert into pozycja(dokmag_id, art_id, ilosc, ilosc_zeskanowana, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, status, docelowo, nr_magazynu_poz, zmieniona_nazwa, zrodlo, wartosc_vat, uzyt_id) values
                       (92950, 92001, 3, 1, 10, 92, 0, 'N', 'O', 'N', 92, '', 'W', 6.9, 1), (92950, 92001, 2, 0, 10, 92, 0, 'N', 'O', 'N', 92, '', 'W', 4.6, 1)");
            // The user id 1 matches the `uzyt_id` written into `wydanie_wz_blokada` and into the
            // lines.
            var r = new SVSprzedaz().ZakonczSkanowanieWZ(92950, 1);
            // `Assert.True` with a message is used instead of `Assert.Equal` so that a failure
            // also shows the newest `log_bledow` entry written for `ZakonczSkanowanieWZ`.
            Assert.True(r == EWynikKonczeniaWz.brakZRezerwacji, r + ": " + Scalar<string>("select opis from log_bledow where funkcja = 'ZakonczSkanowanieWZ' order by data desc limit 1"));
            // The WZ keeps the one scanned piece; the unscanned line is gone from it.
            Assert.Equal(1m, Scalar<decimal>("select sum(ilosc) from pozycja where dokmag_id = 92950 and status = 'O'"));
            // 2 + 2 missing pieces wait on the technical contractor's reservation.
            Assert.Equal(4m, Scalar<decimal>("select sum(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.kontr_id = 92009 and d.rodzaj = 'X' and p.status = 'O'"));
            // The lock row inserted with `obsluzono` 'N' is expected to be marked 'T' once the
            // scan is finished.
            Assert.Equal("T", Scalar<string>("select obsluzono from wydanie_wz_blokada where dokmag_id = 92950"));
        }
    
        [Fact]
        public void ShortagesOnAnIssuedInvoiceGetACorrection()
        {
            Base();
            // Corrections from earlier runs are found through `id_powiazanego` = 92960 and removed
            // with their lines and technical reservation rows, so the single-row reads below find
            // only this run's correction. The one line belongs both to WZ 92960 and to invoice
            // 92960, with `docelowo` 'F': 3 ordered, 2 scanned.
            Exec(@"delete from pozycja_do_rezerwacji_tech where doksp_id in (select doksp_id from dokument_sp where id_powiazanego = 92960); delete from pozycja where doksp_id in (select doksp_id from dokument_sp where id_powiazanego = 92960);
                   delete from dokument_sp where id_powiazanego = 92960; delete from pozycja where dokmag_id = 92960; delete from dokument_mag where dokmag_id = 92960; delete from dokument_sp where doksp_id = 92960;
                   delete from wydanie_wz_blokada where dokmag_id = 92960;
                   insert into kontrahent(kontr_id, skrot, nazwa, nr_waluty) values (92009, 'TECH92', 'Techniczny', 1);
                   insert into ustawienia(kontr_id_tech) select '92009' where not exists (select 1 from ustawienia); update ustawienia set kontr_id_tech = '92009';
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, filia_id, sposob_przelicz, data_wystawienia, nr_sposobu_platnosci, termin_platnosci) values
                       (92960, 'F/92/96', 'F', 'W', 92001, 1, 0, 1, 92, 'N', '2024-04-01', 1, '2024-04-15');
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, kurs, znacznik_mag) values (92960, 'WZ/92/96', 'W', 'W', 92001, 92, 92, 1, 0);
                   insert into wydanie_wz_blokada(dokmag_id, uzyt_id, obsluzono) values (92960, 1, 'N');
                   insert into pozycja(dokmag_id, doksp_id, art_id, ilosc, ilosc_zeskanowana, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, status, docelowo, nr_magazynu_poz, zmieniona_nazwa, zrodlo, srednia_cena_zakupu) values
                       (92960, 92960, 92001, 3, 2, 10, 92, 0, 'N', 'O', 'F', 92, '', 'W', 4)");
            // Because the invoice already exists, the expected result is `brakZWydaniaZKorekta`,
            // not the reservation result of the other tests.
            Assert.Equal(EWynikKonczeniaWz.brakZWydaniaZKorekta, new SVSprzedaz().ZakonczSkanowanieWZ(92960, 1));
            // A correction of the invoice takes the line down to the 2 scanned; the missing 1 waits for the technical reservation.
            int kor = Scalar<int>("select doksp_id from dokument_sp where id_powiazanego = 92960");
            // The concatenation checks three values in one string: the document kind 'K', the new
            // quantity 2 and the previous quantity 3 in `ilosc_przed`.
            Assert.Equal("K|2.000|3.000", Scalar<string>("select d.rodzaj || '|' || p.ilosc || '|' || p.ilosc_przed from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id where d.doksp_id = :kor", new { kor }));
            // The reservation row is tied to the correction document and holds 3 − 2 = 1 piece.
            Assert.Equal(1m, Scalar<decimal>("select ilosc from pozycja_do_rezerwacji_tech where doksp_id = :kor", new { kor }));
        }

        [Fact]
        public void AnUnscannedLineOfAnMDocumentWithStatusZIsReservedOnce()
        {
            Base();
            // The line hangs on both the WZ 92970 and the 'M' sale document 92970, with `docelowo`
            // 'M'. It orders 2 pieces and has 0 scanned, and `stan_wz` is set to match those 2.
            Exec(@"delete from pozycja where dokmag_id = 92970 or dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 92009);
                   delete from dokument_mag where dokmag_id = 92970 or kontr_id = 92009; delete from dokument_sp where doksp_id = 92970;
                   delete from wydanie_wz_blokada where dokmag_id = 92970; delete from magazyn_wydanie where dokmag_id = 92970;
                   insert into kontrahent(kontr_id, skrot, nazwa, nr_waluty) values (92009, 'TECH92', 'Techniczny', 1);
                   insert into ustawienia(kontr_id_tech) select '92009' where not exists (select 1 from ustawienia); update ustawienia set kontr_id_tech = '92009';
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'X', 0, 'RZ/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'X' and num_id = 0);
                   update magazyn set stan_calkowity = 10, stan_rezerwacji = 0, stan_wz = 2 where art_id = 92001 and nr_magazynu = 92;
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, filia_id, sposob_przelicz) values (92970, 'M/92/97', 'M', 'Z', 92001, 1, 0, 1, 92, 'N');
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, kurs, znacznik_mag) values (92970, 'WZ/92/97', 'W', 'Z', 92001, 92, 92, 1, 0);
                   insert into wydanie_wz_blokada(dokmag_id, uzyt_id, obsluzono) values (92970, 1, 'N'); insert into magazyn_wydanie(dokmag_id, status) values (92970, 2);
                   insert into pozycja(dokmag_id, doksp_id, art_id, ilosc, ilosc_zeskanowana, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, status, docelowo, nr_magazynu_poz, zmieniona_nazwa, zrodlo, wartosc_vat, uzyt_id) values
                       (92970, 92970, 92001, 2, 0, 10, 92, 0, 'N', 'O', 'M', 92, '', 'W', 4.6, 1)");
            // The result and the log message are checked the same way as in the first test.
            var r = new SVSprzedaz().ZakonczSkanowanieWZ(92970, 1);
            // The expected 2 (not 4) holds only if the line is reserved through one of its two
            // documents, not through each of them.
            Assert.True(r == EWynikKonczeniaWz.brakZRezerwacji, r + ": " + Scalar<string>("select opis from log_bledow where funkcja = 'ZakonczSkanowanieWZ' order by data desc limit 1"));
            // The 2 missing pieces wait on the technical contractor's reservation once, not twice.
            Assert.Equal(2m, Scalar<decimal>("select sum(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.kontr_id = 92009 and d.rodzaj = 'X' and p.status = 'O'"));
        }
}
}
