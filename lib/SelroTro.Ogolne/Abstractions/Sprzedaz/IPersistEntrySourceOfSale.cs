using System;
using Devart.Data.PostgreSql;

namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>Writes which goods-receipt line (and how much of it) a sale line is sourced from.</summary>
    public interface IPersistEntrySourceOfSale
    {
        void ZapiszZrodloSprzedazy(int poz_id, int pz_id, DateTime data_pz, decimal ilosc, int zest_id, int art_id, PgSqlConnection conn);
    }
}
