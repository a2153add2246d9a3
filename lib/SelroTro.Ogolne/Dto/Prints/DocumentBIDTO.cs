/*
 * Carries one bonus invoice with its threshold id, three dates, a net amount and a VAT rate.
 * Nothing is validated.
 */
using System;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>A bonus invoice (faktura_bonusowa).</summary>
    public class DocumentBIDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TresholdId { get; set; }
        /// <summary>
        /// These three dates are non-nullable, so an unset one reads as DateTime.MinValue, not
        /// null.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Netto { get; set; }
        public decimal VatRate { get; set; }
    }
}
