/*
 * OrderWithPrice holds an order identifier and its product lines and projects them in two ways.
 * GetStringOrder builds pipe-separated text lines under a GUID header line, and GetPrices pairs
 * each product number with its net price. Both walk OrderProducts in list order.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Cls
{
    public class Price
    {
        public string PrefiksIndeks { get; set; }
        public decimal NetPrice { get; set; }
    }
    public class OrderProduct
    {
        public string CyveDorNumber { get; set; }
        public decimal Quantity { get; set; }
        public decimal NetPrice { get; set; }
        public string Document { get; set; }
    }
    public class OrderWithPrice
    {
        public string Guid { get; set; }
        public List<OrderProduct> OrderProducts { get; set; }
        public List<string> GetStringOrder()
        {
            List<string> lines = new List<string>();
            // The header always ends with the fixed flag F. Each later line is
            // number|quantity|document, and Quantity is formatted with the current culture's
            // decimal separator.
            lines.Add("GUID|"+Guid+"|F");
            foreach(var OrderProduct in OrderProducts)
            {
                lines.Add($"{OrderProduct.CyveDorNumber}|{OrderProduct.Quantity}|{OrderProduct.Document}");
            }
            return lines;
        }
        public List<Price> GetPrices()
        {
            List<Price> prices = new List<Price>();
            foreach (var OrderProduct in OrderProducts)
            {
                prices.Add(new Price { PrefiksIndeks = OrderProduct.CyveDorNumber, NetPrice = OrderProduct.NetPrice });
            }
            return prices;
        }
    }
}
