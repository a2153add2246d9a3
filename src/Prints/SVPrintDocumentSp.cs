/*
 * Loads the data needed to print a sales document (dokument_sp) from PostgreSQL, mostly through
 * Dapper. It fetches a header row, position rows with a per-line value calculator attached,
 * annotations, linked warehouse document numbers, the issuing branch and a text listing of overdue
 * receivables. The SQL lives in the constant strings. GetDocumentTableData joins Query1, Query1E
 * (with a status filter spliced in) and Query1G into one statement, or uses QueryMM instead. Each
 * data method opens its own connection from the injected IConnectionHandler and disposes it. Apart
 * from GetIssuer, errors are logged through SVLog and turned into a null or empty result.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.DanePodmiotu;
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.MotoDB.Prints.Request;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB.Prints
{
    /// <summary>
    /// Print-data provider for sales documents; callers reach it through ISVPrintDocuments and pick
    /// the method for the part of the printout they need.
    /// </summary>
    public class SVPrintDocumentSp : SVDBManager, ISVPrintDocuments
    {
        /// <summary>
        /// Receives the method name, the document or contractor id and the exception whenever a
        /// query fails.
        /// </summary>
        private readonly SVLog _log;
        /// <summary>
        /// Supplies a new connection for every call, so no connection state is shared between
        /// methods.
        /// </summary>
        private readonly IConnectionHandler _conn;

        #region 
        /// <summary>
        /// Header query, filtered on both :docId and :type. The CTE collects the distinct pickup
        /// routes of warehouse documents linked through positions. If those documents carry more
        /// than one route, the left join produces several header rows and GetDocumentData keeps the
        /// first. numerreferencyjnyksef is always an empty string, and the KSeF URL is joined only
        /// from queue rows with status 'P'.
        /// </summary>
        protected const string Query = @"with powiazany_dok_mag as (
	                                    select d.doksp_id
		                                     ,dm.trasa_odbior		 
	                                    from  mbiz.dokument_sp d
                                      INNER JOIN mbiz.pozycja p on p.doksp_id = d.doksp_id
                                      INNER JOIN mbiz.dokument_mag dm on dm.dokmag_id = p.dokmag_id
                                      where  d.doksp_id = :docId
	                                    and d.rodzaj = :type
                                      group by d.doksp_id, dm.trasa_odbior
                                    )
                                    SELECT
								d.doksp_id,
								d.numer,
								d.data_wystawienia,
								D.DATA_WPROWADZENIA,
								d.kurs,
								d.skonto,
								d.netto,
								d.vat,
								d.id_powiazanego,
								d.termin_platnosci,
								d.uwagi,
								d.drukowanie_uwag,
								d.ZNACZNIK,
								d.TYTUL_KOREKTY_ID,
								d.filia_id,
								d.nr_fakt_dostawcy,
								d.sposob_przelicz,
								d.nr_waluty,
								sw.symbol as NazwaWaluty,
								d.STAN_WYDRUKOWANIA,
								d.data_transakcji,
								d.podtyp,
								fAK.Uwagi faktor,
								SP.NAZWA sp_nazwa,								
								TK.NUMER_TABELI,
								TK.DATA_PUBLIKACJI, 
								kon.nazwa,
								kon.f_nazwa,
								kon.f_kod,
								kon.f_miejscowosc,
								kon.f_ulica_nr,
								kon.nip,
								kon.fiks,
								kon.skrot,
								kon.kontr_id,
								dm.trasa_odbior trasa_kod,
								kon.rodzaj_kraj,
								kon.nr_zr,
								kon.nr_dostawcy,
								UZ.NAZWISKO_IMIE,
								wal.symbol,
								dpow.numer NR_DOK_POWIAZANEGO,
							    dpow.data_wystawienia data_wystawienia_pow,
								dpow.nr_fakt_dostawcy nr_fakt_dostawcy_pow,
								SPKON.NAZWA sp_nazwa_kon,
							    fAKKON.UWAGI faktor_kon,
								odb.o_nazwa,
								odb.o_kod,
								odb.o_miejscowosc,
								odb.o_ulica_nr,
                                '' as numerreferencyjnyksef,
								d.numerksef as NumerKsefPodQR,
                                kk.fa_url as FaUrlKsef
								from  
								  mbiz.dokument_sp d join MBIZ.S_WALUTA wal on  D.NR_WALUTY = WAL.NR_WALUTY and d.doksp_id = :docId and d.rodzaj = :type                                    
								  join  MBIZ.UZYTKOWNIK UZ on d.UZYT_ID = UZ.UZYT_ID
								  left outer join mbiz.kontrahent kon on  D.KONTR_ID = kon.kontr_id
								  left outer join MBIZ.S_SPOSOB_PLATNOSCI sp on D.NR_SPOSOBU_PLATNOSCI = SP.NR_SPOSOBU_PLATNOSCI
								  left outer join  MBIZ.S_FAKTOR fak on D.NR_FAKTORA = FAK.NR_FAKTORA
								  left outer join MBIZ.TABELA_KURSOW tk on D.ID_TABELI_KURSU = TK.ID_TABELI
								  left outer join mbiz.dokument_sp dpow on d.id_powiazanego = dpow.doksp_id
								  left outer join MBIZ.S_FAKTOR fakkon on KON.NR_FAKTORA = FAKKON.NR_FAKTORA
								  left outer join MBIZ.S_SPOSOB_PLATNOSCI spkon on KON.NR_SPOSOBU_PLATNOSCI = SPKON.NR_SPOSOBU_PLATNOSCI
								  left outer join MBIZ.kontr_odbiorca odb on KON.kontr_id = odb.kontr_id
								  left outer join powiazany_dok_mag dm on d.doksp_id = dm.doksp_id
                                  left outer join s_waluta sw on sw.nr_waluty = d.nr_waluty
                                  left outer join kolejka_ksef kk on (kk.doksp_id = d.doksp_id and kk.status='P')
                                  ";

        /// <summary>
        /// Select list only, with no FROM. GetDocumentTableData appends Query1E and Query1G to make
        /// a runnable statement.
        /// </summary>
        protected const string Query1 = @"select poz_id,
								 art.prefiks,
								 art.indeks,
								 ART.NAZWA, 
								 art.taryfa_celna,
								 ART.INDEKS_2,
								 ART.RODZAJ,
								 ART.NIEZWRACALNY,
								 POZ.ZMIENIONA_NAZWA,
								 POZ.ILOSC,
								 POZ.ILOSC_W_DOSTAWIE,
								 POZ.CENA,
								 POZ.KONTR_ID,
								 poz.rabat_procentowy,
								 vat.procent_vat,
								 vat.oznaczenie oznaczenie_vat,
								 ART.PKWIU, 
								 JM.OZNACZENIE jm_oznaczenie, 
								 d.data_wystawienia data_WZ,
								 k.skrot ,
								 MAG.LOKALIZACJA";
        /// <summary>
        /// Status filter spliced into Query1E for documents of kind 'K' or 'T'.
        /// </summary>
        protected const string Query1B = " and POZ.STATUS = 'K' ";
        /// <summary>
        /// Status filter spliced into Query1E for every other document kind, for example 'F'.
        /// </summary>
        protected const string Query1C = " and POZ.STATUS = 'O' ";
        protected const string Query1D = " and POZ.ZRODLO = 'F' ";
        /// <summary>
        /// The {0} placeholder is filled by string.Format with Query1B or Query1C. Positions with
        /// status 'S' are always excluded.
        /// </summary>
        protected const string Query1E = @" from MBIZ.POZYCJA poz join  mbiz.artykul art on poz.art_id = art.art_id and poz.STATUS <> 'S' and poz.doksp_id = :docId {0} join MBIZ.S_STAWKA_VAT vat on POZ.NR_STAWKI_VAT = vat.NR_STAWKI_VAT
								join MBIZ.S_JEDNOSTKA_MIARY JM on JM.NR_JEDNOSTKI_MIARY = art.NR_JEDNOSTKI_MIARY
							   left outer join mbiz.dokument_mag d on poz.dokmag_id = d.dokmag_id
							   left outer join  mbiz.kontrahent k on poz.kontr_id = k.kontr_id
							   left outer join mbiz.magazyn mag on poz.art_id = mag.art_id  ";
        /// <summary>
        /// The WHERE on mag.nr_magazynu discards magazyn rows for other warehouses. It also drops
        /// positions with no stock row in their own warehouse, so the left outer join acts like an
        /// inner one. The result is one row per position, sorted by article prefix then index.
        /// </summary>
        protected const string Query1G = @"where POZ.NR_MAGAZYNU_POZ= mag.nr_magazynu order by art.prefiks, art.indeks";

        /// <summary>
        /// Positions of the document traced through pozycja_zrodlo to their source positions and
        /// those positions' warehouse documents. A position with several source links appears once
        /// per link, with pz_id telling the rows apart.
        /// </summary>
        protected const string Query2 = @"select
                            pozzd.poz_id,
                            a.prefiks,
                            a.indeks,
                            pozzd.art_id,
                            A.NAZWA, 
                            POZzd.ZMIENIONA_NAZWA,
                            POZzd.ILOSC,
                            POZzd.CENA,
                            vat.procent_vat,
                            vat.oznaczenie oznaczenie_vat,
                            A.PKWIU, 
                            JM.OZNACZENIE jm_oznaczenie, 
                            DPZ.RODZAJ,
                            pzr.pz_id
                                from
                                mbiz.dokument_sp zd,
                                mbiz.pozycja pozzd,
                                MBIZ.POZYCJA_ZRODLO pzr, 
                                MBIZ.DOKUMENT_MAG dpz,
                                mbiz.pozycja ppz, 
                                mbiz.artykul a, 
                                MBIZ.S_STAWKA_VAT vat,
                                MBIZ.S_JEDNOSTKA_MIARY JM 
                                    where ZD.doksp_id = POZZD.DOKSP_ID 
                                      and a.art_id = pozzd.art_id
                                      and POZZD.POZ_ID = PZR.POZ_ID
                                      and PZR.PZ_ID = PPZ.POZ_ID 
                                      and DPZ.DOKMAG_ID = PPZ.DOKMAG_ID
                                      and zd.doksp_id = :docId
                                      and POZzd.NR_STAWKI_VAT = vat.NR_STAWKI_VAT
                                      and JM.NR_JEDNOSTKI_MIARY = a.NR_JEDNOSTKI_MIARY
									order by a.prefiks, a.indeks";

        /// <summary>
        /// Starting from position :poz_id, finds source positions reached through corrected
        /// positions with status 'K' on the same sales document, for the given article. The price
        /// is compared after conversion by the warehouse document's rate and rounding to 2
        /// decimals. :cena must therefore already be rounded to 2 decimals to match.
        /// </summary>
        protected const string Query3A = @"select pozzr.dokmag_id,pozzr.poz_id 
								from mbiz.pozycja pozpzk,MBIZ.POZYCJA pozkor,MBIZ.POZYCJA pozzr,MBIZ.POZYCJA_ZRODLO pz,
                                            mbiz.dokument_mag dm 
									where POZzr.POZ_ID = PZ.PZ_ID 
										and PZ.POZ_ID =  POZKOR.koryg_id
										and POZKOR.STATUS = 'K' 
										and POZKOR.DOKSP_ID = POZPZK.DOKSP_ID
										and pozkor.art_id = :art_id
										and round(pozzr.cena  * dm.kurs,2) = :cena
										and pozzr.dokmag_id = dm.dokmag_id 									
										and POZPZK.POZ_ID = :poz_id";

        /// <summary>
        /// Same price and article matching as Query3A, but the document comes from :poz_id's own
        /// doksp_id and the result is the full source position rows.
        /// </summary>
        protected const string Query3B = @"select pozzr.* from MBIZ.DOKUMENT_MAG dm , MBIZ.POZYCJA pozwzm, MBIZ.POZYCJA_ZRODLO pzr, mbiz.dokument_sp ds, MBIZ.POZYCJA pozzr
								where POZWZM.DOKSP_ID = ds.doksp_id
								and pozwzm.poz_id = PZR.POZ_ID
								and pozzr.dokmag_id = DM.DOKMAG_ID
								and PZR.PZ_ID = pozzr.poz_id 
								and round(pozzr.cena  * dm.kurs,2) = :cena
								and pozwzm.art_id = :art_id 
								and DS.DOKSP_ID = (select doksp_id from MBIZ.POZYCJA where poz_id =  :poz_id)";

        /// <summary>
        /// Kind, supplier invoice number, rate table id and contractor of one warehouse document,
        /// looked up by :dmid.
        /// </summary>
        protected const string Query3C = @"select rodzaj,nr_fakt_dostawcy,id_tabeli_kursu, kontr_id from MBIZ.DOKUMENT_MAG where dokmag_id = :dmid";

        /// <summary>
        /// For one position, returns its price and quantity, the sales document's rate and currency
        /// symbol, the supplier invoice number and the warehouse document number.
        /// </summary>
        protected const string Query3D = @"select p.cena, p.ilosc, ds.kurs, W.SYMBOL, DS.NR_FAKT_DOSTAWCY, DM.NUMER
                                            from mbiz.pozycja p ,mbiz.dokument_sp ds,mbiz.dokument_mag dm, MBIZ.S_WALUTA w 
                                                    where p.doksp_id = ds.doksp_id
                                                    and p.dokmag_id = dm.dokmag_id 
                                                    and DS.NR_WALUTY = W.NR_WALUTY
                                                    and poz_id  = :poz_id";

        /// <summary>
        /// Lists positions linked to warehouse documents of kind 'V' and kind 'B', each tagged with
        /// its kind. UNION ALL keeps duplicates, and ordering by rodzaj puts all 'B' rows before
        /// the 'V' rows.
        /// </summary>
        protected const string Query4 = @"select 
                    nazwa, prefiks, indeks, ilosc ,'V' rodzaj 
                from 
                    mbiz.dokument_mag d, mbiz.pozycja p, mbiz.artykul ar 
                where 
                    d.dokmag_id=p.dokmag_id 
                and 
                    p.doksp_id=:docId 
                and 
                    d.rodzaj='V' 
                and 
                    p.art_id=ar.art_id 
                union all
                select 
                    nazwa, prefiks, indeks, ilosc, 'B' rodzaj  
                from 
                    mbiz.dokument_mag d, mbiz.pozycja p, mbiz.artykul ar 
                where 
                    d.dokmag_id=p.dokmag_id 
                and 
                    p.doksp_id=:docId 
                and 
                    d.rodzaj='B' 
                and  
                    p.art_id=ar.art_id 
                order by rodzaj,prefiks, indeks";
        /// <summary>
        /// Position query used instead of the Query1 chain when the request marks an MM document.
        /// It keeps status 'O' positions whose ZRODLO is not 'F' and requires a non-null
        /// LOKALIZACJA. The quantity comes from pozycja_zrodlo, so a position yields one row per
        /// source link. The inner join to p2 drops positions without a source link, and
        /// numer_lok_org is the source's warehouse document number.
        /// </summary>
        public string QueryMM = @"select
	            Pz.poz_id,
	            d.numer,
	            art.prefiks,
	            art.indeks,
	            ART.NAZWA,
	            art.taryfa_celna,
	            ART.INDEKS_2,
	            ART.RODZAJ,
	            ART.NIEZWRACALNY,
	            POZ.ZMIENIONA_NAZWA,
	            pz.ilosc,
	            POZ.ILOSC_W_DOSTAWIE,
	            POZ.CENA,
	            POZ.KONTR_ID,
	            poz.rabat_procentowy,
	            vat.procent_vat,
	            vat.oznaczenie oznaczenie_vat,
	            ART.PKWIU,
	            JM.OZNACZENIE jm_oznaczenie,
	            d.data_wystawienia data_WZ,
	            k.skrot,
	            MAG.LOKALIZACJA,
	            dm2.numer as numer_lok_org
            from
	            MBIZ.POZYCJA poz join mbiz.artykul art on
	            poz.art_id = art.art_id
	            and poz.STATUS <> 'S'
	            and poz.doksp_id =:docId
	            and POZ.STATUS = 'O'
	            and POZ.ZRODLO <> 'F' join MBIZ.S_STAWKA_VAT vat on
	            POZ.NR_STAWKI_VAT = vat.NR_STAWKI_VAT join MBIZ.S_JEDNOSTKA_MIARY JM on
	            JM.NR_JEDNOSTKI_MIARY = art.NR_JEDNOSTKI_MIARY left outer join mbiz.dokument_mag d on
	            poz.dokmag_id = d.dokmag_id left outer join mbiz.kontrahent k on
	            poz.kontr_id = k.kontr_id left outer join mbiz.magazyn mag on
	            poz.art_id = mag.art_id left outer join
	            mbiz.pozycja_zrodlo pz on poz.poz_id=pz.poz_id join 
	            mbiz.pozycja p2 on pz.pz_id=p2.poz_id left outer join
	            mbiz.dokument_mag dm2 on p2.dokmag_id= dm2.dokmag_id
            where
	            POZ.NR_MAGAZYNU_POZ = mag.nr_magazynu and MAG.LOKALIZACJA is not null
            order by
	            art.prefiks,
	            art.indeks";
        #endregion
        /// <summary>
        /// Uses SimpleConnectionHandler as the connection source.
        /// </summary>
        public SVPrintDocumentSp()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        /// <summary>
        /// Lets callers supply the connection source, for example a shared or test handler.
        /// </summary>
        public SVPrintDocumentSp(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        /// <summary>
        /// Maps the first row of Query to DokumentSPDTO. Returns null when the id and kind match
        /// nothing, or when the query fails (after logging).
        /// </summary>
        public object GetDocumentData(DocumentDataRequest documentDataRequest)
        {
            try
            {
                using (var connection = _conn.Open())
                {
                    // Sets a process-wide Dapper flag so snake_case columns such as
                    // data_wystawienia bind to properties like DataWystawienia. It affects every
                    // Dapper mapping in the process, not only this query.
                    DefaultTypeMap.MatchNamesWithUnderscores = true;
                    return connection.QueryFirstOrDefault<DokumentSPDTO>(Query, new { docId = documentDataRequest.dokspId, type = documentDataRequest.rodzaj });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetDocumentData", $"Dokument ID: {documentDataRequest.dokspId}", ex);
            }

            return null;
        }

        /// <summary>
        /// Each row is cast to DokumentSPPozycjeDTO, so T must be that type or derive from it.
        /// Otherwise the loop throws, the error is logged and null is returned. Each row gets a
        /// value calculator and, when set, its overridden name.
        /// </summary>
        public List<T> GetDocumentTableData<T>(DocumentTableDataRequest documentTableDataRequest)
        {
            List<T> result = null;
            try
            {
                var q = Query1;

                if (!documentTableDataRequest.czyDokumentMm)
                {
                    string dodatkowySql = string.Empty;

                    // For example, rodzaj 'K' lists positions with status 'K', while 'F' falls to
                    // the else branch and lists status 'O'.
                    if (documentTableDataRequest.rodzaj == 'K' || documentTableDataRequest.rodzaj == 'T')
                    {
                        dodatkowySql = Query1B;
                    }
                    else
                    {
                        dodatkowySql = Query1C;
                    }

                    q += string.Format(Query1E, dodatkowySql);

                    q += Query1G;
                }
                else
                {
                    q = QueryMM;
                }



                using (var connection = _conn.Open())
                {
                    DefaultTypeMap.MatchNamesWithUnderscores = true;
                    result = connection.Query<T>(q, new { docId = documentTableDataRequest.dokspId, type = documentTableDataRequest.rodzaj }).ToList();
                }

                foreach (var item in result)
                {
                    var pos = item as DokumentSPPozycjeDTO;
                    // Truncates the warehouse document date to the first day of its month; the
                    // 17th of a month becomes the 1st of that same month.
                    DateTime miesiacWZ = new DateTime(pos.DataWZ.Year, pos.DataWZ.Month, 1);

                    // Receipt-style requests get the receipt calculator, all others the invoice
                    // calculator. Both take the request's discount and issue date and the
                    // position's quantity, VAT and price. The first character of the article kind
                    // is read, so Rodzaj must be non-empty.
                    if (documentTableDataRequest.czyParagonowa)
                    {
                        pos.WartoscPozycja = new ClWartoscPozycjaParagonowa(documentTableDataRequest.skonto,
                            pos.Rodzaj[0],
                            documentTableDataRequest.dataWystawienia,
                            pos.Ilosc, pos.ProcentVat, pos.OznaczenieVat, miesiacWZ, pos.Cena);
                    }
                    else
                    {
                        pos.WartoscPozycja = new ClWartoscPozycjaFakturowa(documentTableDataRequest.skonto,
                            pos.Rodzaj[0], documentTableDataRequest.dataWystawienia, pos.Ilosc,
                            pos.ProcentVat, pos.OznaczenieVat, miesiacWZ, pos.Cena, false);
                    }

                    // Prints the per-position changed name in place of the article name whenever
                    // one is stored.
                    if (!string.IsNullOrEmpty(pos.ZmienionaNazwa))
                    {
                        pos.Nazwa = pos.ZmienionaNazwa;
                    }

                }

                return result;
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetDocumentTableData", documentTableDataRequest.dokspId.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the branch whose Centrala field is "T", or null if none has it. This method has
        /// no try block, so failures in Queries reach the caller.
        /// </summary>
        public object GetIssuer()
        {
            var db = new Queries();
            var issuers = db.GetDataAboutBranch();
            var issuer = issuers.FirstOrDefault(c => c.Centrala == "T");
            return issuer;
        }

        /// <summary>
        /// isDokMag chooses whether the request's dokspId is matched against a.dokmag_id or
        /// a.doksp_id. The condition is appended inside the ON clause of the inner join. Dapper's
        /// default buffered Query reads all rows before the connection is disposed.
        /// </summary>
        public object GetDocumentAnnotation(DocumentDataRequest documentAnnotationDataRequest, bool isDokMag = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT tekst, sw.symbol FROM ");
            sb.AppendLine("adnotacja a JOIN s_adnotacja sa ");
            sb.AppendLine(" ON a.adn_id = sa.adn_id ");
            
            string condition = isDokMag ? "AND a.dokmag_id = :dok_id " : "AND a.doksp_id = :dok_id ";

            sb.AppendLine(condition);
            sb.AppendLine("LEFT OUTER JOIN s_waluta sw ON sa.nr_waluty = sw.nr_waluty");

            try
            {
                using (var connection = _conn.Open())
                {
                    var annotation = connection.Query<DocumentAnnotationDTO>(sb.ToString(), new { dok_id = documentAnnotationDataRequest.dokspId });
                    return annotation;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetDocumentAnnotation", documentAnnotationDataRequest.dokspId.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct warehouse document numbers linked through positions. The rodzaj =
        /// 'F' test means any other sales document kind yields an empty sequence.
        /// </summary>
        public IEnumerable<string> GetDocumentWZs(DocumentDataRequest dataRequest)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT DISTINCT dm.numer ");
            sb.AppendLine("FROM dokument_sp dsp, dokument_mag dm, pozycja p ");
            sb.AppendLine("WHERE dsp.rodzaj = 'F' ");
            sb.AppendLine("AND dsp.doksp_id = p.doksp_id ");
            sb.AppendLine("AND dm.dokmag_id = p.dokmag_id ");
            sb.AppendLine("AND dsp.doksp_id = :dok_id");

            try
            {
                using (var connection = _conn.Open())
                {
                    var wzs = connection.Query<string>(sb.ToString(), new { dok_id = dataRequest.dokspId });
                    return wzs;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetDocumentWZs", dataRequest.dokspId.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a printable list of the contractor's overdue, not fully paid receivables on 'F'
        /// documents. Each line holds the document number padded to column 26, the outstanding PLN
        /// amount and " PLN", and a final line carries the sum. It returns an empty string when
        /// there are no rows or on error.
        /// </summary>
        public string ZwrocZadluzenie(int kontrId)
        {
            var f = string.Empty;
            try
            {
                var Query = @"select D.NUMER, (W.WARTOSCPLN -W.SPLACONA_KWOTA_PLN) wartosc 
								from mbiz.WIERZYTELNOSC w,mbiz.dokument_sp d
								where d.rodzaj ='F' 
								and d.TERMIN_PLATNOSCI<current_date
								and W.DOKSP_ID =d.doksp_id
								and W.SPLACONA<>'T'
								and D.KONTR_ID = :kontr_id";

                using (var connection = _conn.Open())
                {
                    PgSqlCommand cmd = new PgSqlCommand( Query, connection);
                    cmd.Parameters.AddWithValue("kontr_id", kontrId);
                    using (PgSqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            decimal suma = 0;
                            while (dr.Read())
                            {
                                string numer = dr.GetString(dr.GetOrdinal("numer"));
                                // A NULL difference counts as 0, both in its line and in the sum.
                                decimal wartosc = dr.IsDBNull(dr.GetOrdinal("wartosc")) ? 0 : dr.GetDecimal(dr.GetOrdinal("wartosc"));

                                suma += wartosc;

                                f += numer + DajSpacje(numer.Length, 26) + wartosc.ToString("### ### ##0.00") + " PLN" +
                                     Environment.NewLine;
                            }

                            // "suma:" has 5 characters, so DajSpacje(5, 26) adds 21 spaces to line
                            // the total up under the amounts.
                            f += "suma:" + DajSpacje(5, 26) + suma.ToString("### ### ##0.00") + " PLN";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("ZwrocZadluzenie", kontrId.ToString(), ex);
                return string.Empty;
            }

            return f;
        }

        /// <summary>
        /// Returns kon minus pocz spaces, for example (4, 26) gives 22. When pocz is at least kon,
        /// for a document number of 26 or more characters, it returns an empty string.
        /// </summary>
        protected static string DajSpacje(int pocz, int kon)
        {
            string sp = string.Empty;

            for (int i = 0; i < kon - pocz; i++)
            {
                sp += " ";
            }

            return sp;
        }
    }
}
