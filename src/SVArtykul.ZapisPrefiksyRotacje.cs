/*
 * Writes articles, prefixes, rotations and kits to a PostgreSQL database for SVArtykul. Insert and
 * update methods build their SQL from lists of pipe-separated strings: the first part is a column
 * or a full "column=value" expression, the second a value, and the third a type letter. Writes run
 * in a transaction, and exceptions raised inside it are rolled back and passed to SVLog instead of
 * being rethrown. Results come back as a status char ('s' duplicate key, 'z' stale record_update,
 * 'b' error, 'o' success) or as a bool. Article, prefix and rotation updates also record the
 * changed fields through SVHistoria.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Dapper;
using SelroTro.Ogolne;
using System.Globalization;

namespace SelroTro.MotoDB {
	public partial class SVArtykul : SVDBManager {
		/// <summary>
		/// Metoda do aktualizacji danych artykułu w bazie
		/// </summary>
		/// <param name="ListaUpdate">Pola do zaktualizowania w bazie, format: "nazwa_kolumny=wartosc|format"</param>
		/// <param name="prefiks_indeks">Prefiks i symbol artykułu</param>
		/// <param name="sprawdzPrefInd">Czy sprawdzać, czy prefiks_indeks istnieje w bazie</param>
		/// <param name="art_id">ID artykułu do aktualizacji</param>
		/// <param name="cena_Spec">Cena specjalna</param>
		/// <param name="cena_spec_dataod">Obowiązuje od</param>
		/// <param name="cena_spec_datado">Obowiązuje do</param>
		/// <param name="kontr_id">ID kontrahenta nowej ceny specjalnej</param>
		/// <param name="record_update">Poprzednia wartość record_update</param>
		/// <returns>'s' - prefiks_indeks już istnieje, 'b' - błąd, 'z' - zły record_update, 'o' - OK</returns>
		public char AktualizujArtykul(List<string> ListaUpdate,string prefiks_indeks
			,bool sprawdzPrefInd,int art_id,decimal cena_Spec
			,DateTime cena_spec_dataod,DateTime cena_spec_datado,int kontr_id,int record_update,int uzyt_id, decimal cena_Spec_przedZmiana) {
			//Ustawienie prawidłowej daty
			DateTimeFormatInfo di = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
			// The date format is a clone with a day-month-year pattern. Every DateTime.Parse below
			// uses it, so date entries must be written that way, and changing the clone leaves the
			// shared culture object untouched.
			di.ShortDatePattern = "dd-MM-yyyy";
			SVKontrahent kDB = new SVKontrahent();
			// The contractor's short name labels the special-price history entry. When kontr_id is
			// 0 no lookup is made and the label stays empty.
			string cenaDlaKogo = kontr_id == 0 ? "" : kDB.ZwrocSkrotKontrahenta(kontr_id);
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = null;
				// The duplicate check runs before the transaction starts, so an existing
				// prefiks_indeks returns 's' without writing anything.
				if (sprawdzPrefInd) {
					cmd = new Devart.Data.PostgreSql.PgSqlCommand("select 1 from artykul where  prefiks_indeks=:prefiks_indeks", db);
					cmd.Parameters.AddWithValue("prefiks_indeks", prefiks_indeks ?? "");
					if (cmd.ExecuteScalar() != null) return 's';
				}
				string cmd_str = "update artykul set ";
				// Builds the SET clause. A three-part entry becomes "col=:col" and is bound later
				// as a date. Any other entry's first part is pasted in as it stands, so it must
				// already be an expression like "nazwa='X'", taken from "nazwa='X'|old".
				foreach (string ss in ListaUpdate) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					if (s.Length == 3) cmd_str += s[0] + "=:" + s[0] + ",";
					else cmd_str += s[0] + ",";
				}
				// The clause always ends with these two assignments, so no trailing comma is left.
				// record_update is bumped, for example from 7 to 8.
				cmd_str += "data_modyfikacji=current_timestamp, record_update=" + (record_update + 1).ToString();
				// The WHERE clause also matches the old record_update, bound as :ru. A concurrent
				// writer that already bumped it makes the update hit zero rows.
				cmd_str += " where art_id=" + art_id.ToString() + " and record_update=:ru";

				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				int id_zastepnika = int.MinValue;
				// A second pass binds the three-part entries as Date parameters. It also takes the
				// new replacement id from an entry such as "id_zastepnika=42|17", which yields 42.
				// The value "null" leaves the id at int.MinValue, so nothing is cascaded.
				foreach (var item in ListaUpdate) {
					var s = item.Split(new char[] { '|' });
					if (s.Length == 3) cmd.Parameters.Add(s[0], Devart.Data.PostgreSql.PgSqlType.Date).Value = DateTime.Parse(s[1], di);
					if (s[0].StartsWith("id_zastepnika") && s[0].Split(new char[] { '=' })[1].Trim() != "null")
						id_zastepnika = Convert.ToInt32(s[0].Split(new char[] { '=' })[1]);
				}
				cmd.Parameters.Add("ru", Devart.Data.PostgreSql.PgSqlType.Int).Value = record_update;
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					int i = cmd.ExecuteNonQuery();
					// Zero rows means art_id is missing or record_update has changed since the
					// caller read it. The transaction is rolled back and 'z' is returned.
					if (i == 0) { tr.Rollback(); return 'z'; }
					// Special-price handling only runs for a real contractor. A price of 0 deletes
					// that contractor's price, and any other price is upserted.
					if (kontr_id != 0) {
						if (cena_Spec != 0) {
							// Moves the end date to the last second of that day, so day D 00:00
							// becomes D 23:59:59. DateTime.MaxValue is skipped because AddDays(1)
							// on it would throw ArgumentOutOfRangeException.
							if (cena_spec_datado.Date != DateTime.MaxValue.Date)
								cena_spec_datado = cena_spec_datado.AddDays(1).AddSeconds(-1);
							// The command object is reused, so the old article parameters must be
							// cleared first.
							cmd.Parameters.Clear();
							cmd.CommandText = "update cennik_kontrahenta set cena = :cena, data_od=:dataod, data_do=:datado where kontr_id = :kid and art_id = :aid";
							cmd.Parameters.AddWithValue("cena", cena_Spec);
							cmd.Parameters.AddWithValue("dataod", cena_spec_dataod);
							cmd.Parameters.AddWithValue("datado", cena_spec_datado);
							cmd.Parameters.AddWithValue("kid", kontr_id);
							cmd.Parameters.AddWithValue("aid", art_id);
							// This is update-then-insert. If no price row exists for the pair, the
							// insert reuses the parameters already bound.
							if (cmd.ExecuteNonQuery() == 0) {
								cmd.CommandText = @"insert into cennik_kontrahenta 
															( kontr_id,art_id,cena,data_od,data_do) 
														values (:kid,:aid,:cena,:dataod,:datado) ";
								cmd.ExecuteNonQuery();
							}
						}
						else {
							cmd.Parameters.Clear();
							cmd.CommandText = "delete from cennik_kontrahenta where kontr_id = :kid and art_id = :aid";
							cmd.Parameters.AddWithValue("kid", kontr_id);
							cmd.Parameters.AddWithValue("aid", art_id);
							cmd.ExecuteNonQuery();
						}
						// Appends the price change to the caller's list, which is also mutated, in
						// the form "cenaSpecjalna_<skrot>=<new>|<old>". The new value's comma is
						// turned into a dot, so 12,50 becomes "12.50".
						ListaUpdate.Add(string.Format("cenaSpecjalna_{0}={1}|{2}", cenaDlaKogo, cena_Spec.ToString().Replace(',', '.'), cena_Spec_przedZmiana));
					}
					// The replacement cascade runs before Commit, so an exception there lands in
					// the catch block instead of committing.
					if (id_zastepnika != int.MinValue) AktualizujListeZastepnikow(db, art_id, id_zastepnika, uzyt_id);
					tr.Commit();
					// History is written after Commit. A 'b' from this branch therefore does not
					// mean the article row is unchanged.
					SVHistoria hi = new SVHistoria();
					if (hi.ZapiszWHistorii(uzyt_id, "ARTYKUL", art_id, ListaUpdate)) return 'o';
					else return 'b';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("AktualizujArtykul", "art_id=" + art_id.ToString(), er);
				}
				// Reached only after the catch, so every exception inside the transaction ends as
				// 'b'.
				return 'b';
			}
		}

		/// <summary>
		/// Points every article returned by ZwrocArtykulyZastepowane for artId at the new
		/// replacement. Each one gets a history entry "id_zastepnika=&lt;new&gt;|&lt;artId&gt;"
		/// before its row is updated. The replacement itself is skipped so it never names itself.
		/// </summary>
		private void AktualizujListeZastepnikow(Devart.Data.PostgreSql.PgSqlConnection polaczenie, int artId, int zastepnikId, int uzytId) {
			var history = new SVHistoria();
			var artykulyWMagazynie = ZwrocArtykulyZastepowane(polaczenie, artId);
			foreach(var artykul in artykulyWMagazynie) {
				var lista = new List<String>();
				if(artykul != zastepnikId) {
					lista.Add("id_zastepnika=" + zastepnikId + "|" + artId);
					history.ZapiszWHistorii(uzytId, "ARTYKUL", artykul, lista, polaczenie);
					AktualizujZastepnik(polaczenie, artykul, zastepnikId);
				}
			}
		}

		/// <summary>
		/// Sets id_zastepnika on one article through the caller's connection, with both values
		/// bound as parameters.
		/// </summary>
		private void AktualizujZastepnik(Devart.Data.PostgreSql.PgSqlConnection polaczenie, int artId, int zastepnikId) {
			using(var fixIdZastepnika = new Devart.Data.PostgreSql.PgSqlCommand("update artykul set id_zastepnika = :idZastepnika where art_id = :artId", polaczenie)) {
				fixIdZastepnika.Parameters.AddWithValue("idZastepnika", zastepnikId);
				fixIdZastepnika.Parameters.AddWithValue("artId", artId);
				fixIdZastepnika.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts an article and returns 's' if prefiks_indeks is taken. An art_id of 0 draws the
		/// next value from artykul_art_id_seq and hands it back through ref, and any other art_id
		/// is used as given. Every entry needs three parts because s[2] is read.
		/// </summary>
		public char ZapiszArtykul(List<string> ListaInsertArt, string prefiks_indeks, decimal cena_Spec
			, DateTime cena_spec_dataod, DateTime cena_spec_datado, int kontr_id, int uzyt_id, ref int art_id) {
			Dictionary<string, string> Par = new Dictionary<string, string>();
			//Ustawienie prawidłowej daty
			DateTimeFormatInfo di = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
			di.ShortDatePattern = "dd-MM-yyyy";
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand("select 1 from artykul where prefiks_indeks=:prefiks_indeks", db);
				cmd.Parameters.AddWithValue("prefiks_indeks", prefiks_indeks ?? "");
				if (cmd.ExecuteScalar() != null) return 's';
				if (art_id == 0) {
					Devart.Data.PostgreSql.PgSqlCommand cmdseq = new Devart.Data.PostgreSql.PgSqlCommand("select nextval('artykul_art_id_seq')", db);
					art_id = int.Parse(cmdseq.ExecuteScalar().ToString());
				}
				string cmd_str = "insert into artykul(art_id,";
				foreach (string ss in ListaInsertArt) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					cmd_str += s[0] + ",";
				}
				// Removes the trailing comma left by the loop.
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ") values (:artid,";
				foreach (string ss in ListaInsertArt) {
					string[] s = ss.Split('|');
					// Type letters s and c are quoted with apostrophes doubled, so "kod|A'B|s"
					// gives 'A''B'. Type f turns a decimal comma into a dot, so "12,5" gives 12.5.
					// Type i is inserted raw.
					if (s[2] == "s" || s[2] == "c") cmd_str += "'" + s[1].Replace("'", "''") + "',";
					if (s[2] == "f") cmd_str += s[1].Replace(',', '.') + ",";
					if (s[2] == "i") cmd_str += s[1] + ",";
					// Date values become named parameters kept in Par under ":column" and are
					// bound as Date at the next loop. A repeated column keeps only its last value.
					if (s[2] == "d") { cmd_str += ":" + s[0] + ","; Par[":" + s[0]] = s[1]; }
				}
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ")";
				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				foreach (string s in Par.Keys) cmd.Parameters.Add(s, Devart.Data.PostgreSql.PgSqlType.Date).Value = DateTime.Parse(Par[s], di);
				cmd.Parameters.Add("artid", Devart.Data.PostgreSql.PgSqlType.Int).Value = art_id;
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.ExecuteNonQuery();
					// A special price is stored only when it is non-zero. kontr_id is passed
					// through as received.
					if (cena_Spec != 0) {
						ZapiszCeneSpecjalna(art_id, kontr_id, cena_Spec, cena_spec_dataod, cena_spec_datado, db);
					}
					// Every new article gets its stock rows inside the same transaction as the
					// insert.
					ZapiszArtykulWMagazynie(art_id, db);
					tr.Commit();
					return 'o';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszArtykul", "", er);
				}
				return 'b';
			}
		}
		/// <summary>
		/// Creates one zeroed stock row per row of S_MAGAZYN, so three warehouses give three rows.
		/// It runs on the caller's connection.
		/// </summary>
		private void ZapiszArtykulWMagazynie(int art_id, Devart.Data.PostgreSql.PgSqlConnection conn) {
			var zapytanie = new Devart.Data.PostgreSql.PgSqlCommand(@"insert into magazyn
											(art_id, nr_magazynu, stan_calkowity, stan_rezerwacji, stan_wz, 
											lokalizacja, stan_minimalny, stan_maksymalny, cena_zakupu_ostatnia, cena_zakupu_fifo, 
											cena_zakupu_srednia, stan_dostawy)
										select :aid,nr_magazynu, 0, 0, 0, '', 0, 0, 0, 0, 0, 0 from S_MAGAZYN", conn);
			zapytanie.Parameters.AddWithValue("aid", art_id);
			zapytanie.ExecuteNonQuery();
		}

		/// <summary>
		/// Plain insert of a contractor price with the same end-of-day adjustment as in
		/// AktualizujArtykul. No existing row is looked for.
		/// </summary>
		private void ZapiszCeneSpecjalna(int art_id, int kontr_id, decimal cena_Spec, DateTime cena_spec_dataod, DateTime cena_spec_datado, Devart.Data.PostgreSql.PgSqlConnection conn) {
			if (cena_spec_datado.Date != DateTime.MaxValue.Date)
				cena_spec_datado = cena_spec_datado.AddDays(1).AddSeconds(-1);
			var zapytanie = new Devart.Data.PostgreSql.PgSqlCommand(@"insert into cennik_kontrahenta (kontr_id,art_id,cena,data_od,data_do) values 
																(:kid,:aid,:cena,:dataod,:datado)", conn);
			zapytanie.Parameters.AddWithValue("kid", kontr_id);
			zapytanie.Parameters.AddWithValue("aid", art_id);
			zapytanie.Parameters.AddWithValue("cena", cena_Spec);
			zapytanie.Parameters.AddWithValue("dataod", cena_spec_dataod);
			zapytanie.Parameters.AddWithValue("datado", cena_spec_datado);
			zapytanie.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes dependent rows before the article: stock, contractor prices, barcodes and
		/// numbers. The regenerated counterpart named by regeneracja_id is removed next. Its
		/// subqueries read the main article row, so the article itself must be deleted last. The
		/// :artid parameter is shared by all seven commands.
		/// </summary>
		public bool UsunArtykul(int art_id) {
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();
				cmd.Connection = db;
				cmd.Parameters.AddWithValue("artid", art_id);
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.CommandText = "delete from magazyn where art_id = :artid";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from cennik_kontrahenta where art_id = :artid";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from artykul_kodkreskowy where art_id = :artid";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from artykul_numer where art_id = :artid";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from magazyn where art_id =(select regeneracja_id from artykul where art_id = :artid)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from artykul where art_id = (select regeneracja_id from artykul where art_id = :artid)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from artykul where art_id=:artid";
					cmd.ExecuteNonQuery();
					tr.Commit();
					return true;
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("UsunArtykul", "art_id=" + art_id.ToString(), er);
				}
				return false;
			}
		}

		/// <summary>
		/// A manager id of 0 lists every prefix from s_prefiks. Any other id lists only the
		/// distinct prefixes of that manager's active articles, where aktywny = 'T'.
		/// </summary>
		public string[] ZwrocPrefiksy(int menager_id) {
			List<string> L = new List<string>();
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				string cmd;
				if (menager_id == 0) cmd = "select prefiks from s_prefiks order by prefiks";
				else cmd = "select distinct(prefiks) from artykul where aktywny = 'T' and manager_uzyt_id = " + menager_id.ToString() + " order by prefiks";
				using (Devart.Data.PostgreSql.PgSqlDataReader dr = new Devart.Data.PostgreSql.PgSqlCommand(cmd, db).ExecuteReader()) {
					if (dr != null) {
						while (dr.Read()) L.Add(dr.GetString(0));
					}
				}
			}
			return L.ToArray();
		}
		/// <summary>
		/// Works like ZwrocPrefiksy with an optional oferowany filter. "where 1=1" lets the " and
		/// ..." clause follow either base query. An empty string adds no filter, while null does
		/// add one and binds "".
		/// </summary>
		public string[] ZwrocPrefiksyOfer(int menager_id,string oferowany) {
			List<string> L = new List<string>();
			Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG();
			Devart.Data.PostgreSql.PgSqlCommand cmd=new Devart.Data.PostgreSql.PgSqlCommand();
			cmd.Connection=db;
			string cmd_s;
			if (menager_id == 0) cmd_s = "select prefiks from s_prefiks where 1=1 ";
			else cmd_s = "select distinct(prefiks) from artykul where manager_uzyt_id = " + menager_id.ToString();
			if (oferowany != "") {
				cmd_s += " and oferowany =:oferowany";
				cmd.Parameters.AddWithValue("oferowany", oferowany ?? "");
			}
			cmd_s += " order by prefiks";
			cmd.CommandText = cmd_s;
			Devart.Data.PostgreSql.PgSqlDataReader dr = cmd.ExecuteReader();
			while (dr.Read()) L.Add(dr.GetString(0));
			dr.Close();
			db.Close();
			return L.ToArray();
		}

		/// <summary>
		/// Looks the article up by prefix and index joined into one string, and returns -1 when no
		/// row is found.
		/// </summary>
		public int ZwrocArtId(string prefiks, string indeks) {
			DataRow aa = ZwrocArtykulPrefiksIndeks(prefiks + indeks);
			if (aa == null) return -1;
			else return int.Parse(aa["art_id"].ToString());
		}

		/// <summary>
		/// Returns the whole s_prefiks table sorted by prefix. The fill yields one table, read as
		/// Tables[0].
		/// </summary>
		public DataTable ZwrocTabelePrefiks() {
			DataSet ExtDataSet = new DataSet();
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlDataAdapter da;
				da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from s_prefiks order by prefiks", db);
				da.Fill(ExtDataSet);
			}
			return ExtDataSet.Tables[0];
		}

		/// <summary>
		/// Follows the same insert pattern as ZapiszArtykul, using the same type letters but no id
		/// column. It returns 's' when the prefix already exists.
		/// </summary>
		public char ZapiszPrefiks(List<string> ListaInsert, string prefiks, int uzyt_id) {
			Dictionary<string, string> Par = new Dictionary<string, string>();
			//Ustawienie prawidłowej daty
			DateTimeFormatInfo di = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
			di.ShortDatePattern = "dd-MM-yyyy";
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand("select 1 from s_prefiks where prefiks=:prefiks", db);
				cmd.Parameters.AddWithValue("prefiks", prefiks ?? "");
				if (cmd.ExecuteScalar() != null) return 's';
				string cmd_str = "insert into s_prefiks(";
				foreach (string ss in ListaInsert) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					cmd_str += s[0] + ",";
				}
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ") values (";
				foreach (string ss in ListaInsert) {
					string[] s = ss.Split('|');
					if (s[2] == "s" || s[2] == "c") cmd_str += "'" + s[1].Replace("'", "''") + "',";
					if (s[2] == "f") cmd_str += s[1].Replace(',', '.') + ",";
					if (s[2] == "i") cmd_str += s[1] + ",";
					if (s[2] == "d") { cmd_str += ":" + s[0] + ","; Par[":" + s[0]] = s[1]; }
				}
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ")";
				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				foreach (string s in Par.Keys) cmd.Parameters.Add(s, Devart.Data.PostgreSql.PgSqlType.Date).Value = DateTime.Parse(Par[s], di);
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.ExecuteNonQuery();
					tr.Commit();
					return 'o';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszPrefiks", prefiks, er);
				}
				return 'b';
			}
		}

		/// <summary>
		/// An empty list returns 'o' without touching the database. This also stops an empty SET
		/// clause from being built.
		/// </summary>
		public char AktualizujPrefiks(List<string> ListaUpdate, string prefiks, int uzyt_id,int pref_id) {
			if (ListaUpdate.Count == 0) return 'o';
			//Ustawienie prawidłowej daty
			DateTimeFormatInfo di = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
			di.ShortDatePattern = "dd-MM-yyyy";
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = null;
				string cmd_str = "update s_prefiks set ";
				foreach (string ss in ListaUpdate) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					if (s.Length == 3) cmd_str += s[0] + "=:" + s[0] + ",";
					else cmd_str += s[0] + ",";
				}
				// Drops the last comma of the SET clause. Unlike AktualizujArtykul, nothing is
				// appended after it.
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += " where prefiks= :pref";
				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				cmd.Parameters.AddWithValue("pref", prefiks ?? "");
				foreach (string ss in ListaUpdate)
				{
					string[] s = ss.Split('|');
					if (s.Length == 3) cmd.Parameters.Add(s[0], Devart.Data.PostgreSql.PgSqlType.Date).Value = DateTime.Parse(s[1], di);
				}
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.ExecuteNonQuery();

					SVHistoria hi = new SVHistoria();
					// A history failure is thrown so the catch rolls back the prefix update too.
					// The update and its history are saved together or not at all.
					if (!hi.ZapiszWHistorii(uzyt_id, "S_PREFIKS", pref_id, ListaUpdate, db)) throw new Exception("Błąd podczas zapisu historii");

					tr.Commit();
					return 'o';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("AktualizujPrefiks", "prefiks = " + prefiks, er);
				}
				return 'b';
			}
		}

		/// <summary>
		/// Refuses the deletion and returns false while any article still uses the prefix. The
		/// delete itself runs without a transaction.
		/// </summary>
		public bool UsunPrefiks(string pref) {
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				SprawdzSQLInjection(pref);
				Devart.Data.PostgreSql.PgSqlCommand cmd;
				cmd = new Devart.Data.PostgreSql.PgSqlCommand("select distinct 1 from artykul where prefiks = :pref", db);
				cmd.Parameters.AddWithValue("pref", pref);
				object o = cmd.ExecuteScalar();
				if (o != null && o.ToString() == "1")
					return false;
				cmd = new Devart.Data.PostgreSql.PgSqlCommand("delete from s_prefiks where prefiks = :pref", db);
				cmd.Parameters.AddWithValue("pref", pref);
				try {
					cmd.ExecuteNonQuery();
					return true;
				}
				catch (Exception er) {
					SVLog log = new SVLog();
					log.ZapiszBlad("UsunPrefiks", "prefiks = " + pref, er);
				}
				return false;
			}
		}

		/// <summary>
		/// Returns every rotation sorted by name.
		/// </summary>
		public DataTable ZwrocTabeleRotacja() {
			DataSet ExtDataSet = new DataSet();
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlDataAdapter da;
				da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from rotacja order by nazwa_rotacji", db);
				da.Fill(ExtDataSet);
			}
			return ExtDataSet.Tables[0];
		}

		/// <summary>
		/// Same insert pattern as ZapiszPrefiks, applied to rotacja and keyed on nazwa_rotacji.
		/// </summary>
		public char ZapiszRotacje(List<string> ListaInsert, string nazwaRotacji, int uzyt_id) {
			Dictionary<string, string> Par = new Dictionary<string, string>();
			//Ustawienie prawidłowej daty
			DateTimeFormatInfo di = (DateTimeFormatInfo)CultureInfo.InstalledUICulture.DateTimeFormat.Clone();
			di.ShortDatePattern = "dd-MM-yyyy";
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand("select 1 from rotacja where nazwa_rotacji=:nazwa_rotacji", db);
				cmd.Parameters.AddWithValue("nazwa_rotacji", nazwaRotacji ?? "");
				if (cmd.ExecuteScalar() != null) return 's';
				string cmd_str = "insert into rotacja(";
				foreach (string ss in ListaInsert) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					cmd_str += s[0] + ",";
				}
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ") values (";
				foreach (string ss in ListaInsert) {
					string[] s = ss.Split('|');
					if (s[2] == "s" || s[2] == "c") cmd_str += "'" + s[1].Replace("'", "''") + "',";
					if (s[2] == "f") cmd_str += s[1].Replace(',', '.') + ",";
					if (s[2] == "i") cmd_str += s[1] + ",";
					if (s[2] == "d") { cmd_str += ":" + s[0] + ","; Par[":" + s[0]] = s[1]; }
				}
				cmd_str = cmd_str.Substring(0, cmd_str.Length - 1);
				cmd_str += ")";
				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				foreach (string s in Par.Keys) cmd.Parameters.Add(s, Devart.Data.PostgreSql.PgSqlType.Date).Value = DateTime.Parse(Par[s], di);
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.ExecuteNonQuery();
					tr.Commit();
					return 'o';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszRotacje", nazwaRotacji, er);
				}
				return 'b';
			}
		}

		/// <summary>
		/// Each entry's first part is pasted in as a complete "col=value" expression, and no date
		/// parameters are bound. A comma is added only when the clause doesn't end in "set ", so
		/// entries "a=1|x" and "b=2|y" give "set a=1,b=2".
		/// </summary>
		public char AktualizujRotacje(List<string> ListaUpdate, string nazwaRotacji, int uzyt_id, int rot_id) {
			if (ListaUpdate.Count == 0) return 'o';
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd = null;
				string cmd_str = "update rotacja set ";
				foreach (string ss in ListaUpdate) {
					SprawdzSQLInjection(ss);
					string[] s = ss.Split('|');
					cmd_str += (cmd_str.EndsWith("set ") ? "" : ",") + s[0];
				}
				// rot_id is written into the SQL as a quoted literal instead of a parameter.
				cmd_str += " where rot_id= '"+rot_id+"'";
				cmd = new Devart.Data.PostgreSql.PgSqlCommand(cmd_str, db);
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.ExecuteNonQuery();

					SVHistoria hi = new SVHistoria();
					// As with prefixes, a history failure is thrown so the rotation update is
					// rolled back along with it.
					if (!hi.ZapiszWHistorii(uzyt_id, "ROTACJA", rot_id, ListaUpdate, db)) throw new Exception("Błąd podczas zapisu historii");

					tr.Commit();
					return 'o';
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("AktualizujRotacje", "rotacja = " + nazwaRotacji, er);
				}
				return 'b';
			}
		}

		/// <summary>
		/// Deletes the rotation directly. Any database error is logged and returned as false.
		/// </summary>
		public bool UsunRotacje(int rot_id) {
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				Devart.Data.PostgreSql.PgSqlCommand cmd;
				cmd = new Devart.Data.PostgreSql.PgSqlCommand("delete from rotacja where rot_id = :rot_id", db);
				cmd.Parameters.AddWithValue("rot_id", rot_id);
				try {
					cmd.ExecuteNonQuery();
					return true;
				}
				catch (Exception er) {
					SVLog log = new SVLog();
					log.ZapiszBlad("UsunRotacje", "rotacja = " + rot_id.ToString(), er);
				}
				return false;
			}
		}

		/// <summary>
		/// Replaces a kit's contents. All rows of zest_id are deleted, then one row is inserted per
		/// "art_id|quantity" entry. An empty array leaves the kit with no members.
		/// </summary>
		public bool ZapiszZestaw(int zest_id, int znacznik, string[] listaInsert) {
			using (Devart.Data.PostgreSql.PgSqlConnection db = GetConnectionPostG()) {
				string cmd1_s = "delete from artykul_zestaw where zest_id = :zid", cmd2_s = "insert into artykul_zestaw (zest_id,art_id,ilosc) values (:zid,:aid,:il)";
				// This runs after the inserts because its subquery reads the rows just written,
				// and it sets zestaw_id on every listed article.
				Devart.Data.PostgreSql.PgSqlCommand cmd_a = new Devart.Data.PostgreSql.PgSqlCommand("update artykul set zestaw_id = :zid where art_id in (" +
						"select art_id from artykul_zestaw where zest_id = :zid)", db);
				cmd_a.Parameters.AddWithValue("zid", zest_id);
				// Stores the price marker on the article whose art_id equals zest_id.
				Devart.Data.PostgreSql.PgSqlCommand cmd_b = new Devart.Data.PostgreSql.PgSqlCommand("update artykul set znacznik_cen_zestawu = :zn where art_id = :zid", db);
				cmd_b.Parameters.AddWithValue("zid", zest_id);
				cmd_b.Parameters.AddWithValue("zn", znacznik);
				Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();
				cmd.Connection = db;
				cmd.Parameters.AddWithValue("zid", zest_id);
				Devart.Data.PostgreSql.PgSqlTransaction tr = db.BeginTransaction();
				try {
					cmd.CommandText = cmd1_s;
					cmd.ExecuteNonQuery();
					// These parameters are added after the delete, so it runs with only :zid. The
					// inserts then reuse one command and change only the values.
					cmd.Parameters.Add("aid", Devart.Data.PostgreSql.PgSqlType.Int);
					cmd.Parameters.Add("il", Devart.Data.PostgreSql.PgSqlType.Double);
					cmd.CommandText = cmd2_s;
					foreach (string s in listaInsert) {
						string[] ss = s.Split('|');
						cmd.Parameters["aid"].Value = int.Parse(ss[0]);
						// The quantity goes through the ToDecimal string extension into a Double
						// parameter.
						cmd.Parameters["il"].Value = ss[1].ToDecimal();
						cmd.ExecuteNonQuery();
					}
					cmd_a.ExecuteNonQuery();
					cmd_b.ExecuteNonQuery();
					tr.Commit();
					return true;
				}
				catch (Exception er) {
					tr.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszZestaw", "zest_id = " + zest_id.ToString() + " znacznik = " + znacznik.ToString(), er);
				}
				return false;
			}
		}
	}
}
