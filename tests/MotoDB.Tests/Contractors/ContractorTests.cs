/*
 * Integration tests of SVKontrahent against a live database cover several areas. They load, delete
 * and lock contractors, link sub-contractors and branches, and number cyvedor codes. They also
 * store PESEL numbers, recipients and EDI partners, keep postal codes and MotoProfit segments,
 * page and export lists, and move a waiting line to another contractor. Each fact uses its own ids
 * around 910xx, prepares rows with SQL, calls the service, and checks return values or the stored
 * rows.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Contractors
{
    public class ContractorTests
    {
        [Fact]
        public void LoadsOneContractorByIdAndOnlyActiveByFiksAndCyvedor()
        {
            // The contractor is inactive, so the loaders must differ: by id it is returned, while
            // the active-only search by fiks F91001 and cyvedor C91001 finds nothing.
            Db.Contractor(91001, "T91001", "aktywny = 'N'");
            var sv = new SVKontrahent();
            var dt = sv.ZaladujKontrahenta(91001);
            Assert.Equal("T91001", dt.Rows[0]["skrot"]);
            Assert.Equal(91001, Convert.ToInt32(dt.Rows[0]["id_kontrahenta"]));
            Assert.Equal(0, sv.ZaladujKontrahentaAktywny("F91001", "C91001").Rows.Count);
            // ZwrocKontrahentId ignores the active flag and still returns 91001.
            Assert.Equal(91001, sv.ZwrocKontrahentId("F91001", "C91001", new SVDBManager().GetConnectionPostG()));
        }

        [Fact]
        public void DeletesContractorWithItsDeliveryLinks()
        {
            Db.Contractor(91002, "T91002");
            // A delivery link makes the delete also remove dependent rows.
            Db.Exec("insert into kontr_dostawy (kontr_id, dost_id) values (91002, 1)");
            Assert.True(new SVKontrahent().UsunKontrahenta(91002));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kontrahent where kontr_id = 91002"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kontr_dostawy where kontr_id = 91002"));
        }

        [Fact]
        public void LockCodeFollowsActiveFlagImmediateLockAndLockKind()
        {
            var sv = new SVKontrahent();
            Db.Contractor(91003, "T91003", "aktywny = 'N'");
            // Expected codes: an inactive contractor gives "A", blokada_sprzedazy 'TN' gives "D",
            // and rodzaj_blokady 'Z' gives "Z".
            Assert.Equal("A", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "blokada_sprzedazy = 'TN'");
            Assert.Equal("D", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "rodzaj_blokady = 'Z'");
            Assert.Equal("Z", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "rodzaj_blokady = 'O'");
            // rodzaj_blokady 'O' gives no code.
            Assert.Equal("", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
        }

        [Fact]
        public void SubContractorsAreLinkedToTheirCentral()
        {
            Db.Contractor(91004, "T91004");
            Db.Contractor(91005, "T91005");
            var sv = new SVKontrahent();
            // The first argument is the central contractor and the second is the sub-contractor.
            sv.AddSubContrahent(91004, 91005);
            Assert.Equal(new[] { 91005 }, sv.GetSubContrahents(91004).ToArray());
            Assert.Equal(91004, sv.GetCentral(91005));
            // Unlinking takes only the sub-contractor id.
            sv.DeleteSubContrahent(91005);
            Assert.Empty(sv.GetSubContrahents(91004));
        }

        [Fact]
        public void BranchesShareNipOrFiksAndCyvedorNumbersSkipTakenOnes()
        {
            Db.Contractor(91011, "T91011", "nip = '910-11', fiks = 'F91011'");
            Db.Contractor(91012, "T91012", "nip = '910-11', fiks = 'F91011', nr_cyvedor = 'Q9ZZ'");
            var sv = new SVKontrahent();
            // Both branches come back as "id|skrot", ordered, whichever contractor is asked for.
            Assert.Equal(new[] { "91011|T91011", "91012|T91012" }, sv.ZwrocFilieKontrahentaNIP(91011));
            Assert.Equal(new[] { "91011|T91011", "91012|T91012" }, sv.ZwrocFilieKontrahentaFIKS(91012));
            // A settings row is created only if none exists, so the update below has a row to
            // change.
            Db.Exec("insert into ustawienia (ostatni_cyvedor) select '0000' where not exists (select 1 from ustawienia)");
            string old = Db.Scalar<string>("select ostatni_cyvedor from ustawienia");
            try
            {
                Db.Exec("update ustawienia set ostatni_cyvedor = 'Q9ZZ'");
                // Seeded with Q9ZZ, the next number is expected to be QA00, and that value is
                // stored as the new last one. The finally block restores the previous value.
                Assert.Equal("QA00", sv.WyznaczNrCyvedor());
                Assert.Equal("QA00", Db.Scalar<string>("select ostatni_cyvedor from ustawienia"));
            }
            finally { Db.Exec("update ustawienia set ostatni_cyvedor = :old", new { old }); }
        }

        [Fact]
        public void PeselNumbersAreReplacedAsAWhole()
        {
            Db.Contractor(91006, "T91006");
            Db.Exec("delete from kontr_pesel where kontr_id = 91006");
            var sv = new SVKontrahent();
            Assert.True(sv.ZapiszNumeryPesel(91006, new[] { "0|80010112345|Jan|Nowak", "0|90020254321|Anna|Kowal" }, 1));
            var first = sv.ZwrocNumeryPesel(91006);
            Assert.Equal(2, first.Length);
            // The kept entry is taken from the read-back form, so it carries the stored id prefix.
            var keep = first.Single(x => x.Contains("Anna"));
            // Saving a shorter list removes the missing entry instead of only adding new ones.
            Assert.True(sv.ZapiszNumeryPesel(91006, new[] { keep }, 1));
            Assert.Equal(new[] { keep }, sv.ZwrocNumeryPesel(91006));
        }

        [Fact]
        public void RecipientIsUpsertedAndRemoved()
        {
            Db.Contractor(91007, "T91007");
            var sv = new SVKontrahent();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                sv.ZapiszOdbiorce(c, 91007, 1, new SelroTro.MotoCls.Kontrahent.DcKontrOdbiorca { Nazwa = "Odb", Miejscowosc = "Łódź", Kod = "90-001", UlicaNr = "A 1" });
                // A second save for the same contractor and number 1 overwrites the first, which
                // the name Odb2 and NIP 123 confirm.
                sv.ZapiszOdbiorce(c, 91007, 1, new SelroTro.MotoCls.Kontrahent.DcKontrOdbiorca { Nazwa = "Odb2", Miejscowosc = "Łódź", Kod = "90-001", UlicaNr = "A 1", Nip = "123" });
            }
            var o = sv.ZwrocDaneOdbiorcy(91007);
            Assert.Equal("Odb2", o.Nazwa);
            Assert.Equal("123", o.Nip);
            using (var c = new SVDBManager().GetConnectionPostG()) sv.UsunOdbiorce(c, 91007, 1);
            // After removal no recipient is returned, so the result is null.
            Assert.Null(sv.ZwrocDaneOdbiorcy(91007));
        }

        [Fact]
        public void EdiPartnerIsInsertedThenUpdatedAndTransmissionsLogged()
        {
            Db.Contractor(91008, "T91008");
            Db.Exec("delete from edikontrahent where kontr_id = 91008; delete from editransmisja where unb_0020 = 'U91008'");
            var sv = new SVKontrahent();
            // An unknown contractor is expected to give 0; for 91008 the first save gives 2 and
            // the second gives 1.
            Assert.Equal(0, sv.ZapiszEdiKontrahenta(91999, "x", "x", "1", "14", "", "", "", "", "", true, "", "", "", "", "", "", "", "", ""));
            Assert.Equal(2, sv.ZapiszEdiKontrahenta(91008, "T91008", "N", "5900000000001", "14", "M", "00-001", "U 1", "PL", "1", true, "5900", "14", "", "API", "l", "h", "a", "k", "host"));
            Assert.Equal(1, sv.ZapiszEdiKontrahenta(91008, "T91008", "N2", "5900000000001", "14", "M", "00-001", "U 1", "PL", "1", false, "5900", "14", "", "API", "l", "h", "a", "k", "host"));
            Assert.Equal("N2", sv.ZwrocEdiKontrahenta(91008).Rows[0]["nazwa"]);
            int id = sv.ZapiszEdiTransmisja("U91008", "D96A", DateTime.Now, DateTime.Now, 91008, 1, "ORDERS", "UNA", "N", 0, 0, 1);
            Assert.True(id > 0);
            Assert.Equal(1, sv.ZwrocEdiTransmisje(0, "U91008", 0, 0, null, null, 0, 0).Rows.Count);
            Db.Exec("delete from edi_s_jednostka_miary where kontrid = 91008");
            sv.ZapiszEdiMapowanieJednostekMiar(91008, 3, "PCE");
            // The second mapping for unit 3 replaces the first, leaving a single SZT row.
            sv.ZapiszEdiMapowanieJednostekMiar(91008, 3, "SZT");
            Assert.Equal("SZT", Assert.Single(sv.ZwrocEdiMapowanieJednostekMiar(91008).Rows.Cast<System.Data.DataRow>())["nazwa"]);
        }

        [Fact]
        public void PostalCodesAreAddedCheckedPagedAndDeleted()
        {
            Db.Exec("delete from s_pna where pna like '99-9%'");
            var sv = new SVKontrahent();
            Assert.True(sv.ZapiszNowyPna("99-901", "Testowo", "Gm", "Pow", "woj"));
            Assert.False(sv.ZapiszNowyPna("99-901", "Testowo", "Gm", "Pow", "woj"));
            // Expected answers: 0 when the code and town match, 2 when the code exists under
            // another town, and 1 when the code is unknown.
            Assert.Equal(0, sv.SprawdzPoprawnoscKodMiejscowosc("99-901", "Testowo"));
            Assert.Equal(2, sv.SprawdzPoprawnoscKodMiejscowosc("99-901", "Inne"));
            Assert.Equal(1, sv.SprawdzPoprawnoscKodMiejscowosc("99-999", "Inne"));
            // Page 1 of 10, sorted by pna and filtered by the prefix 99-90.
            Assert.Equal("99-901", sv.ZwrocStronePna(1, 10, "pna", "asc", "99-90").Rows[0]["pna"]);
            Assert.Equal(1, sv.ZwrocListeKodowDlaMiejscowosci("Testowo").Rows.Count);
            Assert.True(sv.UsunPna("99-901", "Testowo", "Gm"));
        }

        [Fact]
        public void MotoProfitIsSetForAllBranchesOfANipWithHistory()
        {
            Db.Contractor(91009, "T91009", "nipx = '9100900000'");
            Db.Exec("delete from kontrahent_motoprofit_historia where kontr_id = 91009");
            var sv = new SVKontrahent();
            sv.SaveMotoProfit("9100900000", new DateTime(2024, 1, 1), "A", 1.5m);
            // The later save closes the earlier one in the history, leaving one open row (data_do
            // null) out of two, with segment B and multiplier 2.
            sv.SaveMotoProfit("9100900000", new DateTime(2024, 2, 1), "B", 2m);
            Assert.Equal("B", sv.ZwrocMotoProfitSegment(91009));
            Assert.Equal(2m, sv.ZwrocMotoProfitMnoznik(91009));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from kontrahent_motoprofit_historia where kontr_id = 91009 and data_do is null"));
            Assert.Equal(2, Db.Scalar<int>("select count(*) from kontrahent_motoprofit_historia where kontr_id = 91009"));
        }

        [Fact]
        public void ListPageFiltersByCriteriaAndNamesListFiltersByServiceUser()
        {
            Db.Contractor(91010, "T91010", "nazwa = 'Zz91010 Unikat', nr_obslugi = 91010");
            var sv = new SVKontrahent();
            // The search by a unique name fragment must give one row whose text starts with the
            // id.
            var page = sv.ZaladujKontrahentowStrona("skrot", "", 0, 50, true, false, 0, 0, false, "",
                new SelroTro.MotoDB.Dtos.ContractorSearchCriteria(null, "Zz91010", null, null, null, null));
            Assert.Single(page);
            Assert.StartsWith("91010|", page[0]);
            // The argument is the service-user number, matched against nr_obslugi.
            var names = sv.ZaladujNazwyWszystkichKontrahentow(91010);
            Assert.Equal("T91010", Assert.Single(names.Rows.Cast<System.Data.DataRow>())["skrot"]);
            var export = sv.EksportKontrahentow(true, 91010, true);
            Assert.Equal("C91010", Assert.Single(export.Rows.Cast<System.Data.DataRow>())["nr_cyvedor"]);
            // With the last flag false the export has no nr_cyvedor column.
            Assert.False(sv.EksportKontrahentow(true, 91010, false).Columns.Contains("nr_cyvedor"));
        }

        [Fact]
        public void DailyExportListsOnlyTheContractorsCreatedThatDay()
        {
            Db.Contractor(91016, "T91016", "data_zalozenia = '2011-03-04 23:30'");
            Db.Contractor(91017, "T91017", "data_zalozenia = '2011-03-05 08:00'");
            // Created at 23:30 on 4 March counts for that day; 08:00 on 5 March does not.
            var fiks = new SVKontrahent().GetContractorsToExport(new DateTime(2011, 3, 4));
            Assert.Contains("F91016", fiks);
            Assert.DoesNotContain("F91017", fiks);
        }

        [Fact]
        public void WaitingLineMovesToTheWaitingDocumentOfAnotherContractor()
        {
            Db.Contractor(91014, "T91014");
            Db.Contractor(91015, "T91015");
            Db.Exec("delete from pozycja where dokmag_id in (select dokmag_id from dokument_mag where kontr_id in (91014, 91015)); delete from dokument_mag where kontr_id in (91014, 91015)");
            int from = Db.Scalar<int>("insert into dokument_mag (kontr_id, rodzaj, status, filia_id, nr_magazynu) values (91014, 'O', 'Z', 91014, 1) returning dokmag_id");
            // Both waiting documents share branch 91014 and warehouse 1 but belong to different
            // contractors.
            int to = Db.Scalar<int>("insert into dokument_mag (kontr_id, rodzaj, status, filia_id, nr_magazynu) values (91015, 'O', 'Z', 91014, 1) returning dokmag_id");
            int poz = Db.Scalar<int>("insert into pozycja (dokmag_id, art_id, ilosc, cena) values (:from, 7, 1, 12) returning poz_id", new { from });
            // POZYCJA is registered in h_tabele only when missing, so the history join below can
            // find line changes.
            Db.Exec("insert into h_tabele(nr_tabeli, nazwa, h_nazwa) select 91014, 'POZYCJA', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'POZYCJA')");
            // The line is expected to move with a result of 0 and keep its price of 12.00 on the
            // target document.
            Assert.Equal(0m, new SVKontrahent().ZmienKontrahentaOczek(poz, 91015, 1, 1, false));
            Assert.Equal("12.00", Db.Scalar<string>("select cena::numeric(12,2)::text from pozycja where poz_id = :poz and dokmag_id = :to", new { poz, to }));
            // the price was not recalculated, so the history (written on a thread of its own) has the contractor change and no price change
            string zmiany = null;
            // Retries up to 50 times with 100 ms pauses, about 5 seconds, until a history row for
            // the line appears.
            for (int i = 0; i < 50 && zmiany == null; i++, System.Threading.Thread.Sleep(100)) zmiany = Db.Scalar<string>("select string_agg(z.nazwa_pola, ',') from historia h join h_tabele t on t.nr_tabeli = h.nr_tabeli and t.nazwa = 'POZYCJA' join h_zmiany z on z.hist_id = h.hist_id where h.klucz = :poz", new { poz });
            Assert.Equal("kontr_id", zmiany);
            Db.Exec("delete from pozycja where poz_id = :poz; delete from dokument_mag where kontr_id in (91014, 91015)", new { poz });
        }
    }
}
