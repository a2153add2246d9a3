/*
 * Plain settable holder for a Guid string, a Products array and Nr_przekierowanego.
 */
namespace SelroTro.MotoDB.Online
{
    public class ProductInfo
    {
        public string Guid { get; set; }
        public string[] Products { get; set; }
        public string Nr_przekierowanego { get; set; }
    }
}
