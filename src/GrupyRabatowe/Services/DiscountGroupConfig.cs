/*
 * Reports extended discount mode as on only when the setting ksztaltowanie_ceny_rabaty is exactly
 * "T".
 */
namespace SelroTro.MotoDB.GrupyRabatowe.Services
{
    public class DiscountGroupConfig
    {
        public static bool isExtendedMode()
        {
            string valConfig = new SVInne().OdczytajWartoscUstawienia("ksztaltowanie_ceny_rabaty");
            return valConfig == "T";
        }
    }
}
