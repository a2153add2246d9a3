/*
 * Print-control queries over log_wydruku (completed prints) and kolejka_wydruku (the print queue).
 * They list logs for a date range, find the druk_id range, fetch logs filtered by document rights
 * and branch, list queue entries by status, and re-queue, reset or delete queue entries. Every
 * date filter wraps both the column and the parameter in date(), so the bounds cover whole days
 * inclusively. When queue entries with status N are requested, ZwrocBledyWydruku replaces their
 * document names with numbers resolved through pobierzJakieSzalony and dajNazwa, which read table
 * and column names from szablon_tabela. The methods that modify the queue log each change through
 * SVLog, and on error they log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
namespace SelroTro.MotoDB {
    /// <summary>
    /// Every method opens its own connection through GetConnectionPostG in a using block; the class
    /// keeps no fields of its own.
    /// </summary>
    public  class SVKontrolaWydruku:SVDBManager {

        public DataTable ZwrocLogiWydruku(DateTime dataOd, DateTime dataDo) {
            //logi drukowania
            DataSet daneLogi = new DataSet();
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                // The same DOK_ID is looked up in several document tables at once, so each NUMER*
                // column is filled only from the table that has that id. The comma join with
                // UZYTKOWNIK and the UZYT_ID condition act as an inner join, so logs whose user
                // has no UZYTKOWNIK row are dropped. Because of date(), a dataOd of 10:00 still
                // includes a print made at 00:05 on the same day.
                PgSqlCommand komenda = new PgSqlCommand(@"SELECT
                                    DRLOG.NAZWA_DOKUMENTU,
                                    DRLOG.DRUK_ID,
                                    DRLOG.DOK_ID,
                                    DRLOG.UZYT_ID,
                                    DRLOG.RODZAJ_DOKUMENTU,
                                    DRLOG.PC_ID,
                                    DRLOG.DATA_WYDRUKU,
                                    DRLOG.RODZAJ_WYDRUKU,
                                    DRLOG.STAN_PRZED,
                                    DRLOG.STAN_PO,
                                    DRLOG.ZNACZNIK,
									DRLOG.FILIA_ID,
                                    DS.NUMER AS NUMERSP,
                                    DM.NUMER AS NUMERMAG,
                                    RAP.NUMER AS NUMERRAP,
                                    KAS.NUMER AS NUMERKAS,
                                    UZYT.NAZWISKO_IMIE,
									f.skrot as filia_skrot, 
                                    TFR.NUMER AS NUMERTFR 
                                FROM
                                    LOG_WYDRUKU DRLOG
                                    left outer join DOKUMENT_SP DS on DRLOG.DOK_ID = DS.DOKSP_ID
                                    left outer join DOKUMENT_MAG DM on DRLOG.DOK_ID = DM.DOKMAG_ID
                                    left outer join KASA_RAPORT RAP on DRLOG.DOK_ID = RAP.RAP_ID
                                    left outer join KASA_DOKUMENT KAS on DRLOG.DOK_ID = KAS.DOK_ID
									left outer join TAXFREE TFR on DRLOG.DOK_ID = TFR.TF_ID
									left outer join s_filia f on drlog.filia_id=f.filia_id, UZYTKOWNIK UZYT
                                    
                                WHERE
                                    DRLOG.UZYT_ID = UZYT.UZYT_ID AND
                                    date(DRLOG.DATA_WYDRUKU) >= date(:dataOd) AND
                                    date(DRLOG.DATA_WYDRUKU) <= date(:dataDo) ", polaczeniePostG);
                komenda.Parameters.AddWithValue("dataOd", dataOd);
                komenda.Parameters.AddWithValue("dataDo", dataDo);
                new PgSqlDataAdapter(komenda).Fill(daneLogi);
                return daneLogi.Tables[0];
            }
        }
        /// <summary>
        /// MAX and MIN always return exactly one row. If no print falls in the range, both are null
        /// and the empty-string conversion throws, which is caught, so the method returns false
        /// with Min_ID still Int32.MaxValue and Max_ID still 0. A failed query also returns false.
        /// </summary>
        public bool ZwrocMinMaxID(DateTime dataOd, DateTime dataDo, out int Min_ID, out int Max_ID) {
            Min_ID = Int32.MaxValue;
            Max_ID = 0;
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                //ustal min i max drukid
                PgSqlCommand komendaMax = new PgSqlCommand(
                @"select max(druk_id) as MAX, min(druk_id) as MIN from log_wydruku 
				where date(data_wydruku) >= date(:dataOd) and date(data_wydruku) <= date(:dataDo)", polaczeniePostG);
                komendaMax.Parameters.AddWithValue("dataOd", dataOd);
                komendaMax.Parameters.AddWithValue("dataDo", dataDo);
                PgSqlDataReader dr;
                try {
                    dr = komendaMax.ExecuteReader();
                } catch {
                    return false;
                }
                try {
                    if (dr.HasRows) {
                        dr.Read();
                        Min_ID = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("MIN")).ToString());
                        Max_ID = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("MAX")).ToString());
                    }
                } catch {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves a document number from the row's table and column names. dokId is parsed before
        /// the query, outside the try, so the caller gets the id even when no name is found, and a
        /// non-numeric dok_id throws to the caller instead of being logged.
        /// </summary>
        private string dajNazwa(DataRow dr, out int dokId) {
            string nazwa = "";
            dokId = -1;
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                
                string tabela = dr["nazwa_tabela"].ToString();
                string kolNumer = dr["nazwa_numer"].ToString();
                string kolDokId = dr["nazwa_dok_id"].ToString();
                dokId = int.Parse(dr["dok_id"].ToString());
                
                // Only the dok_id value is bound as a parameter. The table and column names come
                // from the row as they are, so they must be valid identifiers in this database.
                string sqlGetNumer = string.Format("select {0} from {1} where {2} =:dok_id", kolNumer, tabela, kolDokId);
                try {
                    PgSqlCommand komendaGetNumer = new PgSqlCommand(sqlGetNumer, polaczeniePostG);
                    komendaGetNumer.Parameters.AddWithValue("dok_id", dokId);
                    object obie = null;
                    // The inner catch swallows execution errors, leaving obie null, and the method
                    // then returns an empty name, just as it does when no row matches.
                    try {
                        obie = komendaGetNumer.ExecuteScalar();
                    } catch {

                    }
                    if (obie!=null) {
                        nazwa = obie.ToString();
                    }
                } catch (Exception err) {
                    SVLog l = new SVLog();
                    l.ZapiszBlad("dajNazwa", "dok_id = " + dokId.ToString(), err);
                    return "";
                }

            }
            return nazwa;
            
        }

        /// <summary>
        /// Finds template table and column names for queue entries with status 'N' in the date
        /// range. The first branch matches templates on an equal znacznik. Equality never matches
        /// null, so the second branch pairs entries with a null znacznik with any template of the
        /// same document kind. UNION removes duplicate rows, and on error the method logs and
        /// returns null.
        /// </summary>
        private DataTable pobierzJakieSzalony(DateTime dataOd, DateTime dataDo) {
            DataSet ds = new DataSet();
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                string sqlSzalony = @"select distinct st.nazwa_tabela,st.nazwa_numer,st.nazwa_dok_id,kw.dok_id
					from kolejka_wydruku kw,
					s_szablony s,
					szablon_tabela st
					where
					s.rodzaj_dokumentu = kw.rodzaj_dokumentu
          and kw.znacznik=s.znacznik
          and s.tabela_id=st.tabela_id
					and date(kw.DATA_WPROWADZENIA) >= date(:dataOd)
					and date(kw.DATA_WPROWADZENIA) <= date(:dataDo)
					and kw.STATUS ='N'
          union
          select distinct st.nazwa_tabela,st.nazwa_numer,st.nazwa_dok_id,kw.dok_id
					from kolejka_wydruku kw,
					s_szablony s,
					szablon_tabela st
					where
					s.rodzaj_dokumentu = kw.rodzaj_dokumentu
          and kw.znacznik is null
          and s.tabela_id=st.tabela_id
					and date(kw.DATA_WPROWADZENIA) >= date(:dataOd)
					and date(kw.DATA_WPROWADZENIA) <= date(:dataDo)
					and kw.STATUS ='N'";
                try {
                    PgSqlCommand komenda = new PgSqlCommand(sqlSzalony, polaczeniePostG);
                    komenda.Parameters.AddWithValue("dataOd", dataOd);
                    komenda.Parameters.AddWithValue("dataDo", dataDo);
                    new PgSqlDataAdapter(komenda).Fill(ds);

                } catch (Exception err) {
                    SVLog l = new SVLog();
                    l.ZapiszBlad("pobierzJakieSzalony", "", err);
                    return null;
                }

            }
            return ds.Tables[0];
        }

        /// <summary>
        /// PrawoDoDok is passed to SprawdzSQLInjection and then appended after IN, so it must be a
        /// parenthesised list of string literals. Each literal is compared with RODZAJ_DOKUMENTU
        /// followed by ZNACZNIK; PostgreSQL's CONCAT treats a null ZNACZNIK as empty, so those
        /// entries match on the document kind alone.
        /// </summary>
        public DataTable PobierzDaneFragment(int Min_ID, int Max_ID, string PrawoDoDok, DateTime dataOd, DateTime dataDo, int filiaId) {
            SprawdzSQLInjection(PrawoDoDok);
            string wpolaFiliaId = string.Empty;
            // A filiaId of zero or less means no branch filter. The :filia_id parameter is added
            // only under the same condition, so the two checks must stay in step.
            if (filiaId > 0) {
                wpolaFiliaId = " and f.filia_id=:filia_id";
            }

            DataSet daneLogiw = new DataSet();
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
            string select = @"
                        select 
                            DRLOG.NAZWA_DOKUMENTU,  
                            DRLOG.DRUK_ID, 
                            DRLOG.DOK_ID, 
                            DRLOG.UZYT_ID, 
                            DRLOG.RODZAJ_DOKUMENTU, 
                            DRLOG.PC_ID, 
                            DRLOG.DATA_WYDRUKU, 
                            DRLOG.RODZAJ_WYDRUKU, 
                            DRLOG.STAN_PRZED, 
                            DRLOG.STAN_PO, 
                            DRLOG.ZNACZNIK, 
							DRLOG.FILIA_ID, 
                            UZYT.NAZWISKO_IMIE, 
							f.skrot as filia_skrot  
                        from 
                            LOG_WYDRUKU DRLOG left outer join S_FILIA f on drlog.filia_id = f.filia_id,
                            UZYTKOWNIK UZYT
                            
                        where 
                            DRLOG.UZYT_ID = UZYT.UZYT_ID AND 
                            DRLOG.DRUK_ID >= :Min_ID AND 
                            DRLOG.DRUK_ID <= :Max_ID AND 
                            date(DRLOG.DATA_WYDRUKU) >= date(:dataOd) AND 
                            date(DRLOG.DATA_WYDRUKU) <= date(:dataDo) AND
							CONCAT (DRLOG.RODZAJ_DOKUMENTU, DRLOG.ZNACZNIK) IN " + PrawoDoDok + wpolaFiliaId;
            try {
                PgSqlCommand selectlog = new PgSqlCommand(select, polaczeniePostG);
                selectlog.Parameters.AddWithValue("Min_ID", Min_ID);
                selectlog.Parameters.AddWithValue("Max_ID", Max_ID);
                selectlog.Parameters.AddWithValue("dataOd", dataOd);
                selectlog.Parameters.AddWithValue("dataDo", dataDo);
                if (filiaId > 0) {
                    selectlog.Parameters.AddWithValue("filia_id", filiaId);
                }
                new PgSqlDataAdapter(selectlog).Fill(daneLogiw);
            } catch {
                return null;
            }
            }
            return daneLogiw.Tables[0];
        }
        /// <summary>
        /// Pobiera błędy dodane w tabeli KOLEJKA_WYDRUKU. Jako parametr należy podać warunek filtrujący według kolumny STATUS
        /// </summary>
        public DataTable ZwrocBledyWydruku(DateTime dataOd, DateTime dataDo, string coPobrac, int filiaId) {
            // coPobrac is appended after STATUS in, so it must be a parenthesised list of quoted
            // statuses, and SprawdzSQLInjection is called with it before the query text is built.
            DataSet daneBledy = new DataSet();
            string wpolaFiliaId = string.Empty;
            if (filiaId > 0) {
                wpolaFiliaId = " and f.filia_id=:filia_id";
            }
            SprawdzSQLInjection(coPobrac);
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                PgSqlCommand pobierzlogibledow = new PgSqlCommand(@"SELECT
                                KOLEJKA.NAZWA_DOKUMENTU, 
                                KOLEJKA.DRUK_ID,                                                                                
                                KOLEJKA.RODZAJ_DOKUMENTU,
                                KOLEJKA.PC_ID,
                                KOLEJKA.DATA_WPROWADZENIA,
                                KOLEJKA.RODZAJ_WYDRUKU,
                                KOLEJKA.STAN_PRZED,
                                KOLEJKA.STAN_PO,
                                KOLEJKA.STATUS,
                                KOLEJKA.OPIS,
                                KOLEJKA.ZNACZNIK,
                                UZYT.NAZWISKO_IMIE,
								f.skrot as filia_skrot,
								kolejka.dok_id 
                            FROM
                                KOLEJKA_WYDRUKU KOLEJKA left outer join s_filia f on kolejka.filia_id=f.filia_id,
                                UZYTKOWNIK UZYT
								
                            WHERE
                                date(KOLEJKA.DATA_WPROWADZENIA) >= date(:dataOd) AND
                                date(KOLEJKA.DATA_WPROWADZENIA) <= date(:dataDo) AND                                
                                KOLEJKA.UZYT_ID = UZYT.UZYT_ID AND
								KOLEJKA.STATUS in " + coPobrac +" "+ wpolaFiliaId, polaczeniePostG);
                pobierzlogibledow.Parameters.AddWithValue("dataOd", dataOd);
                pobierzlogibledow.Parameters.AddWithValue("dataDo", dataDo);
                if (filiaId > 0) {
                    pobierzlogibledow.Parameters.AddWithValue("filia_id", filiaId);
                }
                new PgSqlDataAdapter(pobierzlogibledow).Fill(daneBledy);
                DataTable tabelaBledow = daneBledy.Tables[0];
                DataTable jakieSzalony = null;
                // Contains looks for the letter N anywhere in the list text, not for a whole
                // status value. Without it, the queue table is returned as is and no number
                // lookups run.
                if (coPobrac.Contains("N"))
                    jakieSzalony = pobierzJakieSzalony(dataOd, dataDo);
                else {
                    return tabelaBledow;
                }
              
                // The dictionary is keyed by dok_id. The first name found for an id is kept, and
                // ids of zero or less are skipped.
                Dictionary<int, string> slKontr = new Dictionary<int, string>();
                foreach (DataRow r in jakieSzalony.Rows) {
                    int dokId;
                    string nazwa = dajNazwa(r,out dokId);
                    if (dokId>0 && (!slKontr.ContainsKey(dokId))) {
                        slKontr.Add(dokId, nazwa);
                    }
                }
                if (slKontr.Count > 0) {
                    foreach (DataRow r in tabelaBledow.Rows) {
                        int k;
                        // A null or non-numeric dok_id leaves k at 0. Zero is never a key, because
                        // only positive ids were added, so such rows keep their stored name.
                        int.TryParse(r["dok_id"].ToString(), out k);
                        if (slKontr.ContainsKey(k)) {
                            // The stored document name is replaced by the resolved number.
                            // AcceptChanges keeps the row in the Unchanged state, so the edit does
                            // not count as a pending change.
                            r["NAZWA_DOKUMENTU"] = slKontr[k];
                            r.AcceptChanges();
                        }
                    }
                    tabelaBledow.AcceptChanges();
                }

                return tabelaBledow;
            }
        }

        public void PrzeniesDoDruku(string sql, int uzyt_id) {
            SprawdzSQLInjection(sql);
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                SVLog log = new SVLog();
                try {

                    // The next sequence value is taken first so the new druk_id can be bound to
                    // the insert and written to the log.
                    PgSqlCommand komendadodrukunewid = new PgSqlCommand(@"select nextval('kolejka_wydruku_druk_id_seq')", polaczeniePostG);
                    int druk_id = Convert.ToInt32(komendadodrukunewid.ExecuteScalar());
					// sql supplies the text after VALUES for the fourteen listed columns, and it
					// can use the :druk_id and :uzyt_id parameters bound below.
					PgSqlCommand komenda = new PgSqlCommand(@"INSERT INTO
                                        KOLEJKA_WYDRUKU(DRUK_ID,DOK_ID,RODZAJ_DOKUMENTU,PC_ID,STAN_PRZED,STAN_PO,
                                        UZYT_ID,DATA_WPROWADZENIA, RODZAJ_WYDRUKU, STATUS, OPIS, PRIORYTET, ZNACZNIK, FILIA_ID)
                                     VALUES" + sql, polaczeniePostG);
                    komenda.Parameters.AddWithValue("druk_id", druk_id);
                    komenda.Parameters.AddWithValue("uzyt_id", uzyt_id);
					
                    komenda.ExecuteNonQuery();
                    log.ZapiszLogOper("PrzeniesDoDruku", "Ponowne drukowanie dokumentu (druk_id: " + druk_id + ", uzyt_id: " + uzyt_id + ")", RodzajLogOp.INFORMACJA);

				}
                catch (Exception err) {
                    // The error is logged and then rethrown, so callers still see the failure.
                    log.ZapiszBlad("PrzeniesDoDruku", "Wyjątek", err);
                    throw err;
                }
            }
        }
        /// <summary>
        /// Przenosi bład w druku do statusu Nowy (N) i przenosi go w bazie danych.
        /// </summary>
        /// <param name="drukarka">Nazwa nowej drukarki</param>
        public void PonownieDrukuj(int druk_id, int uzyt_id, string status, bool czyLogowac,string drukarka) {
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                SVLog log = new SVLog();
                try {
                    string MojeSQL;
                    // An empty drukarka keeps the current PC_ID; any other value moves the entry
                    // to that printer. Either way the status becomes 'N' and OPIS is cleared.
                    if (drukarka != "") {
                        MojeSQL = "UPDATE KOLEJKA_WYDRUKU SET STATUS='N',OPIS=NULL,PC_ID = :drukarka WHERE DRUK_ID = :druk_id";
                    } else {
                        MojeSQL = "UPDATE KOLEJKA_WYDRUKU SET STATUS='N',OPIS=NULL WHERE DRUK_ID = :druk_id";
                    }
                    PgSqlCommand byczekKomendaUpdate = new PgSqlCommand(MojeSQL, polaczeniePostG);
                    if (drukarka != "") {
                        byczekKomendaUpdate.Parameters.AddWithValue("drukarka", drukarka);
                    }
                    byczekKomendaUpdate.Parameters.AddWithValue("druk_id", druk_id);
                    byczekKomendaUpdate.ExecuteNonQuery();
                    // Status "Pobrane" is logged even when czyLogowac is false.
                    if (czyLogowac || status == "Pobrane")
                        log.ZapiszLogOper("PonownieDrukuj", "Ponowne drukowanie dokumentu (druk_id: " + druk_id + ", uzyt_id: " + uzyt_id+", status: "+status + ")", RodzajLogOp.INFORMACJA);

                } 
                catch (Exception err) {
                    log.ZapiszBlad("PonownieDrukuj", "Wyjątek", err);
                    throw err;
                }
            }
        }

        public void UsunZKolejki(int druk_id, int uzyt_id) {
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG()) {
                SVLog log = new SVLog();
                try {
                    PgSqlCommand komenda = new PgSqlCommand("DELETE FROM KOLEJKA_WYDRUKU WHERE DRUK_ID = :druk_id", polaczeniePostG);
                    komenda.Parameters.AddWithValue("druk_id", druk_id);
                    // The affected row count is not checked, so the log entry is written even when
                    // no queue row had that druk_id.
                    komenda.ExecuteNonQuery();
                    log.ZapiszLogOper("UsunZKolejki", "Usunięcie dokumentu z kolejku druku (druk_id: " + druk_id + ", uzyt_id: " + uzyt_id + ")", RodzajLogOp.INFORMACJA);

				}
                catch (Exception err) {
                    log.ZapiszBlad("UsunZKolejki", "Wyjątek", err);
                    throw err;
                }
            }
        }


    }
}
