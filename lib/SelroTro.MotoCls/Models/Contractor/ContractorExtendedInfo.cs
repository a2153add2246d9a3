/*
 * Adds currency, branch, comments and two flag strings to the exchange contractor. A constructor
 * merges a base contractor with extra data read separately.
 */
namespace SelroTro.MotoCls.Models.Contractor
{
    /// <summary>
    /// Contractor with its currency, branch, comments and active/main-branch flags.
    /// </summary>
    public class ContractorExtendedInfo : Contractor
    {
        public int CurrencyNumber { get; set; }
        public int BranchId { get; set; }
        public string Comments { get; set; }
        public string CommentsWZ { get; set; }
        public string IsActiveChar { get; set; }
        public string IsMainBranchChar { get; set; }
        /// <summary>
        /// Exactly "T" gives true; null, "t", "N" or any other text gives false.
        /// </summary>
        public bool IsActive => IsActiveChar == "T";
        public bool IsMainBranch => IsMainBranchChar == "T";

        public ContractorExtendedInfo() { }

        /// <summary>
        /// Joins the extended data read from the database with the contractor it belongs to.
        /// </summary>
        public ContractorExtendedInfo(ContractorExtendedInfo info, Contractor contractor)
        {
            // Base fields are copied first, and a null contractor throws here. The three addresses
            // are the same objects as the contractor's, not copies.
            Id = contractor.Id;
            CyvedorNumber = contractor.CyvedorNumber;
            FiksNumber = contractor.FiksNumber;
            Name = contractor.Name;
            ShortName = contractor.ShortName;
            NIP = contractor.NIP;
            MainPhoneNumber = contractor.MainPhoneNumber;
            Email = contractor.Email;
            Document = contractor.Document;
            CommonAddress = contractor.CommonAddress;
            DeliveryAddress = contractor.DeliveryAddress;
            InvoiceAddress = contractor.InvoiceAddress;
            // With null info the result is the contractor alone: currency and branch stay 0,
            // comments and flags stay null, and both flags read false.
            if (info == null)
                return;
            CurrencyNumber = info.CurrencyNumber;
            BranchId = info.BranchId;
            Comments = info.Comments;
            CommentsWZ = info.CommentsWZ;
            IsActiveChar = info.IsActiveChar;
            IsMainBranchChar = info.IsMainBranchChar;
        }
    }
}
