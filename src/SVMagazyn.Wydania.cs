/*
 * Reads and updates warehouse issue records (magazyn_wydanie) linked to warehouse documents, for
 * lists, print queueing, scan checks and shortage entry. Each public query or workflow method
 * opens its own connection through GetConnectionPostG, while the status helpers run on a
 * connection the caller passes in. The status column drives the flow. Printing sets status 1.
 * Verification marks the warehouse scan when the stored status is 1 and the forwarding scan when
 * it is 2. Saving shortages sets 3, and UstawStatusDokumentWydany sets 4, the value the history
 * query filters on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Models;

namespace SelroTro.MotoDB
{

	//Modul Magazyn
	public partial class SVMagazyn: SVDBManager
	{
		/// <summary>
		/// Lists issues with status 4 whose document date falls in the range for one branch, newest
		/// issue id first. The three user joins are left outer, so an issue with no scan or print
		/// user still appears, with a null name.
		/// </summary>
		public DataSet ZwrocDokumentyWydaniaHistoryczne( DateTime dataOd, DateTime dataDo, int filia_id ) 
		{
			using( var conn = this.GetConnectionPostG()) 
			{
				DataSet dsRet = new DataSet();
				var cmd = new PgSqlCommand(@"select dm.numer numer_wz, dm.data_wystawienia ,k.skrot,mw.priorytet, 
													mw.skan_mag,mw.skan_mag_data, umag.nazwisko_imie uzyt_mag,
													mw.skan_sp,mw.skan_sp_data,usp.nazwisko_imie uzyt_sp, 
													mw.wydruk, mw.wydruk_data, uwd.nazwisko_imie uzyt_wd 
									from dokument_mag dm left outer join kontrahent k on dm.kontr_id = k.kontr_id,
													magazyn_wydanie mw left outer join uzytkownik umag on MW.SKAN_mag_uzyt = umag.uzyt_id
																				left outer join uzytkownik usp on MW.SKAN_SP_UZYT = usp.uzyt_id
																				left outer join uzytkownik uwd on mw.wydruk_uzyt = uwd.uzyt_id
									where 
										mw.dokmag_id= dm.dokmag_id
										and mw.status = 4
										and date(dm.data_wystawienia) >= :dataOd
										and date(dm.data_wystawienia) <= :dataDo 
										and dm.filia_id = :fid
									order by mw.wydanie_id desc", conn);
				// Only the lower bound is truncated to a date here, while the SQL compares the
				// date part of data_wystawienia against both bounds.
				cmd.Parameters.AddWithValue( "dataOd", dataOd.Date );
				cmd.Parameters.AddWithValue( "dataDo", dataDo );
				cmd.Parameters.AddWithValue( "fid", filia_id );
				var dbAdapter = new PgSqlDataAdapter( cmd );
				dbAdapter.Fill( dsRet );
				return dsRet;
			}
		}

        /// <summary>
        /// Lists reported shortages for documents dated in the range for one branch. ilosc_jest is
        /// the recorded shortage quantity and ilosc_bylo the original position quantity. Because
        /// these are plain inner joins, a shortage with no matching position, article, document or
        /// user is not returned.
        /// </summary>
        public DataSet ZwrocZgloszoneBrakiMagazynowe( DateTime dataOd, DateTime dataDo, int filia_id ) 
		{
			using( var conn = this.GetConnectionPostG()) 
			{
				DataSet dsRet = new DataSet();
				var cmd = new PgSqlCommand(@"SELECT a.prefiks, a.indeks, a.nazwa, mwb.ilosc ilosc_jest,poz.ilosc ilosc_bylo, 
													mwb.data_utworzenia, u.nazwisko_imie, dm.numer 
									FROM magazyn_wydanie_braki mwb, pozycja poz , artykul a , dokument_mag dm, uzytkownik u
									WHERE mwb.poz_id = poz.poz_id 
										and poz.art_id = a.art_id
										and poz.dokmag_id = dm.dokmag_id
										and mwb.uzyt_id = u.uzyt_id
										and date(dm.data_wystawienia) >= :dataOd
										and date(dm.data_wystawienia) <= :dataDo
										and dm.filia_id = :fid
									order by braki_id desc", conn);
				cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
				cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
				cmd.Parameters.AddWithValue( "fid", filia_id );
				var dbAdapter = new PgSqlDataAdapter( cmd );
				dbAdapter.Fill( dsRet );
				return dsRet;
			}
		}

		/*
		* Funkcja, która dodaje pozycje dokumentu do kolejki wydruków.
		*/
		public bool WydrukujDokumentyWydania( int wydanie_id, int dokmag_id, int uzyt_id, int filia_id, string pc_id, bool kopia_kierowcy, string rodzaj ) 
		{
			using( var conn = this.GetConnectionPostG()) 
			{
				// The queue inserts and the status update share this transaction, so they are
				// committed or rolled back together.
				var trans = conn.BeginTransaction();
				try 
				{
					// A '|' anywhere in pc_id means the job carries no branch: the pipes are
					// stripped and filia_id is forced to 0, so FILIA_ID is stored as SQL null. For
					// example "PC7|" becomes "PC7" and is queued as "PC7W".
					if( pc_id.IndexOf('|') != -1)
					{
						pc_id = pc_id.Replace("|","");
						filia_id = 0;
					}

					PgSqlCommand cmd;
					//jesli jest zaznaczona opcja wydrukuj kopie dla kierwoy
					
					string textCmd = "null";
					// The SQL text gets either the literal null or the :FILIAID placeholder, and
					// the parameter is added only in the second case, so placeholders and
					// parameters always match.
					if( filia_id > 0 )
					{
						textCmd = ":FILIAID";
					}
					cmd = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
										STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
										STATUS, ZNACZNIK, FILIA_ID)
									values
										(
										:DOK_ID, :RODZAJ_DOK, :PC_ID, 'K', 
										'K', :UZYT_ID, :DATA_WPROWADZENIA, 'Z', 
										'N', 'B'," + textCmd + ") ", conn );
					cmd.Parameters.AddWithValue("DOK_ID", dokmag_id);
					cmd.Parameters.AddWithValue("RODZAJ_DOK",rodzaj);
					cmd.Parameters.AddWithValue("PC_ID",pc_id + "W");
					if( filia_id > 0)
					{
						cmd.Parameters.AddWithValue("FILIAID",filia_id);
					}
					cmd.Parameters.AddWithValue("UZYT_ID",uzyt_id);
					cmd.Parameters.AddWithValue("DATA_WPROWADZENIA",DateTime.Now);
					cmd.ExecuteNonQuery();		
					// Running the same command again inserts a second, identical queue row, which
					// serves as the driver's copy.
					if( kopia_kierowcy )
					{
						cmd.ExecuteNonQuery();
					}					
					//ustawienie stanu wydrukowane
					cmd = new PgSqlCommand(@"update magazyn_wydanie set wydruk = 'T',status = 1 ,wydruk_data  = now(), wydruk_uzyt = :uzid 
											where wydanie_id = :wid", conn);
					// After queueing, the issue is marked printed with a timestamp and set to
					// status 1, the status WeryfikujDokumentWydania expects before it records the
					// warehouse scan.
					cmd.Parameters.AddWithValue("uzid", uzyt_id);
					cmd.Parameters.AddWithValue("wid", wydanie_id);
					cmd.ExecuteNonQuery();	
					trans.Commit();
					return true;
				} 
				catch( Exception ex ) 
				{
					// Any failure undoes every queue row and the status change, logs the ids and
					// reports false instead of throwing.
					trans.Rollback();
					var log = new SVLog();
					log.ZapiszBlad("WydrukujDokumentyWydania", "wydanie_id = " + wydanie_id.ToString() + ", dok_id = " + dokmag_id.ToString(), ex);
					return false;
				}				
			}
		}

		/*
		*	Funkcja sprawdza status oraz nr dokumentu magazynowego
		*	Jak status jest prawidłowy to robi odhaczenie czy zweryfikował magazyn czy Spedycja
		*	return status = {0 - nie znaleźl wydania o zadanym id, 1- znalazł}
		*/
		public string[] WeryfikujDokumentWydania( int wydanie_id,int status, int uzyt_id ) 
		{
			using( var conn = this.GetConnectionPostG()) 
			{
				// The result is ["1", stored status, document number] when found, ["0", ""] when
				// no issue has this id, and ["-1", ""] on an exception.
				string[] retRec = new string[0];
				try 
				{
					var cmd = new PgSqlCommand(@"select mw.status, dm.numer from magazyn_wydanie mw , dokument_mag dm 
								  where mw.dokmag_id = dm.dokmag_id
									and mw.wydanie_id = :wid ", conn);
					cmd.Parameters.AddWithValue("wid",wydanie_id);
					var dbReader = cmd.ExecuteReader();
					if( dbReader.Read() ) 
					{
						retRec = new string[] { "1", dbReader.GetValue( dbReader.GetOrdinal("status") ).ToString(), dbReader.GetValue( dbReader.GetOrdinal("numer")).ToString() };
					}
					else 
					{
						retRec = new string[] { "0", "" };  //nie znaleziono wydania o zadnym id
					}
					// The reader is closed before the same connection runs the update.
					dbReader.Close();
					//weryfikacja - status prawidlowy wykonanie update ustawiany juz na end
					if( retRec[0] == "1" && retRec[1] == status.ToString() )
					{
						string modify_field = "";
						if( status == 1)
						{
							modify_field = "skan_mag";    
						}
						if( status == 2) 
						{
							modify_field = "skan_sp";       
						}
						// The column names are built from modify_field, so skan_mag and skan_sp
						// each need the matching _data and _uzyt columns.
						cmd = new PgSqlCommand(@"update magazyn_wydanie set " + modify_field + " = 'T'," + modify_field +"_data  = current_date, " + modify_field + @"_uzyt = :uzid 
											where wydanie_id = :wid", conn);
						cmd.Parameters.AddWithValue( "wid", wydanie_id );
						cmd.Parameters.AddWithValue( "uzid", uzyt_id );
						cmd.ExecuteNonQuery();		
					}
					return retRec;
				} 
				catch( Exception ex ) 
				{
					var log = new SVLog();
					log.ZapiszBlad("WeryfikujDokumentWydania", "wydanie_id = " + wydanie_id.ToString() + "status = " + status.ToString() , ex);
					return new string[] { "-1", "" }; 
				}
			}
		}

		/*
		* Zwraca pozycje do wydania wraz z odpowiednimi rekordami pracowników wykonujących kolejna prace
		*/
		public DataSet ZwrocPozycjeDoWydania( int wydanie_id ) 
		{
			// Returns only positions with status 'O' on the issue's document, sorted by prefix and
			// index, with the name taken from zmieniona_nazwa. poz_id is the value
			// ZapiszBrakiWydania expects in its entries.
			using( var conn = this.GetConnectionPostG()) 
			{
				DataSet dsRet = new DataSet();
				var cmd = new PgSqlCommand(@"select poz.poz_id,art.prefiks,art.indeks,poz.zmieniona_nazwa nazwa, poz.ilosc
									from magazyn_wydanie mw, dokument_mag dm, pozycja poz, artykul art
									where mw.dokmag_id = dm.dokmag_id
									and dm.dokmag_id = poz.dokmag_id 
									and poz.art_id = art.art_id
									and poz.status = 'O'
									and mw.wydanie_id = :wid
									order by prefiks, indeks", conn);
				cmd.Parameters.AddWithValue("wid",wydanie_id);
				var dbAdapter = new PgSqlDataAdapter( cmd );
				dbAdapter.Fill( dsRet );
				return dsRet;
			}
		}

		/*
		* Wpis pozycji brakujacych - pozycje  nie trafia do list gdy program zaznaczy, ze wydanie zostalo zakonczone.
		*/
		public void ZapiszBrakiWydania( string[] listaPoz, int wydanie_id, int uzyt_id ) 
		{
			using( var conn = this.GetConnectionPostG()) 
			{
				var trans = conn.BeginTransaction();
				string insertSQL = @"insert into magazyn_wydanie_braki (poz_id,ilosc,uzyt_id)
															values (:poid,:il,:uzid)";
				try 
				{
					// One command is prepared once and reused, and only the two value parameters
					// change per entry.
					var cmd = new PgSqlCommand( insertSQL, conn );
					cmd.Parameters.Add("poid", PgSqlType.Double);
					cmd.Parameters.Add("il", PgSqlType.Double);
					cmd.Parameters.AddWithValue("uzid",uzyt_id);
					foreach( string rec in listaPoz ) 
					{
						// Each entry has the form "poz_id|ilosc". For example "1532|2.5" inserts
						// poz_id 1532 with quantity 2.5. An entry without a second part throws,
						// which rolls back every row already inserted.
						var splRec = rec.Split('|');
						cmd.Parameters["poid"].Value = splRec[0].ToInt();  //poz_id
						cmd.Parameters["il"].Value = splRec[1].ToDecimal();  //ilosc
						cmd.ExecuteNonQuery();
					}
					//status - 3 bo wysyla sie do wenlogistyki..
					if( !this.UstawStatusWydaniaDokumentu( 3, wydanie_id, conn ) )
						throw new Exception();
					trans.Commit();
				} 
				catch( Exception ex ) 
				{
					trans.Rollback();
					var log = new SVLog();
					log.ZapiszBlad("ZapiszBrakiWydania", "wydanie_id = " + wydanie_id.ToString() , ex);
					// Unlike the other workflow methods, this one logs and then rethrows, so
					// callers must handle the exception.
					throw;
				}
			}
		}
		
		//	PROCEDURY  POMOCNICZE
		/*
		* status 1 - magazyn; 2- spedycja, 3 - wenlogistyka, 4 - zakończony
		*/
		private bool UstawStatusWydaniaDokumentu( int status, int wydanie_id, PgSqlConnection conn ) 
		{
			// Errors are logged and reported as false rather than thrown, so a caller inside a
			// transaction must check the result itself; ZapiszBrakiWydania then rolls back and
			// throws.
			try 
			{
				// No connection is opened here; the update runs on the caller's connection.
				var cmd = new PgSqlCommand(@"update magazyn_wydanie set status = :stat where wydanie_id = :wdid",conn  );
				cmd.Parameters.AddWithValue("wdid", wydanie_id);
				cmd.Parameters.AddWithValue("stat", status);
				cmd.ExecuteNonQuery();
				return true;
			} 
			catch( Exception ex ) 
			{
				var log = new SVLog();
				log.ZapiszBlad("UstawStatusWydaniaDokumentu", "wydanie_id = " + wydanie_id.ToString() + "; status = " + status.ToString() , ex);
				return false;
			}

		}
		
		public  bool UstawStatusDokumentWydany( PgSqlConnection conn, int dokmagId )
		{
			try
			{
				// The match is by dokmag_id, so every issue row of the document is set to status
				// 4. That makes them visible to ZwrocDokumentyWydaniaHistoryczne.
				var cmd = new PgSqlCommand(@"update magazyn_wydanie set status = :stat where dokmag_id = :dokmagid",conn  );
				cmd.Parameters.AddWithValue("dokmagid", dokmagId);
				cmd.Parameters.AddWithValue("stat", 4);
				cmd.ExecuteNonQuery();
				return true;
			} 
			catch( Exception ex ) 
			{
				var log = new SVLog();
				log.ZapiszBlad("UstawStatusDokumentWydany", $"dokmag_id = {dokmagId} " , ex);
				return false;
			}
		}

		public bool UstawStatusDokumentWydany(PgSqlConnection conn, int dokmagId, PgSqlTransaction transaction)
		{
			try
			{
				// This overload enlists the command in the caller's transaction explicitly.
				// Otherwise it behaves like the two-argument version, including logging and
				// returning false on error.
				var cmd = new PgSqlCommand(@"update magazyn_wydanie set status = :stat where dokmag_id = :dokmagid", conn, transaction);
				cmd.Parameters.AddWithValue("dokmagid", dokmagId);
				cmd.Parameters.AddWithValue("stat", 4);
				cmd.ExecuteNonQuery();

				return true;
			}
			catch( Exception ex)
			{
				var log = new SVLog();
				log.ZapiszBlad("UstawStatusDokumentWydany", $"dokmag_id = {dokmagId} ", ex);

				return false;
			}
		}

		/// <summary>
		/// Metoda zwraca listę artykułów z tabeli artykul join magazyn, które mają stan, ale nie mają lokalizacji
		/// </summary>
		/// <returns>Lista artykułów z tabeli artykul, które mają stan, ale nie mają lokalizacji</returns>
		public List<LocalisationStatus> GetAllArticlesWithoutLocalisations(int selectedBranch, string selectedWarehouse)
		{
			// Selects articles of rodzaj 'T' with positive total stock in the named warehouse of
			// the branch that have no mag_lokalizacja row for that stock record's mag_id.
			string query = @"SELECT art.art_id, art.prefiks, art.indeks, art.nazwa, mag.stan_calkowity, mag.stan_wz, mag.stan_rezerwacji
                            FROM magazyn mag
                            JOIN artykul art ON mag.art_id = art.art_id AND art.rodzaj = 'T'  
                            RIGHT JOIN s_magazyn smag ON smag.nr_magazynu = mag.nr_magazynu 
							WHERE smag.nazwa = :selectedWarehouse 
							AND smag.filia_id = :selectedBranch 
							AND mag.stan_calkowity > 0 
							AND mag.art_id NOT IN 
								(SELECT DISTINCT(art_id) FROM mag_lokalizacja where mag_id = mag.mag_id)";

			try
			{
				using (var conn = this.GetConnectionPostG())
				{
					// Dapper binds the anonymous object's properties to :selectedBranch and
					// :selectedWarehouse by name. Each row comes back as a dynamic object, and its
					// columns are read by the SQL names.
					var result = conn.Query<dynamic>(query, new { selectedBranch, selectedWarehouse });
					return result.Select(s => new LocalisationStatus
					{
						ArticleID = (int)s.art_id,
						Prefix = s.prefiks,
						Index = s.indeks,
						Name = s.nazwa,
						WarehouseQty = (double)s.stan_calkowity,
						WZ = (double)s.stan_wz,
						RZ = (double)s.stan_rezerwacji
					}).ToList();
				}
			}
			catch (Exception ex)
			{
				var log = new SVLog();
				log.ZapiszBlad("GetAllArticlesWithoutLocalisations", "Metoda zwracająca artykuły posiadające stan ale nie posiadające lokalizacji", ex);
				// Because errors return an empty list, a caller cannot tell a failure from a
				// warehouse in which every stocked article has a location.
				return new List<LocalisationStatus>(); //W przypadku błędu, zwracamy pustą listę
			}
		}
	}
}
