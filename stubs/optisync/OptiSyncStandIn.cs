// Stand-in for the OptiSync accounting-sync HTTP service (POST {address}/{AddContrahent|AddDocument|AddRaport},
// JSON body, basic authentication). A small HttpListener on 127.0.0.1 that keeps the entities it receives,
// gives each a DocelowyId (its own id) and answers {"Status","Message","Data"}; reached through
// ustawienia.optisync_adress/_user/_password, which the tests point at it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.OptiSync
{
    public sealed class OptiSyncStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, JObject> _entities = new ConcurrentDictionary<string, JObject>();
        readonly string _authorization;
        int _nextId = 5000;

        public string BaseUrl { get; }

        /// <summary>When set, messages are accepted without data: OptiSync confirms them later (ImportLog).</summary>
        public bool Deferred { get; set; }

        /// <summary>Requests received: method, batch guid and body.</summary>
        public ConcurrentQueue<Tuple<string, string, JObject>> Requests { get; } = new ConcurrentQueue<Tuple<string, string, JObject>>();

        public OptiSyncStandIn(string user, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            int port = 21000 + new Random().Next(0, 2000);
            BaseUrl = $"http://127.0.0.1:{port}/optisync";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>The entity kept under a method and the sender's id (ZrodlowyId), or null.</summary>
        public JObject Stored(string method, int zrodlowyId) => _entities.TryGetValue(method + ":" + zrodlowyId, out var e) ? e : null;

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var res = ctx.Response;
                string body = "";
                try
                {
                    string method = ctx.Request.Url.AbsolutePath.TrimEnd('/').Substring(ctx.Request.Url.AbsolutePath.TrimEnd('/').LastIndexOf('/') + 1);
                    if (ctx.Request.Headers["Authorization"] != _authorization) res.StatusCode = 401;
                    else if (ctx.Request.HttpMethod != "POST") res.StatusCode = 405;
                    else if (method != "AddContrahent" && method != "AddDocument" && method != "AddRaport") res.StatusCode = 404;
                    else
                    {
                        JObject entity;
                        using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) entity = JObject.Parse(r.ReadToEnd());
                        Requests.Enqueue(Tuple.Create(method, ctx.Request.Headers["OptiSync-Guid"], entity));
                        body = JsonConvert.SerializeObject(Accept(method, entity));
                    }
                }
                catch (Exception ex) { res.StatusCode = 400; body = ex.Message; }
                var bytes = Encoding.UTF8.GetBytes(body);
                res.ContentType = "application/json";
                res.OutputStream.Write(bytes, 0, bytes.Length);
                res.Close();
            }
        }

        object Accept(string method, JObject entity)
        {
            int? source = (int?)entity["ZrodlowyId"];
            if (source == null) return new { Status = "ERROR", Message = "Brak ZrodlowyId" };
            string missing = method == "AddContrahent" && string.IsNullOrEmpty((string)entity["Kod"]) ? "Kod"
                : method == "AddDocument" && !(entity["Elementy"] is JArray el && el.Count > 0) ? "Elementy"
                : method == "AddRaport" && string.IsNullOrEmpty((string)entity["NumerDokumentu"]) ? "NumerDokumentu" : null;
            if (missing != null) return new { Status = "ERROR", Message = "Brak pola " + missing };

            string key = method + ":" + source;
            int? target = (int?)entity["DocelowyId"];
            _entities.TryGetValue(key, out var known);
            int? knownId = (int?)known?["DocelowyId"];
            if (target != null && knownId != target) return new { Status = "ERROR", Message = "Nieznany DocelowyId " + target };
            entity["DocelowyId"] = knownId ?? Interlocked.Increment(ref _nextId);
            _entities[key] = entity;
            return new { Status = "OK", Message = "", Data = Deferred ? null : entity };
        }

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
