/*
 * Builds and maintains a table of minimum margins per contractor, keyed by a full discount-group
 * position stored as JSON. Synchronize reads the flat contractor margins from kontr_min_marza and
 * the discount-group tree from slowniki_grupy_rabatowe. It joins them on the discount group number
 * and inserts one row per matching pair in a single statement. IsSynchronized reports whether the
 * target table holds any rows, and GetAllProfileMargin and Edit read and upsert rows in it. Each
 * database call opens its own connection from the handler.
 */
using Dapper;
using SelroTro.MotoDB.GrupyRabatowe;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Abstractions.Slowniki;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup
{
    public class ContractorMinMarginSource : ISynchronized
    {
        private readonly IConnectionHandler _conn;
        private readonly IDiscoutGroup _dg;
        /// <summary>
        /// Only IsSynchronized uses this constant; the other queries in this class write the table
        /// name out in full.
        /// </summary>
        public const string tableName = "kontr_min_marza_ksztaltowanieceny";

        public ContractorMinMarginSource(IConnectionHandler conn, IDiscoutGroup dg)
        {
            _conn = conn;
            _dg = dg;
        }

        public bool IsSynchronized()
        {
            int? dgTableCount = 0;

            string query = $"SELECT COUNT(*) FROM {tableName}";

            using (var connection = _conn.Open())
            {
                dgTableCount = connection.QuerySingle<int?>(query);
            }

            // A null or zero count gives false; a single row is enough for true.
            return dgTableCount.HasValue && dgTableCount.Value > 0 ? true : false;
        }

        /// <summary>
        /// Rows are appended to the target table; nothing is deleted before the insert.
        /// </summary>
        public void Synchronize()
        {
            var dgTreeData = GetDiscoutGroupTree();
            var contractorsMargin = GetMargin();

            var merged = MergeContractorData(dgTreeData, contractorsMargin);

            Save(merged);
        }

        private void Save(IList<ProfileMargin> merged)
        {
            // The parameter names in dp match the index-suffixed placeholders written into the
            // query, so both must come from the same call.
            var query = GenerateQuery(merged, out var dp);

            try
            {
                using (var conn = _conn.Open())
                    conn.Execute(query, dp);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so Synchronize returns normally even when
                // nothing was saved.
                var sv = new SVLog();
                sv.ZapiszBlad("Save/ContractorMinMarginSource", "Zapisywanie nowych pozycji w tabeli kontr_min_marza_ksztaltowanieceny", e);
            }
        }

        private string GenerateQuery(IList<ProfileMargin> merged, out DynamicParameters dp)
        {
            dp = new DynamicParameters();
            StringBuilder builder = new StringBuilder();
            builder.Append($"INSERT INTO kontr_min_marza_ksztaltowanieceny (kontr_id, nr_grupy_rabatowej, min_marza) VALUES ");

            for (int i = 0; i < merged.Count; i++)
            {
                var group = JsonConvert.SerializeObject(merged[i].GroupPosition);

                // For i = 2 this appends (:contractorId2, :group2, :minMargin2); the group column
                // receives the whole position serialized as JSON.
                builder.Append($" ( :contractorId{i}, :group{i}, :minMargin{i}), ");
                dp.Add($"group{i}", group);
                dp.Add($"minMargin{i}", merged[i].MarginValue);
                dp.Add($"contractorId{i}", merged[i].ProfileId);
            }

            // Deletes the comma of the final ", " separator, leaving only a trailing space before
            // the end of the statement.
            builder.Remove(builder.Length - 2, 1);
            return builder.ToString();
        }

        private IList<ProfileMargin> MergeContractorData(HashSet<DiscoutGroupPosition> discoutGroupTree, IList<Tuple<int, int, decimal>> margin)
        {
            // Inner join on the discount group number: a margin for group 5 is paired with every
            // tree position whose DiscoutGroupId is 5, so one margin can yield several rows, and
            // margins with no matching group are dropped. Here contr is the margin tuple and mar
            // the tree position.
            return margin.Join(discoutGroupTree, b => b.Item2, un => un.DiscoutGroupId, (contr, mar) => new ProfileMargin()
            {
                ProfileId = contr.Item1,
                MarginValue = contr.Item3,
                GroupPosition = mar
            }).ToList();
        }

        private IList<Tuple<int, int, decimal>>  GetMargin()
        {
            List<Tuple<int, int, decimal>> margin = new List<Tuple<int, int, decimal>>();

            var query = "SELECT kontr_id, nr_grupy_rabatowej, min_marza FROM kontr_min_marza";

            using (var connection = _conn.Open())
            {
                // Each tuple holds contractor id, group number and margin, in that order; the
                // group number is parsed through ConvertToInt.
                margin = connection.Query(query).Select(s => new Tuple<int,int, decimal>((int)s.kontr_id, ConvertToInt(s.nr_grupy_rabatowej), (decimal)s.min_marza)).ToList();
            }

            return margin;
        }

        private int ConvertToInt(dynamic s)
        {
            // TryParse sets i to 0 on failure, so a value that is not an integer becomes group 0
            // and joins only to positions with that id.
            int.TryParse(Convert.ToString(s), out int i);
            return i;
        }

        private HashSet<DiscoutGroupPosition> GetDiscoutGroupTree()
        { 
            // The instance passed in serves as the equality comparer, so equal positions read from
            // the dictionary collapse into one entry.
            HashSet<DiscoutGroupPosition> safeSet = new HashSet<DiscoutGroupPosition>(new DiscoutGroupPosition());
            List<dynamic> set = new List<dynamic>();

            // Uses the PostgreSQL ->> operator to pull four ids out of the JSON column slgr_id as
            // numeric values.
            var query = @"SELECT 
                                CAST(slgr_id ->> 'DiscoutGroupId' as numeric) as dg,
                                CAST(slgr_id ->> 'SubGroupId' as numeric) as sg,
                                CAST(slgr_id ->> 'RotationId' as numeric) as rot,
                                CAST(slgr_id ->> 'PriceIntervalId' as numeric) as pi
                            FROM slowniki_grupy_rabatowe";

            using (var connection = _conn.Open())
            {
                set = connection.Query(query).ToList();
            }

            set.ForEach(s =>
            {
                // The numeric columns arrive as dynamic values and are cast to int for each id.
                safeSet.Add(new DiscoutGroupPosition()
                {
                    DiscoutGroupId = (int)s.dg,
                    SubGroupId = (int)s.sg,
                    RotationId = (int)s.rot,
                    PriceIntervalId = (int)s.pi
                });
            });

            return safeSet;
        }

        /// <summary>
        /// Returns an empty list when the query fails, since the exception is only logged.
        /// </summary>
        internal List<ProfileMargin> GetAllProfileMargin(int contractorId)
        {
            List<ProfileMargin> margin = new List<ProfileMargin>();

            var query = @"SELECT kontr_id, nr_grupy_rabatowej , min_marza FROM kontr_min_marza_ksztaltowanieceny WHERE kontr_id = :contractorId";

            try
            {
                using (var connection = _conn.Open())
                {
                    margin = connection.Query(query, new { contractorId }).Select(s =>
                    {
                        var profileMargin = new ProfileMargin();
                        // The stored JSON text is turned back into a position, so it must have the
                        // shape written by GenerateQuery or Edit.
                        profileMargin.GroupPosition = JsonConvert.DeserializeObject<DiscoutGroupPosition>(Convert.ToString(s.nr_grupy_rabatowej));
                        profileMargin.MarginValue = s.min_marza;
                        profileMargin.ProfileId = s.kontr_id;

                        return profileMargin;
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                var sv = new SVLog();
                sv.ZapiszBlad("GetAllProfileMargin", "Pobieranie marzy profili", e);
            }

            return margin;
        }

        /// <summary>
        /// Upserts one position: it first checks for a row whose group column equals the serialized
        /// GroupPosition exactly, then updates it or inserts a new one, returning the command
        /// helper's result.
        /// </summary>
        public bool Edit(ProfileMargin position, object contractorId)
        {
            string query = @"SELECT EXISTS (SELECT * FROM kontr_min_marza_ksztaltowanieceny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp)";

            DynamicParameters dynamicParameters = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>() { { "contractorId", contractorId }, { "dgp", JsonConvert.SerializeObject(position.GroupPosition) } });
            bool contractorContainsPosition = QueryAndCommandHelper.SingleQueryResult<bool>(_conn, query, dynamicParameters);
            // Added after the existence check so the same parameter set serves whichever UPDATE or
            // INSERT follows.
            dynamicParameters.Add("value", position.MarginValue);

            if (contractorContainsPosition)
            {
                query = @"UPDATE kontr_min_marza_ksztaltowanieceny SET min_marza = :value WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp";
                return QueryAndCommandHelper.SafeCommandOperation(_conn, query, dynamicParameters);
            }
            else
            {
                query = @"INSERT INTO kontr_min_marza_ksztaltowanieceny (kontr_id, nr_grupy_rabatowej, min_marza) VALUES(:contractorId, :dgp, :value)";

                return QueryAndCommandHelper.SafeCommandOperation(_conn, query, dynamicParameters);
            }
        }
    }
}
