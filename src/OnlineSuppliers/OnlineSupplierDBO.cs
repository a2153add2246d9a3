/*
 * Holds one online supplier's settings as plain strings, including the ids that tie a contractor,
 * supplier, interface and branch together and the capability flags; no conversion or validation
 * happens here, so each flag keeps the text form the source gives it.
 */
namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class OnlineSupplierDBO
    {
        public string ContractorId { get; set; }

        public string SupplierId { get; set; }

        public string SupplierInterfaceId { get; set; }

        public string BranchId { get; set; }

        public string WS1 { get; set; }

        public string WS2 { get; set; }

        public string Fiks { get; set; }

        public string Cyvedor { get; set; }

        public string Pin { get; set; }

        public string Active { get; set; }

        public string CanGetDocuments { get; set; }

        public string CanCheckPrices { get; set; }

        public string CanSendOrder { get; set; }

        public string CanSendAutomaticallyOrder { get; set; }
    }
}
