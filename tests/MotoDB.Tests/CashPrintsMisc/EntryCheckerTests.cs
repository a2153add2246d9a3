/*
 * Tests EntryChecker.CanRelease, the location-status SQL built by GenerateSqlHelper, and SVInne
 * routines that move old location text into location rows and store and clear opening-balance
 * lines, all for warehouse 99951. Each test deletes then inserts the rows it uses under ids
 * counted up from 99951, so it can rerun on the shared database. The checker test switches
 * EntryCheckerFeature off and on through a temporary feature switch whose scope is its using
 * block, and changes the location's consignment flag partway to compare both cases.
 */
using SelroTro.MotoDB;
using SelroTro.MotoDB.Utilities;
using SelroTro.Ogolne.FeatureSwitch;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class EntryCheckerTests
    {
        /// <summary>
        /// Article id and warehouse number share one value; offsets from it give the other
        /// articles, items, documents and the location.
        /// </summary>
        const int A = 99951, Mag = 99951;

        [Fact]
        public void ScannedEntryIsReleasedOnlyWhenFreeReceiptStockCoversIt()
        {
            // E1 is of kind 'T', E2 of kind 'Z'; location 99951 is consignment. Item +0 is the
            // scanned entry of 5; +3 holds 4 in the '(' document; +4 holds 2 with 1 blocked in the
            // 'P' document; +5 is E2's scanned entry of 9; +6 is a scanned entry of 3 that already
            // has a source row pointing at +3.
            Db.Exec(@"delete from artykul where art_id in (@a,@a+1); insert into artykul(art_id,prefiks,indeks,rodzaj) values (@a,'CPM','E1','T'),(@a+1,'CPM','E2','Z');
                delete from pozycja where poz_id between @a and @a+9; delete from dokument_mag where dokmag_id in (@a,@a+1); delete from wydanie_wz_poz_term_skan where poz_id between @a and @a+9;
                delete from pozycja_zrodlo where poz_id between @a and @a+9; insert into pozycja_zrodlo(poz_id,pz_id,ilosc) values (@a+6,@a+3,3);
                delete from s_lokalizacja where lokalizacja_id=@a; insert into s_lokalizacja(lokalizacja_id,nr_magazynu,komis) values (@a,@m,'T');
                insert into dokument_mag(dokmag_id,rodzaj) values (@a,'('),(@a+1,'P');
                insert into pozycja(poz_id,art_id,nr_magazynu_poz,status,ilosc,dokmag_id,ilosc_na_stanie,ilosc_na_stanie_blokada) values
                    (@a,@a,@m,'O',5,null,0,0),(@a+3,@a,@m,'O',4,@a,4,0),(@a+4,@a,@m,'O',2,@a+1,2,1),(@a+5,@a+1,@m,'O',9,null,0,0),(@a+6,@a,@m,'O',3,null,0,0);
                insert into wydanie_wz_poz_term_skan(poz_id,ilosc,lokalizacja_id) values (@a,5,@a),(@a+5,9,@a),(@a+6,3,@a);", new { a = A, m = Mag });
            using (var sw = FeatureSwitch.Temporarily<EntryCheckerFeature>())
            using (var conn = SVDBManager.OpenConnection())
            {
                var ch = new EntryChecker(conn);
                // With the feature deactivated, E2's entry can be released.
                sw.Deactivate();
                Assert.True(ch.CanRelease(A + 5, Mag));
                sw.Activate();
                // Scanned from a consignment location: issue documents count too, 4 + (2 - 1) covers 5
                // (the other entry's scan of 3 is left out: that entry already has its source).
                Assert.True(ch.CanRelease(A, Mag));
                // From a regular location only the other receipts count: 1 does not cover 5.
                Db.Exec("update s_lokalizacja set komis='N' where lokalizacja_id=@a", new { a = A });
                // Only the 'P' item's 2 minus its 1 blocked remains, below the 5 scanned.
                Assert.False(ch.CanRelease(A, Mag));
                Assert.True(ch.CanRelease(A + 5, Mag));   // article of kind 'Z'
                Db.Exec("delete from wydanie_wz_poz_term_skan where poz_id=@a", new { a = A });
                Assert.True(ch.CanRelease(A, Mag));       // nothing scanned
            }
        }

        [Fact]
        public void LocationReconciliationQueryRunsWithEachFilter()
        {
            var h = new GenerateSqlHelper();
            Db.Exec(@"delete from s_magazyn where nr_magazynu=@m; insert into s_magazyn(nr_magazynu,nazwa,filia_id) values (@m,'CPM-MAG',@m);
                delete from magazyn where art_id=@a; insert into magazyn(mag_id,art_id,nr_magazynu,stan_calkowity,stan_wz) values (@a,@a,@m,10,2);
                delete from mag_lokalizacja where mag_id=@a; insert into mag_lokalizacja(lokalizacja_id,mag_id,art_id,stan_calkowity) values (@a,@a,@a,7);
                delete from artykul where art_id=@a; insert into artykul(art_id,prefiks,indeks) values (@a,'CPM','E1');", new { a = A, m = Mag });
            // Four filter sets: name alone with branch -1, branch with one location id, branch
            // alone, and name with branch; each must return article 99951 with the 7 held in
            // mag_lokalizacja.
            foreach (var (name, branch, loks) in new[] { ("CPM-MAG", -1, new int[0]), ("", Mag, new[] { A }), ("", Mag, new int[0]), ("CPM-MAG", Mag, new int[0]) })
            {
                // GetParameters builds the parameters for the generated SQL from the same three
                // filters.
                string q = h.GetLocalisationStatusBasedOnWarehouseNameQuery(name, branch, loks);
                using (var conn = SVDBManager.OpenConnection())
                    Assert.Contains(Dapper.SqlMapper.Query(conn, q, h.GetParameters(q, name, branch, loks)), r => (int)r.articleid == A && (decimal)r.localisationqty == 7);
            }
            // A name with no branch together with location ids makes the helper throw; ThrowsAny
            // accepts any exception type.
            Assert.ThrowsAny<System.Exception>(() => h.GetLocalisationStatusBasedOnWarehouseNameQuery("CPM-MAG", -1, new[] { A }));
        }
            [Fact]
        public void OldLocationTextIsMovedToLocationRowsOnceWhenTerminalsAreOn()
        {
            // Warehouse 99951 has terminals on, 99952 off; the first holds location text A-1 for
            // two articles and B-2 for one, the second C-3.
            Db.Exec(@"delete from mag_lokalizacja where mag_id in (select mag_id from magazyn where nr_magazynu in (@m,@m+1)); delete from s_lokalizacja where nr_magazynu in (@m,@m+1);
                delete from s_magazyn where nr_magazynu in (@m,@m+1); insert into s_magazyn(nr_magazynu,nazwa,obsluga_terminali) values (@m,'CPM-T','T'),(@m+1,'CPM-N','N');
                delete from magazyn where nr_magazynu in (@m,@m+1); insert into magazyn(art_id,nr_magazynu,lokalizacja,stan_calkowity,stan_wz) values (@a,@m,'A-1',10,2),(@a+1,@m,'A-1',3,0),(@a+2,@m,'B-2',1,0),(@a,@m+1,'C-3',5,0);", new { a = A, m = Mag });
            var sv = new SVInne();
            Assert.False(sv.SprawdzCzyLokalizacjePrzeniesione(Mag));
            // Run twice: the second call must add nothing, so each article still has one location
            // row below.
            sv.PrzeniesLokalizacje(Mag);
            sv.PrzeniesLokalizacje(Mag);
            Assert.True(sv.SprawdzCzyLokalizacjePrzeniesione(Mag));
            // The first article's row holds stan_calkowity minus stan_wz (10 − 2 = 8), the others
            // their full stock (3 and 1); A-1, shared by two articles, gives each its own row.
            Assert.Equal("A-1:8.0000,A-1:3.0000,B-2:1.0000", Db.Scalar<string>(@"select string_agg(sl.nazwa||':'||ml.stan_calkowity, ',' order by ml.art_id) from mag_lokalizacja ml
                join s_lokalizacja sl on sl.lokalizacja_id=ml.lokalizacja_id where sl.nr_magazynu=@m", new { m = Mag }));
            // Terminals off: reported as done, nothing moved.
            Assert.True(sv.SprawdzCzyLokalizacjePrzeniesione(Mag + 1));
            sv.PrzeniesLokalizacje(Mag + 1);
            // The warehouse with terminals off gets no location rows.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from s_lokalizacja where nr_magazynu=@m", new { m = Mag + 1 }));
        }

        [Fact]
        public void OpeningBalanceLinesAreStoredForKnownArticlesAndCleared()
        {
            // Only article CPMB1 exists; no article has index NONE.
            Db.Exec(@"delete from bo_pozycje where nr_magazynu=@m; delete from artykul where art_id=@a; insert into artykul(art_id,prefiks,indeks,prefiks_indeks,rodzaj) values (@a,'CPM','B1','CPMB1','T')", new { a = A, m = Mag });
            var sv = new SVInne();
            // Lines are prefix|index|price|quantity with a decimal comma; an unknown article comes
            // back as prefix;index, and the known line is stored as price 12.5 and quantity 3.
            Assert.Equal(new[] { "CPM;NONE" }, sv.ZapiszDaneDoBO(new[] { "CPM|B1|12,50|3", "CPM|NONE|1|1" }, Mag));
            Assert.Equal("99951|12.5000|3.000", Db.Scalar<string>("select art_id||'|'||cena||'|'||ilosc from bo_pozycje where nr_magazynu=@m", new { m = Mag }));
            // A line with fewer than four fields makes the call return the single result "blad".
            Assert.Equal(new[] { "blad" }, sv.ZapiszDaneDoBO(new[] { "CPM|B1" }, Mag));
            // Clearing reports success and leaves no lines for the warehouse.
            Assert.True(sv.WyczyscDaneBO(Mag));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from bo_pozycje where nr_magazynu=@m", new { m = Mag }));
        }
    }
}
