using System.Collections.Generic;
using SelroTro.Ogolne.Consts;

namespace ProfiBiznesRynkowy.Sprzedaz.Consts
{
    /// <summary>Sets of goods-receipt document kinds (dokument_mag.rodzaj) whose lines can be locked.</summary>
    public static class GoodReceiptDocumentTypes
    {
        /// <summary>Consignment receipts ('(') only.</summary>
        public static readonly IEnumerable<DocumentType> CommissionOnly = new[] { DocumentType.BOR_KOMISOWY };
    }
}
