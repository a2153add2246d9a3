using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Base of every SV* data class: connections from the calling program's configuration
    /// (connection string "MotoDB"), document numbering, list building and small shared rules.
    /// </summary>
    public class SVDBManager
    {
        /// <summary>Up to this date regeneration (REG) articles are summed without the cash discount.</summary>
        public static readonly DateTime DataSkontaREG = new DateTime(2013, 1, 1);

        /// <summary>Client switches, read from the calling program's appSettings ("T"/"true" turns one on).</summary>
        protected static readonly bool geparts = Przelacznik("geparts");
        protected static readonly bool kejparts = Przelacznik("kejparts");

        /// <summary>Number format with '.' as the decimal separator.</summary>
        protected NumberFormatInfo nfi;

        public SVDBManager()
        {
            nfi = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = ".";
        }

        static bool Przelacznik(string klucz)
        {
            string v = ConfigurationManager.AppSettings[klucz];
            return v != null && (v.Trim().Equals("T", StringComparison.OrdinalIgnoreCase) || v.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Returns a new, opened connection; the caller disposes it.</summary>
        public PgSqlConnection GetConnectionPostG()
        {
            var cs = ConfigurationManager.ConnectionStrings["MotoDB"];
            if (cs == null || string.IsNullOrEmpty(cs.ConnectionString))
                throw new ConfigurationErrorsException("Brak connection string \"MotoDB\" w konfiguracji programu.");
            var conn = new PgSqlConnection(cs.ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>Opened connection for Dapper-style callers.</summary>
        public static IDbConnection OpenConnection()
        {
            return new SVDBManager().GetConnectionPostG();
        }

        /// <summary>Opened ODBC connection to the Xpertis database (connection string "Xpertis"), or null when it is not configured or cannot be opened.</summary>
        public OdbcConnection ZwrocBazeXpertis()
        {
            var cs = ConfigurationManager.ConnectionStrings["Xpertis"];
            if (cs == null || string.IsNullOrEmpty(cs.ConnectionString)) return null;
            var conn = new OdbcConnection(cs.ConnectionString);
            try
            {
                conn.Open();
                return conn;
            }
            catch (Exception ex)
            {
                conn.Dispose();
                new SVLog().ZapiszBlad("ZwrocBazeXpertis", "", ex);
                return null;
            }
        }

        static readonly Regex niebezpieczneSql = new Regex(
            @";|--|/\*|\*/|\b(drop|delete|truncate|alter|insert|update|create|grant|revoke|exec|execute)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>Throws ArgumentException when a text that is put into SQL carries a statement separator, a comment or a data-changing keyword.</summary>
        public static void SprawdzSQLInjection(string tekst)
        {
            if (string.IsNullOrEmpty(tekst)) return;
            if (niebezpieczneSql.IsMatch(tekst))
                throw new ArgumentException("Niedozwolony fragment SQL: " + tekst);
        }

        /// <summary>Joins the fields into one list entry, separated by '|'.</summary>
        public string ZbudujStringDoListy(params string[] pola)
        {
            return string.Join("|", pola);
        }

        static string Pole(object v, bool datyTick)
        {
            if (v == null || v is DBNull) return "";
            if (datyTick && v is DateTime d) return d.Ticks.ToString();
            return v.ToString();
        }

        /// <summary>The current row of a reader as one '|' separated entry (NULL gives an empty field).</summary>
        public string ZbudujWierszODR(IDataRecord odr)
        {
            var pola = new string[odr.FieldCount];
            for (int i = 0; i < pola.Length; i++) pola[i] = Pole(odr.GetValue(i), false);
            return ZbudujStringDoListy(pola);
        }

        /// <summary>A DataRow as one '|' separated entry.</summary>
        public string ZbudujWierszDR(DataRow row)
        {
            return ZbudujStringDoListy(row.ItemArray.Select(v => Pole(v, false)).ToArray());
        }

        /// <summary>Reads all remaining rows of the reader, one entry per row; the reader stays open.</summary>
        public List<string> ZbudujListe(IDataReader dr)
        {
            var lista = new List<string>();
            while (dr.Read()) lista.Add(ZbudujWierszODR(dr));
            return lista;
        }

        /// <summary>As ZbudujListe, with date fields given as DateTime ticks.</summary>
        public List<string> ZbudujListeDatyTick(IDataReader dr)
        {
            var lista = new List<string>();
            while (dr.Read())
            {
                var pola = new string[dr.FieldCount];
                for (int i = 0; i < pola.Length; i++) pola[i] = Pole(dr.GetValue(i), true);
                lista.Add(ZbudujStringDoListy(pola));
            }
            return lista;
        }

        public string[] ZbudujTablice(IDataReader dr)
        {
            return ZbudujListe(dr).ToArray();
        }

        /// <summary>Runs the query on its own connection and returns its rows as entries.</summary>
        public string[] ZbudujListeWynikowa(string sql)
        {
            using (var conn = GetConnectionPostG())
            using (var rdr = new PgSqlCommand(sql, conn).ExecuteReader())
            {
                return ZbudujTablice(rdr);
            }
        }

        const string SqlNumeracja = @"select numer, format, data, zerowanie, num_id from dokumenty_numeracja
            where rodzaj = :rodz and num_id in (0, coalesce((select num_id from s_filia where filia_id = :fid), 0))
            order by num_id desc limit 1";

        /// <summary>Number format of the document kind in the branch's numbering register (register 0 when the kind has no own register there).</summary>
        public string PobierzFormatNumeru(char rodzaj, int filia_id, PgSqlConnection conn)
        {
            var cmd = new PgSqlCommand(SqlNumeracja, conn);
            cmd.Parameters.AddWithValue("rodz", rodzaj.ToString());
            cmd.Parameters.AddWithValue("fid", filia_id);
            using (var rdr = cmd.ExecuteReader())
            {
                if (!rdr.Read()) throw new InvalidOperationException(BrakNumeracji(rodzaj, filia_id));
                return rdr.GetValue(rdr.GetOrdinal("format")).ToString();
            }
        }

        public string PobierzNumer(char rodzaj, int filia_id, PgSqlConnection conn)
        {
            return PobierzNumer(rodzaj, filia_id, conn, null);
        }

        /// <summary>
        /// Takes the next number of the kind from the branch's register (row locked until the
        /// transaction ends) and returns it formatted. The counter restarts at 1 when the period
        /// set in zerowanie (R - year, M - month, D - day; other - never) changed since the last number.
        /// Format tokens: {NR}, {DD}, {MM}, {RR}, {RRRR}.
        /// </summary>
        public string PobierzNumer(char rodzaj, int filia_id, PgSqlConnection conn, PgSqlTransaction transaction)
        {
            var cmd = transaction == null ? new PgSqlCommand(SqlNumeracja + " for update", conn)
                                          : new PgSqlCommand(SqlNumeracja + " for update", conn, transaction);
            cmd.Parameters.AddWithValue("rodz", rodzaj.ToString());
            cmd.Parameters.AddWithValue("fid", filia_id);
            int numer, num_id;
            string format, zerowanie;
            DateTime data;
            using (var rdr = cmd.ExecuteReader())
            {
                if (!rdr.Read()) throw new InvalidOperationException(BrakNumeracji(rodzaj, filia_id));
                numer = rdr.IsDBNull(0) ? 0 : Convert.ToInt32(rdr.GetValue(0));
                format = rdr.GetValue(1).ToString();
                data = rdr.IsDBNull(2) ? DateTime.MinValue : Convert.ToDateTime(rdr.GetValue(2));
                zerowanie = rdr.GetValue(3).ToString().Trim().ToUpperInvariant();
                num_id = Convert.ToInt32(rdr.GetValue(4));
            }

            DateTime teraz = DateTime.Now;
            bool nowyOkres = zerowanie == "R" ? data.Year != teraz.Year
                           : zerowanie == "M" ? data.Year != teraz.Year || data.Month != teraz.Month
                           : zerowanie == "D" && data.Date != teraz.Date;
            int nowy = nowyOkres ? 1 : numer + 1;

            var upd = transaction == null
                ? new PgSqlCommand("update dokumenty_numeracja set numer = :nr, data = :data where rodzaj = :rodz and num_id = :nid", conn)
                : new PgSqlCommand("update dokumenty_numeracja set numer = :nr, data = :data where rodzaj = :rodz and num_id = :nid", conn, transaction);
            upd.Parameters.AddWithValue("nr", nowy);
            upd.Parameters.AddWithValue("data", teraz.Date);
            upd.Parameters.AddWithValue("rodz", rodzaj.ToString());
            upd.Parameters.AddWithValue("nid", num_id);
            upd.ExecuteNonQuery();

            return format.Replace("{NR}", nowy.ToString())
                         .Replace("{DD}", teraz.Day.ToString("00"))
                         .Replace("{MM}", teraz.Month.ToString("00"))
                         .Replace("{RRRR}", teraz.Year.ToString())
                         .Replace("{RR}", (teraz.Year % 100).ToString("00"));
        }

        static string BrakNumeracji(char rodzaj, int filia_id)
        {
            return string.Format("Brak numeracji dokumentów rodzaju '{0}' dla filii {1}.", rodzaj, filia_id);
        }

        public DateTime ZwrocDatePolnoc(DateTime data)
        {
            return data.Date;
        }

        /// <summary>
        /// Payment date from a contractor's terms: kind 'L' - the given number of days after the
        /// date; any other kind - day dzien_platnosci of the month miesiac_platnosci months after
        /// the date's month (the last day when the month is shorter).
        /// </summary>
        public DateTime WyznaczDatePlatnosci(DateTime data, char rodzaj_terminu_platnosci, int miesiac_platnosci, int dzien_platnosci, int termin_platnosci)
        {
            if (rodzaj_terminu_platnosci == 'L')
                return data.Date.AddDays(termin_platnosci);
            DateTime miesiac = new DateTime(data.Year, data.Month, 1).AddMonths(miesiac_platnosci);
            int dzien = Math.Max(1, Math.Min(dzien_platnosci, DateTime.DaysInMonth(miesiac.Year, miesiac.Month)));
            return miesiac.AddDays(dzien - 1);
        }

        /// <summary>EAN/GS1 check digit of a digit string (weights 3,1,3,... from the right).</summary>
        public string ZwrocSumeKontrolna(string kod)
        {
            int suma = 0;
            for (int i = kod.Length - 1, w = 3; i >= 0; i--, w = 4 - w)
                suma += (kod[i] - '0') * w;
            return ((10 - suma % 10) % 10).ToString();
        }

        public string PrzeliczSumeKontrolna(string kod)
        {
            return ZwrocSumeKontrolna(kod);
        }

        /// <summary>Branch ids as a comma separated list for an SQL "in (...)".</summary>
        public string ConcatBranchesIdsFor(int[] filie)
        {
            return string.Join(",", filie);
        }

        /// <summary>True when the warehouse belongs to a consignment (komis) branch.</summary>
        public bool SprawdzCzyKomis(int nrMag, PgSqlConnection conn)
        {
            var cmd = new PgSqlCommand("select sf.komis from s_filia sf join s_magazyn sm on sf.filia_id = sm.filia_id where sm.nr_magazynu = :nrmag", conn);
            cmd.Parameters.AddWithValue("nrmag", nrMag);
            object v = cmd.ExecuteScalar();
            return v != null && v.ToString() == "T";
        }

        /// <summary>Sunday, or (when swieta is set) a Polish public holiday.</summary>
        public bool DzienWolny(DateTime data, bool swieta)
        {
            data = data.Date;
            if (data.DayOfWeek == DayOfWeek.Sunday) return true;
            if (!swieta) return false;
            int r = data.Year;
            var dni = new List<DateTime> {
                new DateTime(r, 1, 1), new DateTime(r, 5, 1), new DateTime(r, 5, 3), new DateTime(r, 8, 15),
                new DateTime(r, 11, 1), new DateTime(r, 11, 11), new DateTime(r, 12, 25), new DateTime(r, 12, 26) };
            if (r >= 2011) dni.Add(new DateTime(r, 1, 6));
            if (r >= 2025) dni.Add(new DateTime(r, 12, 24));
            // Easter Sunday (Gauss/Meeus), Easter Monday, Pentecost, Corpus Christi
            int a = r % 19, b = r / 100, c = r % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3,
                h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7,
                m = (a + 11 * h + 22 * l) / 451, mies = (h + l - 7 * m + 114) / 31, dz = (h + l - 7 * m + 114) % 31 + 1;
            var wielkanoc = new DateTime(r, mies, dz);
            dni.AddRange(new[] { wielkanoc, wielkanoc.AddDays(1), wielkanoc.AddDays(49), wielkanoc.AddDays(60) });
            return dni.Contains(data);
        }

        static readonly string RodzajeMagazynowe = "WXYVABCPIOS34(";

        /// <summary>True when the document kind (its first letter; "W|A" style suffixes and the quotes of SQL lists like "'W'" ignored) is a warehouse document kept in dokument_mag.</summary>
        public static bool SprawdzMagSp(string rodzaj)
        {
            string r = (rodzaj ?? "").TrimStart('\'', ' ');
            return r.Length > 0 && RodzajeMagazynowe.IndexOf(r[0]) != -1;
        }

        /// <summary>The contractor's factor number from a row with column nr_faktora; 0 when none.</summary>
        public static int ZwrocNrFaktora(DataRow row)
        {
            object v = row["nr_faktora"];
            if (v == null || v is DBNull || v.ToString().Trim() == "") return 0;
            return Convert.ToInt32(v);
        }
    }
}
