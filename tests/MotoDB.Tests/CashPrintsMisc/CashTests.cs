/*
 * Integration tests that drive SVKasa against the shared test database and check what it wrote
 * with direct SQL through Db. Each test first calls Setup, which removes every row tied to the
 * fixed branch, register and user ids and reseeds the numbering rows, so the expected numbers such
 * as "RK 1/year" and "KP 1/year" come out the same on every run. A test opens or reopens a daily
 * report through ZwrocOtwartyLubNowyRaport, adds documents and lines to it, and then asserts
 * values, states and print queue rows. The Dokument helper captures the usual order: save a
 * document header first, then its first line.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    /// <summary>
    /// All tests in this class reuse the same ids, and Setup deletes their rows. By default xUnit
    /// runs the tests of one class one after another, so one test does not clear another's data
    /// mid-run.
    /// </summary>
    public class CashTests
    {
        /// <summary>
        /// One number serves as branch, register and user id. Every row the tests own can then be
        /// found and removed by that single value.
        /// </summary>
        const int Filia = 99301, Kasa = 99301, Uzyt = 99301;

        static void Setup()
        {
            // Rows are removed child first: lines, then documents, then internal reports, then
            // reports, so nothing is left pointing at a deleted report. The branch is recreated
            // with num_id equal to its own id and kasa_id set to Kasa, which ties it to the
            // numbering rows and the register. The three counters of kinds 'U', 'Q' and 'H' start
            // at 0. The first number issued is therefore 1 with the year, e.g. "RK 1/2026".
            Db.Exec(@"delete from kasa_pozycja where dok_id in (select dok_id from kasa_dokument where rap_id in (select rap_id from kasa_raport where kasa_id=@k));
                delete from kasa_dokument where rap_id in (select rap_id from kasa_raport where kasa_id=@k);
                delete from kasa_raport_wewnetrzny where rap_id in (select rap_id from kasa_raport where kasa_id=@k);
                delete from kasa_raport where kasa_id=@k;
                delete from s_filia where filia_id=@f; insert into s_filia(filia_id,num_id,skrot,kasa_id) values (@f,@f,'CPM',@k);
                delete from uzytkownik where uzyt_id=@u; insert into uzytkownik(uzyt_id,nazwisko_imie) values (@u,'Kasjer CPM');
                delete from dokumenty_numeracja where num_id=@f;
                insert into dokumenty_numeracja(rodzaj,format,zerowanie,numer,num_id) values ('U','RK {NR}/{RRRR}','N',0,@f),('Q','KP {NR}/{RRRR}','N',0,@f),('H','KW {NR}/{RRRR}','N',0,@f);",
                new { k = Kasa, f = Filia, u = Uzyt });
        }

        /// <summary>
        /// Saves a final document in report rap and gives it one line of the given value. It
        /// returns the document id and hands back the document number. The pozNr check confirms the
        /// document was new.
        /// </summary>
        static int Dokument(SVKasa sv, int rap, char rodzaj, decimal wartosc, out string nr)
        {
            // The false flag marks the document as final rather than prepared. The two zeros after
            // it are the prepared-document id and the internal report id: later tests pass prep
            // and rwA in those places.
            Assert.True(sv.ZapiszDokumentKasowy(rap, DateTime.Now, 0, Uzyt, rodzaj, Filia, false, 0, 0, 'W', "uw", out int dok, out nr));
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok, 0, "poz", wartosc, Uzyt, out _, out int pozNr));
            Assert.Equal(1, pozNr);
            return dok;
        }

        [Fact]
        public void DailyReportOpensClosesWithKpMinusKwReopensTodayAndRollsOverStale()
        {
            Setup();
            var sv = new SVKasa();
            // When no report is open and creation is not requested, the result is null, not an
            // empty table.
            Assert.Null(sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, false));
            // The first report draws on the 'U' counter, so it is numbered "RK 1/<year>".
            var rap = sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0];
            int rapId = (int)rap["rap_id"];
            Assert.Equal($"RK 1/{DateTime.Now.Year}", rap["numer"]);

            Dokument(sv, rapId, 'P', 100m, out string kp);
            Dokument(sv, rapId, 'W', 30m, out string kw);
            // KP and KW documents have separate counters, and each one starts at 1.
            Assert.Equal($"KP 1/{DateTime.Now.Year}|KW 1/{DateTime.Now.Year}", kp + "|" + kw);
            // Passing 0, 0, null and null applies no drawer or issuer filter, so both documents of
            // the report are listed.
            Assert.Equal(2, sv.ZwrocDokumentyKasowe(rapId, 0, 0, null, null).Rows.Count);

            Assert.True(sv.ZamknijRaportKasowy(rapId, Uzyt));
            // The closing value is the opening 0, plus the KP of 100, minus the KW of 30, which
            // gives 70.
            Assert.Equal(70m, Db.Scalar<decimal>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));
            Assert.Single(sv.ZwrocRaportyKasowe('Z', Kasa).Rows);

            // Closed today: asking again reopens the same report.
            Assert.Equal(rapId, (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"]);
            // Reopening the report clears its closing value back to null.
            Assert.Null(Db.Scalar<decimal?>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));

            // Open from an earlier day: it is closed and a new one starts from its closing value.
            Db.Exec("update kasa_raport set data_otwarcia = data_otwarcia - interval '1 day' where rap_id=@rapId", new { rapId });
            var nowy = sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0];
            Assert.NotEqual(rapId, (int)nowy["rap_id"]);
            // The new report opens with 70, the closing value of the stale report, which that call
            // closed.
            Assert.Equal(70m, (decimal)nowy["wart_otwarcia"]);
            Assert.Equal("Z", Db.Scalar<string>("select stan from kasa_raport where rap_id=@rapId", new { rapId }));
            // With 'W', both the closed report and the new open one are returned.
            Assert.Equal(2, sv.ZwrocRaportyKasowe('W', Kasa).Rows.Count);
        }

        [Fact]
        public void DocumentLinesAreEditedDeletedAndDocumentCancelled()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            int dok = Dokument(sv, rapId, 'P', 50m, out _);
            // A second line on the same document gets number 2, and the document value becomes 50
            // + 25 = 75.
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok, 0, "druga", 25m, Uzyt, out int poz2, out int nr2));
            Assert.Equal(2, nr2);
            Assert.Equal(75m, Db.Scalar<decimal>("select wartosc from kasa_dokument where dok_id=@dok", new { dok }));
            Assert.True(sv.EdytujPozycjeDokumentuKasowego(dok, poz2, "zmieniona", 5m, Uzyt, 0));
            // Editing the second line from 25 to 5 updates the total to 50 + 5 = 55.
            Assert.Equal(55m, Db.Scalar<decimal>("select wartosc from kasa_dokument where dok_id=@dok", new { dok }));
            Assert.True(sv.UsunPozycjeDokumentuKasowego(poz2, dok, Uzyt, true));
            Assert.Single(sv.ZwrocPozycjeDokumentu(dok).Rows);
            Assert.True(sv.AktualizujUwagiDokKasowy(dok, "nowe uwagi", Uzyt));
            Assert.True(sv.UsunDokumentKasowy(dok, Uzyt, "pomylka"));
            // Cancelling sets status 'S'. It also overwrites the remarks with the reason, so "nowe
            // uwagi" is gone.
            Assert.Equal("S|pomylka", Db.Scalar<string>("select status_dok||'|'||uwagi from kasa_dokument where dok_id=@dok", new { dok }));
            // A cancelled document no longer counts in the closing value.
            Assert.True(sv.ZamknijRaportKasowy(rapId, Uzyt));
            // The report closes at 0: it opened at 0, and the cancelled 50 is not counted.
            Assert.Equal(0m, Db.Scalar<decimal>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));
        }

        [Fact]
        public void PreparedDocumentTurnedFinalKeepsTheValueOfItsLiveLines()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            // The true flag creates a prepared document. It gets the placeholder number "KP
            // PRZYGOTOWANIE" and does not use the KP counter.
            Assert.True(sv.ZapiszDokumentKasowy(rapId, DateTime.Now, 0, Uzyt, 'P', Filia, true, 0, 0, 'W', "", out int prep, out string nrPrep));
            Assert.Equal("KP PRZYGOTOWANIE", nrPrep);
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(prep, 0, "pierwsza", 50m, Uzyt, out _, out _));
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(prep, 0, "druga", 25m, Uzyt, out int poz2, out _));
            Assert.True(sv.UsunPozycjeDokumentuKasowego(poz2, prep, Uzyt, false));
            // Passing prep as the source id turns the prepared document into a final one. It still
            // gets "KP 1/<year>", which shows the prepared document never advanced the counter.
            Assert.True(sv.ZapiszDokumentKasowy(rapId, DateTime.Now, 0, Uzyt, 'P', Filia, false, prep, 0, 'W', "", out int dok, out string nr));
            Assert.Equal($"KP 1/{DateTime.Now.Year}", nr);
            // The final value is 50: the deleted line of 25 is not carried over.
            Assert.Equal(50m, Db.Scalar<decimal>("select wartosc from kasa_dokument where dok_id=@dok", new { dok }));
        }

        [Fact]
        public void DocumentNeedsAnOpenReport()
        {
            Setup();
            // Report id -5 does not exist, so the save is refused with false.
            Assert.False(new SVKasa().ZapiszDokumentKasowy(-5, DateTime.Now, 0, Uzyt, 'P', Filia, false, 0, 0, 'W', "", out _, out _));
        }

        [Fact]
        public void CashPrintsAreQueuedWithBranchUnlessStationIsMarked()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            // Old queue rows with this dok_id are cleared, so string_agg below sees only the two
            // prints made here.
            Db.Exec("delete from kolejka_wydruku where dok_id=@rapId", new { rapId });
            Assert.True(sv.DrukujRaportKasowy(rapId, Uzyt, Filia, "PC-CPM"));
            Assert.True(sv.DrukujRaportKasowy(rapId, Uzyt, Filia, "PC-CPM|"));
            var rows = Db.Scalar<string>("select string_agg(pc_id||':'||coalesce(filia_id::text,'-')||':'||rodzaj_dokumentu||status, ',' order by druk_id) from kolejka_wydruku where dok_id=@rapId", new { rapId });
            // "PC-CPM" is queued with the branch id. "PC-CPM|" with a trailing bar is stored as
            // pc_id "PC-CPM" with a null branch, shown as '-'. Both rows have kind U and status N.
            Assert.Equal($"PC-CPM:{Filia}:UN,PC-CPM:-:UN", rows);

            // A KW document goes to the queue as kind 'H', marked printed, with the PDF flag.
            int dok = Dokument(sv, rapId, 'W', 10m, out _);
            Db.Exec("delete from kolejka_wydruku where dok_id=@dok", new { dok });
            // The final true argument is the one that shows up as druk_pdf 'Y' in the queue row.
            Assert.True(sv.WydrukujDokumentKasowy(dok, 'W', Uzyt, "PC-CPM", Filia, true));
            Assert.Equal($"H|{Filia}|Y|T", Db.Scalar<string>("select k.rodzaj_dokumentu||'|'||k.filia_id||'|'||k.druk_pdf||'|'||d.stan_wydruku from kolejka_wydruku k join kasa_dokument d on d.dok_id=k.dok_id where k.dok_id=@dok and k.rodzaj_dokumentu='H'", new { dok }));
        }
            [Fact]
        public void InternalDrawersTransferCashAndCloseWithCountProtocol()
        {
            Setup();
            // The 'K' counter starts at 0 this year, so the first transfer protocol is "1/<year>".
            // The 'R' counter holds 3 but is dated a year back, which is what makes the report
            // protocol at 161 restart at 1.
            Db.Exec(@"delete from kasa_wewnetrzna where filia_id=@f; delete from kasa_numeracja where dok in ('K','R');
                insert into kasa_numeracja(dok,numer,data) values ('K',0,now()),('R',3,now() - interval '1 year');", new { f = Filia });
            var sv = new SVKasa();
            Assert.True(sv.DodajKaseWewnetrzna("CPM-A", "PC-CPM-A", Filia, Kasa));
            Assert.True(sv.DodajKaseWewnetrzna("CPM-B", "PC-CPM-B", Filia, Kasa));
            // Each drawer is found again by its PC name to learn its generated kasa_id.
            int kA = (int)sv.ZwrocKaseDlaPC("PC-CPM-A").Rows[0]["kasa_id"], kB = (int)sv.ZwrocKaseDlaPC("PC-CPM-B").Rows[0]["kasa_id"];
            Assert.Equal(2, sv.ZwrocDostepneKasyWewFilii(Filia).Rows.Count);
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            // A first argument of 0 opens a fresh internal report under the main report. At 154,
            // passing rwA instead closes that report and opens the next one.
            int rwA = (int)sv.OtworzNowyRaportKasowy(0, Uzyt, kA, rapId).Rows[0]["rapwew_id"];
            int rwB = (int)sv.OtworzNowyRaportKasowy(0, Uzyt, kB, rapId).Rows[0]["rapwew_id"];
            Assert.Equal(rwA, (int)sv.ZwrocOtwartyRaportKasowyWew(kA).Rows[0]["rapwew_id"]);
            // The internal report id rwA puts this deposit into drawer A.
            Assert.True(sv.ZapiszDokumentKasowy(rapId, DateTime.Now, 0, Uzyt, 'P', Filia, false, 0, rwA, 'W', "", out int dok, out _));
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok, 0, "wplata", 500m, Uzyt, out _, out _));

            // The transfer returns two document numbers, one per drawer. The protocol numbered
            // "1/<year>" is linked to the target document in drawer B.
            var nr = sv.StworzDokumentPrzesunieciaKasowego(rapId, Uzyt, Filia, rwA, rwB, "przesuniecie", 200m, "PC-CPM");
            Assert.Equal(2, nr.Length);
            Assert.Equal($"1/{DateTime.Now.Year}", Db.Scalar<string>("select numer from kasa_protokol_kasa where dok_docelowo_id=(select dok_id from kasa_dokument where rapwew_id=@rwB)", new { rwB }));
            // Drawer A now holds two documents: the 500 deposit and the outgoing 200 transfer.
            Assert.Equal(2, sv.ZwrocDokumentyKasowe(rapId, kA, rwA, null, null).Rows.Count);

            // Closing drawer A: 0 + 500 - 200; the next report opens with that value.
            var nowyA = sv.OtworzNowyRaportKasowy(rwA, Uzyt, kA, rapId).Rows[0];
            Assert.Equal(300m, (decimal)nowyA["wartosc_otwarcia"]);
            Assert.Equal("Z|300.00", Db.Scalar<string>("select status||'|'||wartosc_zamkniecia from kasa_raport_wewnetrzny where rapwew_id=@rwA", new { rwA }));
            // With true, only the open report of drawer A is returned. With false, the closed one
            // is returned as well.
            Assert.Single(sv.ZwrocRaportKasowyWew(kA, rapId, true).Rows);
            Assert.Equal(2, sv.ZwrocRaportKasowyWew(kA, rapId, false).Rows.Count);

            Db.Exec("delete from kasa_protokol_raport where raport_zrodlo_id=@rwA", new { rwA });
            // A counted 290 is recorded against the computed 300 of the closed report. The station
            // string uses the trailing-bar form.
            sv.ZapiszProtokolRaportowy(rwA, (int)nowyA["rapwew_id"], Uzyt, 290m, Filia, "PC-CPM|");
            // The counter of an earlier year restarts at 1.
            Assert.Equal($"1/{DateTime.Now.Year}|290.00|300.00", Db.Scalar<string>(
                "select numer||'|'||wartosc_stwierdzona||'|'||wartosc_wyliczona from kasa_protokol_raport where raport_zrodlo_id=@rwA", new { rwA }));
            Assert.True(sv.EdytujKaseWewnetrzna(kB, "CPM-B2", "PC-CPM-C"));
            // After the edit, drawer B belongs to PC-CPM-C, so looking it up by its old PC name
            // returns null.
            Assert.Null(sv.ZwrocKaseDlaPC("PC-CPM-B"));
            Assert.True(sv.UsunKaseWewnetrzna(kB));
            // After drawer B is deleted, only drawer A is left in the branch.
            Assert.Single(sv.ZwrocDostepneKasyWewFilii(Filia).Rows);
        }

        /// <summary>
        /// A note of kind "K" yields a cash document of kind 'P', and "$" yields 'W'. The seeded
        /// payment method has kasa='T', and the note value is 40.
        /// </summary>
        [Theory]
        [InlineData("K", 'P')]
        [InlineData("$", 'W')]
        public void DepositNoteGetsCashDocumentLinkedToItsSalesDocument(string rodzaj, char kind)
        {
            Setup();
            Db.Exec(@"delete from nota_kaucyjna where nota_id=99311; delete from dokument_sp where doksp_id=99312; delete from s_sposob_platnosci where nr_sposobu_platnosci=99313;
                insert into s_sposob_platnosci(nr_sposobu_platnosci,nazwa,kasa) values (99313,'CPM got','T');
                insert into dokument_sp(doksp_id,kontr_id,filia_id,numer,rodzaj) values (99312,null,@f,'FV CPM','F');
                insert into nota_kaucyjna(nota_id,doksp_id,numer,rodzaj,nr_sposobu_platnosci,wartosc) values (99311,99312,'NK CPM',@r,99313,40)", new { f = Filia, r = rodzaj });
            var sv = new SVKasa();
            // The method uses the caller's connection, which the using block disposes afterwards.
            // No report is opened beforehand, yet the query below finds the document under a
            // report of register Kasa.
            using (var conn = sv.GetConnectionPostG()) sv.StworzDokumentKasowyDlaKaucji(99311, Uzyt, conn);
            // The line links back to sales document 99312 and carries the note number as its
            // description. Setup left no other documents for this register, so this is the only
            // row.
            Assert.Equal($"{kind}|40.00|99312|NK CPM", Db.Scalar<string>(@"select kd.rodzaj||'|'||kd.wartosc||'|'||kp.doksp_id||'|'||kp.opis from kasa_dokument kd join kasa_pozycja kp on kp.dok_id=kd.dok_id
                join kasa_raport kr on kr.rap_id=kd.rap_id where kr.kasa_id=@k", new { k = Kasa }));
        }

        [Fact]
        public void CashExportListsLivePositionsAndDeletedRepaymentsReport()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            Dokument(sv, rapId, 'P', 100m, out _);
            int dok2 = Dokument(sv, rapId, 'W', 30m, out _);
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok2, 0, "druga", 5m, Uzyt, out int poz, out _));
            // A 5 line is added and then deleted, so the export below shows W:30.00, not 35.00.
            Assert.True(sv.UsunPozycjeDokumentuKasowego(poz, dok2, Uzyt, true));
            var t = sv.ZwrocRaportyKasoweEksport(rapId, Kasa, DateTime.Today, DateTime.Today);
            Assert.Equal("P:100.00,W:30.00", string.Join(",", t.Rows.Cast<DataRow>().Select(r => $"{r["rodzaj"]}:{r["wartosc"]}")));
            // A range from three days ago to two days ago, with report 0, returns nothing.
            Assert.Empty(sv.ZwrocRaportyKasoweEksport(0, Kasa, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-2)).Rows);

            // One repayment is marked 'S', with a deleting user and date. The other is 'W' and has
            // neither.
            Db.Exec(@"delete from wierzytelnosc_splata where wierz_id=99321; delete from wierzytelnosc where wierz_id=99321;
                insert into wierzytelnosc(wierz_id,numer,filia_id,kontr_skrot) values (99321,'FV CPM',@f,'KCPM');
                insert into wierzytelnosc_splata(wierz_id,wartosc,status,uzyt_id,uzyt_id_skasowal,data_skasowania) values (99321,12,'S',@u,@u,now()),(99321,13,'W',@u,null,null)", new { f = Filia, u = Uzyt });
            var s = sv.RaportSkasowaneSplaty(DateTime.Today, DateTime.Today, Filia);
            // Only the deleted repayment of 12 is listed, along with the user's name.
            Assert.Equal("FV CPM|12.00|Kasjer CPM", string.Join(",", s.Rows.Cast<DataRow>().Select(r => $"{r["numer"]}|{r["wartosc"]}|{r["uzyt_skas"]}")));
        }
            [Fact]
        public void DocumentsAreFilteredByIssuerAndDrawerAndLastOneOfContractorFound()
        {
            Setup();
            // Drawer 99302 is created with no PC, so it can only be reached by its id.
            Db.Exec(@"delete from kasa_wewnetrzna where filia_id=@f; insert into kasa_wewnetrzna(kasa_id,nazwa,pc_id,filia_id) values (99302,'CPM-W',null,@f);
                delete from kontrahent where kontr_id=99303; insert into kontrahent(kontr_id,skrot) values (99303,'KCASH');", new { f = Filia });
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            int rw = (int)sv.OtworzNowyRaportKasowy(0, Uzyt, 99302, rapId).Rows[0]["rapwew_id"];
            // The user's open reports include the internal report just opened.
            Assert.Contains(sv.ZwrocOtwartyRaportKasowyUzytkownika(Uzyt).Rows.Cast<DataRow>(), r => (int)r["rapwew_id"] == rw);
            Assert.True(sv.ZapiszDokumentKasowy(rapId, DateTime.Now, 0, Uzyt, 'P', Filia, false, 0, rw, 'W', "", out int d1, out _));
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(d1, 0, "a", 5m, Uzyt, out _, out _));
            int d2 = Dokument(sv, rapId, 'P', 7m, out _);
            sv.AktualizujKontrahenta(d2, 99303, Uzyt);

            // Only d2 has contractor 99303, so it is the one returned as that contractor's last
            // 'P' document.
            Assert.Equal(new[] { d2 }, sv.ZwrocOstatniDokumentKasowy(rapId, 99303, Uzyt, 'P', 0, 'W').Rows.Cast<DataRow>().Select(r => (int)r["dok_id"]));
            Assert.Equal("KCASH", sv.ZwrocDokumentyKasowe(rapId, 0, 0, new[] { Uzyt }, null).Rows.Cast<DataRow>().Single(r => (int)r["dok_id"] == d2)["skrot"]);
            // Filtering by drawer 99302 returns only d1, because d2 was saved without an internal
            // report.
            Assert.Equal(new[] { d1 }, sv.ZwrocDokumentyKasowe(rapId, 0, 0, null, new[] { 99302 }).Rows.Cast<DataRow>().Select(r => (int)r["dok_id"]));
            // Issuer id -1 matches no one, so the list is empty.
            Assert.Empty(sv.ZwrocDokumentyKasowe(rapId, 0, 0, new[] { -1 }, null).Rows);
            Assert.Equal("Kasjer CPM", sv.GetUsersForGivenCashDocument(rapId, 0, 0).Single().SurnameAndName);
            Assert.Equal("CPM-W", sv.GetCashRegistersForGivenCashDocument(rapId, 99302, 0).Single().Name);

            sv.UsunDokumentIWszystkiePozycje(d2);
            // The two counts add up to 0, meaning both the lines and the header of d2 are gone.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kasa_pozycja where dok_id=@d2", new { d2 }) + Db.Scalar<int>("select count(*) from kasa_dokument where dok_id=@d2", new { d2 }));
        }
    }
}
