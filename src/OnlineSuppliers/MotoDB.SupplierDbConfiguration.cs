/*
 * Reads and writes per-contractor supplier settings kept in PostgreSQL through Dapper, each method
 * opening and disposing its own connection from SVDBManager. Settings come from one of two sources
 * joined by UNION: a stored JSON column when the row has an interface id, or columns of joined
 * tables when it has none and both 'T' flags hold. The read methods return that data as raw JSON,
 * hand-built JSON, a typed object, an interface id or a four-item array. SaveSupplierConfiguration
 * writes the JSON column that the first source reads.
 */
using Dapper;
using Devart.Data.PostgreSql;
using OnlineSuppliers.Structures.Dto;
using OnlineSuppliers.Structures.Interfaces;
using System.Linq;

namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class SupplierDbConfiguration : ISupplierDbConfiguration
    {
        /// <summary>
        /// The first branch merges the stored JSON with a ContractorId key through the jsonb ||
        /// operator, and the second builds the same keys from columns. ExecuteScalar keeps only the
        /// first column of the first row, and with no ORDER BY the order between the two branches
        /// is not fixed. UNION drops identical rows, and the result is null when neither branch
        /// matches.
        /// </summary>
        public string GetSupplierConfigurationForContractor(int contractorId)
        {
            var queryString = @"SELECT d.dostawa_online_adresy || jsonb_build_object('ContractorId', d.kontr_id)
                                FROM mbiz.dostawca_online d
                                WHERE d.kontr_id = :kontr_id
                                    AND d.interfejs_id IS NOT NULL
                                UNION 
                                SELECT jsonb_build_object('WS1', d.adres_ws1, 
	                                  'WS2', d.adres_ws2, 
	                                  'Fiks', don.fiks, 
	                                  'Cyvedor', don.cyvedor, 
	                                  'Pin', don.pin, 
	                                  'ContractorId', d.kontr_id)
                                FROM mbiz.dostawca_online d
                                JOIN dost_online_numery don ON d.dos_id = don.dos_id
                                JOIN kontrahent k2 ON d.kontr_id = k2.kontr_id 
                                WHERE d.kontr_id = :kontr_id
                                    AND d.interfejs_id IS NULL
                                    AND k2.mpf = 'T'
                                    AND don.glowne = 'T'";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.ExecuteScalar<string>(queryString, new { kontr_id = contractorId });
            }
        }

        /// <summary>
        /// Only the second branch filters on branchId, so a contractor with an interface id gets
        /// the stored JSON whatever branch is passed. Only the first row returned is used.
        /// </summary>
        public string GetSupplierConfiguration(int contractorId, int branchId)
        {
            var queryString = @"SELECT 
                                d.dostawa_online_adresy->>'WS1' AS WS1,
                                d.dostawa_online_adresy->>'WS2' AS WS2,
                                d.dostawa_online_adresy->>'Fiks' AS Fiks,
                                d.dostawa_online_adresy->>'Cyvedor' AS Cyvedor,
                                d.dostawa_online_adresy->>'Pin' AS Pin,
                                d.kontr_id AS ContractorId
                            FROM mbiz.dostawca_online d
                            WHERE d.kontr_id = :kontr_id
                                AND d.interfejs_id IS NOT NULL
                            UNION
                            SELECT 
                                d.adres_ws1 AS WS1,
                                d.adres_ws2 AS WS2,
                                don.fiks AS Fiks,
                                don.cyvedor AS Cyvedor,
                                don.pin AS Pin,
                                d.kontr_id AS ContractorId
                            FROM mbiz.dostawca_online d
                            JOIN dost_online_numery don ON d.dos_id = don.dos_id
                            JOIN kontrahent k2 ON d.kontr_id = k2.kontr_id
                            WHERE d.kontr_id = :kontr_id
                                AND d.filia_id = :branch_id
                                AND d.interfejs_id IS NULL
                                AND k2.mpf = 'T'
                                AND don.glowne = 'T';";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var dyn = conn.Query(queryString, new { kontr_id = contractorId, branch_id = branchId }).FirstOrDefault();
                if (dyn != null)
                {
                    // The lower-case member names match PostgreSQL folding unquoted aliases to
                    // lower case. The doubled braces give literal braces, and null values format
                    // as empty text. For example, ws1 "a" and contractorid 5 give {"WS1":"a", …,
                    // "ContractorId":5}, with the id left unquoted as a number.
                    return string.Format("{{\"WS1\":\"{0}\", \"WS2\":\"{1}\", \"Fiks\":\"{2}\", \"Cyvedor\":\"{3}\", \"Pin\":\"{4}\", \"ContractorId\":{5}}}", dyn.ws1, dyn.ws2, dyn.fiks, dyn.cyvedor, dyn.pin, dyn.contractorid);
                }
                // With no matching row the result is an empty JSON object, not null.
                return "{}";
            }
        }

        /// <summary>
        /// Runs the same query as GetSupplierConfiguration, but Dapper maps the aliased columns
        /// onto SupplierConfiguration members by name. When no row matches, a new default instance
        /// is returned, so callers never receive null.
        /// </summary>
        public SupplierConfiguration GetSupplierConfigurationObject(int contractorId, int branchId)
        {
            var queryString = @"SELECT 
                                d.dostawa_online_adresy->>'WS1' AS WS1,
                                d.dostawa_online_adresy->>'WS2' AS WS2,
                                d.dostawa_online_adresy->>'Fiks' AS Fiks,
                                d.dostawa_online_adresy->>'Cyvedor' AS Cyvedor,
                                d.dostawa_online_adresy->>'Pin' AS Pin,
                                d.kontr_id AS ContractorId
                            FROM mbiz.dostawca_online d
                            WHERE d.kontr_id = :kontr_id
                                AND d.interfejs_id IS NOT NULL
                            UNION
                            SELECT 
                                d.adres_ws1 AS WS1,
                                d.adres_ws2 AS WS2,
                                don.fiks AS Fiks,
                                don.cyvedor AS Cyvedor,
                                don.pin AS Pin,
                                d.kontr_id AS ContractorId
                            FROM mbiz.dostawca_online d
                            JOIN dost_online_numery don ON d.dos_id = don.dos_id
                            JOIN kontrahent k2 ON d.kontr_id = k2.kontr_id
                            WHERE d.kontr_id = :kontr_id
                                AND d.filia_id = :branch_id
                                AND d.interfejs_id IS NULL
                                AND k2.mpf = 'T'
                                AND don.glowne = 'T';";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.QueryFirstOrDefault<SupplierConfiguration>(queryString, new { kontr_id = contractorId, branch_id = branchId }) ?? new SupplierConfiguration();
            }
        }

        /// <summary>
        /// No contractor filter beyond kontr_id, so with several rows the first row's value wins.
        /// Dapper gives 0 when there is no row or the value is null.
        /// </summary>
        public int GetSupplierInterfaceId(int contractorId)
        {
            var queryString = @"SELECT d.interfejs_id
                						FROM mbiz.dostawca_online d
                						WHERE d.kontr_id = :kontr_id";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.ExecuteScalar<int>(queryString, new { kontr_id = contractorId });
            }
        }

        /// <summary>
        /// The array order is fixed: url, name, login, password. Only the first row is used, and
        /// the method returns null when the contractor has no row.
        /// </summary>
        public string[] GetSupplierFTPAccessData(int contractorId)
        {
            var queryString = @"SELECT d.getfile_url, d.getfile_name, d.getfile_login, d.getfile_password
								FROM mbiz.dostawca_online d
								WHERE d.kontr_id = :kontr_id";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var dyn = conn.Query(queryString, new { kontr_id = contractorId }).FirstOrDefault();
                if (dyn != null)
                {
                    return new string[4] { dyn.getfile_url, dyn.getfile_name, dyn.getfile_login, dyn.getfile_password };
                }
                return null;
            }
        }

        /// <summary>
        /// Overwrites the JSON column on every row of the contractor regardless of branch. This
        /// column is the source that the read methods use for rows whose interface id is not null.
        /// </summary>
        public void SaveSupplierConfiguration(int contractorId, string configuration)
        {
            var queryString = @"UPDATE mbiz.dostawca_online SET dostawa_online_adresy = :dostawa_online_adresy WHERE kontr_id =  :kontr_id ";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                conn.Execute(queryString, new { kontr_id = contractorId, dostawa_online_adresy = configuration });
            }
        }
    }
}
