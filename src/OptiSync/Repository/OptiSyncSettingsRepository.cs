/*
 * Reads OptiSync configuration from the single-row ustawienia table and writes timing logs. The
 * settings and the method constants are stored as JSON text and parsed by the FromJson helpers,
 * while the credentials map straight from aliased columns. Each call opens its own connection from
 * SVDBManager.
 */
using System.Collections.Generic;
using System.Web;
using Dapper;
using Devart.Data.PostgreSql;
using OptiSync.Dto.Settings;
using OptiSync;
using OptiSync.Helpers;
using SelroTro.MotoDB.OptiSync.Repository.MethodsConsts;

namespace SelroTro.MotoDB.OptiSync.Repository
{
	public class OptiSyncSettingsRepository
    {
		/// <summary>
		/// Dapper's QuerySingle throws unless the query returns exactly one row, so ustawienia must
		/// hold a single row.
		/// </summary>
		public OptiSyncSettings GetSettings()
		{
			string query = @"SELECT us.optisync_settings
                                    FROM ustawienia us";

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				string resultStr = conn.QuerySingle<string>(query);

				return OptiSyncSettings.FromJson(resultStr);
			}
		}

		public OptiSyncCredentials GetCredentials()
		{
			// The aliases Adress, User and Password must match the property names of
			// OptiSyncCredentials for Dapper to fill them.
			string query = @"SELECT us.optiSync_adress as Adress,
									 us.optiSync_user as User,
									 us.optiSync_password as Password
                                    FROM ustawienia us";

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				return conn.QuerySingle<OptiSyncCredentials>(query);
			}
		}

		/// <summary>
		/// Returns null when the stored JSON text is null or empty.
		/// </summary>
		public List<MethodConstSettings> GetMethodConstSettings()
		{
			string query = @"SELECT us.OptiSync_Methods_Consts_Data 
                                    FROM ustawienia us";

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				string resultStr = conn.QuerySingle<string>(query);

				return MethodConstSettings.FromJson(resultStr);
			}
		}

		public void SaveTimeLog(ITimeLogger timeLogger, Method method)
		{
			// The placeholder :metod_id must match the parameter name "metod_id" added below.
			string query = @"INSERT INTO mbiz.optisync_timelog
                                (method_id, data, creation_date)
								VALUES(:metod_id, :data, NOW())";

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				// The logger is serialized before the insert; its JSON goes into the data column,
				// and NOW() sets creation_date.
				var jsonData = timeLogger.ToJson();

				using (PgSqlCommand myCommand = new PgSqlCommand(query, conn))
				{
					// The Method value is bound as the method_id column value.
					myCommand.Parameters.AddWithValue("metod_id", method);
					myCommand.Parameters.AddWithValue("data", jsonData);
					myCommand.ExecuteNonQuery();
				}
			}
		}

	}
}
