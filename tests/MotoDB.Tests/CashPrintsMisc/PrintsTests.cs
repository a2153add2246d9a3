/*
 * Tests the print-related services against the shared database: stored printouts (SVPrints and
 * SVInne), templates (SVPrintTemplates), template export (SVSerwerWydruku), and queue and log
 * control (SVKontrolaWydruku). Each test deletes and seeds its own rows by fixed ids or PC names
 * first. Several calls take SQL fragments, and the tests check that a fragment with an extra
 * statement is rejected with ArgumentException.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Prints;
using SelroTro.Ogolne.Dto.Prints;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class PrintsTests
    {
        [Fact]
        public void StoredPrintoutIsInsertedOnceThenItsTextRefreshed()
        {
            Db.Exec("delete from prints where contractor_id=99401");
            var sv = new SVPrints();
            var dto = new PrintsDTO { UserID = 1, ContractorID = 99401, TemplateID = 2, DocumentID = 99402, DocumentType = 'F', DocumentName = "FV 1", DocumentText = "<p>1</p>" };
            Assert.True(sv.Insert(dto));
            dto.DocumentText = "<p>2</p>";
            // A second Insert for the same document returns false, but it still replaces the
            // stored text.
            Assert.False(sv.Insert(dto));
            // Headers are filtered by contractor, type, and the current month and year, which the
            // insert just above falls into.
            var head = sv.GetDocumentsHeaders(99401, "F", DateTime.Now.Month, DateTime.Now.Year).Single();
            Assert.Equal("<p>2</p>", sv.GetByID(99401, head.Id).DocumentText);
            Assert.Empty(sv.GetDocumentsHeaders(99401, "K", 0, 0));
            var inne = new SVInne();
            Assert.Equal("<p>2</p>|FV 1", inne.GetHtml("99402") + "|" + inne.GetDocumentNumber("99402"));
            Db.Exec("update prints set document_type='W' where contractor_id=99401");
            // The row is made type 'W' only so it shows up among WZ ids printed in the last five
            // minutes. It is then set back to 'F' for the lookup after Delete.
            Assert.Contains(99402, inne.GetWzIDFromPrints(DateTime.Now.AddMinutes(-5)));
            Db.Exec("update prints set document_type='F' where contractor_id=99401");
            Assert.True(sv.Delete(new PrintsDTO { Id = head.Id }));
            Assert.Null(sv.GetByDocIdAndType(99402, 'F'));
        }

        [Fact]
        public void TemplateByTypeGetsKsefQrFieldsAppended()
        {
            Db.Exec("delete from print_templates where document_type='9'");
            var sv = new SVPrintTemplates();
            long id = sv.Insert(new PrintTemplateDTO { DocumentType = '9', TemplateName = "T", HtmlTemplateContent = "<html/>", Config = "[{\"Id\":\"a\"}] " });
            // The stored config keeps its trailing space exactly as given.
            Assert.Equal("[{\"Id\":\"a\"}] ", sv.GetByID((int)id).Config);
            var byType = sv.GetByType('9');
            var fields = Newtonsoft.Json.Linq.JArray.Parse(byType.Config);
            // GetByType appends the two field ids after the template's own "a".
            Assert.Equal(new[] { "a", "img_QRKsef", "f-NumerKsefPodQR" }, fields.Select(f => (string)f["Id"]));
            Assert.Null(sv.GetByType('8'));
            Assert.True(sv.Delete(byType));
            // Deleting an already deleted template returns false.
            Assert.False(sv.Delete(byType));
        }

        [Fact]
        public void PrintServerGetsCurrentTemplatesGroupedWithSubDocumentLinks()
        {
            // All versions are marked not current, then version 99501 is added as current.
            // Template 99501 is the main 'F' template and has 99503 as its sub-document template.
            // Data row 99502, whose last column is 'N', produces no group below.
            Db.Exec(@"update szablon_wersja set aktualna='N'; delete from szablon_wersja where wersja_id=99501; insert into szablon_wersja values (99501,'3.1.4','T');
                delete from szablon where dane_id in (99501,99502); insert into szablon values (99501,'<a/>','T'),(99502,'<b/>','N');
                delete from s_szablony where szablon_id between 99501 and 99503;
                insert into s_szablony(szablon_id,rodzaj_dokumentu,znacznik,glowny,szablon_id_d) values (99501,'F','1','T',99503),(99502,'K',null,'N',null),(99503,'W','2','N',null);
                delete from szablon_s_szablon where wersja_id=99501; insert into szablon_s_szablon values (99501,99501,99501),(99502,99501,99501),(99503,99502,99501);");
            var res = new SVSerwerWydruku().PobierzSzablonyDoAktualizacji(out string wersja, out string[] pow);
            Assert.Equal("3.1.4", wersja);
            var t = Assert.Single(res);
            Assert.Equal("<a/>", t[0]);
            // The descriptors are "type|flag|main", and a null flag appears as an empty field.
            Assert.Equal(new[] { "F|1|T", "K||N" }, t[1].Split(';').OrderBy(x => x));
            // The main template's type and flag are paired with those of its sub-document
            // template.
            Assert.Equal(new[] { "F|1|W|2" }, pow);
        }

        [Fact]
        public void PrintQueueErrorsAreListedRequeuedAndRemoved()
        {
            Db.Exec(@"delete from kolejka_wydruku where pc_id like 'CPM-%';
                delete from uzytkownik where uzyt_id=99601; insert into uzytkownik(uzyt_id,nazwisko_imie) values (99601,'Druk CPM');
                insert into kolejka_wydruku(dok_id,rodzaj_dokumentu,pc_id,uzyt_id,data_wprowadzenia,status,opis) values (99601,'U','CPM-A',99601,now(),'B','brak papieru')");
            var sv = new SVKontrolaWydruku();
            var err = sv.ZwrocBledyWydruku(DateTime.Today, DateTime.Today, "('B')", 0).Rows.Cast<System.Data.DataRow>().Single(r => (string)r["pc_id"] == "CPM-A");
            int drukId = (int)err["druk_id"];
            // The entry is requeued to CPM-B with status N, and its error text is cleared.
            sv.PonownieDrukuj(drukId, 99601, "Błąd", false, "CPM-B");
            Assert.Equal("N|CPM-B|-", Db.Scalar<string>("select status||'|'||pc_id||'|'||coalesce(opis,'-') from kolejka_wydruku where druk_id=@drukId", new { drukId }));
            sv.UsunZKolejki(drukId, 99601);
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kolejka_wydruku where druk_id=@drukId", new { drukId }));
            Assert.Throws<ArgumentException>(() => sv.ZwrocBledyWydruku(DateTime.Today, DateTime.Today, "('B'); delete from x", 0));
        }
            [Fact]
        public void PrintLogIsListedByDateAndRightsAndDocumentRequeued()
        {
            // Two log entries fall on 2001-02-03, one with a branch and one without. The third is
            // on 2001-02-05.
            Db.Exec(@"delete from log_wydruku where druk_id between 99611 and 99613; delete from kolejka_wydruku where pc_id='CPM-R';
                delete from uzytkownik where uzyt_id=99611; insert into uzytkownik(uzyt_id,nazwisko_imie) values (99611,'Log CPM');
                delete from s_filia where filia_id=99611; insert into s_filia(filia_id,skrot) values (99611,'FLOG');
                insert into log_wydruku(druk_id,nazwa_dokumentu,dok_id,uzyt_id,rodzaj_dokumentu,pc_id,data_wydruku,znacznik,filia_id) values
                    (99611,'FV A',1,99611,'F','CPM-P','2001-02-03 10:00','1',99611),(99612,'WZ B',2,99611,'W','CPM-P','2001-02-03 11:00','2',null),(99613,'FV C',3,99611,'F','CPM-P','2001-02-05','1',99611)");
            var sv = new SVKontrolaWydruku();
            var day = new DateTime(2001, 2, 3);
            // A null branch gives an empty branch short name.
            Assert.Equal(new[] { "FV A|FLOG", "WZ B|" }, sv.ZwrocLogiWydruku(day, day).Rows.Cast<System.Data.DataRow>().Select(r => $"{r["nazwa_dokumentu"]}|{r["filia_skrot"]}").OrderBy(x => x));
            Assert.True(sv.ZwrocMinMaxID(day, day, out int min, out int max));
            Assert.Equal("99611-99612", $"{min}-{max}");
            // The filter ('F1') selects FV A, whose type is F and flag is 1.
            Assert.Equal("FV A", sv.PobierzDaneFragment(min, max, "('F1')", day, day, 0).Rows.Cast<System.Data.DataRow>().Single()["nazwa_dokumentu"]);
            // With 99611 as the last argument, ('W2') returns nothing. WZ B is the row with type W
            // and flag 2, and its branch is null.
            Assert.Empty(sv.PobierzDaneFragment(min, max, "('W2')", day, day, 99611).Rows);

            // The values tuple keeps the :druk_id and :uzyt_id placeholders. The new queue row
            // takes 99611, the second argument, as its user.
            sv.PrzeniesDoDruku("(:druk_id, 99612, 'W', 'CPM-R', 'N', 'O', :uzyt_id, now(), 'Z', 'N', 'ponownie', 1, '2', null)", 99611);
            Assert.Equal("W|N|99611", Db.Scalar<string>("select rodzaj_dokumentu||'|'||status||'|'||uzyt_id from kolejka_wydruku where pc_id='CPM-R'"));
            Assert.Throws<ArgumentException>(() => sv.PrzeniesDoDruku("(1); delete from kolejka_wydruku", 99611));
        }
    }
}
