/*
 * Builds the extra conditions appended after a template's base WHERE clause, using the report
 * filters. GenerateFrom runs four checks in a fixed order: lower stock bound, prefix list, active
 * flag, then non-zero stock. Each check appends a fragment starting with AND to one StringBuilder
 * held by the instance, and GenerateFrom returns the accumulated text. With no active filters
 * (bound -1, no prefixes, All, no non-zero flag) it returns "".
 */
using System;
using System.Linq;
using System.Text;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Policies
{
    public class BasicWhereBuilder : IStockReportWhereBuilderPolicy
    {
        private readonly StringBuilder _queryBuilder;

        public BasicWhereBuilder()
        {
            _queryBuilder = new StringBuilder();
        }

        public string GenerateFrom(ColumnBase[] columns, StockReportFilters filters)
        {
            VerifyByClauseOfRangeWholeStockLevels(filters);
            VerifyByPrefixes(filters);
            VerifyAvaiableOfArticles(filters);
            VerifyByNonZeroWholeStockLevels(columns, filters);

            return _queryBuilder.ToString();
        }

        private void VerifyByClauseOfRangeWholeStockLevels(StockReportFilters filters)
        {
            // -1 means "no lower bound". Any other value, including 0, adds a condition; for
            // example, 5 gives " AND stan_calkowity >= 5 ".
            if (filters.TotalStockFrom == -1)
                return;

            _queryBuilder.Append(String.Format(" AND stan_calkowity >= {0} ", filters.TotalStockFrom));
        }

        private void VerifyByPrefixes(StockReportFilters filters)
        {
            // With an empty prefix list nothing is added. Otherwise the Prefiks column, built for
            // the filters' report time and stocking type, is matched with IN.
            if (filters.Prefixes.Length == 0)
                return;


            var prefiksColumn = ColumnFactory.CreateColumn("Prefiks", filters.TimeStockReport, filters.StockingType);
            _queryBuilder.Append(" AND " + prefiksColumn.BasicSelect + " in (" + filters.Prefixes + ") ");
        }

        private void VerifyByNonZeroWholeStockLevels(ColumnBase[] columns, StockReportFilters filters)
        {
            // Only when the filter asks for non-zero stock. The total stock must then be positive,
            // and so must the PzW stock if that column was selected.
            if (!filters.HasNonZeroStockLevels)
                return;
            
            CheckStanCalkowity(filters);
            CheckStanPzw(columns);
        }

        /// <summary>
        /// Like the other fragments, it starts with "AND " and ends with a space. Every preceding
        /// fragment and template WHERE text ends in a space, which keeps the SQL tokens apart.
        /// </summary>
        private void CheckStanPzw(ColumnBase[] columns)
        {
            // The first selected column named exactly "Stan_PzW" is used. If no such column is
            // selected, no PzW condition is added.
            var standPzwColumn = columns.FirstOrDefault(x => x.Name == "Stan_PzW");
            if(standPzwColumn != null)
                _queryBuilder.Append("AND " + standPzwColumn.SelectWithoutAlias + " > 0 ");
        }

        private void CheckStanCalkowity(StockReportFilters filters)
        {
            var standCalkowityColumn = ColumnFactory.CreateColumn("Stan_Calkowity", filters.TimeStockReport, filters.StockingType);
            
            if(standCalkowityColumn != null)
                _queryBuilder.Append("AND " + standCalkowityColumn.SelectWithoutAlias + " > 0 ");
        }

        private void VerifyAvaiableOfArticles(StockReportFilters filters)
        {
            var aktywnyColumn = ColumnFactory.CreateColumn("Aktywny", filters.TimeStockReport, filters.StockingType);
            // Active requires the flag 'T' and NonActive requires 'N'. All adds nothing, and any
            // other enum value throws. The Aktywny column is created before the switch even for
            // All.
            switch (filters.GoodsAvailability)
            {
                case GoodsAvailability.Active:
                    _queryBuilder.Append("AND " + aktywnyColumn.BasicSelect + " = 'T' ");
                    break;
                case GoodsAvailability.NonActive:
                    _queryBuilder.Append("AND " + aktywnyColumn.BasicSelect + " = 'N' ");
                    break;
                case GoodsAvailability.All:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("GoodsAvailability");
            }
        }
    }
}
