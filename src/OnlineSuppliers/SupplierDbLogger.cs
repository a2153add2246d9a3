/*
 * Writes supplier errors as rows in mbiz.log_bledow, opening a new connection for each call.
 */
using System;

using Devart.Data.PostgreSql;

using Dapper;
using OnlineSuppliers.Structures.Interfaces;
using OnlineSuppliers.Enums;

namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class SupplierDbLogger : ISupplierLogger
    {
        public void LogError(int supplier, string method, string exceptionMessage)
        {
            string query = 
                @"INSERT INTO mbiz.log_bledow( funkcja, opis, data)
    VALUES (:funkcja, :opis, :data);";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                // funkcja joins the SupplierInterfaces name for the supplier with the method, as
                // in "name-method"; an int outside the enum prints as its number. The timestamp is
                // local time.
                conn.ExecuteScalar<string>(query, new { funkcja = string.Format("{0}-{1}", (SupplierInterfaces)supplier, method), opis = exceptionMessage, data = DateTime.Now });
            }
        }
    }
}
