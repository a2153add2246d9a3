using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptiSync.Dto.Settings;
using OptiSync.Enums;
using OptiSync.Helpers;

namespace OptiSync.Communication
{
    /// <summary>
    /// Client of the OptiSync HTTP service: each entity is POSTed as JSON to {Adress}/{method name} with
    /// basic authentication and the batch guid in the "OptiSync-Guid" header. The service answers
    /// {"Status":"OK"|..., "Message":..., "Data":{entity with DocelowyId} or null}. Every request and
    /// response is handed to the request logger; failures go to the error logger and give a response
    /// that is not OK.
    /// </summary>
    public class OptiSyncCommunication
    {
        public const string GuidHeader = "OptiSync-Guid";
        public const string InterfaceHeader = "OptiSync-Interface";

        private readonly OptiSyncCredentials _credentials;
        private readonly OptiSyncSettings _settings;
        private readonly IErrorLogger _errorLogger;
        private readonly IRequestLogger _requestLogger;
        private string _guid;

        public OptiSyncCommunication(OptiSyncCredentials credentials, OptiSyncSettings settings, IErrorLogger errorLogger, IRequestLogger requestLogger)
        {
            _credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            _settings = settings ?? new OptiSyncSettings();
            _errorLogger = errorLogger;
            _requestLogger = requestLogger;
        }

        public Method Method { get; private set; }
        public MPInterface MPInterface { get; private set; }

        /// <summary>Method, interface and batch guid of the following requests.</summary>
        public void SetData(Method method, MPInterface mpInterface, string guid)
        {
            Method = method;
            MPInterface = mpInterface;
            _guid = guid;
        }

        /// <summary>
        /// Sends one entity. Its method and interface are taken from the entity itself, so requests sent
        /// in parallel over one client stay apart; the guid is the batch's.
        /// </summary>
        public OptiSyncResponse<T> AddEntity<T>(T entity) where T : class, IOptiSyncEnity
        {
            var method = entity.GetMethodType();
            var mpInterface = entity.GetMPInterface();
            var pbrId = entity.ZrodlowyId ?? 0;
            var response = new OptiSyncResponse<T> { PbrId = pbrId };
            int? logId = null;
            try
            {
                string json = JsonHandler.ToJson(entity);
                logId = _requestLogger?.LogRequest(_guid, method, mpInterface, pbrId, json);

                var request = (HttpWebRequest)WebRequest.Create(_credentials.Adress.TrimEnd('/') + "/" + MethodName.GetMethodName(method));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = _settings.Timeout * 1000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_credentials.User + ":" + _credentials.Password));
                request.Headers[GuidHeader] = _guid ?? "";
                request.Headers[InterfaceHeader] = ((int)mpInterface).ToString();
                var body = Encoding.UTF8.GetBytes(json);
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);

                HttpStatusCode status;
                string answer;
                try
                {
                    using (var r = (HttpWebResponse)request.GetResponse()) { status = r.StatusCode; answer = Read(r); }
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse r)
                {
                    using (r) { status = r.StatusCode; answer = Read(r); }
                }
                if (logId.HasValue) _requestLogger.LogResponse(logId.Value, status, answer);

                if ((int)status >= 200 && (int)status < 300)
                {
                    var o = JObject.Parse(answer);
                    response.Status = (string)o["Status"];
                    response.Message = (string)o["Message"];
                    var data = o["Data"];
                    if (data != null && data.Type == JTokenType.Object) response.Data = data.ToObject<T>();
                }
                else
                {
                    response.Status = ((int)status).ToString();
                    response.Message = answer;
                }
                if (!response.IsOk())
                    _errorLogger?.LogError(nameof(AddEntity), $"{MethodName.GetMethodName(method)}:{pbrId} {response.Status} {response.Message}", new Exception(response.Message ?? response.Status));
            }
            catch (Exception ex)
            {
                response.Status = "ERROR";
                response.Message = ex.Message;
                if (logId.HasValue) { try { _requestLogger.LogResponse(logId.Value, 0, ex.Message); } catch { } }
                _errorLogger?.LogError(nameof(AddEntity), $"{MethodName.GetMethodName(method)}:{pbrId}", ex);
            }
            return response;
        }

        private static string Read(HttpWebResponse r)
        {
            using (var reader = new StreamReader(r.GetResponseStream(), Encoding.UTF8)) return reader.ReadToEnd();
        }
    }
}
