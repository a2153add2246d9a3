namespace SelroTro.MotoDB.NadrzednoscFilii.Models {
    public class ArticleAvailability {
        public int OriginalIndex { get; set; }
        public string PrefixIndex { get; set; }
        public int ArticleId { get; set; }
        public int BranchId { get; set; }
        public int WarehouseNumber { get; set; }
        public ArticleAvailability.Quantity ArtQuantity { get; set; }
        public int? MainBranchId { get; set; }

    // Methods
    public decimal GetOverallQuantity() {
        // Throws NullReferenceException when no stock row matched and ArtQuantity is null.
        return this.ArtQuantity.Branch + this.ArtQuantity.MainBranch;
    }
    /// <summary>
    /// Takes v from the branch stock first and the rest from the main branch; returns 0 when the
    /// two together cover v. Otherwise both are zeroed and -1 is returned. With Branch 5 and
    /// MainBranch 3: v 4 leaves Branch 1; v 6 leaves MainBranch 2; v 8 empties both and returns 0;
    /// v 9 empties both and returns -1.
    /// </summary>
    public int AdjustQuantity(decimal v) {
        int result;
        result = 0;
        if (this.ArtQuantity.Branch >= v) {
            this.ArtQuantity.Branch -= v;
        }
        else if (v <= (this.ArtQuantity.Branch + this.ArtQuantity.MainBranch)) {
            this.ArtQuantity.MainBranch -= v - this.ArtQuantity.Branch;
            this.ArtQuantity.Branch = 0M;
        }
        else {
            this.ArtQuantity.Branch = 0M;
            this.ArtQuantity.MainBranch = 0M;
            result = -1;
        }
        return result;
    }

        public class Quantity {
            public int ArticleId { get; set; }
            public decimal Branch { get; set; }
            public decimal MainBranch { get; set; }
        }
    }
}
