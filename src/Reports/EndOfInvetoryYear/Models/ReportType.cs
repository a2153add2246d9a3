/*
 * Two report variants; Ceny_srednie_wazone is the zero default.
 */
namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models
{
    public enum ReportType
    {
        Ceny_srednie_wazone,
        Ceny_wedlug_pz
    }
}
