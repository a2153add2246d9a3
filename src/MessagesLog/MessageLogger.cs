/*
 * Records request and response pairs in mbiz.Pbr_Messages_Log. LogRequest inserts a row and
 * returns its generated id, which LogResponse needs later to fill in the response and status of
 * that same row. Each call opens and disposes its own connection.
 */
using System;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.MessagesLog
{
    public class MessageLogger
    {
        /// <summary>
        /// The module enum is stored twice, as its number and as its ToString name. creation_date
        /// takes the server's local time.
        /// </summary>
        public int LogRequest(Modules module_id, Int32 interface_id, string interface_name, Int32 method_id, string method_name, string guid, int pbrId, string request)
        {
            var sql = @"INSERT INTO mbiz.Pbr_Messages_Log(module_id, module_name, interface_id, interface_name, method_id, method_name, guid, pbr_id, creation_date, request)
							VALUES ( :module_id, :module_name, :interface_id, :interface_name, :method_id, :method_name, :guid, :pbr_id, :date, :request) RETURNING id;";
            using (var con = new SVDBManager().GetConnectionPostG())
            {
                var id = con.ExecuteScalar<int>(sql, new {module_id = (int)module_id, module_name =  module_id.ToString(), method_id, 
                    method_name, interface_id, interface_name, pbr_id = pbrId, guid, date = DateTime.Now, request });
                return id;
            }
        }

        /// <summary>
        /// An id with no matching row updates nothing and raises no error.
        /// </summary>
        public void LogResponse(int requestId, string status, string response)
        {
            var sql = @"Update mbiz.Pbr_Messages_Log set response = :response, status = :status
							where id = :id";
            using (var con = new SVDBManager().GetConnectionPostG())
            {
                var id = con.Execute(sql, new {id = requestId, response, status});
            }
        }
    }
}
