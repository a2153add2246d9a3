/*
 * Reads and maintains permission data in PostgreSQL: the permission catalogue (u_s_uprawnienie),
 * user profiles (u_s_profil), profile-to-permission links, per-user per-branch override rows and
 * per-user prefixes. Every method opens its own connection through the inherited
 * GetConnectionPostG, except the internal overloads, which take an already open connection so that
 * many checks can share it. A user's effective codes are the profile's codes with the user's
 * branch-specific rows toggled on or off, and the admin flag bypasses the lookup entirely. The
 * dictionary methods return "number|text" strings that callers split on '|', and ZapiszUprawnienia
 * itself depends on that format. The save methods for profile links, user overrides and prefixes
 * run inside a transaction and return false on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Uprawnienia;
using Dapper;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Models;

namespace SelroTro.MotoDB
{
    public class SVUprawnienia : SVDBManager
    {
        /// <summary>
        /// Builds one "nr_uprawnienia|identyfikator [kod]" string per catalogue row, e.g. row (5,
        /// "A.B", "K") gives "5|A.B [K]". The rows come back in no defined order. ZapiszUprawnienia
        /// splits these strings to label history entries.
        /// </summary>
        public string[] ZwrocSlownikNumerNazwaUprawnienia()
        {
            List<string> lista = new List<string>();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlDataReader dr = new PgSqlCommand(@"SELECT nr_uprawnienia, identyfikator, kod FROM u_s_uprawnienie", conn).ExecuteReader())
                {
                    while (dr.Read())
                    {
                        lista.Add($"{dr.GetValue(0).ToString()}|{dr.GetValue(1)} [{dr.GetValue(2)}]");
                    }
                }
            }

            return lista.ToArray();
        }

        /// <summary>
        /// Returns "nr_uprawnienia|kod" pairs for every catalogue row. The pairs are unordered and
        /// unfiltered.
        /// </summary>
        public string[] ZwrocSlownikNrKodUprawnienia()
        {
            PgSqlConnection conn = GetConnectionPostG();

            List<string> lista = new List<string>();

            PgSqlDataReader dr = new PgSqlCommand("select nr_uprawnienia, kod from U_S_UPRAWNIENIE", conn).ExecuteReader();

            while (dr.Read())
            {
                lista.Add(dr[0].ToString() + "|" + dr[1].ToString());
            }
            dr.Close();
            conn.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Despite the name, reads profiles rather than permissions: each entry is
        /// "nr_profilu_uzyt|nazwa", sorted by profile name. ZapiszUprawnienia uses it to map a
        /// profile number to its name.
        /// </summary>
        public string[] ZwrocSlownikUprawnien()
        {
            PgSqlConnection conn = GetConnectionPostG();

            List<string> lista = new List<string>();

            PgSqlDataReader dr = new PgSqlCommand(@"select nr_profilu_uzyt,nazwa from U_S_PROFIL order by nazwa", conn).ExecuteReader();
            
            while(dr.Read())
            {
                lista.Add(dr[0].ToString() +"|"+ dr[1].ToString());
            }
            dr.Close();
            conn.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Lists catalogue entries numbered below 10000 whose identifier does not start with
        /// "Zwroty.", sorted by identifier.
        /// </summary>
        public Permission[] QueryPermissions()
        {
            var filterCondition = @" where nr_uprawnienia < 10000 and identyfikator not like 'Zwroty.%' ";

            return QueryPermissionsInternal(filterCondition);
        }

        /// <summary>
        /// Adds a case-insensitive substring match on opis or identyfikator to the default filter.
        /// Single quotes are doubled so the text stays inside its SQL literal; for example, O'Neil
        /// becomes O''Neil. A null or empty filter gives '%%', which matches every non-null value.
        /// Any % or _ in the filter still acts as a LIKE wildcard.
        /// </summary>
        public Permission[] QueryPermissions(string filtr)
        {
            var bezpiecznyFiltr = (filtr ?? string.Empty).Replace("'", "''");
            var filterCondition = $@"where nr_uprawnienia < 10000 
                        and identyfikator not like 'Zwroty.%' 
                        and (lower(opis) like lower('%{bezpiecznyFiltr}%') or lower(identyfikator) like lower('%{bezpiecznyFiltr}%'))";

            return QueryPermissionsInternal(filterCondition);
        }

        /// <summary>
        /// whereClause is pasted verbatim into the SQL, so callers must pass a complete clause,
        /// including the "where" keyword. The column aliases are the names Dapper uses to fill the
        /// Permission properties.
        /// </summary>
        private Permission[] QueryPermissionsInternal(string whereClause)
        {
            using (var conn = GetConnectionPostG())
            {
                return conn.Query<Permission>($@"select nr_uprawnienia as Number, opis as Description, 
                                  identyfikator as Identifier, kod as Code 
                           from u_s_uprawnienie 
                           {whereClause} 
                           order by identyfikator").ToArray();
            }
        }

        /// <summary>
        /// Combines two sources into one list, with profile links first. Rows from the profile are
        /// marked "P" with FiliaId 0. The user's own rows are marked "D" and carry their branch id.
        /// Nothing is merged or deduplicated, so one permission number can appear in both groups.
        /// </summary>
        public DcUprawnienie[] ZwrocListeUprawnien(int uzytId, int nrProfilu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                //uprawnienia profilu
                string sql = @"select nr_uprawnienia from U_UPRAWNIENIE_PROFIL where nr_profilu_uzyt = :nrprof";

                List<DcUprawnienie> lista = new List<DcUprawnienie>();

                using (var pgCmd = new PgSqlCommand(sql, conn))
                {
                    pgCmd.Parameters.AddWithValue("nrprof", nrProfilu);
                    using (PgSqlDataReader dr = pgCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(
                                new DcUprawnienie
                                {
                                    Rodzaj = "P",
                                    NrUprawnienia = PBExtensions.ToInt(dr[0]),
                                    FiliaId = 0
                                }
                            );
                        }
                    }
                }

                //wymuszone uprawnienia uzytkownika, aktywowane pod konkretna filie
                using (var pgCmd = new PgSqlCommand(@"select nr_uprawnienia, filia_id from U_UPRAWNIENIE_UZYTKOWNIK where uzyt_id = :uzytid", conn))
                {
                    pgCmd.Parameters.AddWithValue("uzytid", uzytId);
                    using (PgSqlDataReader dr = pgCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(
                                new DcUprawnienie
                                {
                                    Rodzaj = "D",
                                    NrUprawnienia = PBExtensions.ToInt(dr[0]),
                                    FiliaId = PBExtensions.ToInt(dr[1])
                                }
                            );
                        }
                    }
                }

                return lista.ToArray();
            }
        }

        /// <summary>
        /// Opens a connection only for the duration of this one check. To check many permissions at
        /// once, use the internal overload, which reuses a connection.
        /// </summary>
        public bool SprawdzUprawnienie(int uzyt_id, string kod, int filiaId)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return SprawdzUprawnienie(uzyt_id, kod, conn, filiaId);
            }
        }

        /// <summary>
        /// server side only - pozwala uniknac open+close w przypadku sprawdzania wielu uprawnien
        /// </summary>
        /// <param name="uzyt_id"></param>
        /// <param name="kod"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        internal bool SprawdzUprawnienie(int uzyt_id, string kod, PgSqlConnection conn, int filiaId)
        {
            // uzyt_id is an int, so it is concatenated straight into the SQL text instead of being
            // bound as a parameter.
            PgSqlDataReader dr = new PgSqlCommand("select nr_profilu_uzyt, admin from uzytkownik where uzyt_id=" + uzyt_id.ToString(), conn).ExecuteReader();

            int nr_profilu = 0;
            string admin = "N";
            // If no user row matches, the defaults stay in place: profile 0 and not admin. The
            // result then rests only on profile 0's links and the user's override rows.
            if (dr.Read())
            {
                // The profile number is read as a decimal and then cast to int, so the column must
                // hold a numeric value.
                nr_profilu = (int)dr.GetDecimal(0);
                admin = dr.GetString(1);
            }
            dr.Close();

            // A user whose admin flag is "T" passes every check, whatever the requested code and
            // branch.
            if (admin == "T")
            {
                return true;
            }

            // The lookup is an exact, case-sensitive match against the effective code list for
            // this branch.
            List<string> uprawnienia = new List<string>(
                ZwrocKodyUprawnien(uzyt_id, nr_profilu, conn, filiaId)
            );

            return uprawnienia.Contains(kod);
        }

        /// <summary>
        /// Wraps the connection-taking overload in its own short-lived connection.
        /// </summary>
        public string[] ZwrocKodyUprawnien(int uzytId, int nrProfilu, int filiaId)
        {
            using (var conn = GetConnectionPostG())
            {
                return ZwrocKodyUprawnien(uzytId, nrProfilu, conn, filiaId);
            }
        }

        /// <summary>
        /// Callers must pass an open connection, because each reader is closed before the next
        /// command runs on the same connection.
        /// </summary>
        internal string[] ZwrocKodyUprawnien(int uzytId, int nrProfilu, PgSqlConnection conn, int filiaId)
        {
            //uprawnienia profilu
            string sql = @"select kod from U_S_UPRAWNIENIE where nr_uprawnienia in (select nr_uprawnienia from U_UPRAWNIENIE_PROFIL where nr_profilu_uzyt = :nrprof)";

            List<string> lista = new List<string>();

            var pgCmd = new PgSqlCommand(sql, conn);
            pgCmd.Parameters.AddWithValue("nrprof", nrProfilu);

            var dr = pgCmd.ExecuteReader();
            while (dr.Read())
            {
                lista.Add(dr[0].ToString());
            }
            dr.Close();

            //wymuszane uprawnienia - inne podejście - z logowaniem filii uzytkownika
            var pgCmd2 = new PgSqlCommand(@"select kod from U_S_UPRAWNIENIE where nr_uprawnienia in (select nr_uprawnienia from U_UPRAWNIENIE_UZYTKOWNIK where uzyt_id = :uzytid and filia_id = :filiaId)", conn);
            pgCmd2.Parameters.AddWithValue("uzytid", uzytId);
            pgCmd2.Parameters.AddWithValue("filiaId", filiaId);
            var dr2 = pgCmd2.ExecuteReader();
            while (dr2.Read())
            {
                if (!lista.Contains(dr2[0].ToString()))
                {
                    lista.Add(dr2[0].ToString());
                }
                else
                {
                    lista.Remove(dr2[0].ToString());
                }
            }
            dr2.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Returns "filia_id|skrot" for each branch the user can see in which the code passes
        /// SprawdzUprawnienie. The branch list comes from SVUzytkownik, using the admin flag passed
        /// in. The check reads the user's profile and admin flag from the database, so the
        /// nrProfilu argument is not used here.
        /// </summary>
        public string[] ZwrocFilieZUprawnieniem(int uzytId, int nrProfilu, string kodUprawnienia, bool admin)
        {
            var uzytkownik = new SVUzytkownik();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                List<string> filieZeZdublowanymiRekordami = new List<string>();
                DataTable tblFilie = uzytkownik.ZwrocFilieDlaUzytkownika(uzytId, admin);
                for (int i = 0; i < tblFilie.Rows.Count; i++)
                {
                    DataRow r = tblFilie.Rows[i];

                    int nr_filii = Convert.ToInt32(r["filia_id"]);
                    string skrotFilii = r["skrot"].ToString();

                    // The check runs once per branch on the shared connection, and each call
                    // re-reads the user row and the code lists.
                    var sprUp = SprawdzUprawnienie(uzytId, kodUprawnienia, conn, nr_filii);
                    if (sprUp)
                    {
                        // dodawanie filii do listy
                        filieZeZdublowanymiRekordami.Add($"{nr_filii}|{skrotFilii}");
                    }
                }

                return filieZeZdublowanymiRekordami.ToArray();
            }
        }

        /// <summary>
        /// Gives the new profile the next number after the current maximum. For example, a maximum
        /// of 7 gives 8.
        /// </summary>
        public bool ZapiszProfilUprawnien(string nazwa)
        {
            var conn = GetConnectionPostG();
            try
            {
                // When the table is empty, max returns NULL. Its string form does not parse, so
                // nrProfilu stays 0 and the first profile gets number 1.
                var obj = new PgSqlCommand(@"select max(nr_profilu_uzyt) from u_s_profil", conn).ExecuteScalar();
                int nrProfilu = 0;
                int.TryParse(obj.ToString(), out nrProfilu);

                var dr = new PgSqlCommand("insert into u_s_profil (nr_profilu_uzyt,nazwa) values (:nrprof,:nazwa)", conn);
                dr.Parameters.AddWithValue("nrprof", nrProfilu + 1);
                dr.Parameters.AddWithValue("nazwa", nazwa);
                dr.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZapiszProfilUprawnien", "nazwa: " + nazwa, ex);
                return false;
            }
            finally
            {
                conn.Close();
            }


        }

        /// <summary>
        /// Renames a profile. A number that matches no row updates nothing and still returns true.
        /// </summary>
        public bool EdytujProfilUprawnien(int nr_profilu, string nazwa)
        {
            var conn = GetConnectionPostG();
            try
            {
                var dr = new PgSqlCommand("update u_s_profil set nazwa = :nazwa where nr_profilu_uzyt = :nrprof", conn);
                dr.Parameters.AddWithValue("nrprof", nr_profilu);
                dr.Parameters.AddWithValue("nazwa", nazwa);
                dr.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("EdytujProfilUprawnien", "nr profilu: " + nr_profilu.ToString() + ", nazwa: " + nazwa, ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Deletes the profile row and then its permission links. Both deletes reuse the single
        /// :nrprof parameter on one command object. Users who still point at that profile number
        /// are not changed here.
        /// </summary>
        public bool UsunProfilUprawnien(int nr_profilu)
        {
            var conn = GetConnectionPostG();
            try
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = conn;

                string sql = "delete from u_s_profil where nr_profilu_uzyt = :nrprof";
                string sql2 = "delete from u_uprawnienie_profil where nr_profilu_uzyt = :nrprof";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("nrprof", nr_profilu);

                cmd.ExecuteNonQuery();
                cmd.CommandText = sql2;

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunProfilUprawnien", "nr profilu: " + nr_profilu.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Applies added and removed permission numbers to one profile and writes history for the
        /// profile and for each of its users. The two lookup dictionaries are built before the try
        /// block. A non-numeric key, or a duplicate key raised by Dictionary.Add, therefore throws
        /// to the caller instead of returning false.
        /// </summary>
        public bool ZapiszUprawnienia(string[] listaDodanych, string[] listaUsunietych, int nrProfilu, int idZapisujacego)
        {
            Dictionary<int, string> dictUprawnienia = new Dictionary<int, string>();
            foreach (string dodaj in ZwrocSlownikUprawnien())
            {
                string[] element = dodaj.Split('|');
                dictUprawnienia.Add(int.Parse(element[0]), element[1]);
            }
            Dictionary<int, string> dictUprawnieniaNazwy = new Dictionary<int, string>();
            foreach (string dodaj in ZwrocSlownikNumerNazwaUprawnienia())
            {
                string[] element = dodaj.Split('|');
                dictUprawnieniaNazwy.Add(int.Parse(element[0]), element[1]);
            }
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();

            string sql = @"insert into u_uprawnienie_profil (nr_profilu_uzyt, nr_uprawnienia) values (:nrProf, :nrUp)";
            string sql2 = @"delete from u_uprawnienie_profil where nr_profilu_uzyt = :nrProf and nr_uprawnienia = :nrUp";
            string sql3 = @"delete from u_uprawnienie_uzytkownik where uzyt_id 
					in (select uzyt_id from uzytkownik where nr_profilu_uzyt = :nrProf) and nr_uprawnienia = :nrUp";
            string sql4 = @"select uzyt_id from uzytkownik where nr_profilu_uzyt = :nrProf";

            cmd.Parameters.AddWithValue("nrProf", nrProfilu);
            // nrUp is declared as an int parameter, but each loop assigns it the raw string from
            // the input list.
            cmd.Parameters.Add("nrUp", PgSqlType.Int);

            List<string> zmiany = new List<string>();

            // All the work in the try block runs in this transaction, and a failure anywhere rolls
            // it back. A lookup on a missing key in either dictionary also counts as a failure.
            PgSqlTransaction tra = conn.BeginTransaction();
            cmd.Connection = conn;
            try
            {
                cmd.CommandText = sql;
                foreach (string p in listaDodanych)
                {
                    cmd.Parameters["nrUp"].Value = p;
                    cmd.ExecuteNonQuery();
                    // History entries take the form "identyfikator [kod]=new|old". An added
                    // permission is recorded as =1|0 and a removed one as =0|1.
                    zmiany.Add($"{dictUprawnieniaNazwy[Convert.ToInt32(p)]}={"1"}|{"0"}");
                }
                cmd.CommandText = sql2;
                foreach (string p in listaUsunietych)
                {
                    cmd.Parameters["nrUp"].Value = p;
                    cmd.ExecuteNonQuery();
                    zmiany.Add($"{dictUprawnieniaNazwy[Convert.ToInt32(p)]}={"0"}|{"1"}");
                }
                // Deletes the matching user override rows for every user currently assigned to
                // this profile, so no user can re-toggle a permission the profile just changed.
                cmd.CommandText = sql3;
                foreach (string p in listaUsunietych)
                {
                    cmd.Parameters["nrUp"].Value = p;
                    cmd.ExecuteNonQuery();
                }
                foreach (string p in listaDodanych)
                {
                    cmd.Parameters["nrUp"].Value = p;
                    cmd.ExecuteNonQuery();
                }
                // Parameters are cleared and re-added because the select uses only :nrProf.
                cmd.CommandText = sql4;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("nrProf", nrProfilu);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Each user of the profile gets a history note naming the profile.
                            // dictUprawnienia is keyed by profile number, so a profile that was
                            // not in the dictionary throws here and triggers the rollback.
                            ZapiszHistorieZmianUzytkownika(Convert.ToInt32(reader.GetValue(0)), idZapisujacego, new List<string>() { $"Modyfikacja uprawnień profilu {dictUprawnienia[nrProfilu]}=-|-"});
                        }
                    }
                }

                SVHistoria hist = new SVHistoria();
                // The profile-level history is written on the same connection, before the commit.
                hist.ZapiszWHistorii(idZapisujacego, "U_UPRAWNIENIE_PROFIL", nrProfilu, zmiany, conn);

                tra.Commit();
                return true;
            }
            catch (Exception ex)
            {
                tra.Rollback();
                SVLog log = new SVLog();
                log.ZapiszBlad("ZapiszUprawnieniaProfilu", "nr profilu: " + nrProfilu.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Entries have the form "permission_branch"; for example, "12_3" means permission 12 on
        /// branch 3. All of the user's existing override rows are deleted first, inside the
        /// transaction. A failure partway through therefore restores the previous rows.
        /// </summary>
        public bool ZapiszUprawnieniaUzytkownika(string[] listaDodanych, string[] listaUsunietych, int uzytid)
        {
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();
            PgSqlTransaction tra = conn.BeginTransaction();
            cmd.Connection = conn;

            cmd.Parameters.AddWithValue("uzytid", uzytid);
            try
            {
                cmd.CommandText = "delete from u_uprawnienie_uzytkownik where uzyt_id = :uzytid";
                cmd.ExecuteNonQuery();

                // filiaId and nrUp are added only after the delete, because the delete statement
                // binds only :uzytid.
                cmd.Parameters.Add("filiaId", PgSqlType.Int);
                cmd.Parameters.Add("nrUp", PgSqlType.Int);

                cmd.CommandText = "insert into u_uprawnienie_uzytkownik (uzyt_id,nr_uprawnienia, filia_id) values (:uzytid,:nrUp, :filiaId)";

                foreach (string p in listaDodanych)
                {
                    // An entry without '_' leaves only one element, so dodaj[1] throws. That
                    // exception is caught and the whole save is rolled back.
                    string[] dodaj = p.Split('_');
                    string nrUp = dodaj[0];
                    string nrFilii = dodaj[1];
                    
                    cmd.Parameters["nrUp"].Value = nrUp;
                    cmd.Parameters["filiaId"].Value = nrFilii.ToInt();
                    cmd.ExecuteNonQuery();
                }
                foreach (string p in listaUsunietych)
                {
                    string[] usun = p.Split('_');
                    string nrUp = usun[0];
                    string nrFilii = usun[1];

                    cmd.Parameters["nrUp"].Value = nrUp;
                    cmd.Parameters["filiaId"].Value = nrFilii.ToInt();
                    cmd.ExecuteNonQuery();
                }

                tra.Commit();
                return true;
            }
            catch (Exception ex)
            {
                tra.Rollback();
                SVLog log = new SVLog();
                log.ZapiszBlad("ZapiszUprawnieniaUzytkownika", "uzyt_id: " + uzytid.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Removes every override row for the user, on all branches.
        /// </summary>
        public bool UsunUprawnieniaUzytkownika(int uzytId)
        {
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand(@"delete from u_uprawnienie_uzytkownik where uzyt_id = :uzid", conn);
            cmd.Parameters.AddWithValue("uzid", uzytId);
            try
            {
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunUprawnieniaUzytkownika", "uzyt_id: " + uzytId.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns the user's prefixes in no defined order.
        /// </summary>
        public string[] ZwrocUprawnieniaPrefiks(int uzytId)
        {
            PgSqlConnection conn = GetConnectionPostG();
 
            List<string> lista = new List<string>();

            string sql = @"select prefiks from U_PREFIKS_UZYTKOWNIK where uzyt_id = :uzid";
            var cmd = new PgSqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("uzid", uzytId);
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                lista.Add(dr[0].ToString());
            }
            dr.Close();
            conn.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Makes the stored prefixes match listaInsert. Prefixes that are stored but not requested
        /// are deleted, and requested ones that are not yet stored are inserted. The caller's list
        /// is modified: already-stored prefixes are removed from it. For example, stored {A,B} and
        /// requested {B,C} delete A, insert C and leave the caller's list as {C}.
        /// </summary>
        public bool ZapiszUprawnieniaPrefiks(int uzytId, List<string> listaInsert)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(@"select * from u_prefiks_uzytkownik where uzyt_id = :uzid", conn);
                cmd.Parameters.AddWithValue("uzid", uzytId);
                var dr = cmd.ExecuteReader();
                string listDelete = "";
                while (dr.Read())
                {
                    // Compares the first column of each row, as returned by select *, against the
                    // requested prefixes.
                    if (!listaInsert.Contains(dr[0].ToString()))
                    {
                        // Prefix values are quoted by hand, with single quotes doubled, because
                        // the IN list is built as SQL text rather than bound as parameters.
                        listDelete += "'" + dr[0].ToString().Replace("'", "''") + "',";
                    }
                    else
                    {
                        listaInsert.Remove(dr[0].ToString());
                    }
                }
                dr.Close();
                // Strips the trailing comma. An empty list is left empty, and the delete is then
                // skipped below.
                if (listDelete.Length != 0)
                {
                    listDelete = listDelete.Remove(listDelete.LastIndexOf(','));
                }

                string sql = @"delete from u_prefiks_uzytkownik where uzyt_id = :uzid and prefiks in (" + listDelete + ")";
                string sql2 = @"insert into u_prefiks_uzytkownik (uzyt_id,prefiks) values (:uzid,:pref)";

                // The transaction begins only after the reader is closed. Only the delete and the
                // inserts fall inside it.
                var tra = conn.BeginTransaction();
                try
                {
                    if (listDelete.Length != 0)
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }

                    cmd.CommandText = sql2;
                    // pref is added to the command that still holds :uzid, so each insert binds
                    // both parameters.
                    cmd.Parameters.Add("pref", PgSqlType.VarChar);

                    foreach (string p in listaInsert)
                    {
                        cmd.Parameters["pref"].Value = p;
                        cmd.ExecuteNonQuery();
                    }

                    tra.Commit();
                    return true;
                }
                catch
                {
                    tra.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Changes only the description and code; the identifier is left as it is. Exceptions go
        /// straight to the caller.
        /// </summary>
        public void AktualizujUprawnienia(int nrUprawnienia, string opisUprawnienia, string kod)
        {
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand("update u_s_uprawnienie set opis = :opis,kod = :kod where nr_uprawnienia = :nup", conn);
            cmd.Parameters.AddWithValue("opis", opisUprawnienia);
            cmd.Parameters.AddWithValue("nup", nrUprawnienia);
            cmd.Parameters.AddWithValue("kod", kod);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Adds a catalogue entry numbered one above the current maximum. For example, a maximum of
        /// 57 gives 58.
        /// </summary>
        public void ZapiszGrupeUprawnien(string ident, string opis, string kod)
        {
            PgSqlConnection conn = GetConnectionPostG();

            string sql = @"select max(nr_uprawnienia) from u_s_uprawnienie";
            PgSqlCommand cmd = new PgSqlCommand { Connection = conn, CommandText = sql };
            // The same command object runs first the max query and then the insert, with
            // parameters bound only after the scalar has been read.
            int maxNr = int.Parse(cmd.ExecuteScalar().ToString()) + 1;

            string sql1 = @"insert into u_s_uprawnienie (nr_uprawnienia,opis,identyfikator,kod) values (:nru,:opis,:ident,:kod)";

            cmd.Parameters.AddWithValue("nru", maxNr);
            cmd.Parameters.AddWithValue("opis", opis);
            cmd.Parameters.AddWithValue("ident", ident);
            cmd.Parameters.AddWithValue("kod", kod);
            
            cmd.CommandText = sql1;
            cmd.ExecuteNonQuery();

            conn.Close();
        }

        /// <summary>
        /// Removes only the catalogue row. Links in u_uprawnienie_profil and
        /// u_uprawnienie_uzytkownik are not touched here.
        /// </summary>
        public void UsunGrupeUprawnien(int nrUprawnienia)
        {
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand("delete from u_s_uprawnienie where nr_uprawnienia = :nup", conn);
            cmd.Parameters.AddWithValue("nup", nrUprawnienia);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        public bool ZapiszHistorieZmianUzytkownika(int idUzytkownika, int idZapisujacego, List<string> zmiany)
        {
            SVHistoria svHistoria = new SVHistoria();

            return svHistoria.ZapiszWHistorii(idZapisujacego, "U_UPRAWNIENIE_UZYTKOWNIK", idUzytkownika, zmiany);
        }

        /// <summary>
        /// Records profile permission changes under U_UPRAWNIENIE_PROFIL and the profile number. It
        /// uses the same table key that ZapiszUprawnienia uses.
        /// </summary>
        public bool ZapiszHistorieZmianGrupUprawnien(int idGrupy, int idZapisujacego, List<string> zmiany)
        {
            SVHistoria svHistoria = new SVHistoria();

            return svHistoria.ZapiszWHistorii(idZapisujacego, "U_UPRAWNIENIE_PROFIL", idGrupy, zmiany);
        }
    }
}
