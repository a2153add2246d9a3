/*
 * Data holders for a contractor: its id, its delivery routes, a flag, and a list of named decimal
 * values that carry a creation date.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.LogisticMinimum.Helpers;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB.LogisticMinimum.Models
{
    public class MLContractor
    {
        public int ContractorID { get; set; }
        public List<MinLogicDirectory> MinLogicDictionary { get; set; }
        /// <summary>
        /// Filled by MLContractorHandler.GetContractor, which keeps one route per DeliveryId.
        /// </summary>
        public List<DeliveryDTO> Shipments { get; set; }
        public bool SetMinLogistic { get; set; }

    }

    public class MinLogicDirectory
    {
        public string Name { get; set; }
        public decimal Value { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
