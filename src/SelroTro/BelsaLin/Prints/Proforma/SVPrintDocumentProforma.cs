/*
 * Gathers data for printing a proforma from the mbiz schema: the document header with contractor,
 * payment, factor, exchange-table, linked-document and delivery-route details, its positions with
 * computed values, its annotations, the numbers of its linked warehouse documents, and the issuing
 * branch. Each public method opens its own connection from the IConnectionHandler, runs one Dapper
 * query and disposes it, so the methods can be called in any order. Header and positions are
 * driven by a request carrying the document id and kind; the positions call also uses the
 * request's discount, issue date and receipt flag to build each position's value object. Failures
 * are traced and reported as null.
 */
using System;
using System.Collections.Generic;
using Dapper;
using SelroTro.MotoDB;
using SelroTro.BelsaLin.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.Prints.Documents;
using System.Linq;
using SelroTro.BelsaLin.DanePodmiotu;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.BelsaLin.Prints.Request;
using SelroTro.BelsaLin.DanePodmiotu.Models;
using SelroTro.BelsaLin.Prints.Interfaces;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using SelroTro.BelsaLin.Prints.Reports;

namespace SelroTro.BelsaLin.Prints.Proforma
{
    /// <summary>
    /// SQL text lives in protected constants, and the positions query is assembled from several of
    /// them at run time.
    /// </summary>
    public class SVPrintDocumentProforma : SVDBManager, ISVPrintDocuments
    {
        #region Query 

        /// <summary>
        /// Set only by the parameterless constructor and stays null when a handler is injected.
        /// </summary>
        private readonly SVLog _log;
        private readonly IConnectionHandler _conn;
        
        /// <summary>
        /// Zapytanie o proformę jako dokument obejmujący mbiz.dokument_sp
        /// </summary>
        protected const string Query = @"with powiazany_dok_mag as (
	                                    select d.doksp_id
		                                     ,dm.trasa_odbior		 
	                                    from  mbiz.dokument_sp d
                                      INNER JOIN mbiz.pozycja p on p.doksp_id = d.doksp_id
                                      INNER JOIN mbiz.dokument_mag dm on dm.dokmag_id = p.dokmag_id
                                      where  d.doksp_id = :docId
	                                    and d.rodzaj = :type
                                      group by d.doksp_id, dm.trasa_odbior )
                                    SELECT
									d.doksp_id,
									d.numer,
									d.data_wystawienia,
									D.DATA_WPROWADZENIA,
									d.kurs,
									d.skonto,
									d.netto,
									d.vat,
									d.termin_platnosci,
									d.uwagi,
									d.drukowanie_uwag,
									d.ZNACZNIK as PrintProformaType,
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
									odb.o_ulica_nr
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
									  left outer join s_waluta sw on sw.nr_waluty = d.nr_waluty";
        


        /// <summary>
        /// Zapytanie o pozycje do dokumentu mbiz.dokument_sp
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
									 ART.PODSTAWOWA_CENA_ZBYTU as CenaDetal,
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
        /// Filter spliced into Query1E for document kinds 'K' and 'T', keeping only positions with
        /// status 'K'.
        /// </summary>
        protected const string Query1B = " and POZ.STATUS = 'K' ";

        /// <summary>
        /// Filter used for every other document kind, keeping only positions with status 'O'.
        /// </summary>
        protected const string Query1C = " and POZ.STATUS = 'O' ";

        protected const string Query1D = " and POZ.ZRODLO = 'F' ";

        /// <summary>
        /// Zapytanie wykorzystywane do wybierania uzupełnieniu pozycji w GetDocumentTableData
        /// </summary>
        protected const string Query1E = @" from MBIZ.POZYCJA poz join  mbiz.artykul art on poz.art_id = art.art_id and poz.STATUS <> 'S' and poz.doksp_id = :docId {0} join MBIZ.S_STAWKA_VAT vat on POZ.NR_STAWKI_VAT = vat.NR_STAWKI_VAT
								join MBIZ.S_JEDNOSTKA_MIARY JM on JM.NR_JEDNOSTKI_MIARY = art.NR_JEDNOSTKI_MIARY
							   left outer join mbiz.dokument_mag d on poz.dokmag_id = d.dokmag_id
							   left outer join  mbiz.kontrahent k on poz.kontr_id = k.kontr_id
							   left outer join mbiz.magazyn mag on poz.art_id = mag.art_id  ";

        /// <summary>
        ///  Zapytanie wykorzystywane do ograniczenia lokalizacji magazynu w GetDocumentTableData
        /// </summary>
        protected const string Query1G = "where POZ.NR_MAGAZYNU_POZ= mag.nr_magazynu order by art.prefiks, art.indeks";

        /// <summary>
        /// Zapytanie o poprzednio wystawiony dokument z którego powstał aktualny dokument
        /// (np. WZW)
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
        /// Zapytanie o korektę na zwrocie 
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
        /// Zapytanie o pozycję na WZM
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
        /// Zapytanie o nr_faktury 
        /// </summary>
        protected const string Query3C = @"select rodzaj,nr_fakt_dostawcy,id_tabeli_kursu, kontr_id from MBIZ.DOKUMENT_MAG where dokmag_id = :dmid";

        /// <summary>
        /// Zapytanie o cenę sprzedaży oryginalnej
        /// </summary>
        protected const string Query3D = @"select p.cena, p.ilosc, ds.kurs, W.SYMBOL, DS.NR_FAKT_DOSTAWCY, DM.NUMER
                                            from mbiz.pozycja p ,mbiz.dokument_sp ds,mbiz.dokument_mag dm, MBIZ.S_WALUTA w 
                                                    where p.doksp_id = ds.doksp_id
                                                    and p.dokmag_id = dm.dokmag_id 
                                                    and DS.NR_WALUTY = W.NR_WALUTY
                                                    and poz_id  = :poz_id";

        /// <summary>
        /// Zapytanie wyświetlające listę dokumentów WZ, WZM
        /// związane z daną fakturą
        /// </summary>
        protected const string Query4 = @"select 
                    nazwa, prefiks, indeks, ilosc ,'V' rodzaj 
                from 
                mbiz.dokument_mag d, mbiz.pozycja p, mbiz.artykul ar 
                where d.dokmag_id=p.dokmag_id 
                and p.doksp_id=:docId 
                and d.rodzaj='V' 
                and p.art_id=ar.art_id 
                union all
                select 
                nazwa, prefiks, indeks, ilosc, 'B' rodzaj  
                from 
                mbiz.dokument_mag d, mbiz.pozycja p, mbiz.artykul ar 
                where 
				d.dokmag_id=p.dokmag_id 
                and p.doksp_id=:docId 
                and d.rodzaj='B' 
                and p.art_id=ar.art_id 
                order by rodzaj,prefiks, indeks";

        #endregion Query

        public SVPrintDocumentProforma()
        {
            _log = new SVLog();
            // Default wiring uses SimpleConnectionHandler; the other constructor accepts any
            // IConnectionHandler.
            _conn = new SimpleConnectionHandler();
        }

        public SVPrintDocumentProforma(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Pobranie danych z dokumentu dla proformy
        /// </summary>
        /// <param name="documentDataRequest">Zapytanie o dane dokumentu dla proformy</param>
        /// <returns></returns>
        public object GetDocumentData(DocumentDataRequest documentDataRequest)
        {
            try
            {
                // Any exception, including a failed open, is traced and the method returns
                // null, so callers cannot tell a failure from a missing document.
                using (var con = _conn.Open())
                {
                    // Lets underscore columns such as data_wystawienia map to properties such as
                    // DataWystawienia; the switch is static for Dapper, so it stays on for every
                    // later query in the process.
                    DefaultTypeMap.MatchNamesWithUnderscores = true;
                    // The CTE groups by document and delivery route, so a document whose warehouse
                    // documents carry two routes yields two rows, and the kontr_odbiorca join can
                    // multiply rows further; QueryFirstOrDefault keeps only the first, so route
                    // and recipient come from whichever row the database returns first.
                    var result = con.QueryFirstOrDefault<DocumentProformaDTO>(Query,
                           new { docId = documentDataRequest.dokspId, type = documentDataRequest.rodzaj });

                    return result;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Pobranie pozycji z tabeli dokument sp dla proformy
        /// </summary>
        /// <param name="documentTableDataRequest">Zapytanie o pozycje dokumentu dla proformy</param>
        /// <returns></returns>
        public List<T> GetDocumentTableData<T>(DocumentTableDataRequest documentTableDataRequest) 
        {
            // Stays null when the query throws; the catch then returns null as well.
            List<T> result =  null;
            try
            {
                var localQuery = Query1;
                var docStateFilter = string.Empty; 
                // Picks the status filter from the document kind: 'K' and 'T' read positions with
                // status 'K', any other kind reads status 'O'.
                if (documentTableDataRequest.rodzaj == 'K' || documentTableDataRequest.rodzaj == 'T')
                {
                    docStateFilter = Query1B;
                }
                else 
                {
                    docStateFilter = Query1C;
                }

                // The filter lands inside the join condition right after the document id test,
                // beside the fixed exclusion of status 'S'; for kind 'T' the text reads
                // "poz.doksp_id = :docId  and POZ.STATUS = 'K'  join MBIZ.S_STAWKA_VAT ...".
                localQuery += string.Format(Query1E, docStateFilter);

                // Appended last, so positions without a magazyn row for the article in the
                // position's own warehouse are dropped, and rows come ordered by prefix, then
                // index.
                localQuery += Query1G;
                
                using (var con = _conn.Open())
                {
                        DefaultTypeMap.MatchNamesWithUnderscores = true;
                        // Only :docId appears in the assembled SQL; the kind has already been used
                        // to choose the status filter.
                        result = con.Query<T>(localQuery, new { docId = documentTableDataRequest.dokspId, type = documentTableDataRequest.rodzaj }).ToList();
                 }


                foreach (T po in result) {
                    
                     // T must be DocumentProformaPositionDTO or a subtype; otherwise the as-cast
                     // yields null, the next line throws, and the catch turns that into a null
                     // result.
                     var pos = (object)po as DocumentProformaPositionDTO;
                     // Value calculations get the first day of the month of the warehouse document
                     // date: DataWZ 17 Mar 2021 becomes 1 Mar 2021.
                     DateTime dpw = new DateTime(pos.DataWZ.Year,pos.DataWZ.Month,1);
                     // The receipt flag picks the value object; both get the request's discount
                     // and issue date, the first character of the position's kind (Rodzaj must not
                     // be empty), quantity, VAT percent and mark, the month start and price, and
                     // the invoice variant takes a further false.
                     if(documentTableDataRequest.czyParagonowa)
                     {
                         pos.WartoscPozycja = new ClWartoscPozycjaParagonowa(documentTableDataRequest.skonto, pos.Rodzaj[0], documentTableDataRequest.dataWystawienia, pos.Ilosc, pos.ProcentVat, pos.OznaczenieVat, dpw, pos.Cena);
                     }
                     else
                     {
                         pos.WartoscPozycja = new ClWartoscPozycjaFakturowa(documentTableDataRequest.skonto, pos.Rodzaj[0], documentTableDataRequest.dataWystawienia, pos.Ilosc, pos.ProcentVat, pos.OznaczenieVat, dpw, pos.Cena, false);
                     }

                     // A non-empty changed name replaces the article name, so the print shows the
                     // edited wording.
                     if (!string.IsNullOrEmpty(pos.ZmienionaNazwa)) {
                        pos.Nazwa = pos.ZmienionaNazwa;
                     }
                }
                // DocumentProformaPositionDTO is a reference type, so the list returned holds the
                // objects updated in the loop.
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast or an empty kind, is traced and gives null
                // rather than a partial list.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            return null;
        }


        public object GetIssuer()
        {
            // Returns the first branch whose Centrala flag equals "T", or null when none has it.
            return new Queries().GetDataAboutBranch().FirstOrDefault((c) => c.Centrala == "T");
        }

        /// <summary>
        /// Pobranie dateji adnotacji dokumentu dla proformy
        /// </summary>
        /// <param name="documentAnnotationDataRequest"></param>
        /// <returns></returns>
        public object GetDocumentAnnotation(DocumentDataRequest documentAnnotationDataRequest, bool isDokMag=false)
        {
             // Links annotations to the document through adnotacja and takes their text from
             // s_adnotacja; the currency symbol is null for annotations without a currency, and
             // only dokspId from the request is used.
             string query = @"SELECT tekst, sw.symbol FROM
							adnotacja a JOIN s_adnotacja sa
							ON a.adn_id = sa.adn_id
							AND a.doksp_id = :dok_id
							LEFT OUTER JOIN s_waluta sw ON sa.nr_waluty = sw.nr_waluty";
            try
            {   
                using (var conn = _conn.Open())
                {
                    // Gives a list, empty when the document has no annotations; null is returned
                    // only after a traced exception.
                    var docAnnotationDto = conn.Query<DocumentAnnotationDTO>(query, new {
                                                                                          dok_id=documentAnnotationDataRequest.dokspId
                                                                                        }
                                                                             ).ToList();

                    return docAnnotationDto;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Pobranie numeru dokumentu WZ z bazy
        /// </summary>
        /// <param name="dataRequest"></param>
        /// <returns></returns>
        public IEnumerable<string> GetDocumentWZs(DocumentDataRequest dataRequest)
        {
            // Returns distinct warehouse document numbers reached through the document's
            // positions, but only when the sales document kind is '6'; for any other kind the list
            // is empty.
            string query = @"SELECT DISTINCT dm.numer
						FROM dokument_sp dsp, dokument_mag dm, pozycja p
						WHERE dsp.rodzaj = '6'
						AND dsp.doksp_id = p.doksp_id
						AND dm.dokmag_id = p.dokmag_id
						AND dsp.doksp_id = :dok_id";

            try
            {
                using (var conn = _conn.Open())
                {
                    // The single numer column maps straight to string.
                    var docWzDto = conn.Query< string >(query,new { dok_id=dataRequest.dokspId}).ToList();

                    return docWzDto;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            // Null signals a traced failure, as opposed to the empty list for no matches.
            return null;
        }

        public string ZwrocZadluzenie(int kontrId)
        {
            return string.Empty;
        }
    }
}
