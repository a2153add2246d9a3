/*
 * Records each outgoing request as a row in OptiSync_Messages_Log and later adds its response to
 * the same row. LogRequest returns the new row id from RETURNING, and the caller must pass that id
 * to LogResponse. Each call opens its own connection through SVDBManager and closes it before
 * returning.
 */
namespace SelroTro.MotoDB.OptiSync {
    using Dapper;
    using Devart.Data.PostgreSql;
    using SelroTro.MotoDB.Extensions;
    using global::OptiSync;
    using global::OptiSync.Enums;
    using System;
    using System.Net;

    public class RequestLogger : IRequestLogger {

    // Methods
    public int LogRequest(string guid, Method method, MPInterface mpInterface, int pbrId, string requestJson) {
        string dbQuery;
        // creation_date is taken from the local clock when the row is inserted; response and
        // status stay unset until LogResponse runs.
        dbQuery = "INSERT INTO mbiz.OptiSync_Messages_Log( method_id, method_name,mp_interface, guid, pbr_id, creation_date, request)\n\t\t\t\t\t\t\tVALUES (:method_id, :method_name, :mp_interface, :guid, :pbr_id, :date, :request) RETURNING id;";
        using(PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
            return connection.ExecuteScalar<int>(dbQuery, new {
                method_id = method,
                method_name = MethodName.GetMethodName(method),
                mp_interface = mpInterface,
                pbr_id = pbrId,
                guid = guid,
                date = DateTime.Now,
                request = requestJson
            }, null, null, null);
        }
    }
    /// <summary>
    /// Updates only the row with the given id; an id that matches no row changes nothing. Dapper
    /// sends the status enum as its numeric value.
    /// </summary>
    public void LogResponse(int requestId, HttpStatusCode status, string requestResponse) {
        string dbQuery;
        dbQuery = "Update mbiz.OptiSync_Messages_Log set response = :response, status = :status\n\t\t\t\t\t\t\twhere id = :id";
        using(PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
            connection.Execute(dbQuery, new {
                id = requestId,
                response = requestResponse,
                status = status
            }, null, null, null);
        }
    }
    }
}
