// Stand-in for the enova integration SOAP service WSEnova (ASMX, namespace http://selrotro.pl/), called through
// WSEnovaRef.WSEnova (address: setting MotoDB_WSEnovaRef_WSEnova). Each Return* operation hands one contractor
// (by fiks) or document (by id and kind) over to enova: the stand-in keeps the hand-overs it received, in order,
// and answers TestPathOferta with the offer folder it was given.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Stubs.Soap;

namespace Stubs.WSEnova
{
    public sealed class WSEnovaStandIn : SoapStandIn
    {
        readonly string _offerPath;
        /// <summary>Received hand-overs: ("Contractor", fiks) or (document kind, id as text), e.g. ("Wz", "15").</summary>
        public readonly List<(string Kind, string Key)> Received = new List<(string, string)>();

        public WSEnovaStandIn(string offerPath, string url = "http://127.0.0.1:0/ProfiBiznesRynkowyWS/WSEnova.asmx")
            : base("http://selrotro.pl/", url) { _offerPath = offerPath; }

        /// <summary>Starts on a free port and points the proxy's setting MotoDB_WSEnovaRef_WSEnova here.</summary>
        public static WSEnovaStandIn StartAtSetting(string offerPath)
        {
            var s = new WSEnovaStandIn(offerPath);
            s.PointSetting("MotoDB_WSEnovaRef_WSEnova");
            return s;
        }

        protected override IEnumerable<KeyValuePair<string, object>> Invoke(string op, XElement req)
        {
            if (op == "TestPathOferta") return new[] { R("TestPathOfertaResult", _offerPath) };
            if (op == "ReturnContractor") Received.Add(("Contractor", Str(req, "fiks") ?? throw new ArgumentException("fiks")));
            else if (op == "ReturnWz" || op == "ReturnPz" || op == "ReturnZd" || op == "ReturnRw" || op == "ReturnPlusR" || op == "ReturnMinR")
                Received.Add((op.Substring(6), Int(req, "docId").ToString()));
            else throw new NotSupportedException("Unknown operation: " + op);
            return new KeyValuePair<string, object>[0];
        }
    }
}
