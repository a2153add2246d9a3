/*
 * Looks up mappings between the program's articles and a supplier's article symbols in
 * df_artykul_mapowanie, and finds an article id by its prefiks_indeks in artykul. Each method
 * opens its own connection from a new SVDBManager and runs one Dapper query. It then materializes
 * every matching row and keeps the first, so when there are duplicate matches, the database's row
 * order decides which one is returned.
 */
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using OnlineSuppliers.Structures.Dto;
using OnlineSuppliers.Structures.Interfaces;


using SelroTro.MotoDB;

namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class SupplierArticleDbConfiguration : ISupplierArticleDbConfiguration
    {
        public string GetSupplierArticleId(int contractorId, int articleId)
        {
            string query = @"SELECT dfm.symbol  
                                    FROM df_artykul_mapowanie dfm 
                                    WHERE dfm.kontr_id = :contractorId
                                    AND dfm.art_id = :articleId";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // Returns null when no mapping row exists for this contractor and article pair.
                return conn.Query<string>(query, new { contractorId, articleId }).ToArray().FirstOrDefault();
            }
        }

        public string GetSupplierArticleId(int contractorId, string cyvedorNumber)
        {
            string query = @"SELECT dfm.symbol  
                                    FROM df_artykul_mapowanie dfm 
                                    WHERE dfm.kontr_id = :contractorId
                                    AND dfm.nr_cyvedor = :cyvedorNumber";
            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // Same lookup, keyed by nr_cyvedor instead of art_id; null when nothing matches.
                return conn.Query<string>(query, new { contractorId, cyvedorNumber }).ToArray().FirstOrDefault();
            }
        }

        public int GetPBRArticleId(string cyvedorNumber)
        {
            string query = @"SELECT art_id FROM artykul a 
                                WHERE prefiks_indeks =  :cyvedorNumber";
            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // FirstOrDefault on int gives 0 when no article has that prefiks_indeks, so 0
                // means not found.
                return conn.Query<int>(query, new { cyvedorNumber }).ToArray().FirstOrDefault();
            }
        }
    }
}
