/*
 * Turns turnover report filters into an SQL WHERE fragment plus the matching PostgreSQL
 * parameters. ExtractWhereConstraints and GetCommandParams must stay in step, so every optional
 * filter that writes a :name placeholder also adds that parameter. The filters are switched off by
 * their sentinel values: contractorId 0, an empty prefix, null branch ids, or sellerId
 * int.MinValue. The date range is always applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB.Reports.SalesDocuments
{
    public class QueryEntriesForTurnoverGeneratorParams
    {
        private readonly DatePeriod _datePeriod;
        private readonly int _contractorId;
        private readonly string _prefix;
        private readonly int[] _branchesIds;
        private readonly int _sellerId;

        public QueryEntriesForTurnoverGeneratorParams(DatePeriod datePeriod, int contractorId, string prefix, int[] branchesIds, int sellerId)
        {
            _datePeriod = datePeriod;
            _contractorId = contractorId;
            _prefix = prefix;
            _branchesIds = branchesIds;
            _sellerId = sellerId;
        }

        /// <summary>
        /// Each read of these expression-bodied properties creates a new Lazy, so Value is
        /// recomputed for every caller and nothing is cached between reads.
        /// </summary>
        public Lazy<string> WhereConstraints => new Lazy<string>(ExtractWhereConstraints);
        public Lazy<PgSqlParameter[]> CommandParameters => new Lazy<PgSqlParameter[]>(GetCommandParams);

        private string ExtractWhereConstraints()
        {
            var sb = new StringBuilder();
            if (_contractorId != 0)
                sb.AppendLine("and kon.kontr_id = :contractorId");
            // An empty prefix means no filter, and _prefix must not be null because Length is read
            // directly.
            if (_prefix.Length != 0)
                sb.AppendLine("and art.prefiks = :prefix");
            // Branch ids are written into the SQL as quoted literals, not as parameters. For
            // example, {3,7} gives "and ds.filia_id in ('3','7')". An empty array gives "in
            // (NULL)", which matches no rows, while null skips the filter entirely.
            if (_branchesIds != null)
                sb.AppendLine("and ds.filia_id in (" + (_branchesIds.Length == 0 ? "NULL" : string.Join(",", _branchesIds.Select(x => $"'{x}'"))) + ")");
            if (_sellerId != int.MinValue)
                sb.AppendLine("and ds.uzyt_id = :sellerId");
            // Applying date() to both sides compares whole days, so a document issued at any time
            // on the to-date is still included.
            sb.AppendLine("and date(ds.data_wystawienia) between date(:fromDate) and date(:toDate)");
            return sb.ToString();
        }

        /// <summary>
        /// No branch parameter is added here because the branch ids are already inlined by
        /// ExtractWhereConstraints.
        /// </summary>
        private PgSqlParameter[] GetCommandParams()
        {
            var result = new List<PgSqlParameter>();
            if (_contractorId != 0)
                result.Add(new PgSqlParameter("contractorId", _contractorId));
            if (_prefix.Length != 0)
                result.Add(new PgSqlParameter("prefix", _prefix));
            if (_sellerId != int.MinValue)
                result.Add(new PgSqlParameter("sellerId", _sellerId));
            result.Add(new PgSqlParameter("fromDate", _datePeriod.From));
            result.Add(new PgSqlParameter("toDate", _datePeriod.To));
            return result.ToArray();
        }
    }
}
