/*
 * Lists, adds, edits and deletes factors in table s_faktor. Reads return each row as one
 * pipe-joined string. Each write opens a fresh connection from the base class and runs one
 * statement. A database error in that statement is logged through SVLog and reported as false
 * rather than thrown. New factor numbers are the current maximum plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

using Devart.Data.PostgreSql;
using Devart.Common;

namespace SelroTro.MotoDB
{
    public class SVFaktor : SVDBManager
    {
        #region pobieranie
        public string[] ZwrocListeFaktor()
        {
            List<string> lista = new List<string>();
            PgSqlConnection conn = base.GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand(@"select nr_faktora,nazwa,uwagi,aktywny,zewnetrzny from s_faktor order by nazwa", conn);
            PgSqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                // Fields are joined in select order, nr_faktora|nazwa|uwagi|aktywny|zewnetrzny; a
                // null column gives an empty segment, so splitting on '|' yields five parts unless
                // a value itself contains '|'.
                lista.Add(rdr[0].ToString() + "|" + rdr[1].ToString() + "|" + rdr[2].ToString() + "|" + rdr[3].ToString() + "|" + rdr[4].ToString());
            }
            rdr.Close();
            conn.Close();
            return lista.ToArray();
        }
        #endregion pobieranie

        #region zapis
        public bool ZapiszFaktora(string nazwa, string uwagi, char aktywny, char zewnetrzny)
        {

            PgSqlConnection conn = base.GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = conn;
            // On an empty table max yields null, its text form fails to parse, nrFaktora stays 0
            // and the first factor gets 1; with a current maximum of 7 the new factor gets 8.
            string cmdtxt = @"select max(nr_faktora) from s_faktor";
            cmd.CommandText = cmdtxt;
            int nrFaktora = 0;
            int.TryParse(cmd.ExecuteScalar().ToString(), out nrFaktora);
            nrFaktora++;
            cmdtxt = @"insert into s_faktor
								  (nr_faktora, nazwa,uwagi,aktywny,zewnetrzny) 
							values(:nr,:nazwa,:uwagi,:akt,:zew)";
            // The parameters are added to the same command object that ran the max query and take
            // effect only once CommandText is switched to the insert below.
            cmd.Parameters.AddWithValue("nr", nrFaktora);
            cmd.Parameters.AddWithValue("nazwa", nazwa);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            cmd.Parameters.AddWithValue("akt", aktywny);
            cmd.Parameters.AddWithValue("zew", zewnetrzny);


            cmd.CommandText = cmdtxt;
            // Only the insert is inside this try; an exception from the max query above reaches
            // the caller instead of returning false.
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ebl)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZapiszFaktora", "nrFaktora = " + nrFaktora.ToString() + ",nazwa = " + nazwa, ebl);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }



        /// <summary>
        /// Matches by nr_faktora; when no row has that number the update changes nothing and still
        /// returns true.
        /// </summary>
        public bool EdytujFaktora(int nrFaktora, string nazwa, string uwagi, char aktywny, char zewnetrzny)
        {
            PgSqlConnection conn = base.GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand(@"update s_faktor set 
								nazwa = :nazwa,
								uwagi = :uwagi,
								aktywny = :akt,
								zewnetrzny = :zew
							where nr_faktora = :nrFak", conn);

            cmd.Parameters.AddWithValue("nrFak", nrFaktora);
            cmd.Parameters.AddWithValue("nazwa", nazwa);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            cmd.Parameters.AddWithValue("akt", aktywny);
            cmd.Parameters.AddWithValue("zew", zewnetrzny);

            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ebl)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("EdytujFaktora", "nrFaktora = " + nrFaktora.ToString() + ",nazwa = " + nazwa, ebl);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion zapis

        #region usuwanie
        /// <summary>
        /// Returns true even when no row matched; only a database error gives false, after it is
        /// logged.
        /// </summary>
        public bool UsunFaktora(int nrFaktora)
        {

            PgSqlConnection conn = base.GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand("delete from s_faktor where nr_faktora = :nrFak", conn);
            cmd.Parameters.AddWithValue("nrFak", nrFaktora);
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ebl)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunFaktora", "nrFaktora = " + nrFaktora.ToString(), ebl);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion usuwanie

    }
}
