namespace SelroTro.Ogolne.Consts
{
    /// <summary>One-letter document kinds (dokument_sp.rodzaj, dokument_mag.rodzaj).</summary>
    public enum DocumentType
    {
        // sales documents (dokument_sp)
        FAKTURA_SPRZEDAZY = 'F',
        FAKTURA_VAT = 'V',
        FAKTURA_UPROSZCZONA = 'U',
        FAKTURA_ZALICZKOWA = 'A',
        RACHUNEK = 'R',
        PARAGON = 'G',
        NOTA_UZNANIOWA = 'N',
        KOREKTA_OGOLNA = 'E',
        ZESTAWIENIE_SPRZEDAZY = 'M',
        // warehouse documents (dokument_mag)
        WYDANIE_MAGAZYNOWE = 'W',
        PRZYJECIE_MAGAZYNOWE = 'D',
        BILANS_OTWARCIA = 'B',
        REZERWACJA = 'O',
        MIEJSCOWE_ZUZYCIE = 'Y',
        PRZEMIESZCZENIE_MIEDZY_MAGAZYNOWE = 'P',
        SPRZEDAZ_BEZ_WYDANIA = '3',
        ZLECENIE_KLIENTA = 'X',
        // stock-source (goods receipt) kinds of dokument_mag that a release may take stock from
        Mieszany = 'P',
        BrakTransCiagla_Wyrzut = 'B',
        BrakTransCiagla_Produkcja = 'A',
        FakturaWnetrzna = '4',
        Wydania = '(',
        // goods-receipt kinds (dokument_mag.rodzaj) as warehouse stock sources
        BOR_KOMISOWY = '(',
        Son = '(',
        DOSTAWCA_REGULARNA = 'P',
        FAKTURA_REGULARNA = '4',
        PA_REGULARNA = 'A',
        PARAGON_REGULARNY = 'B',
        GrSl = '4',
        GzDostawa = 'P',
        GzPrzychodWewnętrzny = 'A',
        GzPrzyjecieWdr = 'B',
        // turnover: sales documents by kind, as the turnover calculators name them
        FA = 'F',
        FakturaSprzedazy = 'F',
        InvoiceSales = 'F',
        KF = 'G',
        DokumentSprzedazyKasowej = 'G',
        KFA = 'K',
        FakturaKorektujaca = 'K',
        KKF = 'T',
        DokumentKorektaSprzedazyKasowej = 'T',
        // cancellation ('J'): computed as a correction of the cancelled invoice or receipt
        SA = 'J',
        Faktura = 'J',
    }
}
