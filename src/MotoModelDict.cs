/*
 * Declares the numeric codes used in the database layer: currency numbers, document marker bits
 * and compensation modes.
 */
namespace SelroTro.MotoDB
{
    public enum WALUTY
    {
        EURO = 1,
        PLN,
        USD,
        KORONA_CZESKA = 6,
        LITWA = 10000483
    }
    /// <summary>
    /// Each marker is its own power of two (FAKT_PARAGONOWA is 2 implicitly), so several markers
    /// can be combined in one value with bitwise OR.
    /// </summary>
    public enum ZnacznikDokSp
    {
        POSIADA_KOREKTY = 1,
        FAKT_PARAGONOWA,
        DOSTAWA_MA_BRAKI = 4,
        KOREKTA_NIE_OCZEK = 8,
        KOR_AUTOMAT = 16,
        DOK_ANULOWANY = 32,
        SKONTO_TERMIN = 64,
        AKCEPTACJA_ZT = 128,
        PZD_KOMIS = 256,

		PUSTE2 = 512,	// jakies nieznane jeden
        VAT_EXP = 1024,
        PRZYJECIE_CZESCIOWE_SKAN = 2048,
        ZT_KOMPENSACJA = 4096,
        MM_RECZNE = 8192,
        // delivery declaration: such documents are left out of the route listings
        DeliveryDeclaration = 16384
    }
    public enum TrybKompensacji
    {
        SKASOWANY_PLUS = 1,
        PLUS_REKAMACJA,
        PLUS_WZD
    }
}
