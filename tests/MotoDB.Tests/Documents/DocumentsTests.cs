/*
 * Tests document services against PostgreSQL: SVDokument (annotations, new warehouse documents,
 * numbering registers, supplier portal, reports), NumerationRepository, DownloadLogRepository,
 * SVMotoFaktura's PDF lookup and split-payment tags. Sql runs one statement on a fresh connection
 * and returns ExecuteScalar, binding arguments in order to :p0, :p1 and so on. Clean deletes by
 * one column. Each test removes its own rows (95xxx ids, names starting T95) before inserting, so
 * tests can be rerun without cleanup afterwards.
 */
using System;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models.Documents;
using SelroTro.MotoDB.WSAPI.Repositories;
using Xunit;

namespace MotoDB.Tests.Documents
{
    /// <summary>SVDokument against the database; rows use ids and names in the 95xxx range.</summary>
    public class DocumentsTests
    {
        /// <summary>
        /// Arguments are named "p" plus their position, matching :p0, :p1 in the text; null is sent
        /// as DBNull.Value.
        /// </summary>
        internal static object Sql(string sql, params object[] p)
        {
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(sql, conn);
                for (int i = 0; i < p.Length; i++) cmd.Parameters.AddWithValue("p" + i, p[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Table and column are spliced into the SQL text, so only fixed names are passed here; the
        /// id is bound as :p0.
        /// </summary>
        internal static void Clean(string table, string column, int id) => Sql($"delete from {table} where {column} = :p0", id);

        /// <summary>
        /// Saving the same annotation twice gives 'o' the first time and 's' the second. A currency
        /// of 0 and a contractor of 0 are stored as NULL, and listing with true drops inactive
        /// annotations.
        /// </summary>
        [Fact]
        public void AnnotationIsSavedOnceByNameAndListed()
        {
            var sv = new SVDokument();
            Sql("delete from s_adnotacja where nazwa like 'T95-%'");
            var da = new DocAnnotation { Nazwa = "T95-adn", Tekst = "Tekst", Aktywna = 'T', NaWZ = 'T', NrWaluty = 0, Kontr_id = 0 };

            Assert.Equal('o', sv.ZapiszAdnotacje(da));
            Assert.Equal('s', sv.ZapiszAdnotacje(da));
            // Currency 0 and no contractor are stored as NULL.
            Assert.Equal(DBNull.Value, Sql("select nr_waluty from s_adnotacja where nazwa = 'T95-adn'"));
            Assert.Equal(DBNull.Value, Sql("select kontr_id from s_adnotacja where nazwa = 'T95-adn'"));
            var rows = sv.ZaladujAdnotacje(true).Rows.Cast<System.Data.DataRow>();
            Assert.Contains(rows, r => r["nazwa"].ToString() == "T95-adn");

            Sql("update s_adnotacja set aktywna = 'N' where nazwa = 'T95-adn'");
            // Once set inactive, the annotation no longer appears in the list.
            Assert.DoesNotContain(sv.ZaladujAdnotacje(true).Rows.Cast<System.Data.DataRow>(), r => r["nazwa"].ToString() == "T95-adn");
        }

        /// <summary>
        /// A new W document takes the contractor's short name, keeps only the part of the number
        /// before the pipe, and gets default-to-WZ notes. The note bound to another contractor is
        /// left out, so one T95 note remains.
        /// </summary>
        [Fact]
        public void NewWarehouseDocumentGetsHeaderAndDefaultWzNotes()
        {
            var sv = new SVDokument();
            Sql("delete from dokument_mag where numer = 'T95/W/2'");
            Sql("delete from s_adnotacja where nazwa like 'T95-%'");
            Clean("kontrahent", "kontr_id", 95003); Clean("kontrahent", "kontr_id", 95005);
            Sql("insert into kontrahent(kontr_id, skrot, nazwa) values (95003, 'T95K', 'Kontrahent T95'), (95005, 'T95O', 'Other T95')");
            Sql("insert into s_adnotacja(nazwa, aktywna, domyslnie_do_wz) values ('T95-wz', 'T', 'T')");
            Sql("insert into s_adnotacja(nazwa, aktywna, domyslnie_do_wz, kontr_id) values ('T95-other', 'T', 'T', 95005)");

            int id;
            // The service's own connection is passed in and disposed when the block ends.
            using (var conn = sv.GetConnectionPostG())
                id = sv.UtworzNowyDokumentMag('W', 'Z', "T95/W/2|RZ", "", 'N', 95001, 1m, 95003, 0m, 0m, 1, 1, "", -1, "",
                    'F', 'N', 0m, 1, "", ZnacznikDokMag.BRAK, 'N', conn);

            Assert.True(id > 0);
            Assert.Equal("T95K", Sql("select kontr_skrot from dokument_mag where dokmag_id = :p0", id));
            Assert.Equal("T95/W/2", Sql("select numer from dokument_mag where dokmag_id = :p0", id));
            var notes = Convert.ToInt32(Sql("select count(*) from adnotacja a join s_adnotacja s on s.adn_id = a.adn_id where a.dokmag_id = :p0 and s.nazwa like 'T95-%'", id));
            Assert.Equal(1, notes);
        }

        [Fact]
        public void NumberingRegisterIsEditedMadeDefaultAndCopied()
        {
            var sv = new SVDokument();
            Sql("delete from dokumenty_numeracja where rodzaj = '~'");
            // Takes one more than the highest register id, so the test register cannot clash with
            // an existing one.
            int top = Convert.ToInt32(Sql("select coalesce(max(num_id), 0) + 1 from dokumenty_numeracja"));
            Sql("insert into dokumenty_numeracja(rodzaj, format, zerowanie, numer, num_id) values ('~', 'T95/{n}', 'R', 5, :p0)", top);
            // Edits format and counter of the test register without making it the default.
            Assert.True(sv.EdytujNumeracjeDokumentu('~', "T95/{n}/A", 'M', 7, false, top));
            Assert.Equal("T95/{n}/A|7", Sql("select format || '|' || numer from dokumenty_numeracja where rodzaj = '~' and num_id = :p0", top));
            Assert.Contains(top, sv.ZwrocDostepneRejestryNumeracji());
            // A new register copies the top one with its counter back at 1.
            Assert.Equal(1, sv.UtworzNowyRejestrNumeracji());
            // The new register id is top + 1, its counter is 1, and it is removed again.
            Assert.Equal(1, Convert.ToInt32(Sql("select numer from dokumenty_numeracja where rodzaj = '~' and num_id = :p0", top + 1)));
            Assert.True(sv.UsunRejestrNumeracji(top + 1));
            // Making it the default leaves one row of the kind, under register 0.
            Assert.True(sv.EdytujNumeracjeDokumentu('~', "T95/{n}/B", 'M', 8, true, top));
            Assert.Equal("0|8", Sql("select string_agg(num_id || '|' || numer, ',') from dokumenty_numeracja where rodzaj = '~'"));
            Sql("delete from dokumenty_numeracja where rodzaj = '~'");
            // After cleanup, kind '~' is gone from the numbering list.
            Assert.DoesNotContain(sv.ZwrocNumeracjeDokumenty().Rows.Cast<System.Data.DataRow>(), r => r["rodzaj"].ToString() == "~");
        }

        /// <summary>
        /// Reading the next number does not consume it: with 41 stored, both reads give 42. Storing
        /// 42 makes the next read 43, and an unknown document kind throws.
        /// </summary>
        [Fact]
        public void OtherNumberingGivesNextNumberUntilStored()
        {
            var repo = new SelroTro.MotoDB.Numeration.NumerationRepository();
            Sql("delete from numeracja_inne where dok = 'T95'");
            Sql("insert into numeracja_inne(dok, numer) values ('T95', 41)");
            Assert.Equal(42, repo.GetNextNumberForCreatingDocument("T95"));
            Assert.Equal(42, repo.GetNextNumberForCreatingDocument("T95"));
            repo.UpdateNumberForCreatingDocument(42, "T95");
            Assert.Equal(43, repo.GetNextNumberForCreatingDocument("T95"));
            Assert.ThrowsAny<Exception>(() => repo.GetNextNumberForCreatingDocument("T95-none"));
        }

        /// <summary>
        /// Builds a one-row DataRow shaped like a contractor record; a null date becomes DBNull.
        /// DataRowCollection.Add returns the added row.
        /// </summary>
        static System.Data.DataRow Contractor(int id, string pobieranie, object data)
        {
            var t = new System.Data.DataTable();
            t.Columns.Add("kontr_id", typeof(int)); t.Columns.Add("pobieranie_faktur"); t.Columns.Add("pobieranie_faktur_data", typeof(DateTime));
            return t.Rows.Add(id, pobieranie, data ?? DBNull.Value);
        }

        /// <summary>
        /// Invoices are offered only to contractors with pobieranie_faktur 'T'. Those dated before
        /// the contractor's date or flagged cancelled are skipped. A handed-out invoice is logged
        /// as 'Z' with the caller's IP and stays offered until receipt is confirmed.
        /// </summary>
        [Fact]
        public void SupplierPortalGivesNewInvoicesUntilDownloadConfirmed()
        {
            var sv = new SVDokument();
            Clean("kontrahent", "kontr_id", 95006); Clean("dokument_sp_pobrane", "kontr_id", 95006); Clean("dokument_sp", "kontr_id", 95006);
            Sql("insert into kontrahent(kontr_id, skrot, fiks, nr_cyvedor, pin) values (95006, 'T95P', 'F95006', 'C95006', '1234')");
            Sql(@"insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, podtyp, status, data_wystawienia, netto) values
                (95040, 95006, 'T95/FV/1', 'F', 'A', 'W', '2026-01-10', 100), (95041, 95006, 'T95/FV/2', 'F', 'A', 'W', '2025-12-01', 50),
                (95042, 95006, 'T95/FV/3', 'F', 'A', 'W', '2026-01-11', 70)");
            Sql("update dokument_sp set znacznik = 32 where doksp_id = 95042"); // cancelled (bit 32)
            var dr = Contractor(95006, "T", new DateTime(2026, 1, 1));

            // With pobieranie_faktur 'N' nothing is offered.
            Assert.Empty(sv.ZwrocNoweFaktury(Contractor(95006, "N", new DateTime(2026, 1, 1)), "10.9.5.1").Rows);
            var first = sv.ZwrocNoweFaktury(dr, "10.9.5.1");
            // Invoice 2 predates 2026-01-01 and invoice 3 is cancelled, so only invoice 1 appears,
            // with status N on its first hand-out.
            Assert.Equal("T95/FV/1|N", string.Join(",", first.Rows.Cast<System.Data.DataRow>().Select(r => r["numer"] + "|" + r["status_pob"])));
            Assert.Equal("Z|10.9.5.1", Sql("select status_pob || '|' || ip_pobrania from dokument_sp_pobrane where doksp_id = 95040"));
            // The second call shows the invoice again with status Z.
            Assert.Equal("Z", sv.ZwrocNoweFaktury(dr, "10.9.5.1").Rows[0]["status_pob"]);
            sv.PotwierdzenieOdbioruDokumentu(dr, "T95/FV/1", "10.9.5.1", "W");
            Assert.Empty(sv.ZwrocNoweFaktury(dr, "10.9.5.1").Rows);

            // The invoice is found by number, nr_cyvedor, fiks and PIN; a wrong PIN gives null
            // instead of an empty table.
            Assert.Equal(95040, Convert.ToInt32(sv.ZwrocDaneFakturyDostawcy("T95/FV/1", "C95006", "F95006", "1234").Rows[0]["doksp_id"]));
            Assert.Null(sv.ZwrocDaneFakturyDostawcy("T95/FV/1", "C95006", "F95006", "9999"));
        }

        /// <summary>
        /// F and K share the supplier-document log table; W uses the warehouse-document one.
        /// </summary>
        [Theory]
        [InlineData("F", "dokument_sp_pobrane", "doksp_id")]
        [InlineData("W", "dokument_mag_pobrane", "dokmag_id")]
        [InlineData("K", "dokument_sp_pobrane", "doksp_id")]
        public void DownloadLogGoesFromInProgressToDoneAndIsRemoved(string kind, string table, string column)
        {
            var repo = new SelroTro.MotoDB.WSAPI.Repositories.DownloadLogRepository(kind);
            Clean(table, column, 95050);
            Assert.Equal(DownloadStatus.NONE, repo.GetDownloadStatusInfo(95050).Status);
            // The log moves to in progress and records the IP; locking again with DONE updates the
            // same id.
            repo.LockToDownload(95050, "10.9.5.2", 95006, DownloadStatus.INPROGRESS);
            var log = repo.GetDownloadStatusInfo(95050);
            Assert.Equal(DownloadStatus.INPROGRESS, log.Status);
            Assert.Equal("10.9.5.2", log.IP);
            repo.LockToDownload(95050, "10.9.5.2", 95006, DownloadStatus.DONE);
            // A finished download is described as "Pobrany".
            Assert.Equal("Pobrany", repo.GetDownloadStatusInfo(95050).GetStatusDescription());
            repo.RemoveDownloadInfo(95050);
            Assert.Equal(DownloadStatus.NONE, repo.GetDownloadStatusInfo(95050).Status);
        }

        /// <summary>
        /// Looks up an invoice PDF by number, "FA 7/A" giving file O_FA_7_A.pdf, either in the 2026
        /// subfolder or in the root. A missing number, or a PA prefix whose files do not exist,
        /// gives null. A GUID-named temp folder isolates the files and is deleted at the end.
        /// </summary>
        [Fact]
        public void InvoicePdfIsFoundInDatedFolderOrArchiveRoot()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t95pdf" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "2026"));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "2026", "O_FA_7_A.pdf"), new byte[] { 1, 2 });
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "O_FA_8_A.pdf"), new byte[] { 3 });
            var sv = new SVMotoFaktura();
            Assert.Equal(new byte[] { 1, 2 }, sv.ZwrocFakturePdf(1, "FA 7/A", DateTime.Now.AddDays(-1), dir));
            Assert.Equal(new byte[] { 3 }, sv.ZwrocFakturePdf(1, "FA 8/A", DateTime.Now.AddDays(-1), dir));
            Assert.Null(sv.ZwrocFakturePdf(1, "FA 9/A", DateTime.Now.AddDays(-1), dir));
            Assert.Null(sv.ZwrocFakturePdf(1, "PA 7/A", DateTime.Now.AddDays(-1), dir));
            System.IO.Directory.Delete(dir, true);
        }

        [Fact]
        public void MppAndSplitPaymentTagsAreStoredOnDocument()
        {
            var sv = new SVDokument();
            Clean("dokument_mpp", "dok_id", 95060);
            // A document without a tag gives null.
            Assert.Null(sv.GetMppSPtagFromDocument(95060));
            using (var conn = sv.GetConnectionPostG()) sv.AddMppSPtagToDocument(95060, true, false, conn);
            // true and false are stored and read back as "T|N".
            Assert.Equal("T|N", sv.GetMppSPtagFromDocument(95060));
        }

        /// <summary>
        /// Report rows are found by fiks or short name, within a whole-day date range, for the
        /// listed kinds, newest first. Invoices with status 'S' and dates after the range are left
        /// out; collective corrections come in when the kinds include K.
        /// </summary>
        [Fact]
        public void DocumentReportListsInvoicesAndCollectiveCorrectionsOfContractor()
        {
            var sv = new SVDokument();
            Clean("kontrahent", "kontr_id", 95007); Clean("dokument_sp", "kontr_id", 95007); Clean("korekta_zbiorcza", "kontr_id", 95007);
            Sql("insert into s_waluta(nr_waluty, symbol) values (95, 'T95') on conflict do nothing");
            Sql("insert into kontrahent(kontr_id, skrot, fiks) values (95007, 'T95R', 'F95007')");
            Sql(@"insert into dokument_sp(kontr_id, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, termin_platnosci) values
                (95007, 'T95/R/1', 'F', 'W', '2026-02-10 15:00', 95, 10.5, 2.42, '2026-02-24'), (95007, 'T95/R/2', 'F', 'W', '2026-02-28 18:00', 95, 1, 0, null),
                (95007, 'T95/R/3', 'F', 'S', '2026-02-11', 95, 1, 0, null), (95007, 'T95/R/4', 'F', 'W', '2026-03-01', 95, 1, 0, null)");
            // A collective correction for the same contractor, dated inside the range.
            Sql("insert into korekta_zbiorcza(kontr_id, numer, data_wystawienia, nr_waluty, netto, vat) values (95007, 'T95/R/0', '2026-02-12', 95, -3, 0)");

            var rows = sv.RaportDokumenty("F95007", 0, new DateTime(2026, 2, 1), new DateTime(2026, 2, 28), "('F')", 0);
            // R/2, issued 28 Feb at 18:00, is still inside the range ending 28 Feb. R/3 has status
            // S and R/4 is dated in March.
            Assert.Equal(new[] { "T95/R/2", "T95/R/1" }, rows.Select(r => r.Split('|')[2]));
            // Each row is short name|fiks|number|dd-MM-yyyy date|net|VAT to two places|currency
            // symbol|due date|…
            Assert.StartsWith("T95R|F95007|T95/R/1|10-02-2026|10.50|2.42|T95|24-02-2026|", rows[1]);
            var withCorrections = sv.RaportDokumenty("T95R", 1, new DateTime(2026, 2, 1), new DateTime(2026, 2, 28), "('F','K')", 0);
            // Searching by short name with kinds F and K adds the collective correction R/0 last.
            Assert.Equal(new[] { "T95/R/2", "T95/R/1", "T95/R/0" }, withCorrections.Select(r => r.Split('|')[2]));
            // A kinds list carrying extra SQL is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => sv.RaportDokumenty("F95007", 0, DateTime.Today, DateTime.Today, "('F'); drop table x", 0));
        }

        /// <summary>
        /// Loads the unchecked D documents of contractor 95170 in branch 95 with their receipts and
        /// A documents, filtered by delivery kind. The commission flag keeps the D document linked
        /// to 'PzW 1/T95', and the normal flag keeps the one linked to 'Pz 2/T95'. D document 95172
        /// belongs to another contractor and never appears.
        /// </summary>
        [Fact]
        public void UncheckedPurchaseDocumentsOfContractorLoadWithTheirReceiptsByDeliveryKind()
        {
            var sv = new SVDokument();
            Sql("delete from pozycja where doksp_id between 95170 and 95172; delete from dokument_sp where doksp_id between 95170 and 95172; delete from dokument_mag where dokmag_id between 95170 and 95173");
            Sql(@"insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, filia_id, nr_dok_powiazanego) values
                (95170, 95170, 'T95/D/1', 'D', 'W', 95, 'PzW 1/T95'), (95171, 95170, 'T95/D/2', 'D', 'W', 95, 'Pz 2/T95'), (95172, 95171, 'T95/D/3', 'D', 'W', 95, 'Pz 3/T95')");
            Sql("insert into dokument_mag(dokmag_id, numer, rodzaj, status) values (95170, 'PzW 1/T95', 'W', 'Z'), (95171, 'Pz 2/T95', 'W', 'Z'), (95172, 'T95/A/1', 'A', 'Z'), (95173, 'Pz 3/T95', 'W', 'Z')");
            Sql("insert into pozycja(doksp_id, dokmag_id, ilosc) values (95170, 95170, 1), (95171, 95171, 1), (95170, 95172, 1), (95172, 95173, 1)");
            // Renders tables 0, 1 and 2 by the column doksp_id, dokmag_id and dokmag_id
            // respectively, with sorted ids joined by commas and the tables separated by '|'.
            Func<bool, bool, string> load = (commission, normal) =>
            {
                var ds = sv.ZaladujNaglowekDokumentuSpMagDlaPzD(95170, 95, commission, normal);
                return string.Join("|", new[] { "doksp_id", "dokmag_id", "dokmag_id" }.Select((c, i) =>
                    string.Join(",", ds.Tables[i].Rows.Cast<System.Data.DataRow>().Select(r => r[c].ToString()).OrderBy(x => x))));
            };
            // Headers of the D documents, then their receipts (W) and their A documents.
            Assert.Equal("95170,95171|95170,95171|95172", load(false, false));
            Assert.Equal("95170|95170|95172", load(true, false));
            // The normal kind has no A document, so the third part is empty.
            Assert.Equal("95171|95171|", load(false, true));
        }

        /// <summary>
        /// The WZ report sums gross values of unbilled lines per target. 2×10 on target F and 1×20
        /// on target G are 20 net each, so 24.60 gross at 23%, and 49.20 in total. The line with
        /// status S and the line already tied to a supplier document are left out.
        /// </summary>
        [Fact]
        public void WzReportSumsUnbilledGrossPerTarget()
        {
            var sv = new SVDokument();
            Clean("kontrahent", "kontr_id", 95008); Clean("uzytkownik", "uzyt_id", 95008); Clean("dokument_mag", "kontr_id", 95008); Clean("pozycja", "kontr_id", 95008);
            // Registers the 23% VAT rate used for the gross figures.
            Sql("insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (95, 23, 'T95') on conflict do nothing");
            Sql("insert into kontrahent(kontr_id, skrot, fiks, nr_obslugi) values (95008, 'T95W', 'F95008', 3)");
            Sql("insert into uzytkownik(uzyt_id, nazwisko_imie) values (95008, 'Sprzedawca T95')");
            int wz = Convert.ToInt32(Sql("insert into dokument_mag(kontr_id, numer, rodzaj, status, data_wystawienia, uzyt_id, filia_id, kurs, netto, vat) values (95008, 'T95/WZ/1', 'W', 'Z', '2026-02-10', 95008, 1, 1, 40, 9.2) returning dokmag_id"));
            Sql(@"insert into pozycja(dokmag_id, kontr_id, ilosc, cena, nr_stawki_vat, status, docelowo, doksp_id) values
                (:p0, 95008, 2, 10, 95, 'O', 'F', null), (:p0, 95008, 1, 20, 95, 'O', 'G', null), (:p0, 95008, 5, 1, 95, 'S', 'F', null), (:p0, 95008, 1, 3, 95, 'O', 'F', 95999)", wz);

            // Reports the single day 10 Feb for handling number 3, user 95008 and branch 1.
            var t = sv.ZwrocWzRaport(new DateTime(2026, 2, 10), new DateTime(2026, 2, 10), 3, ' ', false, 95008, true, new[] { 1 }, 95008);
            var r = t.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Sprzedawca T95", r["nazwisko_imie"]);
            Assert.Equal(24.60m, Convert.ToDecimal(r["dozaplatyFA"]));
            Assert.Equal(24.60m, Convert.ToDecimal(r["dozaplatyPG"]));
            Assert.Equal(49.20m, Convert.ToDecimal(r["dozaplaty"]));
            // With no document between 11 and 12 Feb, the report is empty.
            Assert.Empty(sv.ZwrocWzRaport(new DateTime(2026, 2, 11), new DateTime(2026, 2, 12), 0, ' ', false, 95008, false, null).Rows);
            // With MinValue dates and target 'G', the report gives exactly one row.
            Assert.Single(sv.ZwrocWzRaport(DateTime.MinValue, DateTime.MinValue, 0, 'G', false, 95008, false, null).Rows);
        }
    }
}
