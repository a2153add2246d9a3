/*
 * Reads warehouse issue records that can go onto a transport list and creates list headers in
 * magazyn_lista_przewozowa, numbered from magazyn_numeracja. It stores the list's positions in
 * magazyn_lp_pozycja and queues print jobs in kolejka_wydruku. A correction list (rodzaj 'K') gets
 * its own positions whose koryg_id points at positions of an earlier list, and that earlier list
 * is flagged with znacznik 'K'. The read methods each obtain a connection from GetConnectionPostG
 * and return the first table of a filled DataSet. The two create methods begin a transaction on
 * one connection and pass that connection to the private helpers, so numbering, header, positions
 * and flags commit or roll back together.
 */
using System;
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using System.Globalization;


namespace SelroTro.MotoDB
{
    /// <summary>
    /// Exceptions caught in the try blocks here are logged through SVLog.ZapiszBlad under the
    /// method name and are not rethrown. They turn into a null, false or minus-one result, so
    /// callers must check what comes back.
    /// </summary>
    public class SVListyPrzewozoweRynek : SVDBManager
    {
        /// <summary>
        /// Reads the start date setting from ustawienia, where ExecuteScalar takes the first column
        /// of the first row. No row, a null value or an unparseable value all leave
        /// DateTime.MinValue, which the callers treat as the signal to return null.
        /// </summary>
        private DateTime pobierzDateOd()
        {
            DateTime dataOd = DateTime.MinValue;

            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand cmdd = new PgSqlCommand("select ustawienia.listy_przewozowe_data_od  from ustawienia", conn);

                    Object objDataOd = cmdd.ExecuteScalar();
                    if (objDataOd != null)
                    {
                        // TryParse uses the current culture and sets dataOd to MinValue on
                        // failure, so a bad setting is handled exactly like an absent one.
                        DateTime.TryParse(objDataOd.ToString(), out dataOd);
                    }
                }
                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("PobierzDateOd", "", ex);
                    // An error also yields MinValue, so a failed read and an absent setting look
                    // the same to callers.
                    return DateTime.MinValue;
                }
            }
            // Dropping the time part lets callers compare by calendar day.
            return dataOd.Date;
        }

        /// <summary>
        /// Returns issue rows for one route (trId), delivery (dostId) and branch with mw.status 4,
        /// or 2 when bezSkanowania is set. Each issue either has no list position or is joined
        /// through a position with status 'S'. The setting date only decides whether the query
        /// runs: if it reads as MinValue, null is returned before any query.
        /// </summary>
        public DataTable ZwrocWzListaPrzewozowa(int trId, int dostId, int filiaId, bool bezSkanowania)
        {
            if (this.pobierzDateOd() == DateTime.MinValue)
            {
                return null;
            }
            // status is written into the SQL text by string.Format rather than bound as a
            // parameter, and it is always one of the two literals set here.
            string status = "4";
            if (bezSkanowania)
            { status = "2"; }
   
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                try
                {
                    // distinct removes the duplicate rows produced by joining one row per pozycja.
                    // do_zaplaty is the gross value only when the payment method's ROZLICZENIA is
                    // 'F'. For example, netto 100 and vat 23 give wartosc_dok 123 and do_zaplaty
                    // 123 for 'F', and 0 otherwise; it is also 0 when no dokument_sp or payment
                    // method row joins. Rows with bit 512 set in znacznik_mag are dropped.
                    // CommandTimeout is in seconds.
                    PgSqlCommand commCust = new PgSqlCommand(string.Format(@"select distinct 
					k.kontr_id,
					k.skrot,
					d.numer,
					d.data_wystawienia,
					ds.numer as numer_sp,
					sp.nazwa,
				    d.netto+d.vat as wartosc_dok,
					(case when sp.ROZLICZENIA = 'F'  then d.netto+d.vat else 0 end) as do_zaplaty,
					mw.wydanie_id,
					ds.nr_sposobu_platnosci,
					mp.status,
					mp.pozlp_id,
                    ds.doksp_id
					from 
					magazyn_wydanie mw left outer join magazyn_lp_pozycja mp on mw.wydanie_id= mp.wydanie_id,
					dokument_mag d,
					kontrahent k,
					pozycja p left outer join dokument_sp ds on p.doksp_id=ds.doksp_id
												left outer join	s_sposob_platnosci sp on ds.nr_sposobu_platnosci=sp.nr_sposobu_platnosci,
					kontr_dostawy kd,
					s_trasa st,
					s_dostawa sd
					where 
					mw.status = {0}  
					and d.dokmag_id = mw.dokmag_id
					and d.kontr_id=k.kontr_id
					and d.Status <> 'S'
					and d.rodzaj='W'
					and p.DOKMAG_ID = d.dokmag_id 
					and p.status <> 'S' 
					and (d.znacznik_mag & 512)<>512
					and KD.DOST_ID=SD.DOST_ID
					and KD.TR_ID=ST.TR_ID
					and SD.DOST_ID=:dost_id
					and KD.TR_ID= :tr_id
					and kd.kontr_id=k.kontr_id
					and d.filia_id = :filia_id
					--and date(D.DATA_WYSTAWIENIA) >= :dataOd
					and (mp.wydanie_id is null or mp.status='S')
					order by skrot", status), conn){CommandTimeout=300, };
                    commCust.Parameters.AddWithValue("tr_id", trId);
                    commCust.Parameters.AddWithValue("dost_id", dostId);
                    commCust.Parameters.AddWithValue("filia_id", filiaId);

                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    // Fill on a single select creates one table, so Tables[0] is the result, and a
                    // query with no matches gives an empty table rather than null.
                    return ds.Tables[0];
                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("ZwrocWzListaPrzewozowa", "", ex);
                    return null;
                }
            }
        }






        /// <summary>
        /// Uses the same filters as ZwrocWzListaPrzewozowa, with three differences. Issue statuses
        /// are 0, 1 or 2. The issue must have no list position at all, so even a position with
        /// status 'S' excludes it. The issue date must fall on or after the setting date. Without
        /// that setting it returns null.
        /// </summary>
        public DataTable ZwrocWzListaPrzewozowaNieGotowe(Int32 trId, Int32 dostId, int filiaId)
        {
            DateTime dataOd = this.pobierzDateOd();
            if (dataOd == DateTime.MinValue)
            {
                return null;
            }
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand commCust = new PgSqlCommand(@"select distinct k.kontr_id, k.skrot,
					d.numer,
					d.data_wystawienia,
					ds.numer numer_sp,
					sp.nazwa,d.netto+d.vat as wartosc_dok,
					(case when sp.ROZLICZENIA = 'F'  then d.netto+d.vat else 0 end) as do_zaplaty,
					mw.wydanie_id,
					ds.nr_sposobu_platnosci,
					mp.status,
					mp.pozlp_id
					from 
					magazyn_wydanie mw left outer join magazyn_lp_pozycja mp on mw.wydanie_id= mp.wydanie_id,
					dokument_mag d,
					kontrahent k,
					pozycja p left outer join dokument_sp ds on p.doksp_id=ds.doksp_id
													left outer join	s_sposob_platnosci sp on ds.nr_sposobu_platnosci=sp.nr_sposobu_platnosci,
					kontr_dostawy kd,
					s_trasa st,
					s_dostawa sd
					
					where 
					mw.status in (0,1,2)  
					and d.dokmag_id = mw.dokmag_id
					and d.kontr_id=k.kontr_id
					and d.Status <> 'S'
					and d.rodzaj='W'
					and p.DOKMAG_ID = d.dokmag_id 
					and p.status <> 'S' 
					and (d.znacznik_mag & 512)<>512
					and KD.DOST_ID=SD.DOST_ID
					and KD.TR_ID=ST.TR_ID
					and SD.DOST_ID=:dost_id
					and KD.TR_ID= :tr_id
					and kd.kontr_id=k.kontr_id
           and d.filia_id = :filia_id
            
          and mp.wydanie_id  is  null
           and date(D.DATA_WYSTAWIENIA) >= :dataOd
					order by skrot", conn);
                    commCust.Parameters.AddWithValue("tr_id", trId);
                    commCust.Parameters.AddWithValue("dost_id", dostId);
                    commCust.Parameters.AddWithValue("filia_id", filiaId);
                    // dataOd is already at midnight and date(D.DATA_WYSTAWIENIA) drops the time
                    // too, so the comparison is by calendar day.
                    commCust.Parameters.AddWithValue("dataOd", dataOd);

                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    return ds.Tables[0];

                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("ZwrocWzListaPrzewozowaNieGotowe", "", ex);
                    return null;
                }

            }
        }



        /// <summary>
        /// Returns list headers of one branch, of any rodzaj, created between dataOd and dataDo
        /// inclusive by day. The inner joins to s_trasa and uzytkownik drop any header whose route
        /// or user row does not join.
        /// </summary>
        public DataTable PobierzListyPrzewozowe(DateTime dataOd, DateTime dataDo, int filiaId)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {

                try
                {
                    PgSqlCommand commCust = new PgSqlCommand(@"select  l.doklp_id, l.numer,data_utworzenia, t.symbol, u.nazwisko_imie,l.filia_id,l.uzyt_id,l.rodzaj,t.tr_id,l.znacznik ,l.uwagi ,l.wartosc
									from  magazyn_lista_przewozowa l,s_trasa t, uzytkownik u
									where 
									l.tr_id=t.tr_id 
									and l.uzyt_id = u.uzyt_id 
									and l.filia_id = :filia_id
									and  date(l.data_utworzenia) >= :dataOd 
									and date(l.data_utworzenia) <= :dataDo", conn);

                    commCust.Parameters.AddWithValue("dataOd", dataOd);
                    commCust.Parameters.AddWithValue("dataDo", dataDo);
                    commCust.Parameters.AddWithValue("filia_id", filiaId);


                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    return ds.Tables[0];
                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("PobierzListyPrzewozowe", "", ex);
                    return null;
                }
            }
        }

        public DataTable PobierzKorektyDlaDokumentu(int doklp_id)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {

                try
                {
                    // Walks from the given list l through its positions p to correction positions
                    // pkor whose koryg_id is one of those positions, and returns the correction
                    // headers lkor. distinct keeps one row per correction list even when it
                    // corrects several positions, and there is no branch filter.
                    PgSqlCommand commCust = new PgSqlCommand(@"select distinct lkor.doklp_id, lkor.numer,lkor.data_utworzenia, t.symbol, u.nazwisko_imie,lkor.filia_id,lkor.uzyt_id,lkor.rodzaj,t.tr_id,lkor.znacznik,lkor.uwagi, lkor.wartosc
									from  magazyn_lista_przewozowa l,s_trasa t, uzytkownik u,magazyn_lista_przewozowa lkor,magazyn_lp_pozycja p,magazyn_lp_pozycja pkor
									where 
                  l.doklp_id =:doklp_id 
                  and l.doklp_id = p.doklp_id
                  and p.pozlp_id = pkor.koryg_id
                  and pkor.doklp_id=lkor.doklp_id
									and lkor.tr_id=t.tr_id 
									and lkor.uzyt_id = u.uzyt_id ", conn);

                    commCust.Parameters.AddWithValue("doklp_id", doklp_id);

                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    return ds.Tables[0];
                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("PobierzKorektyDlaDokumentu", "doklpId= " + doklp_id.ToString(), ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// rodzaj 'L' returns the positions of an ordinary list, and 'K' returns the positions of a
        /// correction list with their new and previous amounts. For any other character the query
        /// text stays empty.
        /// </summary>
        public DataTable PobierzPozycjeLP(int doklpId, char rodzaj)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {

                try
                {
                    string query = "";
                    if (rodzaj == 'L')
                    {
                        // The first branch takes positions tied to an issue and skips correction
                        // rows (koryg_id null). mpkor.koryg_id then equals mp.pozlp_id when some
                        // correction points at the position, or null when none does, and distinct
                        // folds several corrections into one row. The second branch adds positions
                        // tied only to a dokument_sp, with null issue columns, and union merges
                        // both, sorted by skrot.
                        query = @"select distinct
					  mp.pozlp_id,
					  k.kontr_id,
					  k.skrot,
					  d.numer,
					  d.data_wystawienia,
				      ds.numer as numer_sp,
					  sp.nazwa,
					  mp.do_zaplaty,
					  mw.wydanie_id,
					  mpkor.koryg_id,
					  mp.status
					  from 
					  magazyn_wydanie mw left outer join magazyn_lp_pozycja mp on mw.wydanie_id= mp.wydanie_id
																left outer join magazyn_lp_pozycja mpkor on mp.pozlp_id=mpkor.koryg_id,
					  dokument_mag d,
					  kontrahent k,
					  pozycja p left outer join dokument_sp ds on p.doksp_id=ds.doksp_id
														left outer join s_sposob_platnosci sp on ds.nr_sposobu_platnosci=sp.nr_sposobu_platnosci,
					  magazyn_lista_przewozowa mlp
					  where  
					  d.dokmag_id = mw.dokmag_id
			  		  and d.kontr_id=k.kontr_id
					  and mp.wydanie_id=mw.wydanie_id
					  and mp.doklp_id=mlp.doklp_id
					  and p.DOKMAG_ID = d.dokmag_id  
					  and mlp.doklp_id =:doklp_id
					  and mp.koryg_id is null
					  and p.status <> 'S'	
					  union
					  select
					  mp.pozlp_id,
					  k.kontr_id,
					  k.skrot,
					  null numer,
					  null data_wystawienia,
					  ds.numer as numer_sp,
					  sp.nazwa,
					  mp.do_zaplaty,
					  null wydanie_id,
					  null koryg_id	,
					  mp.status
					  from 
					  kontrahent k,
					  s_sposob_platnosci sp,
					  dokument_sp ds,
					  magazyn_lp_pozycja mp,
					  magazyn_lista_przewozowa mlp
					  where  
					  mp.doklp_id=mlp.doklp_id
					  and ds.kontr_id=k.kontr_id
					  and mlp.doklp_id =:doklp_id
					  and mp.doksp_id = ds.doksp_id
                      and ds.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
					  and mp.wydanie_id is null
					  order by skrot";
                    }
                    else if (rodzaj == 'K')
                    {
                        // Each row pairs a correction position mpkor of the given list with the
                        // original position mp it corrects through koryg_id, then follows mp to
                        // the issue document for contractor, number and date.
                        query = @"select 
								  k.kontr_id,
								  k.skrot,
								  mpkor.pozlp_id,
								  mpkor.do_zaplaty,
								  mpkor.do_zaplaty_przed,
								  d.numer,
								mw.wydanie_id,
								d.data_wystawienia
								  from 
									kontrahent k,
								  magazyn_wydanie mw,
								  dokument_mag d,
								  magazyn_lp_pozycja mp,
								  magazyn_lp_pozycja mpkor,
								  magazyn_lista_przewozowa mlp
								  where  
								  d.dokmag_id = mw.dokmag_id
								  and k.kontr_id=d.kontr_id
								  and mp.wydanie_id=mw.wydanie_id
								  and mpkor.doklp_id=mlp.doklp_id
								  and mpkor.koryg_id = mp.pozlp_id
								  and mlp.doklp_id =:doklp_id 
								  and d.Status <> 'S'
          						  and d.rodzaj='W'";
                    }




                    PgSqlCommand commCust = new PgSqlCommand(query, conn);
                    commCust.Parameters.AddWithValue("doklp_id", doklpId);

                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    return ds.Tables[0];
                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("PobierzPozycjeLP", "doklpId= " + doklpId.ToString(), ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the do_zaplaty of the newest correction of a position, taken as the correction
        /// with the highest pozlp_id. With no correction it returns 0 and jestKorekta false, and -1
        /// marks an error. Example: corrections 15 (amount 40) and 22 (amount 0) of one position
        /// give 0 with jestKorekta true.
        /// </summary>
        public decimal DajDoZaplatyKoreta(int pozlpId, out bool jestKorekta)
        {
            // Assigned before any work so the out parameter has a value on every return path,
            // including the error path.
            jestKorekta = false;
            decimal doZaplaty = 0;
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {

                try
                {
                    // The inner order by pozlp_id desc with the outer limit 1 keeps only the
                    // correction with the highest id.
                    PgSqlCommand commCust = new PgSqlCommand(@"select * from (select 
									mpkor.do_zaplaty
									from 
									magazyn_lp_pozycja mp,
									magazyn_lp_pozycja mpkor
									where 
									mp.pozlp_id=:pozlp_id
									and mp.pozlp_id = mpkor.koryg_id
									order by mpkor.pozlp_id desc) kor limit 1", conn);

                    commCust.Parameters.AddWithValue("pozlp_id", pozlpId);

                    using (PgSqlDataReader dr = commCust.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // A null amount does not parse, so doZaplaty stays 0 while jestKorekta
                            // is still set to true.
                            decimal.TryParse(dr.GetValue(dr.GetOrdinal("do_zaplaty")).ToString(), out doZaplaty);
                            jestKorekta = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("DajDoZaplatyKoreta", "", ex);
                    return decimal.MinusOne;
                }

            }
            return doZaplaty;
        }

        /// <summary>
        /// Lists dokument_sp rows of rodzaj F, G or K with status 'W', issued between dataOd and
        /// dataDo inclusive by day. A kontrId of 0 switches off the contractor filter, and a null
        /// or empty numer switches off the number filter.
        /// </summary>
        public DataTable PobierzDokSp(DateTime dataOd, DateTime dataDo, int kontrId, string numer)
        {
            SprawdzSQLInjection(numer);
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    string query = @"select  d.numer,d.doksp_id,d.data_wystawienia,k.kontr_id,k.skrot,s.nazwa,d.nr_sposobu_platnosci,(d.netto+d.vat) as doZaplaty  
									from  dokument_sp d, s_sposob_platnosci s, kontrahent k 
									where d.kontr_id=k.kontr_id 
									and d.nr_sposobu_platnosci=s.nr_sposobu_platnosci
									and d.rodzaj in ('F','G','K')
									and d.Status = 'W'
									and  date(d.data_wystawienia) >= :dataOd 
									and date(d.data_wystawienia) <= :dataDo";

                    if (kontrId != 0)
                    {
                        query += " and d.kontr_id =:kontr_id";
                    }
                    if (!string.IsNullOrEmpty(numer))
                    {
                        // The number is matched as a substring. For example, numer 12 becomes
                        // '%12%' and matches any document number containing 12; wildcard
                        // characters in the input keep their like meaning.
                        query += "  and d.numer like ('%' || :numer || '%')";
                    }


                    PgSqlCommand commCust = new PgSqlCommand(query, conn);
                    commCust.Parameters.AddWithValue("dataOd", dataOd);
                    commCust.Parameters.AddWithValue("dataDo", dataDo);
                    // Each parameter is added under the same condition that appended its
                    // placeholder, so the query text and the parameter list stay in step. Adding a
                    // filter means changing both.
                    if (kontrId != 0)
                    {
                        commCust.Parameters.AddWithValue("kontr_id", kontrId);
                    }
                    if (!string.IsNullOrEmpty(numer))
                    {
                        commCust.Parameters.AddWithValue("numer", numer);
                    }

                    PgSqlDataAdapter da = new PgSqlDataAdapter(commCust);
                    DataSet ds = new DataSet();

                    da.Fill(ds);
                    return ds.Tables[0];
                }

                catch (Exception ex)
                {
                    SVLog err = new SVLog();
                    err.ZapiszBlad("PobierzDokSp", "", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes the next number for dok from magazyn_numeracja and returns dok/number/year when
        /// nr_roczny is set, or dok/number/week otherwise. select for update locks the counter row
        /// only until the caller's transaction ends, which is why both callers pass a connection
        /// with a transaction already open. A row for dok has to exist.
        /// </summary>
        internal string pobierzNumerMagazyn(string dok, bool nr_roczny, PgSqlConnection conn)
        {
            PgSqlCommand com = new PgSqlCommand("select numer,data from magazyn_numeracja where dok = :dok for update", conn);
            com.Parameters.AddWithValue("dok", dok);
            int numer_nowy, numer_stary, week = 0;
            DateTime data;
            var dr = com.ExecuteReader();

            dr.Read();
            data = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data")).ToString());
            numer_stary = int.Parse(dr.GetValue(dr.GetOrdinal("numer")).ToString());

            if (nr_roczny)
            {
                // Yearly numbering restarts at 1 when the stored date falls in an earlier year.
                // Otherwise it counts up: a stored 41 from the current year gives 42, returned as
                // LP/42/ followed by the current year.
                if (data.Year != DateTime.Now.Year)
                {
                    numer_nowy = 1;
                }
                else
                {
                    numer_nowy = numer_stary + 1;
                }
            }
            else
            {
                Calendar cal = CultureInfo.CurrentCulture.Calendar;
                // Week numbers use FirstFourDayWeek with Monday as the first day. Numbering
                // restarts at 1 only when the stored date's week number is smaller than the
                // current week number.
                week = cal.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                if (cal.GetWeekOfYear(data, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) < week)
                {
                    numer_nowy = 1;
                }
                else
                {
                    numer_nowy = numer_stary + 1;
                }
            }

            // The stored date becomes now, so the next call compares against this call's year or
            // week.
            com = new PgSqlCommand("update magazyn_numeracja set numer = :nr , data = :data where dok = :dok", conn);
            com.Parameters.AddWithValue("nr", numer_nowy);
            com.Parameters.AddWithValue("data", DateTime.Now);
            com.Parameters.AddWithValue("dok", dok);

            com.ExecuteNonQuery();
            // dok is a local string, so appending the separator changes only the returned text,
            // not the key used in the queries above.
            dok += "/";

            if (nr_roczny)
            {
                return dok + numer_nowy.ToString() + "/" + DateTime.Now.Year.ToString();
            }
            else
            {
                return dok + numer_nowy.ToString() + "/" + week.ToString();
            }
        }














        /// <summary>
        /// Creates an ordinary list (rodzaj 'L') for a route: a header numbered from the LP
        /// counter, one position per id in wydanieId and per id in dokspId, and status 'W' on each
        /// position in pozLpId. It commits only if every write succeeds, then queues printing with
        /// znacznik '5'. wydanieId pairs by index with doZaplaty and dokspId with dokspIdDoZaplaty,
        /// so each amount array must be at least as long as its id array.
        /// </summary>
        public bool UtworzListePrzewozowaRynek(Int32 trId, 
                                        Int32 uzytId, 
                                        Int32[] wydanieId,
                                        Int32[] dokspId,
                                        decimal[] dokspIdDoZaplaty,//prosto z tabeli pozycja
                                        String pcId, 
                                        int filiaId,
                                        decimal[] doZaplaty,//po korektach
                                        Int32[] pozLpId,
                                        string uwagi)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                // The id is drawn before the transaction begins, and PostgreSQL does not hand
                // sequence values back on rollback, so a failed call leaves a gap in doklp_id.
                int doklpId = int.Parse(new PgSqlCommand("select nextval('magazyn_lista_przewozowa_doklp_id_seq')", conn).ExecuteScalar().ToString());

                // Everything after this line on conn, including the counter lock in
                // pobierzNumerMagazyn, belongs to this transaction until Commit or Rollback.
                PgSqlTransaction tran = conn.BeginTransaction();
                // Records whether Commit ran, so the catch block skips Rollback when the
                // transaction is already committed, for example when only the print step fails.
                bool zatwierdzona = false;

                string queryListaPrzewozowa = @"insert into magazyn_lista_przewozowa (
									doklp_id,
									numer,
									data_utworzenia, 
									uzyt_id,
									tr_id,
									rodzaj,
									filia_id,
									wartosc,
									uwagi) 
								values (
									:dlpid,
									:numer,
									current_timestamp,
									:uzyt_id,
									:tr_id,
									'L',
									:filia_id,
									:wartosc,
									:uwagi)";

                try
                {
                    PgSqlCommand commListaPrzewozowa = new PgSqlCommand(queryListaPrzewozowa, conn);
                    // Numbering runs inside the transaction, so a rollback also undoes the counter
                    // update.
                    commListaPrzewozowa.Parameters.AddWithValue("numer", this.pobierzNumerMagazyn("LP", true, conn));
                    commListaPrzewozowa.Parameters.AddWithValue("uzyt_id", uzytId);
                    commListaPrzewozowa.Parameters.AddWithValue("tr_id", trId);
                    commListaPrzewozowa.Parameters.AddWithValue("filia_id", filiaId);
                    // The header wartosc is doZaplaty.Sum(); for example, amounts 100, 0 and 50.5
                    // give 150.5.
                    commListaPrzewozowa.Parameters.AddWithValue("wartosc", doZaplaty.Sum());
                    commListaPrzewozowa.Parameters.AddWithValue("dlpid", doklpId);
                    // Empty or null uwagi is passed as a null parameter value rather than as empty
                    // text.
                    if (string.IsNullOrEmpty(uwagi))
                    {
                        commListaPrzewozowa.Parameters.AddWithValue("uwagi", null);
                    }
                    else
                    {
                        commListaPrzewozowa.Parameters.AddWithValue("uwagi", uwagi);
                    }
                    commListaPrzewozowa.ExecuteNonQuery();


                    // The helper returns the number of inserted rows, or -1 at the first failed
                    // insert. -1 can never equal a sum of two array lengths, so any failure rolls
                    // back. Example: 3 issues and 1 dokument_sp must give 4.
                    if (this.przypiszListePrzewozowaPozycja(wydanieId, doZaplaty, dokspId, dokspIdDoZaplaty, doklpId, conn) != wydanieId.Length + dokspId.Length)
                    {
                        tran.Rollback();
                        return false;
                    }

                    // Each pozLpId entry must update exactly one position row; an id that matches
                    // none rolls back the whole list.
                    for (int i = 0; i < pozLpId.Length; i++)
                    {
                        if (!this.updatePozycjaKorygowana(pozLpId[i], 'W', conn))
                        {
                            tran.Rollback();
                            return false;
                        }
                    }
                    tran.Commit();
                    zatwierdzona = true;
                    // Runs after Commit on the same connection, so the print rows are outside the
                    // list's transaction. If queuing throws, the method logs and returns false
                    // even though the list is already saved.
                    this.WydrukujListePrzewozowaRynek(doklpId, pcId, uzytId, filiaId, '5', conn);
                    return true;
                }
                catch (Exception ex)
                {
                    if (!zatwierdzona)
                    {
                        tran.Rollback();
                    }
                    SVLog err = new SVLog();
                    err.ZapiszBlad("StworzListePrzewozowaRynek", "doklp_id = " + doklpId.ToString() + ",uzyt_id = " + uzytId.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates a correction list (rodzaj 'K') against list doklpIdZrodlo. It writes a header
        /// numbered from the LPK counter, flags the source list with znacznik 'K', and adds one
        /// correction position per listaPozLpId entry, with new and previous amounts from the two
        /// parallel arrays. Printing with znacznik '6' happens only when CzyWydruk is set, and it
        /// runs before Commit, so a print failure undoes the whole correction.
        /// </summary>
        public bool UtworzKorekteDoLp(int trId, int uzytId, int[] listaPozLpId, decimal[] listaDoZaplaty, decimal[] listaDoZaplatyPrzed, string pcId, int filiaId, int doklpIdZrodlo, bool CzyWydruk, string uwagiDokument)
        {
            int doklpIdKorekta = 0;
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction tran = conn.BeginTransaction();

                string queryListaPrzewozowa = @"insert into magazyn_lista_przewozowa (
									numer,
									data_utworzenia, 
									uzyt_id,
									tr_id,
									rodzaj,
									filia_id,
									uwagi,
									wartosc) 
								values (
									:numer,
									current_timestamp,
									:uzyt_id,
									:tr_id,
									'K',
									:filia_id,
									:uwagi,
									:wartosc)

								returning doklp_id ";

                try
                {
                    PgSqlCommand commListaPrzewozowa = new PgSqlCommand(queryListaPrzewozowa, conn);
                    commListaPrzewozowa.Parameters.AddWithValue("numer", this.pobierzNumerMagazyn("LPK", true, conn));
                    commListaPrzewozowa.Parameters.AddWithValue("uzyt_id", uzytId);
                    commListaPrzewozowa.Parameters.AddWithValue("tr_id", trId);
                    commListaPrzewozowa.Parameters.AddWithValue("filia_id", filiaId);
                    if (string.IsNullOrEmpty(uwagiDokument))
                    {
                        commListaPrzewozowa.Parameters.AddWithValue("uwagi", null);
                    }
                    else
                    {
                        commListaPrzewozowa.Parameters.AddWithValue("uwagi", uwagiDokument);
                    }
                    // The header holds the net change: new amounts 80 and 0 against previous
                    // amounts 100 and 20 give 80 minus 120, that is -40.
                    commListaPrzewozowa.Parameters.AddWithValue("wartosc", listaDoZaplaty.Sum() - listaDoZaplatyPrzed.Sum());

                    // returning doklp_id makes the insert yield the key the database assigned, so
                    // ExecuteScalar reads it directly. That key then becomes doklp_id of every
                    // correction position.
                    doklpIdKorekta = commListaPrzewozowa.ExecuteScalar().ToInt();
                    // Returns false and rolls back when doklpIdZrodlo matches no list row.
                    if (!this.ZapiszZnacznikZeKorekta(doklpIdZrodlo, conn))
                    {
                        tran.Rollback();
                        return false;
                    }


                    if (!this.przypiszKorektaListePrzewozowaPozycja(listaPozLpId, listaDoZaplaty, listaDoZaplatyPrzed, doklpIdKorekta, conn))
                    {
                        tran.Rollback();
                        return false;
                    }


                    if (CzyWydruk)
                    {
                        this.WydrukujListePrzewozowaRynek(doklpIdKorekta, pcId, uzytId, filiaId, '6', conn);
                    }

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Also reached when an amount array is shorter than listaPozLpId, because
                    // indexing past its end throws inside the helper.
                    tran.Rollback();
                    SVLog err = new SVLog();
                    err.ZapiszBlad("UtworzKorekteDoLp", "doklp_id = " + doklpIdKorekta.ToString() + ",uzyt_id = " + uzytId.ToString(), ex);
                    return false;
                }
            }

        }

        /// <summary>
        /// Queues printing of an existing list outside any transaction. It passes a null
        /// connection, so the private overload obtains and closes its own, and it turns any
        /// exception into false after logging.
        /// </summary>
        public bool WydrukujListePrzewozowaRynek(int doklp_id, String pc, int uzyt_id, int filiaId, Char znacznik)
        {
            try
            {
                this.WydrukujListePrzewozowaRynek(doklp_id, pc, uzyt_id, filiaId, znacznik, null);
                return true;
            }
            catch (Exception ex)
            {
                SVLog err = new SVLog();
                err.ZapiszBlad("WydrukujListePrzewozowaRynek", "doklp_id = " + doklp_id.ToString() + ",uzyt_id = " + uzyt_id.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts print-queue rows for document doklp_id with RODZAJ_DOKUMENTU 'S'. When
        /// conn_source is given, as the create methods do, it writes two rows on that connection:
        /// pc with STAN_PRZED 'N' and STAN_PO 'O', then pc followed by W with 'O' and 'K'. Without
        /// a connection it writes a single row for pc with 'K' and 'K'.
        /// </summary>
        private void WydrukujListePrzewozowaRynek(int doklp_id, String pc, int uzyt_id, int filiaId, Char znacznik, PgSqlConnection conn_source)
        {
            PgSqlConnection conn = conn_source;
            if (conn == null)
            {
                conn = this.GetConnectionPostG();
            }
            // When pc contains '|', every '|' is removed and filiaId becomes 0. FILIA_ID is then
            // stored as null, as it is for any filiaId of 0 or below.
            if (pc.IndexOf('|') != -1)
            {
                pc = pc.Replace("|", "");
                filiaId = 0;
            }

            PgSqlCommand com = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
															STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
															STATUS, ZNACZNIK, FILIA_ID)
														values
															(
															:DOK_ID, 'S', :PC_ID, :przed, 
															:po, :UZYT_ID, current_date, 'Z', 
															'N', :ZNACZNIK, :fila_id)", conn);

            com.Parameters.AddWithValue("DOK_ID", doklp_id);
            // przed, po and PC_ID get their real values in the branch below, before either
            // ExecuteNonQuery runs.
            com.Parameters.AddWithValue("przed", PgSqlType.Char);
            com.Parameters.AddWithValue("po", PgSqlType.Char);
            com.Parameters.AddWithValue("UZYT_ID", uzyt_id);
            com.Parameters.AddWithValue("ZNACZNIK", znacznik);
            if (filiaId > 0)
            {
                com.Parameters.Add(":fila_id", filiaId);
            }
            else
            {
                com.Parameters.Add(":fila_id", null);
            }
            com.Parameters.Add("PC_ID", PgSqlType.VarChar);

            if (conn_source != null)
            {
                com.Parameters["PC_ID"].Value = pc;
                com.Parameters["przed"].Value = 'N';
                com.Parameters["po"].Value = 'O';
                com.ExecuteNonQuery();

                // The same command is reused for the second row; only PC_ID and the two state
                // columns change, and the other parameters keep their bound values.
                com.Parameters["PC_ID"].Value = pc + "W";
                com.Parameters["przed"].Value = 'O';
                com.Parameters["po"].Value = 'K';
            }
            else
            {
                com.Parameters["PC_ID"].Value = pc;
                com.Parameters["przed"].Value = 'K';
                com.Parameters["po"].Value = 'K';
            }

            com.ExecuteNonQuery();
            // Only a connection obtained here is closed here, because a passed-in connection still
            // carries the caller's transaction.
            if (conn_source == null)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Sets znacznik 'K' on one list header and reports success only when exactly one row
        /// changed, so a doklpId matching no list gives false.
        /// </summary>
        private bool ZapiszZnacznikZeKorekta(int doklpId, PgSqlConnection conn)
        {
            PgSqlCommand commMagPoz = new PgSqlCommand("update magazyn_lista_przewozowa set znacznik = 'K' where  doklp_id = :doklp_id", conn);
            commMagPoz.Parameters.AddWithValue("doklp_id", doklpId);
            if (commMagPoz.ExecuteNonQuery() == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the status of one list position and returns true only if exactly one row was
        /// updated. It is called with 'W' when a list is created and with 'S' or 'C' when a
        /// correction is written.
        /// </summary>
        private bool updatePozycjaKorygowana(int pozlpId, char status, PgSqlConnection conn)
        {
            PgSqlCommand commMagPoz = new PgSqlCommand("update magazyn_lp_pozycja set status = :status where pozlp_id=:pozlp_id", conn) { Parameters = { { "pozlp_id", PgSqlType.Int } } };
            commMagPoz.Parameters.AddWithValue("status", PgSqlType.Char);
            commMagPoz.Parameters["pozlp_id"].Value = pozlpId;
            commMagPoz.Parameters["status"].Value = status;
            if (commMagPoz.ExecuteNonQuery() == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts one correction row per listapozLpId entry into correction list doklpId. Each
        /// row's koryg_id points at the corrected position and carries the new and previous amounts
        /// from the same index. The method stops with false at the first insert that does not add
        /// one row.
        /// </summary>
        private bool przypiszKorektaListePrzewozowaPozycja(int[] listapozLpId, decimal[] listaDoZaplaty, decimal[] listaDoZaplatyPrzed, int doklpId, PgSqlConnection conn)
        {
            PgSqlCommand commMagPoz = new PgSqlCommand(@"insert into magazyn_lp_pozycja (doklp_id,do_zaplaty,do_zaplaty_przed,koryg_id)
								values ( :doklp_id,:do_zaplaty,:do_zaplaty_przed,:koryg_id)", conn);
            commMagPoz.Parameters.Add("doklp_id", PgSqlType.Int);
            commMagPoz.Parameters.Add("do_zaplaty", PgSqlType.Double);
            commMagPoz.Parameters.Add("do_zaplaty_przed", PgSqlType.Double);
            commMagPoz.Parameters.Add("koryg_id", PgSqlType.Int);
            int rows = 0;
            for (int i = 0; i < listapozLpId.Length; i++)
            {
                commMagPoz.Parameters["doklp_id"].Value = doklpId;
                commMagPoz.Parameters["do_zaplaty"].Value = listaDoZaplaty[i];
                commMagPoz.Parameters["do_zaplaty_przed"].Value = listaDoZaplatyPrzed[i];
                commMagPoz.Parameters["koryg_id"].Value = listapozLpId[i];
                if (commMagPoz.ExecuteNonQuery() == 1)
                {
                    // The corrected original position gets status 'S' when the new amount is
                    // exactly 0 and 'C' otherwise; for example, 0 gives 'S' and 12.5 gives 'C'.
                    if (listaDoZaplaty[i] == 0)
                    {
                        this.updatePozycjaKorygowana(listapozLpId[i], 'S', conn);
                    }
                    else
                    {
                        this.updatePozycjaKorygowana(listapozLpId[i], 'C', conn);
                    }
                    ++rows;
                }
                else
                {
                    return false;
                }
            }
            // Every pass that does not return early adds one, so reaching this point with rows
            // equal to the array length returns true.
            if (rows == listapozLpId.Count())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the positions of a new list and returns how many rows were added, or -1 as soon
        /// as an insert does not add exactly one row. Rows from wydanieId carry an issue id and a
        /// null doksp_id. Rows from dokspId carry a doksp_id and a null wydanie_id, so each
        /// position points at one source.
        /// </summary>
        private int przypiszListePrzewozowaPozycja(Int32[] wydanieId, decimal[] doZaplaty, Int32[] dokspId, decimal[] dokspIdDoZaplaty, Int32 doklpId, PgSqlConnection conn)
        {
            PgSqlCommand commMagPoz = new PgSqlCommand(@"insert into magazyn_lp_pozycja (wydanie_id,doklp_id,do_zaplaty,doksp_id)
						values ( :wydanie_id,:doklp_id,:do_zaplaty,:doksp_id)", conn);
            commMagPoz.Parameters.Add("wydanie_id", PgSqlType.Int);
            // doklp_id is bound once and stays the same for every row of both loops.
            commMagPoz.Parameters.AddWithValue("doklp_id", doklpId);
            commMagPoz.Parameters.Add("do_zaplaty", PgSqlType.Double);
            commMagPoz.Parameters.Add("doksp_id", PgSqlType.Double);
            int rows = 0;

            for (int i = 0; i < wydanieId.Length; i++)
            {
                commMagPoz.Parameters["wydanie_id"].Value = wydanieId[i];
                if (doZaplaty[i] == 0)
                {
                    commMagPoz.Parameters["do_zaplaty"].Value = null;// klient jest niezaleznie od dokumentu odpdwiedzialna za platnosc
                }
                else
                {
                    commMagPoz.Parameters["do_zaplaty"].Value = doZaplaty[i];
                }
                commMagPoz.Parameters["doksp_id"].Value = null;
                if (commMagPoz.ExecuteNonQuery() == 1)
                {
                    ++rows;
                }
                else
                {
                    return -1;
                }
            }
            for (int i = 0; i < dokspId.Length; i++)
            {
                // The same zero-to-null rule used for issue rows, applied to the dokument_sp
                // amount at the same index.
                commMagPoz.Parameters["do_zaplaty"].Value = dokspIdDoZaplaty[i] == 0 ? null : (object)dokspIdDoZaplaty[i];
                commMagPoz.Parameters["wydanie_id"].Value = null;
                commMagPoz.Parameters["doksp_id"].Value = dokspId[i];
                if (commMagPoz.ExecuteNonQuery() == 1)
                {
                    ++rows;
                }
                else
                {
                    return -1;
                }
            }
            return rows;
        }
    }
}
