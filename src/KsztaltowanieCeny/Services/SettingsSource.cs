/*
 * Reads and updates the price multiplier kept in the row whose parametr_name is 'multiplier' in
 * mbiz.ksztaltowanie_ceny_ustawienia. Both methods open their connection through the
 * IConnectionHandler, SimpleConnectionHandler unless one is passed in, and log then rethrow
 * failures as DbOperationException.
 */
using Dapper;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using System;
using System.Globalization;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    /// <summary>
    /// ustawienia serwisu ksztaltujacego ceny
    /// </summary>
    public class SettingsSource
    {
        private readonly SVLog _log;
        private readonly IConnectionHandler _conn;

        public SettingsSource()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        public SettingsSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        /// <summary>
        /// pobierz wielkosc mnoznika
        /// </summary>
        /// <returns>mnoznik cen</returns>
        public decimal GetPriceModifier()
        {
            var sql = @"SELECT parametr_value
                                FROM mbiz.ksztaltowanie_ceny_ustawienia
                                where parametr_name = 'multiplier'";

            try
            {
                using (var conn = _conn.Open())
                {
                    // QuerySingle throws when the multiplier row is missing or duplicated, and
                    // converts parametr_value to decimal.
                    return conn.QuerySingle<decimal>(sql);
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("GetPriceModifier", $"Pobiera wartość mnożnika cen z tabeli ksztaltowanie_ceny_ustawienia", err);
                throw new DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// zapisz mnoznik cen
        /// </summary>
        /// <param name="newValue">wartosc do zapisania</param>
        public void SavePriceModifier(decimal newValue)
        {
            // The invariant culture keeps a dot as the decimal separator, so 1.25 is stored as
            // "1.25" even when the current culture would write "1,25".
            var strVal = newValue.ToString(CultureInfo.InvariantCulture);
            // If the multiplier row does not exist, the update affects nothing and raises no
            // error; this method never creates the row.
            var sql = @"UPDATE mbiz.ksztaltowanie_ceny_ustawienia
                                    SET parametr_value = :val
                                    where parametr_name='multiplier'";

            try
            {
                using (var conn = _conn.Open())
                {
                    conn.Execute(sql, new
                    {
                        val = strVal
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("SavePriceModifier", "Zapisuje wartość mnożnika cen z tabeli ksztaltowanie_ceny_ustawienia", err);
                throw new DbOperationException(err.Message);
            }
        }
    }
}
