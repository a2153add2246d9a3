/*
 * Tests small dictionaries and logs against the database: factors, lunch receipts, colour markers,
 * the message log, the web service log and the change history. Each test removes its own marked
 * rows (CPM- names or fixed 99xxx ids) at the start, not at the end, so rows from the last run
 * stay until the next one. HistoryTests polls for its result because the history write finishes in
 * the background.
 */
using System;
using System.Linq;
using System.Threading;
using SelroTro.MotoDB;
using SelroTro.MotoDB.ColorMarkerDB;
using SelroTro.MotoDB.MessagesLog;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class SmallDictionariesTests
    {
        [Fact]
        public void FactorIsAddedWithNextNumberEditedListedAndDeleted()
        {
            Db.Exec("delete from s_faktor where nazwa like 'CPM-F%'");
            var sv = new SVFaktor();
            // The char flags are stored as given and come back in the pipe list in the same order
            // as the arguments.
            Assert.True(sv.ZapiszFaktora("CPM-F1", "uw", 'T', 'N'));
            int nr = Db.Scalar<int>("select nr_faktora from s_faktor where nazwa='CPM-F1'");
            // A new factor takes the next number, so it equals the table maximum.
            Assert.Equal(Db.Scalar<int>("select max(nr_faktora) from s_faktor"), nr);
            Assert.True(sv.EdytujFaktora(nr, "CPM-F2", "u2", 'N', 'T'));
            Assert.Contains($"{nr}|CPM-F2|u2|N|T", sv.ZwrocListeFaktor());
            Assert.True(sv.UsunFaktora(nr));
            // After deletion no list entry may start with the factor's number followed by a pipe.
            Assert.DoesNotContain(sv.ZwrocListeFaktor(), x => x.StartsWith(nr + "|"));
        }

        [Fact]
        public void LunchReceiptCreatesRecordThenCountsOnIt()
        {
            var sv = new SVObiady();
            // An id with no record (-987) makes DopiszParagon create one and return its new id;
            // passing that id back adds to the same record, so ilosc becomes 2.
            int id = sv.DopiszParagon(-987, 12.5m);
            Assert.True(id > 0);
            Assert.Equal(id, sv.DopiszParagon(id, 12.5m));
            Assert.Equal(2, Db.Scalar<int>("select ilosc from obiady where ob_id=@id", new { id }));
            Assert.Contains(sv.ZaladujListeObiadow().Rows.Cast<System.Data.DataRow>(), r => (int)r["ob_id"] == id);
        }

        [Fact]
        public void ColorMarkersAreListedAndDescribed()
        {
            // A fresh marker row with a known name and description under id 99101.
            Db.Exec("delete from s_znacznik_kolor_artykul where kolor_id=99101; insert into s_znacznik_kolor_artykul values (99101,'red','old')");
            var repo = new ColorMarkerDefinitionRepository();
            repo.UpdateArticleColorDescription(99101, "nowy opis");
            var m = repo.GetArticleColorMarker().Single(x => x.Id == 99101);
            Assert.Equal("red", m.Name);
            Assert.Equal("nowy opis", m.Description);
            // Id 99101 is listed as an article marker, so it must not appear among contractor
            // markers.
            Assert.DoesNotContain(repo.GetContractorColorMarker(), x => x.Id == 99101);
        }

        [Fact]
        public void MessageRequestAndResponseAreLogged()
        {
            var log = new MessageLogger();
            // LogRequest returns the new row id; LogResponse adds the response and status to that
            // same row, and module_name holds the enum name as text.
            int id = log.LogRequest(Modules.OnlineSuppliers, 5, "iface", 7, "meth", "g-cpm", 99, "<req/>");
            log.LogResponse(id, "OK", "<resp/>");
            Assert.Equal("OnlineSuppliers|<req/>|<resp/>|OK", Db.Scalar<string>(
                "select module_name||'|'||request||'|'||response||'|'||status from mbiz.pbr_messages_log where id=@id", new { id }));
        }
    }

    public class WebServiceLogTests
    {
        [Fact]
        public void RequestLinesAreLoggedWithCallerAddressAndAnswersAttached()
        {
            Db.Exec("delete from ws_log where guid='g-cpm-ws'; delete from ws_log_pozycje where poz_id=99211");
            var lines = new System.Collections.Generic.List<SelroTro.MotoDB.Cls.CLZamowienie> { new SelroTro.MotoDB.Cls.CLZamowienie { Lp = 1, WierszPytanie = "CPM1|2" } };
            var log = new WebServiceLogger(new SelroTro.MotoDB.Online.IPv4Provider());
            // Writes the request lines with the caller address; the answer and PozId are set on
            // the same objects before ZapiszOdpowiedzWsLog.
            log.ZapiszPytanieWsLog(lines, 5, "ZamowTowary", "", "g-cpm-ws", "WS", "10.2.3.4");
            lines[0].WierszOdpowiedz = "OK|2";
            lines[0].PozId = 99211;
            log.ZapiszOdpowiedzWsLog(lines);
            var r = new SVInne().ZwrocLogZamowieniaPozycji(99211);
            // The returned array is read by position: 0 caller address, 2 method, 4 kind, 5
            // request line, 6 answer line.
            Assert.Equal(new[] { "10.2.3.4", "ZamowTowary", "WS", "CPM1|2", "OK|2" }, new[] { r[0], r[2], r[4], r[5], r[6] });
        }
    }

    public class HistoryTests
    {
        [Fact]
        public void ChangesAreWrittenInBackgroundAndReadBack()
        {
            // Clears earlier history for table number 99201 and registers it under CPM_TAB with
            // details in h_zmiany.
            Db.Exec("delete from h_zmiany where hist_id in (select hist_id from historia where nr_tabeli=99201); delete from historia where nr_tabeli=99201; delete from h_tabele where nr_tabeli=99201; insert into h_tabele values (99201,'CPM_TAB','h_zmiany')");
            var sv = new SVHistoria();
            // Format "field=new|old"; duplicate lines are stored once; lines of other shapes are skipped.
            Assert.True(sv.ZapiszWHistorii(1, "CPM_TAB", 99202, new System.Collections.Generic.List<string> { "cena='12'|10", "cena='12'|10", "bez-kresek" }));
            System.Data.DataTable szcz = null;
            // Polls up to 50 times, 100 ms apart (about five seconds), until the background write
            // shows a detail row.
            for (int i = 0; i < 50 && (szcz == null || szcz.Rows.Count == 0); i++)
            {
                Thread.Sleep(100);
                szcz = sv.ZaladujHistoriaSzczegoly(99201, 99202, "h_zmiany");
            }
            Assert.Single(szcz.Rows);
            // "cena='12'|10" becomes field cena, old value 10, new value 12, with the quotes
            // removed.
            Assert.Equal("cena|10|12", $"{szcz.Rows[0]["nazwa_pola"]}|{szcz.Rows[0]["stara"]}|{szcz.Rows[0]["nowa"]}");
            Assert.Equal(1, sv.ZaladujHistorie(99201, 99202).Rows.Count);
            Assert.Contains("99201|CPM_TAB|h_zmiany", sv.ZaladujSlownikHistoriaTabele());
            // A table name with extra SQL appended yields null instead of a result.
            Assert.Null(sv.ZaladujHistoriaSzczegoly(99201, 99202, "h_zmiany; drop table x"));
        }
    }
}
