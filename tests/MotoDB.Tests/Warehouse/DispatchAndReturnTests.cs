/*
 * Drives the dispatch and customer-return workflows of SVMagazyn against the database. Prepare
 * deletes every row tied to the 96061 ids and the "W6PC" print station. It then seeds a user,
 * article 96061 with 5 in warehouse 964, contractor "KLIENT61", and an open goods-issue document
 * with one line of 4 named "Klocki". Finally it creates the dispatch and returns its id. The tests
 * then step that dispatch or a return protocol through printing, scanning, shortages, acceptance
 * and cancellation, checking status values in magazyn_wydanie and magazyn_zwrot directly: 0 for a
 * fresh dispatch, 3 after shortages, 5 after cancelling.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // "Dispatch desk workflow", "Customer return protocols", "Cancel a dispatch or a return".
    // Branch 96, goods-issue document 96061 with line 96061, contractor 96061, user 96061, article 96061, print station "W6PC".
    public class DispatchAndReturnTests
    {
        /// <summary>
        /// Returns the id of the new dispatch, which the tests use as wydanie_id.
        /// </summary>
        static int Prepare()
        {
            Db.User(96061, "Wydajacy");
            Db.Article(96061, 964, 5);
            Db.Exec("delete from kontrahent where kontr_id = 96061; insert into kontrahent (kontr_id, skrot) values (96061, 'KLIENT61')");
            Db.Exec("delete from kolejka_wydruku where pc_id like 'W6PC%'; delete from magazyn_wydanie_braki where uzyt_id = 96061");
            Db.Exec("delete from magazyn_dok_anulowanie where uzyt_id = 96061; delete from magazyn_wydanie where dokmag_id = 96061");
            // Return positions are deleted before their protocols, and below, document lines
            // before their documents.
            Db.Exec("delete from magazyn_zwrot_poz where zwrot_id in (select zwrot_id from magazyn_zwrot where kontr_id = 96061); delete from magazyn_zwrot where kontr_id = 96061");
            Db.Exec("delete from pozycja where poz_id between 96061 and 96069; delete from dokument_mag where dokmag_id = 96061; delete from dokument_sp where doksp_id between 96061 and 96069");
            // Document number 'WZ/96061' is the value the list and history readers are matched on.
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, data_wystawienia) values (96061, 'WZ/96061', 'W', 'O', 96061, 96, 964, now())");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, status, zmieniona_nazwa) values (96061, 96061, 96061, 4, 'O', 'Klocki')");
            var sv = new SVMagazyn();
            // The result is the new dispatch created for document 96061.
            using (var c = sv.GetConnectionPostG()) return sv.UtworzDokumentDoWydania(96061, 2, c);
        }

        [Fact]
        public void DispatchHistory_StartDateWithTimeOfDayKeepsThatDay()
        {
            int wid = Prepare();
            // Status 4 is set directly so the dispatch counts as history without going through the
            // desk steps.
            Db.Exec("update magazyn_wydanie set status = 4 where wydanie_id = :wid", new { wid });
            // Both bounds are DateTime.Now with its time of day, yet the row dated now() must
            // still be found.
            var rows = new SVMagazyn().ZwrocDokumentyWydaniaHistoryczne(DateTime.Now, DateTime.Now, 96).Tables[0].Rows.Cast<DataRow>();
            Assert.Single(rows, r => (string)r["numer_wz"] == "WZ/96061");
        }

        [Fact]
        public void DispatchDesk_PrintScanShortagesAndFinish()
        {
            int wid = Prepare();
            var sv = new SVMagazyn();
            // Both barcodes of the dispatch are read in one scalar, joined by '|', and split back
            // apart.
            var kody = Db.Scalar<string>("select kod_mag || '|' || kod_sp from magazyn_wydanie where wydanie_id = :wid", new { wid }).Split('|');
            Assert.Equal(96061, sv.ZwrocDokmagIdWzNaPodstawieKoduKreskowego(kody[0]));
            Assert.Equal(96061, sv.ZwrocDokmagIdWzNaPodstawieKoduKreskowego(kody[1]));
            // A code that matches no dispatch gives -1.
            Assert.Equal(-1, sv.ZwrocDokmagIdWzNaPodstawieKoduKreskowego("0000"));
            // The desk list for branch 96 shows the document number, the contractor's short name
            // and status 0.
            var lista = sv.ZwrocDokumentyDoWydania(96).Tables[0].Rows.Cast<DataRow>().Single(r => (int)r["wydanie_id"] == wid);
            Assert.Equal("WZ/96061|KLIENT61|0", lista["numer_wz"] + "|" + lista["skrot"] + "|" + lista["status"]);

            Assert.Equal(-1, sv.WydrukujPonownieDokumentWydania(96061, 1, "", 96, "W6PC", 96061)); // still waiting (status 0)
            // Expects two queue rows whose lowest pc_id is the station name with "W" appended,
            // both for branch 96.
            Assert.True(sv.WydrukujDokumentyWydania(wid, 96061, 96061, 96, "W6PC", true, "W"));
            Assert.Equal("W6PCW|96|2", Db.Scalar<string>("select min(pc_id) || '|' || min(filia_id) || '|' || count(*) from kolejka_wydruku where pc_id like 'W6PC%'"));
            Assert.True(sv.WydrukujDokumentyWydania(wid, 96061, 96061, 96, "W6PC|", false, "W"));   // '|': queued without branch
            // The second call, with false, adds exactly one row under the same pc_id and no
            // branch.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from kolejka_wydruku where pc_id = 'W6PCW' and filia_id is null"));

            Assert.Equal(new[] { "1", "1", "WZ/96061" }, sv.WeryfikujDokumentWydania(wid, 1, 96061));   // warehouse scan
            // An unknown dispatch id gives "0" and an empty string instead of a number.
            Assert.Equal(new[] { "0", "" }, sv.WeryfikujDokumentWydania(-5, 1, 96061));
            // Only the warehouse scan flag is set; the other one stays 'N'.
            Assert.Equal("T|N", Db.Scalar<string>("select skan_mag || '|' || skan_sp from magazyn_wydanie where wydanie_id = :wid", new { wid }));
            Assert.Equal("Klocki", sv.ZwrocPozycjeDoWydania(wid).Tables[0].Rows[0]["nazwa"]);

            // Each shortage entry is "article|quantity found"; 1.5 is reported against the ordered
            // 4, and the dispatch moves to status 3.
            sv.ZapiszBrakiWydania(new[] { "96061|1.5" }, wid, 96061);
            Assert.Equal(3, Db.Scalar<int>("select status from magazyn_wydanie where wydanie_id = :wid", new { wid }));
            var braki = sv.ZwrocZgloszoneBrakiMagazynowe(DateTime.Today, DateTime.Today, 96).Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["numer"] == "WZ/96061");
            Assert.Equal(1.5m, Convert.ToDecimal(braki["ilosc_jest"]));
            Assert.Equal(4m, Convert.ToDecimal(braki["ilosc_bylo"]));

            // After being marked as issued, the dispatch shows in today's history, and a reprint
            // now returns 1 and opens a new status-0 dispatch for the same document.
            using (var c = sv.GetConnectionPostG()) Assert.True(sv.UstawStatusDokumentWydany(c, 96061));
            Assert.Single(sv.ZwrocDokumentyWydaniaHistoryczne(DateTime.Today, DateTime.Today, 96).Tables[0].Rows.Cast<DataRow>(), r => (string)r["numer_wz"] == "WZ/96061");
            Assert.Equal(1, sv.WydrukujPonownieDokumentWydania(96061, 1, "", 96, "W6PC", 96061));  // new dispatch row
            Assert.Equal(1, Db.Scalar<int>("select count(*) from magazyn_wydanie where dokmag_id = 96061 and status = 0"));

            // Cancellation of kind 1 sets the dispatch to status 5. The cancelled list reports
            // kind 1, the remark and the name given to user 96061 in Prepare.
            Assert.True(sv.AnulujDokumentMagazynowy(1, wid, 96061, "pomylka"));
            Assert.Equal(5, Db.Scalar<int>("select status from magazyn_wydanie where wydanie_id = :wid", new { wid }));
            var anul = sv.ZwrocAnulowaneDokumenty(DateTime.Today, DateTime.Today, 96).Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["numer"] == "WZ/96061");
            Assert.Equal("1|pomylka|Wydajacy", anul["rodzaj"] + "|" + anul["uwagi_anul"] + "|" + anul["uzyt_anul"]);
        }

        [Fact]
        public void ReturnProtocol_ReturnableQuantityPrintAcceptAndCancel()
        {
            Prepare();
            var sv = new SVMagazyn();
            // sold 10 on an invoice and 2 on a goods issue without invoice, 3 corrected
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, kontr_id, filia_id) values (96062, 'FV/96062', 'F', 96061, 96), (96063, 'KOR/96063', 'K', 96061, 96)");
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, status) values (96062, 96062, 96061, 10, 'O'), (96063, 96063, 96061, 3, 'O'), (96064, 96062, 96061, 50, 'S')");
            // Prepare wrote 4 on the goods-issue line; 2 gives the sum below.
            Db.Exec("update pozycja set ilosc = 2 where poz_id = 96061");
            // 10 on the invoice plus 2 on the goods issue minus 3 corrected gives 9.
            Assert.Equal(9m, sv.ZwrocIloscMozliwaDoZwrotu(96061, 96061, 96));

            int zid = sv.UtworzProtokulZwrotu(96061, 96061, 96);
            Assert.True(zid > 0);
            // The protocol code is "23" followed by the id padded to 10 digits, then a check
            // digit; for id 57 that is "230000000057" plus PrzeliczSumeKontrolna of it. Its number
            // is id/month/year.
            string kod = "23" + zid.ToString().PadLeft(10, '0');
            Assert.Equal(kod + sv.PrzeliczSumeKontrolna(kod) + "|" + zid + "/" + DateTime.Now.Month + "/" + DateTime.Now.Year,
                Db.Scalar<string>("select kod || '|' || numer from magazyn_zwrot where zwrot_id = :zid", new { zid }));
            // 4 and 1 are added, the first is cut to 3 and the second removed, leaving 3 on the
            // open protocol and 9 - 3 = 6 returnable.
            int p1 = sv.DodajPozycjeDoZwrotu(96061, zid, 4);
            int p2 = sv.DodajPozycjeDoZwrotu(96061, zid, 1);
            Assert.True(sv.EdytujPozycjeZwrotu(p1, 3));
            Assert.True(sv.UsunPozycjeZwrotu(p2));
            Assert.Equal(6m, sv.ZwrocIloscMozliwaDoZwrotu(96061, 96061, 96));   // 3 on the open protocol

            // Printing queues two rows for the protocol under "W6PCW" with marker 'Z'; after that
            // the protocol is listed with status 2.
            Assert.True(sv.WydrukujDokumentyPrzyjecia(zid, 96061, 96, true, "W6PC"));
            Assert.Equal("NO,OK", Db.Scalar<string>("select string_agg(stan_przed || stan_po, ',' order by stan_przed) from kolejka_wydruku where pc_id = 'W6PCW' and dok_id = :zid and znacznik = 'Z'", new { zid }));
            Assert.Single(sv.ZwrocDokumentyPrzyjecia(96).Tables[0].Rows.Cast<DataRow>(), r => (int)r["zwrot_id"] == zid && (int)r["status"] == 2);
            // Taking the goods in with mode 2 returns "1", the mode and the protocol number, and
            // sets the protocol's scan flag.
            Assert.Equal(new[] { "1", "2", zid + "/" + DateTime.Now.Month + "/" + DateTime.Now.Year }, sv.PrzyjmijTowarNaMagazyn(zid, 2, 96061));
            Assert.Equal("T", Db.Scalar<string>("select skan from magazyn_zwrot where zwrot_id = :zid", new { zid }));

            // Status 3 puts the protocol in today's approved list under the contractor's short
            // name.
            Assert.True(sv.UstawStatusProtokoluZwrotu(3, zid));
            Assert.Single(sv.ZwrocZatwierdzonePrzyjecia(DateTime.Today, DateTime.Today, 96).Tables[0].Rows.Cast<DataRow>(), r => (string)r["skrot"] == "KLIENT61");
            Assert.Equal(9m, sv.ZwrocIloscMozliwaDoZwrotu(96061, 96061, 96));   // accepted protocols no longer count

            // Cancellation of kind 3 sets the protocol to status 5 and lists it with kind 3.
            Assert.True(sv.AnulujDokumentMagazynowy(3, zid, 96061, "rezygnacja"));
            Assert.Equal(5, Db.Scalar<int>("select status from magazyn_zwrot where zwrot_id = :zid", new { zid }));
            Assert.Single(sv.ZwrocAnulowaneDokumenty(DateTime.Today, DateTime.Today, 96).Tables[0].Rows.Cast<DataRow>(), r => Convert.ToInt32(r["rodzaj"]) == 3 && (string)r["uwagi_anul"] == "rezygnacja");
            // Deleting the protocol also removes its remaining positions.
            Assert.True(sv.UsunProtokulZwrotu(zid));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from magazyn_zwrot_poz where zwrot_id = :zid", new { zid }));
        }
    }
}
