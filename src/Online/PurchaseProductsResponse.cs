/*
 * Result of a purchase request: the products bought, an error text, and an authorization flag that
 * starts as true.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Online
{
    public class PurchaseProductsResponse
    {
        public bool Authorization { get; set; }
        public string Error { get; set; }

        public List<PurchasedProduct> Products { get; set; }

        public PurchaseProductsResponse()
        {
            Authorization = true;
        }
    }
}
