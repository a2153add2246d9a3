/*
 * Carries the SQL text that one stock report column adds to a query, in aliased, outer and
 * unaliased forms.
 */
namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts
{
    public class ColumnBase
    {
        public string Name { get; set; }        

        public string BasicSelect { get; protected set; }

        public string ExtendedSelect { get; protected set; }

        public string SelectWithoutAlias { get; set; }

        /// <summary>
        /// Starts Name, BasicSelect and SelectWithoutAlias empty; ExtendedSelect stays null until a
        /// subclass sets it.
        /// </summary>
        public ColumnBase()
        {
            Name = string.Empty;

            BasicSelect = string.Empty;

            SelectWithoutAlias = string.Empty;
        }
    }
}
