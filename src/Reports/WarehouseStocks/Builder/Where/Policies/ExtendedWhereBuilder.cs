/*
 * Where policy that adds a positive-value condition on the "Stan_PzW" column's extended select,
 * but only when the filters ask for non-zero stock levels.
 */
namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Policies
{
    using System.Linq;
    using System.Text;
    using Abstracts;
    using Columns.Abstracts;

    public class ExtendedWhereBuilder : IStockReportWhereBuilderPolicy
    {
        private readonly StringBuilder _builder;

        public ExtendedWhereBuilder()
        {
            _builder = new StringBuilder();
        }

        /// <summary>
        /// Returns everything appended to the instance builder so far. When the filter is off it
        /// returns empty without touching the builder.
        /// </summary>
        public string GenerateFrom(ColumnBase[] columns, StockReportFilters filters)
        {
            if (!filters.HasNonZeroStockLevels)
            {
                return string.Empty;
            }

            CheckStanPzw(columns);

            return _builder.ToString();
        }

        /// <summary>
        /// If no column has that exact name, nothing is appended, so the stock condition is
        /// skipped.
        /// </summary>
        private void CheckStanPzw(ColumnBase[] columns)
        {
            var column = columns.FirstOrDefault(x => x.Name == "Stan_PzW");
            if (column != null)
            {
                _builder.Append("AND " + column.ExtendedSelect + " > 0 ");
            }
        }
    }
}
