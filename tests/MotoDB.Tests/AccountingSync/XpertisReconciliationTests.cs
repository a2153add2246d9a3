/*
 * Tests reconciliation and invoice-number import against a separate PostgreSQL database named
 * xpertis. Xpertis creates that database if needed, loads the stub schema script and then runs the
 * test's own rows. SVEkspertis reads from that database and compares it with, or writes into, the
 * dokument_sp rows made by the Base and SalesDoc helpers.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.AccountingSync.Db;

namespace MotoDB.Tests.AccountingSync
{
    // SVEkspertis against the Xpertis stand-in (stubs/xpertis: its own database, read over ODBC).
    public class XpertisReconciliationTests
    {
        /// <summary>
        /// CallerFilePath supplies this source file's path, so the schema script is found relative
        /// to the source tree and not the build output. The script runs before the given SQL on
        /// every call.
        /// </summary>
        static void Xpertis(string sql, object p = null, [CallerFilePath] string src = "")
        {
            using (var c = SVDBManager.OpenConnection())
            {
                // pg_database is checked first because PostgreSQL's create database has no
                // if-not-exists form.
                if (Dapper.SqlMapper.ExecuteScalar<int?>(c, "select 1 from pg_database where datname = 'xpertis'") == null)
                    Dapper.SqlMapper.Execute(c, "create database xpertis");
            }
            // Relies on the configured connection string naming the database exactly as
            // "Database=motodb".
            var cs = TestConfig.ConnectionString.Replace("Database=motodb", "Database=xpertis");
            using (var c = new PgSqlConnection(cs))
            {
                c.Open();
                Dapper.SqlMapper.Execute(c, File.ReadAllText(Path.Combine(Path.GetDirectoryName(src), "../../../stubs/xpertis/xpertis.sql")));
                Dapper.SqlMapper.Execute(c, sql, p);
            }
        }

        [Fact]
        public void ZwrocRoznice_ReportsAmountDifferencesAndDocumentsMissingInTrade()
        {
            Base();
            SalesDoc(913801, "F", "FA 913/01/2003", new DateTime(2003, 1, 13));
            SalesDoc(913802, "F", "FA 914/01/2003", new DateTime(2003, 1, 13));
            SalesDoc(913803, "F", "FKZ 917/01/2003", new DateTime(2003, 1, 13));
            // Every side sets net 100 and VAT 23, giving gross 123. The only differences then come
            // from the Xpertis rows.
            Exec("update dokument_sp set netto = 100, vat = 23 where doksp_id in (913801, 913802, 913803)");
            // Numbers are stored in Xpertis's own format ("FA 00913/01/03" for "FA 913/01/2003").
            // Document 913 matches at 123 gross / 23 VAT. Document 914 differs, at 120/20.
            // Document 915 exists only in Xpertis. Document 916 is in register SP2, not SP1.
            // Document 917 is split over two VAT rows, 100+23 gross and 18.40+4.60 VAT, which
            // together match, and its NIP is written with spaces.
            Xpertis(@"insert into rej values (1, 'SP1'), (2, 'SP2'); insert into slo values (1, '23');
                      insert into dok (reference, nk, rej) values (1, 'FA 00913/01/03', 1), (2, 'FA 00914/01/03', 1), (3, 'FA 00915/01/03', 1), (4, 'FA 00916/01/03', 2), (5, 'FKZ00917/01/03', 1);
                      insert into dvat (reference, dok, kh, nip, dat1) values (1, 1, 'KONTR913', '9130000001', '2003-01-13'), (2, 2, 'KONTR913', '9130000001', '2003-01-13'),
                          (3, 3, 'OBCY', '1', '2003-01-14'), (4, 4, 'INNY REJESTR', '1', '2003-01-14'), (5, 5, 'KONTR913', '913 000 00 01', '2003-01-15');
                      insert into pvat (dvat, stvat, sum1, sum2, vat, kurs, warw) values (1, 1, 123, 100, 23, 1, 100), (2, 1, 120, 100, 20, 1, 100), (3, 1, 1, 1, 0, 1, 1), (4, 1, 1, 1, 0, 1, 1), (5, 1, 100, 80, 18.40, 1, 80), (5, 1, 23, 20, 4.60, 1, 20)");
            var roznice = new SVEkspertis().ZwrocRoznice(new DateTime(2003, 1, 1), new DateTime(2003, 1, 31), "SP1");
            // Expected results: 914 gives two difference lines, gross then VAT, with the trade
            // values first, and 915 is reported as missing in trade. Documents 913, 916 and 917
            // produce nothing.
            Assert.Collection(roznice,
                r => Assert.StartsWith("FA 914/01/2003;KONTR913;Niezgodna kwota brutto (FIKS: 120", r),
                r => Assert.StartsWith("FA 914/01/2003;KONTR913;Niezgodna kwota vat (FIKS: 20", r),
                r => Assert.Equal("FA 915/01/2003;OBCY;Dokument istnieje w systemie Xpertis, ale nie istnieje w systemie PB", r));
        }

        [Fact]
        public void ImportNumerowFakturZXpertis_WritesRegisterNumbersOfLastMonthIntoInvoices()
        {
            Base();
            // The import handles last month relative to today, so the dates are built from the
            // current date rather than fixed ones.
            var prev = DateTime.Today.AddMonths(-1);
            SalesDoc(913811, "F", "FA 913/25", prev);
            Xpertis(@"insert into rej values (1, 'SP1'); insert into rvat values (1); insert into okro_f values (1, :okres);
                      insert into dok values (1, 'FA0913/25', 1, 'SP/7', :dtw, 1), (2, 'FA0999/25', 1, 'SP/8', :dtw, 1);
                      insert into dvat (reference, dok, rvat, dat1, nr) values (1, 1, 1, :dat1, '41'), (2, 2, 1, :poza, '42')",
                new { okres = new DateTime(prev.Year, prev.Month, 1), dtw = new DateTime(2003, 3, 3), dat1 = new DateTime(prev.Year, prev.Month, 2), poza = DateTime.Today.AddMonths(-3) });
            Assert.Equal("", new SVEkspertis().ImportNumerowFakturZXpertis());
            // Index 0 is empty, so a month number from 1 to 12 picks its Roman numeral directly.
            string[] rz = { "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII" };
            // Expected format: register symbol, the document's SP/7 number followed by III (the
            // dtw date is in March), then "VAT", then the VAT register number 41 followed by last
            // month's Roman numeral.
            Assert.Equal($"SP1 - SP/7/III - VAT - 41/{rz[prev.Month]}", Scalar<string>("select numerxpertis from dokument_sp where doksp_id = 913811"));
        }
    }
}
