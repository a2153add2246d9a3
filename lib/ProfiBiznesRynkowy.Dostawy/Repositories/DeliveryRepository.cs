/*
 * Loads a contractor's delivery slots with one Dapper query over kontr_dostawy, s_trasa and
 * s_dostawa. Each dynamic row becomes a DeliveryDTO, and the hour column is read as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using ProfiBiznesRynkowy.Dostawy.Abstracts;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Enums;

namespace ProfiBiznesRynkowy.Dostawy.Repositories
{
    /// <summary>Delivery slots of a contractor: kontr_dostawy joined with s_trasa and s_dostawa.</summary>
    public class DeliveryRepository : IDeliveryRepository
    {
        private readonly IDbConnection _connection;

        public DeliveryRepository(IDbConnection connection)
        {
            _connection = connection;
        }

        public IEnumerable<DeliveryDTO> GetContractorDeliveries(int contractorId)
        {
            // godzina is cast to text so the raw time is kept in MyTimeout and parsed on its own;
            // a contractor with no rows gives an empty list.
            const string sql = @"select d.dost_id, tr.tr_id, tr.symbol, d.nazwa, d.dzien, d.godzina::text as godzina
                from kontr_dostawy kd join s_trasa tr on tr.tr_id = kd.tr_id join s_dostawa d on d.dost_id = kd.dost_id
                where kd.kontr_id = :contractorId";
            return _connection.Query(sql, new { contractorId }).Select(r =>
            {
                string time = (string)r.godzina ?? "";
                // The parse result is not checked: null or unreadable text leaves DeliveryTime at
                // zero, so "" gives 00:00:00.
                TimeSpan.TryParse(time, out var span);
                // A null dzien becomes 1, i.e. Monday.
                return new DeliveryDTO
                {
                    DeliveryId = (int)r.dost_id,
                    RouteId = (int)r.tr_id,
                    RouteSymbol = (string)r.symbol,
                    DeliveryName = (string)r.nazwa,
                    DeliveryDay = (DeliveryDayEnum)Convert.ToInt32(r.dzien ?? 1),
                    DeliveryTime = span,
                    MyTimeout = time,
                };
            }).ToList();
        }
    }
}
