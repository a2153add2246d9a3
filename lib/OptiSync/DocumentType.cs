namespace OptiSync
{
    /// <summary>Kinds of documents in the accounting system that OptiSync books.</summary>
    public enum DocumentType
    {
        Undefined = 0,
        SellInvoice,
        DOKUMENT_ZEWNETRZNY_SPRZEDAZ,
        KOREKTA_SPRZEDAZY_WARTOSCIOWA_VAT,
        DF,
        AnalitycznyDowodKsiegowyPrzychodow,
        WDT,
        WKorekta2019,
        Proforma,
        DowodMrozWew,
        DowodZew,
        DowodPrzychod,
        DowodRozchod,
        DowodPz,
    }
}
