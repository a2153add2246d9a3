/*
 * Exercises the stocktake workflow of SVRemanentRynek against a shared database for branch and
 * warehouse 943. It covers taking a snapshot of articles 94021–94024, counting and importing
 * counts, locking snapshot rows, discarding, and turning differences into minus and plus documents
 * and closing them. It also covers browsing and exporting, recounts, file imports and related
 * reports. Every test starts from Prepare, directly or through Snapshot, so each one sees the same
 * three articles and two users. Results are read back with direct SQL through Db, so the
 * assertions pin down stored columns as well as return values.
 */
using System;
using System.Globalization;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Inventory
{
    // Full stocktake on a snapshot (SVRemanentRynek): branch/warehouse 943, articles 94021-94024, users 94021-94022.
    public class StocktakeTests
    {
        /// <summary>
        /// Filter on the article alias a; the discard test rewrites it to the rs alias. It spans
        /// 94024, which Prepare never creates, so that article is in range but has no snapshot row.
        /// </summary>
        const string Filtr = "a.art_id between 94021 and 94024";

        /// <summary>
        /// Resets branch 943 to a known state: three articles in warehouse 943, two users, and no
        /// snapshot, documents or positions left from earlier runs.
        /// </summary>
        static void Prepare()
        {
            // Scan rows are found through the snapshot rows, so they must be deleted before the
            // snapshot rows or the subquery would match nothing.
            Db.Exec("delete from remanent_skan where rs_id in (select rs_id from remanent_snapshot where nr_magazynu = 943); delete from remanent_snapshot where nr_magazynu = 943 or filia_id = 943");
            // Source links are selected through positions, so they go before the positions. The
            // range reaches 94026 so that the articles added by the core-return test are also
            // cleared.
            Db.Exec("delete from pozycja_zrodlo where poz_id in (select poz_id from pozycja where art_id between 94021 and 94026) or pz_id in (select poz_id from pozycja where art_id between 94021 and 94026)");
            // Positions are selected through the branch's documents, so they must be deleted
            // before the documents in the next step.
            Db.Exec("delete from pozycja where art_id between 94021 and 94026 or dokmag_id in (select dokmag_id from dokument_mag where filia_id = 943) or doksp_id in (select doksp_id from dokument_sp where filia_id = 943)");
            Db.Exec("delete from dokument_sp where filia_id = 943; delete from dokument_mag where filia_id = 943");
            Db.Branch(943, 943);
            Db.User(94021, "Remanent Jeden");
            Db.User(94022, "Remanent Dwa");
            // The snapshot assertion later shows stock 10, 4 and 3 for these three articles.
            Db.Article(94021, 943, 10, 2m);
            Db.Article(94022, 943, 4, 5m);
            // A last purchase price of 6 is what a surplus of 94022 is valued at, both in the
            // summary and on the plus document.
            Db.Exec("update magazyn set cena_zakupu_ostatnia = 6 where art_id = 94022");
            Db.Article(94023, 943, 3, 1m);
            // A reservation of 1 makes 94023 the only article listed by the dry run, and makes a
            // count of 0 invalid on import.
            Db.Exec("update magazyn set stan_rezerwacji = 1 where art_id = 94023");
        }

        /// <summary>
        /// Prepares the data and takes a full snapshot as user 94021. An empty result from
        /// PrzygotujDaneDoMigawkiRyn is what the tests treat as success.
        /// </summary>
        static SVRemanentRynek Snapshot()
        {
            Prepare();
            var r = new SVRemanentRynek();
            Assert.Empty(r.PrzygotujDaneDoMigawkiRyn(943, Filtr, false, 94021, 943, 0, false, false, false, false, out _));
            return r;
        }

        /// <summary>
        /// Splits a pipe-separated summary into invariant-culture decimals; for example "-2|-4|1|6"
        /// gives -2, -4, 1 and 6.
        /// </summary>
        static decimal[] Parts(string s) => s.Split('|').Select(x => decimal.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void Snapshot_DryRunListsReservationsThenSnapshotStoresStock()
        {
            Prepare();
            var r = new SVRemanentRynek();
            // The dry run returns one row per existing article in the filter. That makes three
            // rows, since 94024 does not exist, and reserved articles are listed separately in
            // rez.
            var rows = r.SprawdzDanePrzedMigawkaRyn(Filtr, false, 0, 943, out var rez);
            Assert.Equal(3, rows.Length);
            // Only the first three fields of the reservation line are compared, with the ".0000"
            // suffix stripped, so the decimal formatting of the quantity does not matter.
            Assert.Equal("I4|I94023|1", string.Join("|", Assert.Single(rez).Split('|').Take(3)).Replace(".0000", ""));
            // Checking before the real snapshot shows that the dry run stored nothing.
            Assert.False(r.SprawdzCzyJestMigawka(943));

            Assert.Empty(r.PrzygotujDaneDoMigawkiRyn(943, Filtr, false, 94021, 943, 0, false, false, false, false, out _));
            // Each article gets one row holding its stock and 'T' in ostatni; the recount test
            // shows that flag marking an article's current row.
            Assert.Equal("94021:10:T,94022:4:T,94023:3:T", Db.Scalar<string>("select string_agg(art_id || ':' || round(stan_calkowity) || ':' || ostatni, ',' order by art_id) from remanent_snapshot where nr_magazynu = 943"));
            // The stored login is the user id of the snapshot call with a u prefix.
            Assert.Equal("u94021", Db.Scalar<string>("select min(login_rem) from remanent_snapshot where nr_magazynu = 943"));
            Assert.True(r.SprawdzCzyJestMigawka(943));
            Assert.True(r.SprawdzCzyJestOtwartaMigawka(943));
        }

        [Fact]
        public void Counting_RecordsDifferencesReservesShortagesAndSummarises()
        {
            var r = Snapshot();
            // Counting 8 against stock 10 stores a difference of -2, the note and the counting
            // user's login, and reserves the 2 missing units.
            Assert.True(r.AktualizujArtykulRemanentRyn(94021, 943, 8, "brak", 94022, false));
            // 94022 is counted 5 against 4, a surplus of 1.
            Assert.True(r.AktualizujArtykulRemanentRyn(94022, 943, 5, "", 94022, false));
            // 94024 has no snapshot row, so the update reports false.
            Assert.False(r.AktualizujArtykulRemanentRyn(94024, 943, 1, "", 94022, false));
            Assert.Equal("-2:T:brak:u94022", Db.Scalar<string>("select round(roznica) || ':' || czy_roznica || ':' || uwagi || ':' || login_rem from remanent_snapshot where art_id = 94021"));
            Assert.Equal(2m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
            // short 2 at FIFO 2, surplus 1 at last price 6
            Assert.Equal(new[] { -2m, -4m, 1m, 6m }, Parts(r.PodsumowanieRemRyn(943)));

            // a recount replaces the difference and its reservation
            Assert.True(r.AktualizujArtykulRemanentRyn(94021, 943, 9, "brak", 94022, false));
            // With 9 counted the shortage is 1, and the reservation becomes 1 rather than the
            // earlier 2 plus 1.
            Assert.Equal(1m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
        }

        [Fact]
        public void Import_RefusesCountsBelowReservationsAndUnknownArticles()
        {
            var r = Snapshot();
            // The first line is lower-case and still matches I4/I94021, counting 7 against 10. The
            // second counts 0 for 94023, below its reservation of 1, and the third names no
            // article.
            var bledy = r.ImportujStanyRyn(new[] { "i4|i94021|7|plik", "I4|I94023|0|", "I4|NIEMA|1|" }, 94021, 943);
            // Only the two refused lines come back, written with semicolons although the input
            // uses pipes.
            Assert.Equal(2, bledy.Length);
            Assert.Contains(bledy, b => b.StartsWith("I4;I94023;Stan stwierdzony nie może być mniejszy"));
            Assert.Contains(bledy, b => b.StartsWith("I4;NIEMA;Nie znaleziono"));
            // The accepted count is stored as a difference of 7 - 10 = -3.
            Assert.Equal(-3m, Db.Scalar<decimal>("select roznica from remanent_snapshot where art_id = 94021"));
            // The refused count leaves 94023 with a zero difference.
            Assert.Equal(0m, Db.Scalar<decimal>("select roznica from remanent_snapshot where art_id = 94023"));
        }

        [Fact]
        public void SnapshotRow_IsLockedByOneUser()
        {
            var r = Snapshot();
            // An empty string means the lock was granted. The same call by another user returns
            // the name of the user holding the lock.
            Assert.Equal("", r.ZablokujArtykulWMigawceRyn(943, 94021, 94021));
            Assert.Equal("Remanent Jeden", r.ZablokujArtykulWMigawceRyn(943, 94021, 94022));
            // Unlocking takes the snapshot row id, not the article id.
            r.OdblokujArtykulSnapshotRyn(Db.Scalar<int>("select rs_id from remanent_snapshot where art_id = 94021"));
            Assert.Equal("", r.ZablokujArtykulWMigawceRyn(943, 94021, 94022));
        }

        [Fact]
        public void Discarding_DropsTheSnapshotAndGivesBackReservations()
        {
            var r = Snapshot();
            r.AktualizujArtykulRemanentRyn(94021, 943, 7, "", 94021, false);
            // Counting 7 against 10 reserves the 3 missing units.
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
            // only the uncounted rows
            Assert.True(r.UsunSnapshotRyn(943, DateTime.MinValue, Filtr.Replace("a.", "rs."), true));
            // After the partial discard only the counted row of 94021 is left.
            Assert.Equal("94021", Db.Scalar<string>("select string_agg(art_id::text, ',') from remanent_snapshot where nr_magazynu = 943"));
            // The full discard with false removes the counted row too, and gives back its
            // reservation of 3.
            Assert.True(r.UsunSnapshotRyn(943, DateTime.Today, "1=1", false));
            Assert.False(r.SprawdzCzyJestMigawka(943));
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
        }

        /// <summary>
        /// Counts 94021 short by 2 and 94022 over by 1 as user 94021, then turns the differences
        /// into documents.
        /// </summary>
        static void Documents(SVRemanentRynek r)
        {
            r.AktualizujArtykulRemanentRyn(94021, 943, 8, "", 94021, false);
            r.AktualizujArtykulRemanentRyn(94022, 943, 5, "", 94021, false);
            Assert.True(r.UtworzDokumentyRemanentRyn(1, 1, 943, 94021));
        }

        [Fact]
        public void Documents_MinusForShortagesPlusForSurplusesAndSnapshotCleared()
        {
            var r = Snapshot();
            Documents(r);
            // The shortage becomes a warehouse document of kind Y with status Z, holding one line
            // of 94021 for 2 units at price 2.
            Assert.Equal("Y:Z:94021:2:2", Db.Scalar<string>("select d.rodzaj || ':' || d.status || ':' || p.art_id || ':' || round(p.ilosc) || ':' || round(p.cena) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.filia_id = 943"));
            // The surplus goes to a separate sales-side document of kind N, holding one line of
            // 94022 for 1 unit at the last purchase price 6.
            Assert.Equal("N:Z:94022:1:6", Db.Scalar<string>("select d.rodzaj || ':' || d.status || ':' || p.art_id || ':' || round(p.ilosc) || ':' || round(p.cena) from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id where d.filia_id = 943"));
            // Creating the documents also clears the snapshot.
            Assert.False(r.SprawdzCzyJestMigawka(943));
            // Listing by kind finds exactly one document of each kind for the branch.
            Assert.Single(r.ZaladujPlusyMinusyRyn("Y", 943));
            Assert.Single(r.ZaladujPlusyMinusyRyn("N", 943));
        }

        [Fact]
        public void Closing_WritesOffShortagesAndReceivesSurpluses()
        {
            var r = Snapshot();
            // a receipt for the stock that the shortage is taken from
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values (94021, 'PZ/94021', 'P', 'W', 943, 943, now() - interval '10 day', 0);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values (94021, 94021, 94021, 10, 10, 2, 'O', 943)");
            Documents(r);
            // The MINUS document made by Documents is the one the close is expected to return.
            int minus = Db.Scalar<int>("select dokmag_id from dokument_mag where filia_id = 943 and rodzaj = 'Y'");
            // an open MINUS-R of a partial (per-location) stocktake is not merged in
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, znacznik_mag) values (94029, 'MINR-CZ/94029', 'Y', 'Z', 943, 943, 16384);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (94029, 94029, 94022, 1, 5, 'O', 943)");
            // Closing returns the id of the document it closed; the flagged MINUS-R 94029 must
            // stay apart from it.
            Assert.Equal(minus, r.ZamknijMinusRemRyn(0, 94021, 1, 943, false));
            Assert.Equal("Z:94029", Db.Scalar<string>("select d.status || ':' || p.dokmag_id from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.poz_id = 94029"));
            // The closed document moves from status Z to W.
            Assert.Equal("W", Db.Scalar<string>("select status from dokument_mag where dokmag_id = :minus", new { minus }));
            // Stock falls by the shortage, 10 - 2 = 8, and the reservation of 2 made by counting
            // is released.
            Assert.Equal("8:0", Db.Scalar<string>("select round(stan_calkowity) || ':' || round(stan_rezerwacji) from magazyn where art_id = 94021"));
            // The 2 units are taken off the receipt line, whose quantity on stock drops from 10 to
            // 8.
            Assert.Equal(8m, Db.Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 94021"));

            int plus = Db.Scalar<int>("select doksp_id from dokument_sp where filia_id = 943 and rodzaj = 'N'");
            // Receiving the plus document takes its id, the branch and user 94021.
            Assert.True(r.UtworzPzKRemRyn(plus, "", 943, 1, "ST", 94021));
            // Stock of 94022 rises by the surplus, from 4 to 5.
            Assert.Equal(5m, Db.Scalar<decimal>("select stan_calkowity from magazyn where art_id = 94022"));
            // The received unit appears on a line of a new warehouse document of kind B.
            Assert.Equal(1m, Db.Scalar<decimal>("select p.ilosc_na_stanie from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.rodzaj = 'B' and p.art_id = 94022"));
        }

        [Fact]
        public void Browsing_PagesTheSnapshotAndExportsIt()
        {
            var r = Snapshot();
            r.AktualizujArtykulRemanentRyn(94021, 943, 8, "", 94021, false);
            // Pages by the sort column, starting after an empty key, two rows per page. rez
            // carries one reservation per returned row: 2 for the counted 94021 and 0 for 94022.
            var page1 = r.ZaladujSnapshotRyn("prefiks_indeks_rem", "", 0, 2, 943, 943, false, 1, "", DateTime.MinValue, false, true, "", out var rez);
            Assert.Equal(new[] { "94021", "94022" }, page1.Select(w => w.Split('|')[0]));
            Assert.Equal(new[] { 2m, 0m }, rez);
            // Passing the last row's key, prefix plus index, continues after 94022, so the second
            // page holds only 94023.
            var page2 = r.ZaladujSnapshotRyn("prefiks_indeks_rem", "I4I94022", 0, 2, 943, 943, false, 1, "", DateTime.MinValue, false, true, "", out _);
            Assert.Equal("94023", Assert.Single(page2).Split('|')[0]);
            // only the counted differences
            Assert.Equal("94021", Assert.Single(r.ZaladujSnapshotRyn("prefiks_indeks_rem", "", 0, 10, 943, 943, false, 2, "", DateTime.MinValue, false, true, "", out _)).Split('|')[0]);
            int rsId = Db.Scalar<int>("select rs_id from remanent_snapshot where art_id = 94022");
            // Refreshing a single row by rs_id returns it in the same pipe layout, starting with
            // the article id.
            Assert.StartsWith("94022|", r.OdswiezArtykulZMigawkiRyn(rsId));

            // The extra condition is added to the export query, which returns a DataTable with a
            // roznica column.
            var eksport = r.ZaladujSnapshotEksportRyn(943, " and a.art_id = 94021", DateTime.MinValue, false, 1);
            Assert.Equal(-2m, Convert.ToDecimal(Assert.Single(eksport.Rows.Cast<System.Data.DataRow>())["roznica"]));
            // With true, only the line of the one counted article comes back.
            var linie = r.ZaladujArtykulyDoEksportuRemanentRyn(943, true);
            Assert.StartsWith("94021||I4|I94021|", Assert.Single(linie));
            // The export line has 19 pipe-separated fields, with an empty second field.
            Assert.Equal(19, linie[0].Split('|').Length);
        }

        [Fact]
        public void Recount_SnapshotsOnlyDifferencesAgainAndListsThem()
        {
            var r = Snapshot();
            r.AktualizujArtykulRemanentRyn(94021, 943, 8, "", 94021, false);
            // A second snapshot with the recount flag set takes a new snapshot of the counted
            // article.
            Assert.Empty(r.PrzygotujDaneDoMigawkiRyn(943, Filtr, true, 94021, 943, 0, false, false, false, false, out _));
            // 94021 now has two rows: the first count's with mig_id 1 and 'N' in ostatni, and the
            // new one with mig_id 2 and 'T'.
            Assert.Equal("1:N,2:T", Db.Scalar<string>("select string_agg(mig_id || ':' || ostatni, ',' order by mig_id) from remanent_snapshot where art_id = 94021"));
            // the first count's row is no longer in the snapshot
            Assert.Equal("", r.OdswiezArtykulZMigawkiRyn(Db.Scalar<int>("select rs_id from remanent_snapshot where art_id = 94021 and ostatni = 'N'")));
            // the reservation of the first count's shortage is given back
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
            // Only 94021 is listed; the 1=1 condition adds no restriction of its own.
            Assert.Equal("94021", Assert.Single(r.ZaladujSnapshotTylkoRozniceRyn("1=1", 943, "", DateTime.MinValue)).Split('|')[0]);
        }

        [Fact]
        public void Export_AfterARecount_ListsEachArticleOnce()
        {
            var r = Snapshot();
            r.AktualizujArtykulRemanentRyn(94021, 943, 8, "", 94021, false);
            Assert.Empty(r.PrzygotujDaneDoMigawkiRyn(943, Filtr, true, 94021, 943, 0, false, false, false, false, out _));
            // Although 94021 has two snapshot rows after the recount, the export must give it
            // exactly one line.
            Assert.Single(r.ZaladujArtykulyDoEksportuRemanentRyn(943, false), l => l.StartsWith("94021|"));
        }

        [Fact]
        public void StockReport_ListsReceiptLinesInStock()
        {
            Prepare();
            // A receipt line of 4 units of 94022, with 3 still on stock, at price 5.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu) values (94022, 'PZ/94022', 'P', 'W', 943, 943);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values (94022, 94022, 94022, 4, 3, 5, 'O', 943)");
            // The report holds exactly one line for I4/I94022, and it ends with the receipt's
            // number.
            var w = Assert.Single(new SVRemanentRynek().RaportStanowMagRemanentRyn(943), l => l.StartsWith("I4|I94022|"));
            Assert.EndsWith("|PZ/94022", w);
        }

        [Fact]
        public void FileImports_MakePlusAndMinusDocumentsAndReportBadLines()
        {
            Prepare();
            var r = new SVRemanentRynek();
            // File lines use semicolons. The unknown index and the zero quantity are reported,
            // while the valid line of 2 is booked.
            var bledy = r.ImportPlusaZPlikuRyn(new[] { "I4;I94022;2", "I4;NIEMA;1", "I4;I94021;0" }, 94021, 1, 943, 943, 1);
            // Error texts are compared in the order of the input lines.
            Assert.Equal(new[] { "Brak artykułu: I4NIEMA", "Ilość musi być większa od zera I4I94021" }, bledy);
            // The plus line is priced at the last purchase price 6 set in Prepare.
            Assert.Equal("94022:2:6", Db.Scalar<string>("select p.art_id || ':' || round(p.ilosc) || ':' || round(p.cena) from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id where d.filia_id = 943 and d.rodzaj = 'N'"));

            // 94022 asks for 9 but has only 4 on stock; the minus takes the 4 and reports it.
            bledy = r.ImportMinusaZPlikuRyn(new[] { "I4;I94021;3", "I4;I94022;9" }, 94021, 1, 943, 943, 1);
            Assert.Contains("Brak stanu. Utworzono ilość: 4; I4I94022", bledy.Select(b => b.Replace(".0000", "")));
            Assert.Equal("94021:3,94022:4", Db.Scalar<string>("select string_agg(p.art_id || ':' || round(p.ilosc), ',' order by p.art_id) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.filia_id = 943 and d.rodzaj = 'Y'"));
            // The minus of 3 on 94021 reserves those 3 units.
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));

            // Creating an empty MINUS document returns a positive id.
            int minus = r.UtworzPustyDokRemRyn("Y", 1, 943, 943, 94021);
            Assert.True(minus > 0);
            // Adding 2 more of 94021 to that document raises the reservation from 3 to 5.
            Assert.True(r.NowaPozycjaMinusRRyn(94021, 943, 2, 2, minus, 1, 'N', 94021, "ART 94021", 943, 1));
            Assert.Equal(5m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94021"));
            // Two minus documents now exist for the branch: the imported one and the one made
            // empty.
            Assert.Equal(2, r.ZaladujPlusyMinusyRyn("Y", 943).Length);
        }

        [Fact]
        public void TechnicalReservations_AreMovedOntoANewMinus()
        {
            Prepare();
            // Makes contractor 94021 the technical contractor. The settings row is created if
            // absent, and its old value is saved so the finally block can restore it.
            Db.Exec("delete from kontrahent where kontr_id = 94021; insert into kontrahent (kontr_id, skrot, nr_waluty) values (94021, 'TECH94021', 1)");
            Db.Exec("insert into ustawienia (kontrola_reg) select 'N' where not exists (select 1 from ustawienia)");
            var tech = Db.Scalar<string>("select kontr_id_tech from ustawienia");
            try
            {
                Db.Exec("update ustawienia set kontr_id_tech = '94021'");
                var r = new SVRemanentRynek();
                // With no documents of that contractor nothing is moved and 0 is returned.
                Assert.Equal(0, r.PrzeniesRZNaMinR(943, 943, 94021, 1));
                // An open document of kind X for the technical contractor, with one line of 2
                // units of 94021.
                Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, kontr_id) values (94024, 'RZ/94024', 'X', 'Z', 943, 943, 94021);
                          insert into pozycja (poz_id, dokmag_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (94024, 94024, 94021, 2, 2, 'O', 943)");
                // After the move the call returns 1.
                Assert.Equal(1, r.PrzeniesRZNaMinR(943, 943, 94021, 1));
                // The line now sits on an open MINUS document of kind Y with status Z.
                Assert.Equal("Y:Z", Db.Scalar<string>("select d.rodzaj || ':' || d.status from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.poz_id = 94024"));
                // The document the line came from is deleted.
                Assert.Equal(0, Db.Scalar<int>("select count(*) from dokument_mag where dokmag_id = 94024"));
            }
            finally { Db.Exec("update ustawienia set kontr_id_tech = :tech", new { tech }); }
        }

        [Fact]
        public void ConsignmentSummary_ValuesShortagesAtFifo()
        {
            Prepare();
            // Consignment counts are written directly: 94021 is counted 7 of 10 and 94022 is
            // counted 5 of 4.
            Db.Exec("delete from remanent_komis where nr_magazynu = 943; insert into remanent_komis (art_id, mag_id, nr_magazynu, lokalizacja_id, stan_calkowity, stan_stwierdzony) values (94021, 94021, 943, 94021, 10, 7), (94022, 94022, 943, 94021, 4, 5)");
            // The shortage of 3 at price 2 gives -6, and the surplus of 1 is valued at the last
            // price 6.
            try { Assert.Equal(new[] { -3m, -6m, 1m, 6m }, Parts(new SVRemanentRynek().PodsumowanieRemKomis(943))); }
            finally { Db.Exec("delete from remanent_komis where nr_magazynu = 943"); }
        }

        [Fact]
        public void CoreReturnLines_AreAddedToOpenStocktakeDocuments()
        {
            Prepare();
            // 94026 is created with no stock, and 94025 with 94026 as an extra argument; the
            // assertions expect lines of 94026 attached to 94025's positions.
            Db.Article(94026, 943, 0, 1m);
            Db.Article(94025, 943, 5, 2m, 94026);
            Db.Exec("update artykul set podstawowa_cena_zbytu = 7, nr_waluty_zbytu = 1, rodzaj = 'K' where art_id = 94026");
            // An open MINUS and an open PLUS document, each with a line of 94025: 3 units on the
            // first and 2 on the second.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu) values (94025, 'MINR/94025', 'Y', 'Z', 943, 943);
                      insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, kontr_id) values (94025, 'PLUSR/94025', 'N', 'Z', 943, 0);
                      insert into pozycja (poz_id, dokmag_id, doksp_id, art_id, ilosc, cena, status, nr_magazynu_poz) values
                        (94025, 94025, null, 94025, 3, 2, 'O', 943), (94026, null, 94025, 94025, 2, 2, 'O', 943)");
            // The single entry pairs article 94025 with 1.
            Assert.True(new SVRemanentRynek().UzupelnijREGNaRemanencieRyn(94021, new[] { "94025|1" }));
            // The MINUS line gets a line of 94026 for 2 units on the same document, reached
            // through reg_id.
            Assert.Equal("94026:2", Db.Scalar<string>("select r.art_id || ':' || round(r.ilosc) from pozycja p join pozycja r on r.poz_id = p.reg_id where p.poz_id = 94025 and r.dokmag_id = 94025"));
            // The PLUS line gets the same kind of linked line on the sales-side document.
            Assert.Equal("94026:2", Db.Scalar<string>("select r.art_id || ':' || round(r.ilosc) from pozycja p join pozycja r on r.poz_id = p.reg_id where p.poz_id = 94026 and r.doksp_id = 94025"));
        }
    }
}
