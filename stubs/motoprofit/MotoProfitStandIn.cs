// Stand-in for the MotoProfit contracts REST API (GET {base}MotoProfit/GetContracts?fiks=...),
// reached through the setting "MotoProfitBaseURL". A small HttpListener on 127.0.0.1 that answers
// with the contracts registered for the wholesaler's fiks, as a JSON list.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs.MotoProfit
{
    public sealed class MotoProfitStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, List<object>> _contracts = new ConcurrentDictionary<string, List<object>>();

        public string BaseUrl { get; }

        /// <summary>Starts listening on the given base address (e.g. http://127.0.0.1:18623/).</summary>
        public MotoProfitStandIn(string baseUrl)
        {
            BaseUrl = baseUrl;
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Registers a workshop contract (serialised as one element of the list) under a wholesaler's fiks.</summary>
        public void Register(string fiks, object contract) => _contracts.GetOrAdd(fiks, _ => new List<object>()).Add(contract);

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var res = ctx.Response;
                string body = "";
                if (!ctx.Request.Url.AbsolutePath.EndsWith("/MotoProfit/GetContracts")) res.StatusCode = 404;
                else if (!_contracts.TryGetValue(ctx.Request.QueryString["fiks"] ?? "", out var list)) body = "[]";
                else lock (list) body = JsonConvert.SerializeObject(list);
                var bytes = Encoding.UTF8.GetBytes(body);
                res.ContentType = "application/json";
                res.OutputStream.Write(bytes, 0, bytes.Length);
                res.Close();
            }
        }

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
