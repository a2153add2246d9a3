/*
 * Loads contractor delivery routes through Dapper by joining the contractor-delivery links with
 * the route, delivery-slot and contractor tables. One overload returns rows for every contractor
 * that passes the shared filters, and the other returns rows for a single contractor id. Each call
 * opens its own connection from GetConnectionPostG, runs the shared query field and maps each row
 * onto ContractorDeliveryRoute.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.DeliveryRoutes
{
    /// <summary>
    /// Reads delivery routes only for active contractors whose fiks and cyvedor number are not
    /// empty.
    /// </summary>
    public class DeliveryRoutesRepo : SVDBManager
    {
        public List<ContractorDeliveryRoute> GetDeliveryRoutes()
        {
            try
            {
                using (var conn = GetConnectionPostG())
                {
                    // ToList materializes the rows while the connection is still open, before the
                    // using block disposes it.
                    return conn.Query<ContractorDeliveryRoute>(query).ToList();
                }
            }
            catch
            {
                // Any failure, whether in the connection, the SQL or the mapping, reaches the
                // caller as a plain Exception with no message and no inner exception.
                throw new Exception();
            }
        }
        public List<ContractorDeliveryRoute> GetDeliveryRoutes(int contractorId)
        {
            try
            {
                using (var conn = GetConnectionPostG())
                {
                    // The appended filter depends on query ending with a space. The colon-prefixed
                    // name is bound from the anonymous object's contractorId property.
                    return conn.Query<ContractorDeliveryRoute>(query+"and k.kontr_id = :contractorId", new { contractorId = contractorId }).ToList();
                }
            }
            catch
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Shared SQL; filters are added to the end with "and". CyveDor is aliased, and the other
        /// columns map by name.
        /// </summary>
        string query = "select k.fiks, k.nr_cyvedor as CyveDor,  st.nazwa, sd.godzina, sd.dzien from \r\n" +
                        "\t\t\t\t\t\t\t\t\t\tmbiz.kontr_dostawy kd join s_trasa st on  kd.tr_id = st.tr_id\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\tjoin s_dostawa sd on kd.dost_id = sd.dost_id\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\tjoin kontrahent k on k.kontr_id = kd.kontr_id\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\twhere k.aktywny = 'T'\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\tand k.fiks<> ''\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\tand k.nr_cyvedor <> '' ";
    }
    /// <summary>
    /// Each route row is mapped onto this type. Godzina is read as text, while Dzien must hold a
    /// value that converts to int.
    /// </summary>
    public class ContractorDeliveryRoute
    {
        public string Fiks { get; set; }
        public string CyveDor { get; set; }
        public string Nazwa { get; set; }
        public string Godzina { get; set; }
        public int Dzien { get; set; }
    }
}
