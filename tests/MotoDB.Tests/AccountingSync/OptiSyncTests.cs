using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Import.Log;
using SelroTro.MotoDB.OptiSync;
using Stubs.OptiSync;
using Xunit;
using static MotoDB.Tests.AccountingSync.Db;

namespace MotoDB.Tests.AccountingSync
{
    // OptiSyncService and OptiSyncSynchronizer against the OptiSync stand-in (stubs/optisync).
    public class OptiSyncTests : IDisposable
    {
        /// <summary>
        /// Issue date used by most documents. GetDocumentsList and GetRaportList are queried with
        /// it.
        /// </summary>
        static readonly DateTime D = new DateTime(2003, 1, 13);
        /// <summary>
        /// These credentials match the ones written into ustawienia, so logins succeed unless a
        /// test changes the password.
        /// </summary>
        readonly OptiSyncStandIn _opti = new OptiSyncStandIn("opti13", "haslo13");

        /// <summary>
        /// xUnit builds a new instance for each test, so the fixture and settings are reset before
        /// every test.
        /// </summary>
        public OptiSyncTests()
        {
            Base();
            // The ustawienia row is inserted only when the table is empty and is then updated. The
            // consts JSON gives interface 2 the series S13 and interface 4 the register symbol
            // KASA13; the document and cash report tests assert exactly these values.
            Exec(@"update kontrahent set typ = 3, nipx = '9130000001', f_nazwa = 'Kontrahent 913 Sp. z o.o.', f_panstwo = 'POLSKA', f_miejscowosc = 'Lodz',
                       f_ulica_nr = 'Prosta 1', f_kod = '90-001', numer_konta = 'PL13 1111', nr_waluty = 913 where kontr_id = 913001;
                   update s_sposob_platnosci set nazwa_fk = 'P13' where nr_sposobu_platnosci in (91301, 91302);
                   insert into ustawienia (kontrola_reg) select 'T' where not exists (select 1 from ustawienia);
                   update ustawienia set optisync_adress = :adres, optisync_user = 'opti13', optisync_password = 'haslo13', optisync_settings = '{""Timeout"":30}',
                       optisync_methods_consts_data = :consts",
                new
                {
                    adres = _opti.BaseUrl,
                    consts = @"[{""MPInterface"":2,""Consts"":[{""BranchId"":0,""Type"":""DEFAULT"",""Data"":""{\""Seria\"":\""S13\"",\""RodzajPozycji\"":1}""}]},
                               {""MPInterface"":4,""Consts"":[{""BranchId"":0,""Type"":""DEFAULT"",""Data"":""{\""SymbolRejestru\"":\""KASA13\""}""}]}]"
                });
        }

        public void Dispose() => _opti.Dispose();

        /// <summary>
        /// Null when the source id was never mapped for that interface number. Interfaces 1, 2, 3,
        /// 4 and 6 are checked below for contractors, invoices, corrections, cash reports and the
        /// regular report.
        /// </summary>
        static int? Mapping(int mp, int id) => Scalar<int?>("select optisync_id from optisync_mapping where mp_interface = :mp and pbr_id = :id", new { mp, id });

        [Fact]
        public void AddContrahent_SendsContractorMapsItsIdAndSendsUpdatesUnderThatId()
        {
            var sync = new OptiSyncSynchronizer();
            // Before it is sent, the contractor appears among those still to be sent.
            Assert.Contains(913001, sync.GetContrahentList());
            new OptiSyncService().AddContrahent(new[] { 913001 });
            var sent = _opti.Stored("AddContrahent", 913001);
            Assert.Equal("91301", (string)sent["Kod"]);
            Assert.Equal("9130000001", (string)sent["Nip"]);
            Assert.Equal("PL", (string)sent["NipKraj"]);
            Assert.Equal("PL", (string)sent["Kraj"]);
            Assert.Equal(3, (int)sent["Typ"]);
            Assert.Equal("PL13 1111", (string)sent["Rachunki"][0]["Numer"]);
            // The target id returned for the contractor is stored as its interface-1 mapping.
            Assert.Equal((int)sent["DocelowyId"], Mapping(1, 913001));
            // After mapping, the synchronizer no longer offers the contractor.
            Assert.DoesNotContain(913001, sync.GetContrahentList());
            Assert.True(Scalar<int>("select count(*) from pbr_messages_log where pbr_id = 913001 and method_name = 'AddContrahent' and response like '%\"OK\"%'") >= 1);
            // The second send makes a second request reusing the mapped target id, and the mapping
            // stays a single row instead of being duplicated.
            new OptiSyncService().AddContrahent(new[] { 913001 });
            Assert.Equal(2, _opti.Requests.Count);
            Assert.Equal((int)sent["DocelowyId"], (int)_opti.Requests.Last().Item3["DocelowyId"]);
            Assert.Equal(1, Scalar<int>("select count(*) from optisync_mapping where mp_interface = 1 and pbr_id = 913001"));
        }

        [Fact]
        public void AddContrahent_SendsAContractorWithoutNip()
        {
            Exec("update kontrahent set nip = null where kontr_id = 913001");
            new OptiSyncService().AddContrahent(new[] { 913001 });
            var sent = _opti.Stored("AddContrahent", 913001);
            Assert.NotNull(sent);
            // With nip null, the sent NIP still comes from nipx, which the constructor set to
            // 9130000001.
            Assert.Equal("9130000001", (string)sent["Nip"]);
        }

        [Fact]
        public void AddDocument_DecemberSaleInvoicedAfterThe20thOfJanuary_GoesToTheJanuaryVatPeriod()
        {
            SalesDoc(913903, "F", "FA 25/01/2003", new DateTime(2003, 1, 25));
            // The transaction date is moved back to December 2002, while the issue date of 25
            // January stays.
            Exec("update dokument_sp set data_transakcji = '2002-12-15' where doksp_id = 913903");
            new OptiSyncService().AddDocument(new[] { 913903 }, new[] { 'F' });
            var fa = _opti.Stored("AddDocument", 913903);
            // The VAT period follows the January issue date, not the December transaction date.
            Assert.Equal(2003, (int)fa["RokVat"]);
            Assert.Equal(1, (int)fa["MiesiacVat"]);
        }

        [Fact]
        public void AddContrahent_RefusedLoginLeavesNoMappingAndLogsTheError()
        {
            Exec("update ustawienia set optisync_password = 'zle'");
            var before = Scalar<int>("select count(*) from log_bledow");
            new OptiSyncService().AddContrahent(new[] { 913001, 913999 });
            Assert.Null(Mapping(1, 913001));
            Assert.Empty(_opti.Requests);
            Assert.True(Scalar<int>("select count(*) from log_bledow") >= before + 2);
            Assert.True(Scalar<int>("select count(*) from optisync_timelog where method_id = 1 and creation_date > now() - interval '1 minute'") > 0);
        }

        [Fact]
        public void AddDocument_SendsInvoiceAndCorrectionOnlyOnce()
        {
            SalesDoc(913901, "F", "FA 13/01/2003", D);
            SalesDoc(913902, "K", "FK 2/01/2003", D.AddDays(2));
            // Turns 913902 into a correction of 913901. Its line goes from 3 pieces at 10.00 to 1
            // piece, and the average purchase price is 6.
            Exec(@"update dokument_sp set id_powiazanego = 913901, tytul_korekty = 'zwrot' where doksp_id = 913902;
                   update pozycja set koryg_id = 913901, ilosc = 1, ilosc_przed = 3, cena_przed = 10, status = 'K', srednia_cena_zakupu = 6 where poz_id = 913902;
                   update pozycja set zmieniona_nazwa = 'Filtr 13' where poz_id = 913901");
            var sync = new OptiSyncSynchronizer();
            Assert.Contains(sync.GetDocumentsList(D), a => a.Id == 913901 && a.Type == 'F');
            new OptiSyncService().AddDocument(new[] { 913901, 913902 }, new[] { 'F', 'K' });
            var fa = _opti.Stored("AddDocument", 913901);
            // Only the sequence part of "FA 13/01/2003" is sent as Numer; the series comes from
            // the interface-2 constant.
            Assert.Equal("13", (string)fa["Numer"]);
            Assert.Equal("S13", (string)fa["Seria"]);
            Assert.Equal(14, (int)fa["TerminPlatnosciDni"]);
            var line = fa["Elementy"].Single();
            // 30 is 3 × 10.00, the line value before the document's 3% skonto.
            Assert.Equal(30m, (decimal)line["Wartosc"]);
            Assert.Equal("23", (string)line["StawkaVAT"]);
            Assert.Equal("T13A1", (string)line["Opis"]);
            Assert.Equal("Filtr 13", (string)line["TowarNazwa"]);
            Assert.Equal("GTU_07", (string)fa["KodyJpk"].Single()["Wartosc"]);
            var fk = _opti.Stored("AddDocument", 913902);
            Assert.Equal("FA 13/01/2003", (string)fk["DokumentKorygowany"]);
            var kline = fk["Elementy"].Single();
            Assert.Equal(3m, (decimal)kline["IloscPrzed"]);
            Assert.Equal(1m, (decimal)kline["IloscPo"]);
            // The cost of the correction is (1 − 3) × 6 = −12: two returned pieces at the average
            // purchase price.
            Assert.Equal(-12m, (decimal)kline["Koszt"]);
            // Invoices and corrections are mapped under different interface numbers, 2 and 3.
            Assert.NotNull(Mapping(2, 913901));
            Assert.NotNull(Mapping(3, 913902));
            Assert.DoesNotContain(sync.GetDocumentsList(D), a => a.Id == 913901);
            // SendOnlyNewDocument skips both documents because they are already mapped, so the
            // request count stays at the two made by AddDocument.
            new OptiSyncService().SendOnlyNewDocument(new[] { 913901, 913902 }, new[] { 'F', 'K' });
            Assert.Equal(2, _opti.Requests.Count);
        }

        [Fact]
        public void RegularRaport_SumsFiscalInvoicesAndReceiptsOfTheDayPerPaymentAndVat()
        {
            var d = D.AddDays(2);
            SalesDoc(913911, "F", "FA 11/01/2003", d, 91302);
            SalesDoc(913912, "G", "PAR 12/01/2003", d, 91302);
            SalesDoc(913913, "F", "FA 13/13/2003", d, 91302);
            // All three documents get the same entry date, and only 913911 is marked as
            // fiscalized.
            Exec("update dokument_sp set data_wprowadzenia = :d, zafiskalizowany = case when doksp_id = 913911 then 'T' else 'N' end where doksp_id between 913911 and 913913", new { d });
            var service = new OptiSyncService();
            // Only the fiscalized invoice is listed for sending on its own.
            Assert.Equal(new[] { Tuple.Create(913911, 'F') }, service.GetDocumentsToSendFromRegularRaportDate(d).ToArray());
            service.AddRegularRaport(d);
            // The regular report is stored and mapped under id 301150 rather than a 913xxx id;
            // Base clears that range.
            var raport = _opti.Stored("AddDocument", 301150);
            Assert.Equal("00000", (string)raport["KontrahentKod"]);
            // The report carries a single element of −60, the negative of two 30.00 lines.
            Assert.Equal(-60m, (decimal)raport["Elementy"].Single()["Wartosc"]);
            Assert.NotNull(Mapping(6, 301150));
        }

        [Fact]
        public void AddCashRaport_SendsReportWithItsRecordsAndClosingDate()
        {
            Exec(@"insert into kasa_raport (rap_id, kasa_id, numer, data_otwarcia, data_zamkniecia) values (913951, 913, 'RK 13/9', '2003-01-13 08:00', '2003-01-14 18:00');
                   insert into kasa_dokument (dok_id, rap_id, numer, status_dok, kontr_id, data_wystawienia) values (913951, 913951, 'KP 13/9', 'W', null, '2003-01-13 09:00');
                   insert into kasa_pozycja (poz_id, dok_id, opis, wartosc, status_poz) values (913951, 913951, 'wplata', 50, 'W')");
            Assert.Contains(913951, new OptiSyncSynchronizer().GetRaportList(D));
            new OptiSyncService().AddCashRaport(new[] { 913951 });
            var r = _opti.Stored("AddRaport", 913951);
            Assert.Equal("KASA13", (string)r["SymbolRejestru"]);
            Assert.Equal(new DateTime(2003, 1, 14), (DateTime)r["DataZamkniecia"]);
            var zapis = r["Zapisy"].Single();
            Assert.Equal("00000", (string)zapis["PodmiotKod"]);
            Assert.Equal(50m, (decimal)zapis["Kwota"]);
            Assert.NotNull(Mapping(4, 913951));
            Assert.DoesNotContain(913951, new OptiSyncSynchronizer().GetRaportList(D));
        }

        [Fact]
        public void ImportLog_ConfirmsDeferredMappingAndRejectsOtherIds()
        {
            _opti.Deferred = true;
            Exec("delete from optisync_incoming_messages_log where task_id = 913");
            var service = new OptiSyncService();
            service.AddContrahent(new[] { 913001 });
            Assert.Equal(-1, Mapping(1, 913001));
            int id = (int)_opti.Stored("AddContrahent", 913001)["DocelowyId"];
            // Builds an incoming OK log for task 913 carrying the given source and target ids, and
            // returns the service's response.
            Func<int, int, ImportLogResponse> confirm = (zrodlowy, docelowy) => service.ImportLog(new Log
            {
                Method = "AddContrahent", Status = "OK", TaskId = 913, OutputData = new JObject { ["ZrodlowyId"] = zrodlowy, ["DocelowyId"] = docelowy, ["Kod"] = "91301" }.ToString()
            });
            // An empty error message means the confirmation was accepted. The mapping then holds
            // the real id, and its mapping_data is cleared to an empty string.
            Assert.Equal("", confirm(913001, id).Error.Message);
            Assert.Equal(id, Mapping(1, 913001));
            Assert.Equal("", Scalar<string>("select mapping_data from optisync_mapping where mp_interface = 1 and pbr_id = 913001"));
            // Confirming the same contractor with a different target id is rejected, and so is a
            // source id that has no contractor row.
            Assert.Contains("innego Id", confirm(913001, id + 1).Error.Message);
            Assert.Contains("nie istnieje", confirm(913998, 1).Error.Message);
            // All three ImportLog calls are logged as incoming messages, rejected ones included.
            Assert.Equal(3, Scalar<int>("select count(*) from optisync_incoming_messages_log where task_id = 913"));
            _opti.Deferred = false;
            service.AddContrahent(new[] { 913001 });
            // Once confirmed, later sends reuse the target id.
            Assert.Equal(id, (int)_opti.Requests.Last().Item3["DocelowyId"]);
        }

        [Fact]
        public void RequestLogger_KeepsRequestAndResponse()
        {
            var logger = new RequestLogger();
            // LogRequest returns the log row id, and LogResponse updates that same row.
            int id = logger.LogRequest("g913", global::OptiSync.Method.AddDocument, global::OptiSync.Enums.MPInterface.AddDocument, 913777, "{}");
            logger.LogResponse(id, System.Net.HttpStatusCode.OK, "{\"Status\":\"OK\"}");
            // The stored status is the numeric HTTP code, 200 for OK.
            Assert.Equal(200, Scalar<int>("select status from optisync_messages_log where id = :id and pbr_id = 913777 and method_name = 'AddDocument' and mp_interface = 2", new { id }));
        }
    }
}
