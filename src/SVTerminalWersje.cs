/*
 * Manages terminal application versions and the log of which devices installed them, all stored in
 * PostgreSQL tables terminal_wersje and log_terminal_wersje. Each public method opens its own
 * connection through GetConnectionPostG, runs parameterised SQL and returns plain strings, ints or
 * booleans. Within terminal_wersje the flag zaktualizowano = 'N' marks a version as current and
 * 'T' marks it as superseded. Saving a current version demotes one earlier current version of the
 * same application. Devices check for a version they have not yet installed and then record the
 * result in the log.
 */
using Devart.Data.PostgreSql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Services;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Relies on the base class for connections; it keeps no state of its own between calls.
    /// </summary>
    public class SVTerminalWersje : SVDBManager
    {
		/// <summary>
		/// Passing true returns current ('N') versions, and false returns superseded ('T') ones,
		/// sorted by application and then newest version number first.
		/// </summary>
		public string[] ZwrocWersje(bool wersjeAktualna)
		{
			List<string> ret = new List<string>();
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = new PgSqlCommand(@"SELECT 
				  wersja_id, aplikacja, nr_wersji, sciezka_do_wersji , data_wersji, zaktualizowano 
				FROM 
				  terminal_wersje
				WHERE 
				  zaktualizowano = :zaktualizowano 
				ORDER BY aplikacja, nr_wersji desc", enova))
			{
				cmd.Parameters.AddWithValue("zaktualizowano", wersjeAktualna?"N":"T");
				using (PgSqlDataReader dr = cmd.ExecuteReader())
					while (dr.Read())
					{
						object[] values = new object[6];
						dr.GetValues(values);
						// Each row becomes a pipe-joined string, for example
						// "12|Skaner|1.4|\\srv\\v14|2024-03-01|N". The date keeps only its day
						// part.
						ret.Add(string.Format("{0}|{1}|{2}|{3}|{4:yyyy-MM-dd}|{5}", values));
					}
			}
			return ret.ToArray();
		}

		public string[] ZwrocZaktualizowaneTerminale(int wersjaId)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			{
				return ZwrocZaktualizowaneTerminale(enova, wersjaId);
			}
		}

		/// <summary>
		/// Returns one "id|ip|pc|date" string per log row for the version. The shared connection
		/// lets UsunWersjeAplikacji check and delete on a single connection.
		/// </summary>
		private string[] ZwrocZaktualizowaneTerminale(PgSqlConnection polaczenie, int wersjaId)
		{
			List<string> ret = new List<string>();
			using (PgSqlCommand cmd = new PgSqlCommand(@"SELECT 
					aktualizacja_id, adres_ip, pc, data_aktualizacji
				FROM 
					log_terminal_wersje 
				WHERE 
					wersja_id = :wersjaId ", polaczenie))
			{
				cmd.Parameters.AddWithValue("wersjaId", wersjaId);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
					while (dr.Read())
					{
						object[] values = new object[4];
						dr.GetValues(values);
						ret.Add(string.Format("{0}|{1}|{2}|{3}", values));
					}
			}
			return ret.ToArray();
		}

		public bool UsunWersjeAplikacji(int wersjaId)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			{
				string[] terminaleZwrotow = ZwrocZaktualizowaneTerminale(enova, wersjaId);
				// A version that any device has logged is never deleted, and the method returns
				// false. Otherwise the delete runs and true is returned, even if no row matched.
				if (terminaleZwrotow != null && terminaleZwrotow.Length > 0)
				{
					return false;
				}
				using (PgSqlCommand cmd = new PgSqlCommand(@"DELETE FROM terminal_wersje WHERE wersja_id = :wersjaId", enova))
				{
					cmd.Parameters.AddWithValue("wersjaId", wersjaId);
					cmd.ExecuteNonQuery();
				}
			}
			return true;
		}

		public int ZapiszWersjeAplikacjiTerminalowej(int wersjaId, string aplikacja, string nrWersji, string sciezkaDoWersji, DateTime dataWersji, string zaktualizowano)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			{
				var tran = enova.BeginTransaction();
				try
				{
					// An id of -1 means insert. The new row is always created current with 'N', so
					// the zaktualizowano argument is ignored here.
					if (wersjaId == -1)
					{
						using (PgSqlCommand cmd = new PgSqlCommand(@"INSERT INTO terminal_wersje(aplikacja, nr_wersji, sciezka_do_wersji, data_wersji, zaktualizowano) 
											VALUES (:aplikacja, :nr_wersji, :sciezka_do_wersji, :data_wersji, 'N') returning wersja_id", enova))
						{
							cmd.Parameters.AddWithValue("aplikacja", aplikacja);
							cmd.Parameters.AddWithValue("nr_wersji", nrWersji);
							cmd.Parameters.AddWithValue("sciezka_do_wersji", sciezkaDoWersji);
							cmd.Parameters.AddWithValue("data_wersji", dataWersji);
							// RETURNING hands back the generated key, so the caller gets the new
							// id.
							wersjaId = cmd.ExecuteScalar().ToInt();
						}

						// Demotes the previous current version so that the new one takes its
						// place.
						OdznaczPoprzedniaWersje(wersjaId, aplikacja, enova);
					}
					else
					{
						using (PgSqlCommand cmd = new PgSqlCommand(@"UPDATE terminal_wersje set aplikacja = :aplikacja, nr_wersji = :nr_wersji, sciezka_do_wersji = :sciezka_do_wersji, data_wersji = :data_wersji, zaktualizowano = :zaktualizowano
							WHERE wersja_id = :wersja_id", enova))
						{
							cmd.Parameters.AddWithValue("wersja_id", wersjaId);
							cmd.Parameters.AddWithValue("aplikacja", aplikacja);
							cmd.Parameters.AddWithValue("nr_wersji", nrWersji);
							cmd.Parameters.AddWithValue("sciezka_do_wersji", sciezkaDoWersji);
							cmd.Parameters.AddWithValue("data_wersji", dataWersji);
							cmd.Parameters.AddWithValue("zaktualizowano", zaktualizowano);
							cmd.ExecuteNonQuery();
						}
						// The update path demotes an older version only when the edited row is
						// being marked current.
						if (zaktualizowano == "N")
						{
							OdznaczPoprzedniaWersje(wersjaId, aplikacja, enova);
						}
					}
					tran.Commit();
					return wersjaId;
				}
				catch (Exception ex)
				{
					// Any failure rolls back, writes to the error log and returns -1, the same
					// value used as the insert marker.
					tran.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszWersjeAplikacjiTerminalowej", string.Format("Aplikacja {0}, wersja {1}", aplikacja, nrWersji), ex);
					return -1;
				}
			}
		}

		/// <summary>
		/// Only one row changes: the highest other id still marked 'N' for the application. For
		/// example, if versions 3 and 5 are current and 7 is saved, 5 becomes 'T' and 3 stays 'N'.
		/// </summary>
		private static void OdznaczPoprzedniaWersje(int wersjaId, string aplikacja, PgSqlConnection polaczenie)
		{
			using (PgSqlCommand cmd = new PgSqlCommand(@"UPDATE terminal_wersje SET zaktualizowano = 'T' 
							WHERE wersja_id = (SELECT Max(wersja_id) FROM terminal_wersje WHERE aplikacja = :aplikacja AND wersja_id <> :wersjaAktualnaId AND zaktualizowano = 'N')", polaczenie))
			{
				cmd.Parameters.AddWithValue("aplikacja", aplikacja);
				cmd.Parameters.AddWithValue("wersjaAktualnaId", wersjaId);
				cmd.ExecuteNonQuery();
			}

		}

		/// <summary>
		/// Returns {id, name} for the first unblocked user whose barcode matches, or null when none
		/// does.
		/// </summary>
		public string[] WeryfikujUzytkownikaMagazynu(string kod)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = new PgSqlCommand(@"select uzyt_id, nazwisko_imie from uzytkownik where kod_kreskowy=:kod and blokada_dostepu = 'N'", enova))
			{
				cmd.Parameters.AddWithValue("kod", kod);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
					{
						return null;
					}

					string uzytId = dr.GetInt(0).ToString();
					string nazwaPracownika = dr.GetString(1);
					return new string[] { uzytId, nazwaPracownika };
				}
			}
		}

		/// <summary>
		/// Returns null when the version does not exist or has already been superseded.
		/// </summary>
		public string ZwrocSciezkeDoWersji(int wersjaId)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = enova.CreateCommand())
			{
				cmd.CommandText = "SELECT sciezka_do_wersji FROM terminal_wersje WHERE wersja_id = :wersjaId AND zaktualizowano = 'N'";
				cmd.Parameters.AddWithValue("wersjaId", wersjaId);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
						return null;
					return dr.GetString(0);
				}
			}			
		}

		/// <summary>
		/// Picks the version with the latest data_wersji. With a tie the query has no ORDER BY, so
		/// the row returned is whichever comes first. Returns -1 when the application has no
		/// versions.
		/// </summary>
		public int ZwrocOstatniaWersja(string aplikacja)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = enova.CreateCommand())
			{
				cmd.CommandText = @"SELECT 
				  wersja_id 
				FROM 
				  terminal_wersje WHERE aplikacja = :aplikacja 
					AND data_wersji = (SELECT Max(data_wersji) FROM terminal_wersje WHERE aplikacja = :aplikacja)";
				cmd.Parameters.AddWithValue("aplikacja", aplikacja);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
						return -1;
					return (int)dr.GetDecimal(0);
				}
			}
		}

		/// <summary>
		/// Looks only at current versions of the application, each joined to this device's log
		/// rows.
		/// </summary>
		public bool SprawdzCzyJestNowaWersja(string nazwaUrzadzenia, string aplikacja, out int wersjaId)
		{
			wersjaId = -1;
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = enova.CreateCommand())
			{
				// PostgreSQL sorts NULLs first under DESC, so a current version with no log row
				// for this device comes first, and coalesce turns its missing flag into 'N'.
				cmd.CommandText = @"SELECT wersja_id, coalesce(zaktualizowano, 'N') FROM 
					(  
					SELECT 
					  tw.wersja_id, lw.zaktualizowano, lw.data_aktualizacji, tw.sciezka_do_wersji, tw.nr_wersji 
					FROM 
					  terminal_wersje tw LEFT OUTER JOIN log_terminal_wersje lw ON tw.wersja_id = lw.wersja_id AND pc = :pc     
					WHERE 
					  tw.zaktualizowano = 'N' AND tw.aplikacja = :aplikacja
					) a 
					order BY data_aktualizacji desc  ";

				cmd.Parameters.AddWithValue("pc", nazwaUrzadzenia);
				cmd.Parameters.AddWithValue("aplikacja", aplikacja);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
						return false;
					// A latest log entry of 'T' means the device already has the version, so there
					// is nothing new. For example, a log row of 'N' from a failed attempt still
					// yields true.
					if (dr.GetString(1) == "T")
						return false;
					wersjaId = (int)dr.GetDecimal(0);
					return true;
				}
			}
		}

		/// <summary>
		/// Takes the timestamp from the database server. The flag written here is what
		/// SprawdzCzyJestNowaWersja reads back for this device.
		/// </summary>
		public void WstawInformacjeOAktualizacji(int wersjaId, string ip, string pc, string zaktualizowano)
		{
			using (PgSqlConnection enova = GetConnectionPostG())
			using (PgSqlCommand cmd = enova.CreateCommand())
			{
				cmd.CommandText = @"INSERT INTO LOG_TERMINAL_WERSJE( wersja_id, adres_ip, pc, data_aktualizacji, zaktualizowano)
									VALUES (:wersjaId, :ip, :pc, current_timestamp, :zaktualizowano)";
				cmd.Parameters.AddWithValue("wersjaId", wersjaId);
				cmd.Parameters.AddWithValue("ip", ip);
				cmd.Parameters.AddWithValue("pc", pc);
				cmd.Parameters.AddWithValue("zaktualizowano", zaktualizowano);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
