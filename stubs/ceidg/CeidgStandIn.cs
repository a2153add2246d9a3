// Stand-in for the CEIDG company registry REST service (GET {base}/api/ceidg/v2/firmy?nip=..., JWT bearer token).
// A small HttpListener on 127.0.0.1 answering the lookup by NIP from its own register of companies.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs.Ceidg
{
    public sealed class CeidgStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, object> _companies = new ConcurrentDictionary<string, object>();
        readonly string _token;

        public string BaseUrl { get; }

        /// <summary>Starts listening on a free 127.0.0.1 port; requests must carry "Bearer {token}".</summary>
        public CeidgStandIn(string token)
        {
            _token = token;
            int port = 18000 + new Random().Next(0, 2000);
            BaseUrl = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Registers a company (object serialised as one element of "firmy") under its NIP.</summary>
        public void Register(string nip, object company) => _companies[nip] = company;

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var res = ctx.Response;
                string body = "";
                if (ctx.Request.Headers["Authorization"] != "Bearer " + _token) res.StatusCode = 401;
                else if (!ctx.Request.Url.AbsolutePath.EndsWith("/firmy")) res.StatusCode = 404;
                else
                {
                    string nip = ctx.Request.QueryString["nip"] ?? "";
                    if (_companies.TryGetValue(nip, out var firma))
                        body = JsonConvert.SerializeObject(new { firmy = new[] { firma }, count = 1 });
                    else res.StatusCode = 204;
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                res.ContentType = "application/json";
                res.OutputStream.Write(bytes, 0, bytes.Length);
                res.Close();
            }
        }

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
