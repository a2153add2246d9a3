using System.Net;
using OptiSync.Enums;

namespace OptiSync
{
    /// <summary>Keeps each request sent to OptiSync and its response.</summary>
    public interface IRequestLogger
    {
        int LogRequest(string guid, Method method, MPInterface mpInterface, int pbrId, string requestJson);
        void LogResponse(int requestId, HttpStatusCode status, string requestResponse);
    }
}
