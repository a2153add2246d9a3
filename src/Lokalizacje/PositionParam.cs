/*
 * Holds the article, warehouse and document facts of one position as loaded by the repository
 * queries. The three flags only compare ArticleType, DocumentType and ScannedQuantity; for
 * example, quantity 0 gives ScannedPossiton false and 0.5 gives true.
 */
namespace SelroTro.MotoDB.Lokalizacje
{
    public class PositionParam
    {
        public int ArticleId { get; }

        public string Prefix { get; }

        public string Index { get; }

        public int WarehouseId { get; }

        public int WarehouseNumber { get; }

        public string ArticleType;

        public string DocumentType;

        public decimal ScannedQuantity;

        public bool Deposit => ArticleType == "K";

        public bool Commission => DocumentType == "(";

        public bool ScannedPossiton => ScannedQuantity > decimal.Zero;
    }
}
