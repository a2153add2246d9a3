/*
 * Reads and writes users, branches and login sessions in a PostgreSQL database. Nearly every
 * method opens its own connection through GetConnectionPostG, runs one or a few statements, and
 * hands back a DataTable, "id|text" strings, an id, or a one-letter status code. The insert and
 * update methods for users and branches build SQL from "column|value|type" strings;
 * UtworzParametrWartosci turns the typed values into parameters, and the write runs between
 * BeginTransaction and Commit. GenerujKodKreskowy derives user barcodes from the id when a user is
 * saved or updated. Branch saves write parent links into filia_kontrahent_tech through
 * AktualizujFilieNadrzedne, and the technical-contractor methods read those rows back. Session
 * rows in mb_zalogowani are written at login, checked later with CzyUzytkownikUbity and removed at
 * logout.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using SelroTro.Ogolne;
using Devart.Data.PostgreSql;
using Dapper;
using System.Linq;
using SelroTro.MotoDB.DtoFilia;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Extends SVDBManager and keeps no fields of its own, so calls share nothing except the
    /// database. ZwrocFilieKontrahentaTechnicznego and AktualizujFilieNadrzedne use a connection
    /// passed in by the caller; every other method gets one from GetConnectionPostG and disposes it
    /// in a using block.
    /// </summary>
    public class SVUzytkownik : SVDBManager
    {

        #region Uzytkownicy
        
        /// <summary>
        /// Zwraca id uzytkownika o podanym loginie.
        /// Jesli taki uzytkownik nie istnieje, zwraca 2000.
        /// </summary>
        public int ZwrocIDUzytkownika(string login)
        {
            // Returns 2000 as a "not found" marker, and a stored user whose id is 2000 is never
            // returned for a login.
            using (var polaczenie = GetConnectionPostG())
            {
                // The union always adds a 2000 row, so the result is never empty: a match on id 57
                // gives {57, 2000}, and no match gives {2000}. The login is compared with the
                // upper-cased, right-trimmed column, so the caller has to pass it upper-case and
                // without trailing spaces.
                const string query = @"select uzyt_id from uzytkownik u 
									where upper(rtrim(LOGIN)) = :login and uzyt_id != 2000
								union all select 2000";
                // Dapper binds the :login placeholder to the login property of the anonymous
                // object.
                var wynik = polaczenie.Query<int>(query, new { login }).ToList();

                // One distinct value can only be the added 2000, which means no user matched. For
                // example, {2000} gives Distinct().Count() == 1 and the method returns 2000.
                if (wynik.Distinct().Count() == 1)
                {
                    return 2000;
                }
                // When several users share the login, e.g. {57, 63, 2000}, the first non-2000 id
                // in the order the database returns is used; the query has no ORDER BY.
                return wynik.Where(x => x != 2000).FirstOrDefault();
            }
        }

        /// <summary>
        /// Zwraca dataset z danymi dla konkretnego uzytkownika,
        /// uzupelnia formularz logowania.
        /// </summary>
        /// <param name="login">login uzytkownika</param>
        /// <param name="winLogin">login uzytkownika Windows</param>
        /// <param name="haslo">haslo uzytkownika</param>
        /// <returns></returns>
        public DataTable ZwrocDaneUzytkownika(string login, string winLogin, string haslo)
        {
            // A non-empty login takes priority, and a null login also passes the != "" test and
            // goes down this path. Otherwise winLogin chooses between a Windows-only lookup (empty
            // password) and a Windows login plus password. When both login and winLogin are "",
            // the method returns null. Example: ("", "ABC", "") calls
            // ZwrocDaneUzytkownikaLogWin("ABC").
            if (login != "")
            {
                return ZwrocDaneUzytkownikaLogMB(login, haslo);
            }
            else if (winLogin != "" && haslo == "")
            {
                return ZwrocDaneUzytkownikaLogWin(winLogin);
            }
            else if (winLogin != "" && haslo != "")
            {
                return ZwrocDaneUzytkownikaLogMBWin(winLogin, haslo);
            }
            return null;
        }

        /// <summary>
        /// Returns every row where both the login and the password equal the upper-cased,
        /// right-trimmed columns, so the caller must pass both in that form. No match gives an
        /// empty table. Any exception during Fill is swallowed and gives null, so callers must
        /// handle null and zero rows as two separate outcomes.
        /// </summary>
        private DataTable ZwrocDaneUzytkownikaLogMB(string login, string haslo)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                var komenda = new PgSqlCommand(
                    @"select * from uzytkownik u 
										where upper(rtrim(LOGIN)) = :login and upper(rtrim(HASLO)) = :haslo ",
                    polaczenie);
                komenda.Parameters.AddWithValue("login", login);
                komenda.Parameters.AddWithValue("haslo", haslo);
                try
                {
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                    adapter.Fill(zestaw);
                    // Fill still creates the table with its columns when no row matches, so
                    // Tables[0] is there for an empty result.
                    return zestaw.Tables[0];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Matches only on the WINLOGIN column and checks no password. The parameter must be
        /// upper-case and trimmed to match. Returns null on any query error.
        /// </summary>
        private DataTable ZwrocDaneUzytkownikaLogWin(string winlogin)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                var komenda = new PgSqlCommand(
                    @"select * from uzytkownik u 
										where upper(rtrim(WINLOGIN)) = :login ",
                    polaczenie);
                komenda.Parameters.AddWithValue("login", winlogin);
                try
                {
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                    adapter.Fill(zestaw);
                    return zestaw.Tables[0];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same as the Windows lookup, but the password must also equal the upper-cased, trimmed
        /// HASLO column.
        /// </summary>
        private DataTable ZwrocDaneUzytkownikaLogMBWin(string winlogin, string haslo)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                var komenda = new PgSqlCommand(
                    @"select * from uzytkownik u 
										where upper(rtrim(WINLOGIN)) = :login and upper(rtrim(HASLO)) = :haslo ",
                    polaczenie);
                komenda.Parameters.AddWithValue("login", winlogin);
                komenda.Parameters.AddWithValue("haslo", haslo);
                try
                {
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                    adapter.Fill(zestaw);
                    return zestaw.Tables[0];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Zwraca slownik uzytkownikow do skrzynki odbiorczej
        /// </summary>
        /// <returns>uzyt_id|nazwisko_imie|powiadomienia_email|email</returns> 
        public string[] ZwrocSlownikUzytkownikow()
        {
            // Builds one "uzyt_id|nazwisko_imie|powiadomienia_email|email" string per user,
            // ordered by name. A user with id 12, a name, flag X and no email gives
            // "12|<name>|X|".
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                List<string> lista = new List<string>();
                string wyboru = @"select uzyt_id,nazwisko_imie,powiadomienia_email,email from uzytkownik order by nazwisko_imie";
                PgSqlCommand komenda = new PgSqlCommand(wyboru, polaczenie);
                PgSqlDataReader czytnik = komenda.ExecuteReader();
                while (czytnik.Read())
                {
                    string email = "";
                    // A NULL email becomes an empty last field, so the string always has four
                    // parts and splits into four items.
                    if (!czytnik.IsDBNull(3))
                    {
                        email = czytnik[3].ToString();
                    }
                    lista.Add(czytnik[0].ToString() + "|" + czytnik[1].ToString() + "|" + czytnik[2].ToString() + "|" + email);
                }
                // Closes the reader before the connection is disposed and the array is returned.
                czytnik.Close();
                return lista.ToArray();
            }
        }

        /// <summary>
        /// Zwraca dataset z uzytkownikamietypu 'typ'
        /// </summary>
        /// <param name="typ">typ uzytkownika</param>
        /// <returns></returns>
        public DataTable ZwrocUzytkownikow(char typ, bool tylko_aktywni)
        {
            // Each row is a user plus the pc column from mb_zalogowani. The left join keeps users
            // with no session, whose pc is NULL.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                string wyboru = "select u.*,z.pc from uzytkownik u left outer join mb_zalogowani z on u.uzyt_id=z.uzyt_id ";
                // Always emits a WHERE clause first, so the optional filters below can start with
                // "and". With tylko_aktywni false, it keeps every row whose blokada_dostepu is not
                // a single space.
                if (tylko_aktywni)
                {
                    wyboru += "where blokada_dostepu = 'N' ";
                }
                else
                {
                    wyboru += "where blokada_dostepu <> ' ' ";
                }
                // Only 'K' and 'A' add a filter; any other typ value returns users of every kind.
                // Example: typ 'K' with tylko_aktywni true gives "where blokada_dostepu = 'N' and
                // obsluga_kontrahenta = 'T' and (form_storage ...) order by nazwisko_imie".
                if (typ == 'K') wyboru += " and obsluga_kontrahenta = 'T' ";
                if (typ == 'A') wyboru += " and obsluga_artykulu = 'T' ";
                // Rows with form_storage 1 are always left out, while NULL form_storage is kept.
                wyboru += " and (u.form_storage  != 1 or u.form_storage is null) ";
                wyboru += " order by nazwisko_imie";
                try
                {
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(wyboru, polaczenie);
                    adapter.Fill(zestaw);
                    return zestaw.Tables[0];
                }
                catch
                {
                    // A failing query gives null rather than an empty table.
                    return null;
                }
            }
        }

        /// <summary>
        /// Zwraca handlowcow 
        /// </summary>
        /// <returns>
        /// uzyt_id|nazwisko_imie
        /// </returns>
        public string[] ZwrocHandlowcow()
        {
            // Lists users who appear as nr_obslugi of at least one kontrahent, as
            // "uzyt_id|nazwisko_imie" with no particular order.
            var lista = new List<string>();
            const string zapytanie = "SELECT uzyt_id, nazwisko_imie FROM uzytkownik WHERE uzyt_id IN (SELECT distinct nr_obslugi FROM kontrahent k )";
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                using (PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie))
                {
                    using (PgSqlDataReader czytnik = komenda.ExecuteReader())
                    {
                        while (czytnik.Read())
                        {
                            var uzrId = czytnik.GetInt(0);
                            var nazwiskoIImie = czytnik.GetString(1);
                            lista.Add(string.Format("{0}|{1}", uzrId, nazwiskoIImie));
                        }
                    }
                }
            }
            return lista.ToArray();
        }

        /// <summary>
        /// Zapisuje uzytkownika
        /// </summary>
        /// <param name="listaInsert">Pola do zapisania i ich wartosci</param>
        /// <param name="login">login uzytkownika</param>
        /// <param name="haslo">haslo uzytkownika</param>
        ///<param name="uzyt_id">Wartość id zapisanego uzytkownika</param>
        ///<returns>o - ok, s - istnieje juz uzytkownik o takim loginie-haslu, ??(error code) - blad, b - nieznany blad</returns>
        public char ZapiszUzytkownika(string[] listaInsert, string login, string haslo, out int uzyt_id)
        {
            // Holds the date values keyed by their SQL placeholder, ":column". A date column
            // listed twice keeps only its last value.
            Dictionary<string, string> slownikDaty = new Dictionary<string, string>();
            // The culture's format object is read-only, so it is cloned before ShortDatePattern is
            // changed. With dd-MM-yyyy, the date strings are read day first.
            DateTimeFormatInfo dateInfo = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
            dateInfo.ShortDatePattern = "dd-MM-yyyy";
            // The out value stays 0 when the method returns 's', because no sequence value has
            // been drawn yet.
            uzyt_id = 0;
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The duplicate check compares login and password exactly, unlike the login
                // lookups, which upper-case and trim.
                PgSqlCommand komenda = new PgSqlCommand("select 1 from uzytkownik where login=:login and haslo = :haslo", polaczenie);
                komenda.Parameters.AddWithValue("login", login ?? string.Empty);
                komenda.Parameters.AddWithValue("haslo", haslo ?? string.Empty);
                // ExecuteScalar gives null when no row exists, so any existing row with the same
                // login and password stops the save with 's'.
                if (komenda.ExecuteScalar() != null) return 's';
                komenda = new PgSqlCommand("select nextval('UZYTKOWNIK_uzyt_id_seq')", polaczenie);
                // The id is drawn before the insert so the barcode can be built from it. A
                // sequence value used this way is not returned if the insert later fails, and
                // uzyt_id then still holds it while the method returns 'b'.
                uzyt_id = int.Parse(komenda.ExecuteScalar().ToString());

                //budowa zapytania katalogowego                   
                string zapytanie = "insert into uzytkownik(uzyt_id, kod_kreskowy, ";
                // First pass lists only the column names. Entries have the form
                // "column|value|type", and each one goes through SprawdzSQLInjection before its
                // column text is added. {"nazwisko_imie|X|s", "limit|1,5|f"} gives "insert into
                // uzytkownik(uzyt_id, kod_kreskowy, nazwisko_imie,limit,".
                foreach (string uzyt in listaInsert)
                {
                    SprawdzSQLInjection(uzyt);
                    string[] pol = uzyt.Split('|');

                    zapytanie += pol[0] + ",";
                }
                // Removes the trailing comma left after the last column name.
                zapytanie = zapytanie.Substring(0, zapytanie.Length - 1);
                zapytanie += ") values (:uzytid, :kodkreskowy, ";
                var parametryWartosci = new List<PgSqlParameter>();
                // Second pass walks the same list in the same order, so the placeholders line up
                // with the columns listed above. Reordering either loop would pair values with the
                // wrong columns.
                foreach (string uzyt in listaInsert)
                {
                    string[] pol = uzyt.Split('|');
                    // Text and numeric types get numbered placeholders :wartosc0, :wartosc1 and so
                    // on, and the counter is the number of parameters made so far. The example
                    // above produces ":wartosc0,:wartosc1" for the name and 1,5.
                    if (pol[2] == "s" || pol[2] == "c" || pol[2] == "f" || pol[2] == "i")
                    {
                        string nazwaParametru = "wartosc" + parametryWartosci.Count.ToString();
                        zapytanie += ":" + nazwaParametru + ",";
                        parametryWartosci.Add(UtworzParametrWartosci(nazwaParametru, pol[1], pol[2]));
                    }
                    // Dates use the column name itself as the placeholder, and their values wait
                    // in slownikDaty until the command exists.
                    if (pol[2] == "d")
                    {
                        zapytanie += ":" + pol[0] + ",";
                        slownikDaty[":" + pol[0]] = pol[1];
                    }
                }
                // Removes the trailing comma after the last placeholder and closes the values
                // list.
                zapytanie = zapytanie.Substring(0, zapytanie.Length - 1);
                zapytanie += ")";
                komenda = new PgSqlCommand(zapytanie, polaczenie);
                foreach (PgSqlParameter parametr in parametryWartosci)
                {
                    komenda.Parameters.Add(parametr);
                }
                // Each date text is parsed with the day-first format. A text that does not parse
                // throws here, before the transaction starts and outside the try, so the exception
                // reaches the caller instead of producing 'b'.
                foreach (string daty in slownikDaty.Keys)
                {
                    komenda.Parameters.Add(daty, PgSqlType.Date).Value = DateTime.Parse(slownikDaty[daty], dateInfo);
                }

                // The barcode is "UZ" followed by 12 zero-padded digits of the id and the check
                // value; id 57 gives "UZ000000000057" plus that value.
                string kodKreskowyPelny = GenerujKodKreskowy(uzyt_id);
                kodKreskowyPelny = String.Format("UZ{0}", kodKreskowyPelny);
                komenda.Parameters.Add("uzytid", PgSqlType.Int).Value = uzyt_id;
                komenda.Parameters.Add("kodkreskowy", PgSqlType.VarChar).Value = kodKreskowyPelny;

                // On any exception the insert is rolled back, the error goes to SVLog, and 'b' is
                // returned. The only codes this method returns are 'o', 's' and 'b'.
                PgSqlTransaction tran = polaczenie.BeginTransaction();
                try
                {
                    komenda.ExecuteNonQuery();
                    tran.Commit();
                    return 'o';
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("ZapiszUzytkownika", "", ex);
                }
                return 'b';
            }
        }

        /// <summary>
        /// Aktualizuje dane uzytkownika
        /// </summary>
        /// <param name="listaUpdate">Nazwy pol i nowe wartosci rozdzielone znakiem "|"</param>
        ///<param name="login">login uzytkownika</param>
        ///<param name="haslo">haslo uzytkownika</param>
        /// <param name="uzyt_id">id uzytkownika, ktorego aktualizujemy</param>
        /// <param name="sprawdzLoginHaslo">sprawdz czy taki login istnieje w bazie</param>
        ///<returns>o - ok, s - istnieje juz uzytownik o takim loginie-haslu, ??(error code) - blad, b - nieznany blad, z - blad integralnosci danych</returns>
        public char AktualizujUzytkownika(string[] listaUpdate, int uzyt_id, string login, string haslo, bool sprawdzLoginHaslo)
        {
            // Clones the date format the same way as ZapiszUzytkownika, so three-part entries are
            // parsed day first.
            DateTimeFormatInfo dateInfo = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
            dateInfo.ShortDatePattern = "dd-MM-yyyy";
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = null;
                // When the flag is set, another user (a different uzyt_id) with the same exact
                // login and password makes the method return 's' before anything is changed.
                if (sprawdzLoginHaslo)
                {
                    komenda = new PgSqlCommand("select 1 from uzytkownik where uzyt_id <> " + uzyt_id.ToString() + " and login=:login and haslo = :haslo", polaczenie);
                    komenda.Parameters.AddWithValue("login", login ?? string.Empty);
                    komenda.Parameters.AddWithValue("haslo", haslo ?? string.Empty);
                    if (komenda.ExecuteScalar() != null) return 's';
                }

                //budowa zapytania katalogowego
                string updt = "update uzytkownik set ";

                // Each entry goes through SprawdzSQLInjection. An entry with three parts
                // ("column|value|type") becomes "column=:column" and is bound later as a date. An
                // entry with any other number of parts contributes its first part verbatim, so it
                // must already be a full SQL assignment such as "nazwisko_imie='X'".
                foreach (string uzyt in listaUpdate)
                {
                    SprawdzSQLInjection(uzyt);
                    string[] pol = uzyt.Split('|');

                    if (pol.Length == 3)
                    {
                        updt += pol[0] + "=:" + pol[0] + ",";
                    }
                    else
                    {
                        updt += pol[0] + ",";
                    }

                }
                // Cuts the statement at the last comma, which drops the separator after the final
                // assignment.
                updt = updt.Remove(updt.LastIndexOf(','));
                updt = updt + " where uzyt_id=" + uzyt_id.ToString();
                komenda = new PgSqlCommand(updt, polaczenie);
                // Second pass binds parameters for the assignments built above, without adding any
                // SQL text.
                foreach (string uzyt in listaUpdate)
                {
                    string[] kolumnaWartoscTyp = uzyt.Split('|');
                    // Any entry whose first part starts with kod_kreskowy gets a fresh "UZ"
                    // barcode from the user's id in a parameter named KodKreskowy, so that entry's
                    // text has to contain that placeholder. The value the caller supplied is
                    // ignored.
                    if (kolumnaWartoscTyp[0].StartsWith("kod_kreskowy"))
                    {
                        string kodKrePelny = GenerujKodKreskowy(uzyt_id);
                        kodKrePelny = String.Format("UZ{0}", kodKrePelny);
                        komenda.Parameters.Add("KodKreskowy", PgSqlType.VarChar).Value = kodKrePelny;
                        continue;
                    }
                    // Three-part entries are always bound as dates parsed from their middle part.
                    // The type part is not checked here.
                    if (kolumnaWartoscTyp.Length == 3)
                        komenda.Parameters.Add(kolumnaWartoscTyp[0], PgSqlType.Date).Value =
                            DateTime.Parse(kolumnaWartoscTyp[1], dateInfo);
                }
                PgSqlTransaction tran = polaczenie.BeginTransaction();
                try
                {
                    // The count of changed rows is taken before commit. Zero means no user has
                    // this uzyt_id, and the method returns 'z' even though the commit succeeded.
                    int zmienione = komenda.ExecuteNonQuery();
                    tran.Commit();
                    if (zmienione == 0) return 'z';
                    return 'o';
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("AktualizujUzytkownika", "uzyt_id=" + uzyt_id.ToString(), ex);
                }
                return 'b';
            }
        }

        /// <summary>
        /// Usuwa uzytkownika
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <returns>True - ok, false - blad</returns>
        public bool UsunUzytkownika(int uzyt_id)
        {
            // Deletes the user's rights rows, then branch rows, then the user row, all between
            // BeginTransaction and Commit. The dependent rows go first, and on any error the
            // transaction is rolled back and false is returned.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = new PgSqlCommand();
                komenda.Connection = polaczenie;
                string updt = "delete from uzytkownik where uzyt_id=:uzytid";
                string updt_upr = "delete from u_uprawnienie_uzytkownik where uzyt_id=:uzytid";
                string updt_fil = "delete from uzyt_filia where uzyt_id=:uzytid";
                // One parameter serves all three statements; only CommandText changes between the
                // executions.
                komenda.Parameters.Add("uzytid", PgSqlType.Int).Value = uzyt_id;

                PgSqlTransaction tran = polaczenie.BeginTransaction();
                try
                {
                    komenda.CommandText = updt_upr;
                    komenda.ExecuteNonQuery();
                    komenda.CommandText = updt_fil;
                    komenda.ExecuteNonQuery();
                    komenda.CommandText = updt;
                    komenda.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("UsunUzytkownika", "uzyt_id=" + uzyt_id.ToString(), ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Zmiana hasła uzytkownika
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <param name="noweHaslo">nowe hasło uzytkownika</param>
        /// <returns>True - ok, false - blad</returns>
        public bool ZmienHasloUzytkownika(int uzyt_id, string noweHaslo)
        {
            // Runs a single update with no transaction and stores noweHaslo exactly as given. It
            // returns true even when no user has this id, because the affected-row count is not
            // checked.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = new PgSqlCommand("update uzytkownik set haslo = :haslo where uzyt_id = :uzid", polaczenie);
                komenda.Parameters.AddWithValue("uzid", uzyt_id);
                komenda.Parameters.AddWithValue("haslo", noweHaslo);
                try
                {
                    komenda.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("ZmienHasloUzytkownika", "uzyt_id=" + uzyt_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Zwraca dataset z dany uzytkownika
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <returns></returns>
        public DataTable ZwrocUzytkownika(int uzyt_id)
        {
            // Returns the user row joined with its mb_zalogowani session columns, if any. An
            // unknown id gives an empty table. No exception is caught, so query errors reach the
            // caller.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                var komenda = new PgSqlCommand(
                    @"select * from uzytkownik u left outer join MB_ZALOGOWANI log on  U.UZYT_ID = LOG.UZYT_ID
									where  u.uzyt_id = :uzid", polaczenie);
                komenda.Parameters.AddWithValue("uzid", uzyt_id);
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                adapter.Fill(zestaw);
                return zestaw.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca dataset ze słownikiem sprzedawców
        /// </summary>
        /// <returns></returns>
        public DataTable ZwrocSprzedawce()
        {
            // Lists users whose blokada_dostepu is 'N', with initcap applied to the names, ordered
            // by name.
            DataTable dt = new DataTable();
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string zapytanie = @"select uzyt_id,initcap(nazwisko_imie) nazwisko_imie from uzytkownik u
									where  u.blokada_dostepu = 'N' 
                                    order by nazwisko_imie";
                PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie);
                // The reader is opened outside the try, so a failure here reaches the caller. Only
                // errors during Load are logged.
                PgSqlDataReader r = komenda.ExecuteReader();
                try
                {
                    // With no rows, dt stays a table with no columns at all, not an empty table
                    // shaped like the query.
                    if (r.HasRows)
                        dt.Load(r);
                }
                catch (Exception ex)
                {
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("ZwrocSprzedawce", "Blad", ex);
                }
                return dt;
            }
        }

        /// <summary>
        /// W przypadku, gdy prefiks ma więcej niż 3 znaki zwraca null.
        /// </summary>
        public string[] DajProductManagerow(string prefiks)
        {
            // A prefix longer than three characters gives null instead of an empty array. A null
            // prefix throws on Length.
            if (prefiks.Length > 3)
            {
                return null;
            }

            // Groups the articles with this PREFIKS by manager and appends each manager's article
            // count to the name; a manager with 15 such articles gets "<name>(15)".
            const string zapytanie =
                @"SELECT DISTINCT MANAGER_UZYT_ID, U.NAZWISKO_IMIE || '(' || count(*) || ')' AS NAZWISKO_IMIE
                            FROM ARTYKUL A, UZYTKOWNIK U
                            WHERE PREFIKS = :PREFIKS
                            AND A.MANAGER_UZYT_ID = U.UZYT_ID
                            GROUP BY MANAGER_UZYT_ID, U.NAZWISKO_IMIE";

            var lista = new List<string>();
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie);
                komenda.Parameters.AddWithValue("PREFIKS", prefiks);
                PgSqlDataReader czytnik = komenda.ExecuteReader();

                while (czytnik.Read())
                {
                    int uzytId = 0;
                    string nazwiskoImie = string.Empty;

                    // Columns are read by name, and NULL values keep the defaults 0 and the empty
                    // string.
                    object daneTemp = czytnik.GetValue(czytnik.GetOrdinal("MANAGER_UZYT_ID"));
                    if (daneTemp != DBNull.Value)
                    {
                        uzytId = Convert.ToInt32(daneTemp);
                    }

                    daneTemp = czytnik.GetValue(czytnik.GetOrdinal("NAZWISKO_IMIE"));
                    if (daneTemp != DBNull.Value)
                    {
                        nazwiskoImie = Convert.ToString(daneTemp);
                    }

                    // Rows without a positive manager id are skipped. Each kept row becomes
                    // "uzyt_id|name(count)".
                    if (uzytId > 0)
                    {
                        lista.Add(uzytId + "|" + nazwiskoImie);
                    }
                }
                czytnik.Close();
            }
            return lista.ToArray();
        }
        #endregion Uzytkownicy

        #region Filie

        /// <summary>
        /// Zwraca dataset z wszystkimi filiami znalezionymi dla danego uzytkownika
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        public DataTable ZwrocFilieDlaUzytkownika(int uzyt_id, bool admin)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlDataAdapter adapter;
                // Administrators get every branch with uprawnienie fixed to 'F'. Other users get
                // only their uzyt_filia rows along with the stored permission.
                if (admin)
                {
                    adapter = new PgSqlDataAdapter("select f.*, 'F' as uprawnienie from s_filia f",
                        polaczenie);
                }
                else
                {
                    // With the right outer join, a uzyt_filia row whose branch is missing from
                    // s_filia still comes back, with NULL branch columns.
                    adapter = new PgSqlDataAdapter(@"select f.*, uprawnienie from s_filia f right outer join uzyt_filia u on f.filia_id=u.filia_id
															where u.uzyt_id=" + uzyt_id.ToString(), polaczenie);
                }
                DataSet zestaw = new DataSet();
                adapter.Fill(zestaw);
                return zestaw.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca dataset z wszystkimi filiami
        /// </summary>
        public DataTable ZwrocWszystkieFilie()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Returns every branch with the same fixed 'F' permission the admin path in
                // ZwrocFilieDlaUzytkownika uses.
                PgSqlDataAdapter adapter = new PgSqlDataAdapter("select s.*, 'F' as uprawnienie from s_filia s", polaczenie);
                DataSet zestaw = new DataSet();
                adapter.Fill(zestaw);
                return zestaw.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca ilość magazynów przypisanych do filii
        /// </summary>
        /// <param name="filiaID"></param>
        /// <returns></returns>
        public int ZwrocIloscMagazynowZFilii(int filiaID)
        {
            // Counts the warehouses that have this filia_id by loading their names and counting
            // the rows. No rows gives 0.
            int ilosc = 0;
            DataSet zestaw = new DataSet();
            using (var polaczenie = GetConnectionPostG())
            {
                PgSqlDataAdapter adapter =
                    new PgSqlDataAdapter("select m.nazwa from s_magazyn m where filia_id = " + filiaID.ToString(),
                        polaczenie);
                adapter.Fill(zestaw);
            }
            if (zestaw.Tables[0] != null)
            {
                foreach (DataRow wiersz in zestaw.Tables[0].Rows)
                {
                    ilosc++;
                }
            }
            return ilosc;
        }

        /// <summary>
        /// Czy oddzial jest komisem
        /// </summary>
        public bool CzyFiliaKomis(string fiks, string cyvedor, out string nazwaFilii, out int nrMagazynu, out int filiaID)
        {
            // The numeric outs are set up front, so they hold 0 and -1 whenever false is returned.
            nrMagazynu = 0;
            filiaID = -1;

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // A branch matches only if it has a main warehouse (glowny_dla_filii 'T'), a
                // dostawca_online row with these exact fiks and cyvedor values, and komis 'T'.
                // Null arguments are bound as empty strings.
                string zapytanie = @"select s.nazwa||' '||s.skrot as nazwa, m.nr_magazynu, s.filia_id 
									from mbiz.s_filia s 
									join mbiz.s_magazyn m on s.filia_id = m.filia_id and m.glowny_dla_filii = 'T' 
									join dostawca_online d on d.filia_id = s.filia_id
								where d.k_fiks = :fiks
									and d.k_cyvedor = :cyvedor
									and komis='T'";

                DataSet zestaw = new DataSet();
                PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie);
                komenda.Parameters.AddWithValue("fiks", fiks ?? string.Empty);
                komenda.Parameters.AddWithValue("cyvedor", cyvedor ?? string.Empty);
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                adapter.Fill(zestaw);
                nazwaFilii = "";
                if (zestaw.Tables[0].Rows.Count == 0) return false;
                // When several rows match, only the first one returned fills the outs.
                nazwaFilii = zestaw.Tables[0].Rows[0]["nazwa"].ToString();
                nrMagazynu = zestaw.Tables[0].Rows[0]["nr_magazynu"].ToInt();
                filiaID = zestaw.Tables[0].Rows[0]["filia_id"].ToInt();
                return true;
            }
        }

        /// <summary>
        /// Zapisuje filie dla uzytkownika
        /// </summary>
        /// <param name="lista">id|uprawnienie</param>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <param name="domyslna_id">domyslna filia</param>
        /// <returns></returns>
        public bool ZapiszFilieDlaUzytkownika(string[] lista, int uzyt_id, int domyslna_id)
        {
            // Replaces the user's whole branch list: deletes every uzyt_filia row, inserts one row
            // per entry, then sets the default branch. All of it runs in one transaction, and any
            // error rolls everything back and returns false.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlTransaction tran = polaczenie.BeginTransaction();
                try
                {
                    PgSqlCommand komenda = new PgSqlCommand("delete from uzyt_filia where uzyt_id=" + uzyt_id.ToString(), polaczenie);
                    komenda.ExecuteNonQuery();
                    komenda = new PgSqlCommand(@"insert into uzyt_filia(uzyt_id, filia_id, uprawnienie)
												values (:uzid, :fid, :upr)",
                        polaczenie);
                    komenda.Parameters.AddWithValue("uzid", uzyt_id);
                    // The branch id and permission parameters are created once and only their
                    // values change on each pass, so one command serves every entry.
                    komenda.Parameters.Add("fid", PgSqlType.Int);
                    komenda.Parameters.Add("upr", PgSqlType.Char);
                    foreach (var filia in lista)
                    {
                        // Each entry is "filia_id|uprawnienie"; "3|F" inserts branch 3 with F. A
                        // non-numeric id throws, and the catch below rolls back.
                        string[] tmp = filia.Split('|');
                        int id = int.Parse(tmp[0]);
                        komenda.Parameters["fid"].Value = id;
                        komenda.Parameters["upr"].Value = tmp[1];
                        komenda.ExecuteNonQuery();
                    }
                    // The default branch is written even when the list is empty, and the method
                    // does not check that it appears in the list.
                    komenda = new PgSqlCommand("update uzytkownik set filia_id=:fid where uzyt_id=:uzid", polaczenie);
                    komenda.Parameters.AddWithValue("fid", domyslna_id);
                    komenda.Parameters.AddWithValue("uzid", uzyt_id);
                    komenda.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("ZapiszFilieDlaUzytkownika", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Zapisuje filie
        /// </summary>
        /// <param name="lista_insert">pola do zapisania</param>
        /// <param name="skrot">skrot</param>
        /// <returns>o - ok, s - istnieje juz filia o takim skrocie, b - blad</returns>
        public char ZapiszFilie(List<string> lista_insert, string skrot)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // A branch whose skrot matches exactly stops the save with 's'. A null skrot is
                // compared as an empty string.
                PgSqlCommand komenda = new PgSqlCommand("select 1 from s_filia where skrot=:skrot", polaczenie);
                komenda.Parameters.AddWithValue("skrot", skrot ?? string.Empty);
                if (komenda.ExecuteScalar() != null) return 's';
                komenda = new PgSqlCommand("select nextval('S_FILIA_filia_id_seq')", polaczenie);
                // The branch id comes from the sequence before the insert, so it can be bound as
                // :fid and used for the parent link below.
                int filia_id = int.Parse(komenda.ExecuteScalar().ToString());

                string zapytanie = "insert into s_filia(filia_id,";
                // Builds the column list the same way ZapiszUzytkownika does, checking each
                // "column|value|type" entry with SprawdzSQLInjection first.
                foreach (string filia in lista_insert)
                {
                    SprawdzSQLInjection(filia);
                    string[] pol = filia.Split('|');

                    zapytanie += pol[0] + ",";
                }
                zapytanie = zapytanie.Substring(0, zapytanie.Length - 1);
                zapytanie += ") values (:fid,";
                var aktuImportujCzesci = false;
                int? filiaIdNadrzedna = null;
                var parametryWartosci = new List<PgSqlParameter>();
                foreach (string filia in lista_insert)
                {
                    string[] pol = filia.Split('|');
                    // Any entry containing the text "centrala|T" marks the new branch as the head
                    // branch. After the insert, every other branch is then reset to 'N', so at
                    // most one stays marked.
                    if (filia.IndexOf("centrala|T") != -1)
                    {
                        aktuImportujCzesci = true;
                    }
                    // Only types s, c, f and i get value placeholders here; this method has no
                    // date handling.
                    if (pol[2] == "s" || pol[2] == "c" || pol[2] == "f" || pol[2] == "i")
                    {
                        string nazwaParametru = "wartosc" + parametryWartosci.Count.ToString();
                        zapytanie += ":" + nazwaParametru + ",";
                        parametryWartosci.Add(UtworzParametrWartosci(nazwaParametru, pol[1], pol[2]));
                    }
                    // Any entry containing "filia_id_nadrzedna" supplies the parent branch id from
                    // its value part. That id is linked after the insert.
                    if (filia.IndexOf("filia_id_nadrzedna") != -1)
                    {
                        filiaIdNadrzedna = pol[1].ToInt();
                    }
                }
                zapytanie = zapytanie.Substring(0, zapytanie.Length - 1);
                zapytanie += ")";
                komenda = new PgSqlCommand(zapytanie, polaczenie);
                komenda.Parameters.Add("fid", PgSqlType.Int).Value = filia_id;
                foreach (PgSqlParameter parametr in parametryWartosci)
                {
                    komenda.Parameters.Add(parametr);
                }
                // The insert, the head-branch reset and the parent link share one transaction. On
                // an exception the error is logged, the transaction is disposed without Commit,
                // and 'b' is returned.
                using (var tran = polaczenie.BeginTransaction())
                {
                    try
                    {
                        komenda.ExecuteNonQuery();
                        if (aktuImportujCzesci)
                        {
                            komenda = new PgSqlCommand("update s_filia set centrala='N' where filia_id <> " + filia_id.ToString(), polaczenie);
                            komenda.ExecuteNonQuery();
                        }

                        if (filiaIdNadrzedna != null)
                        {
                            // AktualizujFilieNadrzedne runs on this same connection, inside the
                            // open transaction, and a parent id of 0 deletes the link instead of
                            // writing one.
                            AktualizujFilieNadrzedne(polaczenie, filia_id, filiaIdNadrzedna.Value);
                        }

                        tran.Commit();
                        return 'o';
                    }
                    catch (Exception ex)
                    {
                        SVLog bledy = new SVLog();
                        bledy.ZapiszBlad("ZapiszFilie", "", ex);
                    }
                }
                return 'b';
            }
        }

        /// <summary>
        /// Uaktualnia filie
        /// </summary>
        /// <param name="filia_id">id filii</param>
        /// <param name="lista_update">pola i wartosci do uaktualnienia</param>
        /// <param name="skrot">skrot</param>
        /// <returns>o - ok, s - istnieje juz filia o takim skrocie, b - blad</returns>
        public char AktualizujFilie(int filia_id, List<string> lista_update, string skrot)
        {
            // An empty update list returns 'o' without opening a connection.
            if (lista_update.Count == 0) return 'o';
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The skrot check skips this branch's own row, so keeping the same skrot does not
                // give 's'.
                PgSqlCommand komenda = new PgSqlCommand(string.Format("select 1 from s_filia where skrot=:skrot AND filia_id <> {0}", filia_id), polaczenie);
                komenda.Parameters.AddWithValue("skrot", skrot ?? string.Empty);
                if (komenda.ExecuteScalar() != null) return 's';

                var centrala = false;
                string zapytanie = "update s_filia set ";
                // In this method the first part of each entry is a complete SQL assignment, such
                // as "centrala='T'" or "filia_id_nadrzedna=5". It goes into the statement verbatim
                // after the SprawdzSQLInjection call.
                foreach (string filia in lista_update)
                {
                    SprawdzSQLInjection(filia);
                    if (filia.IndexOf("centrala='T'") != -1)
                    {
                        centrala = true;
                    }
                    string[] pol = filia.Split('|');
                    // The parent link is written right away, while the statement is still being
                    // built, before the transaction below begins. "filia_id_nadrzedna=NULL" gives
                    // 0, which deletes the link; "filia_id_nadrzedna=5" upserts parent 5.
                    if (filia.IndexOf("filia_id_nadrzedna") != -1)
                    {
                        var szczegolyPola = pol[0].Split('=');
                        var wartoscWBazie = 0;
                        if (szczegolyPola[1].Trim() != "NULL")
                        {
                            wartoscWBazie = szczegolyPola[1].ToInt();
                        }

                        AktualizujFilieNadrzedne(polaczenie, filia_id, wartoscWBazie);
                    }
                    zapytanie += pol[0] + ",";
                }

                // The trailing comma is removed only if there is one, and then the WHERE clause
                // for this branch is appended.
                if (zapytanie[zapytanie.Length - 1] == ',')
                    zapytanie = zapytanie.Substring(0, zapytanie.Length - 1);
                zapytanie = zapytanie + " where filia_id=" + filia_id.ToString();
                komenda = new PgSqlCommand(zapytanie, polaczenie);
                using (var tran = polaczenie.BeginTransaction())
                {
                    try
                    {
                        komenda.ExecuteNonQuery();
                        // When an entry set centrala='T', every other branch is reset to 'N' in
                        // the same transaction, so this one stays the only head branch.
                        if (centrala)
                        {
                            komenda = new PgSqlCommand("update s_filia set centrala='N' where filia_id <> " + filia_id.ToString(), polaczenie);
                            komenda.ExecuteNonQuery();
                        }
                        tran.Commit();
                        return 'o';
                    }
                    catch (Exception ex)
                    {
                        SVLog bledy = new SVLog();
                        bledy.ZapiszBlad("AktualizujFilie", "filia_id=" + filia_id.ToString(), ex);
                    }
                }
                return 'b';
            }
        }

        /// <summary>
        /// Chooses the SQL type from the type code. "s" and "c" bind the raw text. For "f" a
        /// decimal comma becomes a dot, so "1,5" is 1.5; "i" is parsed as it is. A parsed number
        /// binds as Numeric, any casing of "null" binds as Numeric DBNull, and any other text binds
        /// as VarChar.
        /// </summary>
        private static PgSqlParameter UtworzParametrWartosci(string nazwa, string wartosc, string typ)
        {
            if (typ == "s" || typ == "c")
                return new PgSqlParameter(nazwa, PgSqlType.VarChar) { Value = wartosc };
            string liczba = typ == "f" ? wartosc.Replace(',', '.') : wartosc;
            decimal wynik;
            // NumberStyles.Float with the invariant culture accepts a sign, a dot, an exponent and
            // surrounding spaces, but no thousands separators. "42" becomes 42m, while "1 000"
            // fails and falls through to VarChar.
            if (decimal.TryParse(liczba, NumberStyles.Float, CultureInfo.InvariantCulture, out wynik))
                return new PgSqlParameter(nazwa, PgSqlType.Numeric) { Value = wynik };
            if (liczba.Trim().Equals("null", StringComparison.OrdinalIgnoreCase))
                return new PgSqlParameter(nazwa, PgSqlType.Numeric) { Value = DBNull.Value };
            return new PgSqlParameter(nazwa, PgSqlType.VarChar) { Value = liczba };
        }

        /// <summary>
        /// Runs on the caller's connection and inside any transaction open on it. A parent id of 0
        /// means "no parent" and deletes the branch's link row; any other value upserts the link.
        /// </summary>
        private void AktualizujFilieNadrzedne(PgSqlConnection polaczenie, int filiaId, int filiaIdNadrzedna)
        {
            if (filiaIdNadrzedna == 0)
            {
                const string zapytanie = "delete from filia_kontrahent_tech where filia_id = :filiaId";
                using (PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie))
                {
                    komenda.Parameters.Add("filiaId", filiaId);
                    komenda.ExecuteNonQuery();
                }
                return;
            }

            // ON CONFLICT (filia_id) only works if filia_id has a unique index or constraint, and
            // it allows at most one link row per branch. On conflict only the parent changes, so
            // an existing kontr_id is kept.
            const string zapytanieUp = @"insert into filia_kontrahent_tech(filia_id_nadrzedna, filia_id)
					values(:filiaIdNadrzedna, :filiaId)
						ON CONFLICT (filia_id) DO UPDATE SET
							filia_id_nadrzedna = EXCLUDED.filia_id_nadrzedna";

            using (PgSqlCommand komenda = new PgSqlCommand(zapytanieUp, polaczenie))
            {
                komenda.Parameters.Add("filiaIdNadrzedna", filiaIdNadrzedna);
                komenda.Parameters.Add("filiaId", filiaId);
                komenda.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Usuwa filie 
        /// </summary>
        /// <param name="filia_id">id filii</param>
        public void UsunFilie(int filia_id)
        {
            // Deletes only the s_filia row, with no transaction and no error handling, so any
            // database error reaches the caller.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = new PgSqlCommand("delete from s_filia where filia_id=" + filia_id.ToString(), polaczenie);
                komenda.ExecuteNonQuery();
            }
        }

        #endregion Filie

        #region Zalogowani
        /// <summary>
        /// Zapisuje zdarzenie logowania do tabeli oraz sprawdza czy nikt inny nie logowal sie z tego terminala
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <param name="uzytkownik">uzytkownik</param>
        /// <param name="nazwaKomp">nazwa komputera</param>
        /// <param name="guid">identyfikator programu</param>
        /// <returns>W przypadku powodzenia zwraca dataset z danymi osoby, ktora zalogowala sie z tego terminala ostatnio</returns>
        public DataTable ZapiszSprawdzLogowanieUzytkownika(int uzyt_id, string uzytkownik, string nazwaKomp, string guid)
        {
            // Returns null if the user has no session row yet (one is then inserted) or already
            // has one from this same computer name. If the existing session comes from another
            // computer, that session row is returned. The per-user lookup means a second login
            // elsewhere is detected.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                var komenda = new PgSqlCommand("select * from mb_zalogowani where uzyt_id = :uzyt_id", polaczenie);
                komenda.Parameters.AddWithValue("uzyt_id", uzyt_id);
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                adapter.Fill(zestaw);
                if (zestaw.Tables[0].Rows.Count != 0)
                {
                    // The computer names are compared exactly and case-sensitively; a match counts
                    // as the same workstation logging in again and gives null.
                    if (zestaw.Tables[0].Rows[0]["pc"].ToString() == nazwaKomp)
                    {
                        return null;
                    }
                    return zestaw.Tables[0];
                }
                try
                {
                    string insert =
                        "insert into mb_zalogowani (uzyt_id,uzytkownik,pc,guid) values (:uzyt_id,:uzytkownik,:pc,:guid)";
                    // The uzyt_id parameter bound for the select is reused, and only the other
                    // three values are added for the insert.
                    komenda.CommandText = insert;
                    komenda.Parameters.AddWithValue("uzytkownik", uzytkownik);
                    komenda.Parameters.AddWithValue("guid", guid);
                    komenda.Parameters.AddWithValue("pc", nazwaKomp);
                    // Insert errors are swallowed, so the caller still gets null and cannot tell a
                    // failed insert from a successful one.
                    komenda.ExecuteNonQuery();
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Usuwa zdarzenie z tabeli zalogowanych uzytkownikow
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        public void UsunLogowanieUzytkownika(int uzyt_id)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                // The session row is removed first, so a later CzyUzytkownikUbity call for this
                // user returns true.
                PgSqlCommand komenda = new PgSqlCommand("delete from mb_zalogowani where uzyt_id = " + uzyt_id.ToString(), polaczenie);
                komenda.ExecuteNonQuery();

                // Descending idlog order makes ExecuteScalar pick the newest log entry that has no
                // logout time. Only that one entry gets closed.
                var zapytanieWyboru = "select idlog from mblog where uzyt_id=:uzytid and data_wylogowania is null order by idlog desc";
                using (var komendaWyboru = new PgSqlCommand(zapytanieWyboru, polaczenie))
                {
                    komendaWyboru.Parameters.AddWithValue("uzytid", uzyt_id);
                    var komendaAktu = new PgSqlCommand("update mblog set data_wylogowania=current_timestamp where idlog=:idlog", polaczenie);
                    komendaAktu.Parameters.Add("idlog", PgSqlType.Int);

                    // ExecuteScalar gives null when the user has no open log entry, and the update
                    // is then skipped.
                    object idLog = komendaWyboru.ExecuteScalar();
                    if (idLog.IsNotEmpty())
                    {
                        komendaAktu.Parameters["idlog"].Value = idLog;
                        komendaAktu.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Zwraca dataset z uzytkownikami zablokowanymi (zamknietym sesjy)
        /// </summary>
        public DataTable ZaladujZablokowanychUzytkownikow()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet zestaw = new DataSet();
                // Returns every session row in mb_zalogowani, unfiltered.
                PgSqlDataAdapter adapter = new PgSqlDataAdapter("select * from mb_zalogowani", polaczenie);
                adapter.Fill(zestaw);
                return zestaw.Tables[0];
            }
        }

        /// <summary>
        /// Sprawdza czy obsluguje jakiekolwiek dane kontrahentow
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <returns>true - jest opiekunem jakichkolwiek kontrahentow, false - nie jest</returns>
        public bool SprawdzObslugeKontrahetow(int uzyt_id)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Returns true when at least one kontrahent has this user as nr_obslugi;
                // ExecuteScalar returns null when there is none.
                PgSqlCommand komenda = new PgSqlCommand("select 1 from kontrahent where nr_obslugi=" + uzyt_id.ToString(), polaczenie);
                if (komenda.ExecuteScalar() == null) return false;
                return true;
            }
        }

        /// <summary>
        /// Sprawdza czy obsluguje jakiekolwiek dane artykulow
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <returns>true - jest opiekunem jakichkolwiek artykulow, false - nie jest</returns>
        public bool SprawdzObslugeArtykulow(int uzyt_id)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Returns true when at least one article has this user as manager_uzyt_id.
                PgSqlCommand komenda = new PgSqlCommand("select 1 from artykul where manager_uzyt_id=" + uzyt_id.ToString(), polaczenie);
                if (komenda.ExecuteScalar() == null) return false;
                return true;
            }
        }

        /// <summary>
        /// Sprawdza ile osob zalogowanych jest do bazy mozliwych do rozlaczenia
        /// </summary>
        /// <returns>Ilosc uzytkownikow, ktorych mozna rozlaczyc</returns>
        public int PoliczZalogowanychUzytkownikow()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // count(uzyt_id) counts the non-null ids and always returns one row, so an empty
                // table gives 0.
                return Convert.ToInt32(new PgSqlCommand("select count(uzyt_id) from mb_zalogowani", polaczenie).ExecuteScalar());
            }
        }

        /// <summary>
        /// Sprawdza czy uzytkownik jest ubity
        /// </summary>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <param name="guid">identyfikator programu</param>
        /// <returns>True - ubity, false - wszystko ok</returns>
        public bool CzyUzytkownikUbity(int uzyt_id, string guid)
        {
            // Returns false while a session row exists with both this user id and this guid. It
            // returns true once the row is gone, for example after UsunLogowanieUzytkownika, or
            // when the user's row carries a different guid.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand komenda = new PgSqlCommand("select * from mb_zalogowani where uzyt_id = :uzyt_id and guid = :guid", polaczenie);
                komenda.Parameters.AddWithValue("uzyt_id", uzyt_id);
                komenda.Parameters.AddWithValue("guid", guid);
                using (PgSqlDataReader czytnik = komenda.ExecuteReader())
                {
                    if (czytnik.HasRows) return false;
                    return true;
                }
            }
        }
        #endregion Zalogowani

        /// <summary>
        /// Kopiuje uprawnienia jednego pracownika DO drugiego
        /// </summary>
        /// <param name="uzyt_id_z">uzyt_id pracownika, z którego kopiujemy uprawnienia</param>
        /// <param name="uzyt_id_do">uzyt_id pracownika, do którego kopiujemy uprawnienia</param>
        /// <param name="filiaIdZ">filia_id, z której kopiujemy uprawnienia</param>
        /// <param name="filiaIdDo">filia_id, do której kopiujemy uprawnienia</param>
        /// <returns></returns>
        public bool KopiujUprawnienia(int uzyt_id_z, int uzyt_id_do, int filiaIdZ, int filiaIdDo)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // All four steps share one transaction. Any exception rolls back every one of
                // them, is logged, and gives false.
                PgSqlTransaction transakcja = polaczenie.BeginTransaction();
                try
                {
                    // Clears the target user's rights in the target branch first, so the copy
                    // replaces them instead of adding to them.
                    PgSqlCommand komenda =
                        new PgSqlCommand(
                            "delete from u_uprawnienie_uzytkownik where uzyt_id= :uzytId and filia_id=:filiaId", polaczenie);
                    komenda.Parameters.AddWithValue("uzytId", uzyt_id_do);
                    komenda.Parameters.AddWithValue("filiaId", filiaIdDo);
                    komenda.ExecuteNonQuery();
                    // Gives the target user the source user's permission value for the source
                    // branch, but only in the target branch and only if the target has no
                    // uzyt_filia row there yet.
                    komenda =
                        new PgSqlCommand(
                            "insert into uzyt_filia(uzyt_id, filia_id, uprawnienie) select " +
                            string.Format("{0},{1}", uzyt_id_do, filiaIdDo) + @", uprawnienie
										from uzyt_filia where uzyt_id= :uzytIdZ and filia_id = :filiaIdZ and not exists (select 1 from uzyt_filia where uzyt_id=:uzytIdDo and filia_id =:filiaIdDo)",
                            polaczenie);
                    komenda.Parameters.AddWithValue("uzytIdZ", uzyt_id_z);
                    komenda.Parameters.AddWithValue("filiaIdZ", filiaIdZ);
                    komenda.Parameters.AddWithValue("uzytIdDo", uzyt_id_do);
                    komenda.Parameters.AddWithValue("filiaIdDo", filiaIdDo);
                    komenda.ExecuteNonQuery();
                    // Copies every nr_uprawnienia row; source (3, branch 1, r) becomes target (8,
                    // branch 2, r), for example.
                    komenda =
                        new PgSqlCommand(
                            "insert into u_uprawnienie_uzytkownik(uzyt_id, filia_id, nr_uprawnienia) select " +
                            string.Format("{0},{1}", uzyt_id_do, filiaIdDo) +
                            ",nr_uprawnienia from u_uprawnienie_uzytkownik where uzyt_id= :uzytIdZ and filia_id = :filiaIdZ",
                            polaczenie);
                    komenda.Parameters.AddWithValue("uzytIdZ", uzyt_id_z);
                    komenda.Parameters.AddWithValue("filiaIdZ", filiaIdZ);
                    komenda.ExecuteNonQuery();
                    // Copies nr_profilu_uzyt and admin as a pair from the source user, and these
                    // apply to the whole user, not one branch. If the source user does not exist,
                    // the subquery returns no row and both columns are set to NULL.
                    komenda =
                        new PgSqlCommand(
                            "update uzytkownik set (nr_profilu_uzyt, admin)= (select nr_profilu_uzyt, admin " +
                            "from uzytkownik where uzyt_id=" + uzyt_id_z.ToString() + ") where uzyt_id=" +
                            uzyt_id_do.ToString(), polaczenie);
                    komenda.ExecuteNonQuery();
                    transakcja.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transakcja.Rollback();
                    SVLog bledy = new SVLog();
                    bledy.ZapiszBlad("KopiujUprawnienia", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Zwraca najwyższy numer wersji bazy danych
        /// </summary>
        public string ZwrocWersjeBazyDanych()
        {
            // Sorts by data_modyfikacji, not by the version value, so the most recently modified
            // row wins.
            const string zapytanie = @"SELECT ver FROM (SELECT ver FROM v$versions ORDER BY data_modyfikacji DESC ) g ";
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                using (PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie))
                {
                    using (PgSqlDataReader czytnik = komenda.ExecuteReader())
                    {
                        // An empty version table gives null.
                        if (!czytnik.Read())
                        {
                            return null;
                        }
                        return czytnik.GetString(0);
                    }
                }
            }
        }

        /// <summary>
        /// Generuje pełny kod kreskowy z id uzytkownika
        /// </summary>
        /// <param name="uzytId">id uzytkownika</param>
        public string GenerujKodKreskowy(int uzytId)
        {
            // The id is left-padded with zeros to 12 characters, and the value ZwrocSumeKontrolna
            // returns for that string is appended. Id 57 gives "000000000057" plus that value, and
            // callers prepend "UZ".
            var idUzyt = uzytId.ToString().PadLeft(12, '0');
            return string.Format("{0}{1}", idUzyt, ZwrocSumeKontrolna(idUzyt));
        }

        /// <summary>
        /// Zwraca pracowników magazynowych
        /// </summary>
        public string[] ZwrocPracownikowMagazynu(bool tylkoAktywni)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                var lista = new List<string>();
                // Only users that have a barcode are listed; with tylkoAktywni, only those whose
                // blokada_dostepu is 'N'. No order is set.
                var zapytanie = "select uzyt_id, nazwisko_imie, kod_kreskowy from uzytkownik WHERE kod_kreskowy IS NOT null";
                if (tylkoAktywni)
                {
                    zapytanie += " and blokada_dostepu = 'N' ";
                }
                using (var komenda = new PgSqlCommand(zapytanie, polaczenie))
                {
                    using (var czytnik = komenda.ExecuteReader())
                    {
                        while (czytnik.Read())
                        {
                            // Each entry is "kod_kreskowy|nazwisko_imie". The barcode, not
                            // uzyt_id, is the key, even though the id is selected.
                            lista.Add(string.Format("{0}|{1}", czytnik.GetString(2), czytnik.GetString(1)));
                        }
                        return lista.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Zwraca filie które przypisane są do kontrahenta technicznego
        /// </summary>
        /// <param name="filiaId">Id filii, do której przypisany jest identyfikator kontrahenta technicznego.</param>
        public List<DtoFiliaPodrzedna> ZwrocFiliePodrzedne(int filiaId)
        {
            var lista = new List<DtoFiliaPodrzedna>();
            // Returns the branches whose link row names filiaId as their parent.
            const string query = "SELECT filia_id, kontr_id from filia_kontrahent_tech where filia_id_nadrzedna =:filiaId";

            using (var polaczenie = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(query, polaczenie))
                {
                    cmd.Parameters.Add(":filiaId", filiaId);
                    using (var czytnik = cmd.ExecuteReader())
                    {
                        while (czytnik.Read())
                        {
                            var idFilii = czytnik.GetInt(0);
                            // A child branch without a technical contractor comes back with
                            // KontrahentTechniczny 0.
                            var idKontrahenta = czytnik.IsDBNull(1) ? 0 : czytnik.GetInt(1);
                            lista.Add(new DtoFiliaPodrzedna
                            {
                                FiliaId = idFilii,
                                FiliaIdNadrzedna = filiaId,
                                KontrahentTechniczny = idKontrahenta
                            });
                        }
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Przypisuje kotrahenta technicznego do filii.
        /// Najpierw trzeba założyć za pomocą formularza stworzyć filię podrzędną do filii nadrzędnej,
        /// za pomocą poniższej funkcji w nowoutworzoną filię importujemy kontrahenta technicznego 
        /// po tym trzeba jeszcze należy na nowym oddziale uzupełnić adresy magazynów do tego magazynu centralnego.
        /// </summary>
        /// <param name="filiaId">filia podrzędna</param>
        /// <param name="kontrId">identyfikator kotrahenta technicznego</param>
        public void PrzypiszKontrTechDoFilii(int filiaId, int kontrId)
        {
            // Only updates an existing link row, so it has no effect on a branch whose parent was
            // never set through ZapiszFilie or AktualizujFilie. No error is raised when no row is
            // updated.
            using (var polaczenie = GetConnectionPostG())
            {
                using (var komenda = new PgSqlCommand("update filia_kontrahent_tech set  kontr_id = :kontrId where filia_id = :filiaId", polaczenie))
                {
                    komenda.Parameters.Add("kontrId", kontrId);
                    komenda.Parameters.Add("filiaId", filiaId);
                    komenda.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Zwraca identyfikatory kontrahentów technicznych przypisanych do filii podrzędnych
        /// </summary>
        /// <returns></returns>
        public int[] ZwrocKontrahentowTechnicznych()
        {
            // Skips NULL kontr_id values, so the array holds only the branches that already have a
            // technical contractor assigned.
            var lista = new List<int>();

            const string query = "select kontr_id from filia_kontrahent_tech";
            using (var polaczenie = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(query, polaczenie))
                {
                    using (var czytnik = cmd.ExecuteReader())
                    {
                        while (czytnik.Read())
                        {
                            if (czytnik.IsDBNull(0)) continue;
                            var kontrId = czytnik.GetInt(0);
                            lista.Add(kontrId);
                        }
                    }
                }
            }

            return lista.ToArray();
        }

        /// <summary>
        /// Sprawdza czy filia posiada uzupełnionego kontrahenta technicznego 
        /// i filię nadrzędną z której można importować wartości tabeli parametrów.
        /// </summary>
        /// <param name="filiaId">Id filii podrzędnej (filii, która nie może mieć tabeli parametrów uzupełnionej samodzielnie)</param>
        /// <param name="filiaIdNadrzedna"></param>
        /// <param name="kontrIdTech">identyfikator kontrahenta technicznego</param>
        public bool ZwrocKontrIdTechFilii(int filiaId, out int filiaIdNadrzedna, out int kontrIdTech)
        {
            // Both outs stay 0 when false is returned.
            filiaIdNadrzedna = 0;
            kontrIdTech = 0;

            const string query = "select filia_id_nadrzedna, kontr_id from filia_kontrahent_tech where filia_id = :filiaId";

            using (var polaczenie = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(query, polaczenie))
                {
                    cmd.Parameters.Add("filiaId", filiaId);
                    using (var czytnik = cmd.ExecuteReader())
                    {
                        // True needs a link row for the branch with a non-NULL kontr_id; a row
                        // with only a parent set still gives false.
                        if (czytnik.Read() && !czytnik.IsDBNull(1))
                        {
                            filiaIdNadrzedna = czytnik.GetInt(0);
                            kontrIdTech = czytnik.GetInt(1);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sprawdza id filii w której ustawiono podany kotrahenta techniepicznego. Funkcja używana przy zapisie dokumentu
        /// fv w Enova;
        /// </summary>
        /// <param name="kontrId"></param>
        /// <param name="polaczenie"></param>
        /// <returns></returns>
        public int ZwrocFilieKontrahentaTechnicznego(int kontrId, PgSqlConnection polaczenie)
        {
            // Uses and does not dispose the caller's connection, so the caller keeps ownership of
            // it and of any transaction open on it.
            const string query = "select filia_id from filia_kontrahent_tech where kontr_id = :kontrId";
            using (var cmd = new PgSqlCommand(query, polaczenie))
            {
                cmd.Parameters.Add("kontrId", kontrId);
                using (var czytnik = cmd.ExecuteReader())
                {
                    // Returns the branch from the first matching row, or -1 when no branch has
                    // this contractor.
                    if (czytnik.Read())
                    {
                        return czytnik.GetInt(0);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Zwraca link do ksef
        /// </summary>
        public string GetKSeFLink()
        {
            // Reads ksefapilink from the row with the highest ksef_version_id. Dapper's
            // QueryFirstOrDefault gives null when the table is empty.
            const string sqlStatement = @"SELECT 
                              ksefapilink
                            FROM ksef_version
                            WHERE ksef_version_id = 
                                    (SELECT MAX(ksef_version_id) FROM ksef_version)
                            ";
            using (var polaczenie = GetConnectionPostG())
            {
                return polaczenie.QueryFirstOrDefault<string>(sqlStatement);
            }
        }
    }
}
