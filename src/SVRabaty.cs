/*
 * Reads and writes discount data in PostgreSQL: per-customer discounts, discount profiles and
 * their per-group values, discount groups, per-customer minimum margins and margin-control
 * exclusions, plus lookup tables for price shaping. Most public methods take their own connection
 * from GetConnectionPostG, run one or a few parameterised commands, and return pipe-separated
 * strings, string arrays or DataTables. Failures are mostly logged through SVLog and turned into
 * false or a marker value. ZwrocRabatyKontrahenta builds a per-group view by layering profile
 * values, individual discounts, margin-control exclusions and minimum margins over the full group
 * list, in that order. Saving runs the other way: ZapiszRabatyKontrahenta replaces a customer's
 * individual discounts, exclusions and minimum margins, and hands its connection to
 * ZapiszKontrMinMarza and to the edit-permission check so that all of it runs in the caller's
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.MotoDB.GrupyRabatowe.Services;

namespace SelroTro.MotoDB
{
	public class SVRabaty:SVDBManager
	{	
		/// <summary>
		/// Working record for one discount group while ZwrocRabatyKontrahenta assembles a
		/// customer's discounts. NrGrupy through MinMarza become the six pipe-separated columns of
		/// that group's returned row.
		/// </summary>
		private class CLRabat
		{
			public int NrGrupy;
			public decimal Rabat;
			/// <summary>
			/// One-character flag that defaults to "N". An individual discount overwrites it with
			/// that row's kurs_specjalny.
			/// </summary>
			public string KursSpecjalny;
			/// <summary>
			/// Source of the discount value: every group starts as "P", and it becomes "R" once a
			/// row from the RABAT table overrides the value.
			/// </summary>
			public string Zrodlo;
			public string KontrolaMarzy; // (T) Uwzględniaj (N) Nie uwzględniaj
			/// <summary>
			/// Stays 0 unless kontr_min_marza has a row for this customer and group.
			/// </summary>
			public decimal MinMarza;
			public List<CLRabatHistoria> RabatHistoria { get; set; } = new List<CLRabatHistoria>();
		}

		private class CLRabatHistoria
		{
			public int HistoriaRabatId { get; set; }
			public int UzytId { get; set; }
			public string UzytNazwiskoImie { get; set; }
			/// <summary>
			/// Wartość rabatu przed zmianą.
			/// </summary>
			public decimal RabatProcentowyStanPoprzedni { get; set; }
			public DateTime DataZmiany { get; set; }
		}

		/// <summary>
		/// Returns one row per discount group in the form
		/// "group|discount|specialRate|source|marginControl|minMargin". Later queries overwrite
		/// earlier ones, so an individual discount from RABAT wins over the profile value. When
		/// zerowac_ujemne is true, negative discounts from either source become 0.00. Example:
		/// group 7 has profile value 5 and an individual row of -2 with flag "T", zerowac_ujemne is
		/// true, and there are no exclusion or margin rows. The result is "7|0.00|T|R|T|0".
		/// </summary>
		public List<string> ZwrocRabatyKontrahenta(int kontr_id, int baza, bool zerowac_ujemne) 
		{
			PgSqlConnection conn = GetConnectionPostG();
			decimal rabat;

			try 
			{
				List<string> rabaty = new List<string>();
		
				// Keyed by group number, and every later pass indexes it directly. A group number
				// returned by a later query but missing from s_grupa_rabatowa throws
				// KeyNotFoundException, and the finally block still disposes the connection.
				Dictionary<int, CLRabat> RG = new Dictionary<int, CLRabat>();

				PgSqlDataReader PGSqDR = new PgSqlCommand("SELECT nr_grupy_rabatowej FROM s_grupa_rabatowa", conn).ExecuteReader();

				for (; PGSqDR.Read();)
				{
					// Defaults for a group with no customer-specific data: discount 0, special
					// rate "N", margin control "T" and source "P".
					CLRabat c = new CLRabat();
					c.NrGrupy = PGSqDR[0].ToInt();
					c.Rabat = 0;
					c.KursSpecjalny = "N";
					c.KontrolaMarzy = "T";
					c.Zrodlo = "P";
					
					// Uses indexer assignment rather than Add, so a repeated group number keeps
					// the last row instead of throwing.
					RG[c.NrGrupy] = c;
				}
				
				// Each reader is closed before the next command executes on the same connection.
				PGSqDR.Close();

				// Profile-level values: the customer's nr_profilu_rabat selects rows of
				// RABAT_profil. A customer with no matching profile yields no rows and keeps the
				// defaults.
				PgSqlCommand PGSqC = new PgSqlCommand("select nr_grupy_rabatowej,wartosc from RABAT_profil rp, kontrahent k where k.kontr_id = :kontrahent and k.nr_profilu_rabat=rp.nr_profilu",
													  conn);
				PGSqC.Parameters.AddWithValue("kontrahent", kontr_id);
				PGSqDR = PGSqC.ExecuteReader();

				for (; PGSqDR.Read();)
				{
					int Ptr;

					rabat = PGSqDR.GetDecimal(1);

					if(zerowac_ujemne && rabat < 0)
						rabat = 0.00m;

					Ptr = (int)PGSqDR.GetDecimal(0);
					RG[Ptr].Rabat = rabat;
				}
				
				PGSqDR.Close();

				// Individual discounts for this customer. They run after the profile pass, so they
				// replace its value and mark the source as "R".
				PgSqlCommand PGSqC_ = new PgSqlCommand("select nr_grupy_rabatowej,rabat_procentowy,kurs_specjalny from RABAT where kontr_id = :kontrahent", 
														conn);
				PGSqC_.Parameters.AddWithValue("kontrahent", kontr_id);
				PGSqDR = PGSqC_.ExecuteReader();

				for (; PGSqDR.Read();)
				{
					int Ptr;

					rabat = PGSqDR.GetDecimal(1);

					if(zerowac_ujemne && rabat < 0)
						rabat = 0.00m;

					Ptr = (int)PGSqDR.GetDecimal(0);
					CLRabat r = RG[Ptr];
					r.Rabat			= rabat;
					r.KursSpecjalny = PGSqDR.GetString(2);
					r.Zrodlo = "R";
				}

				PGSqDR.Close();

				// Pobranie braków bezpiecznika
				PGSqDR = new PgSqlCommand("select nr_grupy_rabatowej from bezpiecznik_brak where kontr_id=" + kontr_id.ToString(),
														conn).ExecuteReader();

				// Groups listed in bezpiecznik_brak switch margin control to "N" for this
				// customer.
				for (; PGSqDR.Read();)
				{
					int Ptr;

					Ptr = (int)PGSqDR.GetDecimal(0);

					RG[Ptr].KontrolaMarzy = "N";
				}

				PGSqDR.Close();

				// Pobranie minimalnych marż
				PGSqDR = new PgSqlCommand("select nr_grupy_rabatowej, min_marza from kontr_min_marza where kontr_id=" + kontr_id.ToString(),
														conn).ExecuteReader();

				// Minimum margins replace the default 0 group by group.
				for (; PGSqDR.Read();)
				{
					int Ptr;
					decimal minMarza;

					Ptr = (int)PGSqDR.GetDecimal(0);
					minMarza = PGSqDR.GetDecimal(1);
					RG[Ptr].MinMarza =  minMarza; 
				}

				PGSqDR.Close();

				foreach( CLRabat c in RG.Values)
				{
					// The discount's decimal separator is forced to a dot. MinMarza uses plain
					// ToString, so it follows the current culture. Rows come out in the
					// dictionary's enumeration order.
					rabaty.Add(c.NrGrupy.ToString() + "|" + c.Rabat.ToString().Replace(',', '.') + "|" + c.KursSpecjalny + "|" + c.Zrodlo + "|" + c.KontrolaMarzy + "|" + c.MinMarza.ToString());
				}

				return rabaty;
			}
			finally
			{
				// Disposing in finally releases the connection even when a query or a dictionary
				// lookup throws.
				if (conn != null)
					conn.Dispose();
			}
		}

		/// <summary>
		/// Replaces the customer's individual discounts with rabaty inside one transaction. On any
		/// error it rolls back, logs and returns false. It passes empty arrays for exclusions and
		/// minimum margins. As a result, the inner save also deletes every bezpiecznik_brak row of
		/// this customer and leaves kontr_min_marza unchanged.
		/// </summary>
		public bool ImportujRabatyKontrahenta(int kontr_id, Dictionary<int,string> rabaty)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand DelCmd = new PgSqlCommand("delete from rabat where kontr_id=:kid", conn);

				DelCmd.Parameters.Add("kid", PgSqlType.Integer).Value = kontr_id;

				PgSqlTransaction conTrans = conn.BeginTransaction();
			
				try
				{
					DelCmd.ExecuteNonQuery();

					ZapiszRabatyKontrahenta(kontr_id, rabaty, new int[0], new string[0], conn);
				
					conTrans.Commit();

					return true;
				}
				catch(Exception ex)
				{
					conTrans.Rollback();
					SVLog s = new SVLog();
					s.ZapiszBlad("ImportujRabatyKontrahenta","kontr_id=" + kontr_id.ToString(),ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Wraps the connection-taking overload in its own transaction and returns false after
		/// rolling back if that call throws. The inner overload already logs before rethrowing, so
		/// nothing is logged here.
		/// </summary>
		public bool ZapiszRabatyKontrahenta(int kontr_id, Dictionary<int,string> rabaty,int[] brak_bezpiecznika,string[] min_marza)
		{
			using(PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction PGSqTa = conn.BeginTransaction();
				try
				{
					ZapiszRabatyKontrahenta(kontr_id, rabaty, brak_bezpiecznika,min_marza, conn);

					PGSqTa.Commit();

					return true;
				}
				catch
				{
					PGSqTa.Rollback();
					return false;
				}
			}
		}

		/// <summary>
		/// Rewrites a customer's individual discounts, margin-control exclusions and minimum
		/// margins on the caller's connection, and relies on the caller's transaction to undo all
		/// of it when this method throws. Each value in rabaty is "discount|flag" optionally
		/// followed by "|previousDiscount|changeDate|userId". min_marza entries are "group|margin".
		/// A discount row is inserted only if the group passes SprawdzPrawoDoEdycjiRabatu.
		/// Discounts of groups whose EDYCJA is not "T" are therefore deleted and not written back.
		/// </summary>
		public void ZapiszRabatyKontrahenta(int kontr_id, Dictionary<int,string> rabaty,int[] brak_bezpiecznika,string[] min_marza,PgSqlConnection conn)
		{
			const string sqlInsert = "insert into rabat (kontr_id, nr_grupy_rabatowej, rabat_procentowy, kurs_specjalny)\r\n" +
									 "\t\t\t\t\t\t\t\t\t\t\t\t\tvalues (:kid, :ngr, :rp, :ks)";

			const string sqlHistoriaRabat = "insert into historia_rabat (kontr_id, nr_grupy_rabatowej, uzyt_id, rabat_stan_poprzedni, data_zmiany) values (:kid, :ngr, :uzytId, :rabatPoprzedniWartosc, :dataZmiany)";

			// Commands are built once with typed parameters, and only their values change for each
			// group.
			PgSqlCommand PGSqC = new PgSqlCommand(sqlInsert, conn);
			PgSqlCommand PGSqCHistoriaRabat = new PgSqlCommand(sqlHistoriaRabat, conn);

			PGSqC.Parameters.Add("kid", PgSqlType.Integer).Value = kontr_id;
			PGSqC.Parameters.Add("ngr", PgSqlType.Integer);
			PGSqC.Parameters.Add("rp", PgSqlType.Double);
			PGSqC.Parameters.Add("ks", PgSqlType.Char);

			// Zapis historii rabatów
			PGSqCHistoriaRabat.Parameters.Add("kid", PgSqlType.Integer).Value = kontr_id;
			PGSqCHistoriaRabat.Parameters.Add("ngr", PgSqlType.Integer);
			PGSqCHistoriaRabat.Parameters.Add("uzytId", PgSqlType.Integer);
			PGSqCHistoriaRabat.Parameters.Add("rabatPoprzedniWartosc", PgSqlType.Double);
			PGSqCHistoriaRabat.Parameters.Add("dataZmiany", PgSqlType.Date);

			// Deletes of the customer's existing rows. The discount delete runs before the loop,
			// so the inserts start from an empty set.
			PgSqlCommand PGSqCDel1 = new PgSqlCommand("delete from rabat where kontr_id=" + kontr_id.ToString(), conn);
			PgSqlCommand PGSqCDel2 = new PgSqlCommand("delete from bezpiecznik_brak where kontr_id=" + kontr_id.ToString(), conn);
			PgSqlCommand PGSqCBeBr = new PgSqlCommand("insert into bezpiecznik_brak(kontr_id, nr_grupy_rabatowej) values (:kid, :grrab)", conn);

			PGSqCBeBr.Parameters.AddWithValue("kid", kontr_id);
			PGSqCBeBr.Parameters.Add("grrab", PgSqlType.Integer);

			try
			{
				// Because everything is removed first, any group absent from rabaty, or lacking
				// edit permission, ends up with no individual discount.
				PGSqCDel1.ExecuteNonQuery();

				foreach (int i in rabaty.Keys)
				{
					string[] rabaty_wart = rabaty[i].Split('|');

					// Commas are replaced by dots before parsing with nfi. A value that fails to
					// parse throws, and the rethrow in the catch aborts the whole save.
					decimal rabatWartosc = decimal.Parse(rabaty_wart[0].Replace(',', '.'), nfi);

					PGSqC.Parameters["ngr"].Value = i;
					PGSqC.Parameters["rp"].Value = rabatWartosc;
					// Only the first character of the second field is stored. An empty second
					// field throws IndexOutOfRangeException.
					PGSqC.Parameters["ks"].Value = rabaty_wart[1][0];

					// History is written only when the value carries the extra fields and the user
					// id in the fifth field is not empty.
					if( rabaty_wart.Length > 4 && !string.IsNullOrEmpty( rabaty_wart[4]))
					{
						PGSqCHistoriaRabat.Parameters["ngr"].Value = i;
						PGSqCHistoriaRabat.Parameters["uzytId"].Value = rabaty_wart[4];
						PGSqCHistoriaRabat.Parameters["rabatPoprzedniWartosc"].Value = rabaty_wart[2].ToDecimal();
						PGSqCHistoriaRabat.Parameters["dataZmiany"].Value = rabaty_wart[3].ToDateTime();
					}

					// The permission is looked up by group name through ZwrocNazweGrupyRabatowej.
					// It uses this same connection, so it runs inside the caller's transaction.
					if(SprawdzPrawoDoEdycjiRabatu(i, conn))
					{
						PGSqC.ExecuteNonQuery();

						if( rabaty_wart.Length > 4 && !string.IsNullOrEmpty( rabaty_wart[4]))
						{
							// The history row is written only together with an allowed discount
							// insert, and it reuses the parameter values set above for this same
							// group.
							PGSqCHistoriaRabat.ExecuteNonQuery();
						}
					}

				}
				// Exclusions are fully replaced: all rows for the customer are deleted, then each
				// entry of brak_bezpiecznika inserts one row.
				PGSqCDel2.ExecuteNonQuery();

				foreach (int i in brak_bezpiecznika)
				{
					PGSqCBeBr.Parameters["grrab"].Value = i;
					PGSqCBeBr.ExecuteNonQuery();
				}

				// ZapiszKontrMinMarza signals failure with false. Turning that into an exception
				// sends it through the catch, so the caller rolls back.
				if (!ZapiszKontrMinMarza(kontr_id, min_marza, conn))
					throw new InvalidOperationException("ZapiszKontrMinMarza");
			}
			catch(Exception ex)
			{
				// The error is logged and rethrown, so the caller's transaction decides the
				// outcome.
				SVLog s = new SVLog();
				s.ZapiszBlad("ZapiszRabatyKontrahenta","kontr_id=" + kontr_id.ToString(),ex);
				throw;
			}
		}

		/// <summary>
		/// Pobiera nazwę grupy rabatowej na podstawie podanego numeru.
		/// </summary>
		/// <param name="numer">Numer grupy rabatowej do pobrania.</param>
		/// <param name="conn">Połączenie z bazą danych PostgreSQL.</param>
		/// <returns>Nazwa grupy rabatowej lub pusty ciąg znaków, jeśli na podany numer nie istnieje grupa rabatowa.</returns>
		private string ZwrocNazweGrupyRabatowej(int numer, PgSqlConnection conn)
		{
			 using (PgSqlCommand cmd = new PgSqlCommand("SELECT NAZWA FROM S_GRUPA_RABATOWA WHERE NR_GRUPY_RABATOWEJ = :NUMER", conn) {Parameters = {{"NUMER", PgSqlType.Integer}}} ) 
			 {
				 cmd.Parameters["NUMER"].Value = numer;
				 using (PgSqlDataReader r = cmd.ExecuteReader())
				 {
					 if (r.HasRows)
					 {
						 r.Read();
						 // A NULL name comes back as an empty string, because DBNull.ToString
						 // returns one.
						 return r.GetValue(0).ToString();
					 }
				 }
			 }

			 return string.Empty;	
		}

		/// <summary>
		/// Zwraca id oraz nazwy wszystkich profili rabatowych z bazy danych.
		/// </summary>
		/// <param name="znacznik"> [NWYDWW] </param>
		public string[] ZwrocProfileRabatowe(bool odwrocony, string znacznik)
		{
			// odwrocony only swaps the two columns, giving "name|number" instead of "number|name".
			// Both forms list only profiles whose znacznik_identyfikacyjny equals znacznik, sorted
			// by name.
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> lista = new List<string>();
				string SQL = "";

				if (odwrocony)
				{
					//Kolejnosc nazwy ciagu odwrocona
					SQL = "select nazwa,NR_PROFILU from s_PROFIL_RABATOWY where znacznik_identyfikacyjny = :znacznik order by nazwa" ;
				}
				else
				{
					//Format: NR_PROFILU, NAZWA
					SQL = "select NR_PROFILU,nazwa from s_PROFIL_RABATOWY where znacznik_identyfikacyjny = :znacznik order by nazwa" ;
				}
				
				var PGSqC = new PgSqlCommand(SQL, conn);
				PGSqC.Parameters.AddWithValue("znacznik", znacznik);
				PgSqlDataReader PGSqDR = PGSqC.ExecuteReader();

				for (; PGSqDR.Read();)
				{
					lista.Add(PGSqDR[0].ToString() + "|" + PGSqDR[1].ToString());
				}
				PGSqDR.Close();
			
				return lista.ToArray();
			}
		}

		/// <summary>
		/// Returns every profile as "number|name|flag", sorted by name and without filtering.
		/// </summary>
		public string[] ZwrocProfileRabatoweZeZnacznikiem()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> lista = new List<string>();
				string SQL = "select nr_profilu, nazwa, znacznik_identyfikacyjny from s_PROFIL_RABATOWY order by nazwa" ;
				PgSqlCommand PGSqC = new PgSqlCommand(SQL, conn);
				PgSqlDataReader PGSqDR = PGSqC.ExecuteReader();

				for (; PGSqDR.Read();)
				{
					lista.Add(PGSqDR[0].ToString() + "|" + PGSqDR[1].ToString() + "|" + PGSqDR[2].ToString());
				}
				PGSqDR.Close();
			
				return lista.ToArray();
			}
		}
		/// <summary>
		/// Returns the profiles flagged 'D' or 'W' as "number|name", sorted by name.
		/// </summary>
		public string[] ZwrocProfileRabatoweDlaKoszyka()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> lista = new List<string>();
				string SQL = "select nr_profilu, nazwa\r\n                               from s_PROFIL_RABATOWY \r\n                               where znacznik_identyfikacyjny = 'D' OR znacznik_identyfikacyjny = 'W' \r\n                               order by nazwa";
				PgSqlCommand PGSqC = new PgSqlCommand(SQL, conn);
				PgSqlDataReader PGSqDR = PGSqC.ExecuteReader();

				for (; PGSqDR.Read();)
				{
					lista.Add(PGSqDR[0].ToString() + "|" + PGSqDR[1].ToString());
				}
				PGSqDR.Close();
			
				return lista.ToArray();
			}
		}

		/// <summary>
		/// Returns the value of one group in one profile, converted with ToInt. It returns 0 when
		/// no row exists, and the last row read when several match.
		/// </summary>
		public int ZwrocWartoscRabatu(int nr_grupy_rabatowej, int nr_profilu)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				string SQL = "select wartosc \r\n                               from rabat_profil  \r\n                               where nr_grupy_rabatowej = :nr_grupy_rabatowej AND nr_profilu = :nr_profilu";
				PgSqlCommand PGSqC = new PgSqlCommand(SQL, conn);
				PGSqC.Parameters.AddWithValue("nr_grupy_rabatowej", nr_grupy_rabatowej);
				PGSqC.Parameters.AddWithValue("nr_profilu", nr_profilu);

				int nowyRabat = 0;
				PgSqlDataReader PGSqDR = PGSqC.ExecuteReader();
				while (PGSqDR.Read()) 
				{
					nowyRabat = PGSqDR[0].ToInt();
				}				
				PGSqDR.Close();
				
				return nowyRabat;
			}
		}



		/// <summary>
		/// The new profile number is the current maximum plus one: with profiles 1, 2 and 5 the new
		/// one gets 6. With an empty table the MAX result does not parse, maxNumer stays 0, and the
		/// first profile gets 1. An INSERT error is logged and returns false. An error in the MAX
		/// query propagates, because that query runs outside the try.
		/// </summary>
		public bool DodajProfilRabatowy(string nazwa, string znacznik)
		{
			PgSqlConnection conn = GetConnectionPostG();

			PgSqlCommand PGSqC=new PgSqlCommand();
			PGSqC.Connection=conn;

			string SQL="select max(NR_PROFILU) from s_PROFIL_RABATOWY";
			PGSqC.CommandText=SQL;
			object o = PGSqC.ExecuteScalar();
			int maxNumer = 0;
			int.TryParse(o.ToString(), out maxNumer);
			maxNumer++;

			SQL="insert into S_PROFIL_RABATOWY\r\n" +
				"\t\t\t\t\t\t\t\t  (NR_PROFILU,NAZWA, znacznik_identyfikacyjny) \r\n" +
				"\t\t\t\t\t\t\tvalues(:nr,:nazwa, :znacznik)";

			PGSqC.Parameters.AddWithValue("nr",maxNumer);
			PGSqC.Parameters.AddWithValue("nazwa",nazwa);
			PGSqC.Parameters.AddWithValue("znacznik", znacznik);
			PGSqC.CommandText=SQL;
			try
			{
				PGSqC.ExecuteNonQuery();	
				return true;
			}
			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("ZapiszProfilRabatowy","nrProfilu = " + maxNumer.ToString() + ",nazwa = " + nazwa,ex);
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Updates the name and flag of the profile with the given number. It also returns true
		/// when no row matched, since the affected count is not checked.
		/// </summary>
		public bool EdytujProfilRabatowy(int nrProfRab,string nazwa, string znacznik)
		{
			PgSqlConnection conn = GetConnectionPostG();

			PgSqlCommand PGSqC=new PgSqlCommand();
			PGSqC.Connection=conn;

			string SQL="update S_PROFIL_RABATOWY \r\n" +
				"                             set nazwa = :nazwa, \r\n" +
				"                             znacznik_identyfikacyjny = :znacznik \r\n" +
				"                             where NR_PROFILU = :nr";

			PGSqC.Parameters.AddWithValue("nr",nrProfRab);
			PGSqC.Parameters.AddWithValue("nazwa",nazwa);
			PGSqC.Parameters.AddWithValue("znacznik", znacznik);
			PGSqC.CommandText=SQL;
			try
			{
				PGSqC.ExecuteNonQuery();	
				return true;
			}
			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("EdytujProfilRabatowy","nrProfilu = " + nrProfRab.ToString() + " ,nazwa = " + nazwa,ex);
				return false;
			}
			finally
			{
				conn.Close();
			}
		}
        #region RABATY_GRUP
      

        /// <summary>
        /// Uzyskuje liczbe nowych grup rabatowych ze statusem CzyNowy = true
        /// </summary>
        public int CountNewDiscountGroups()
        {
            // Counts rows in grupa_rabatowa of the mbiz schema. A query error is logged and
            // reported as 0, the same result as having no new groups.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand PGSqC = new PgSqlCommand();
                PGSqC.Connection = conn;
                try
                {
                    PGSqC.CommandText = "SELECT count(*) FROM mbiz.grupa_rabatowa WHERE czy_nowa = 'true'";
                    return System.Convert.ToInt32(PGSqC.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    SVLog s = new SVLog();
                    s.ZapiszBlad("CountNewDiscountGroups", "Zliczanie grup ze statusem CzyNowy = true", ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Zmiana wartości pola CzyNowy na false dla wszystkich rekordów w tabeli grupa_rabatowa
        /// </summary>
        public void UpdateAllNewDiscountGroups()
        {
            // Clears the flag with an UPDATE run through ExecuteScalar, whose result is ignored.
            // Errors are only logged, so the caller gets no failure signal.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand PGSqC = new PgSqlCommand();
                PGSqC.Connection = conn;
                try
                {
                    PGSqC.CommandText = "UPDATE mbiz.grupa_rabatowa SET czy_nowa = 'false' WHERE czy_nowa = 'true'";
                    var done = PGSqC.ExecuteScalar();
                    return;
                }
                catch (Exception ex)
                {
                    SVLog s = new SVLog();
                    s.ZapiszBlad("UpdateAllNewDiscountGroups", "Zmiana statusu CzyNowa na false", ex);
                    return;
                }
            }
        }
        #endregion RABATY_GRUP

        /// <summary>
        /// Returns the identification flag of the profile with the given name, or null when none
        /// matches. With several matches the last row read wins. An error while reading rows is
        /// logged, and whatever was read so far is returned.
        /// </summary>
        public string ZwrocZnacznik(string nazwa)
		{
			string znacznik = null;
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				string SQL="select prof.znacznik_identyfikacyjny \r\n" +
					         "                                 from s_profil_rabatowy prof \r\n" +
					         "                                 where nazwa = :nazwa";

				PgSqlCommand PGSqC=new PgSqlCommand(SQL, conn);
				PGSqC.Parameters.AddWithValue("nazwa", nazwa);
				PgSqlDataReader PGSqDR=PGSqC.ExecuteReader();

				try
                {
					while(PGSqDR.Read())
					{
						znacznik = PGSqDR[0].ToString();
					}
					PGSqDR.Close();

				}
				catch(Exception ex)
                {
					SVLog s = new SVLog();
					s.ZapiszBlad("ZwrocZnacznik", "nazwa = " + nazwa, ex);
				}
				return znacznik;
			}
		}

		/// <summary>
		/// Deletes the profile's values from rabat_profil before the profile itself, both in one
		/// transaction. A failure in either statement leaves both tables unchanged and returns
		/// false.
		/// </summary>
		public bool UsunProfilRabatowy(int nrProfRab)
		{
			PgSqlConnection conn = GetConnectionPostG();
				
			PgSqlCommand PGSqC=new PgSqlCommand();
			PGSqC.Connection=conn;
			PgSqlTransaction PGSqT=null;

			string SQL1="delete from rabat_profil where nr_profilu = :nr ";
			string SQL2="delete from s_profil_rabatowy where nr_profilu = :nr";

			PGSqC.Parameters.AddWithValue("nr",nrProfRab);
			
			// The same command object is reused for both deletes, keeping :nr while only the text
			// changes.
			PGSqC.CommandText=SQL1;
			PGSqT=conn.BeginTransaction();
			try
			{
				PGSqC.ExecuteNonQuery();
				PGSqC.CommandText=SQL2;
				PGSqC.ExecuteNonQuery();

				PGSqT.Commit();

				return true;				
			}
			catch(Exception ex)
			{
				PGSqT.Rollback();
				SVLog s = new SVLog();
				s.ZapiszBlad("UsunProfilRabatowy","nrProfilu = " + nrProfRab.ToString(),ex);
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Upserts one profile value. Zero deletes the row; any other value runs an UPDATE and
		/// falls back to INSERT when no row was affected. Example: setting group 3 of profile 2 to
		/// 4.5 with no existing row runs the UPDATE (0 rows) and then the INSERT. Setting it to 0
		/// later deletes that row. This method never stores a zero value.
		/// </summary>
		public bool EdytujWartoscRabatu(int nrGrupy,int nrProfilu, decimal wartosc)
		{
			PgSqlConnection conn = GetConnectionPostG();
			PgSqlCommand PGSqC=new PgSqlCommand();
			PGSqC.Connection=conn;

			PGSqC.Parameters.AddWithValue("nrGr",nrGrupy);
			PGSqC.Parameters.AddWithValue("nrProf",nrProfilu);
			string SQL="";

			try
			{
				if(wartosc == 0.00m)
				{
					SQL="delete from rabat_profil where nr_grupy_rabatowej = :nrGr and nr_profilu = :nrProf";
					PGSqC.CommandText=SQL;
					PGSqC.ExecuteNonQuery();
				}
				else
				{
					// The :wart parameter is added only on this branch, because the DELETE does
					// not use it.
					PGSqC.Parameters.AddWithValue("wart",wartosc);

					SQL="update Rabat_profil set wartosc = :wart where \r\n" +
						    "\t\t\t\t\t\t\tnr_grupy_rabatowej  = :nrGr\r\n" +
						    "\t\t\t\t\t\t\tand nr_profilu = :nrProf";
					PGSqC.CommandText=SQL;

			
					int i = PGSqC.ExecuteNonQuery();
					if(i == 0)
					{
						SQL="insert into Rabat_PROFIL (nr_grupy_rabatowej,nr_profilu,wartosc) \r\n" +
							"\t\t\t\t\t\t\tvalues (:nrGr,:nrProf,:wart)";
						PGSqC.CommandText=SQL;
						PGSqC.ExecuteNonQuery();
					}

				}
				conn.Close();
				return true;
			}

			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("EdytujWartoscRabatu","nrGrupy = " + nrGrupy.ToString() + " nrProfilu = " + nrProfilu.ToString()
											 + " wartosc = " + wartosc.ToString(),ex);
				return false;
			}
		}

		/// <summary>
		/// Sets the group-level minimum margin in s_grupa_rabatowa, keyed by nr_grupy_rabatowej.
		/// Errors are logged under the name EdytujMinMarzeNaGrupie and return false.
		/// </summary>
		public bool s_EdytujMinMarzeNaGrupie( int nr_grupy, decimal marza)
		{
			using(PgSqlConnection conn = GetConnectionPostG())
			{
				try
				{
					PgSqlCommand PGSqC = new PgSqlCommand("update s_grupa_rabatowa set min_marza=:marza where nr_grupy_rabatowej=:nr", conn);

					PGSqC.Parameters.AddWithValue("marza", marza);
					PGSqC.Parameters.AddWithValue("nr", nr_grupy);

					PGSqC.ExecuteNonQuery();
					return true;
				}
				catch(Exception ex)
				{
					SVLog s = new SVLog();
					s.ZapiszBlad("EdytujMinMarzeNaGrupie", "", ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Same update against grupa_rabatowa, keyed by gr_id. Which table changes depends only on
		/// which of the two methods is called.
		/// </summary>
		public bool EdytujMinMarzeNaGrupie( int nr_grupy, decimal marza)
		{
			using(PgSqlConnection conn = GetConnectionPostG())
			{
				try
				{
					PgSqlCommand PGSqC = new PgSqlCommand("update grupa_rabatowa set min_marza=:marza where gr_id=:nr", conn);

					PGSqC.Parameters.AddWithValue ("marza", marza);
					PGSqC.Parameters.AddWithValue ("nr", nr_grupy);

					PGSqC.ExecuteNonQuery ();
					return true;
				}
				catch(Exception ex)
				{
					SVLog s = new SVLog ();
					s.ZapiszBlad ("EdytujMinMarzeNaGrupie", "", ex);
					return false;
				}
			}
		}
		
		/// <summary>
		///  Zwraca wszystkie wartość rabatów dla profili.
		///  Wynik: numer_gr_rabatowej_numer_profilu|wartosc
		/// </summary>
		public string[] ZwrocWartoscRabatowDlaProfili()
		{
			PgSqlConnection conn = GetConnectionPostG();
			List<string> lista=new List<string>();

			PgSqlCommand PGSqC=new PgSqlCommand();
			string SQL="select NR_GRUPY_rabatowej,NR_PROFILU,WARTOSC from RABAT_PROFIL";

			PGSqC=new PgSqlCommand(SQL,conn);
			PgSqlDataReader PGSqDR=PGSqC.ExecuteReader();
			for(;PGSqDR.Read();)
			{
				// Example: group 4 in profile 2 produces the key "4_2", followed by "|" and the
				// value in its reader ToString form.
				lista.Add(PGSqDR[0].ToString() + "_" + PGSqDR[1].ToString() + "|" + PGSqDR[2].ToString());
			}
			PGSqDR.Close();
			conn.Close();
			return lista.ToArray();
		}

		/// <summary>
		/// Values of a single profile as "group|value". Unlike the overload above, the key does not
		/// include the profile number.
		/// </summary>
		public string[] ZwrocWartoscRabatowDlaProfili(int nrProfilu)
		{
			PgSqlConnection conn = GetConnectionPostG();
			List<string> lista=new List<string>();

			PgSqlCommand PGSqC=new PgSqlCommand();
			string SQL="select NR_GRUPY_rabatowej,WARTOSC from RABAT_PROFIL where nr_profilu = :nrP";

			PGSqC=new PgSqlCommand(SQL,conn);
			PGSqC.Parameters.AddWithValue("nrP",nrProfilu);
			PgSqlDataReader PGSqDR=PGSqC.ExecuteReader();
			for(;PGSqDR.Read();)
			{
				lista.Add(PGSqDR[0].ToString() + "|" + PGSqDR[1].ToString());
			}
			PGSqDR.Close();
			conn.Close();
			return lista.ToArray();
		}

		/// <summary>
		/// Funckja zwraca wszystkie grupy rabatowe w zależności od ustawionego parametru konfiguracyjnego ExtendedMode
		/// Jeżeli parametr jest ustawiony na true to zwrócone zostaną wartości na podstawie tabeli GrupaRabatowa.
		/// Natomiast jeżeli parametr ustawiony jako false to zwrórcone zostaną wartości z tabeli S_GrupaRabatowa
		/// </summary>
		public List<string> ZwrocGrupyRabatowe()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> lista=new List<string>();

				string SQL = "";
				// Both queries return five columns, so the row format
				// "id|name|defaultDiscount|edit|minMargin" is the same in both modes. In extended
				// mode the fifth column is an empty literal, so no minimum margin is reported.
				if (DiscountGroupConfig.isExtendedMode())
				{
					SQL = "SELECT gr.gr_id, gr.nazwa_grupy, gr.domyslny_rabat, gr.edit, ''\r\n                                FROM grupa_rabatowa AS gr\r\n                                ORDER BY gr.nazwa_grupy";
				}
				else
				{
					SQL = "SELECT nr_grupy_rabatowej, nazwa, domyslny_rabat, edycja, min_marza\r\n                                FROM S_GRUPA_RABATOWA \r\n                                ORDER BY nazwa";
				}

				PgSqlCommand PGSqC = new PgSqlCommand(SQL, conn);
				PgSqlDataReader PGSqDR = PGSqC.ExecuteReader();
				for (; PGSqDR.Read();)
				{
					lista.Add(PGSqDR[0].ToString() + "|" + PGSqDR[1].ToString() + "|" + PGSqDR[2].ToString() + "|" + PGSqDR[3].ToString() + "|" + PGSqDR[4].ToString());
				}
				PGSqDR.Close();

				return lista;
			}
		}

		/// <summary>
		/// Names only, always from s_grupa_rabatowa regardless of extended mode, sorted
		/// alphabetically.
		/// </summary>
		public List<string> ZwrocNazwyGrupyRabatowe()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> lista=new List<string>();
				PgSqlCommand PGSqC=new PgSqlCommand("select nazwa from S_GRUPA_RABATOWA order by nazwa",conn);
				PgSqlDataReader PGSqDR=PGSqC.ExecuteReader();
				for(;PGSqDR.Read();)
				{
					lista.Add(PGSqDR[0].ToString());
				}
				PGSqDR.Close();

				return lista;
			}
		}

		public bool ZapiszGrupeRabatowa(string nazwaGrupy)
		{
			// ta metoda nie ma obsługi ExtendedMode
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				// Numbers the new group as the current maximum plus one, the same way
				// DodajProfilRabatowy numbers profiles, and leaves the default discount unset.
				// Errors, including those of the MAX query, are logged and return false.
				try
				{
					PgSqlCommand PGSqC = new PgSqlCommand();
					PGSqC.Connection = conn;
					string SQL = "select max(nr_grupy_rabatowej) from s_grupa_rabatowa";
					PGSqC.CommandText = SQL;
					object o = PGSqC.ExecuteScalar();
					int maxNumer = 0;
					int.TryParse(o.ToString(), out maxNumer);

					SQL = "insert into s_grupa_rabatowa (nr_grupy_rabatowej, nazwa) values(:nr, :nazwa)";
					PGSqC.Parameters.AddWithValue("nr", (maxNumer + 1));
					PGSqC.Parameters.AddWithValue("nazwa", nazwaGrupy);
					PGSqC.CommandText = SQL;
					PGSqC.ExecuteNonQuery();
					return true;
				}
				catch (Exception ex)
				{
					SVLog s = new SVLog();
					s.ZapiszBlad("ZapiszGrupeRabatowa", "nazwa = " + nazwaGrupy, ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Uses the same numbering as the single-argument overload and also stores domyslnyRabat.
		/// Here the MAX query runs outside the try, so its failure propagates instead of returning
		/// false.
		/// </summary>
		public bool ZapiszGrupeRabatowa(string nazwaGrupy, decimal domyslnyRabat)
		{
			PgSqlConnection conn = GetConnectionPostG();

			PgSqlCommand PGSqC=new PgSqlCommand();
			PGSqC.Connection=conn;

			string SQL="SELECT MAX(NR_GRUPY_RABATOWEJ) FROM S_GRUPA_RABATOWA";
			PGSqC.CommandText=SQL;
			object o = PGSqC.ExecuteScalar();
			int maxNumer = 0;
			int.TryParse(o.ToString(), out maxNumer);
			SQL="INSERT INTO S_GRUPA_RABATOWA \r\n" +
				"\t\t\t\t\t\t\t\t  (NR_GRUPY_RABATOWEJ,NAZWA,DOMYSLNY_RABAT) \r\n" +
				"\t\t\t\t\t\t\tVALUES(:NR,:NAZWA,:DOMYSLNY_RABAT)";

			PGSqC.Parameters.AddWithValue("NR",(maxNumer + 1));
			PGSqC.Parameters.AddWithValue("NAZWA",nazwaGrupy);
			PGSqC.Parameters.AddWithValue("DOMYSLNY_RABAT",domyslnyRabat);
			PGSqC.CommandText=SQL;
			try
			{
				PGSqC.ExecuteNonQuery();	
				return true;
			}
			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("ZapiszGrupeRabatowa","nrGrupy = " + maxNumer.ToString() + ",nazwa = " + nazwaGrupy,ex);
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

		public bool EdytujGrupeRabatowa(int nrGrupy,string nazwaGrupy)
		{
			// ta metoda nie ma obsługi ExtendedMode
			PgSqlConnection conn = GetConnectionPostG();

			// Renames by number, and returns true even when no group has that number.
			PgSqlCommand PGSqC=new PgSqlCommand("update s_grupa_rabatowa set nazwa = :nazwa "
												+ "where nr_grupy_rabatowej = :nrGr", conn);

			PGSqC.Parameters.AddWithValue("nrGr",nrGrupy);
			PGSqC.Parameters.AddWithValue("nazwa",nazwaGrupy);

			try
			{
				PGSqC.ExecuteNonQuery();	
				return true;
			}
			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("EdytujGrupeRabatowa","nrGrupy = " + nrGrupy.ToString() + ",nazwa = " + nazwaGrupy,ex);
				return false;
			}
			finally
			{
				conn.Close();
			}			

		}

		/// <summary>
		/// Sets the default discount by group name, so every group with exactly that name is
		/// updated.
		/// </summary>
		public bool EdytujGrupeRabatowa(string nazwaGrupy, decimal domyslnyRabat)
		{
			PgSqlConnection conn = GetConnectionPostG();

			PgSqlCommand PGSqC=new PgSqlCommand("UPDATE S_GRUPA_RABATOWA SET DOMYSLNY_RABAT = :DOMYSLNY_RABAT WHERE NAZWA = :NAZWA ",conn);

			PGSqC.Parameters.AddWithValue("NAZWA",nazwaGrupy);
			PGSqC.Parameters.AddWithValue("DOMYSLNY_RABAT",domyslnyRabat);

			try
			{
				PGSqC.ExecuteNonQuery();	
				return true;
			}
			catch(Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("EdytujGrupeRabatowa","nazwa = " + nazwaGrupy,ex);
				return false;
			}
			finally
			{
				conn.Close();
			}			

		}



		/// <summary>
		/// Sets the EDYCJA flag that SprawdzPrawoDoEdycjiRabatu reads. There only "T" grants edit
		/// rights, and any other character denies them.
		/// </summary>
		public bool EdytujGrupeRabatowa (int nrGrupy, char prawoEdycji)
		{
			PgSqlConnection conn = GetConnectionPostG();

			PgSqlCommand PGSqC=new PgSqlCommand("UPDATE S_GRUPA_RABATOWA SET EDYCJA = :PRAWO "
											 + "WHERE NR_GRUPY_RABATOWEJ = :NUMER", conn);

			PGSqC.Parameters.Add("PRAWO", PgSqlType.Char);
			PGSqC.Parameters.Add("NUMER", PgSqlType.Integer);

			PGSqC.Parameters["PRAWO"].Value = prawoEdycji;
			PGSqC.Parameters["NUMER"].Value = nrGrupy;

			try
			{
				PGSqC.ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				SVLog s = new SVLog();
				s.ZapiszBlad("EdytujGrupeRabatowa", "nrGrupy = " + nrGrupy.ToString(), ex);
				return false;
			}
			finally
			{
				conn.Close();
			}

		}
		/// <summary>
		/// Counts the articles, individual discounts and profile values that still reference the
		/// group, returned as "articles|discounts|profileValues", for example "12|0|3". These are
		/// the rows UsunGrupeRabatowa would reassign or delete.
		/// </summary>
		public string SprawdzPodpiecieGrupyRabatowej(int nrGrupy)
		{							  
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				int artkulyPodpiete = 0;

				object o = new PgSqlCommand("select count(*) from artykul where nr_grupy_rabatowej = " + nrGrupy.ToString(), conn).ExecuteScalar();
				if (o != null)
					artkulyPodpiete = o.ToInt();

				int rabatyPodpiete = 0;
				o = new PgSqlCommand("select count(*) from rabat where nr_grupy_rabatowej = " + nrGrupy.ToString(), conn).ExecuteScalar();
				if (o != null)
					rabatyPodpiete = o.ToInt();

				int rabatyProfilePodpiete = 0;
				o = new PgSqlCommand("select count(*) from rabat_profil where nr_grupy_rabatowej = " + nrGrupy.ToString(), conn).ExecuteScalar();
				if (o != null)
					rabatyProfilePodpiete = o.ToInt();

				return artkulyPodpiete.ToString() + "|" + rabatyPodpiete.ToString() + "|" + rabatyProfilePodpiete.ToString();
			}
		}

		/// <summary>
		/// Deletes a group in one transaction and returns 'o' on success, or 'b' after rolling back
		/// and logging. Articles are first moved to the group whose upper-cased name is DOMYSLNA;
		/// if no such group exists, the subquery yields NULL for their group number. Two tables are
		/// then cleared behind savepoints, followed by individual discounts, profile values and
		/// finally the group row.
		/// </summary>
		public char UsunGrupeRabatowa(int nrGrupy)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{							  
				PgSqlTransaction conTrans = conn.BeginTransaction();

				try
				{
					PgSqlCommand PGSqC=new PgSqlCommand("update artykul set nr_grupy_rabatowej=(select nr_grupy_rabatowej from s_grupa_rabatowa where upper(nazwa)='DOMYSLNA') where nr_grupy_rabatowej = :nrGr",conn);

					PGSqC.Parameters.AddWithValue("nrGr",nrGrupy);
					PGSqC.ExecuteNonQuery();

					// In PostgreSQL a failed statement aborts the whole transaction. Rolling back
					// to this savepoint clears that state, so a failure here does not stop the
					// remaining deletes.
					new PgSqlCommand("SAVEPOINT usun_grupe_opcj", conn).ExecuteNonQuery();
					try
					{
						PgSqlCommand PGSqCgpm=new PgSqlCommand("delete from s_grupa_rabatowa_przedzial where nr_grupy_rabatowej = :nrGr",conn);
						PGSqCgpm.Parameters.AddWithValue("nrGr",nrGrupy);
						PGSqCgpm.ExecuteNonQuery();
					}
					catch
					{
						new PgSqlCommand("ROLLBACK TO SAVEPOINT usun_grupe_opcj", conn).ExecuteNonQuery();
					}

					// The savepoint name is reused. PostgreSQL lets the newer savepoint shadow the
					// older one, and ROLLBACK TO targets the most recent.
					new PgSqlCommand("SAVEPOINT usun_grupe_opcj", conn).ExecuteNonQuery();
					try
					{
						PgSqlCommand PGSqCmigr=new PgSqlCommand("delete from migr_grupy_rabat where nr_grupy_rabatowej = :nrGr",conn);
						PGSqCmigr.Parameters.AddWithValue("nrGr",nrGrupy);
						PGSqCmigr.ExecuteNonQuery();
					}
					catch
					{
						new PgSqlCommand("ROLLBACK TO SAVEPOINT usun_grupe_opcj", conn).ExecuteNonQuery();
					}

					// These deletes have no savepoint, so a failure in any of them rolls back the
					// whole deletion, including the article reassignment.
					PgSqlCommand PGSqc=new PgSqlCommand("delete from rabat where nr_grupy_rabatowej = :nrGr",conn);
					PGSqc.Parameters.AddWithValue("nrGr",nrGrupy);
					PGSqc.ExecuteNonQuery();

					PgSqlCommand PGSqcR=new PgSqlCommand("delete from rabat_profil where nr_grupy_rabatowej = :nrGr",conn);
					PGSqcR.Parameters.AddWithValue("nrGr",nrGrupy);
					PGSqcR.ExecuteNonQuery();

					PgSqlCommand PGSqC4=new PgSqlCommand("delete from s_grupa_rabatowa where nr_grupy_rabatowej = :nrGr",conn);
					PGSqC4.Parameters.AddWithValue("nrGr",nrGrupy);
					PGSqC4.ExecuteNonQuery();
					conTrans.Commit();
					return 'o';
				}

				catch(Exception ex)
				{
					conTrans.Rollback();			
					SVLog s = new SVLog();
					s.ZapiszBlad("UsunGrupeRabatowa","nrGrupy = " + nrGrupy.ToString(),ex);
					return 'b';
				}
			}
		}

		/// <summary>
		/// Reads the group's EDYCJA flag by name and returns true only for "T". A missing group,
		/// NULL or any other value gives false. With duplicate names, the first row read decides.
		/// </summary>
		private bool SprawdzPrawoDoEdycjiRabatu(string nazwaGrupy,PgSqlConnection conn)
		{
			PgSqlCommand PGSqC=new PgSqlCommand("SELECT EDYCJA FROM S_GRUPA_RABATOWA WHERE NAZWA = :NAZWA",conn) 
				{Parameters = { {"NAZWA", PgSqlType.VarChar} }} ;
				
			PGSqC.Parameters["NAZWA"].Value=nazwaGrupy;

		   using (PgSqlDataReader r = PGSqC.ExecuteReader())
			{
				while (r.Read())
				{
					if(r.GetValue(0).ToString() == "T")
						return true;
					else
						return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Name-based check on a connection of its own.
		/// </summary>
		public bool SprawdzPrawoDoEdycjiRabatu(string nazwaGrupy)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				return SprawdzPrawoDoEdycjiRabatu(nazwaGrupy,conn);
			}
		}

		/// <summary>
		/// Resolves the number to a name first, so both lookups run on one connection. A number
		/// with no group resolves to an empty name before the flag lookup.
		/// </summary>
		public bool SprawdzPrawoDoEdycjiRabatu(int numerGrupy)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{ 
				return SprawdzPrawoDoEdycjiRabatu(ZwrocNazweGrupyRabatowej(numerGrupy,conn),conn);
			}
		}

		/// <summary>
		/// Connection-sharing variant used by ZapiszRabatyKontrahenta, so the check runs inside
		/// that method's transaction.
		/// </summary>
		private bool SprawdzPrawoDoEdycjiRabatu(int numerGrupy, PgSqlConnection conn)
		{
			return SprawdzPrawoDoEdycjiRabatu(ZwrocNazweGrupyRabatowej(numerGrupy,conn),conn);
		}


		/// <summary>
		/// Writes profile values from lines "groupName;value" in one transaction. Each name is
		/// resolved to a group number, and the row is updated or, when nothing was updated,
		/// inserted. Unknown names are collected as "Brak grupy: name" and skipped. Any error rolls
		/// everything back and returns the single element "BLAD". Example: lines "A;7,5" and
		/// "Xyz;3" with no group named Xyz store the value for A and return one message for Xyz.
		/// </summary>
		public string[] ZapiszRabatyDoProfilu(int prof_id, string[] lista)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> b = new List<string>();

                //Polecenie UPDATE do edycji wartosci rabatow
			    PgSqlCommand PGSqC = new PgSqlCommand("update rabat_profil set wartosc=:wart where nr_profilu=:prof and nr_grupy_rabatowej=:grrab",conn);
				PGSqC.Parameters.Add("wart",PgSqlType.Double);
				PGSqC.Parameters.AddWithValue("prof",prof_id);
				PGSqC.Parameters.Add("grrab",PgSqlType.Integer);

                //Polecenie SELECT do pobierania numeru grupy rabatowej
				PgSqlCommand PGSqDR=new PgSqlCommand("select nr_grupy_rabatowej from s_grupa_rabatowa where nazwa=:nazwa",conn);
				PGSqDR.Parameters.Add("nazwa",PgSqlType.VarChar);

                //Polecenie INSERT do wstawiania nowych wartosci rabatow
				PgSqlCommand PGSqC_=new PgSqlCommand("insert into rabat_profil(nr_grupy_rabatowej,nr_profilu,wartosc) values (:grrab, :prof, :wart)",conn);
				PGSqC_.Parameters.Add("wart",PgSqlType.Double);
				PGSqC_.Parameters.AddWithValue("prof",prof_id);
				PGSqC_.Parameters.Add("grrab",PgSqlType.Integer);

				PgSqlTransaction conTrans = conn.BeginTransaction();
				try	
				{
					foreach(string l in lista)
					{
						//Procedura oczekuje lini w formacie NazwaGrupyRabatowej;Wartosc_rabatu
						string[] linia=l.Split(';');

						PGSqDR.Parameters["nazwa"].Value=linia[0];
						object ob = PGSqDR.ExecuteScalar();

						// A null or empty lookup result is treated as a missing group.
						if(ob != null && ob.ToString()!="")
						{
							int nrGrupyRab=Convert.ToInt32(ob);
							// Commas are turned into dots before conversion with nfi. A value that
							// fails to convert throws and rolls back all lines.
							PGSqC.Parameters["wart"].Value=Convert.ToDecimal(linia[1].Replace(',','.'),nfi);
							PGSqC.Parameters["grrab"].Value=nrGrupyRab;

							// The UPDATE runs first. An affected count of 0 means this profile has
							// no row for the group, so the same value is inserted.
							if(PGSqC.ExecuteNonQuery()==0)
							{
								PGSqC_.Parameters["wart"].Value=Convert.ToDecimal(linia[1].Replace(',','.'),nfi);
								PGSqC_.Parameters["grrab"].Value=nrGrupyRab;
								PGSqC_.ExecuteNonQuery();
							}
						}
						else 
						{
							b.Add("Brak grupy: " + linia[0]);
						}
					}
					conTrans.Commit();
					return b.ToArray();
				}
				catch(Exception ex)
				{
					conTrans.Rollback();
					SVLog s = new SVLog();
					s.ZapiszBlad("ZapiszRabatyDoProfilu","prof_id=" + prof_id.ToString(),ex);
					b=new List<string>();
					b.Add("BLAD");
					return b.ToArray();
				}
			}
		}

		/// <summary>
		/// Deletes all individual discounts of the customer outside any transaction. Errors
		/// propagate to the caller.
		/// </summary>
		public void UsunRabatyIndywidualne(int kontr_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand PGSqC = new PgSqlCommand("delete from rabat where kontr_id=" + kontr_id.ToString(),conn);

				PGSqC.ExecuteNonQuery();								 
			}
		}

		/// <summary>
		/// Applies "group|margin" entries on the caller's connection. A margin of 0 deletes the
		/// customer's row for that group; any other value inserts the row, or overwrites min_marza
		/// when the key already exists. Groups not listed keep their current rows. Example: entries
		/// for group 5 with a nonzero margin and for group 8 with 0 upsert group 5 and delete group
		/// 8.
		/// </summary>
		public bool ZapiszKontrMinMarza(int kontr_id, string[] lista_min_marza, PgSqlConnection conn)
		{
			{
				try
				{
					PgSqlCommand PGSqC1 = new PgSqlCommand("insert into kontr_min_marza(kontr_id, nr_grupy_rabatowej, min_marza)\r\n" +
														"\t\t\t\t\t\t\t\t\t\t\t\tvalues (:kid, :grrab, :minm)\r\n" +
														"\t\t\t\t\t\t\t\t\t\t\t\ton conflict (kontr_id, nr_grupy_rabatowej) do update set min_marza=:minm", conn);
					PGSqC1.Parameters.Add("kid", kontr_id);
					PGSqC1.Parameters.Add("grrab", 1);
					PGSqC1.Parameters.Add("minm", PgSqlType.Numeric);

					PgSqlCommand PGSqC2 = new PgSqlCommand("delete from kontr_min_marza where kontr_id=:kid and nr_grupy_rabatowej=:grrab", conn);
					PGSqC2.Parameters.Add("kid", kontr_id);
					PGSqC2.Parameters.Add("grrab", 1);

					foreach(string s in lista_min_marza)
					{
						string[] dane = s.Split('|');
						int nr_grupy_rabatowej = dane[0].ToInt();
						decimal min_marza = dane[1].ToDecimal();

						// Zero works as a removal marker, so this method never stores a zero
						// minimum margin.
						if(min_marza == 0)
						{
							PGSqC2.Parameters["grrab"].Value = nr_grupy_rabatowej;
							PGSqC2.ExecuteNonQuery();
						}
						else
						{
							PGSqC1.Parameters["grrab"].Value = nr_grupy_rabatowej;
							PGSqC1.Parameters["minm"].Value = min_marza;
							PGSqC1.ExecuteNonQuery();
						}
					}
					// Errors are logged and reported as false instead of rethrown.
					return true;
				}
				catch(Exception ex)
				{
					SVLog s = new SVLog();
					s.ZapiszBlad("ZapiszKontrMinMarza", "", ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Copies every row of s_grupa_rabatowa into grupa_rabatowa with the same ids. A NULL
		/// default discount becomes 0, parent and price range are left empty, and edit is false.
		/// The id sequence is then moved past the highest id on a separate connection, after the
		/// insert's connection is disposed.
		/// </summary>
		public void SynchronizujGrupaRabatowa()
		{
			using(PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand PGSqC = new PgSqlCommand("INSERT INTO grupa_rabatowa (gr_id, nazwa_grupy, domyslny_rabat, rodzic_id, przedzial_cenowy_id, edit) " +
					"SELECT sgr.nr_grupy_rabatowej, sgr.nazwa, COALESCE(sgr.domyslny_rabat, 0), NULL, NULL, false " +
					"FROM s_grupa_rabatowa sgr; ", conn);
								  
				PGSqC.ExecuteNonQuery();
			}
			SetSquenceGrupaRabatowaToMaxValue();
		}

		/// <summary>
		/// Procedura ustawia sekwencje grupa_rabatowa_gr_id_seq na maksymalną wartośc która istnieje na tabeli mbiz.grupa_rabatowa
		/// </summary>
		private void SetSquenceGrupaRabatowaToMaxValue()
		{
			using(PgSqlConnection conn = GetConnectionPostG())
			{
				// setval with MAX+1 makes the next nextval return MAX+2. For example, MAX 40 leads
				// to 42 as the next id.
				PgSqlCommand PGSqC = new PgSqlCommand("SELECT setval('grupa_rabatowa_gr_id_seq', (SELECT MAX(gr_id) FROM grupa_rabatowa)+1);", conn);
								  
				PGSqC.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns the id and name of every group in grupa_rabatowa, sorted by name, as the first
		/// table the adapter fills.
		/// </summary>
		public DataTable ZwrocGrupyRabatoweKsztaltowanieCeny()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				DataSet ds = new DataSet();
				PgSqlCommand PGSqC =new PgSqlCommand();
				PGSqC.Connection=conn; 
				string SQL="SELECT gr_id, nazwa_grupy FROM grupa_rabatowa ORDER BY nazwa_grupy";
				PGSqC.CommandText=SQL;
				PgSqlDataAdapter PGSqDA=new PgSqlDataAdapter(PGSqC);
				PGSqDA.Fill(ds);
				return ds.Tables[0];
			}
		}

		/// <summary>
		/// Returns every price range with its id and data column.
		/// </summary>
		public DataTable ZwrocPrzedzialyCenoweKsztaltowanieCeny()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				DataSet ds = new DataSet();
				PgSqlCommand PGSqC = new PgSqlCommand
			{
				Connection = conn
			};
				string SQL="SELECT przedzial_cenowy_id, data FROM przedzial_cenowy";
				PGSqC.CommandText=SQL;
				PgSqlDataAdapter PGSqDA=new PgSqlDataAdapter(PGSqC);
				PGSqDA.Fill(ds);
				return ds.Tables[0];
			}
		}

		/// <summary>
		/// Returns every rotation with its default value and the price range it belongs to.
		/// </summary>
		public DataTable ZwrocRotacjeKsztaltowanieCeny()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				DataSet ds = new DataSet();
				PgSqlCommand PGSqC = new PgSqlCommand
			{
				Connection = conn
			};
				string SQL="SELECT rot_id, nazwa_rotacji, wartosc_domyslna, przedzial_cenowy_id FROM rotacja";
				PGSqC.CommandText=SQL;
				PgSqlDataAdapter PGSqDA=new PgSqlDataAdapter(PGSqC);
				PGSqDA.Fill(ds);
				return ds.Tables[0];
			}
		}
	}
}
