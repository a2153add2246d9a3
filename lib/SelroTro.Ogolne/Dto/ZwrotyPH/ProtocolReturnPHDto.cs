/*
 * Header of one return protocol: id, creation date, barcode, contractor and a settled flag held as
 * bool.
 */
using System;

namespace SelroTro.Ogolne.Dto.ZwrotyPH
{
    /// <summary>A protocol of sales-rep returns (zwroty_ph_s_protokoly).</summary>
    public class ProtocolReturnPHDto
    {
        public int ProtocolId { get; set; }
        public DateTime CreationDate { get; set; }
        public string Barcode { get; set; }
        public int ContractorId { get; set; }
        public bool IsSettled { get; set; }
    }
}
