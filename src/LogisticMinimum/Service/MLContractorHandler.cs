/*
 * Loads a contractor's data from PostgreSQL through Dapper and shared services. GetContractor
 * combines two things: the contractor's routes, with duplicates by DeliveryId removed, and the
 * values from the contractor's min_logistyczne column. Each of those values is stamped with the
 * cached settings date from StaticLogisticMinData. GetContractorIdByDocumentName looks up the
 * contractor that owns a document number.
 */
using SelroTro.MotoDB.LogisticMinimum.Abstract;
using SelroTro.MotoDB.LogisticMinimum.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using System.Data;
using System.Data.Common;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB.LogisticMinimum.Service
{
    public class MLContractorHandler : IMLContractorHandler
    {
        public MLContractor GetContractor(int id)
        {
            return new MLContractor()
            {
                ContractorID = id,
                Shipments = GetShipmentListForContractor(id),
                MinLogicDictionary = GetMinLogicDictionary(id)
            };
        }

        private List<DeliveryDTO> GetShipmentListForContractor(int contractorId)
        {
            // Distinct keeps the first route for each DeliveryId in source order. The first route
            // returned by ZwrocTrasyKontrahenta is therefore the fallback that
            // MergeListBeforeMLUpdate uses.
            return new SVTrasyDostawy().ZwrocTrasyKontrahenta(contractorId).Distinct(new DistinctRoutesComparer()).ToList();
        }

        private List<MinLogicDirectory> GetMinLogicDictionary(int contractorId)
        {
            var dataDictionary = new List<MinLogicDirectory>();
            const string query = @"SELECT min_logistyczne FROM kontrahent WHERE kontr_id = :contractorId ;";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // A contractor with no matching row gives an empty list. A NULL min_logistyczne
                // makes the decimal cast throw.
                dataDictionary = conn.Query(query, new { contractorId }).Select(s =>
                new MinLogicDirectory
                {
                    Name = contractorId.ToString(),
                    Value = (decimal)s.min_logistyczne,
                }).ToList();

                // The same open connection is passed on, so the settings query runs on it, but
                // only on the first call in the process.
                dataDictionary.ForEach(f => f.CreateDate = StaticLogisticMinData.GetUserMinLogisitcDate(conn));
            }
      
            return dataDictionary;
        }

        public int GetContractorIdByDocumentName(string name)
        {
            const string query = @"SELECT kontr_id FROM dokument_mag WHERE numer = :name ;";

            try
            {
                using(PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // QuerySingle throws when no row or more than one row matches. The catch then
                    // returns -1, so -1 covers "not found", duplicates and database errors alike.
                    return conn.QuerySingle<int>(query, new { name });
                }

            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("GetContractorIdByDocumentName", "Pobieranie id kontrahenta w kontekscie Minimum logistycznym", e);
                return -1;
            }



        }


    }

    /// <summary>
    /// Routes count as equal when their DeliveryId matches, and the hash uses the same key so it
    /// stays consistent with Equals. A null element throws.
    /// </summary>
    internal class DistinctRoutesComparer : IEqualityComparer<DeliveryDTO>
    {
        public bool Equals(DeliveryDTO x, DeliveryDTO y)
        {
            return x.DeliveryId == y.DeliveryId;
        }

        public int GetHashCode(DeliveryDTO obj)
        {
            return obj.DeliveryId.GetHashCode();
        }
    }
}
