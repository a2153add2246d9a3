/*
 * Copies contractor discount-group exclusions from the old bezpiecznik_brak table into
 * bezpiecznik_brak_ksztaltowanieCeny, where each group is stored as a JSON object, and then reads,
 * adds and deletes those JSON entries. The migration path is GetActualPositions, then
 * ConvertToNewPositions, then SaveInDb. The two lists are paired by index. IsSynchronized treats
 * any row in the new table as proof that the migration already ran. The per-contractor methods
 * find rows by comparing the stored value with the JSON serialization of a position.
 */
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using Dapper;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System;
using SelroTro.MotoDB.GrupyRabatowe;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class MinMarginControllHandlerSource : ISynchronized
    {
        private const string Table = "bezpiecznik_brak_ksztaltowanieCeny";
        private readonly IConnectionHandler _conn;

        public MinMarginControllHandlerSource(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Returns false only when the target table is empty. A partial migration that left at
        /// least one row counts as synchronized.
        /// </summary>
        public bool IsSynchronized()
        {
            int? count = 0;
            string sql = $"SELECT COUNT(*) FROM { Table }";

            using (var conn = _conn.Open())
            {
                // COUNT(*) always yields exactly one row, so QuerySingle does not throw on an
                // empty table.
                count = conn.QuerySingle<int?>(sql);
            }

            return count.HasValue && count.Value > 0;
        }

        public void Synchronize()
        {
            // получить из старой таблицы id-шники
            List<Tuple<int, int>> actualPosition = GetActualPositions();

            List<object> newPositions = ConvertToNewPositions(actualPosition);

            // за новую такблицу с JSON-ом
            SaveInDb(actualPosition, newPositions);
        }

        /// <summary>
        /// Writes one row per element of newPositions inside a single transaction. The contractor
        /// id is taken from actualPosition at the same index, and Item2 is ignored, so
        /// actualPosition must be at least as long as newPositions. If any insert throws, Commit is
        /// never reached.
        /// </summary>
        private void SaveInDb(List<Tuple<int, int>> actualPosition, List<object> newPositions)
        {
            const string CMD = "INSERT INTO bezpiecznik_brak_ksztaltowanieCeny (kontr_id, nr_grupy_rabatowej) VALUES (:contrId, :discoutGroup);";

            int i = 0;
            using (var conn = _conn.Open())
            using (var tran = conn.BeginTransaction())
            {
                newPositions.ForEach(f =>
                {
                    // For example, old row (5, 12) is stored as kontr_id 5 with
                    // {"DiscoutGroupId":12,"SubGroupId":0,"RotationId":0,"PriceIntervalId":0}.
                    var discoutGroup = JsonConvert.SerializeObject(f);
                    int contrId = actualPosition[i].Item1;
                    conn.Execute(CMD, new { contrId, discoutGroup }, transaction: tran);
                    ++i;
                });
                tran.Commit();
            }
        }

        private List<object> ConvertToNewPositions(List<Tuple<int, int>> currentPositions)
        {
            var result = new List<object>(currentPositions.Count);

            // Old rows only knew the discount group, so the subgroup, rotation and price interval
            // are set to 0.
            currentPositions.ForEach(f => result.Add(new { DiscoutGroupId = f.Item2, SubGroupId = 0, RotationId = 0, PriceIntervalId = 0 }));

            return result;
        }

        private List<Tuple<int, int>> GetActualPositions()
        {
            var sql = "SELECT kontr_id, nr_grupy_rabatowej FROM bezpiecznik_brak";
            var queryResult = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, sql);

            return queryResult.Select(s => new Tuple<int, int>((int)s.kontr_id, (int)s.nr_grupy_rabatowej)).ToList(); // przyjmujac ze nr_grupy_rabatowej juz int
        }

        internal List<Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition> GetGroupsWithoutMinMarginControl(int contractorId)
        {
            // The ->> operator returns each JSON field as text, which is why every field is parsed
            // with int.Parse below. A missing or non-numeric field makes int.Parse throw.
            string sql = @"SELECT nr_grupy_rabatowej ->> 'DiscoutGroupId' AS dg,
		                    nr_grupy_rabatowej ->> 'SubGroupId' AS sg,
		                    nr_grupy_rabatowej ->> 'RotationId' AS rot,
		                    nr_grupy_rabatowej ->> 'PriceIntervalId' AS pi 
                            FROM bezpiecznik_brak_ksztaltowanieCeny WHERE kontr_id = :contractorId";

            var dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "contractorId", contractorId } });
            return QueryAndCommandHelper.QueryResultWithTryCatch(_conn, sql, dp).Select(s => new Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition() 
                                                    { 
                                                        DiscoutGroupId = int.Parse(s.dg), 
                                                        SubGroupId = int.Parse(s.sg), 
                                                        RotationId = int.Parse(s.rot), 
                                                        PriceIntervalId = int.Parse(s.pi) 
                                                    }).ToList();
        }

        /// <summary>
        /// Inserts only when no identical contractor and JSON pair exists, so repeated calls add no
        /// duplicates. It returns true whether or not a row was inserted.
        /// </summary>
        internal bool InsertUpdate_bezpiecznik_brak_ksztaltowanieCeny(int contractorId, Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition position)
        {
            bool result = true;
            var sql = "SELECT 1 FROM bezpiecznik_brak_ksztaltowanieCeny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :position";
            var dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "contractorId", contractorId }, { "position", JsonConvert.SerializeObject(position) } });
            if(!QueryAndCommandHelper.SingleQueryResult<bool>(_conn, sql, dp))
            {
                // The tuple's second item is a placeholder because SaveInDb reads only Item1.
                SaveInDb(
                    new List<Tuple<int, int>>(1) { new Tuple<int, int>(contractorId, default(int)) }, 
                    new List<object>(1) { position }
                );
            }

            return result;
        }

        internal bool RemovePosition(int contractorId, Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition dgp)
        {
            // Matching uses the same serialized-JSON comparison as the insert check, so the JSON
            // text must equal the stored value for the row to be deleted.
            string sql = @"DELETE FROM bezpiecznik_brak_ksztaltowanieCeny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :position";
            var dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "contractorId", contractorId }, { "position", JsonConvert.SerializeObject(dgp) } });
            return QueryAndCommandHelper.SafeCommandOperation(_conn, sql, dp, "Usuwanie pozycji z bezpiecznik_brak_ksztaltowanieCeny");
        }
    }
}
