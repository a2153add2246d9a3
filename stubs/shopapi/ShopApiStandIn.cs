// Stand-in for the web shop's order-status REST API that SVPartsMarket calls (AppSettings xpAdresSerwera):
// POST {base}/api/zamowieniestatus/zmienstatuswgguid/{guid}/{status} with HTTP Basic credentials. A small
// HttpListener on 127.0.0.1 keeping its own orders (guid -> status): 401 for wrong credentials, 404 for an unknown
// order, else the order takes the new status.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.ShopApi
{
    public sealed class ShopApiStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _auth;
        /// <summary>The shop's orders: guid -> status.</summary>
        public readonly ConcurrentDictionary<string, string> Orders = new ConcurrentDictionary<string, string>();
        public string BaseUrl { get; }

        /// <summary>Listens at baseUrl (http://127.0.0.1:port) and accepts the given login and password.</summary>
        public ShopApiStandIn(string baseUrl, string login, string password)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _auth = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(login + ":" + password));
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var res = ctx.Response;
                var path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');   // api/zamowieniestatus/zmienstatuswgguid/{guid}/{status}
                if (ctx.Request.Headers["Authorization"] != _auth) res.StatusCode = 401;
                else if (ctx.Request.HttpMethod != "POST" || path.Length != 5 || path[2] != "zmienstatuswgguid") res.StatusCode = 404;
                else if (!Orders.ContainsKey(path[3])) res.StatusCode = 404;
                else Orders[path[3]] = path[4];
                res.Close();
            }
        }

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
