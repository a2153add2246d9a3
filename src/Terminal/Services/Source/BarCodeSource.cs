/*
 * Runs barcode and article queries through Dapper, opening a new PostgreSQL connection from
 * SVDBManager for each call and disposing it afterwards. Failures are logged through SVLog. The
 * barcode check and the insert then throw a generic Exception, while the name lookup keeps the
 * error to itself and returns an empty string.
 */
using Devart.Data.PostgreSql;
using Dapper;
using System;
namespace SelroTro.MotoDB.Terminal.Services.Source
{
    internal class BarCodeSource
    {
        internal string IsExistbarCode(string barCode) 
        {
            var result = string.Empty;

            // The LEFT JOIN keeps barcode rows whose article is missing, which yield a null
            // prefiks_indeks; no match also yields null, and when a barcode has several rows only
            // the first is taken.
            var query = $@"SELECT art.prefiks_indeks FROM artykul_kodkreskowy bc LEFT JOIN artykul art ON art.art_id = bc.art_id WHERE bc.kod_kreskowy = :barCode";
            try
            {
                using (PgSqlConnection dbConnection = new SVDBManager().GetConnectionPostG())
                {
                    result = dbConnection.QueryFirstOrDefault<string>(query, new { barCode });
                }
            }
            catch (Exception e)
            {
                SVLog svLog = new SVLog();
                svLog.ZapiszBlad("IsExistbarCode", $"Sprawdza czy kod kreskowy istnieje", e);

                // The new Exception carries no inner exception, so callers see only this message,
                // and the details exist only in the log.
                throw new Exception("Nie powiodlo się sprawdzanie kodu kreskowego");
            }

            return result;
        }
        
        internal string GetArticleNameByPrefixIndex(string prefixIndex) 
        {
            // CONCAT joins prefiks_indeks, a space and nazwa, and treats a NULL nazwa as empty
            // text.
            var query = $@"SELECT CONCAT(prefiks_indeks,' ', nazwa) FROM artykul WHERE prefiks_indeks = :prefixIndex;";
            var result = string.Empty;
            try
            {
                using (PgSqlConnection dbConnection = new SVDBManager().GetConnectionPostG())
                {
                    result = dbConnection.QueryFirstOrDefault<string>(query, new { prefixIndex });
                }
            }
            catch (Exception e)
            {
                SVLog svLog = new SVLog();
                svLog.ZapiszBlad("GetArticleNameByPrefixIndex", "Sprawdza czy istnieje artykul po prefiks_indeks => " + prefixIndex, e);
            }

            // Stays string.Empty when the query failed and is null when no article has that
            // prefix.
            return result;
        }
        
        internal void AssaignBarcodeToArticle(string prefixIndex, string barcode) 
        {
            string query = $@"INSERT INTO artykul_kodkreskowy
                                (kod_kreskowy, art_id, typ, glowny)
                                VALUES(:barcode, (select art_id from artykul where prefiks_indeks = :prefixIndex), 'EAN', 'N'::bpchar);";
            try
            {
                using (PgSqlConnection dbConnection = new SVDBManager().GetConnectionPostG())
                {
                    // Zero affected rows counts as failure; that exception is caught below, logged
                    // and replaced by one with the same message.
                    if (dbConnection.Execute(query, new { barcode, prefixIndex }) == 0) 
                    {
                        throw new Exception("Nie powiodlo się zapisanie nowego kodu kreskowego");
                    }
                }
            }
            catch (Exception e)
            {
                SVLog svLog = new SVLog();
                svLog.ZapiszBlad("IsExistbarCode", "Zapisuje nowy kod kreskowy", e);
                
                throw new Exception("Nie powiodlo się zapisanie nowego kodu kreskowego");
            }
        }
    }
}
