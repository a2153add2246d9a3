/*
 * Reads and writes the per-document-type counter in numeracja_inne through Dapper.
 * GetNextNumberForCreatingDocument returns the stored number plus one without changing the table,
 * and UpdateNumberForCreatingDocument writes a number back, so a caller must call both to advance
 * the counter. The overloads without a connection open one from the inherited GetConnectionPostG
 * and dispose it when done.
 */
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Numeration
{
    public class NumerationRepository : SVDBManager
    {
        public int GetNextNumberForCreatingDocument(string docType, System.Data.IDbConnection conn)
        {
            string query = @"select n_i.numer from numeracja_inne n_i 
                                                        where n_i.dok = :docType";
            // QueryFirst throws when no row matches docType; a stored 41 yields 42.
            return conn.QueryFirst<int>(query, new { docType }) + 1;

        }

        public int GetNextNumberForCreatingDocument(string docType)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                return GetNextNumberForCreatingDocument(docType, conn);
            }
        }

        public void UpdateNumberForCreatingDocument(int number, string docType)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                UpdateNumberForCreatingDocument(number, docType, conn);
            }
        }

        public void UpdateNumberForCreatingDocument(int number, string docType, System.Data.IDbConnection conn)
        {
            string query = @"update numeracja_inne 
                           set numer = :number 
                           where dok = :docType";

            // When docType has no row, zero rows are updated and no error is raised.
            conn.Execute(query, new { number, docType });
        }
    }
}
