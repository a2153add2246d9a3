/*
 * Builds a map from fiks to skrot out of active kontrahent rows. The single query joins three
 * branches with UNION. If a fiks has an active row with filia_glowna = 'T', only that row's skrot
 * is returned, and limit 1 without ORDER BY leaves the choice open when there are several. If a
 * fiks has no such row, every active row with that fiks is returned. Rows with a null or '-' fiks
 * return skrot paired with itself.
 */
using Devart.Data.PostgreSql;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.Reports.ProductGroupSales
{
    public class ContractorRepository
    {
        private readonly PgSqlConnection _dbConnection;

        private const string DefZwrocFiksSkrotWgNajstarszego = @"SELECT  k.fiks, skrot 
			FROM 
			  kontrahent k
			WHERE
			  kontr_id = (SELECT kontr_id FROM kontrahent WHERE k.fiks = fiks AND filia_glowna = 'T' AND aktywny = 'T' limit 1 ) AND aktywny = 'T' 
			UNION 
			SELECT			  
			  k.fiks, skrot 
			FROM 
			  kontrahent k
			WHERE
			   NOT EXISTS (SELECT kontr_id FROM kontrahent WHERE k.fiks = fiks AND filia_glowna = 'T' AND aktywny = 'T' AND fiks IS NOT NULL AND Trim(fiks) <> '-'  ) AND aktywny = 'T'
         AND fiks IS NOT NULL AND Trim(fiks) <> '-' 
		 union
         SELECT skrot, skrot 
			FROM 
			  kontrahent k
			WHERE
			   NOT EXISTS (SELECT kontr_id FROM kontrahent WHERE k.fiks = fiks AND filia_glowna = 'T' AND aktywny = 'T' AND (fiks IS NULL OR Trim(fiks) = '-')  ) AND aktywny = 'T'
         AND (fiks IS NULL OR Trim(fiks) = '-') ";
        public ContractorRepository(PgSqlConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }



        /// <summary>
        /// Null columns become empty strings. Only keys that are not blank and are exactly five
        /// characters long are kept. When one key arrives with different skrot values, the indexer
        /// assignment keeps whichever row came last.
        /// </summary>
        public Dictionary<string, string> ZwrocUnikalneFiksSkrotWgNajstarszego()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            PgSqlCommand cmd = new PgSqlCommand(DefZwrocFiksSkrotWgNajstarszego, _dbConnection);
            using (PgSqlDataReader pgSqlDataReader = cmd.ExecuteReader())
            {
                while (pgSqlDataReader.Read())
                {
                    string fiks = pgSqlDataReader.IsDBNull(0) ? string.Empty : pgSqlDataReader.GetString(0);
                    string skrot = pgSqlDataReader.IsDBNull(1) ? string.Empty : pgSqlDataReader.GetString(1);
                    if (!string.IsNullOrWhiteSpace(fiks) && fiks.Length == 5)
                    {
                        ret[fiks] = skrot;
                    }
                }
            }
            return ret;
        }
    }
}
