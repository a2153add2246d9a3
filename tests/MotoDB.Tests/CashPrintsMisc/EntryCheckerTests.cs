using SelroTro.MotoDB;
using SelroTro.MotoDB.Utilities;
using SelroTro.Ogolne.FeatureSwitch;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class EntryCheckerTests
    {
        const int A = 99951, Mag = 99951;

        [Fact]
        public void ScannedEntryIsReleasedOnlyWhenFreeReceiptStockCoversIt()
        {
            Db.Exec(@"delete from artykul where art_id in (@a,@a+1); insert into artykul(art_id,prefiks,indeks,rodzaj) values (@a,'CPM','E1','T'),(@a+1,'CPM','E2','Z');
                delete from pozycja where poz_id between @a and @a+9; delete from dokument_mag where dokmag_id in (@a,@a+1); delete from wydanie_wz_poz_term_skan where poz_id between @a and @a+9;
                delete from s_lokalizacja where lokalizacja_id=@a; insert into s_lokalizacja(lokalizacja_id,nr_magazynu,komis) values (@a,@m,'T');
                insert into dokument_mag(dokmag_id,rodzaj) values (@a,'('),(@a+1,'P');
                insert into pozycja(poz_id,art_id,nr_magazynu_poz,status,ilosc,dokmag_id,ilosc_na_stanie,ilosc_na_stanie_blokada) values
                    (@a,@a,@m,'O',5,null,0,0),(@a+3,@a,@m,'O',4,@a,4,0),(@a+4,@a,@m,'O',2,@a+1,2,1),(@a+5,@a+1,@m,'O',9,null,0,0);
                insert into wydanie_wz_poz_term_skan(poz_id,ilosc,lokalizacja_id) values (@a,5,@a),(@a+5,9,@a);", new { a = A, m = Mag });
            using (var sw = FeatureSwitch.Temporarily<EntryCheckerFeature>())
            using (var conn = SVDBManager.OpenConnection())
            {
                var ch = new EntryChecker(conn);
                sw.Deactivate();
                Assert.True(ch.CanRelease(A + 5, Mag));
                sw.Activate();
                // Scanned from a consignment location: issue documents count too, 4 + (2 - 1) covers 5.
                Assert.True(ch.CanRelease(A, Mag));
                // From a regular location only the other receipts count: 1 does not cover 5.
                Db.Exec("update s_lokalizacja set komis='N' where lokalizacja_id=@a", new { a = A });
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
            foreach (var (name, branch, loks) in new[] { ("CPM-MAG", -1, new int[0]), ("", Mag, new[] { A }), ("", Mag, new int[0]), ("CPM-MAG", Mag, new int[0]) })
            {
                string q = h.GetLocalisationStatusBasedOnWarehouseNameQuery(name, branch, loks);
                using (var conn = SVDBManager.OpenConnection())
                    Assert.Contains(Dapper.SqlMapper.Query(conn, q, h.GetParameters(q, name, branch, loks)), r => (int)r.articleid == A && (decimal)r.localisationqty == 7);
            }
            Assert.ThrowsAny<System.Exception>(() => h.GetLocalisationStatusBasedOnWarehouseNameQuery("CPM-MAG", -1, new[] { A }));
        }
    }
}
