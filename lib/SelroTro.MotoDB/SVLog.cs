using System;
using System.Collections.Generic;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Cls;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Project logger: errors (log_bledow), operations (log_operacji) and web-service calls
    /// (ws_log with ws_log_pozycje). Each entry is written on its own connection unless one is
    /// given; a failure to write a log entry is swallowed so it never hides the caller's own error.
    /// </summary>
    public class SVLog
    {
        static void Zapisz(PgSqlConnection conn, Action<PgSqlConnection> zapis)
        {
            try
            {
                if (conn != null) { zapis(conn); return; }
                using (var c = new SVDBManager().GetConnectionPostG()) zapis(c);
            }
            catch (Exception) { }
        }

        static void WstawBlad(PgSqlConnection c, string funkcja, string opis)
        {
            var cmd = new PgSqlCommand("insert into log_bledow (funkcja, opis, data) values (:funkcja, :opis, :data)", c);
            cmd.Parameters.AddWithValue("funkcja", funkcja ?? "");
            cmd.Parameters.AddWithValue("opis", opis ?? "");
            cmd.Parameters.AddWithValue("data", DateTime.Now);
            cmd.ExecuteNonQuery();
        }

        static string Polacz(params string[] czesci)
        {
            return string.Join(Environment.NewLine, Array.FindAll(czesci, s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>Error entry: method name, its inputs and the exception (may be null for a plain note).</summary>
        public void ZapiszBlad(string methodName, string inputs, Exception exception)
        {
            Zapisz(null, c => WstawBlad(c, methodName, Polacz(inputs, exception?.ToString())));
        }

        /// <summary>Error entry written on the caller's connection.</summary>
        public void ZapiszLog(string funkcja, string opis, string komunikat, string stos, PgSqlConnection conn)
        {
            Zapisz(conn, c => WstawBlad(c, funkcja, Polacz(opis, komunikat, stos)));
        }

        public void ZapiszLogOper(string funkcja, RodzajLogOp rodzaj)
        {
            ZapiszLogOper(funkcja, "", rodzaj);
        }

        public void ZapiszLogOper(string funkcja, string opis, RodzajLogOp rodzaj)
        {
            Zapisz(null, c =>
            {
                var cmd = new PgSqlCommand("insert into log_operacji (funkcja, opis, rodzaj, data) values (:funkcja, :opis, :rodzaj, :data)", c);
                cmd.Parameters.AddWithValue("funkcja", funkcja ?? "");
                cmd.Parameters.AddWithValue("opis", opis ?? "");
                cmd.Parameters.AddWithValue("rodzaj", rodzaj.ToString());
                cmd.Parameters.AddWithValue("data", DateTime.Now);
                cmd.ExecuteNonQuery();
            });
        }

        static int WstawWsLog(PgSqlConnection c, string metoda, int kontr_id, string ip, string nr_przekierowanego, string guid, string serwer, string zrodlo)
        {
            var cmd = new PgSqlCommand(@"insert into ws_log (kontr_id, ip, nr_przekierowanego, guid, data, metoda, serwer, zrodlo)
                values (:kontr_id, :ip, :nrp, :guid, :data, :metoda, :serwer, :zrodlo) returning op_id", c);
            cmd.Parameters.AddWithValue("kontr_id", kontr_id);
            cmd.Parameters.AddWithValue("ip", ip ?? "");
            cmd.Parameters.AddWithValue("nrp", nr_przekierowanego ?? "");
            cmd.Parameters.AddWithValue("guid", guid ?? "");
            cmd.Parameters.AddWithValue("data", DateTime.Now);
            cmd.Parameters.AddWithValue("metoda", metoda ?? "");
            cmd.Parameters.AddWithValue("serwer", serwer ?? "");
            cmd.Parameters.AddWithValue("zrodlo", zrodlo ?? "");
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        static void WstawPozycje(PgSqlConnection c, int op_id, int lp, string pytanie, string odpowiedz)
        {
            var cmd = new PgSqlCommand("insert into ws_log_pozycje (op_id, lp, pytanie, odpowiedz) values (:op_id, :lp, :pytanie, :odpowiedz)", c);
            cmd.Parameters.AddWithValue("op_id", op_id);
            cmd.Parameters.AddWithValue("lp", lp);
            cmd.Parameters.AddWithValue("pytanie", pytanie ?? "");
            cmd.Parameters.AddWithValue("odpowiedz", (object)odpowiedz ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Logs a web-service request: one ws_log row, and one ws_log_pozycje row per order line
        /// (its WierszPytanie; the line gets the log's OpId) or, without lines, one row with the
        /// given question and answer.
        /// </summary>
        public void ZapiszPytanieWsLog(List<CLZamowienie> lista_zam, string pytanie, string odpowiedz, string metoda, int kontr_id, string ip,
            string nr_przekierowanego, string guid, string serwer, string zrodlo = "")
        {
            Zapisz(null, c =>
            {
                int op_id = WstawWsLog(c, metoda, kontr_id, ip, nr_przekierowanego, guid, serwer, zrodlo);
                if (lista_zam == null)
                {
                    WstawPozycje(c, op_id, 0, pytanie, string.IsNullOrEmpty(odpowiedz) ? null : odpowiedz);
                    return;
                }
                foreach (var zam in lista_zam)
                {
                    zam.OpId = op_id;
                    WstawPozycje(c, op_id, zam.Lp, zam.WierszPytanie, null);
                }
            });
        }

        /// <summary>Stores each order line's answer (WierszOdpowiedz) and position id on its request row.</summary>
        public void ZapiszOdpowiedzWsLog(List<CLZamowienie> lista_zam)
        {
            if (lista_zam == null) return;
            Zapisz(null, c =>
            {
                foreach (var zam in lista_zam)
                {
                    if (zam.OpId == 0) continue;
                    var cmd = new PgSqlCommand("update ws_log_pozycje set odpowiedz = :odp, poz_id = :poz_id where op_id = :op_id and lp = :lp", c);
                    cmd.Parameters.AddWithValue("odp", zam.WierszOdpowiedz ?? "");
                    cmd.Parameters.AddWithValue("poz_id", zam.PozId != 0 ? (object)zam.PozId : DBNull.Value);
                    cmd.Parameters.AddWithValue("op_id", zam.OpId);
                    cmd.Parameters.AddWithValue("lp", zam.Lp);
                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>Logs a request with its lines: question i paired with answer i (no answer when the list is shorter).</summary>
        public void ZapiszPytOdpWsLog(List<string> pytanie, List<string> odpowiedz, string metoda, int kontr_id, string ip,
            string nr_przekierowanego, string guid, string serwer)
        {
            Zapisz(null, c =>
            {
                int op_id = WstawWsLog(c, metoda, kontr_id, ip, nr_przekierowanego, guid, serwer, "");
                for (int i = 0; pytanie != null && i < pytanie.Count; i++)
                    WstawPozycje(c, op_id, i + 1, pytanie[i], odpowiedz != null && i < odpowiedz.Count ? odpowiedz[i] : null);
            });
        }
    }
}
