// Base of the stand-ins for the outside ASMX (SOAP 1.1, document/literal, wrapped) services that the generated
// proxies of MotoDB call: a small HttpListener on 127.0.0.1 that reads the operation element of each request,
// hands it to the stand-in and writes the <Op>Response with <Op>Result and the out parameters, or a SOAP fault.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.Soap
{
    public abstract class SoapStandIn : IDisposable
    {
        static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";
        readonly HttpListener _listener = new HttpListener();
        protected readonly XNamespace Ns;

        /// <summary>The service address (…/name.asmx) the proxy's Url is set to.</summary>
        public string Url { get; }
        /// <summary>Url without the .asmx file name (the "adres" the callers prefix to "X.asmx").</summary>
        public string BaseAddress => Url.Substring(0, Url.LastIndexOf('/') + 1);

        /// <summary>Listens on the given url (http://127.0.0.1:port/path/X.asmx); port 0 takes a free port.</summary>
        protected SoapStandIn(string ns, string url)
        {
            Ns = ns;
            var u = new Uri(url);
            int port = u.Port == 0 ? FreePort() : u.Port;
            Url = $"http://127.0.0.1:{port}{u.AbsolutePath}";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Points MotoDB's setting (Properties.Settings, e.g. "MotoDB_WSMotoKlientRef_WSMotoKlient") at this
        /// stand-in for the running process, so a proxy made with new X() calls here (the settings of a test host's
        /// App.config are not read by Mono for a library).</summary>
        protected void PointSetting(string settingName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("SelroTro.MotoDB.Properties.Settings", false))
                .First(t => t != null);
            var settings = (System.Configuration.ApplicationSettingsBase)type.GetProperty("Default",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            settings[settingName] = Url;
        }

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        /// <summary>Runs operation op on its request element; returns the response elements (name, value) in order.</summary>
        protected abstract IEnumerable<KeyValuePair<string, object>> Invoke(string op, XElement request);

        protected static KeyValuePair<string, object> R(string name, object value) => new KeyValuePair<string, object>(name, value);
        protected string Str(XElement req, string name) => req.Element(Ns + name)?.Value;
        protected int Int(XElement req, string name) => int.Parse(Str(req, name), CultureInfo.InvariantCulture);
        protected string[] Arr(XElement req, string name) => req.Element(Ns + name)?.Elements().Select(e => e.Value).ToArray() ?? new string[0];

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                string reply;
                var res = ctx.Response;
                try
                {
                    XElement op;
                    using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        op = XDocument.Load(r).Root.Element(Env + "Body").Elements().First();
                    var resp = new XElement(Ns + (op.Name.LocalName + "Response"));
                    lock (this)
                        foreach (var kv in Invoke(op.Name.LocalName, op))
                            if (kv.Value != null) resp.Add(new XElement(Ns + kv.Key, Content(kv.Value)));
                    reply = Envelope(resp);
                }
                catch (Exception ex)
                {
                    res.StatusCode = 500;
                    reply = Envelope(new XElement(Env + "Fault", new XElement("faultcode", "soap:Server"),
                        new XElement("faultstring", ex.Message), new XElement("detail")));
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                res.ContentType = "text/xml; charset=utf-8";
                res.OutputStream.Write(bytes, 0, bytes.Length);
                res.Close();
            }
        }

        object Content(object v)
        {
            switch (v)
            {
                case string s: return s;
                case bool b: return XmlConvert.ToString(b);
                case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.Unspecified);
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case IEnumerable<string> list: return list.Select(s => new XElement(Ns + "string", s));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        static string Envelope(XElement body) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            new XElement(Env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Env), new XElement(Env + "Body", body))
                .ToString(SaveOptions.DisableFormatting);

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
