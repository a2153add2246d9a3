/*
 * Stores and reads invoice annotations and their links to warehouse or sales documents, MPP and
 * split-payment flags, a WZ report of unpaid position values, numbering registers, and invoice
 * lists for a supplier exchange. Reading methods open their own connection through
 * GetConnectionPostG. Methods that write links or flags take a connection from the caller, so any
 * transaction around them belongs to the caller. The annotation dictionary methods report their
 * outcome as a character: 's' for a name already taken, 'o' for a saved row, 'b' for a logged
 * exception. Failures are logged through SVLog and turned into false, 'b', or an empty table
 * instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.MotoDB.Extensions;
using Dapper;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        /// <summary>
        /// Replaces every annotation link of one document. All existing rows for the document are
        /// deleted first, then one row is inserted per entry of adnid. sp_mag picks the column:
        /// true uses doksp_id (sales document), false uses dokmag_id (warehouse document). An empty
        /// adnid leaves the document with no annotations. Repeated ids are inserted once per
        /// occurrence. Returns false after logging if any statement fails; rows already deleted or
        /// inserted on conn are not rolled back here.
        /// </summary>
        internal bool ZapiszAdnotacjeDokumentu(int dok_id, bool sp_mag, int[] adnid, PgSqlConnection conn)
        {

            try
            {
                string insr_sql = "delete from adnotacja where ";
                if (sp_mag)
                {
                    // For dok_id 5 and sp_mag true the statement becomes "delete from adnotacja
                    // where  doksp_id=5".
                    insr_sql = insr_sql + " doksp_id=" + dok_id.ToString();
                }
                else
                    insr_sql = insr_sql + " dokmag_id=" + dok_id.ToString();

                PgSqlCommand insr_com = new PgSqlCommand(insr_sql, conn);
                insr_com.ExecuteNonQuery();

                // The insert is written for dokmag_id and rewritten to doksp_id below, so both
                // branches share one parameter layout.
                insr_sql = "insert into adnotacja (dokmag_id, adn_id) values (:dokid, :adnid)";
                if (sp_mag)
                {
                    insr_sql = insr_sql.Replace("dokmag_id", "doksp_id");
                }
                // One command is prepared and its two parameters are reassigned on each pass, so
                // each id costs one ExecuteNonQuery.
                insr_com = new PgSqlCommand(insr_sql, conn);
                insr_com.Parameters.Add("dokid", PgSqlType.Int);
                insr_com.Parameters.Add("adnid", PgSqlType.Int);
                foreach (int adn_id in adnid)
                {
                    insr_com.Parameters["dokid"].Value = dok_id;
                    insr_com.Parameters["adnid"].Value = adn_id;
                    insr_com.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                var log = new SVLog();

                // The log text names the same column the statements used, for example "doksp_id=5"
                // for a sales document.
                string xx = "dokmag_id=" + dok_id.ToString();
                if (sp_mag)
                {
                    xx = xx.Replace("dokmag_id", "doksp_id");
                }

                log.ZapiszBlad("ZapiszAdnotacjeDokumentu", xx, ex);
                return false;
            }

        }

        /// <summary>
        /// Returns annotation dictionary rows ordered by name, only those with aktywna 'T' when
        /// aktywna is true. Each row also carries a constant kontr_id of 0 and an empty skrot
        /// column added by the select.
        /// </summary>
        public DataTable ZaladujAdnotacje(bool aktywna)
        {

            using (var conn = GetConnectionPostG())
            {

                string strsql = "";
                // "where 1=1" lets the optional filter be appended with a plain " and ...".
                strsql = "select s.*, 0 as kontr_id, '' as skrot from s_adnotacja s where 1=1 ";
                if (aktywna)
                    strsql += " and s.aktywna = 'T'";
                strsql += " order by s.nazwa";

                DataSet ds = new DataSet();
                PgSqlDataAdapter ad1 = new PgSqlDataAdapter(strsql, conn);
                ad1.Fill(ds);


                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Overwrites the text of one dictionary annotation on the caller's connection. Dapper
        /// binds :tekst and :adnId from the anonymous object's properties.
        /// </summary>
        public void AktualizujTekstAdnotacji(int adnId, string tekst, PgSqlConnection conn)
        {
            conn.Execute("update mbiz.s_adnotacja set tekst = :tekst where adn_id = :adnId", new { adnId, tekst });
        }

        /// <summary>
        /// Adds one link between a sales document (doksp_id) and an annotation. Unlike
        /// ZapiszAdnotacjeDokumentu, it does not remove existing links first.
        /// </summary>
        public void DodajAdnotacjeDoFaktury(int dokId, int adnId, PgSqlConnection conn)
        {
            conn.Execute("insert into adnotacja(doksp_id, adn_id) values(:dokid, :adnid)", new { dokId, adnId });
        }

        /// <summary>
        /// Inserts one dokument_mpp row storing both flags as 'T' or 'N'. A row is inserted on
        /// every call, with no check for an existing one.
        /// </summary>
        public void AddMppSPtagToDocument(int dokId, bool mpp, bool splitPayment, PgSqlConnection conn)
        {
            var splitPaymentString = splitPayment ? "T" : "N";
            var mppString = mpp ? "T" : "N";

            conn.Execute(@"insert into dokument_mpp(dok_id, split_payment, mpp) values(:dokid, :spTag, :mppTag)", new
            {
                dokId,
                spTag = splitPaymentString,
                mppTag = mppString
            });
        }

        /// <summary>
        /// Returns the stored flags as "mpp|split_payment", for example "T|N", or null when the
        /// document has no dokument_mpp row. When several rows exist, only the first one the reader
        /// returns is used.
        /// </summary>
        public string GetMppSPtagFromDocument(int dokId)
        {
            using (var connection = GetConnectionPostG())
            {
                using (var command = new PgSqlCommand(@"select mpp, split_payment from dokument_mpp where dok_id = :doc_id", connection))
                {
                    command.Parameters.AddWithValue("doc_id", dokId);

                    using (var reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            return null;
                        }

                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);

                        // values is passed as the whole params array, so its first element fills
                        // {0} and its second fills {1}.
                        return string.Format("{0}|{1}", values); ;
                    }
                }
            }
        }

        /// <summary>
        /// Zapisz adnotację w bazie danych
        /// </summary>
        public char ZapiszAdnotacje(SelroTro.Ogolne.Models.Documents.DocAnnotation da)
        {
            // The duplicate-name check and the insert share one command, so the nazwa parameter
            // added for the check is also the one the insert uses.
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    // Any existing row with the same name, active or not, stops the insert with
                    // 's'.
                    PgSqlCommand com = new PgSqlCommand("select 1 from s_adnotacja where nazwa= :nazwa ", conn);
                    com.Parameters.AddWithValue("nazwa", da.Nazwa);
                    if (com.ExecuteScalar() != null)
                    {
                        return 's';
                    }


                    //2008.10.30 Wartość NULL dla nr_waluty ma oznaczać PLN
                    string strNrWaluty = "null";
                    // The placeholder is spliced into the SQL only when a currency number is set.
                    // The matching parameter below is added under the same condition, so the SQL
                    // and the parameter list stay in step.
                    if (da.NrWaluty != 0) strNrWaluty = ":nr_waluty";


                    com.CommandText = @"insert into s_adnotacja 
																 ( 
																	aktywna, 
																	nazwa, 
																	tekst, 
																	domyslnie_do_faktury, 
																	domyslnie_do_wz, 
																	domyslnie_do_eksportowej, 
																	domyslnie_do_proformy, 
																	skonto_terminowe,
																	kontr_id,
																	nr_waluty,
																	domyslnie_do_przed_proces ,
																	domyslnie_do_przypomnienia_zadluzenia,
																	taxfree_stopka)
																values 
																	 (
																	:aktywna, 
																	:nazwa, 
																	:tekst, 
																	:domyslnie_do_faktury, 
																	:domyslnie_do_wz, 
																	:domyslnie_do_eksportowej, 
																	:domyslnie_do_proformy,
																	:skonterm,
																	:kontrid,  
                                                    " + strNrWaluty + @" ,
                                                    :domyslnieDoPrzedProces,
																	:domyslnieDoPrzypomnieniaZadluzenia,
																	:taxfreestopka)";


                    com.Parameters.AddWithValue("aktywna", da.Aktywna);
                    com.Parameters.AddWithValue("tekst", da.Tekst);
                    com.Parameters.AddWithValue("domyslnie_do_faktury", da.NaFV);
                    com.Parameters.AddWithValue("domyslnie_do_wz", da.NaWZ);
                    com.Parameters.AddWithValue("domyslnie_do_eksportowej", da.NaFAEx);
                    com.Parameters.AddWithValue("domyslnie_do_proformy", da.NaFP);
                    com.Parameters.AddWithValue("skonterm", da.Skonterm);
                    // 2008.10.30 Wartość NULL dla nr_waluty ma oznaczać PLN
                    if (da.NrWaluty != 0)
                        com.Parameters.AddWithValue("nr_waluty", da.NrWaluty);

                    com.Parameters.AddWithValue("domyslnieDoPrzedProces", da.Przedprocesowe);
                    com.Parameters.AddWithValue("domyslnieDoPrzypomnieniaZadluzenia", da.Przypomnienie);
                    com.Parameters.AddWithValue("taxfreestopka", da.Taxfreestopka);


                    // A customer id of 0 or less is stored as NULL.
                    if (da.Kontr_id > 0) com.Parameters.AddWithValue("kontrid", da.Kontr_id);
                    else com.Parameters.AddWithValue("kontrid", DBNull.Value);


                    com.ExecuteNonQuery();

                    return 'o';
                }
                catch (Exception ex)
                {
                    var log = new SVLog();
                    log.ZapiszBlad("ZapiszAdnotacje", da.Nazwa, ex);
                    return 'b';
                }
            }
        }

        /// <summary>
        /// Updates every column of the dictionary row with id Adn_id and returns the same 's', 'o'
        /// or 'b' codes as ZapiszAdnotacje. The name check runs only when Sprawdz_nazwe is set. It
        /// looks for any row with that name, including the row being updated. Unlike the insert,
        /// the update also writes splitpayment_wartosc.
        /// </summary>
        public char AktualizujAdnotacje(SelroTro.Ogolne.Models.Documents.DocAnnotation da)
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    if (da.Sprawdz_nazwe)
                    {
                        PgSqlCommand com = new PgSqlCommand
                        {
                            Connection = conn
                        };
                        com.Parameters.AddWithValue("nazwa", da.Nazwa);
                        com.CommandText = "select 1 from s_adnotacja where nazwa= :nazwa";
                        if (com.ExecuteScalar() != null)
                        {
                            return 's';
                        }
                    }

                    // A separate command is used, so this one adds its own nazwa parameter.
                    PgSqlCommand zapisz_kontr_com = new PgSqlCommand
                    {
                        Connection = conn
                    };

                    //2008.10.30 Wartość NULL dla nr_waluty ma oznaczać PLN
                    string strNrWaluty = "null";
                    // When NrWaluty is 0 the SQL gets a literal null and no nr_waluty parameter is
                    // added.
                    if (da.NrWaluty != 0) strNrWaluty = ":nr_waluty";

                    zapisz_kontr_com.CommandText = @"update s_adnotacja set aktywna = :aktywna,
																 nazwa = :nazwa, 
																 tekst = :tekst, 
																 domyslnie_do_faktury = :domyslnie_do_faktury,  
																 domyslnie_do_wz=:domyslnie_do_wz, 
																 domyslnie_do_eksportowej=:domyslnie_do_eksportowej, 
																 domyslnie_do_proformy=:domyslnie_do_proformy, 
																 skonto_terminowe=:skonterm,
																 kontr_id=:kontrid,	
																 domyslnie_do_przed_proces = :domyslnieDoPrzedProces,
																 domyslnie_do_przypomnienia_zadluzenia = :domyslnieDoPrzypomnieniaZadluzenia,
																 taxfree_stopka = :taxfreestopka,
																 nr_waluty= " + strNrWaluty + @" ,
                                                                 splitpayment_wartosc = :splitPaymentValue
                                                                 where adn_id = :and_id";



                    zapisz_kontr_com.Parameters.AddWithValue("and_id", da.Adn_id);
                    zapisz_kontr_com.Parameters.AddWithValue("aktywna", da.Aktywna);
                    zapisz_kontr_com.Parameters.AddWithValue("nazwa", da.Nazwa);
                    zapisz_kontr_com.Parameters.AddWithValue("tekst", da.Tekst);
                    zapisz_kontr_com.Parameters.AddWithValue("domyslnie_do_faktury", da.NaFV);
                    zapisz_kontr_com.Parameters.AddWithValue("domyslnie_do_wz", da.NaWZ);
                    zapisz_kontr_com.Parameters.AddWithValue("skonterm", da.Skonterm);
                    zapisz_kontr_com.Parameters.AddWithValue("domyslnie_do_eksportowej", da.NaFAEx);
                    zapisz_kontr_com.Parameters.AddWithValue("domyslnie_do_proformy", da.NaFP);
                    // 2008.10.30 Wartość NULL dla nr_waluty ma oznaczać PLN
                    if (da.NrWaluty != 0)
                        zapisz_kontr_com.Parameters.AddWithValue("nr_waluty", da.NrWaluty);

                    zapisz_kontr_com.Parameters.AddWithValue("domyslnieDoPrzedProces", da.Przedprocesowe);
                    zapisz_kontr_com.Parameters.AddWithValue("domyslnieDoPrzypomnieniaZadluzenia", da.Przypomnienie);
                    zapisz_kontr_com.Parameters.AddWithValue("taxfreestopka", da.Taxfreestopka);

                    if (da.Kontr_id > 0) zapisz_kontr_com.Parameters.AddWithValue("kontrid", da.Kontr_id);
                    else zapisz_kontr_com.Parameters.AddWithValue("kontrid", DBNull.Value);

                    zapisz_kontr_com.Parameters.AddWithValue("splitPaymentValue", da.SplitPaymentValue);

                    zapisz_kontr_com.ExecuteNonQuery();

                    return 'o';
                }
                catch (Exception ex)
                {
                    var log = new SVLog();
                    log.ZapiszBlad("AktualizujAdnotacje", "adnotacja_id = " + da.Adn_id + ", nazwa = " + da.Nazwa, ex);
                    return 'b';
                }
            }
        }

        /// <summary>
        /// Deletes one dictionary annotation by id. Returns false after logging if the delete
        /// throws, for example on a database constraint error.
        /// </summary>
        public bool UsunAdnotacje(int adn_id)
        {
            using (var conn = GetConnectionPostG())
            {
                PgSqlCommand del_com = new PgSqlCommand("delete from s_adnotacja where adn_id = :adnid", conn);
                del_com.Parameters.AddWithValue("adnid", adn_id);

                try
                {
                    del_com.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    var log = new SVLog();
                    log.ZapiszBlad("UsunAdnotacje", "adn_id = " + adn_id.ToString(), ex);
                    return false;
                }
            }
        }



        //###############################################################
        //###############################################################
        //###############################################################

        public DataTable ZwrocWzRaport(DateTime dataOd, DateTime dataDo, int obs_id, char docelowo, bool tylko_wazne, int ikontrId, bool ifiks, int[] filia, int? sprzedawca = null)
        {
            // Builds a report of non-cancelled WZ documents (rodzaj 'W', status not 'S'), one row
            // per document. Each row carries the customer, the issuer, the header net/VAT/gross,
            // and sums of position values not yet moved to a sales document (doksp_id null). Each
            // optional filter adds a SQL fragment and its parameter together. A sentinel value
            // skips a filter: MinValue for dataDo, 0 for obs_id, a space for docelowo,
            // int.MinValue for ikontrId, null for filia and for sprzedawca.
            using (var conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand com = new PgSqlCommand();

                // 2012-04-02 zmiana dozaplat - wartość towarów z faktur jest obliczona na każdej z pozycji, a nie jest w nagłówku faktury
                // dlatego trzeba do odbiorców dodać wartość brutto z zaplacenia, ale wartość brutto trzeba liczyć zanim będzie zsumowana (z zaokrągleniem)
                string strsql = "";
                // In the G column the unit gross price is rounded before it is multiplied by the
                // quantity. The other columns round only after multiplying. Example: cena 0.10,
                // VAT 23%, ilosc 10, kurs 1 gives round(0.123,2)=0.12, times 10 = 1.20 for G, but
                // 1.23 for F. dozaplaty uses the F formula for every position, so it can differ
                // from the sum of the three split columns when G positions exist.
                strsql = @"select KON.SKROT,DOK.NUMER,DOK.NETTO,DOK.VAT,DOK.NETTO + dOK.vat as brutto, u.nazwisko_imie,
                                    sum(
                                        (case when p.docelowo = 'G' and p.doksp_id is null then 1 else 0 end) 
                                        * round( round( round( p.cena * (1+v.procent_vat/100),2) * ilosc,2) * dok.kurs, 2)) as dozaplatyPG,
                                    sum(
                                        (case when p.docelowo = 'F' and p.doksp_id is null then 1 else 0 end) 
                                        * round( round( p.cena * (1+v.procent_vat/100) * ilosc,2) * dok.kurs, 2)) as dozaplatyFA,
                                    sum(
                                        (case when p.docelowo = 'N' and p.doksp_id is null then 1 else 0 end) 
                                        * round( round( p.cena * (1+v.procent_vat/100) * ilosc,2) * dok.kurs, 2)) as dozaplatyN,
                                    sum(
                                        (case when p.doksp_id is null then 1 else 0 end) 
                                        * round( round( p.cena * (1+v.procent_vat/100) * ilosc,2) * dok.kurs, 2)) as dozaplaty
                                ,DOK.DATA_WYSTAWIENIA, kon.nr_obslugi, dok.docelowo, DOK.UWAGI, dok.dokmag_id
                               from DOKUMENT_mag dok , KONTRAHENT kon, pozycja p, s_stawka_vat v,  uzytkownik u
                               where DOK.rodzaj = 'W'
                               and DOK.KONTR_id = KON.KONTR_ID                               
                               and DOK.Status <> 'S' 
                               and p.DOKMAG_ID = dok.dokmag_id 
                               and p.status <> 'S' and p.nr_stawki_vat = v.NR_STAWKI_VAT
                               and dok.uzyt_id = u.uzyt_id ";

                // dataOd is only applied together with dataDo. date() drops the time part, so both
                // ends of the range are whole days.
                if (dataDo != DateTime.MinValue)
                {
                    strsql += " and date(DOK.DATA_WYSTAWIENIA) >= :dataOd and date(DOK.DATA_WYSTAWIENIA) <= :dataDo ";
                    com.Parameters.AddWithValue("dataOd", dataOd);
                    com.Parameters.AddWithValue("dataDo", dataDo);
                }

                if (obs_id != 0)
                {
                    strsql += "	and kon.NR_OBSLUGI = :obsid ";
                    com.Parameters.AddWithValue("obsid", obs_id);
                }

                if (docelowo != ' ')
                {
                    strsql += " and p.docelowo = :docelowo ";
                    com.Parameters.AddWithValue("docelowo", docelowo);
                }

                if (ikontrId != int.MinValue)
                {
                    // With ifiks, the filter keeps every customer sharing the FIKS value of the
                    // given customer, not only that customer.
                    if (ifiks)
                    {
                        strsql += " and KON.FIKS = (SELECT DISTINCT FIKS FROM kontrahent WHERE kontr_id = :kontr_id) ";
                    }
                    else
                    {
                        strsql += " and KON.kontr_id = :kontr_id ";
                    }

                    com.Parameters.AddWithValue("kontr_id", ikontrId);
                }

                // This keeps only documents with no active position already on a sales document.
                // For these documents dozaplaty equals the gross value of all their active
                // positions.
                if (tylko_wazne)
                {
                    strsql += " and not exists (select 1 from pozycja p2 where p2.dokmag_id = dok.dokmag_id and p2.status <> 'S' and p2.doksp_id is not null) ";
                }

                if (filia != null)
                {
                    // The branch id list is formatted into the SQL as text rather than bound as a
                    // parameter.
                    string filiaString = ConcatBranchesIdsFor(filia);
                    strsql += string.Format(" and dok.filia_id in ({0})", filiaString);
                }

                if (sprzedawca != null)
                {
                    strsql += " and dok.uzyt_id = :uzyt_id";
                    com.Parameters.AddWithValue("uzyt_id", sprzedawca);
                }

                // 2008.07.28 - dodałem wartość uwag, żeby w grupowaniu uwzględnić uwagi - czasem wystawia się dokumenty o tej samej wartości do tego samego odbiorcy
                strsql += @" group by KON.SKROT,DOK.NUMER,DOK.NETTO,DOK.VAT,DOK.NETTO , dOK.vat,DOK.DATA_WYSTAWIENIA,
                                   kon.nr_obslugi,dok.docelowo,DOK.UWAGI, dok.dokmag_id, u.nazwisko_imie ";

                // 2012-04-02  jak tylko_wazne to muszą być wszystkie pozycje przepisane na fv lub nota
                if (tylko_wazne)
                {
                    // Repeats the tylko_wazne rule on the grouped rows: a group passes only when
                    // none of its joined positions has a doksp_id.
                    strsql += "having sum(case when p.doksp_id is null then 0 else 1 end) = 0";
                }

                strsql += " order by kon.skrot, dok.data_wystawienia ";


                com.Connection = conn;
                com.CommandText = strsql;
                PgSqlDataAdapter ad1 = new PgSqlDataAdapter(com);
                ad1.Fill(ds);


                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Returns the column layout of an unprinted WZ report with no rows, because the query's
        /// condition is 1=0.
        /// </summary>
        public DataTable ZwrocWzNiewydrukowaneRaport(DateTime dataOd, DateTime dataDo, int obs_id, char docelowo, bool tylko_wazne)
        {
            using (var conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();

                string strsql = "";
                strsql = @"select KON.SKROT,DOK.NUMER,DOK.NETTO,DOK.VAT,DOK.NETTO + dOK.vat,DOK.DATA_WYSTAWIENIA,
																kon.nr_obslugi,dok.docelowo,DOK.UWAGI 
										from DOKUMENT_mag dok , KONTRAHENT kon
										where 1=0";

                PgSqlDataAdapter ad1 = new PgSqlDataAdapter(strsql, conn);
                ad1.Fill(ds);

                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Zwraca numeracje dokumentow
        /// </summary>
        public DataTable ZwrocNumeracjeDokumenty()
        {
            // Returns every numbering row, ordered by num_id.
            using (var conn = GetConnectionPostG())
            {

                DataSet ds = new System.Data.DataSet();

                string strsql = "select * from Dokumenty_numeracja order by num_id";

                PgSqlDataAdapter ad1 = new PgSqlDataAdapter(new PgSqlCommand(strsql, conn));
                ad1.Fill(ds);

                return ds.Tables[0];
            }
        }


        public int[] ZwrocDostepneRejestryNumeracji()
        {
            List<int> rejDostepne = new List<int>();

            using (var conn = GetConnectionPostG())
            {

                // Register 0 is excluded. Each remaining register id appears once, in ascending
                // order.
                string strsql = "select distinct num_id from Dokumenty_numeracja where num_id <> 0 order by num_id";
                PgSqlCommand com = new PgSqlCommand(strsql, conn);
                PgSqlDataReader rdr = com.ExecuteReader();
                while (rdr.Read())
                {
                    // The value is read through its text form, so any numeric column type parses
                    // as long as it fits an int.
                    rejDostepne.Add(int.Parse(rdr[0].ToString()));
                }
                rdr.Close();
                return rejDostepne.ToArray();
            }
        }


    
        /// <summary>
        /// Pobranie nowych faktur od dostawcy system PSF
        /// </summary>
        public DataTable ZwrocNoweFaktury(DataRow dr_kontr, string ip)
        {
            // Lists a customer's issued invoices not yet marked as fetched with status 'W', then
            // records receipt for the ones not yet confirmed. dr_kontr must contain kontr_id,
            // pobieranie_faktur and pobieranie_faktur_data. An empty pobieranie_faktur makes [0]
            // throw, and like any other failure this is logged and returns an empty table.
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    DateTime dataPob = DateTime.MinValue;
                    decimal kontrId = dr_kontr["kontr_id"].ToInt();

                    char pobierajFaktury = dr_kontr["pobieranie_faktur"].ToString()[0];
                    if (!dr_kontr.IsNull("pobieranie_faktur_data"))
                    {
                        dataPob = dr_kontr["pobieranie_faktur_data"].ToDateTime();
                    }

                    // When fetching is switched off or no start date is stored, the query is run
                    // for kontr_id 0 instead of the customer.
                    if (pobierajFaktury == 'N' || dataPob == DateTime.MinValue)
                    {
                        kontrId = 0;
                    }

                    // Only invoices (rodzaj 'F') with podtyp other than 'D', status 'W', not
                    // flagged cancelled, and issued on or after the start date are selected.
                    // Already fetched ones are removed by the NOT IN subquery.
                    var sql = $@"SELECT 
										NUMER, numer as numer_ksiegowy, 'N' as status_pob, doksp_id, netto, data_wystawienia, termin_platnosci 
									FROM 
										DOKUMENT_sp
									WHERE 
										rodzaj='F' and podtyp<>'D' AND STATUS='W' AND {SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("znacznik")} AND
										KONTR_id = :id AND
										DATA_WYSTAWIENIA >= :pobdata AND
										DOKsp_id NOT IN (SELECT DOKSP_ID FROM DOKUMENT_SP_POBRANE WHERE KONTR_ID = :id and status_pob='W') 
									ORDER BY 
										DOKsp_id ASC";

                    PgSqlCommand com = new PgSqlCommand(sql, conn);
                    com.Parameters.AddWithValue("id", kontrId);
                    com.Parameters.AddWithValue("pobdata", dataPob);

                    DataSet ds = new DataSet();
                    PgSqlDataAdapter ad1 = new PgSqlDataAdapter(com);
                    ad1.Fill(ds);

                    com = new PgSqlCommand("select status_pob from dokument_sp_pobrane where doksp_id=:dokspid", conn);

                    //2015-08-27 Od tego momentu nastepuje kopiowanie wynikow kwerendy do sp_pobrane
                    com.Parameters.AddWithValue("dokspid", PgSqlType.Int);
                    // The stored status is looked up by doksp_id alone. A row already marked 'Z'
                    // only has status_pob set in the result. Every other row is passed to
                    // PotwierdzenieOdbioruDokumentu with its book number, the caller's ip and "Z".
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        com.Parameters["dokspid"].Value = dr["doksp_id"];
                        var statusObj = com.ExecuteScalar();
                        if (statusObj.IsNotEmpty() && statusObj.ToString() == "Z")
                            dr["status_pob"] = "Z";
                        else
                            PotwierdzenieOdbioruDokumentu(dr_kontr, dr["numer_ksiegowy"].ToString(), ip, "Z");
                    }

                    // AcceptChanges clears the row state left by the status_pob edits, so the
                    // caller gets rows that read as unchanged.
                    ds.AcceptChanges();
                    return ds.Tables[0];
                }
                catch (Exception ex)
                {
                    var log = new SVLog();
                    log.ZapiszBlad("ZwrocNoweFaktury", "kontr_id=" + dr_kontr["kontr_id"].ToString(), ex);
                    return new DataTable();
                }
            }
        }

        /// <summary>
        /// Pobranie dokumentu od Dostawcy system PSF
        /// </summary>
        public DataTable ZwrocDaneFakturyDostawcy(string numerFaktury, string cyvedor, string fiks, string pin)
        {
            // Returns one supplier invoice by number for the customer identified by the
            // credentials, or null when SprawdzDaneAutoryzacji returns 0. Its non-zero result is
            // used directly as the customer id, so only that customer's invoices can match.
            using (var conn = GetConnectionPostG())
            {
                //trzeba zweryfikować czy jego login i hasło są ważne
                decimal uwierzytelnianie = this.SprawdzDaneAutoryzacji(cyvedor, fiks, pin);

                if (uwierzytelnianie == 0)
                {
                    return null;
                }

                // The left join keeps invoices without a deposit note. Invoices that do have one
                // are kept only when the note has rodzaj '#' and status 'W'.
                PgSqlCommand com = new PgSqlCommand(@"SELECT d.DOKsp_id,d.DATA_wystawienia,d.NETTO,d.VAT,
										d.TERMIN_PLATNOSCI,d.UWAGI,d.DRUKOWANIE_UWAG,d.NUMER,ELEKTRONICZNY,
										n.numer as numer_noty, d.numer as numer_ksiegowy, d.doksp_id as id_dokumentu
										
										FROM DOKUMENT_sp d left outer join nota_kaucyjna n on d.doksp_id=n.doksp_id
									WHERE d.NUMER = :numer 
										and d.KONTR_id = :kontrid
										and (( n.rodzaj='#' and n.status='W') or n.rodzaj is null) ", conn);
                com.Parameters.AddWithValue("numer", numerFaktury);
                com.Parameters.AddWithValue("kontrid", uwierzytelnianie);

                DataSet ds = new DataSet();
                PgSqlDataAdapter apt = new PgSqlDataAdapter(com);
                apt.Fill(ds);

                return ds.Tables[0];
            }
        }
    }
}
