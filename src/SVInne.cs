/*
 * Reads and writes application settings and assorted reference data in a PostgreSQL database
 * through the Devart PgSql provider, plain commands and Dapper. Most public methods get a
 * connection from GetConnectionPostG inside a using block, run one or a few statements and return
 * a scalar, array or list. Several have an overload that takes an already open connection so a
 * caller can reuse it, as PrzeniesLokalizacje does with SprawdzCzyLokalizacjePrzeniesione.
 * Settings are columns of the table ustawienia: reads take the first row's value and updates have
 * no WHERE clause, so they change every row. Many methods catch exceptions and return a default
 * such as "", null, true or false instead of throwing, and flags are stored as the strings 'T' and
 * 'N'.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Extensions;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Dto;
using SelroTro.Ogolne.Dto.NadrzednoscFilii;
using SelroTro.Ogolne.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Globalization;
using System.Linq;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Inherits GetConnectionPostG from SVDBManager; every method here that opens its own
    /// connection gets it from there.
    /// </summary>
    public class SVInne : SVDBManager
    {
        /// <summary>
        /// Returns the DataSource (the server host) of the configured PostgreSQL connection string.
        /// </summary>
        public string ZwrocPolaczenie()
        {
            // No using block here, so the connection is closed explicitly once DataSource has been
            // read; commands elsewhere in this class run on connections from GetConnectionPostG
            // without calling Open, so the connection comes back already open.
            var conn = (PgSqlConnection)GetConnectionPostG();
            var result = conn.DataSource;
            conn.Close();
            return result;
        }

        /// <summary>
        /// Opens a connection only for this call and delegates to the internal overload, so it
        /// returns "" for a missing row, a NULL value or any query error.
        /// </summary>
        public string OdczytajWartoscUstawienia(string pole)
        {
            using (var conn = GetConnectionPostG())
            {
                return OdczytajWartoscUstawienia(pole, conn);
            }
        }

        /// <summary>
        /// Writes drukuj_kod_gtu only when its current value is exactly "C"; any other value, a
        /// NULL column or an empty table leaves it unchanged.
        /// </summary>
        public void UzupelnijUstawienieDrukGtu(string wartosc)
        {
            var sql1 = "SELECT drukuj_kod_gtu FROM ustawienia";

            var sql2 = "UPDATE ustawienia SET drukuj_kod_gtu = :wartosc";

            using (var conn = GetConnectionPostG())
            {
                try
                {
                    var cmd1 = new PgSqlCommand(sql1, conn);
                    var dane = cmd1.ExecuteScalar();

                    // A NULL column comes back as DBNull, whose ToString is "", and an empty table
                    // gives null, which the ?. turns into null; neither equals "C", so the method
                    // returns without writing.
                    if (dane?.ToString() != "C") return;

                    var cmd2 = new PgSqlCommand(sql2, conn);
                    // A null argument is stored as an empty string, not as SQL NULL.
                    cmd2.Parameters.AddWithValue("wartosc", wartosc ?? "");
                    cmd2.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // do nothing   
                }
            }
        }

        /// <summary>
        /// Reads a single setting whose column name arrives in pole, on a connection the caller
        /// owns and must close.
        /// </summary>
        internal string OdczytajWartoscUstawienia(string pole, PgSqlConnection conn)
        {
            // Called outside the try block, so whatever this check throws reaches the caller,
            // while a failing query (for example an unknown column) is turned into "" below.
            SprawdzSQLInjection(pole);

            try
            {
                // The column name has to be spliced into the SQL text because a bind parameter can
                // only carry a value, never an identifier.
                var sql = "select " + pole + " from ustawienia";

                var cmd = new PgSqlCommand(sql, conn);
                var result = cmd.ExecuteScalar();

                // ExecuteScalar gives null only when ustawienia has no row; a NULL column comes
                // back as DBNull, and its ToString yields "", so both cases produce "".
                if (result == null) return "";

                return result.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false only when automatyczne_zamawianie_bl reads exactly "N"; NULL, an empty
        /// table, any other value and any exception all give true.
        /// </summary>
        public bool SprawdzAutomatyczneZamawianieBL()
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    string sql = "SELECT automatyczne_zamawianie_bl from ustawienia";
                    var cmd = new PgSqlCommand(sql, conn);
                    var result = cmd.ExecuteScalar();
                    if (result != null && result.ToString() == "N") return false;

                    return true;
                }
                catch (Exception ex)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads the domawianie_mp entry from ecommerce_settings; like the previous method, only
        /// "N" gives false and a missing row gives true, but here an exception gives false.
        /// </summary>
        public bool SprawdzDomawianieMPZynQ()
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    string sql = "SELECT setting_value from ecommerce_settings where setting_key='domawianie_mp'";
                    var cmd = new PgSqlCommand(sql, conn);
                    var result = cmd.ExecuteScalar();
                    if (result != null && result.ToString() == "N") return false;

                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes one setting column by splicing both the column name and the quoted value into the
        /// SQL text.
        /// </summary>
        public void ZapiszWartoscUstawienia(string pole, string wartosc)
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    // Inside the try block here, so an exception from this check is swallowed
                    // together with any query error, unlike in the reading overload.
                    SprawdzSQLInjection(pole);
                    // Blank or whitespace-only input is written as SQL NULL; otherwise single
                    // quotes are doubled, so the value O'Neil becomes the literal 'O''Neil'.
                    wartosc = string.IsNullOrWhiteSpace(wartosc) ? "NULL" : "'" + wartosc.Replace("'", "''") + "'";
                    string sql = "update ustawienia set " + pole + " = " + wartosc;
                    var cmd = new PgSqlCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // do nothing   
                }
            }
        }

        /// <summary>
        /// Imports opening-balance rows into bo_pozycje for one warehouse and returns the entries
        /// whose article could not be found, each as "prefix;catalog number". Each input string is
        /// "prefix|catalog|price|quantity"; for example "AB|123|12,5|3" looks up prefiks_indeks
        /// "AB123" and, if found, inserts price 12.5 and quantity 3. On any error the result is the
        /// single entry "blad".
        /// </summary>
        public string[] ZapiszDaneDoBO(string[] lista, int nr_magazynu)
        {
            System.Globalization.NumberFormatInfo provider = null;
            // The culture's NumberFormat is read-only, so a writable clone is made before the
            // decimal separator is set to ".".
            provider = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            provider.NumberDecimalSeparator = ".";

            var listaNieaktualne = new List<string>();

            using (var conn = GetConnectionPostG())
            {
                var trans = conn.BeginTransaction();

                try
                {
                    // Only articles with rodzaj = 'T' are matched; LIMIT 1 takes one row when
                    // several share the same prefiks_indeks.
                    var sqlId = "select art_id from artykul where prefiks_indeks=:prefind and rodzaj = 'T' limit 1";
                    var sqlInsert = @"insert into bo_pozycje(art_id, nr_magazynu, cena, ilosc) 
																									values(:artid, :nrmagazynu, :cena, :ilosc)";

                    var cmdId = new PgSqlCommand(sqlId, conn);
                    cmdId.Parameters.Add("prefind", PgSqlType.VarChar);

                    var cmdInsert = new PgSqlCommand(sqlInsert, conn);
                    cmdInsert.Parameters.Add("artid", PgSqlType.Int);
                    cmdInsert.Parameters.AddWithValue("nrmagazynu", nr_magazynu);
                    cmdInsert.Parameters.Add("cena", PgSqlType.Double);
                    cmdInsert.Parameters.Add("ilosc", PgSqlType.Double);

                    // Counts every processed entry, found or not, so the commit below happens
                    // after every 100 input lines rather than every 100 inserts.
                    var i = 0;
                    foreach (var temp in lista)
                    {
                        var arrTemp = temp.Split('|'); //0-prefiks indeksu 1-nr katalogowy
                        // The lookup key is the prefix and the catalog number joined with no
                        // separator.
                        cmdId.Parameters["prefind"].Value = arrTemp[0] + arrTemp[1];
                        var art_id = 0;
                        // An entry with fewer than four fields throws IndexOutOfRangeException on
                        // the array access and ends the whole import through the catch block.
                        var artObj = cmdId.ExecuteScalar();
                        if (artObj != null && artObj.ToString() != "")
                            art_id = int.Parse(artObj.ToString());

                        if (art_id > 0)
                        {
                            cmdInsert.Parameters["artid"].Value = art_id;
                            // Commas are replaced with dots and the number is parsed with the "."
                            // separator, so "12,50" and "12.50" both give 12.50.
                            cmdInsert.Parameters["cena"].Value = decimal.Parse(arrTemp[2].Replace(',', '.'),
                                provider);
                            cmdInsert.Parameters["ilosc"].Value = decimal.Parse(arrTemp[3].Replace(',', '.'),
                                provider);
                            cmdInsert.ExecuteNonQuery();
                        }
                        else
                        {
                            listaNieaktualne.Add(arrTemp[0] + ";" + arrTemp[1]);
                        }
                        i++;
                        // Commits at 100, 200, 300 and so on and immediately opens a new
                        // transaction, so batches already committed survive a later failure.
                        if (i % 100 == 0)
                        {
                            trans.Commit();
                            trans = conn.BeginTransaction();
                        }
                    }

                    // Commits the remainder; with an empty list this commits an empty transaction
                    // and an empty array is returned.
                    trans.Commit();

                    return listaNieaktualne.ToArray();
                }
                catch (Exception ex)
                {
                    // Undoes only the rows inserted since the last batch commit; earlier batches
                    // of 100 stay in bo_pozycje.
                    trans.Rollback();

                    var log = new SVLog();
                    log.ZapiszBlad("ZapiszDaneDoBO", "", ex);

                    // On failure the list of missing articles is discarded and replaced by the
                    // single marker "blad", which callers must check for.
                    listaNieaktualne = new List<string>();
                    listaNieaktualne.Add("blad");
                    return listaNieaktualne.ToArray();
                }
            }
        }

        /// <summary>
        /// Deletes every opening-balance row of one warehouse in a transaction; returns true on
        /// success, and on error rolls back, logs and returns false.
        /// </summary>
        public bool WyczyscDaneBO(int nr_magazynu)
        {
            using (var conn = GetConnectionPostG())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    // nr_magazynu is an int, so only digits and an optional minus sign end up in
                    // the SQL text.
                    var sqlInsert = @"delete from bo_pozycje where nr_magazynu=" + nr_magazynu;
                    var cmdInsert = new PgSqlCommand(sqlInsert, conn);
                    cmdInsert.ExecuteNonQuery();
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    var log = new SVLog();
                    log.ZapiszBlad("WyczyscDaneBO", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the web-service log entries linked to one order line, flattened into one string
        /// array with seven values per log row in the fixed order ip, data, metoda, serwer, zrodlo,
        /// pytanie, odpowiedz. Two matching rows therefore give 14 entries, and callers must step
        /// through the array in groups of seven.
        /// </summary>
        public string[] ZwrocLogZamowieniaPozycji(int poz_id)
        {
            using (var conn = GetConnectionPostG())
            {
                string sql = @"select ip, data, metoda, serwer, log.zrodlo, pytanie, odpowiedz from WS_LOG log, WS_LOG_POZYCJE logp 
											where LOG.OP_ID = LOGP.OP_ID
											and logp.poz_id = :pid";
                var cmd = new PgSqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("pid", poz_id);

                var rdr = cmd.ExecuteReader();
                var lst = new List<string>();
                while (rdr.Read())
                {
                    // NULL columns come back as DBNull and become "" through ToString, so every
                    // row always adds exactly seven entries.
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("ip")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("data")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("metoda")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("serwer")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("zrodlo")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("pytanie")).ToString());
                    lst.Add(rdr.GetValue(rdr.GetOrdinal("odpowiedz")).ToString());
                }
                rdr.Close();
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Uses the database server's clock through current_timestamp, not the local machine time;
        /// DateTime.MinValue remains only if the reader yields no row.
        /// </summary>
        public DateTime ZwrocAktualnaDate()
        {
            DateTime result = DateTime.MinValue;
            using (var conn = GetConnectionPostG())
            {
                using (var rdr = new PgSqlCommand("select current_timestamp", conn).ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        result = rdr.GetDateTime(0);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Calls ZwrocDaneArtykulu on the WSMotoKlient web-service client after replacing "Profi"
        /// with "Moto" in its configured URL, and returns the service's answer.
        /// </summary>
        public string[] TestWS()
        {
            var obj = new SelroTro.MotoDB.WSMotoKlientRef.WSMotoKlient();
            obj.Url = obj.Url.Replace("Profi", "Moto");

            return obj.ZwrocDaneArtykulu("9999", "98888", new[] {"FEB01079"});
        }

        /// <summary>
        /// Marks one payment method as the cash method by first clearing gotowka on every row and
        /// then setting it on the given number, so at most one row ends up with 'T'. If the number
        /// does not exist, every row is left at 'N'.
        /// </summary>
        public void UstawPlatnoscGotowka(int nrSposobuPlatnosci)
        {
            using (var conn = GetConnectionPostG())
            {
                string sqlReset = @"update s_sposob_platnosci set gotowka='N'";
                string sql = @"update s_sposob_platnosci set gotowka='T' where nr_sposobu_platnosci= :nrSposobu";
                var cmdR = new PgSqlCommand(sqlReset, conn);
                cmdR.ExecuteNonQuery();
                var cmd = new PgSqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("nrSposobu", nrSposobuPlatnosci);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same two-step pattern as UstawPlatnoscGotowka, applied to the polcard flag.
        /// </summary>
        public void UstawPlatnoscPolcard(int nrSposobuPlatnosci)
        {
            using (var conn = GetConnectionPostG())
            {
                string sqlReset = @"update s_sposob_platnosci set polcard='N'";
                string sql = @"update s_sposob_platnosci set polcard='T' where nr_sposobu_platnosci= :nrSposobu";
                var cmdR = new PgSqlCommand(sqlReset, conn);
                cmdR.ExecuteNonQuery();
                var cmd = new PgSqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("nrSposobu", nrSposobuPlatnosci);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a new payment method, converting each bool to 'T' or 'N'.
        /// </summary>
        public void ZapiszNowySposobPlatnosci(string nazwa, bool zadluzajacy, bool odblok_gotowka, int odroczenie,
            bool kasa, bool wydruk_eko, bool faktura, bool paragon, string rozliczenia, bool korektaFA, bool korektaPG,
            bool natychmiast)
        {
            using (var conn = GetConnectionPostG())
            {
                // The new number is computed inside the INSERT as max + 1, with coalesce giving 0
                // on an empty table, so the first method gets 1 and a table whose highest number
                // is 7 gets 8. polcard and gotowka always start as 'N' and are changed only
                // through the Ustaw methods above.
                var cmd =
                    new PgSqlCommand(
                        @"insert into s_sposob_platnosci (nr_sposobu_platnosci,nazwa,polcard,zadluzajacy,gotowka,
																									odblok_gotowka,odroczenie,kasa,wydruk_ekofa,faktura,paragon,
																									rozliczenia,korekta_fa, korekta_pg, natychmiastowy)
				values ((select coalesce(max(nr_sposobu_platnosci), 0)+1 from s_sposob_platnosci),:nazwa,'N',:zadluzajacy,'N',
					:odblok_gotowka,:odroczenie,:kasa,:wydruk_ekofa,:faktura,:paragon,:rozliczenia,
					:korekta_fa,:korekta_pg, :natychm)",
                        conn);
                // Parameters are bound by name, so the order of these calls does not have to match
                // the order of the columns in the SQL.
                cmd.Parameters.AddWithValue("nazwa", nazwa);
                cmd.Parameters.AddWithValue("zadluzajacy", zadluzajacy ? "T" : "N");
                cmd.Parameters.AddWithValue("odblok_gotowka", odblok_gotowka ? "T" : "N");
                cmd.Parameters.AddWithValue("odroczenie", odroczenie);
                cmd.Parameters.AddWithValue("kasa", kasa ? "T" : "N");
                cmd.Parameters.AddWithValue("wydruk_ekofa", wydruk_eko ? "T" : "N");
                cmd.Parameters.AddWithValue("faktura", faktura ? "T" : "N");
                cmd.Parameters.AddWithValue("paragon", paragon ? "T" : "N");
                cmd.Parameters.AddWithValue("korekta_fa", korektaFA ? "T" : "N");
                cmd.Parameters.AddWithValue("korekta_pg", korektaPG ? "T" : "N");
                cmd.Parameters.AddWithValue("rozliczenia", rozliczenia);
                cmd.Parameters.AddWithValue("natychm", natychmiast ? "T" : "N");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates an existing payment method by number; gotowka and polcard are not touched, and a
        /// number with no matching row changes nothing without raising an error.
        /// </summary>
        public void EdytujSposobPlatnosci(int nr_sposobu_platnosci, string nazwa, bool zadluzajacy,
            bool odblok_gotowka, int odroczenie, bool kasa, bool wydruk_eko, bool faktura, bool paragon,
            string rozliczenia, bool korektaFA, bool korektaPG, bool natychmiast)
        {
            using (var conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(@"update s_sposob_platnosci set nazwa=:nazwa, zadluzajacy=:zadluzajacy, odblok_gotowka=:odblok_gotowka, 
										odroczenie=:odroczenie, kasa=:kasa, wydruk_ekofa=:wydruk_ekofa,
										faktura=:faktura, paragon=:paragon, rozliczenia=:rozliczenia, 
										korekta_fa=:korekta_fa, korekta_pg=:korekta_pg, natychmiastowy=:natychm
										where nr_sposobu_platnosci=:nrplat", conn);
                cmd.Parameters.AddWithValue("nazwa", nazwa);
                cmd.Parameters.AddWithValue("zadluzajacy", zadluzajacy ? "T" : "N");
                cmd.Parameters.AddWithValue("odblok_gotowka", odblok_gotowka ? "T" : "N");
                cmd.Parameters.AddWithValue("odroczenie", odroczenie);
                cmd.Parameters.AddWithValue("kasa", kasa ? "T" : "N");
                cmd.Parameters.AddWithValue("wydruk_ekofa", wydruk_eko ? "T" : "N");
                cmd.Parameters.AddWithValue("faktura", faktura ? "T" : "N");
                cmd.Parameters.AddWithValue("paragon", paragon ? "T" : "N");
                cmd.Parameters.AddWithValue("korekta_fa", korektaFA ? "T" : "N");
                cmd.Parameters.AddWithValue("korekta_pg", korektaPG ? "T" : "N");
                cmd.Parameters.AddWithValue("rozliczenia", rozliczenia);
                cmd.Parameters.AddWithValue("nrplat", nr_sposobu_platnosci);
                cmd.Parameters.AddWithValue("natychm", natychmiast ? "T" : "N");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the logo bytes stored in ustawienia, or null when there is no row, when the
        /// column is NULL (DBNull cast with as gives null) or when the query fails.
        /// </summary>
        public byte[] ZwrocLogoFirmy()
        {
            byte[] r = null;

            try
            {
                using (var conn = GetConnectionPostG())
                {
                    using (var rdr = new PgSqlCommand(@"SELECT logo FROM ustawienia", conn).ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            r = rdr.GetValue(0) as byte[];
                        }
                    }
                }
            }
            catch
            {
                // Błędy należy ignorować, jeśli bieżący partner nie posiada zapisanego loga
            }

            return r;
        }

        /// <summary>
        /// Stores the logo in every row of ustawienia and returns false instead of throwing when
        /// the update fails.
        /// </summary>
        public bool ZapiszLogoFirmy(byte[] logo)
        {
            try
            {
                using (var db = GetConnectionPostG())
                {
                    var command = new PgSqlCommand("UPDATE ustawienia SET logo = :logo", db);
                    command.Parameters.Add("logo", PgSqlType.ByteA).Value = logo;
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns logo_wydrukow_url as text, which is a different column from logo_wydrukow
        /// written by ZapiszLogoWydrukow; null, an empty value or any error gives "".
        /// </summary>
        public string ZwrocLogoWydrukow()
        {
            string r = "";

            try
            {
                using (var conn = GetConnectionPostG())
                {
                    var cmd = new PgSqlCommand(@"SELECT logo_wydrukow_url FROM ustawienia", conn);
                    var result = cmd.ExecuteScalar();
                    if (result != null && result.ToString() != "")
                    {
                        r = result.ToString();
                    }
                    else r = "";
                }
            }
            catch
            {
                // Błędy należy ignorować, jeśli bieżący partner nie posiada zapisanego loga
            }

            return r;
        }

        /// <summary>
        /// Same pattern as ZwrocLogoFirmy for the logo_krd column.
        /// </summary>
        public byte[] ZwrocLogoKrd()
        {
            byte[] r = null;

            try
            {
                using (var conn = GetConnectionPostG())
                {
                    using (var rdr = new PgSqlCommand(@"SELECT logo_krd FROM ustawienia", conn).ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            r = rdr.GetValue(0) as byte[];
                        }
                    }
                }
            }
            catch
            {
                // Błędy należy ignorować, jeśli bieżący partner nie posiada zapisanego loga
            }

            return r;
        }

        /// <summary>
        /// Writes logo_krd the same way ZapiszLogoFirmy writes logo.
        /// </summary>
        public bool ZapiszLogoKrd(byte[] logo_krd)
        {
            try
            {
                using (var db = GetConnectionPostG())
                {
                    var command = new PgSqlCommand("UPDATE ustawienia SET logo_krd = :logo_krd", db);
                    command.Parameters.Add("logo_krd", PgSqlType.ByteA).Value = logo_krd;
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stores binary data in logo_wydrukow, which ZwrocLogoWydrukow does not read, since that
        /// one reads the logo_wydrukow_url column.
        /// </summary>
        public bool ZapiszLogoWydrukow(byte[] logo)
        {
            try
            {
                using (var db = GetConnectionPostG())
                {
                    var command = new PgSqlCommand("UPDATE ustawienia SET logo_wydrukow = :logo", db);
                    command.Parameters.Add("logo", PgSqlType.ByteA).Value = logo;
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the old text field magazyn.lokalizacja into location records for one warehouse.
        /// First it creates one location per distinct non-empty name, then it links every stock row
        /// that uses one of those names with its stock level. It does nothing when
        /// SprawdzCzyLokalizacjePrzeniesione reports true, which also happens when terminal
        /// handling is off for the warehouse.
        /// </summary>
        public void PrzeniesLokalizacje(int nrMagazynu)
        {
            //najpierw lokalizacje
            using (var conn = GetConnectionPostG())
            {
                if (SprawdzCzyLokalizacjePrzeniesione(nrMagazynu, conn)) return;

                var adapter = new PgSqlDataAdapter(new PgSqlCommand("select distinct lokalizacja, nr_magazynu from magazyn where nr_magazynu = :nrMagazynu and lokalizacja <> ''", conn)
                { Parameters = { { "nrMagazynu", nrMagazynu } } });
                var cmd = new PgSqlCommand();
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                SVMagazyn s = new SVMagazyn();
                Dictionary<string, int> slownikKodow = new Dictionary<string, int>();
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Each created location id is stored under the key "name_warehouse", for
                    // example "A-01_3" for location A-01 in warehouse 3, so stock rows below can
                    // find it.
                    var lok_id = s.ZapiszLokalizacjePrzeniesienie(conn, 1, row["lokalizacja"].ToString(), "", row["nr_magazynu"].ToInt(), "N", "N", "N", "N");
                    slownikKodow[row["lokalizacja"] + "_" + row["nr_magazynu"]] = lok_id;
                }
                // This query reads stock rows of every warehouse, not just nrMagazynu; rows from
                // other warehouses find no key in slownikKodow and are skipped, so only the chosen
                // warehouse is linked. The stored level is stan_calkowity minus stan_wz.
                cmd = new PgSqlCommand(@"select art_id, nr_magazynu, lokalizacja, mag_id, stan_calkowity - stan_wz as stan from magazyn m where lokalizacja <> ''", conn);
                adapter = new PgSqlDataAdapter(cmd);
                ds = new DataSet();
                adapter.Fill(ds);

                cmd = new PgSqlCommand(@"insert into mag_lokalizacja(lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna)
								values (:lokalizacjaId, :magId, :artId, :stan, 'T')", conn);
                // These entries only register the parameters; their values are replaced for each
                // row before the insert runs.
                cmd.Parameters.Add("lokalizacjaId", 1);
                cmd.Parameters.Add("artId", 1);
                cmd.Parameters.Add("magId", 1);
                cmd.Parameters.Add("stan", PgSqlType.Double);

                int i = 0;
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    i++;
                    int kod;
                    // TryGetValue leaves kod at 0 when the key is missing, so 0 means "no location
                    // created"; this relies on ZapiszLokalizacjePrzeniesienie never returning 0 as
                    // a real id.
                    slownikKodow.TryGetValue(r["lokalizacja"] + "_" + r["nr_magazynu"], out kod);

                    if (kod != 0)
                    {
                        cmd.Parameters["lokalizacjaId"].Value = kod;
                        cmd.Parameters["artId"].Value = r["art_id"].ToInt();
                        cmd.Parameters["magId"].Value = r["mag_id"].ToInt();
                        cmd.Parameters["stan"].Value = r["stan"].ToDecimal(); ;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Sprawdza czy lokalizacje na magazynie zostały rekordowo prznisione. - lokalizacje sa zapisywane w swym tabeli,
        /// a pole .lokalizacja na magazynie jest stare i tylko do celów informacyjnych. można na nim opcjonalnie zrobić update. i przenieść wszystko.
        /// </summary>
        /// <param name="nrMagazynu"></param>
        /// <returns></returns>
        public bool SprawdzCzyLokalizacjePrzeniesione(int nrMagazynu)
        {
            // Opens its own connection and delegates to the overload below.
            using (var conn = GetConnectionPostG())
            {
                return SprawdzCzyLokalizacjePrzeniesione(nrMagazynu, conn);
            }
        }

        /// <summary>
        /// Reports the migration as done once any s_lokalizacja row exists for the warehouse;
        /// ExecuteScalar returns null when no row matches, and that result goes through IsNotEmpty.
        /// </summary>
        public bool SprawdzCzyLokalizacjePrzeniesione(int nrMagazynu, PgSqlConnection conn)
        {
            if (!SprawdzObslugeTerminali(conn, nrMagazynu)) return true; //zwracamy tak, żeby nie zmuszac do przenoszenia gdy nie jest wlaczone przyjecie/RW/inwentaryzacja

            var jestPrzeniesione = new PgSqlCommand("select 1 from s_lokalizacja where nr_magazynu = :nrMagazynu limit 1", conn)
            { Parameters = { { "nrMagazynu", nrMagazynu } }
            }.ExecuteScalar();
            return jestPrzeniesione.IsNotEmpty();

        }

        /// <summary>
        /// Opens its own connection and delegates to the internal overload.
        /// </summary>
        public bool SprawdzObslugeTerminali(int nrMagazynu)
        {
            using (var conn = GetConnectionPostG())
            {
               return SprawdzObslugeTerminali(conn, nrMagazynu);
            }
        }

        /// <summary>
        /// Returns true only when s_magazyn.obsluga_terminali for the warehouse reads exactly "T";
        /// a missing warehouse gives a null result, which fails the IsNotEmpty check first.
        /// </summary>
        internal bool SprawdzObslugeTerminali(PgSqlConnection polaczenie, int nrMagazynu)
        {
            const string query = "select obsluga_terminali from s_magazyn where nr_magazynu = :nrMag";
            using (var cmd = new PgSqlCommand(query, polaczenie))
            {
                cmd.Parameters.Add("nrMag", nrMagazynu);
                var result = cmd.ExecuteScalar();
                return result.IsNotEmpty() && result.ToString() == "T";
            }
        }

        /// <summary>
        /// Reads kontrola_dostaw_skan for one branch; no row gives false and "T" gives true. For a
        /// NULL column GetString throws, and no catch here stops it.
        /// </summary>
        internal bool SprawdzKontroleDostawFilia(int filiaId)
        {
            const string query = "select kontrola_dostaw_skan from s_filia where filia_id = :filiaId";
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(query, conn))
                {
                    cmd.Parameters.Add(":filiaId", filiaId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) return reader.GetString(0) == "T";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the WMS-related settings of every branch; Dapper maps each column alias onto the
        /// WMSSettingsDto property of the same name (RozdzielenieWz is an alias written without
        /// AS). On error it logs and returns null, so callers must tell null apart from an empty
        /// array.
        /// </summary>
        public WMSSettingsDto[] ZwrocUstawienieniaWMSDlaFilii()
        {
            var sql = @"SELECT filia_id as FiliaId,
									obsluga_magazyn as ObslugaMagazynu, 
									lp_bez_obsl_mag as WaybillWithoutWarehouse, 
									zamowienie_od as ZamowienieOd, 
									zamowienie_do as ZamowienieDo, 
									weekend_zamowienie_od as WeekendZamowienieOd, 
									weekend_zamowienie_do as WeekendZamowienieDo, 
									rozdzielanie_wz_obsluga_magazynowa RozdzielenieWz FROM s_filia";

            try
            {
                using (var conn = GetConnectionPostG())
                {
                    var result = conn.Query<WMSSettingsDto>(sql);
                    return result.ToArray();
                }
            }
            catch (Exception wyjatek)
            {
                var log = new SVLog();
                log.ZapiszBlad("WczytaListeFiliiWrazZUstawieniami", "Pobiera liste filii wraz z ich ustawieniami", wyjatek);
                return null;
            }
        }

        /// <summary>
        /// Runs the database function mbiz.refresh_anonimization_settings_manual; failures are only
        /// logged, under the label SaveUserPermissionInDb, so search the log for that name.
        /// </summary>
        public void OdswiezWidokiRODO()
        {
            try
            {
                using (var conn = GetConnectionPostG())
                {
                    var cmd = new PgSqlCommand("select * from mbiz.refresh_anonimization_settings_manual()", conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception err)
            {
                var log = new SVLog();
                log.ZapiszBlad("SaveUserPermissionInDb", "", err);
            }
        }

        /// <summary>
        /// Reads komunikat_wersja and komunikat_data from ustawienia into an OperatingSystems
        /// model; it returns a new, default model when the table is empty or the read fails.
        /// </summary>
        public OperatingSystems CheckIfUserInTableOperationSystem()
        {
            var model = new OperatingSystems();
            try
            {
                using (var conn = GetConnectionPostG())
                {
                    // Message is true only for "T", and a NULL komunikat_data becomes "".
                    // SingleOrDefault throws if ustawienia has more than one row; that exception
                    // is caught below and the default model is returned.
                    var result = conn.Query("SELECT komunikat_wersja, komunikat_data FROM ustawienia")
                    .Select(s => new OperatingSystems
                    {
                        EndOfSubscription = s.komunikat_data ?? string.Empty,
                        Message = (string)s.komunikat_wersja == "T" ? true : false,
                    })
                    .SingleOrDefault();

                    if (result != null) model = result;
                }
            }
            catch (Exception e)
            {
                var log = new SVLog();
                log.ZapiszBlad("CheckIfUserInTableOperationSystem", "Próba odczytu z bazy z tabeli system_operacyjny", e);
            }
            return model;
        }

        /// <summary>
        /// Lists the numbers of type 'F' documents that have no row in mbiz.pozycja, leaving out
        /// znacznik 2, statuses S and Z and anything issued on or before a fixed date.
        /// </summary>
        public List<string> TestDokumentowBezPozycji()
        {
            var sqlQuery = @"select numer from mbiz.dokument_sp where doksp_id not in  (select p.doksp_id from mbiz.pozycja p where doksp_id is not null) and rodzaj = 'F' 
															and znacznik <> 2 and data_wystawienia > '2020-01-01'
															and status not in ('S', 'Z')";

            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.Query<string>(sqlQuery).ToList();
            }
        }

        /// <summary>
        /// Returns ids of type 'W' prints created strictly after the given moment; the anonymous
        /// object's property name date binds to :date.
        /// </summary>
        public List<int> GetWzIDFromPrints(DateTime date)
        {
            var sqlQuery = @"select document_id  from prints p where p.document_type = 'W' and created_date > :date";

            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.Query<int>(sqlQuery, new
                {
                    date,
                }).ToList();
            }
        }

        public List<string> ReturnEksternalServicesConfig()
        {
            List<string> eksternalConfig = new List<string>();
            // Picks one online-supplier number marked glowne = 'T' whose contractor has mpf = 'T';
            // LIMIT 1 has no ORDER BY, so if several match, which one is returned is not fixed.
            var query = @"SELECT
								don.fiks,
								don.cyvedor
							FROM mbiz.dostawca_online d
							JOIN mbiz.kontrahent k ON k.kontr_id = d.kontr_id AND k.mpf = 'T'
							JOIN mbiz.dost_online_numery don ON don.dos_id = d.dos_id AND don.glowne = 'T'
							LIMIT 1";

            var queryForMainBranch = @"SELECT
												external_services_address
											FROM mbiz.ustawienia";
            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                var rdr = new PgSqlCommand(query, connection).ExecuteReader();
                while (rdr.Read())
                {
                    eksternalConfig.Add(rdr.GetValue(rdr.GetOrdinal("fiks")).ToString());
                    eksternalConfig.Add(rdr.GetValue(rdr.GetOrdinal("cyvedor")).ToString());
                }
                rdr.Close();
                // The settings address is appended after the supplier values, so the list normally
                // has three entries: fiks, cyvedor, then the address. With no supplier row only
                // the address is returned, possibly null.
                eksternalConfig.Add(connection.QueryFirstOrDefault<string>(queryForMainBranch));
            }
            return eksternalConfig;
        }

        /// <summary>
        /// Returns the stored document_text for a print; Dapper's ExecuteScalar gives null when no
        /// row matches.
        /// </summary>
        public string GetHtml(string documentId)
        {
            var sql = @"SELECT
								document_text
							FROM prints
							WHERE document_id = :documentId";
            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.ExecuteScalar<string>(sql, new
                {
                    documentId
                });
            }
        }

        /// <summary>
        /// Same lookup as GetHtml, returning document_name instead.
        /// </summary>
        public string GetDocumentNumber(string documentId)
        {
            var sql = @"SELECT document_name FROM prints WHERE document_id = :documentId";

            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.ExecuteScalar<string>(sql, new
                {
                    documentId
                });
            }
        }

        /// <summary>
        /// For a branch, finds the stock rows whose article prefiks_indeks is in the given list,
        /// then attaches per-article quantities through AddArticlesQuantity. An empty list returns
        /// an empty list without touching the database.
        /// </summary>
        public List<ArticleAvailability> GetArticleAvailabilities(List<string> prefixIndex, int branchId)
        {
            List<ArticleAvailability> result = new List<ArticleAvailability>();

            if (prefixIndex.Any())
            {
                var sql = @"SELECT a.prefiks_indeks AS PrefixIndex
                            , m.art_id AS ArticleId
                            , m.nr_magazynu AS WarehouseNumber
                            , sm.filia_id AS BranchId
                            , sf.filia_id_nadrzedna AS MainBranchId
                            FROM magazyn m 
                            LEFT JOIN artykul a ON a.art_id = m.art_id
                            LEFT JOIN s_magazyn sm ON sm.nr_magazynu = m.nr_magazynu
                            LEFT JOIN s_filia sf ON sf.filia_id = sm.filia_id
                            WHERE sm.filia_id = :branchId AND a.prefiks_indeks IN :prefixIndex ;";

                // The list goes to the IN clause through the DapperExtensions helpers; the keys
                // must match the parameter names in the SQL without the colon.
                var dynamicParams = new SortedList<string, dynamic>() { { "prefixIndex", prefixIndex }, { "branchId", branchId } };

                var parm = DapperExtensions.CreateDynamicParams(dynamicParams);
                result = DapperExtensions.GetQueryResult<ArticleAvailability>(sql, "GetArticleAvailabilities", "Metoda pobierajaca artykulu i ich stany", parm);
                this.AddArticlesQuantity(ref result, prefixIndex, branchId);
            }

            return result;
        }

        /// <summary>
        /// Fills ArtQuantity on each result row by matching ArticleId against the quantity query;
        /// rows with no match get null.
        /// </summary>
        private void AddArticlesQuantity(ref List<ArticleAvailability> result, List<string> prefixIndex, int branchId)
        {
            if (result == null || !result.Any()) return;

            // Every row was filtered on the same branchId and joined to the same s_filia row, so
            // the first row's MainBranchId holds for all of them.
            var mainBranchId = result[0].MainBranchId;
            var articlesList = GetArticlesQuantity(prefixIndex, branchId, mainBranchId);
            result.ForEach(f => f.ArtQuantity = articlesList.FirstOrDefault(a => a.ArticleId == f.ArticleId));
        }

        /// <summary>
        /// Per article, Branch is the sum of (total - reserved - WZ) over the branch's warehouses,
        /// and MainBranch is the same sum over the main branch's warehouses in a correlated
        /// subquery. For example, totals 10 and 4, reserved 2 and 0, WZ 3 and 1 give Branch = 5 + 3
        /// = 8.
        /// </summary>
        private List<ArticleAvailability.Quantity> GetArticlesQuantity(List<string> prefIndex, int branchId, int? mainBranchId)
        {
            var sql = @"SELECT 
                            m.art_id AS ArticleId,
                            SUM(m.stan_calkowity - m.stan_rezerwacji - m.stan_wz) AS Branch, 
                            (
                            SELECT SUM(mm.stan_calkowity - mm.stan_rezerwacji - mm.stan_wz) 
                            FROM magazyn mm
                            LEFT JOIN artykul aa ON aa.art_id = mm.art_id
                            LEFT JOIN s_magazyn smm ON smm.nr_magazynu = mm.nr_magazynu 
                            LEFT JOIN s_filia sf ON sf.filia_id = smm.filia_id
                            WHERE mm.art_id = m.art_id AND aa.prefiks_indeks IN :prefixIndex AND smm.nr_magazynu IN (SELECT nr_magazynu FROM s_magazyn WHERE filia_id = :mainBranchId) 
                            ) AS MainBranch

                            FROM magazyn m 
                            LEFT JOIN artykul a ON a.art_id = m.art_id
                            LEFT JOIN s_magazyn sm ON sm.nr_magazynu = m.nr_magazynu
                            LEFT JOIN s_filia sf ON sf.filia_id = sm.filia_id
                            WHERE sm.filia_id = :branchId AND m.nr_magazynu IN (SELECT nr_magazynu FROM s_magazyn WHERE filia_id = :branchId) AND a.prefiks_indeks IN :prefixIndex
                            GROUP BY m.art_id;";

            var dynamicParams = new SortedList<string, dynamic>()
            {
                { "prefixIndex", prefIndex }, { "branchId", branchId }, { "mainBranchId", mainBranchId.GetValueOrDefault() }
            };

            var parm = DapperExtensions.CreateDynamicParams(dynamicParams);
            return DapperExtensions.GetQueryResult<ArticleAvailability.Quantity>(sql, "GetArticlesQuantity", "Metoda pobierajaca artykulu i ich stany", parm);
        }

        /// <summary>
        /// Returns the filia_id of the first active contractor matching the two codes, or 0 when
        /// none is found.
        /// </summary>
        public int GetBranchByContractor(string fiks, string cyvedor)
        {
            var contractors = new SVKontrahent().ZaladujKontrahentaAktywny(fiks, cyvedor);
            if (contractors.Rows.Count == 0) return 0;
            return contractors.Rows[0]["filia_id"].ToInt();
        }

        /// <summary>
        /// Returns the parent branch id, or null both when the branch does not exist and when it
        /// has no parent.
        /// </summary>
        public int? GetMainBranchId(int branchId)
        {
            var sql = @"SELECT filia_id_nadrzedna FROM s_filia WHERE filia_id = :branchId";

            var dynamicParams = new SortedList<string, dynamic>(1) { { "branchId", branchId } };

            var param = DapperExtensions.CreateDynamicParams(dynamicParams);
            return DapperExtensions.GetQueryResult<int?>(sql, "GetMainBranchId", "Pobieranie id filii nadrzednej", param).FirstOrDefault();
        }

        /// <summary>
        /// True when at least one branch has a parent branch set.
        /// </summary>
        public bool CzyUzywanaNadrzednosc()
        {
            var sql = @"select count(*) from s_filia where filia_id_nadrzedna is not null";
            var result = 0;

            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                result = connection.ExecuteScalar<int>(sql);
            }

            return result != 0;
        }

        /// <summary>
        /// True when the given branch is the parent of at least one other branch.
        /// </summary>
        public bool CzyFiliaJestNadrzedna(int filia_id)
        {
            var sql = $"select count(*) from s_filia where filia_id_nadrzedna = {filia_id}";
            var result = 0;

            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                result = connection.ExecuteScalar<int>(sql);
            }

            return result != 0;
        }

        /// <summary>
        /// Returns the four ordering-time limits of a branch as separate entries, in the order
        /// weekday from, weekday to, weekend from, weekend to. A branch with no row gives an empty
        /// list, and a NULL time comes through as TimeSpan.MinValue.
        /// </summary>
        public List<BranchOrderTimes> GetSelectedTimes(int filiaId)
        {
            var result = new List<BranchOrderTimes>();
            var query = $"SELECT zamowienie_od, zamowienie_do, weekend_zamowienie_od, weekend_zamowienie_do FROM s_filia where filia_id = {filiaId};";

            using (var conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(query, conn);
                var dr = cmd.ExecuteReader();

                while (dr != null && dr.Read())
                {
                    var weekdayFrom = TryToGetTime(dr, "zamowienie_od");
                    var weekdayTo = TryToGetTime(dr, "zamowienie_do");
                    var weekendFrom = TryToGetTime(dr, "weekend_zamowienie_od");
                    var weekendTo = TryToGetTime(dr, "weekend_zamowienie_do");

                    result.Add(new BranchOrderTimes { BranchId = filiaId, Time = weekdayFrom, RestrictionName = TimeRestrictions.weekday_from });
                    result.Add(new BranchOrderTimes { BranchId = filiaId, Time = weekdayTo, RestrictionName = TimeRestrictions.weekday_to });
                    result.Add(new BranchOrderTimes { BranchId = filiaId, Time = weekendFrom, RestrictionName = TimeRestrictions.weekend_from });
                    result.Add(new BranchOrderTimes { BranchId = filiaId, Time = weekendTo, RestrictionName = TimeRestrictions.weekend_to });
                }
            }

            return result;
        }

        /// <summary>
        /// True only when obsluga_zamawiania_godzinowego reads "T"; a missing branch gives false.
        /// </summary>
        public bool IsHourlyOrderingEnable(int branchId)
        {
            var query = $"SELECT obsluga_zamawiania_godzinowego FROM s_filia WHERE filia_id = {branchId};";

            using (var conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(query, conn);
                var dr = cmd.ExecuteReader();

                if (dr.Read()) return dr.GetString(0) == "T";

                return false;
            }
        }

        /// <summary>
        /// Reads the column as text and parses it, so a value such as "08:30:00" gives 8 hours 30
        /// minutes; TimeSpan.MinValue marks a NULL column.
        /// </summary>
        private TimeSpan TryToGetTime(System.Data.Common.DbDataReader dr, string columnName)
        {
            var result = TimeSpan.MinValue;

            if (!dr.IsDBNull(dr.GetOrdinal(columnName)))
            {
                result = TimeSpan.Parse(dr.GetValue(dr.GetOrdinal(columnName)).ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns 0 for a NULL column; otherwise the value's text must parse as an int, or
        /// int.Parse throws.
        /// </summary>
        private int TryToGetNumber(System.Data.Common.DbDataReader dr, string columnName)
        {
            var result = 0;

            if (!dr.IsDBNull(dr.GetOrdinal(columnName)))
            {
                result = int.Parse(dr.GetValue(dr.GetOrdinal(columnName)).ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns przeliczanie_dok from ustawienia.
        /// </summary>
        public string GetDocumentConversionMethod()
        {
            var sql = "SELECT przeliczanie_dok FROM ustawienia";
            var result = string.Empty;

            using (var conn = GetConnectionPostG())
            {
                // This overwrites the initial empty string, so an empty table or a NULL value
                // gives null rather than "".
                result = conn.ExecuteScalar<string>(sql);
            }

            return result;
        }
    }
}
