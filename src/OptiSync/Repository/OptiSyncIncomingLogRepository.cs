/*
 * Writes one row to the incoming-message log table for each call to AddLog, passing every field of
 * the Log object as a named parameter on a new connection.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Import.Log;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncIncomingLogRepository
    {
        public void AddLog(Log log)
        {
            string sql = @"INSERT INTO mbiz.OptiSync_Incoming_Messages_Log 
								(status, communicate, error, output_data, input_data, task_id, system_text, method, priority, task_date, synchronization_date)
								VALUES(:status, :communicate, :error, :outputData, :inputData, :taskId, :system, :method, :priority, :taskDate, :synchronizationDate);";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                // Each placeholder in the SQL text is bound by name to a property of log. The
                // command runs once, and the using block then disposes the connection.
                PgSqlCommand command = new PgSqlCommand(sql, sqlConnection);
                command.Parameters.AddWithValue("status", log.Status);
                command.Parameters.AddWithValue("communicate", log.Communicate);
                command.Parameters.AddWithValue("error", log.Error);
                command.Parameters.AddWithValue("outputData", log.OutputData);
                command.Parameters.AddWithValue("inputData", log.InputData);
                command.Parameters.AddWithValue("taskId", log.TaskId);
                command.Parameters.AddWithValue("system", log.System);
                command.Parameters.AddWithValue("method", log.Method);
                command.Parameters.AddWithValue("priority", log.Priority);
                command.Parameters.AddWithValue("taskDate", log.TaskDate);
                command.Parameters.AddWithValue("synchronizationDate", log.SynchronizationDate);
                command.ExecuteNonQuery();
            }
        }
    }
}
