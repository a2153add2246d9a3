/*
 * Stores and reads discount-group settings in PostgreSQL through Dapper, with each position kept
 * as Json.NET text. Rows are matched by comparing that JSON as text, so a stored position is found
 * only when it serializes to exactly the same string. Saving runs in one transaction: it first
 * deletes rows for the given positions from slowniki_grupy_rabatowe, then inserts them all again.
 * Profile values in rabat_profil_ksztaltowanieceny are read by pulling fields out of the JSON
 * column, and edited one position at a time.
 */
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.Ogolne.Abstractions;
using SelroTro.Ogolne.Slowniki.Models;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DiscoutProfilesHandler : IDiscoutProfilesHandler, IEditContractorDiscout<DiscoutGroupsUnit>
    {
        private readonly IConnectionHandler _conn;


        /// <summary>
        /// Every public method except GetDiscoutGroupId opens and disposes its own connection
        /// through this handler.
        /// </summary>
        public DiscoutProfilesHandler(IConnectionHandler conn)
        {
            this._conn = conn;
        }

        public void SaveDiscoutsIntoProfiles(IList<DiscoutGroupsUnit> values)
        {
            IDbTransaction transaction = null;
            try
            {
                using (var conn = _conn.Open())
                {
                    // The delete and the insert run on this connection inside the transaction, so
                    // a failure in either leaves neither applied.
                    transaction = conn.BeginTransaction();

                    Func<DiscoutGroupsUnit, DiscoutGroupsUnit.DiscoutGroupPosition> f = s => { return s.Position; };
                    var posList = values.Select(f).ToList();

                    // Deleting first lets the insert re-add positions that already exist without
                    // duplicating them.
                    this.RemoveChangedPositions(conn, posList);

                    this.InsertNewPositions(conn, values);



                    transaction.Commit();

                }
            }
            catch (Exception)
            {
                // Any failure rolls back the delete and the insert together and is passed on to
                // the caller. A connection already closed has rolled the transaction back itself.
                if (transaction != null && transaction.Connection != null) transaction.Rollback();
                throw;
            }
        }

        private void InsertNewPositions(IDbConnection conn, IList<DiscoutGroupsUnit> values)
        {
            var query = GenerateInsertCommand(ref values, out var paramsObj);
            conn.Execute(query, paramsObj);
        }

        /// <summary>
        /// Builds one multi-row insert with three numbered parameters per unit. For two units the
        /// text ends in "(:pUnit0, :pValue0, :pMargin0) , (:pUnit1, :pValue1, :pMargin1) ," before
        /// the last comma is cut.
        /// </summary>
        private string GenerateInsertCommand(ref IList<DiscoutGroupsUnit> units, out DynamicParameters dp)
        {
            dp = new DynamicParameters();
            StringBuilder builder = new StringBuilder();
            builder.Append("insert INTO slowniki_grupy_rabatowe (slgr_id, stored, min_marza) VALUES ");

            for(int i = 0; i < units.Count; i++)
            {
                builder.Append(string.Format(" (:pUnit{0}, :pValue{1}, :pMargin{2}) ,", i, i, i));

                // The position goes into slgr_id and the value list into stored, both as JSON
                // text, so RemoveChangedPositions can match the same rows later.
                string serializedPosition = JsonConvert.SerializeObject(units[i].Position);
                string serializedPositionValue = JsonConvert.SerializeObject(units[i].PositionValues);
                decimal minMargin = units[i].MinMargin;

                dp.Add(string.Format("pUnit{0}", i), serializedPosition);
                dp.Add(string.Format("pValue{0}", i), serializedPositionValue);
                dp.Add(string.Format("pMargin{0}", i), minMargin);
               
            }

            // Drops the single trailing comma left by the loop.
            return builder.ToString().Substring(0, builder.Length - 1);
        }

        private void RemoveChangedPositions(IDbConnection conn, List<DiscoutGroupsUnit.DiscoutGroupPosition> positions)
        {

            List<string> units = new List<string>();
            // Uses the same serializer as the insert, so the strings compare equal to the stored
            // slgr_id values.
            positions.ForEach(f => units.Add(JsonConvert.SerializeObject(f)));

            string dbCmd = @"DELETE FROM " + table + " WHERE slgr_id IN :units ;";

            conn.Execute(dbCmd, new { units });
        }


        /// <summary>
        /// Table name used by the delete and in the error log messages.
        /// </summary>
        const string table = "slowniki_grupy_rabatowe";
        public IEnumerable<DiscoutGroupsUnit> GetAllContractorProfilesValues(int profileNo)
        {
            // The ->> operator returns each JSON field as text, which DeserializeSqlResult
            // converts back to ints.
            string query = @"SELECT unit_position ->> 'DiscoutGroupId' as dg, unit_position ->> 'SubGroupId' as sg, unit_position ->> 'RotationId' as rot, unit_position ->> 'PriceIntervalId' as pi, wartosc 
                        FROM rabat_profil_ksztaltowanieceny WHERE nr_profilu = :profileNo ";
            try
            {
                using (PgSqlConnection conn = _conn.Open())
                {
                    // Dapper buffers the rows by default, so they are already read before the
                    // connection is disposed and the lazy mapping runs.
                    var records = conn.Query<dynamic>(query, new { profileNo }).AsEnumerable<dynamic>();
                    return DeserializeSqlResult(profileNo, records);
                }
            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("GetAllContractorProfilesValues", "Pobranie danych z tabeli " + table, e);
                // Callers get null, not an empty sequence, when the query fails. The error is only
                // logged.
                return null;
            }
        }

        private static IEnumerable<DiscoutGroupsUnit> DeserializeSqlResult(int profileNo, IEnumerable<dynamic> rawData)
        {
            // Each row becomes one unit. DefaultValue and its single value entry both take
            // wartosc, cast to float. MinMargin keeps its default.
            return rawData.Select(s => new DiscoutGroupsUnit()
            {
                Position = new DiscoutGroupsUnit.DiscoutGroupPosition
                {
                    DiscoutGroupId = DiscoutGroupConverters.ConvertToInt(s.dg.ToString()),
                    SubGroupId = DiscoutGroupConverters.ConvertToInt(s.sg.ToString()),
                    RotationId = DiscoutGroupConverters.ConvertToInt(s.rot.ToString()),
                    PriceIntervalId = DiscoutGroupConverters.ConvertToInt(s.pi.ToString())
                },
                DefaultValue = (float)s.wartosc,

                PositionValues = new List<DiscoutGroupsUnit.DiscoutGroupValues>(1)
                {
                new DiscoutGroupsUnit.DiscoutGroupValues
                {
                    ProfileId = profileNo,
                    Value = (float)s.wartosc
                }
                }
            });
        }

        /// <summary>
        /// whereStatement must be a boxed int holding the profile number. Any other type throws
        /// inside the try, so it is logged and the method returns false.
        /// </summary>
        public bool Edit(DiscoutGroupsUnit position, object whereStatement)
        {
            bool status = false;
            try
            {
                using (PgSqlConnection conn = _conn.Open())
                {
                    var serializedPosition = JsonConvert.SerializeObject(position.Position);
                    string query = "UPDATE rabat_profil_ksztaltowanieceny SET wartosc = :value WHERE nr_profilu = :position AND unit_position = :unit";

                    conn.Execute(query, new { position = ((int)whereStatement), unit = serializedPosition, value = position.DefaultValue});
                }

                // True means the update ran without an exception, even if no row matched the
                // position.
                status = true;
            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad(nameof(DiscoutProfilesHandler) + "." + nameof(this.Edit), "Edytowanie pozycji z tabeli " + table, e);
            }

            return status;
        }

        public void EditContractorProfile(int profileNo, int contractorId)
        {
            string cmd = "UPDATE kontrahent SET nr_profilu_rabat = :profileNo WHERE kontr_id = :contractorId";
            // Parameter names come from nameof, so they match the :profileNo and :contractorId
            // placeholders.
            var dp = SelroTro.MotoDB.GrupyRabatowe.QueryAndCommandHelper.GenerateDynamicParameters(this._conn
                , new Dictionary<string, object> { { nameof(profileNo), profileNo }, { nameof(contractorId), contractorId } });

            SelroTro.MotoDB.GrupyRabatowe.QueryAndCommandHelper.SafeCommandOperation(_conn, cmd, dp);

        }

        /// <summary>
        /// Uses the caller's connection and leaves it open. QuerySingleOrDefault returns 0 when the
        /// article has no row and throws if it has several.
        /// </summary>
        public int GetDiscoutGroupId(int articleId, PgSqlConnection connection)
        {
            const string queryGetDiscoutGroup = "select data ->> 'DiscountGroup' from mbiz.grupa_artykul where article_id = :art_id";
            return connection.QuerySingleOrDefault<int>(queryGetDiscoutGroup, new { art_id = articleId});
        }

    }
}
