/*
 * Data holder for one row of the partial stocktake snapshot. It carries the counted quantity of an
 * article in one location, together with the warehouse, user and branch the row belongs to.
 */
using System;

namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>A row of the partial stocktake snapshot (remanent_cz_snapshot).</summary>
    public class InventoryPartial
    {
        public int Id { get; set; }
        public int ArticleId { get; set; }
        public int WarhouseId { get; set; }
        public int LocalisationId { get; set; }
        public string LocalisationName { get; set; }
        public decimal LocalisationQuantity { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// This is nullable, unlike CreatedDate, so a row can have no modification time.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int BranchId { get; set; }
        /// <summary>
        /// This is nullable, so a missing difference can be told apart from a difference of zero.
        /// </summary>
        public decimal? Difference { get; set; }
        public int? RegArticleId { get; set; }
        /// <summary>edycja_id: the user editing the row, null when free.</summary>
        public int? IsInEditionMode { get; set; }
        public int? EditUser { get; set; }
        public string PrefRem { get; set; }
        public string IndexRem { get; set; }
        public string NameRem { get; set; }
        public string PrefIndexRem { get; set; }
        public string LoginRem { get; set; }
    }
}
