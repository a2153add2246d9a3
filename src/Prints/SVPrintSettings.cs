/*
 * Reads print settings from the ustawienia table: the printout logo, the KRD logo and a flag for
 * printing invoices without splitting by delivery. Aliases match the column names to
 * PrintsSettingsDTO properties.
 */
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.Ogolne.Dto.Prints;
using System;
using Dapper;
using System.Text;
using SelroTro.MotoDB.Utilities.ConnectionHandler;

namespace SelroTro.MotoDB.Prints
{
    public class SVPrintSettings : ISVPrintSettings
    {
        private readonly SVLog _log;

        private readonly IConnectionHandler _conn;

        public SVPrintSettings()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
            // Process-wide Dapper flag letting snake_case columns bind to PascalCase properties.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        public SVPrintSettings(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        public PrintsSettingsDTO GetSettings()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("logo_wydrukow_url as logo, ");
            sb.AppendLine("logo_krd as logoKrd, ");
            sb.AppendLine("wydruk_fa_bez_podzialu_dost as WydrukFaBezPodzialuNaDostawyProxy");
            sb.AppendLine("FROM ustawienia ");

            try
            {
                using (var connection = _conn.Open())
                {
                    // QuerySingle throws unless exactly one settings row exists. That error is
                    // logged below and null is returned.
                    return connection.QuerySingle<PrintsSettingsDTO>(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetSettings", "Pobieranie loga wydruku", ex);
            }
            return null;
        }
    }
}
