// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Data.Common;
using Npgsql;

namespace Devart.Data
{
    // Turns a Devart connection string into one Npgsql accepts: keys Npgsql knows pass as they are,
    // Devart-only keys are renamed (Schema -> Search Path) or dropped where Npgsql has no such setting.
    internal static class ConnectionStringMap
    {
        internal static string ToNpgsql(string devart)
        {
            var src = new DbConnectionStringBuilder { ConnectionString = devart ?? "" };
            var dst = new NpgsqlConnectionStringBuilder();
            foreach (string key in src.Keys)
            {
                object val = src[key];
                switch (key.Replace(" ", "").ToLowerInvariant())
                {
                    case "schema": case "initialschema": dst.SearchPath = Convert.ToString(val); break;
                    case "defaultcommandtimeout": dst.CommandTimeout = Convert.ToInt32(val); break;
                    case "connectiontimeout": case "connecttimeout": dst.Timeout = Convert.ToInt32(val); break;
                    case "unicode": case "charset": case "protocol": case "licensekey": case "validateconnection":
                    case "transactionscopelocal": case "fetchall": break;
                    case "userid": case "uid": case "user": dst.Username = Convert.ToString(val); break;
                    case "server": case "host": dst.Host = Convert.ToString(val); break;
                    default:
                        try { dst[key] = val; }
                        catch (ArgumentException) { } // a Devart setting that Npgsql does not have
                        break;
                }
            }
            return dst.ConnectionString;
        }
    }
}
