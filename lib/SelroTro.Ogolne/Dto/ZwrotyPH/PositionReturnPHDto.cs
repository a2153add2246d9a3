/*
 * One returned line. WzdId and ProtocolId are nullable, so either link may be absent.
 */
namespace SelroTro.Ogolne.Dto.ZwrotyPH
{
    /// <summary>A line returned through a sales rep (pozycje_ph_zwroty).</summary>
    public class PositionReturnPHDto
    {
        public int PositionId { get; set; }
        public int PositionReturnIdMP { get; set; }
        /// <summary>
        /// A free string, not an enum, so any value read is kept as is.
        /// </summary>
        public string Status { get; set; }
        public decimal Quantity { get; set; }
        public int? WzdId { get; set; }
        public string InvoiceName { get; set; }
        public int? ProtocolId { get; set; }
        /// <summary>
        /// A real bool, unlike the 'T'/'N' text flags used elsewhere.
        /// </summary>
        public bool IsRegeneration { get; set; }
        public int ContractorId { get; set; }
    }
}
