namespace SelroTro.MotoDB
{
    /// <summary>Bit flags of dokument_sp.znacznik under the names some callers use; the values are those of ZnacznikDokSp.</summary>
    [System.Flags]
    public enum SalesDocType
    {
        /// <summary>A receipt with its invoice, and that invoice (set by UtworzFaktureDlaParagonu).</summary>
        RECEIPT_INVOICE = (int)ZnacznikDokSp.FAKT_PARAGONOWA,
        /// <summary>A cancelled document (ZnacznikDokSp.DOK_ANULOWANY, bit 32); left out of sales lists and totals.</summary>
        CANCELLED_DOCUMENT = (int)ZnacznikDokSp.DOK_ANULOWANY,
    }
}
