/*
 * Tests the stocktake of consignment locations done by SVRemanentRynek, step by step. A location
 * is started, which snapshots and locks its consignment stock. It is then scanned, restarted or
 * finished, and finishing writes off the shortage on a 'Y' document that is closed later. Prepare
 * removes rows left by earlier runs and seeds a consignment branch with one consignment location
 * and one regular location. It also adds a consignment receipt of 5 pieces of article 94031.
 * Started builds on Prepare and starts location 94031 as user 94031.
 */
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static SelroTro.MotoDB.SVRemanentRynek;

namespace MotoDB.Tests.Inventory
{
    // Consignment stocktake per location: branch/warehouse 944 (consignment branch), location 94031 (consignment), 94032 (regular),
    // articles 94031-94032, consignment receipt 94031, users 94031-94032.
    public class CommissionStocktakeTests
    {
        /// <summary>
        /// Deletes child rows before their parents: scans before stocktake rows, lock events and
        /// source links before lines, and lines before documents.
        /// </summary>
        static void Prepare()
        {
            Db.Exec("delete from remanent_komis_skan where rk_id in (select rk_id from remanent_komis where nr_magazynu = 944); delete from remanent_komis where nr_magazynu = 944; delete from remanent_komis_uzyt_blokada where nr_magazynu = 944");
            Db.Exec("delete from pozycja_blokada_zdarzenie where poz_blokowana_id between 94031 and 94039 or poz_blokujaca_id in (select poz_id from pozycja where art_id between 94031 and 94032)");
            Db.Exec("delete from pozycja_zrodlo where pz_id between 94031 and 94039; delete from pozycja where art_id between 94031 and 94032 or dokmag_id in (select dokmag_id from dokument_mag where filia_id = 944)");
            Db.Exec("delete from dokument_mag where filia_id = 944; delete from wydanie_wz_blokada where dokmag_id = 94032");
            Db.Branch(944, 944);
            // This flag is what makes SprawdzCzyMagazynKomisowy report the warehouse as
            // consignment; the last check in ConsignmentChecks turns it off again.
            Db.Exec("update s_filia set komis = 'T' where filia_id = 944");
            Db.User(94031, "Komis Jeden");
            Db.User(94032, "Komis Dwa");
            // The "T" argument marks KOMIS-1 as a consignment location; R-1 below is a regular
            // one.
            Db.Location(94031, 944, "KOMIS-1", "T");
            Db.Location(94032, 944, "R-1");
            Db.Article(94031, 944, 5, 4m);
            Db.Article(94032, 944, 1, 1m);
            Db.Stock(94031, 94031, 5);
            // The '(' document issued five days ago is the consignment receipt. Its 5 pieces on
            // stock are what the stocktake locks and what the shortage is later taken from.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values (94031, 'KOM/94031', '(', 'W', 944, 944, now() - interval '5 day', 0);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values (94031, 94031, 94031, 5, 5, 4, 'O', 944)");
        }

        static SVRemanentRynek Started()
        {
            Prepare();
            var r = new SVRemanentRynek();
            // A successful start returns eStworzono and no name of a blocking user.
            Assert.Equal(EWynikTworzeniaMigawkiKomisu.eStworzono, r.ZapiszMigawkeStanuLokalizacjiKomisowej(94031, 944, 94031, out var blokada));
            Assert.Null(blokada);
            return r;
        }

        [Fact]
        public void StartingALocation_SnapshotsReservesAndLocksConsignmentStock()
        {
            var r = Started();
            // Starting records the 5 pieces found in the snapshot. The whole quantity is moved
            // into reservation and the location stock drops to 0 ("5:0"). The same 5 are locked on
            // the receipt line.
            Assert.Equal(5m, Db.Scalar<decimal>("select stan_calkowity from remanent_komis where lokalizacja_id = 94031 and art_id = 94031"));
            Assert.Equal("5:0", Db.Scalar<string>("select round(m.stan_rezerwacji) || ':' || round(ml.stan_calkowity) from magazyn m join mag_lokalizacja ml on ml.mag_id = m.mag_id where m.art_id = 94031"));
            Assert.Equal(5m, Db.Scalar<decimal>("select ilosc_na_stanie_blokada from pozycja where poz_id = 94031"));
            Assert.True(r.SprawdzCzyRemanentKomisu(944));
            Assert.True(r.SprawdzCzyLokalizacjaBylaSkanowana(94031));
            // The filter keeps only this test's location, because other unfinished locations may
            // exist in the database.
            Assert.Equal(new[] { "KOMIS-1" }, r.ZwrocListeNiezaokoczonychLokKomisowych().Where(n => n.StartsWith("KOMIS-1")));

            // A second user is refused with eLokalizacjaLiczona and gets the name of the user who
            // is counting.
            Assert.Equal(EWynikTworzeniaMigawkiKomisu.eLokalizacjaLiczona, r.ZapiszMigawkeStanuLokalizacjiKomisowej(94031, 944, 94032, out var kto));
            Assert.Equal("Komis Jeden", kto);
            // The same user may start again and gets eStworzono, but no second snapshot row is
            // added.
            Assert.Equal(EWynikTworzeniaMigawkiKomisu.eStworzono, r.ZapiszMigawkeStanuLokalizacjiKomisowej(94031, 944, 94031, out _));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from remanent_komis where lokalizacja_id = 94031"));
        }

        [Fact]
        public void Start_IsRefusedWhileConsignmentStockIsReservedOrOnAnOpenWz()
        {
            Prepare();
            var r = new SVRemanentRynek();
            Db.Exec("update magazyn set stan_rezerwacji = 1 where art_id = 94031");
            // Any reservation on a consignment article blocks the start.
            Assert.Equal(EWynikTworzeniaMigawkiKomisu.eSaRezerwacje, r.ZapiszMigawkeStanuLokalizacjiKomisowej(94031, 944, 94031, out _));
            Db.Exec("update magazyn set stan_rezerwacji = 0 where art_id = 94031");
            // An open WZ (kind 'W', status 'Z') with a line for the article blocks the start as
            // well.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu) values (94032, 'WZ/94032', 'W', 'Z', 944, 944);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, status, nr_magazynu_poz) values (94032, 94032, 94031, 1, 'O', 944)");
            Assert.Equal(EWynikTworzeniaMigawkiKomisu.eSaWzNiezeskanowane, r.ZapiszMigawkeStanuLokalizacjiKomisowej(94031, 944, 94031, out _));
            // A refused start leaves the location unscanned.
            Assert.False(r.SprawdzCzyLokalizacjaBylaSkanowana(94031));
        }

        [Fact]
        public void Scanning_CountsUpToTheConsignmentStockAndCanStartOver()
        {
            var r = Started();
            // 3 of the 5 pieces are accepted; ok returns the accepted quantity.
            Assert.Equal(WynikSkanowaniaKomisu.eSukces, r.ZapiszSkanRemKomisu(94031, 94031, 3, 944, 94031, 94031, out var ok, out _));
            Assert.Equal(3m, ok);
            // Only 2 of the 5 remain, so asking for 4 gives eIloscZKomisuNiewystarczajaca and only
            // 2 are booked. That makes 3 + 2 = 5 scanned.
            Assert.Equal(WynikSkanowaniaKomisu.eIloscZKomisuNiewystarczajaca, r.ZapiszSkanRemKomisu(94031, 94031, 4, 944, 94031, 94031, out ok, out _));
            Assert.Equal(2m, ok);
            Assert.Equal(5m, r.ZwrocIloscJuzZeskanowanaRemanentKomis(94031, 94031));
            // Article 94032 has no consignment receipt, so it is refused as eTowarNieZKomisu.
            Assert.Equal(WynikSkanowaniaKomisu.eTowarNieZKomisu, r.ZapiszSkanRemKomisu(94032, 94032, 1, 944, 94031, 94031, out _, out _));
            var item = Assert.Single(r.GetCommissionInventoryItems(944));
            // The item shows the location, the I-prefixed index, 5 in the snapshot and 5
            // confirmed, and the user who counted.
            Assert.Equal("KOMIS-1:I94031:5:5:Komis Jeden", $"{item.LocalisationName}:{item.Index}:{item.TotalInventory:0}:{item.ConfirmedInventory:0}:{item.UserName}");
            Assert.NotNull(item.Date);
            var eksport = Assert.Single(r.ZaladujArtykulyDoEksportuRemanentKomis(944, false));
            Assert.StartsWith("94031||I4|I94031|", eksport);
            // Each export line has 17 '|'-separated fields; the call with true returns nothing for
            // this branch.
            Assert.Equal(17, eksport.Split('|').Length);
            Assert.Empty(r.ZaladujArtykulyDoEksportuRemanentKomis(944, true));

            // Starting over clears the scans, so the scanned quantity is 0. The location stock
            // stays at the 0 set by the start.
            Assert.True(r.LiczOdNowaKomisArt(94031, 944, 94031, 94031));
            Assert.Equal(0m, r.ZwrocIloscJuzZeskanowanaRemanentKomis(94031, 94031));
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94031"));
        }

        [Fact]
        public void Finishing_WritesOffTheShortageAndUnlocksTheRest()
        {
            var r = Started();
            r.ZapiszSkanRemKomisu(94031, 94031, 3, 944, 94031, 94031, out _, out _);
            // With 3 of 5 counted, finishing creates a 'Y' document in status 'Z' with a shortage
            // line of 5 - 3 = 2.
            Assert.True(r.ZakonczLiczenieLokalizacjiKomisowej(944, 94031, "komis", 94031, 944));
            Assert.Equal("Y:Z:94031:2", Db.Scalar<string>("select d.rodzaj || ':' || d.status || ':' || p.art_id || ':' || round(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.filia_id = 944 and d.rodzaj = 'Y'"));
            // stocktake lock released, the shortage line locks 2 of the consignment receipt
            Assert.Equal(2m, Db.Scalar<decimal>("select ilosc_na_stanie_blokada from pozycja where poz_id = 94031"));
            // the counted 3 are free again, the shortage stays reserved until its MINUS-R is closed
            Assert.Equal("2:3", Db.Scalar<string>("select round(m.stan_rezerwacji) || ':' || round(ml.stan_calkowity) from magazyn m join mag_lokalizacja ml on ml.mag_id = m.mag_id where m.art_id = 94031"));
            // Finishing removes the snapshot rows, and the location no longer appears among the
            // unfinished ones.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_komis where lokalizacja_id = 94031"));
            Assert.DoesNotContain("KOMIS-1", r.ZwrocListeNiezaokoczonychLokKomisowych());
            var st = r.GetWarehouseCommissionLocalisationsStatuses(944);
            Assert.Equal('T', Assert.Single(st).Status);
            // Removing the scan clears the mark that the location was scanned.
            r.UsunSkanLokalizacji(94031);
            Assert.False(r.SprawdzCzyLokalizacjaBylaSkanowana(94031));
        }

        [Fact]
        public void ConsignmentChecks_FollowBranchAndReceiptStock()
        {
            Prepare();
            var r = new SVRemanentRynek();
            Assert.True(r.SprawdzCzyMagazynKomisowy(944));
            Assert.True(r.SprawdzCzyArtykulKomisowy(94031, 944));
            Assert.False(r.SprawdzCzyArtykulKomisowy(94032, 944));
            // A consignment branch alone is not a running stocktake; a location has to be started
            // first.
            Assert.False(r.SprawdzCzyRemanentKomisu(944));
            Db.Exec("update s_filia set komis = 'N' where filia_id = 944");
            Assert.False(r.SprawdzCzyMagazynKomisowy(944));
        }

        [Fact]
        public void ClosingTheConsignmentMinus_TakesTheShortageFromConsignmentReceipts()
        {
            var r = Started();
            r.ZapiszSkanRemKomisu(94031, 94031, 3, 944, 94031, 94031, out _, out _);
            Assert.True(r.ZakonczLiczenieLokalizacjiKomisowej(944, 94031, "komis", 94031, 944));
            int minus = Db.Scalar<int>("select dokmag_id from dokument_mag where filia_id = 944 and rodzaj = 'Y'");
            // Closing returns the id of the closed document and sets its status to 'W'. The 2
            // missing pieces leave both stock and reservation: the warehouse holds 3 with nothing
            // reserved, and the receipt holds 3 with no lock.
            Assert.Equal(minus, r.ZamknijMinusRemRyn(minus, 94031, 1, 944, true));
            Assert.Equal("W", Db.Scalar<string>("select status from dokument_mag where dokmag_id = :minus", new { minus }));
            Assert.Equal("3:0", Db.Scalar<string>("select round(stan_calkowity) || ':' || round(stan_rezerwacji) from magazyn where art_id = 94031"));
            Assert.Equal("3:0", Db.Scalar<string>("select round(ilosc_na_stanie) || ':' || round(ilosc_na_stanie_blokada) from pozycja where poz_id = 94031"));
            // The shortage line is sourced from the consignment receipt 94031.
            Assert.Equal(94031, Db.Scalar<int>("select z.pz_id from pozycja_zrodlo z join pozycja p on p.poz_id = z.poz_id where p.dokmag_id = :minus", new { minus }));
            Assert.False(r.SprawdzCzyRemanentKomisu(944));
        }
    }
}
