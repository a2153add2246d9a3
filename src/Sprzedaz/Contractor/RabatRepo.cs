/*
 * Reads the rabat_wg_narzutu setting over the given connection; only the exact value "T" yields
 * true, and any other value yields false.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.Sprzedaz.Contractor
{
    public class RabatRepo
    {
        public bool ZwrocRabatUjemnyWgNarzutu(PgSqlConnection polaczenie)
        {
            SVInne inne = new SVInne();
            return inne.OdczytajWartoscUstawienia("rabat_wg_narzutu", polaczenie) == "T";
        }
    }
}
