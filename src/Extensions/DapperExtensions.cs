/*
 * Runs SQL queries against PostgreSQL through Dapper and turns a sorted key/value list into a
 * Dapper parameter set. Each query opens its own connection from SVDBManager, and any failure is
 * logged through SVLog under the caller's method name and description before it is rethrown.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Extensions
{
	public static class DapperExtensions
	{
		public static List<T> GetQueryResult<T>(string query, string methodName, string methodDescription)
		{
			try
			{
				using (Devart.Data.PostgreSql.PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
				{
					// ToList reads all rows before the using block disposes the connection.
					return connection.Query<T>(query).ToList();
				}
			}
			catch (System.Exception e)
			{
				SVLog svLog = new SVLog();
				svLog.ZapiszBlad(methodName, methodDescription, e);
				throw e;
			}
		}

		public static List<T> GetQueryResult<T>(string query, string methodName, string methodDescription, DynamicParameters dp)
		{
			try
			{
				using (Devart.Data.PostgreSql.PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
				{
					return connection.Query<T>(query, dp).ToList();
				}
			}
			catch (System.Exception e)
			{
				SVLog svLog = new SVLog();
				svLog.ZapiszBlad(methodName, methodDescription, e);
				throw e;
			}
		}

        /// <summary>
        /// Adds one parameter per key, in the SortedList's key order.
        /// </summary>
        public static DynamicParameters CreateDynamicParams(SortedList<string, object> sl)
        {
            DynamicParameters dp = new DynamicParameters();

            foreach (var pair in sl)
            {
                dp.Add(pair.Key, pair.Value);
            }
            return dp;
        }
    }
}
