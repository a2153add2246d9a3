/*
 * Checks two report helpers against the database: the service-agent list from
 * UserInterfaceDataSource and the error path of DapperExtension.GetDataFromDB. Each test first
 * deletes its own ids or log marker, so reruns start from the same rows.
 */
using System.Linq;
using SelroTro.MotoDB.Reports.Helpers;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Service agents for the UI; users 93101-93102, contractors 93101-93104.
    public class HelpersTests
    {
        [Fact]
        public void GetCustomerStaff_ListsAgentsWithTheirDistinctContractors()
        {
            Db.Exec("delete from uzytkownik where uzyt_id in (93101, 93102); delete from kontrahent where kontr_id between 93101 and 93104");
            Db.Exec("insert into uzytkownik (uzyt_id, nazwisko_imie) values (93101, 'Agent R3'), (93102, 'Bez klientow R3')");
            // Two contractors share the abbreviation R3B under agent 93101, so the expected two
            // names show that duplicates are collapsed; 93104 has no agent and user 93102 has
            // none.
            Db.Exec("insert into kontrahent (kontr_id, skrot, nr_obslugi) values (93101, 'R3A', 93101), (93102, 'R3B', 93101), (93103, 'R3B', 93101), (93104, 'R3C', null)");
            var staff = new UserInterfaceDataSource().GetCustomerStaff();
            var agent = staff.Single(s => s.StaffId == 93101);
            Assert.Equal("Agent R3", agent.Name);
            // Sorting makes the comparison independent of the order the helper returns contractors
            // in.
            Assert.Equal(new[] { "R3A", "R3B" }, agent.Contractors.OrderBy(x => x));
            Assert.DoesNotContain(staff, s => s.StaffId == 93102);
        }

        [Fact]
        public void GetDataFromDB_FailingQueryIsLoggedAndGivesEmptyList()
        {
            // Log rows stay between runs, so old entries under this marker are cleared for
            // Assert.Single to count only this call.
            Db.Exec("delete from log_bledow where funkcja = 'R3LogTest'");
            Assert.Empty(DapperExtension.GetDataFromDB<int>("select no_such_column from uzytkownik", "R3LogTest"));
            Assert.Single(Db.Rows("select 1 from log_bledow where funkcja = 'R3LogTest'"));
        }
    }
}
