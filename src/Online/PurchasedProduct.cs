/*
 * Carries a purchased quantity together with replacement name, index, prefix and motonumber texts.
 */
namespace SelroTro.MotoDB.Online
{
    public class PurchasedProduct
    {
        public string NameReplacement { get; set; }
        public string IndexReplacement { get; set; }
        public string PrefixReplacement { get; set; }
        public string MotonumberReplacement { get; set; }

        public int Quantity { get; set; }
    }
}
