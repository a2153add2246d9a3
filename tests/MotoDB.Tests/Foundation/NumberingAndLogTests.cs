/*
 * Tests how SVDBManager hands out document numbers and works out payment dates, against a live
 * PostgreSQL database. Each numbering test calls Przygotuj first, so it starts from a known set of
 * registers and branches. It then adds its own register rows and checks the formatted numbers that
 * come back.
 */
using System;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Foundation
{
    // Numbering registers and payment terms of the SVDBManager base class.
    // Kinds '~' and '^' and branches 99101/99102 belong to these tests only.
    public class NumberingAndLogTests
    {
        /// <summary>
        /// Runs the statement on the given connection with no transaction.
        /// </summary>
        static void Sql(PgSqlConnection c, string sql) => new PgSqlCommand(sql, c).ExecuteNonQuery();

        /// <summary>
        /// Deletes and then re-inserts the test kinds and branches, so a rerun starts from the same
        /// rows. Branch 99101 maps to register 9901 and branch 99102 to register 9902.
        /// </summary>
        static void Przygotuj(PgSqlConnection c)
        {
            Sql(c, "delete from dokumenty_numeracja where rodzaj in ('~','^')");
            Sql(c, "delete from s_filia where filia_id in (99101, 99102)");
            Sql(c, "insert into s_filia (filia_id, num_id) values (99101, 9901), (99102, 9902)");
        }

        [Fact]
        public void PobierzNumer_TakesNextNumberFromBranchRegisterOrDefaultRegister()
        {
            var db = new SVDBManager();
            using (var c = db.GetConnectionPostG())
            {
                Przygotuj(c);
                // kind '~': own register 9901 for branch 99101, default register 0 for the rest
                Sql(c, "insert into dokumenty_numeracja (rodzaj, format, data, zerowanie, numer, num_id) values " +
                       "('~', 'FT {NR}/{MM}/{RRRR}', current_date, 'R', 7, 9901), ('~', 'FD {NR}/{RR}', current_date, 'N', 40, 0)");
                var teraz = DateTime.Now;
                // Register 9901 holds 7, so the next number is 8. {NR} becomes the number, {MM}
                // the month and {RRRR} the four-digit year.
                Assert.Equal($"FT 8/{teraz:MM}/{teraz:yyyy}", db.PobierzNumer('~', 99101, c));
                Assert.Equal($"FT 9/{teraz:MM}/{teraz:yyyy}", db.PobierzNumer('~', 99101, c));
                // Kind '~' has no row for register 9902, so branch 99102 falls back to register 0.
                // That register holds 40, which gives 41, and {RR} is the two-digit year.
                Assert.Equal($"FD 41/{teraz:yy}", db.PobierzNumer('~', 99102, c));
                using (var t = c.BeginTransaction())
                {
                    Assert.Equal($"FD 42/{teraz:yy}", db.PobierzNumer('~', 99102, c, t));
                    t.Rollback();
                }
                // The rollback undoes the increment made inside the transaction, so 42 is issued
                // again.
                Assert.Equal($"FD 42/{teraz:yy}", db.PobierzNumer('~', 99102, c));
                Assert.Equal("FT {NR}/{MM}/{RRRR}", db.PobierzFormatNumeru('~', 99101, c));
                // Kind '^' has no register at all, so the call throws.
                Assert.Throws<InvalidOperationException>(() => db.PobierzNumer('^', 99101, c));
            }
        }

        [Fact]
        public void PobierzNumer_RestartsCounterWhenResetPeriodChanged()
        {
            var db = new SVDBManager();
            using (var c = db.GetConnectionPostG())
            {
                Przygotuj(c);
                Sql(c, "insert into dokumenty_numeracja (rodzaj, format, data, zerowanie, numer, num_id) values " +
                       "('~', 'R {NR}', date '2001-03-05', 'R', 57, 0), ('^', 'N {NR}', date '2001-03-05', 'N', 57, 0)");
                // The stored date is from an earlier year and the reset mode is 'R', so the
                // counter restarts at 1 instead of continuing from 57. The 'N' register below
                // ignores the date and goes on to 58.
                Assert.Equal("R 1", db.PobierzNumer('~', 99101, c));
                Assert.Equal("R 2", db.PobierzNumer('~', 99101, c));
                Assert.Equal("N 58", db.PobierzNumer('^', 99101, c));
            }
        }

        [Fact]
        public void WyznaczDatePlatnosci_DaysOrDayOfLaterMonth()
        {
            var db = new SVDBManager();
            var data = new DateTime(2024, 1, 30, 15, 45, 0);
            // 'L' adds 14 days and drops the time of day: 30 Jan + 14 = 13 Feb. 'D' with 1 and 15
            // gives day 15 of the next month. Day 31 of February 2024 is cut back to the 29th.
            // With 0, day 31 falls in the same month.
            Assert.Equal(new DateTime(2024, 2, 13), db.WyznaczDatePlatnosci(data, 'L', 1, 15, 14));
            Assert.Equal(new DateTime(2024, 2, 15), db.WyznaczDatePlatnosci(data, 'D', 1, 15, 14));
            Assert.Equal(new DateTime(2024, 2, 29), db.WyznaczDatePlatnosci(data, 'D', 1, 31, 0));
            Assert.Equal(new DateTime(2024, 1, 31), db.WyznaczDatePlatnosci(data, 'D', 0, 31, 0));
        }
    }
}
