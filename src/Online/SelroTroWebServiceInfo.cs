/*
 * Plain settable holder for five strings: primary and secondary web service values plus three
 * supplier fields.
 */
namespace SelroTro.MotoDB.Online
{
    public class SelroTroWebServiceInfo
    {
        public string PrimaryWebService { get; set; }
        public string SecondaryWebService { get; set; }
        public string SupplierFix { get; set; }
        public string SupplierCyvedor { get; set; }
        public string SupplierCode { get; set; }
    }
}
