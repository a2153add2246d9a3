/*
 * Caches the settings date from ustawienia.min_logistyczne_data for the life of the process. The
 * value is read on the first request, through the caller's connection.
 */
using ProfiBiznesRynkowy.Depot;
using System;
using ProfiBiznesRynkowy.Dostawy.DTO;
using SelroTro.MotoDB.LogisticMinimum.Models;
using System.Data;
using Dapper;

namespace SelroTro.MotoDB.LogisticMinimum.Service
{
    static class StaticLogisticMinData
    {
        private static DateTime UserLogisticMinDate = DateTime.MinValue;

        public static DateTime GetUserMinLogisitcDate(IDbConnection con)
        {
           // DateTime.MinValue marks the date as not loaded. A NULL setting also yields MinValue,
           // so in that case the query is repeated on every call.
           if(UserLogisticMinDate == DateTime.MinValue)
            {
                UserLogisticMinDate = GetDateTime(con);
            }

            return UserLogisticMinDate;
        }

        private static DateTime GetDateTime(IDbConnection con)
        {        
            string query = "SELECT min_logistyczne_data FROM ustawienia ";

            // QuerySingle throws if ustawienia has no row or more than one.
            var result = con.QuerySingle<DateTime?>(query);

            if (result is DateTime) { return result.Value; }

            return DateTime.MinValue;
        }
    }
}
