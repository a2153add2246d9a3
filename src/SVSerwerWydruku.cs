/*
 * Reads print templates marked for update from PostgreSQL, with their document kinds and links to
 * subdocument templates. The public method opens one connection and reads the current template
 * version first. It then groups the template rows by data id. Only if some row is a non-main
 * template does it reuse the same connection for the link query. Failures in the link helper are
 * caught by the public method's handler, which logs them and returns null.
 */
using Devart.Data.PostgreSql;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace SelroTro.MotoDB
{
    public class SVSerwerWydruku : SVDBManager
    {

        /// <summary>
        /// Returns the current template version through ExecuteScalar, which reads the first column
        /// of the first row. No row gives null. Text that Version cannot parse throws, is logged
        /// here and also gives null.
        /// </summary>
        private Version pobierzWersjaSzablon(PgSqlConnection conn)
        {
            Version vwersja = null;
            try
            {
                string zapytanie = @"select wersja from szablon_wersja where aktualna ='T'";

                    PgSqlCommand command = new PgSqlCommand(zapytanie, conn);

                    object wynik = command.ExecuteScalar();
                    if (wynik != null)
                    {
                        vwersja = new Version(wynik.ToString());
                    }
                return vwersja;

            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("PobierzWersjaSzablon", "", ex);
                return null;
            }
        }

        /// <summary>
        /// Pobiera z bazy szablony aktualnej wersji przeznaczone do aktualizacji wraz z powiązaniami poddokumentów
        /// </summary>
        public string[][] PobierzSzablonyDoAktualizacji(out string wersja, out string[] pow)
        {
            bool poddokument = false;
            pow = null;
            wersja = string.Empty;
            string zapytanie = @"select sz.dane_id, S.RODZAJ_DOKUMENTU,S.ZNACZNIK,S.GLOWNY, SZ.DANE from 
								s_szablony s,
								SZABLON_S_SZABLON ss,          
								szablon sz,
								szablon_wersja sw
								where 
								S.SZABLON_ID = SS.SZABLON_ID
								and SS.DANE_ID= SZ.DANE_ID
								and SS.WERSJA_ID =SW.WERSJA_ID
								and SW.AKTUALNA ='T'
								and sz.aktualizuj='T'";



         
       
            List< string[]> zwrot = new List<string[]>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {

                    Version vWersja = pobierzWersjaSzablon(conn);
                    // A null version makes this call throw, so the catch returns null with wersja
                    // still empty.
                    wersja = vWersja.ToString();
                    PgSqlCommand command = new PgSqlCommand(zapytanie, conn);

                    // The key is dane_id. The tuple holds the template data from the first row
                    // seen for that id and one 'rodzaj|znacznik|glowny' entry per row, so a
                    // template used by several document kinds is returned once.
                    Dictionary<int, Tuple<string,List<string>>> szablony = new Dictionary<int, Tuple<string, List<string>>>();
                    using (PgSqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int dane_id = reader.GetInt(reader.GetOrdinal("Dane_id"));
                            string rodzaj = reader.GetString(reader.GetOrdinal("RODZAJ_DOKUMENTU"));
                            // znacznik and GLOWNY are read through GetValue and ToString, so a
                            // database null becomes an empty string instead of throwing.
                            string znacznik = reader.GetValue(reader.GetOrdinal("znacznik")).ToString();
                            string glowny = reader.GetValue(reader.GetOrdinal("GLOWNY")).ToString();
                            string szablon = reader.GetString(reader.GetOrdinal("dane"));

                            if (szablony.ContainsKey(dane_id))
                            {
                                szablony[dane_id].Item2.Add(rodzaj+"|"+znacznik + "|" + glowny);

                            }
                            else
                            {
                                List<string> znaczniki = new List<string>();
                                znaczniki.Add(rodzaj + "|" + znacznik+"|"+ glowny);
                                szablony.Add(dane_id, new Tuple<string, List<string>>(szablon, znaczniki));
                            }

                            // Any row marked as a non-main template switches on the link lookup
                            // below.
                            if (glowny == "N")
                            {
                                poddokument = true;
                            }
                        
                        }

                    }
                    foreach (var item in szablony)
                    {
                        // For example, dane_id 5 with rows (FV, A, T) and (FV, B, N) yields {
                        // data, "FV|A|T;FV|B|N" }.
                        zwrot.Add(new string[] { item.Value.Item1, string.Join(";", item.Value.Item2.ToArray()) }); 
                    }
                    


                    if (poddokument)
                    {
                        // This runs after the reader above has been disposed, so the shared
                        // connection has no open reader. pow stays null when no subdocument
                        // exists.
                        pow = pobierzSzablonyPowiazania(wersja, conn);
                    }
                    

                    return zwrot.ToArray();

                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("PobierzSzablonyDoAktualizacji","wersja"+wersja, ex);
                    // On failure the out values keep whatever was set so far, and the caller gets
                    // null.
                    return null;
                }
            }

        }


        /// <summary>
        /// Pairs each updatable current-version template with the non-main template that its
        /// SZABLON_ID_D points to. It has no catch, so errors go to the caller's handler.
        /// </summary>
        private string[] pobierzSzablonyPowiazania(string wersja, PgSqlConnection conn)
        {
            string zapytanie = @"select S.RODZAJ_DOKUMENTU,S.ZNACZNIK,Sd.RODZAJ_DOKUMENTU RODZAJ_DOKUMENTU_D,Sd.ZNACZNIK ZNACZNIK_D from 
								s_szablony s,
								szablon sz,
								SZABLON_S_SZABLON ss,
								szablon_wersja sw,
								s_szablony sd
								where 
								S.SZABLON_ID = SS.SZABLON_ID
								and ss.dane_id = SZ.DANE_ID
								and Ss.WERSJA_ID =SW.WERSJA_ID
								and SW.AKTUALNA ='T'
								and SD.GLOWNY ='N'
								and SD.SZABLON_ID=S.SZABLON_ID_D
								and sz.aktualizuj='T'";

            List<string> zwrot = new List<string>();

            PgSqlCommand command = new PgSqlCommand(zapytanie, conn);
            command.Parameters.Add("wersja",PgSqlType.VarChar).Value= wersja;
            using (PgSqlDataReader reader = command.ExecuteReader())
            {

                while (reader.Read())
                {
                    string rodzaj_do = reader.GetString(reader.GetOrdinal("RODZAJ_DOKUMENTU"));   
                    string znacznik_do= reader.GetValue(reader.GetOrdinal("znacznik")).ToString();
                    string rodzaj_ddo= reader.GetString(reader.GetOrdinal("RODZAJ_DOKUMENTU_D"));
                    string znacznik_ddo = reader.GetValue(reader.GetOrdinal("znacznik_D")).ToString();

                    // Each entry has the form 'rodzaj|znacznik|rodzaj_d|znacznik_d', for example
                    // 'FV|A|WZ|B'.
                    zwrot.Add(rodzaj_do+ "|" + znacznik_do+ "|" + rodzaj_ddo + "|" + znacznik_ddo);

                }
            }
            return zwrot.ToArray();

        }
    }
}
