/*
 * Adapts the shared message log to the OptiSync request-logger interface. Each request is recorded
 * under the OptiSync module with both the numeric code and the name of its interface and method.
 * The id that comes back later ties the response to its request.
 */
using SelroTro.MotoDB.MessagesLog;
using OptiSync;
using OptiSync.Enums;
using System.Net;

namespace SelroTro.MotoDB.OptiSync
{
    public class OptiSyncMessageLogger : IRequestLogger
    {
        MessageLogger messageLogger = new MessageLogger();
        public int LogRequest(string guid, global::OptiSync.Method method, MPInterface mpInterface, int pbrId, string requestJson)
        {
            return messageLogger.LogRequest(Modules.OptiSync, (int)mpInterface, mpInterface.ToString(), (int)method, method.ToString(), guid, pbrId, requestJson);
        }

        public void LogResponse(int requestId, HttpStatusCode status, string requestResponse)
        {
            messageLogger.LogResponse(requestId, status.ToString(), requestResponse);
        }
    }
}
