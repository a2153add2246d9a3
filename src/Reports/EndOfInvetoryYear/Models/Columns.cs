/*
 * Nine column identifiers for the end-of-year report; Prefiks is the zero default.
 */
namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models
{
    public enum Columns
    {
        Prefiks,
        Indeks,
        Stan_calkowity,
        Cena_netto,
        Wartośc_netto,
        Jednostka_miary,
        Dostawca_kontrahent,
        Numer_Pz,
        Stawka_VAT
    };
}
