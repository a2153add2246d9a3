/*
 * Supplies configuration for the automatic order pipeline: which contractors to order from for a
 * branch, and the global auto-order setting. Each method opens its own connection from a new
 * SVDBManager and runs one Dapper query.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using OnlineSuppliers.Structures.Dto;
using OnlineSuppliers.Structures.Interfaces;


using SelroTro.MotoDB;

namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class SupplierPipelineDbConfigurationRepository : ISupplierPipelineDbConfiguration
    {
        public List<OnlineSupplierForPipeline> GetSuppliersForOrderPipeline(int branchId)
        {
            // First part: active suppliers with an interface and automatic ordering enabled, with
            // their stored priority, for every branch, since it has no filia_id filter. Second
            // part: active suppliers without an interface whose contractor has mpf = 'T' and a
            // main number row, at priority 0, for the given branch only. UNION drops only exact
            // duplicate rows, so a contractor can appear twice with different priorities.
            string query = @"SELECT kontr_id as ContractorId, zamowienia_automatyczne_priorytet as OrderPriority FROM mbiz.dostawca_online WHERE aktywny = 'T' AND skladaj_zamowienia_automatycznie = 'T' AND interfejs_id IS NOT NULL UNION SELECT d.kontr_id as ContractorId, 0 as OrderPriority FROM mbiz.dostawca_online d JOIN dost_online_numery don ON d.dos_id = don.dos_id JOIN kontrahent k2 ON d.kontr_id = k2.kontr_id WHERE d.aktywny = 'T' AND d.interfejs_id IS NULL AND k2.mpf = 'T' AND don.glowne = 'T' AND d.filia_id = :filiaId";
            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.Query<OnlineSupplierForPipeline>(query, new { filiaId = branchId }).ToList();
            }
        }

        public static string GetOnlineSuppliersAutoOrderSettings()
        {
            string query = @"SELECT online_suppliers_auto_order
										FROM mbiz.ustawienia;";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // Reads the first row of mbiz.ustawienia; null if the table is empty.
                return conn.Query<string>(query).ToArray().FirstOrDefault();
            }
        }
    }
}
