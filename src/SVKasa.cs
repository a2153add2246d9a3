/*
 * Manages cash registers in a PostgreSQL database: daily cash reports (kasa_raport), internal
 * sub-reports per till (kasa_raport_wewnetrzny), cash documents with their positions, and print
 * jobs queued in kolejka_wydruku. Most public methods open a connection from GetConnectionPostG,
 * often begin a transaction, and hand that connection to a private or internal overload so that
 * several statements share one transaction; errors are logged through SVLog and returned as false
 * or null. Edits to a document's value, contractor, remarks, status or print state are written to
 * SVHistoria as "field=new|old" strings. A report is closed by adding active payments ('P') minus
 * active withdrawals ('W') to its opening value, and the next report starts from the last closing
 * value. Document numbers come from PobierzNumer and PobierzFormatNumeru, or, for internal series,
 * from a kasa_numeracja row locked with FOR UPDATE.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Devart.Data.PostgreSql;
using System.Collections.Generic;
using SelroTro.Ogolne;
using Dapper;
using SelroTro.MotoDB.Kasa.Models;
using SelroTro.MotoDB.Uzytkownik;

namespace SelroTro.MotoDB
{
	/// <summary>
	/// Holds no fields; all state lives in the database, and the connection is the only thing
	/// passed between the public methods and their overloads, so steps that must commit or roll
	/// back together have to receive the same connection.
	/// </summary>
	public class SVKasa : SVDBManager
	{
		/// <summary>
		/// Lists the reports of one register, newest rap_id first. The character 'W' means "any
		/// state" and adds no stan filter, while any other character keeps only reports in that
		/// state, e.g. 'O' returns only open reports.
		/// </summary>
		public DataTable ZwrocRaportyKasowe(char stan, int nr_kasy)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataSet set = new DataSet();
				string Select = @"select * from kasa_raport 
								where kasa_id = :nrk";
				// The same test guards the :stn binding below; the clause and the parameter must
				// stay paired.
				if (stan != 'W')
					Select = Select + " and stan = :stn";
				Select = Select + " order by rap_id desc";

				PgSqlCommand com = new PgSqlCommand(Select, conn);
				com.Parameters.AddWithValue("nrk", nr_kasy);
				if (stan != 'W')
					com.Parameters.AddWithValue("stn", stan);
				PgSqlDataAdapter da = new PgSqlDataAdapter(com);
				da.Fill(set);
				return set.Tables[0];
			}
		}
		/// <summary>
		/// Returns the register's open report for today, closing a stale one first. The newest open
		/// report is compared by calendar day with the database's current_date; if it is from today
		/// it is returned at once. Otherwise it is closed through ZamknijRaportKasowy and, only
		/// when otworz_nowy is true, UtworzNowyRaport creates or reopens today's report, after
		/// which the same query runs again. Example: an open report from yesterday with otworz_nowy
		/// false is closed and null is returned. Errors are logged, rolled back and return null.
		/// </summary>
		public DataTable ZwrocOtwartyLubNowyRaport(int nr_kasy, int filia_id, int uzyt_id, bool otworz_nowy)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				string Select = @"select * from kasa_raport 
								where kasa_id = :nrk and stan = 'O'
								 order by rap_id desc";
				DataSet set = new DataSet();
				PgSqlCommand com = new PgSqlCommand(Select, conn);
				com.Parameters.AddWithValue("nrk", nr_kasy);
				PgSqlDataAdapter da = new PgSqlDataAdapter(com);
				da.Fill(set);
				// The transaction starts after the lookup, so the select above runs outside it;
				// closing and creating share it.
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					if (set.Tables[0].Rows.Count > 0)
					{
						// The database date is used rather than the client clock, so all
						// workstations agree on which day a report belongs to.
						DateTime dateNow = new PgSqlCommand("select current_date", conn).ExecuteScalar().ToDateTime();
						DataRow row = set.Tables[0].Rows[0];
						// Only the newest open report (first row) is checked; older open ones are
						// left as they are.
						if (row["data_otwarcia"].ToDateTime().Date != dateNow)
							this.ZamknijRaportKasowy(row["rap_id"].ToInt(), uzyt_id, conn);
						else
						{
							// Nothing was written on this path; the commit only ends the
							// transaction before the existing report is returned.
							t.Commit();
							return set.Tables[0];
						}

					}

					// Also reached when the register has no open report at all. UtworzNowyRaport
					// may decline to insert and instead reopen a report that was opened and closed
					// today.
					if (otworz_nowy)
						this.UtworzNowyRaport(nr_kasy, filia_id, uzyt_id, conn);

					t.Commit();

					// Returning here means no open report for today exists after the stale one was
					// closed.
					if (otworz_nowy == false)
						return null;

				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("ZwrocOtwartyLubNowyRaport", "", ex);
					t.Rollback();
					return null;
				}

				// The adapter still holds the original command, so refilling picks up the report
				// just inserted or reopened; null means no open report exists even after that
				// step.
				set = new DataSet();
				da.Fill(set);
				if (set.Tables[0].Rows.Count > 0)
					return set.Tables[0];
				else
					return null;
			}
		}

		/// <summary>
		/// Lists the documents of a report, one row per document joined to its first position
		/// (lowest poz_id), with ileSplat counting all its positions; a document without positions
		/// does not appear because kasa_pozycja is an inner join. rapwew_id &gt; 0 switches the key
		/// to the internal report, kasawew_id &gt; 0 keeps documents of that internal register's
		/// reports, both equal to -1 selects status 'P' instead of 'W' and 'S', and non-empty id
		/// arrays restrict the issuing user and the internal register.
		/// </summary>
		public DataTable ZwrocDokumentyKasowe(int rap_id, int kasawew_id, int rapwew_id, int[] wystawil_ids, int[] kasa_ids)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataSet set = new DataSet();
				// These fragments are spliced into the SQL text; empty strings leave their filter
				// out.
				string kasawew = "";
				string RodzDok = "'W','S'";
				string Select_rap_id = " dok.rap_id ";
				string wystawilIdsAsCsv = "";
				string kasaIdsAsCsv = "";

				if (kasawew_id > 0)
					kasawew = "and dok.rapwew_id in (select rapwew_id from KASA_RAPORT_WEWNETRZNY where kasawew_id = :kwid)";

				// rap_id is overwritten so the single :rid parameter carries the internal report
				// id. Example: rap_id 10 with rapwew_id 4 gives "dok.rapwew_id = 4".
				if (rapwew_id > 0)
				{
					Select_rap_id = " dok.rapwew_id ";
					rap_id = rapwew_id;
				}

				// Example: rapwew_id -1 and kasawew_id -1 keep the main rap_id key and return only
				// documents whose status_dok is 'P'; any other combination returns 'W' and 'S'.
				if (rapwew_id == -1 && kasawew_id == -1)
					RodzDok = "'P'";

				// The ids are joined into the IN list, e.g. {3, 7} becomes "3,7"; a null or empty
				// array adds no filter.
				if (wystawil_ids != null && wystawil_ids.Length > 0)
					wystawilIdsAsCsv = string.Join(",", wystawil_ids);

				// kw comes from outer joins, so with this filter documents not tied to any
				// internal report have a null kw.kasa_id and drop out.
				if (kasa_ids != null && kasa_ids.Length > 0)
					kasaIdsAsCsv = string.Join(",", kasa_ids);

				PgSqlCommand com = new PgSqlCommand(@"select dok.dok_id,dok.rap_id,dok.dok_numer,dok.numer,data_wystawienia,coalesce(kon.kontr_id,0) kontr_id,coalesce(kon.skrot,'') skrot,
													u.uzyt_id,nazwisko_imie,rodzaj,stan_wydruku,dok.wartosc,opis,dok.status_dok, poz.status_poz, dok.rapwew_id, kw.nazwa, dok.uwagi, kw.kasa_id,  
													(SELECT Count(1) FROM kasa_pozycja WHERE dok_id = dok.dok_id) ileSplat
                                   from kasa_dokument dok left outer join kontrahent kon on dok.kontr_id = kon.kontr_id 
																		left outer join uzytkownik u on dok.uzyt_id = u.uzyt_id 
																		left outer join kasa_raport_wewnetrzny rw on dok.rapwew_id = rw.rapwew_id
																		left outer join kasa_wewnetrzna kw on rw.kasawew_id = kw.kasa_id,
																	kasa_pozycja poz
                                  where dok.dok_id = poz.dok_id 
                                    and " + Select_rap_id + "= :rid " + kasawew + "and dok.status_dok in (" + RodzDok + @")
																	and poz.poz_id in (select min(poz_id) from kasa_pozycja where dok_id = dok.dok_id)
																	" + ((string.IsNullOrEmpty(wystawilIdsAsCsv)) ? "" : " and u.uzyt_id in (" + wystawilIdsAsCsv + ") ") + @" 
																	" + ((string.IsNullOrEmpty(kasaIdsAsCsv)) ? "" : " and kw.kasa_id in (" + kasaIdsAsCsv + ") ") + @" 
																order by dok_id desc", conn);

				// kwid is bound only when the kasawew clause was added, mirroring the condition
				// above.
				com.Parameters.AddWithValue("rid", rap_id);
				if (kasawew_id > 0)
					com.Parameters.AddWithValue("kwid", kasawew_id);
				PgSqlDataAdapter da = new PgSqlDataAdapter(com);
				da.Fill(set);
				return set.Tables[0];
			}
		}

		/// <summary>
		/// Returns the distinct users who issued the documents ZwrocDokumentyKasowe would list for
		/// the same report, internal register and internal report arguments (without the id-list
		/// filters), highest user id first. Dapper maps the Id and SurnameAndName aliases onto
		/// UserDBO.
		/// </summary>
		public UserDBO[] GetUsersForGivenCashDocument(int reportId, int internalCashRegisterId, int internalReportId)
		{
			var kasawew = "";
			var rodzDok = "'W','S'";
			var selectRapId = " dok.rap_id ";

			// As in ZwrocDokumentyKasowe, a positive internal report id replaces both the key
			// column and the value bound to :reportId.
			if (internalReportId > 0)
			{
				selectRapId = " dok.rapwew_id ";
				reportId = internalReportId;
			}

			var parameters = new Dictionary<string, object> { { "reportId", reportId } };

			// The parameter is added only together with its clause, so the dictionary and the SQL
			// text stay in step.
			if (internalCashRegisterId > 0)
			{
				kasawew = "and dok.rapwew_id in (select rapwew_id from KASA_RAPORT_WEWNETRZNY where kasawew_id = :internalCashRegisterId)";
				parameters.Add("internalCashRegisterId", internalCashRegisterId);
			}

			// Both ids at -1 select documents with status 'P'; otherwise 'W' and 'S'.
			if (internalReportId == -1 && internalCashRegisterId == -1)
				rodzDok = "'P'";

			var selectUsernames = @"select distinct(u.uzyt_id) as Id, u.nazwisko_imie as SurnameAndName 
                                    from kasa_dokument dok left outer join kontrahent kon on dok.kontr_id = kon.kontr_id 
									left outer join uzytkownik u on dok.uzyt_id = u.uzyt_id
									left outer join kasa_raport_wewnetrzny rw on dok.rapwew_id = rw.rapwew_id
									left outer join kasa_wewnetrzna kw on rw.kasawew_id = kw.kasa_id,  
																kasa_pozycja poz
                                  where dok.dok_id = poz.dok_id 
                                    and " + selectRapId + "= :reportId " + kasawew + "and dok.status_dok in (" + rodzDok + @")
									and poz.poz_id in (select min(poz_id) from kasa_pozycja k_p where k_p.dok_id = dok.dok_id)
                                    order by u.uzyt_id desc";
			
			var queryParams = new DynamicParameters(parameters);

			using (var connection = GetConnectionPostG())
				return connection.Query<SelroTro.MotoDB.Uzytkownik.UserDBO>(selectUsernames, queryParams)
						.ToArray();
		}

		/// <summary>
		/// Returns the distinct internal registers (kasa_id and nazwa, mapped to Id and Name) that
		/// the documents matched by the same filters belong to, highest id first.
		/// </summary>
		public CashRegisterDBO[] GetCashRegistersForGivenCashDocument(int reportId, int internalCashRegisterId, int internalReportId)
		{
			var kasawew = "";
			var rodzDok = "'W','S'";
			var selectRapId = " dok.rap_id ";

			if (internalReportId > 0)
			{
				selectRapId = " dok.rapwew_id ";
				reportId = internalReportId;
			}

			var parameters = new Dictionary<string, object> { { "@reportId", reportId } };

			if (internalCashRegisterId > 0)
			{
				kasawew = "and dok.rapwew_id in (select rapwew_id from KASA_RAPORT_WEWNETRZNY where kasawew_id = :internalCashRegisterId)";
				parameters.Add("internalCashRegisterId", internalCashRegisterId);
			}

			if (internalReportId == -1 && internalCashRegisterId == -1)
				rodzDok = "'P'";

			var selectUsernames = @"select distinct(kw.kasa_id) as Id, kw.nazwa as Name 
                                    from kasa_dokument dok left outer join kontrahent kon on dok.kontr_id = kon.kontr_id 
									left outer join kasa_raport_wewnetrzny rw on dok.rapwew_id = rw.rapwew_id
									left outer join kasa_wewnetrzna kw on rw.kasawew_id = kw.kasa_id,  
																kasa_pozycja poz
                                  where dok.dok_id = poz.dok_id 
                                    and " + selectRapId + "= :reportId " + kasawew + "and dok.status_dok in (" + rodzDok + @")
									and poz.poz_id in (select min(poz_id) from kasa_pozycja k_p where k_p.dok_id = dok.dok_id)
                                    order by kw.kasa_id desc";

			var queryParams = new DynamicParameters(parameters);

			using (var connection = GetConnectionPostG())
				return connection.Query<CashRegisterDBO>(selectUsernames, queryParams).ToArray();
		}

		/// <summary>
		/// Returns every position of a document regardless of status_poz, with doksp_id reported as
		/// 0 when no dokument_sp row is linked.
		/// </summary>
		public DataTable ZwrocPozycjeDokumentu(int dok_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataSet set = new DataSet();
				PgSqlCommand com = new PgSqlCommand("select poz_id,poz_numer,dok_id,coalesce(pozycja.doksp_id,0) doksp_id,opis,wartosc, status_poz, numer from kasa_pozycja pozycja LEFT OUTER JOIN dokument_sp ON pozycja.doksp_id=dokument_sp.doksp_id where dok_id = :did",conn);
				com.Parameters.AddWithValue("did", dok_id);
				PgSqlDataAdapter da = new PgSqlDataAdapter(com);
				da.Fill(set);
				return  set.Tables[0];
			}
		}


		#region Operacje na raportach kasowych
		/// <summary>
		/// Queues a print job for a cash report; returns false after logging if the insert throws.
		/// No transaction is opened, as the work is a single insert.
		/// </summary>
		public bool DrukujRaportKasowy(int rap_id,int uzyt_id, int filia_id, string stacja)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				try
				{
					DrukujRaportKasowy(rap_id,uzyt_id, filia_id, stacja, conn);
                    return true;
				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("DrukujRaportKasowy", "rap_id=" + rap_id.ToString(), ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Inserts the print job row. A '|' anywhere in stacja marks a station without a branch:
		/// the pipes are removed and filia_id is forced to 0, so FILIA_ID is stored as NULL.
		/// Example: "PC7|" with filia_id 3 queues for PC_ID "PC7" with FILIA_ID NULL.
		/// </summary>
		private void DrukujRaportKasowy(int rap_id,int uzyt_id, int filia_id, string stacja, PgSqlConnection conn)
		{
			if (stacja.IndexOf("|") != -1)
			{
				stacja = stacja.Replace("|", "");
				filia_id = 0;
			}

			// Either the SQL literal null or a placeholder is spliced in; FILIAID is bound below
			// only in the placeholder case.
			string fiiid = "null";

			if (filia_id > 0)
				fiiid = ":FILIAID";

			PgSqlCommand com = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
									STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
									STATUS, FILIA_ID)
										values
											(
											:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
											:STAN_PO, :UZYT_ID, :DATA_WPROWADZENIA, :RODZAJ_WYDRUKU, 
											:STATUS," + fiiid + ")", conn);

			com.Parameters.AddWithValue("DOK_ID", rap_id);
			com.Parameters.AddWithValue("RODZAJ_DOKUMENTU", 'U');
			com.Parameters.AddWithValue("PC_ID", stacja);
			com.Parameters.AddWithValue("STAN_PRZED", 'N');
			com.Parameters.AddWithValue("STAN_PO", 'O');
			com.Parameters.AddWithValue("UZYT_ID", uzyt_id);
			// The insert time here comes from the client clock, whereas the other print-queue
			// inserts in this class use current_timestamp.
			com.Parameters.AddWithValue("DATA_WPROWADZENIA", DateTime.Now);
			com.Parameters.AddWithValue("RODZAJ_WYDRUKU", 'Z');
			com.Parameters.AddWithValue("STATUS", 'N');
			if (filia_id > 0)
				com.Parameters.AddWithValue("FILIAID", filia_id);

			com.ExecuteNonQuery();
		}

		/// <summary>
		/// Closes a report on its own connection and returns false after logging on error.
		/// </summary>
		public bool ZamknijRaportKasowy(int rap_id,int uzyt_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				try
				{
					this.ZamknijRaportKasowy(rap_id,uzyt_id, conn);
					return true;
				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("ZamknijRaportKasowy", "rap_id=" + rap_id.ToString(), ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Sets wart_zamkniecia to wart_otwarcia plus active payments minus active withdrawals of
		/// the report, stamps the closing time and user, marks it 'Z', then closes its open
		/// internal reports with the same timestamp. Example: opening 100, payments 250 and
		/// withdrawals 80 give a closing value of 270.
		/// </summary>
		private void ZamknijRaportKasowy(int rap_id,int uzyt_id, Devart.Data.PostgreSql.PgSqlConnection conn)
		{
			//// wplaty
			PgSqlCommand com = new PgSqlCommand("select sum(kd.wartosc) from kasa_dokument kd where kd.rodzaj = 'P' and kd.status_dok='W' and kd.RAP_ID  = :rid", conn);
			com.Parameters.AddWithValue("rid", rap_id);
			// A sum over no rows is NULL and arrives as DBNull; its text is empty, TryParse fails
			// and leaves 0.
			object oWplaty = com.ExecuteScalar();
			decimal Wplaty = 0;
			decimal.TryParse(oWplaty.ToString(), out Wplaty);

			//// wyplaty
			com = new PgSqlCommand("select sum(kd.wartosc) from kasa_dokument kd where kd.status_dok='W' and kd.rodzaj = 'W' and kd.RAP_ID  = :rid", conn);
			com.Parameters.AddWithValue("rid", rap_id);
			object oWyplaty = com.ExecuteScalar();
			decimal Wyplaty = 0;
			decimal.TryParse(oWyplaty.ToString(), out Wyplaty);

			decimal pozostalosc = Wplaty - Wyplaty;


			// The timestamp is read once and reused for the internal reports;
			// SprawdzCzyTrzebaTworzycNowyRaport later finds those internal reports by this exact
			// value when it reopens the report.
			DateTime dataZamkniecia = (DateTime)new PgSqlCommand("select current_timestamp", conn).ExecuteScalar();

			//// zamkniecie raportu kasowy
			PgSqlCommand raport = new PgSqlCommand(@"update kasa_raport 
									 set wart_zamkniecia = wart_otwarcia + :wart,
										 data_zamkniecia = :data,
										 stan = 'Z',
										 uzyt_id = :uzid
									 where rap_id = :rid", conn);
			raport.Parameters.AddWithValue("wart", pozostalosc);
			raport.Parameters.AddWithValue("rid", rap_id);
			raport.Parameters.AddWithValue("uzid", uzyt_id);
			raport.Parameters.AddWithValue("data", dataZamkniecia);
			// uzyt_id is replaced by the closing user.
			raport.ExecuteNonQuery();

			this.ZamknijRaportKasowyWew(rap_id, dataZamkniecia, conn);


		}

		/// <summary>
		/// Closes every open internal report of the given report: each gets its opening value plus
		/// its own active payments minus withdrawals, status 'Z' and the shared closing timestamp.
		/// The update command is prepared once and only its wart and rwid values change per row.
		/// Example: an internal report opened at 50 with payments of 20 and no withdrawals closes
		/// at 70.
		/// </summary>
		private void ZamknijRaportKasowyWew(int rap_id, DateTime dataZamkniecia, Devart.Data.PostgreSql.PgSqlConnection conn)
		{
			PgSqlCommand raporty_wew = new PgSqlCommand(@" select * from KASA_RAPORT_WEWNETRZNY where status = 'O' and rap_id = :rap_id", conn);
			raporty_wew.Parameters.AddWithValue("rap_id", rap_id);

			PgSqlDataReader dr = raporty_wew.ExecuteReader();

			PgSqlCommand zamkniecie_wew = new PgSqlCommand(@"update kasa_raport_wewnetrzny 
                                        set WARTOSC_ZAMKNIECIA = WARTOSC_OTWARCIA + :wart,
                                         data_zamkniecia = :data,
                                         status = 'Z'
                                     where rapwew_id = :rwid", conn);
			zamkniecie_wew.Parameters.Add("wart", PgSqlType.Double);
			zamkniecie_wew.Parameters.Add("rwid", PgSqlType.Int);
			zamkniecie_wew.Parameters.AddWithValue("data", dataZamkniecia);
			while (dr.Read())
			{
				// The id is read through its string form, so any numeric column type parses.
				int rapwew_id = int.Parse(dr.GetValue(dr.GetOrdinal("rapwew_id")).ToString());

				PgSqlCommand com = new PgSqlCommand("select sum(kd.wartosc) from kasa_dokument kd where kd.rodzaj = 'P' and kd.status_dok='W' and kd.RAPwew_ID  = :rid", conn);
				com.Parameters.AddWithValue("rid", rapwew_id);
				object oWplaty = com.ExecuteScalar();
				decimal Wplaty = 0;
				// Same DBNull-to-zero handling as in ZamknijRaportKasowy when the internal report
				// has no matching documents.
				decimal.TryParse(oWplaty.ToString(), out Wplaty);

				//// wyplaty
				com = new PgSqlCommand("select sum(kd.wartosc) from kasa_dokument kd where kd.status_dok='W' and kd.rodzaj = 'W' and kd.RAPwew_ID  = :rid", conn);
				com.Parameters.AddWithValue("rid", rapwew_id);
				object oWyplaty = com.ExecuteScalar();
				decimal Wyplaty = 0;
				decimal.TryParse(oWyplaty.ToString(), out Wyplaty);

				decimal pozostalosc = Wplaty - Wyplaty;


				zamkniecie_wew.Parameters["wart"].Value = pozostalosc;
				zamkniecie_wew.Parameters["rwid"].Value = rapwew_id;
				zamkniecie_wew.ExecuteNonQuery();
			}
			dr.Close();
		}

		/// <summary>
		/// Inserts a new open report for the register unless SprawdzCzyTrzebaTworzycNowyRaport says
		/// none is needed, in which case it may have reopened today's report instead. The opening
		/// value carries over the closing value of the register's latest report, or 0 when the
		/// register has no reports yet.
		/// </summary>
		private void UtworzNowyRaport(int nrKasy, int filia_id, int uzyt_id, Devart.Data.PostgreSql.PgSqlConnection conn)
		{
			if (this.SprawdzCzyTrzebaTworzycNowyRaport(nrKasy, conn) == false)
				return;

			decimal wart_otwarcia = 0M;

			PgSqlCommand com = new PgSqlCommand();
			com.Connection = conn;
			// PostgreSQL sorts NULLs first in descending order, so a still-open report would head
			// this list; SprawdzCzyTrzebaTworzycNowyRaport returns false in that case, so by now
			// the first row is the most recently closed report. ExecuteScalar takes only that
			// first row.
			com.CommandText = "select wart_zamkniecia from kasa_raport where kasa_id =:kid order by data_zamkniecia desc";
			com.Parameters.AddWithValue("kid", nrKasy);

			object value = com.ExecuteScalar();

			// With no rows ExecuteScalar returns null and wart_otwarcia stays 0.
			if (value != null)
				decimal.TryParse(value.ToString(), out wart_otwarcia);

			string Numer = PobierzNumer('U', filia_id, conn);
			// The command is reused: kid stays bound from the query above, so only the new values
			// are added.
			com.CommandText = @"insert into kasa_raport (kasa_id,data_otwarcia,wart_otwarcia,stan,numer,uzyt_id)
									values (:kid,current_timestamp,:wart,'O',:nr, :uzid) returning rap_id";
			com.Parameters.AddWithValue("wart", wart_otwarcia);
			com.Parameters.AddWithValue("nr", Numer);
			com.Parameters.AddWithValue("uzid", uzyt_id);

			com.ExecuteNonQuery();
		}

		/// <summary>
		/// Decides whether a new report is needed, from the register's latest report by closing
		/// date. No report: true. Latest still open (null closing date): false. Latest opened on a
		/// day other than today's client date: true. Latest opened and closed today: it is reopened
		/// by clearing its closing value and date, its internal reports closed at that same moment
		/// are reopened with wartosc_zamkniecia 0, and false is returned. Example: opened this
		/// morning and closed at noon, the noon closing is undone.
		/// </summary>
		private bool SprawdzCzyTrzebaTworzycNowyRaport(int nrKasy, Devart.Data.PostgreSql.PgSqlConnection polaczenie)
		{
			using (PgSqlCommand command =
				new PgSqlCommand("select rap_id, data_otwarcia, data_zamkniecia from kasa_raport where kasa_id =:kid order by data_zamkniecia desc", polaczenie))
			{
				command.Parameters.AddWithValue("kid", nrKasy);

				int raportId;
				DateTime dataOtwarcia;
				DateTime dataZamkniecia;

				// The reader must be disposed before the updates below run on the same connection,
				// hence the inner using block.
				using (PgSqlDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return true;

					raportId = reader.GetInt(0);
					dataOtwarcia = reader.GetDateTime(1);

					if (reader.IsDBNull(2))
						return false;

					dataZamkniecia = reader.GetDateTime(2);

					// This uses the client clock, while ZwrocOtwartyLubNowyRaport compares against
					// the database current_date.
					if (dataOtwarcia.Date != DateTime.Now.Date)
						return true;
				}


				using (PgSqlCommand update = new PgSqlCommand("UPDATE kasa_raport set wart_zamkniecia = null, data_zamkniecia = null, stan = 'O' where rap_id = :rapId", polaczenie))
				{
					update.Parameters.AddWithValue("rapId", raportId);
					update.ExecuteNonQuery();
				}

				// Matching on the parent's closing timestamp picks only the internal reports
				// closed together with it by ZamknijRaportKasowyWew.
				using (PgSqlCommand update = new PgSqlCommand("UPDATE kasa_raport_wewnetrzny SET data_zamkniecia = NULL, wartosc_zamkniecia = 0, status = 'O' WHERE rap_id = :rapId AND data_zamkniecia = :data", polaczenie))
				{
					update.Parameters.AddWithValue("rapId", raportId);
					update.Parameters.AddWithValue("data", dataZamkniecia);
					update.ExecuteNonQuery();

					return false;
				}
			}
		}
		#endregion

		#region Operacje na dokumentach kasowych
		/// <summary>
		/// Saves a cash document in its own transaction; on any error it rolls back, logs and
		/// returns false. dok_id and dok_nr start as 0 and empty and are filled by the overload.
		/// </summary>
		public bool ZapiszDokumentKasowy(int rap_id, DateTime dataWystawienia, int kontr_id, int uzyt_id, char rodzaj, int filia_id, bool przygotowanie, int dokid_old, int rapwew_id, char status, string uwagi, out int dok_id, out string dok_nr)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				dok_id = 0;
				dok_nr = "";
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					this.ZapiszDokumentKasowy(rap_id, dataWystawienia, kontr_id, uzyt_id, rodzaj, filia_id, przygotowanie, dokid_old, rapwew_id, status, uwagi, out dok_id, out dok_nr, conn);
					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();
					l.ZapiszBlad("ZapiszDokumentKasowy", "rap_id=" + rap_id.ToString() + ",  rodzaj= " + rodzaj.ToString(), ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Inserts a document into an open report and returns its id and number. The kind maps to a
		/// numbering code: 'P' to 'Q', 'W' to 'H', anything else to a space. Status 'P' takes a
		/// number from the internal "P" series, a preparation takes only the prefix of the format
		/// followed by " PRZYGOTOWANIE", and otherwise PobierzNumer issues a number. When a final
		/// document replaces a preparation (dok_id_old non-zero), the old positions move over and
		/// the old document is deleted; finally wartosc is recomputed.
		/// </summary>
		private void ZapiszDokumentKasowy(int rap_id, DateTime dataWystawienia, int kontr_id, int uzyt_id, char rodzaj, int filia_id, bool przygotowanie, int dok_id_old, int rapwew_id, char status, string uwagi, out int dok_id, out string dok_nr, Devart.Data.PostgreSql.PgSqlConnection conn)
		{
			dok_id = 0;
			dok_nr = "";


			// sprawdzenie czy jest otwarty raport
			PgSqlCommand czyIstnieje = new PgSqlCommand(@"select 1 from KASA_RAPORT kr where rap_id = :rid and stan = 'O'", conn);
			czyIstnieje.Parameters.AddWithValue("rid", rap_id);
			// A missing or closed report throws, which the public wrapper turns into a rollback
			// and false.
			if (czyIstnieje.ExecuteScalar() == null)
			{
				throw new Exception("Brak otwartego raportu kasowego id=" + rap_id.ToString());
			}

			char poz = ' ';
			if (rodzaj == 'P') poz = 'Q';
			if (rodzaj == 'W') poz = 'H';

			if (status == 'P')
			{
				dok_nr = this.PobierzNumerDokKasoweWEW("P",conn);
			}
			else
				if (przygotowanie)
				{
					dok_nr = this.PobierzFormatNumeru(poz, filia_id, conn);
					// The format must contain a space; the text before the first space is kept,
					// e.g. "AB 7" becomes "AB PRZYGOTOWANIE". Without a space IndexOf returns -1
					// and Substring throws.
					dok_nr = dok_nr.Substring(0, dok_nr.IndexOf(' ')) + " PRZYGOTOWANIE";
				}
				else
				{
					dok_nr = this.PobierzNumer(poz, filia_id, conn);
				}

			PgSqlCommand com = new PgSqlCommand(@"insert into kasa_dokument 
									(rap_id,data_wystawienia,kontr_id,uzyt_id,rodzaj,numer,rapwew_id, status_dok, uwagi)
								values  (:rid,:data, :kid, :uzid,:rodz,:nr,:rwid, :status, :uwagi) returning dok_id", conn);
			com.Parameters.AddWithValue("rid", rap_id);
			com.Parameters.AddWithValue("data", dataWystawienia);
			// 0 stands for no contractor and is stored as NULL; rapwew_id 0 below is handled the
			// same way.
			if (kontr_id != 0)
				com.Parameters.AddWithValue("kid", kontr_id);
			else
				com.Parameters.AddWithValue("kid", DBNull.Value);
			com.Parameters.AddWithValue("uzid", uzyt_id);
			com.Parameters.AddWithValue("rodz", rodzaj);
			com.Parameters.AddWithValue("nr", dok_nr);
			if (rapwew_id != 0)
				com.Parameters.AddWithValue("rwid", rapwew_id);
			else
				com.Parameters.AddWithValue("rwid", DBNull.Value);
			com.Parameters.AddWithValue("status", status);
			com.Parameters.AddWithValue("uwagi", uwagi);

			// The returning clause makes ExecuteScalar yield the new dok_id.
			dok_id = com.ExecuteScalar().ToInt();

			// Positions are re-pointed before the old row is deleted so that they survive under
			// the new document.
			if (!przygotowanie && dok_id_old != 0) // jezeli jest wczesniej utworzony dokument przygotowania to skasowac go
			{
				com = new PgSqlCommand("update kasa_pozycja set dok_id = :dokid_new where dok_id = :dokid_old", conn);
				com.Parameters.AddWithValue("dokid_new", dok_id);
				com.Parameters.AddWithValue("dokid_old", dok_id_old);
				com.ExecuteNonQuery();

				com = new PgSqlCommand("delete from kasa_dokument where dok_id = :dokid_old", conn);
				com.Parameters.AddWithValue("dokid_old", dok_id_old);
				com.ExecuteNonQuery();
			}


			// The command object is reused for the total, so earlier parameters are cleared; :did
			// occurs twice in the statement but is bound once by name, and coalesce gives 0 for a
			// document with no active positions.
			com.Parameters.Clear();

			// The total is recomputed from active positions, including the ones just moved over.
			com.CommandText = "update kasa_dokument set wartosc = (select coalesce(sum(wartosc),0) from kasa_pozycja where status_poz='W' and dok_id = :did) where dok_id = :did";
			com.Parameters.AddWithValue("did", dok_id);

			com.ExecuteNonQuery();
		}

		/// <summary>
		/// Adds one position to a document in its own transaction; on error it rolls back, logs and
		/// returns false.
		/// </summary>
		public bool ZapiszPozycjeDokumenuKasowego(int dok_id, int doksp_id, string opis, decimal wartosc, int uzyt_id, out int poz_id, out int poz_nr)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				poz_id = 0;
				poz_nr = 0;
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					this.ZapiszPozycjeDokumenuKasowego(dok_id, doksp_id, opis, wartosc, uzyt_id, out  poz_id, out  poz_nr, conn);
					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();
					l.ZapiszBlad("ZapiszPozycjeDokumenuKasowego", "dok_id=" + dok_id.ToString() + ",  opis= " + opis.ToString(), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Appends a position: the document row is read first so that the history entry has the old
		/// value, the position number is one above the current maximum, and the document's wartosc
		/// is raised by the new amount instead of being recomputed. The history stores the new
		/// total formatted with "# ### ##0.00" and the old value as read.
		/// </summary>
		private void ZapiszPozycjeDokumenuKasowego(int dok_id, int doksp_id, string opis, decimal wartosc, int uzyt_id, out int poz_id, out int poz_nr, PgSqlConnection conn)
		{
			poz_id = 0;
			poz_nr = 0;

			PgSqlCommand com = new PgSqlCommand();
			com.Connection = conn;

			DataRow oldrow = this.ZwrocDokumentKasowy(dok_id, conn);

			com.CommandText = "select max(poz_numer) from kasa_pozycja where dok_id = :did";
			com.Parameters.AddWithValue("did", dok_id);
			// For a document with no positions max is DBNull, TryParse of its empty text fails and
			// leaves 0, so the first position gets number 1.
			object max = com.ExecuteScalar();
			if (max != null)
				int.TryParse(max.ToString(), out poz_nr);
			poz_nr = poz_nr + 1;

			string q = @"insert into kasa_pozycja (dok_id,doksp_id,opis,wartosc,poz_numer)
						values (:did, :dspid,:opis,:wart,:nr) returning poz_id";

			// did stays bound from the max query; only the insert's other values are added.
			com.CommandText = q;
			// 0 means no linked dokument_sp and is stored as NULL.
			if (doksp_id != 0)
				com.Parameters.AddWithValue("dspid", doksp_id);
			else
				com.Parameters.AddWithValue("dspid", DBNull.Value);

			com.Parameters.AddWithValue("opis", opis);
			com.Parameters.AddWithValue("wart", wartosc);
			com.Parameters.AddWithValue("nr", poz_nr);
			poz_id = com.ExecuteScalar().ToInt();

			com.Parameters.Clear();


			com.CommandText = "update kasa_dokument set wartosc = wartosc + :wart where dok_id = :did";
			com.Parameters.AddWithValue("wart", wartosc);
			com.Parameters.AddWithValue("did", dok_id);
			com.ExecuteNonQuery();

			List<string> liczby = new List<string>();
			SVHistoria h = new SVHistoria();
			liczby.Add("wartosc=" + (decimal.Parse(oldrow["wartosc"].ToString()) + wartosc).ToString("# ### ##0.00") + "|" + oldrow["wartosc"].ToString());
			h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", int.Parse(oldrow["dok_id"].ToString()), liczby, conn);
		}
		/// <summary>
		/// Changes a position's text, amount and link, then recomputes the document total from its
		/// active positions and records the change, all in one transaction; returns false after
		/// rollback and logging on error.
		/// </summary>
		public bool EdytujPozycjeDokumentuKasowego(int dok_id, int poz_id, string opis, decimal wartosc, int uzyt_id, int doksp_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlCommand com = new PgSqlCommand();
				com.Connection = conn;
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					com.CommandText = "update kasa_pozycja set opis = :opis, wartosc = :wart, doksp_id = :doksp_id where poz_id = :pid";
					com.Parameters.AddWithValue("wart", wartosc);
					com.Parameters.AddWithValue("pid", poz_id);
					com.Parameters.AddWithValue("opis", opis);
					com.Parameters.AddWithValue("doksp_id", doksp_id);
					com.ExecuteNonQuery();

					this.PodsumujDokumentKasowy(dok_id, uzyt_id, conn);

					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();

					l.ZapiszBlad("EdytujPozycjeDokumentuKasowego", "dok_id=" + dok_id.ToString() + ",  opis= " + opis.ToString(), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Removes a position: with usun true the row is deleted, otherwise its status_poz becomes
		/// 'S', so it stays but no longer counts. The total is then recomputed in the same
		/// transaction.
		/// </summary>
		public bool UsunPozycjeDokumentuKasowego(int poz_id, int dok_id,int uzyt_id,bool usun)
		{
		
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlCommand com = new PgSqlCommand();
				com.Connection = conn;
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					if (usun)
						com.CommandText = "delete from kasa_pozycja where poz_id = :pid";
					else
						com.CommandText = "update kasa_pozycja set status_poz='S' where poz_id = :pid";
					com.Parameters.AddWithValue("pid", poz_id);
					com.ExecuteNonQuery();

					this.PodsumujDokumentKasowy(dok_id,uzyt_id, conn);
					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();

					l.ZapiszBlad("UsunPozycjeDokumentuKasowego", "dok_id=" + dok_id.ToString(), ex);
					return false;
				}
			}


		}

		/// <summary>
		/// Sets the document's wartosc to the sum of its positions with status_poz 'W' and writes
		/// "wartosc=new|old" to history. Example: positions of 40 ('W') and 60 ('S') give 40. With
		/// no active positions the sum is NULL and the value becomes 0.
		/// </summary>
		private void PodsumujDokumentKasowy(int dok_id, int uzyt_id, PgSqlConnection conn)
		{
			decimal sum = 0;

			PgSqlCommand com = new PgSqlCommand();
			com.Connection = conn;
			com.CommandText = "select sum(wartosc) from kasa_pozycja where status_poz='W' and dok_id = :did";
			com.Parameters.AddWithValue("did", dok_id);

			object o = com.ExecuteScalar();
			if (o != null)
				decimal.TryParse(o.ToString(), out sum);

			// Read before the update so the history keeps the previous value.
			DataRow oldrow = this.ZwrocDokumentKasowy(dok_id, conn);

			com = new PgSqlCommand("update kasa_dokument set wartosc = :wart where dok_id = :did", conn);
			com.Parameters.AddWithValue("wart", sum);
			com.Parameters.AddWithValue("did", dok_id);
			com.ExecuteNonQuery();

			List<string> liczby = new List<string>();
			SVHistoria h=new SVHistoria();
			liczby.Add("wartosc=" + sum.ToString()+ "|" + oldrow["wartosc"].ToString());
			h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", int.Parse(oldrow["dok_id"].ToString()), liczby, conn);
		}

		/// <summary>
		/// Reads the full document row; if no document has that id, Rows[0] throws, which aborts
		/// the calling operation.
		/// </summary>
		private DataRow ZwrocDokumentKasowy(int dok_id, PgSqlConnection conn)
		{
			PgSqlDataAdapter adapter = new PgSqlDataAdapter(new PgSqlCommand("select * from kasa_dokument where dok_id=" + dok_id.ToString(), conn));
			DataSet set = new DataSet();
			adapter.Fill(set);
			return set.Tables[0].Rows[0];
		}

		/// <summary>
		/// Changes the document's contractor and records "kontr_id=new|old" in history. There is no
		/// transaction or try block here, so exceptions reach the caller.
		/// </summary>
		public void AktualizujKontrahenta(int dok_id, int kontr_id,int uzyt_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataRow oldrow=this.ZwrocDokumentKasowy(dok_id, conn);

				PgSqlCommand com = new PgSqlCommand("update kasa_dokument set kontr_id = :kid where dok_id = :did", conn);
				com.Parameters.AddWithValue("kid", kontr_id);
				com.Parameters.AddWithValue("did", dok_id);
				com.ExecuteNonQuery();

				List<string> liczby = new List<string>();
				SVHistoria h = new SVHistoria();
				liczby.Add("kontr_id=" + kontr_id.ToString() + "|" + oldrow["kontr_id"].ToString());
				h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", int.Parse(oldrow["dok_id"].ToString()), liczby, conn);
			}
		}
		/// <summary>
		/// The overload catches its own exceptions and signals them as false, which is what
		/// triggers the rollback here.
		/// </summary>
		public bool UsunDokumentKasowy(int dok_id, int uzyt_id, string uwagi)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlTransaction t = conn.BeginTransaction();
				if (this.UsunDokumentKasowy(dok_id, uzyt_id, uwagi, conn))
				{
					t.Commit();
					return true;
				}
				t.Rollback();
				return false;
			}
		}
		/// <summary>
		/// Cancels a document without deleting it: every position and the document get status 'S',
		/// the document gets the given remarks, and history records the status change. Returns
		/// false after logging instead of throwing. The document's wartosc is left unchanged.
		/// </summary>
		internal bool UsunDokumentKasowy(int dok_id, int uzyt_id, string uwagi, PgSqlConnection conn)
		{
			PgSqlCommand com = new PgSqlCommand();
			com.Connection = conn;
			try
			{
				DataRow oldrow = this.ZwrocDokumentKasowy(dok_id, conn);
				com.CommandText = "update kasa_pozycja set status_poz='S' where dok_id = :did";
				com.Parameters.AddWithValue("did", dok_id);
				com.ExecuteNonQuery();

				// did stays bound from the previous statement; only uwagi is added.
				com.CommandText = "update kasa_dokument set status_dok='S', uwagi=:uwagi where dok_id = :did";
				com.Parameters.AddWithValue("uwagi", uwagi);
				com.ExecuteNonQuery();
				
				List<string> liczby = new List<string>();
				SVHistoria h = new SVHistoria();
				// The old status is written as 'W' whatever the row actually held.
				liczby.Add("status_dok=S|W");
				h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", int.Parse(oldrow["dok_id"].ToString()), liczby, conn);
				return true;
			}
			catch (Exception ex)
			{
				SVLog l = new SVLog();
				l.ZapiszBlad("UsunDokumentKasowy", "dok_id=" + dok_id.ToString(), ex);
				return false;
			}
		}
		/// <summary>
		/// Cancels the cash document linked to a dokument_sp through a position. Returns 1 when
		/// nothing is linked or the cancellation succeeded, 0 when the document's report is closed
		/// ('Z') and the document is kept, and -1 when the cancellation failed. Only the first
		/// dok_id returned by the lookup is handled.
		/// </summary>
		internal int UsunDokumentKasowyPoDokspId(int doksp_id,int uzyt_id, PgSqlConnection conn)
		{
			object oDokId = new PgSqlCommand("select dok_id from kasa_pozycja where doksp_id=" + doksp_id.ToString(), conn).ExecuteScalar();
			if (oDokId.IsNotEmpty())
			{
				object oStan = new PgSqlCommand("select kr.stan from kasa_raport kr, kasa_dokument kd where kr.rap_id=kd.rap_id and kd.dok_id=" + oDokId.ToString(), conn).ExecuteScalar();
				if (oStan.IsNotEmpty() && oStan.ToString() == "Z")
				{//raport zamkniety
					return 0;
				}
				// Runs on the caller's connection, so it takes part in whatever transaction the
				// caller has open there.
				if(!UsunDokumentKasowy(oDokId.ToInt(),uzyt_id,"Skasowany automatycznie",conn))
					return -1;
			}
			return 1;
		}

		/// <summary>
		/// Replaces a document's remarks and records "uwagi=new|old"; a null old value is logged as
		/// an empty string. Read, update and history share one transaction.
		/// </summary>
		public bool AktualizujUwagiDokKasowy(int dok_id, string uwagi,int uzyt_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
					PgSqlCommand com1 = new PgSqlCommand(@"select uwagi from kasa_dokument where dok_id=:dokid",conn);
					com1.Parameters.AddWithValue("dokid", dok_id);
					object oUwagi=com1.ExecuteScalar();
					string starauwaga = "";
					if (oUwagi.IsNotEmpty())
						starauwaga = oUwagi.ToString();

					PgSqlCommand com = new PgSqlCommand(@"update kasa_dokument set uwagi=:uwagi where dok_id=:dokid", conn);
					com.Parameters.AddWithValue("uwagi", uwagi);
					com.Parameters.AddWithValue("dokid", dok_id);
					com.ExecuteNonQuery();
					List<string> liczby = new List<string>();
					SVHistoria h = new SVHistoria();
					liczby.Add("uwagi=" + uwagi + "|" + starauwaga);
					h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", dok_id, liczby, conn);

					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();
					l.ZapiszBlad("AktualizujUwagiDokKasowy", "", ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Marks a document as printed (stan_wydruku 'T'), records the old print state in history
		/// and queues a print job, all in one transaction. RODZAJ_DOKUMENTU uses the same kind
		/// mapping as ZapiszDokumentKasowy ('P' to 'Q', 'W' to 'H'). With pdf true DRUK_PDF is set
		/// to "Y"; otherwise it is NULL.
		/// </summary>
		public bool WydrukujDokumentKasowy(int dok_id, char rodzaj, int uzyt_id, string stacja, int filia_id, bool pdf)
		{
			char poz = ' ';
			if (rodzaj == 'P') poz = 'Q';
			if (rodzaj == 'W') poz = 'H';

			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlTransaction t = conn.BeginTransaction();
				// Same '|' convention as for report printing: pipes are removed and the branch is
				// dropped.
				if (stacja.IndexOf("|") != -1)
				{
					stacja = stacja.Replace("|", "");
					filia_id = 0;
				}

				try
				{
					DataRow oldrow = this.ZwrocDokumentKasowy(dok_id, conn);
					PgSqlCommand com = new PgSqlCommand(@"update kasa_dokument set stan_wydruku = 'T' where dok_id =:did", conn);
					com.Parameters.AddWithValue("did", dok_id);
					com.ExecuteNonQuery();

					List<string> liczby = new List<string>();
					SVHistoria h = new SVHistoria();
					liczby.Add("stan_wydruku=T|" + oldrow["stan_wydruku"].ToString());
					h.ZapiszWHistorii(uzyt_id, "KASA_DOKUMENT", int.Parse(oldrow["dok_id"].ToString()), liczby, conn);

					// Both spliced values are either the SQL literal null or a placeholder, and
					// their parameters are bound below only in the placeholder case.
					string fiiid = "null";
					if (filia_id > 0)
						fiiid = ":FILIAID";
					string pliki = "null";
					if (pdf == true)
						pliki = ":druk_pdf";


					com = new PgSqlCommand(@"insert into kolejka_wydruku( DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
									STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
									STATUS, FILIA_ID,DRUK_PDF)
										values
											(
											:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
											:STAN_PO, :UZYT_ID, current_timestamp, :RODZAJ_WYDRUKU, 
											:STATUS," + fiiid + "," + pliki + ")", conn);

					com.Parameters.AddWithValue("DOK_ID", dok_id);
					com.Parameters.AddWithValue("RODZAJ_DOKUMENTU", poz);
					com.Parameters.AddWithValue("PC_ID", stacja);
					if (filia_id > 0)
						com.Parameters.AddWithValue("FILIAID", filia_id);
					com.Parameters.AddWithValue("STAN_PRZED", 'N');
					com.Parameters.AddWithValue("STAN_PO", 'O');
					com.Parameters.AddWithValue("UZYT_ID", uzyt_id);
					com.Parameters.AddWithValue("STATUS", 'N');
					com.Parameters.AddWithValue("RODZAJ_WYDRUKU", 'Z');
					if (pdf == true)
					{
						com.Parameters.AddWithValue("druk_pdf", "Y");
					}

					com.ExecuteNonQuery();

					t.Commit();
					return true;
				}
				catch (Exception ex)
				{
					t.Rollback();
					SVLog l = new SVLog();
					l.ZapiszBlad("WydrukujDokumentKasowy", "dok_id=" + dok_id.ToString() + ", rodzaj=" + rodzaj.ToString(), ex);
					return false;
				}
			}
		}
		#endregion
		#region Raport skasowanych spłat
		/// <summary>
		/// Lists deleted repayments (wierzytelnosc_splata with status 'S') of one branch whose
		/// deletion time falls in the range, with the names of the users who created and deleted
		/// them.
		/// </summary>
		public DataTable RaportSkasowaneSplaty(DateTime data_od, DateTime data_do, int filia_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlCommand com = new PgSqlCommand(@"select w.numer, ws.wartosc, ws.data_skasowania, ws.data_splaty, uu.nazwisko_imie as uzyt_utw, us.nazwisko_imie as uzyt_skas, w.kontr_skrot, uwagi
														from wierzytelnosc w, 
																wierzytelnosc_splata ws left outer join uzytkownik uu on ws.uzyt_id=uu.uzyt_id
																				left outer join uzytkownik us on ws.uzyt_id_skasowal=us.uzyt_id
														where w.wierz_id=ws.wierz_id and 
																ws.status='S' and
																w.filia_id=:filiaid and
																ws.data_skasowania between :dataod and :datado", conn);
				com.Parameters.AddWithValue("dataod", data_od.Date);
				// The end is moved to midnight after data_do so the whole last day counts; BETWEEN
				// is inclusive, so a deletion exactly at that midnight is included too. Example:
				// data_od on day A at 15:00 and data_do on day B give A 00:00 to B+1 00:00.
				com.Parameters.AddWithValue("datado", data_do.AddDays(1).Date);
				com.Parameters.AddWithValue("filiaid", filia_id);
				DataSet data = new DataSet();
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(data);

				return data.Tables[0];
			}
		}
		#endregion
		#region Eksport kasa BL
		/// <summary>
		/// Export rows for one register: one row per active position of each active document, with
		/// report, document, contractor, user and dokument_sp kind. Documents without a matching
		/// uzytkownik row drop out because that join is inner. rap_id 0 means every report, and the
		/// date range filters by report opening day.
		/// </summary>
		public DataTable ZwrocRaportyKasoweEksport(int rap_id, int kasa_id, DateTime dataOd, DateTime dataDo)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				PgSqlCommand com = new PgSqlCommand();
				com.Connection = conn;

				string q = @"select 
									kr.rap_id, 
									kr.numer rap_numer, 
									date(kr.data_otwarcia) rap_data_otw,
									date(kr.data_zamkniecia) rap_data_zam,
									kr.wart_otwarcia,
									kr.wart_zamkniecia,
									u.uzyt_id,
									u.nazwisko_imie,
									kd.numer dok_numer,
									kd.Data_wystawienia dok_data_wyst,
									kp.opis dok_opis,
									kd.rodzaj,
									kp.wartosc,
								    k.skrot kon_skrot, 
									kd.dok_id, 
									k.kontr_id kon_kontr_id, 
									kd.wartosc wartosc_dok_kas, 
									kp.doksp_id, 
									k.nazwa kon_nazwa, 
									kp.poz_numer ,
									ds.rodzaj rodzaj_ds,
                  k.nip nip

								from 
									KASA_RAPORT kr join  KASA_DOKUMENT kd  on KR.RAP_ID = KD.RAP_ID left outer join kontrahent k on KD.KONTR_ID = K.KONTR_ID
									join KASA_POZYCJA kp on KD.DOK_ID = KP.DOK_ID and
									kd.status_dok='W' and 
									kp.status_poz='W' join uzytkownik u  on KD.UZYT_ID = U.UZYT_ID
									left outer join dokument_sp ds on ds.doksp_id = kp.doksp_id
								where 	
									KR.KASA_ID = :kid ";

				com.Parameters.AddWithValue("kid", kasa_id);
				// DateTime.MinValue switches the date filter off; when it is on, dataDo is bound
				// as well and must be a real date.
				if (dataOd != DateTime.MinValue)
				{
					q = q + @" and date(kr.data_otwarcia) >= :dataOd 
								and date(kr.data_otwarcia) <= :dataDo ";
					com.Parameters.AddWithValue("dataOd", dataOd);
					com.Parameters.AddWithValue("dataDo", dataDo);

				}
				if (rap_id != 0)
				{
					q = q + " and kr.rap_id = :rid";
					com.Parameters.AddWithValue("rid", rap_id);
				}




				com.CommandText = q + " order by kr.rap_id, kd.rodzaj, kd.dok_id";

				DataSet set = new DataSet();
				PgSqlDataAdapter da = new PgSqlDataAdapter(com);
				da.Fill(set);
				return set.Tables[0];

			}
		}
		#endregion
		#region Nota kaucyjna
		/// <summary>
		/// Records a deposit note as a cash document on the caller's connection. The note, its
		/// dokument_sp branch and that branch's register are read; note kind "$" or "+" gives a
		/// withdrawal and any other a payment. Today's report is fetched or created, then a
		/// document with status 'W' and one position carrying the note number and value are
		/// written. If no note row is found, the defaults (register 0, value 0) are used.
		/// </summary>
		public void StworzDokumentKasowyDlaKaucji(int nota_id, int uzyt_id, PgSqlConnection conn)
		{
			string q = @"select nk.nota_id, nk.numer, nk.wartosc,nk.rodzaj, sp.kasa , sf.kasa_id , ds.filia_id   ,ds.kontr_id, nk.doksp_id
								from nota_kaucyjna nk,dokument_sp ds, s_filia sf, s_sposob_platnosci sp 
                                where nk.doksp_id = ds.doksp_id
								and sf.filia_id = DS.FILIA_ID  
                                and nk.nr_sposobu_platnosci = sp.nr_sposobu_platnosci 
								and nota_id= :nt_id";

			string numer_nota = "";
			decimal wartosc = 0;
			int kasa_id = 0;
			int rap_id;
			int kontrahent_id = 0;
			string kasa = "";
			string rodzaj = "";
			int filia_id = 0;
			int doksp_id = 0;

			PgSqlCommand com = new PgSqlCommand(q, conn);
			com.Parameters.AddWithValue("nt_id", nota_id);

			PgSqlDataReader dr = com.ExecuteReader();

			if (dr.Read())
			{
				numer_nota = dr.GetValue(dr.GetOrdinal("numer")).ToString();
				wartosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("wartosc")).ToString());
				kasa_id = int.Parse(dr.GetValue(dr.GetOrdinal("kasa_id")).ToString());
				kasa = dr.GetValue(dr.GetOrdinal("kasa")).ToString();
				rodzaj = dr.GetValue(dr.GetOrdinal("rodzaj")).ToString();
				filia_id = int.Parse(dr.GetValue(dr.GetOrdinal("filia_id")).ToString());
				doksp_id = dr.GetValue(dr.GetOrdinal("doksp_id")).ToInt();
				kontrahent_id = 0;
				if (!dr.IsDBNull(dr.GetOrdinal("kontr_id")))
					kontrahent_id = int.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());
			}
			// The reader is closed before further commands run on the same connection.
			dr.Close();

			char rodz_dok = ' ';

			// Example: rodzaj "+" makes a 'W' document, while the empty rodzaj left by a missing
			// note makes a 'P' one.
			if (rodzaj == "$" || rodzaj == "+")
				rodz_dok = 'W';
			else
				rodz_dok = 'P';

			// ZwrocOtwartyLubNowyRaport opens its own connection and commits there, so the report
			// exists independently of the caller's transaction on conn; a null result makes the
			// Rows access throw.
			DataRow row = this.ZwrocOtwartyLubNowyRaport(kasa_id, filia_id, uzyt_id, true).Rows[0];
			rap_id = row["rap_id"].ToInt();
			string numer = row["numer"].ToString();


			int dok_id = 0;
			string dok_nr = "";
			// No preparation, no replaced document and no internal report (0 is stored as NULL);
			// the issue date is the client clock.
			this.ZapiszDokumentKasowy(rap_id, DateTime.Now, kontrahent_id, uzyt_id, rodz_dok, filia_id, 
										false, 0, 0, 'W', "", out dok_id, out dok_nr, conn);

			int poz_id = 0;
			int poz_nr = 0;
			this.ZapiszPozycjeDokumenuKasowego(dok_id, doksp_id, numer_nota, wartosc, uzyt_id, 
										out  poz_id, out  poz_nr,conn);

		}
		#endregion

		#region Operacje na raportach wewnętrznych
		/// <summary>
		/// Open internal reports belonging to a user, or null when there are none.
		/// </summary>
		public DataTable ZwrocOtwartyRaportKasowyUzytkownika(int uzyt_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("raport_wew");

				PgSqlCommand com = new PgSqlCommand(@"select * from kasa_raport_wewnetrzny 
															where uzyt_id = :uzid
															and status = 'O'", conn); 
				com.Parameters.AddWithValue("uzid", uzyt_id);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt.Rows.Count == 0 ? null : dt;
			}
		}

		/// <summary>
		/// Open internal reports of one internal register, or null when there are none.
		/// </summary>
		public DataTable ZwrocOtwartyRaportKasowyWew(int kasa_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("kasa_raport");

				PgSqlCommand com = new PgSqlCommand(@"select * from kasa_raport_wewnetrzny 
															where kasawew_id = :kwid
															and status = 'O'", conn);
				com.Parameters.AddWithValue("kwid", kasa_id);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt.Rows.Count == 0 ? null : dt;
			}
		}

		/// <summary>
		/// Internal reports of one internal register inside one main report, newest first;
		/// tylko_otwarte keeps only status 'O'. Null when none match.
		/// </summary>
		public DataTable ZwrocRaportKasowyWew(int kasa_id, int raporgGl_id, bool tylko_otwarte)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("raport_wew");

				string q = @"select * from kasa_raport_wewnetrzny 
															where kasawew_id = :kwid
															and rap_id = :rapgl_id	";
				if (tylko_otwarte == true)
					q = q + " and status = 'O'";

				q = q + " order by rapwew_id desc";


				PgSqlCommand com = new PgSqlCommand(q, conn);
				com.Parameters.AddWithValue("kwid", kasa_id);
				com.Parameters.AddWithValue("rapgl_id", raporgGl_id);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt.Rows.Count == 0 ? null : dt;
			}
		}

		/// <summary>
		/// Starts a new internal report under main report rapGl_id and returns its row. With
		/// rapWew_id non-zero, that report is closed first at its opening value plus active
		/// payments minus active withdrawals, and the new one opens at that closing value. With
		/// rapWew_id 0, the new one opens at the closing value of the register's latest closed
		/// internal report, or 0. Example: opened at 200 with payments 50 and withdrawals 30, it
		/// closes at 220 and the new report opens at 220. Any error returns null without logging.
		/// </summary>
		public DataTable OtworzNowyRaportKasowy(int rapWew_id, int uzyt_id, int kasawew_id, int rapGl_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				try
				{
					decimal wart_otw = 0;
					decimal wart_zam = 0;
					if (rapWew_id != 0)
					{
						PgSqlCommand warotw = new PgSqlCommand("select wartosc_otwarcia from kasa_raport_wewnetrzny where rapwew_id = :rapwewid",conn);
						warotw.Parameters.AddWithValue("rapwewid", rapWew_id);
						object oWar = warotw.ExecuteScalar();

						// A NULL value has empty text and is skipped, leaving 0.
						if (oWar != null && oWar.ToString()!="")
							wart_otw = decimal.Parse(oWar.ToString());

						// Withdrawals ('W') count negative and every other kind positive, so the
						// sum is already the net change.
						PgSqlCommand wardok = new PgSqlCommand(@"select sum( case when rodzaj = 'W' then -wartosc 
																			else wartosc end) 
																from KASA_DOKUMENT kd where kd.rapwew_id = :rapwewid and kd.status_dok = 'W'", conn);
						wardok.Parameters.AddWithValue("rapwewid", rapWew_id);
						object oWSum = wardok.ExecuteScalar();
						if (oWSum != null && oWSum.ToString() != "")
							wart_zam = decimal.Parse(oWSum.ToString());

						PgSqlCommand ZamknijKasa = new PgSqlCommand(@"update kasa_raport_wewnetrzny set status = 'Z', wartosc_zamkniecia = :suma,  
																data_zamkniecia = current_timestamp where rapwew_id = :rapwewid", conn);
						ZamknijKasa.Parameters.AddWithValue("suma", (wart_otw + wart_zam));
						ZamknijKasa.Parameters.AddWithValue("rapwewid", rapWew_id);
						ZamknijKasa.ExecuteNonQuery();


					}
					else
					{
						// ExecuteScalar keeps only the first row, the highest rapwew_id among
						// closed reports.
						PgSqlCommand kas_otw = new PgSqlCommand(@" select wartosc_zamkniecia from KASA_RAPORT_WEWNETRZNY where kasawew_id = :kasa_id and status = 'Z' order by rapwew_id desc ", conn);
						kas_otw.Parameters.AddWithValue("kasa_id", kasawew_id);
						object oWartOtw = kas_otw.ExecuteScalar();
						if (oWartOtw != null && oWartOtw.ToString() != "")
							wart_otw = decimal.Parse(oWartOtw.ToString());
					}

					PgSqlCommand newRaport = new PgSqlCommand(@"insert into kasa_raport_wewnetrzny (rap_id,uzyt_id,wartosc_otwarcia ,numer,kasawew_id)
																values (:rid, :uzid,:wart, :numer, :kwid)

																	returning rapwew_id ", conn);
					newRaport.Parameters.AddWithValue("rid", rapGl_id);
					newRaport.Parameters.AddWithValue("uzid", uzyt_id);
					// In the rapWew_id 0 branch wart_zam is still 0, so this is just the last
					// closing value.
					newRaport.Parameters.AddWithValue("wart", (wart_otw + wart_zam));
					newRaport.Parameters.AddWithValue("numer", "");
					newRaport.Parameters.AddWithValue("kwid", kasawew_id);

					int nowy_raport = newRaport.ExecuteScalar().ToInt();

					DataTable dt = new DataTable("raport_wew");

					// The row is read back by its new id; the status 'O' filter returns it only if
					// the inserted row carries that status.
					PgSqlCommand com = new PgSqlCommand(@"select * from kasa_raport_wewnetrzny 
															where rapwew_id = :rapwewid
															and status = 'O'", conn);
					com.Parameters.AddWithValue("rapwewid", nowy_raport);
					PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
					adapter.Fill(dt);

					return dt;
				}
				catch
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Internal registers assigned to a workstation id, or null when there are none.
		/// </summary>
		public DataTable ZwrocKaseDlaPC(string pc_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("kasa_pc");

				PgSqlCommand com = new PgSqlCommand(@"select * from kasa_wewnetrzna where pc_id = :pcid", conn);
				com.Parameters.AddWithValue("pcid", pc_id);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt.Rows.Count == 0 ? null : dt;
			}
		}
		/// <summary>
		/// Records a handover protocol between two internal reports and queues it for printing. The
		/// stated value is stored next to the calculated one, which the insert reads from the
		/// source report's wartosc_zamkniecia (NULL if that report does not exist). The number
		/// comes from the internal "R" series and the print job carries ZNACZNIK "2". There is no
		/// transaction or error handling, so exceptions reach the caller.
		/// </summary>
		public void ZapiszProtokolRaportowy(int rap_zrodlo_id, int rap_docelowo_id, int uzyt_id, decimal wartosc, int filia_id, string stacja)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				string q = @"insert into kasa_protokol_raport 
										(raport_zrodlo_id, raport_docelowo_id,uzyt_id, wartosc_stwierdzona, numer, wartosc_wyliczona)
								 values (:rapzrid, :rapdocid,:uzid, :wartst, :numer,
														(select wartosc_zamkniecia from KASA_RAPORT_WEWNETRZNY where RAPWEW_ID = :rapzrid))

													returning prot_id ";

				PgSqlCommand com = new PgSqlCommand(q, conn);
				com.Parameters.AddWithValue("rapzrid", rap_zrodlo_id);
				com.Parameters.AddWithValue("rapdocid", rap_docelowo_id);
				com.Parameters.AddWithValue("uzid", uzyt_id);
				com.Parameters.AddWithValue("wartst", wartosc);
				com.Parameters.AddWithValue("numer", this.PobierzNumerDokKasoweWEW("R",conn));

				int prot_id = com.ExecuteScalar().ToInt();

				// Same '|' convention as the other print-queue inserts: pipes removed, branch
				// stored as NULL.
				if (stacja.IndexOf("|") != -1)
				{
					stacja = stacja.Replace("|", "");
					filia_id = 0;
				}

				string fiiid = "null";
				if (filia_id > 0)
					fiiid = ":FILIAID";


				com = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
									STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
									STATUS, ZNACZNIK,FILIA_ID)
										values
											(
											:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
											:STAN_PO, :UZYT_ID, current_timestamp, :RODZAJ_WYDRUKU, 
											:STATUS,:ZNACZNIK," + fiiid + ")", conn);

				com.Parameters.AddWithValue("DOK_ID", prot_id);
				com.Parameters.AddWithValue("RODZAJ_DOKUMENTU", 'U');
				com.Parameters.AddWithValue("PC_ID", stacja);
				com.Parameters.AddWithValue("STAN_PRZED", 'N');
				com.Parameters.AddWithValue("STAN_PO", 'O');
				com.Parameters.AddWithValue("UZYT_ID", uzyt_id);
				com.Parameters.AddWithValue("RODZAJ_WYDRUKU", 'Z');
				com.Parameters.AddWithValue("STATUS", 'N');
				if (filia_id > 0)
					com.Parameters.AddWithValue("FILIAID", filia_id);
				com.Parameters.AddWithValue("ZNACZNIK", "2");
				com.ExecuteNonQuery();

			}
		}
		/// <summary>
		/// Every internal register; an empty table, not null, when there are none.
		/// </summary>
		public DataTable ZwrocDostepneKasyWew()
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("kasa_wew");
				PgSqlCommand com = new PgSqlCommand("select * from kasa_wewnetrzna", conn);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt;
			}
		}
		/// <summary>
		/// Internal registers of one branch; an empty table when there are none.
		/// </summary>
		public DataTable ZwrocDostepneKasyWewFilii(int filia_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("kasa_wew");
				PgSqlCommand com = new PgSqlCommand("select * from kasa_wewnetrzna where filia_id = :fid", conn);
				com.Parameters.AddWithValue("fid", filia_id);
				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt;
			}
		}

		/// <summary>
		/// Adds an internal register; returns false after logging if the insert throws.
		/// </summary>
		public bool DodajKaseWewnetrzna(string nazwa, string pc_id, int filia_id, int kasa_gl_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				string q = @"Insert into KASA_WEWNETRZNA
									(NAZWA, PC_ID, FILIA_ID, KASA_GL_ID)
								Values
									(:NAZWA, :PCID, :FIID, :KASAGLID)";
				try
				{
					PgSqlCommand com = new PgSqlCommand(q, conn);
					com.Parameters.AddWithValue("NAZWA", nazwa);
					com.Parameters.AddWithValue("PCID", pc_id);
					com.Parameters.AddWithValue("FIID", filia_id);
					com.Parameters.AddWithValue("KASAGLID", kasa_gl_id);
					com.ExecuteNonQuery();
					return true;
				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("DodajKaseWewnetrzna", "nazwa = " + nazwa + "pc_id = " + pc_id + "filia_id = " + filia_id.ToString(), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Deletes an internal register row; returns false after logging if the delete throws.
		/// </summary>
		public bool UsunKaseWewnetrzna(int kasa_id)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				string q = "delete from kasa_wewnetrzna where kasa_id = :kasaid";
				try
				{
					PgSqlCommand com = new PgSqlCommand(q,conn);
					com.Parameters.AddWithValue("kasaid", kasa_id);
					com.ExecuteNonQuery();
					return true;
				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("UsunKaseWewnetrzna", "kasa_id = " + kasa_id.ToString(), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Renames an internal register and reassigns its workstation; branch and main register
		/// stay unchanged.
		/// </summary>
		public bool EdytujKaseWewnetrzna(int kasa_id, string nazwa, string PC_ID)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				string q = @"update kasa_wewnetrzna	
									set nazwa = :nazwa, 
										pc_id = :pc_id
								  where kasa_id = :ksid";
				try
				{
					PgSqlCommand com = new PgSqlCommand(q, conn);
					com.Parameters.AddWithValue("nazwa",nazwa);
					com.Parameters.AddWithValue("pc_id", PC_ID);
					com.Parameters.AddWithValue("ksid", kasa_id);
					com.ExecuteNonQuery();
					return true;
				}
				catch (Exception ex)
				{
					SVLog l = new SVLog();
					l.ZapiszBlad("EdytujKaseWewnetrzna", "kasa_id = " + kasa_id.ToString() + "nazwa = " + nazwa + "pc_id = " + PC_ID, ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Documents of one report matching contractor, user and kind, newest dok_id first, or
		/// null. The contractor test on the outer-joined k makes documents without a contractor
		/// drop out. rap_wew_id 0 and an empty status leave their filters off; each clause and its
		/// parameter share the same test.
		/// </summary>
		public DataTable ZwrocOstatniDokumentKasowy(int rap_id, int kontr_id, int uzyt_id, char rodzaj_dok, int rap_wew_id, char status)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				DataTable dt = new DataTable("dok_kasa");

				string q = @"select dok_id, rap_id, dok_numer numer, data_wystawienia, k.kontr_id , k.skrot, rodzaj,u.uzyt_id, nazwisko_imie,stan_wydruku,wartosc,'' opis,status_dok, rapwew_id, kd.uwagi
					from kasa_dokument kd left outer join kontrahent k on kd.kontr_id = k.kontr_id, uzytkownik u
						where 
						kd.uzyt_id = u.uzyt_id
						and rap_id = :rid 
						and k.kontr_id = :kid 
						and u.uzyt_id = :uzid
						and rodzaj = :rodz ";

				if (rap_wew_id != 0)
					q = q + " and rapwew_id = :rwewid ";

				if (status.IsNotEmpty())
					q = q + " and status_dok = :st";

				q = q + " order by dok_id desc ";

				PgSqlCommand com = new PgSqlCommand(q, conn);
				com.Parameters.AddWithValue("rid", rap_id);
				com.Parameters.AddWithValue("kid", kontr_id);
				com.Parameters.AddWithValue("uzid", uzyt_id);
				com.Parameters.AddWithValue("rodz", rodzaj_dok);

				if (rap_wew_id != 0)
					com.Parameters.AddWithValue("rwewid", rap_wew_id);

				if (status.IsNotEmpty())
					com.Parameters.AddWithValue("st", status);


				PgSqlDataAdapter adapter = new PgSqlDataAdapter(com);
				adapter.Fill(dt);

				return dt.Rows.Count == 0 ? null : dt;
			}
		}

		/// <summary>
		/// Moves cash between two internal reports of one main report in one transaction: a
		/// withdrawal document on the source and a payment document on the target, each with one
		/// position of the same description and amount, a KASA_PROTOKOL_kasa row numbered from the
		/// internal "K" series, and a print job with ZNACZNIK "1". Any failure rolls everything
		/// back and rethrows. Returns the target number first, then the source number.
		/// </summary>
		public string[] StworzDokumentPrzesunieciaKasowego(int rap_id, int uzyt_id, int filia_id, 
			int rapwew_id_zr, int rapwew_id_doc, 
			string opis, decimal wartosc, string stacja)
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
				
				PgSqlTransaction t = conn.BeginTransaction();
				try
				{
				//dokument po stronie kasy skad
				int dok_id1 = 0;
				string dok_nr1 = "";
				this.ZapiszDokumentKasowy(rap_id, DateTime.Now, 0, uzyt_id, 'W', filia_id, false, 0, rapwew_id_zr, 'W', "", out dok_id1, out dok_nr1, conn);
				int poz_id = 0;
				int poz_nr = 0;
				this.ZapiszPozycjeDokumenuKasowego(dok_id1, 0, opis, wartosc, uzyt_id, out  poz_id, out  poz_nr,conn);

				//dokument po stronie kasy dokad
				int dok_id2 = 0;
				string dok_nr2 = "";
				this.ZapiszDokumentKasowy(rap_id, DateTime.Now, 0, uzyt_id, 'P', filia_id, false, 0, rapwew_id_doc, 'W', "", out dok_id2, out dok_nr2, conn);
				this.ZapiszPozycjeDokumenuKasowego(dok_id2, 0, opis, wartosc, uzyt_id, out  poz_id, out  poz_nr,conn);

				PgSqlCommand protkol = new PgSqlCommand(@"insert into KASA_PROTOKOL_kasa (DOK_ZRODLO_ID,DOK_DOCELOWO_ID,UZYT_ID,WARTOSC, NUMER)
											values (:DOKZRID,:DOKDOCID,:UZID,:WART, :NUMER)
											returning prot_id ", conn);
				protkol.Parameters.AddWithValue("DOKZRID",  dok_id1);
				protkol.Parameters.AddWithValue("DOKDOCID", dok_id2);
				protkol.Parameters.AddWithValue("UZID", uzyt_id);
				protkol.Parameters.AddWithValue("WART", wartosc);
				protkol.Parameters.AddWithValue("NUMER", this.PobierzNumerDokKasoweWEW("K",conn));

				int prot_id = protkol.ExecuteScalar().ToInt();

				// Same '|' convention as the other print-queue inserts.
				if (stacja.IndexOf("|") != -1)
				{
					stacja = stacja.Replace("|", "");
					filia_id = 0;
				}

				string fiiid = "null";
				if (filia_id > 0)
					fiiid = ":FILIAID";


				PgSqlCommand com = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
									STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
									STATUS, FILIA_ID, ZNACZNIK)
										values
											(
											:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
											:STAN_PO, :UZYT_ID, current_timestamp, :RODZAJ_WYDRUKU, 
											:STATUS," + fiiid + ",:ZNACZNIK)", conn);

				com.Parameters.AddWithValue("DOK_ID", prot_id);
				com.Parameters.AddWithValue("RODZAJ_DOKUMENTU", 'U');
				com.Parameters.AddWithValue("PC_ID", stacja);
				com.Parameters.AddWithValue("STAN_PRZED", 'N');
				com.Parameters.AddWithValue("STAN_PO", 'O');
				com.Parameters.AddWithValue("UZYT_ID", uzyt_id);
				com.Parameters.AddWithValue("RODZAJ_WYDRUKU", 'Z');
				com.Parameters.AddWithValue("STATUS", 'N');
				if (filia_id > 0)
					com.Parameters.AddWithValue("FILIAID", filia_id);
				com.Parameters.AddWithValue("ZNACZNIK", "1");
				com.ExecuteNonQuery();
				t.Commit();
				return new string[]{dok_nr2,dok_nr1};
				}
				catch
				{
					t.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Issues the next number of an internal series as "n/year". The kasa_numeracja row is read
		/// with FOR UPDATE, so other transactions asking for the same series wait until this one
		/// ends. The counter restarts at 1 when the stored date is from a year other than the
		/// client clock's, otherwise it grows by one. Example: a stored 41 from this year returns
		/// "42/" followed by the current year. The series row must exist; otherwise reading its
		/// values throws.
		/// </summary>
		private string PobierzNumerDokKasoweWEW(string dok, PgSqlConnection conn)
		{
			/////pobranie numeracji dla raportu wewnetrznego
			PgSqlCommand numeracja = new PgSqlCommand("select numer,data from kasa_numeracja where dok = :dok for update", conn);
			numeracja.Parameters.AddWithValue("dok", dok);
			DbDataReader dr = numeracja.ExecuteReader();
			dr.Read();
			DateTime DataNow = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data")).ToString());
			int Numer = int.Parse(dr.GetValue(dr.GetOrdinal("numer")).ToString());

			int nr = 0;
			if (DataNow.Year != DateTime.Now.Year)
				nr = 1;
			else
				nr = Numer + 1;


			// The stored date is refreshed to now so the year test works on the next call.
			PgSqlCommand com = new PgSqlCommand("update kasa_numeracja set numer = :nr , data = current_timestamp where dok = :dokid", conn);
			com.Parameters.AddWithValue("nr", nr);
			com.Parameters.AddWithValue("dokid", dok);
			com.ExecuteNonQuery();

			return nr.ToString() + "/" + DateTime.Now.Year.ToString();


		}

		/// <summary>
		/// Deletes a document and all its positions outright through Dapper, positions first; there
		/// is no transaction and no history entry.
		/// </summary>
		public void UsunDokumentIWszystkiePozycje(int dokId)
		{
			using (PgSqlConnection connection = GetConnectionPostG())
			{
				connection.Execute("DELETE FROM kasa_pozycja WHERE dok_id = :dokId", new {dokId});
				connection.Execute("DELETE FROM kasa_dokument WHERE dok_id = :dokId", new {dokId});
			}
		}
		#endregion
	}
}
