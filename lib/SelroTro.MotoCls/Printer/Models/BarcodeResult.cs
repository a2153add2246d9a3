/*
 * Immutable barcode record: the constructor sets the article id, barcode text and type once, and
 * the get-only properties cannot change afterwards.
 */
namespace SelroTro.MotoCls.Printer.Models
{
    /// <summary>A barcode of an article (artykul_kodkreskowy).</summary>
    public class BarcodeResult
    {
        public BarcodeResult(int articleId, string barcode, string type)
        {
            ArticleId = articleId;
            Barcode = barcode;
            Type = type;
        }

        public int ArticleId { get; }
        public string Barcode { get; }
        public string Type { get; }
    }
}
