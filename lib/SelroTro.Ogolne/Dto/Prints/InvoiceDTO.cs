using System;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>An invoice linked to a bonus invoice.</summary>
    public class InvoiceDTO
    {
        public string InvoicesNr { get; set; }
        public DateTime? InvoicesCreationDate { get; set; }
    }
}
