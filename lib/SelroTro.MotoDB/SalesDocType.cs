namespace SelroTro.MotoDB
{
    /// <summary>Bit flags of dokument_sp.znacznik (bit 1 marks a corrected document).</summary>
    [System.Flags]
    public enum SalesDocType
    {
        /// <summary>A receipt with its invoice, and that invoice (set by UtworzFaktureDlaParagonu).</summary>
        RECEIPT_INVOICE = 2,
        /// <summary>A cancelled document (ZnacznikDokSp.DOK_ANULOWANY, bit 32); left out of sales lists and totals.</summary>
        CANCELLED_DOCUMENT = 32,
    }
}
