/*
 * Fixed SQL text for each clause that QueryBuilder extends. Only GroupByQuery defaults to empty;
 * the others stay null until they are set.
 */
namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder
{
    public class QueryTemplate
    {
        public string SelectQuery { get; set; }
        public string FromQuery { get; set; }
        public string WhereQuery { get; set; }
        
        public string GroupByQuery { get; set; } = string.Empty;
    }
}
