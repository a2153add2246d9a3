/*
 * Thin wrapper over one BarCodeSource created at construction. Each call is forwarded unchanged,
 * so results, logging and exceptions all come straight from the source.
 */
using SelroTro.MotoDB.Terminal.Services.Source;

namespace SelroTro.MotoDB.Terminal.Services
{
    public class AdditionalFunctioncsService
    {
        private readonly BarCodeSource _source;

        public AdditionalFunctioncsService()
        {
            _source = new BarCodeSource();
        }

        public string IsExistBarCode(string barCode)
        {
            // Gives the matching article's prefiks_indeks, or null when the barcode is unknown.
            return _source.IsExistbarCode(barCode);
        }

        public string GetArticleNameByPrefixIndex(string prefixIndex)
        {
            return _source.GetArticleNameByPrefixIndex(prefixIndex);
        }
        
        public void AssaignBarcodeToArticle(string prefixIndex, string barcode) 
        {
            _source.AssaignBarcodeToArticle(prefixIndex, barcode);
        }
    }
}
