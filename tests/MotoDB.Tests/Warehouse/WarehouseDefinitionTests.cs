/*
 * Integration tests that run SVMagazyn and WMSBranchSettings against a live database through the
 * Db helper. Each test seeds rows with raw SQL, calls the service, and then checks both the
 * returned value and the resulting table contents. The tests cover warehouse create, update and
 * delete, warehouse listings filtered by user rights and purpose, per-article stock rows,
 * free-stock figures per branch, and small flag and dictionary lookups. Rows are keyed by fixed
 * branch, warehouse, user and article numbers and are mostly deleted before being inserted, so
 * reruns start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Cls;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // "Define and maintain warehouses", "List warehouses", "Maintain per-article stock rows",
    // "Stock availability", "Per-branch WMS switches", "Small lookups". Branches 96/97, warehouses 964..966, user 96041, articles 96041..96043.
    public class WarehouseDefinitionTests
    {
        /// <summary>
        /// Reads nr_magazynu from every row as an int and keeps table order, so Equal assertions
        /// also check the order the listing returns.
        /// </summary>
        static int[] Nrs(DataTable t) => t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["nr_magazynu"])).ToArray();

        [Fact]
        public void ZapiszAktualizujUsunMagazyn_NewWarehouseGetsNextNumberStockRowsAndSingleMainPerBranch()
        {
            // Stock rows of branch 97 warehouses go first, while s_magazyn still says which
            // warehouses belong to branch 97. Warehouse 96001 is also removed under any branch so
            // the later insert cannot collide.
            Db.Exec("delete from magazyn where nr_magazynu in (select nr_magazynu from s_magazyn where filia_id = 97); delete from s_magazyn where filia_id = 97 or nr_magazynu = 96001");
            Db.Article(96041, 1, 0);
            // Nonzero price and stock let the test show that the stock row created for a new
            // warehouse starts at zero rather than copying these values.
            Db.Exec("update magazyn set cena_zakupu_fifo = 5, stan_calkowity = 8 where mag_id = 96041");
            Db.Exec("insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (96001, 'STARY', 97, 'T')");
            var sv = new SVMagazyn();
            // Taken before the save: if the highest existing number is 966, the new warehouse must
            // get 967.
            int expected = Db.Scalar<int>("select max(nr_magazynu) + 1 from s_magazyn");

            // Fields are passed as "column|value|type". Declaring this warehouse main for branch
            // 97 is expected to demote 96001.
            Assert.Equal('o', sv.ZapiszMagazyn(new List<string> { "nazwa|NOWY 97|s", "filia_id|97|i", "glowny_dla_filii|T|c", "priorytet|2|i" }));
            int nr = Db.Scalar<int>("select nr_magazynu from s_magazyn where nazwa = 'NOWY 97'");
            Assert.Equal(expected, nr);
            Assert.Equal("N", Db.Scalar<string>("select glowny_dla_filii from s_magazyn where nr_magazynu = 96001"));
            // The save must have created a stock row for article 96041 in the new warehouse, with
            // FIFO price and total stock of zero.
            Assert.Equal("0|0", Db.Scalar<string>("select cena_zakupu_fifo::int || '|' || stan_calkowity::int from magazyn where nr_magazynu = :nr and art_id = 96041", new { nr }));
            // An "i" value that is not a plain integer is rejected with 'b'.
            Assert.Equal('b', sv.ZapiszMagazyn(new List<string> { "nazwa|X|s", "priorytet|1 or 1=1|i" }));

            // Updates take "column = value" fragments. As the coalesce check shows, "priorytet||"
            // leaves priorytet null.
            Assert.Equal('o', sv.AktualizujMagazyn(new List<string> { "nazwa = 'ZMIENIONY'", "priorytet||" }, nr));
            Assert.Equal("ZMIENIONY|", Db.Scalar<string>("select nazwa || '|' || coalesce(priorytet::text, '') from s_magazyn where nr_magazynu = :nr", new { nr }));
            // Making 96001 main again demotes the new warehouse, so each branch keeps a single
            // main warehouse.
            Assert.Equal('o', sv.AktualizujMagazyn(new List<string> { "glowny_dla_filii = 'T'" }, 96001));
            Assert.Equal("N", Db.Scalar<string>("select glowny_dla_filii from s_magazyn where nr_magazynu = :nr", new { nr }));

            // Deletion must remove both the stock rows and the definition, so the summed count
            // must be zero.
            Assert.True(sv.UsunMagazyn(nr));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from magazyn where nr_magazynu = :nr", new { nr }) + Db.Scalar<int>("select count(*) from s_magazyn where nr_magazynu = :nr", new { nr }));
            Db.Exec("delete from s_magazyn where filia_id = 97");
        }

        [Fact]
        public void ListsOfWarehouses_FollowUserBranchRightsAndPurpose()
        {
            // Branch 96 comes with warehouse 964. Warehouse 965 is then added as inactive, not for
            // purchases and not main.
            Db.Branch(96, 964);
            Db.Exec("insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii, aktywny, do_zakupow) values (965, 'B', 96, 'N', 'N', 'N')");
            Db.Exec("delete from uzyt_filia where uzyt_id = 96041; insert into uzyt_filia (uzyt_id, filia_id, uprawnienie) values (96041, 96, 'R')");
            var sv = new SVMagazyn();
            // With no purpose, both warehouses are listed in number order. "Zakupy" drops 965.
            Assert.Equal(new[] { 964, 965 }, Nrs(sv.ZwrocDaneMagazynow(96041, 96, false, "")));
            Assert.Equal(new[] { 964 }, Nrs(sv.ZwrocDaneMagazynow(96041, 96, false, "Zakupy")));
            // With the flag set, the R right no longer suffices and the list is empty, while user
            // 2 still gets both.
            Assert.Empty(Nrs(sv.ZwrocDaneMagazynow(96041, 96, true, "")));       // read-only right
            Assert.Equal(new[] { 964, 965 }, Nrs(sv.ZwrocDaneMagazynow(2, 96, true, "")));  // superuser
            // User 0 with branch 0 lists across branches. Contains is used because warehouses
            // seeded by other tests may appear too.
            Assert.Contains(964, Nrs(sv.ZwrocDaneMagazynow(0, 0, false, "Zakupy")));
            Assert.DoesNotContain(965, Nrs(sv.ZwrocDaneMagazynow(0, 0, false, "Zakupy")));
            // Active-depot and per-user listings both leave out the inactive 965.
            Assert.Equal(new[] { 964 }, Nrs(sv.GetActiveDepots(96)));
            Assert.Equal(new[] { 964 }, Nrs(sv.ZwrocMagazynyDlaUzytkownika(96041)));
            Assert.Equal(964, sv.ZwrocGlownyMagazynFilii(96));
            // With no main warehouse left in the branch, the lookup throws instead of returning a
            // number.
            Db.Exec("update s_magazyn set glowny_dla_filii = 'N' where filia_id = 96");
            Assert.Throws<Exception>(() => sv.ZwrocGlownyMagazynFilii(96));
        }

        [Fact]
        public void StockRows_InsertUpdateAndSetUpdateWithHistory()
        {
            Db.Branch(96, 964);
            Db.Article(96042, 964, 0);
            // Removes the stock row Db.Article created, so the save below must insert a fresh one.
            Db.Exec("delete from magazyn where art_id = 96042");
            var sv = new SVMagazyn();
            // The comma decimal "2,5" is stored as 2.5, which trim_scale shows.
            Assert.Equal('o', sv.ZapiszDaneMagazynowe(new List<string> { "stan_minimalny|2,5|f", "stan_maksymalny|9|i", "lokalizacja|A-1|s" }, 964, 96042));
            int magId = Db.Scalar<int>("select mag_id from magazyn where art_id = 96042 and nr_magazynu = 964");
            Assert.Equal("2.5|9|A-1", Db.Scalar<string>("select trim_scale(stan_minimalny) || '|' || trim_scale(stan_maksymalny) || '|' || lokalizacja from magazyn where mag_id = :magId", new { magId }));

            Assert.Equal('o', sv.AktualizujDaneMagazynowe(new List<string> { "stan_minimalny = 4" }, magId, 96041));
            Assert.Equal(4m, Db.Scalar<decimal>("select stan_minimalny from magazyn where mag_id = :magId", new { magId }));

            // The first nine arguments map in order to FIFO, last and average price, total,
            // reserved, WZ, maximum, minimum and location, as the concat_ws check confirms.
            Assert.Equal('o', sv.AktualizujDaneMagazynoweZestawu(1, 2, 3, 10, 1, 2, 20, 5, "B-2", 964, 96042, 0, 96041));
            Assert.Equal("1|2|3|10|1|2|20|5|B-2", Db.Scalar<string>("select concat_ws('|', trim_scale(cena_zakupu_fifo), trim_scale(cena_zakupu_ostatnia), trim_scale(cena_zakupu_srednia), trim_scale(stan_calkowity), trim_scale(stan_rezerwacji), trim_scale(stan_wz), trim_scale(stan_maksymalny), trim_scale(stan_minimalny), lokalizacja) from magazyn where mag_id = :magId", new { magId }));
        }

        [Fact]
        public void StockAvailability_FreeStockCappedAtSixPerBranch()
        {
            Db.Branch(96, 964, "K96", "T");
            // A second branch, 98 with catalog code K98, gets main warehouse 966, which is flagged
            // for online sale.
            Db.Exec("delete from s_filia where filia_id = 98; insert into s_filia (filia_id, nazwa, skrot_katalog) values (98, 'F98', 'K98')");
            Db.Exec("delete from s_magazyn where nr_magazynu = 966; insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii, do_sprzedazy_online) values (966, 'M966', 98, 'T', 'T')");
            Db.Article(96043, 964, 20, cyvedor: "W6CY43");
            Db.Exec("update magazyn set stan_rezerwacji = 3, stan_wz = 2 where mag_id = 96043");  // 15 free
            // 4 total minus 1 reserved, with no WZ, leaves 3 free, under the cap of 6.
            Db.Exec("delete from magazyn where mag_id = 96044; insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity, stan_rezerwacji) values (96044, 96043, 966, 4, 1)"); // 3 free
            var sv = new SVMagazyn();

            var z = new CLZamowienie { NrCyvedor = "W6CY43" };
            // With true, branch 96's 15 free units are reported as 6. With false, the full 15
            // comes back.
            sv.ZwrocStanNaMagazynieNew(new List<CLZamowienie> { z }, true, 96);
            Assert.Equal(6m, z.StanLokalnyPH);
            sv.ZwrocStanNaMagazynieNew(new List<CLZamowienie> { z }, false, 96);
            Assert.Equal(15m, z.StanLokalnyPH);

            var p = new CLZamowienie { NrCyvedor = "W6CY43" };
            sv.ZwrocStanNaMagazyniePHFilie(new List<CLZamowienie> { p });
            // Each per-branch entry is "catalog code|quantity", and each quantity is capped at 6.
            Assert.Contains("K96|6", p.StanyFiliePH);
            Assert.Contains("K98|3", p.StanyFiliePH);

            var q = sv.GetQuantityInEachStorehouse(new List<CLZamowienie> { new CLZamowienie { Lp = 1, NrCyvedor = "W6CY43" } });
            // The result is keyed by Lp and locations are branch names. Sorting is applied because
            // the order of the entries is not asserted.
            Assert.Equal(new[] { "F96|6", "F98|3" }, q[1].Select(s => s.Loc + "|" + s.Stock).OrderBy(x => x));
        }

        [Fact]
        public void WmsSwitchesAndSmallLookups()
        {
            Db.Branch(96, 964);
            // These are the two branch flags the WMS switches read.
            Db.Exec("update s_filia set obsluga_magazyn = 'T', rozdzielanie_wz_obsluga_magazynowa = 'N' where filia_id = 96");
            var wms = new SelroTro.MotoDB.WMSSettings.WMSBranchSettings();
            Assert.True(wms.CzyObslugaMagazynowa(96));
            Assert.False(wms.CzyRozdzielenieWZ(96));
            // An unknown branch yields false rather than an exception.
            Assert.False(wms.CzyObslugaMagazynowa(96999));
            var sv = new SVMagazyn();
            // Terminal handling is on after Db.Branch. Setting obsluga_terminali to 'N' turns it
            // off.
            Assert.True(sv.CzyObslugaTerminalowaAktywna(964));
            Db.Exec("update s_magazyn set obsluga_terminali = 'N' where nr_magazynu = 964");
            Assert.False(sv.CzyObslugaTerminalowaAktywna(964));

            Db.Exec("delete from uzyt_mag where kod = 'W6K1'; insert into uzyt_mag (kod, nazwisko_imie) values ('W6K1', 'Nowak Jan')");
            // Dictionary entries have the form "code|full name".
            Assert.Contains("W6K1|Nowak Jan", sv.ZwrocSlownikUzytkownikKod());
            Db.Exec("delete from zbiorcze_lista_przewozowa where numer like 'W6LP%'");
            Db.Exec("insert into zbiorcze_lista_przewozowa (numer, trasa, numer_cmr, data_utworzenia, data_zamkniecia) values ('W6LP1', 'T1', 'CMR1', '2020-02-03 10:00', '2020-02-03 12:00'), ('W6LP2', 'T1', 'CMR2', '2020-02-03 10:00', null)");
            // For a single-day range, only the closed list W6LP1 is returned, and W6LP2 with no
            // closing date is excluded. The prefix filter ignores rows from elsewhere.
            var t = sv.PobierzListyPrzewozoweDoCMR(new DateTime(2020, 2, 3), new DateTime(2020, 2, 3));
            Assert.Equal(new[] { "W6LP1" }, t.Rows.Cast<DataRow>().Select(r => (string)r["numer"]).Where(n => n.StartsWith("W6LP")));
        }
    }
}
