/*
 * Converts DiffAction values to Polish labels and back. Both switches must list the same pairs for
 * a round trip to hold; any enum value not listed, such as NoAction, becomes Brak akcij, and any
 * unlisted string becomes NoAction.
 */
using System.Web;

namespace SelroTro.MotoDB.InboundManagement.Models
{
    public class DiffActionLabel
    {
        public static string DiffActionPL(DiffAction diffAction)
        {
            switch (diffAction)
            {
                case DiffAction.Correction:
                    {
                        return "Korekta";
                    }
                case DiffAction.Send:
                    {
                        return "Dosłanie";
                    }
                case DiffAction.Invoice:
                    {
                        return "Faktura";
                    }
                case DiffAction.Return:
                    {
                        return "Zwrot";
                    }
                default:
                    {
                        return "Brak akcij";
                    }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so only labels spelled as DiffActionPL returns
        /// them map to a real action.
        /// </summary>
        public static DiffAction GetDiffAction(string diffAction)
        {
            switch (diffAction)
            {
                case "Korekta":
                    {
                        return DiffAction.Correction;
                    }
                case "Dosłanie":
                    {
                        return DiffAction.Send;
                    }
                case "Faktura":
                    {
                        return DiffAction.Invoice;
                    }
                case "Zwrot":
                    {
                        return DiffAction.Return;
                    }
                default:
                    {
                        return DiffAction.NoAction;
                    }
            }
        }
    }
}
