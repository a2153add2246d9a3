/*
 * Tests how deliveries are checked on the terminal. Each test uses one SVDostawa instance against
 * a live database, prepared through the statically imported helpers and raw SQL. Most tests build
 * a delivery with PzD and reset ilosc_w_dostawie to 0 so scanning starts from nothing. They then
 * call the service and check its return values and the rows read back with Scalar. Fixed 985xx ids
 * are deleted before they are inserted, so the tests can run again against the same database.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Scanning a delivery on the terminal and checking it: surpluses, shortfalls, check marks.</summary>
    public class DeliveryCheckTests
    {
        /// <summary>
        /// Creates a delivery from the given line strings with fixed header values: today's dates
        /// and invoice number FV/985. It returns the new id and discards the generated number.
        /// </summary>
        static int PzD(params string[] lines) => new SVDostawa().UtworzNowePzD(lines, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985", 1, 0m, 0,
            'N', Filia, 'P', false, false, false, false, true, "", out _);

        [Fact]
        public void ScansFillOpenLinesOverflowToSurplusAndConfirmTheDelivery()
        {
            Branch(); Article(98501); Article(98502);
            // Gives article 98501 a default location 98501, so scanned stock can be read there.
            // Gives article 98502 the barcode 985985 for the scan by barcode later on.
            Exec(@"delete from mag_lokalizacja where mag_id = 98501; delete from s_lokalizacja where lokalizacja_id = 98501;
                   insert into s_lokalizacja (lokalizacja_id, nr_magazynu, nazwa) values (98501, 985, 'L985');
                   insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, domyslna) values (98501, 98501, 98501, 'T');
                   delete from artykul_kodkreskowy where art_id = 98502; insert into artykul_kodkreskowy (art_id, kod_kreskowy) values (98502, '985985')");
            int pzd = PzD(Line(98501, 3, 10m), Line(98502, 2, 4m));
            // Zeroing the scanned quantity leaves 98501 expecting 3 and 98502 expecting 2.
            Exec("update pozycja set ilosc_w_dostawie = 0 where doksp_id = :pzd", new { pzd });
            var sv = new SVDostawa();
            // The first scan of 2 returns the article id and the quantity taken, which leaves 1
            // open on the 3-piece line.
            Assert.Equal(new[] { "98501", "2" }, sv.SkanujPozycjeDostawy("D98", "I98501", "", 2, pzd, Uzyt, 0, false, true));
            Assert.Equal(1m, decimal.Parse(sv.SkanujPozycjeDostawy("D98", "I98501", "", 2, pzd, Uzyt, 0, false, true)[1]));   // 1 fills the line, 1 is a surplus
            // Stock at the location is 4 after two scans of 2, so the surplus piece is booked
            // there as well.
            Assert.Equal("4", Scalar<string>("select trim_scale(stan_calkowity)::text from mag_lokalizacja where lokalizacja_id = 98501"));
            // Empty identifiers with an unknown barcode return -2 in both fields.
            Assert.Equal(new[] { "-2", "-2" }, sv.SkanujPozycjeDostawy("", "", "000", 1, pzd, Uzyt, 0, false, true));
            // An unknown index returns -1 in the quantity field.
            Assert.Equal("-1", sv.SkanujPozycjeDostawy("XX", "NONE", "", 1, pzd, Uzyt, 0, false, true)[1]);

            DataTable plus = sv.ZwrocPlusyWDostawie(pzd), braki = sv.ZwrocBrakiWDostawie(pzd);
            // 98501 is a surplus: 3 ordered and 4 scanned.
            Assert.Equal("98501:3:4", string.Join(",", plus.Rows.Cast<DataRow>().Select(r => r["art_id"] + ":" + Convert.ToInt32(r["ilosc"]) + ":" + Convert.ToInt32(r["ilosc_w_dostawie"]))));
            // 98502 has nothing scanned and is the only shortfall.
            Assert.Equal(98502, Convert.ToInt32(braki.Rows.Cast<DataRow>().Single()["art_id"]));
            // While a shortfall is open, the warehouse mark stays N.
            Assert.Equal("N", Scalar<string>("select sprawdzona_mag from dokument_sp where doksp_id = :pzd", new { pzd }));

            Assert.Equal("98502", sv.SkanujPozycjeDostawy("", "", "985985", 2, pzd, Uzyt, 0, false, true)[0]);   // by barcode; all lines complete now
            // Completing the last line sets mark M without any separate call.
            Assert.Equal("M", Scalar<string>("select sprawdzona_mag from dokument_sp where doksp_id = :pzd", new { pzd }));
            Assert.Equal("Uzyt 985", sv.SprawdzZnacznikSprawdzonejDostawy(pzd).Single().Split('|')[0]);

            int poz = Scalar<int>("select poz_id from pozycja where doksp_id = :pzd and art_id = 98502", new { pzd });
            int skan = Scalar<int>("select poz_skan_id from dostawa_poz_skanowanie where poz_id = :poz", new { poz });
            // The ternary yields "?" when the scan detail does not have exactly one row, so the
            // assertion fails instead of reading a wrong scan.
            Assert.Equal("K", sv.ZwrocSzczegolySkanowaniaPozycjiDostawy(poz).Rows.Count == 1 ? Scalar<string>("select znacznik_skan::text from dostawa_poz_skanowanie where poz_skan_id = :skan", new { skan }) : "?");
            Assert.True(sv.UsunPojenynczySkan(skan, poz));
            // Deleting the only scan takes its 2 pieces off the line, and its scanned quantity
            // drops back to 0.
            Assert.Equal(0m, Scalar<decimal>("select ilosc_w_dostawie from pozycja where poz_id = :poz", new { poz }));
            Assert.True(sv.UsunZnacznikSprawdzonejDostawy(pzd, "M"));
            // Removing mark M restores N.
            Assert.Equal("N", Scalar<string>("select sprawdzona_mag from dokument_sp where doksp_id = :pzd", new { pzd }));
        }

        [Fact]
        public void ParentLineHoldsTheScansOfAllItsChildLines()
        {
            Branch(); Article(98501); Article(98502);
            int pzd = PzD(Line(98501, 2, 10m), Line(98502, 1, 4m), Line(98502, 1, 4m));
            // After zeroing, the update makes the 98501 line the parent of both 98502 lines
            // through reg_id.
            Exec(@"update pozycja set ilosc_w_dostawie = 0 where doksp_id = :pzd;
                   update pozycja set reg_id = (select poz_id from pozycja where doksp_id = :pzd and art_id = 98501) where doksp_id = :pzd and art_id = 98502", new { pzd });
            new SVDostawa().SkanujPozycjeDostawy("D98", "I98502", "", 2, pzd, Uzyt, 0, false, true);   // one scan to each child
            Assert.Equal("1,1", Scalar<string>("select string_agg(trim_scale(ilosc_w_dostawie)::text, ',') from pozycja where doksp_id = :pzd and art_id = 98502", new { pzd }));
            // The parent holds 2, the sum of its children's scans, although its own article was
            // never scanned.
            Assert.Equal(2m, Scalar<decimal>("select ilosc_w_dostawie from pozycja where doksp_id = :pzd and art_id = 98501", new { pzd }));
        }

        [Fact]
        public void SurplusIsSetFromOrderedQuantityAndCheckMarksPerSide()
        {
            Branch(); Article(98501);
            int pzd = PzD(Line(98501, 10, 10m));
            int poz = Scalar<int>("select poz_id from pozycja where doksp_id = :pzd", new { pzd });
            var sv = new SVDostawa();
            Assert.True(sv.ZmienIloscPlus(poz, 2, Uzyt));
            // A surplus of 2 on an ordered 10 gives 12, which is the ordered quantity plus the
            // surplus.
            Assert.Equal(12m, Scalar<decimal>("select ilosc_w_dostawie from pozycja where poz_id = :poz", new { poz }));
            // An unknown line id returns false.
            Assert.False(sv.ZmienIloscPlus(-98501, 2, Uzyt));
            Assert.True(sv.UstawZnacznikSprawdzonejDostawy(pzd, Uzyt, "P", "TNN"));
            Assert.True(sv.UstawZnacznikSprawdzonejDostawy(pzd, Uzyt, "M", ""));
            // Marks are kept per side: P goes to sprawdzona_pm and M goes to sprawdzona_mag.
            Assert.Equal("M|P", Scalar<string>("select sprawdzona_mag || '|' || sprawdzona_pm from dokument_sp where doksp_id = :pzd", new { pzd }));
            // Fields 2 and 3 of each record are the side and its string; sorting removes any
            // dependence on the order of the records.
            Assert.Equal("M:,P:TNN", string.Join(",", sv.SprawdzZnacznikSprawdzonejDostawy(pzd).Select(r => r.Split('|')).Select(f => f[2] + ":" + f[3]).OrderBy(x => x)));
        }
    
        [Fact]
        public void BatchScanQueueAddsOnceRemovesAndMarksScanned()
        {
            Exec("delete from zbiorcze_skanowanie_dostaw where dostid between 98501 and 98503");
            var sv = new SVDostawa();
            // After this call only 98501 and 98502 are stored: 98503, given in the second array,
            // is dropped, and the duplicate 98502 is kept once.
            sv.ZapiszDostawyDoSkanowania(new[] { 98501, 98502, 98502, 98503 }, new[] { 98503 });
            sv.UstawStatusSkanowanieZbiorczeDostaw(98501);
            // Marking 98501 as scanned drops it from the terminal list but keeps its row, as the
            // count of 2 shows.
            Assert.Equal(new[] { 98502 }, sv.ZwrocAktualneDostawyDoSkanowaniaTerminal().Where(i => i >= 98501 && i <= 98503).ToArray());
            Assert.Equal(2, Scalar<int>("select count(*) from zbiorcze_skanowanie_dostaw where dostid between 98501 and 98503"));
        }
    
        [Fact]
        public void ListsShowShortagesFreeStockInvoicesAndUncheckedDeliveries()
        {
            Branch(); Article(98501);
            var sv = new SVDostawa();
            int pzd = PzD(Line(98501, 5, 10m));
            // With 3 of 5 scanned, the delivery is still unchecked.
            Exec("update pozycja set ilosc_w_dostawie = 3 where doksp_id = :pzd", new { pzd });
            Assert.Equal(pzd, sv.GetUncheckedPzDDocumentsPerUser(Kontr, Filia, false, true).Single().DokspId);
            // The delivery is listed with the flags false, true but not with true, false.
            Assert.Empty(sv.GetUncheckedPzDDocumentsPerUser(Kontr, Filia, true, false));
            // The partial receipt books the 3 scanned pieces on P985 1 and leaves 2 short.
            sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz);

            DataRow brak = sv.ZaladujPlusyBraki(Kontr).Tables["tabBraki"].Rows.Cast<DataRow>().Single();
            // The supplier's shortage list has one row: 2 missing, linked to P985 1.
            Assert.Equal("2|P985 1", Convert.ToInt32(brak["ilosc_brak"]) + "|" + brak["nr_dok_powiazanego"]);
            Assert.Equal("C", sv.ZaladujBrakiWDostwaie(pzd).Rows.Cast<DataRow>().Single()["rodzaj"]);
            DataRow wolne = sv.ZwrocDostawyDlaArtykulu(98501, Mag).Rows.Cast<DataRow>().Single();
            // Receipt P985 1 offers its 3 pieces as stock for article 98501 in Mag.
            Assert.Equal("P985 1|3", wolne["numer"] + "|" + Convert.ToInt32(wolne["ilosc"]));
            Assert.Equal("D985 1", sv.SprawdzNumerFakturyDostawcy("FV/985", 0).Rows.Cast<DataRow>().Single()[0]);
            // The invoice number is found on D985 1 when no id is passed, but not when the
            // delivery's own id is passed.
            Assert.Empty(sv.SprawdzNumerFakturyDostawcy("FV/985", pzd).Rows);
            using (var c = new SVDBManager().GetConnectionPostG())
                Assert.Equal("FV/985|P985 1", string.Join("|", sv.WyszukajPozycjeDostawyDoZwrotu(98501, 1, "FV/985", Mag, Kontr, false, c).Split('|').Skip(4).Take(2)));
        }
    }
}
