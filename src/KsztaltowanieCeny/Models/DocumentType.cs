/*
 * Internal set of three document kinds; History is the zero default.
 */
namespace SelroTro.MotoDB.KsztaltowanieCeny.Models
{
    enum DocumentType
    {
        History,
        RevertHistory,
        HistoryPriceModifier
    }
}
