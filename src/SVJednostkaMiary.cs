/*
 * Adds, edits and deletes rows of the s_jednostka_miary table, and each method gets its own
 * connection from GetConnectionPostG. Adding and editing run in a transaction. When the new flag
 * is "T", they first set domyslna to 'N' on every row. Failures are logged through SVLog and
 * reported as false rather than thrown.
 */
using System;
using System.Linq;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
  public class SVJednostkaMiary:SVDBManager
  {
    public Boolean ZapiszJM(string jm, string domyslna, string aktywna)
    {
      using (PgSqlConnection dbCon = GetConnectionPostG())
      {
        // Created empty so the catch block can always read CommandText, which then shows the last
        // statement assigned.
        PgSqlCommand com = new PgSqlCommand();
        // BeginTransaction follows the connection call at once, so the connection must already be
        // open.
        PgSqlTransaction tran = dbCon.BeginTransaction();
        try
        {
          com = new PgSqlCommand(@"select coalesce(max(NR_JEDNOSTKI_MIARY), 0) from s_jednostka_miary", dbCon);
          // MAX returns NULL on an empty table; COALESCE turns it into 0, so the first unit
          // gets number 1. Example: max 7 makes the new unit number 8.
          Int32 nrJm = Int32.Parse(com.ExecuteScalar().ToString());
          nrJm++;
          // Only the exact string "T" clears the other flags; "t" or any other value is stored
          // unchanged and leaves them alone.
          if (domyslna == "T")
          {
            com = new PgSqlCommand(@"update s_jednostka_miary set domyslna = 'N'", dbCon);
            com.ExecuteNonQuery();
          }
          com = new PgSqlCommand(@"insert into s_jednostka_miary
								  (nr_jednostki_miary,oznaczenie,domyslna, aktywna) 
							values(:nr,:oznaczenie,:domyslna,:aktywna)", dbCon);
          com.Parameters.AddWithValue("nr", nrJm);
          com.Parameters.AddWithValue("oznaczenie", jm);
          com.Parameters.AddWithValue("domyslna", domyslna);
          com.Parameters.AddWithValue("aktywna", aktywna);
          com.ExecuteNonQuery();
          tran.Commit();
          return true;
        }
        catch (Exception e)
        {
          // Any exception, including Int32.Parse failing, ends here: rollback, a log entry with
          // the unit and query, and false.
          tran.Rollback();
          SVLog blad = new SVLog();
          blad.ZapiszBlad("ZapiszJM", "jednostka = " + jm + ", query = " + com.CommandText, e);
          return false;
        }
      }
    }
    public Boolean EdytujJM(Int32 nrJm, string jm, string domyslna, string aktywna)
    {
      using (PgSqlConnection dbCon = GetConnectionPostG())
      {
        PgSqlCommand com = new PgSqlCommand();
        PgSqlTransaction tran = dbCon.BeginTransaction();
        try
        {
          if (domyslna == "T")
          {
            com = new PgSqlCommand(@"update s_jednostka_miary set domyslna = 'N'", dbCon);
            com.ExecuteNonQuery();
          }
          com = new PgSqlCommand(@"update s_jednostka_miary set 
										oznaczenie = :oznaczenie,
										domyslna = :domyslna,
										aktywna = :aktywna
								where nr_jednostki_miary = :nrJM", dbCon);
          com.Parameters.AddWithValue("nrJM", nrJm);
          com.Parameters.AddWithValue("oznaczenie", jm);
          com.Parameters.AddWithValue("domyslna", domyslna);
          com.Parameters.AddWithValue("aktywna", aktywna);
          // A number matching no row updates nothing, yet the method still commits and returns
          // true.
          com.ExecuteNonQuery();
          tran.Commit();
          return true;
        }
        catch (Exception e)
        {
          tran.Rollback();
          SVLog blad = new SVLog();
          blad.ZapiszBlad("EdytujJednostkeMiary", "nrJm = " + nrJm.ToString() + ",oznaczenie = " + jm + ", query = " + com.CommandText, e);
          return false;
        }
      }
    }
    public Boolean UsunJM(Int32 nrJm)
    {
      // There is no using block or transaction here; the finally block closes the connection on
      // both paths.
      PgSqlConnection dbCon = GetConnectionPostG();
      PgSqlCommand com = new PgSqlCommand(@"delete from s_jednostka_miary where nr_jednostki_miary = :nrJm", dbCon);
      com.Parameters.AddWithValue("nrJm", nrJm);
      try
      {
        com.ExecuteNonQuery();
        return true;
      }
      catch (Exception e)
      {
        SVLog blad = new SVLog();
        blad.ZapiszBlad("UsunJednostkeMiary", "nrJm = " + nrJm.ToString(), e);
        return false;
      }
      finally
      {
        dbCon.Close();
      }
    }

  }

}
