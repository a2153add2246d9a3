/*
 * Computes a bonus total per user by adding two PostgreSQL sums: a sales sum over warehouse
 * document items and a correction sum over corrective document items. Each sum is limited to
 * articles whose prefix is in the given list, to articles flagged 'T', and to the user's login. It
 * also filters on the date part of the item's modification time, from the user's StartDate up to
 * EndDate. When EndDate is null, the repository-wide date set in the constructor is used instead.
 * Each query opens and disposes its own connection, so one user costs two connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.ProfiPowerReport
{
    public class ProfiPowerRepository : SVDBManager
    {
        /// <summary>
        /// Upper bound of the date window for users whose EndDate is null, fixed once per
        /// repository instance.
        /// </summary>
        DateTime dataZakonczeniaPromocji;
        public ProfiPowerRepository()
        {
            dataZakonczeniaPromocji = new DateTime(2021, 3, 15);
            // A non-empty "ProfiPowerRaport" setting replaces the built-in date, and
            // Convert.ToDateTime throws on unparsable text, so the constructor fails with it.
            var parameter = new SVInne().OdczytajWartoscUstawienia("ProfiPowerRaport");
            if (!string.IsNullOrEmpty(parameter))
            {
                var date = Convert.ToDateTime(parameter);
                dataZakonczeniaPromocji = date;
            }
        }

        /// <summary>
        /// Results keep the order of the input users, and a user listed twice yields two entries;
        /// both sums are added, so corrections can lower the sales figure.
        /// </summary>
        public ProfiPowerValue[] GetProfiPowerValue(string[] profiPowerPrefiks, ProfiPowerUsers[] profiPowerUsers)
        {
            var result = new List<ProfiPowerValue>();
            foreach (var user in profiPowerUsers)
            {
                var sales = GetProfiPowerSalesValue(profiPowerPrefiks, user);
                var correctionValue = GetProfiPowerCorrectionValue(profiPowerPrefiks, user);

                result.Add(new ProfiPowerValue { UserName = user.UserName, Bonus = sales + correctionValue });
            }

            return result.ToArray();
        }

        private decimal GetProfiPowerSalesValue(string[] profiPowerPrefiks, ProfiPowerUsers profiPowerUser)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Multiplies the per-unit bonus by item quantity for items not in status 'S' on
                // documents of kind W or X; both date bounds are inclusive because only the date
                // part is compared.
                var query = @"SELECT sum(a.motoprofit_bonus_war * ilosc)bonus from 
							mbiz.pozycja p , mbiz.uzytkownik  u , mbiz.dokument_mag dm, mbiz.artykul a
								where p.art_id = a.art_id
								and p.dokmag_id = dm.dokmag_id
								and p.uzyt_id = u.uzyt_id
								and p.status <> 'S'
								and dm.rodzaj in ('W', 'X')
								and a.prefiks in :prefixes
								and date(p.data_modyfikacji) >= :startDate
								and date(p.data_modyfikacji) <= :finishDate
								and a.motoprofit = 'T'
								and u.login = :user";
                var endDate = profiPowerUser.EndDate ?? dataZakonczeniaPromocji;
                // SUM yields NULL when no row matches, so the result is read as nullable and
                // mapped to 0 on the next line.
                var bonusValue = conn.QueryFirstOrDefault<decimal?>(query, new { prefixes = profiPowerPrefiks, user = profiPowerUser.UserName, startDate = profiPowerUser.StartDate, finishDate = endDate });
                return bonusValue ?? 0;
            }
        }
        private decimal GetProfiPowerCorrectionValue(string[] profiPowerPrefiks, ProfiPowerUsers profiPowerUser)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Each correction item pkor points to its original item p through koryg_id, and
                // the bonus uses the quantity change (ilosc - ilosc_przed), negative when quantity
                // dropped; user, date, prefix and flag filters apply to the original item,
                // document kind K or T to the correction.
                var query = @"SELECT sum(a.motoprofit_bonus_war * (pkor.ilosc - pkor.ilosc_przed))bonus
									  FROM mbiz.pozycja pkor, mbiz.uzytkownik u, mbiz.dokument_sp ds, mbiz.artykul a, mbiz.pozycja p
									where p.art_id = a.art_id
									and pkor.doksp_id = ds.doksp_id
									and p.poz_id = pkor.koryg_id
									and p.uzyt_id = u.uzyt_id
									and ds.rodzaj in ('K', 'T')
									and a.prefiks in :prefixes
									and date(p.data_modyfikacji) >= :startDate
									and date(p.data_modyfikacji) <= :finishDate
									and a.motoprofit = 'T'
									and u.login = :profiPowerUser";
                var endDate = profiPowerUser.EndDate ?? dataZakonczeniaPromocji;
                var bonusValue = conn.QueryFirstOrDefault<decimal?>(query, new { prefixes = profiPowerPrefiks, profiPowerUser = profiPowerUser.UserName, startDate = profiPowerUser.StartDate, finishDate = endDate });
                return bonusValue ?? 0;
            }
        }
    }
}
