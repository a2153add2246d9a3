/*
 * Lists the users who serve as nr_obslugi for at least one contractor, then fills each user's
 * Contractors with the distinct contractor skrot values assigned to them. GetCustomerStaff runs
 * the staff query first, and LoadStaffCustomers then fills the same list objects in place. This
 * costs one extra database query for each staff row returned.
 */
using System;
using System.Collections.Generic;
using SelroTro.Ogolne.Models.Reports;

namespace SelroTro.MotoDB.Reports.Helpers
{
    public class UserInterfaceDataSource
    {
        public List<CustomerStaff> GetCustomerStaff()
        {
            var result = DapperExtension.GetDataFromDB<CustomerStaff>(@"SELECT nazwisko_imie AS Name, uzyt_id AS StaffId FROM uzytkownik WHERE uzyt_id in (SELECT DISTINCT(nr_obslugi) FROM kontrahent) ;", nameof(GetCustomerStaff));
            LoadStaffCustomers(result);
            return result;
        }

        private void LoadStaffCustomers(List<CustomerStaff> result)
        {
            string sqlCommandText = "SELECT DISTINCT(skrot) FROM kontrahent WHERE nr_obslugi = :staffId;";
            foreach (var item in result)
            {
                var params1 = GenerateDynamicParameter(new List<Tuple<string, object>>
                {
                    new Tuple<string, object>("staffId", item.StaffId)
                });
                item.Contractors = DapperExtension.GetDataFromDB<string>(sqlCommandText, nameof(LoadStaffCustomers), params1);
            }
        }

        /// <summary>
        /// Wraps each name/value pair as a Dapper parameter. The names must match the placeholders
        /// in the SQL text, for example "staffId" for :staffId.
        /// </summary>
        private Dapper.DynamicParameters GenerateDynamicParameter(List<Tuple<string, object>> myParams)
        {
            Dapper.DynamicParameters dp = new Dapper.DynamicParameters();
            myParams.ForEach(f =>
            {
                dp.Add(f.Item1, f.Item2);
            });
            return dp;
        }
    }
}
