using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text.RegularExpressions;


using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Extensions;

using Dapper;
using System.Linq;

using SelroTro.MotoDB.Dtos;
using SelroTro.Ogolne;
using SelroTro.MotoDB.Exceptions;

namespace SelroTro.MotoDB
{
   /// <summary>
   /// Klasa do obslugi polaczen z baza danych 
   /// do odczytu oraz zapisu danych dot. artykulow
   /// </summary>
    public partial class SVArtykul : SVDBManager
    {
        #region Zapytania
        /// <summary>
        /// Sets the photo location of every prefix in the :prefiksy list to :lokalizacja in
        /// S_PREFIKS.
        /// </summary>
        private const string DefZapiszWybranaSciezkeDoPrefiksow = @"UPDATE S_PREFIKS SET
					ZDJECIA_LOKALIZACJA = :lokalizacja 
				WHERE 
					Prefiks IN (:prefiksy) ";
        /// <summary>
        /// Resets the zdjecie flag to 'N' for every article whose prefix is in the :prefiksy list.
        /// </summary>
        private const string DefWyczyscParametrZdjecie = @"UPDATE artykul set zdjecie = 'N' WHERE prefiks in (:prefiksy)";
        /// <summary>
        /// The key is matched after every underscore is turned into a slash, so a value such as
        /// ABC_123 sets 'T' on the article whose prefiks_indeks is ABC/123.
        /// </summary>
        private const string DefAktualizujParametrZdjecie = @"UPDATE artykul set zdjecie = 'T' where prefiks_indeks = REPLACE(:prefiksIndeks,'_', '/')";
        /// <summary>
        /// Lists every prefix with its photo location, ordered by prefix.
        /// </summary>
        private const string DefZwocSciezkiZdjecDoPrefiksow = @"SELECT 
					PREFIKS, 
					ZDJECIA_LOKALIZACJA
				FROM 
					S_PREFIKS 
				ORDER BY 
					PREFIKS";
        #endregion

        /// <summary>
        /// Looks the article up by prefix-index on the caller's connection, which ZwrocArtykul
        /// leaves open for the caller to close.
        /// </summary>
        public DataRow ZwrocArtykulPrefiksIndeks(string prefiks_indeks, PgSqlConnection conn_source)
        {
            return this.ZwrocArtykul(prefiks_indeks, "", 0, conn_source);
        }

        /// <summary>
        /// Same lookup on a connection of its own, which ZwrocArtykul closes when it finishes.
        /// </summary>
        public DataRow ZwrocArtykulPrefiksIndeks(string prefiks_indeks)
        {
            return this.ZwrocArtykul(prefiks_indeks, "", 0, null);
        }

        /// <summary>
        /// Finds the first article whose barcode equals either the text as given or its
        /// NormalizeBarCode form, so a code stored in either spelling is found. Returns null both
        /// when nothing matches and when the query fails, and the failure is only logged.
        /// </summary>
        public SimpleArticleDto ZwrocArtykulKodKreskowy(string kod_kreskowy)
        {
            using(var conn = this.GetConnectionPostG())
            {
                try
                {
                    var query = @"select a.art_id as Id, a.nazwa as Name, a.prefiks_indeks as PrefixIndex from artykul a left join artykul_kodkreskowy akk on a.art_id = akk.art_id where akk.kod_kreskowy = :Original or akk.kod_kreskowy = :Normalized";

                    var result = conn.QueryFirstOrDefault<SimpleArticleDto>(query, new { Original = kod_kreskowy, Normalized = kod_kreskowy.NormalizeBarCode() });

                    return result;

                }
                catch(Exception ex)
                {
                    var log = new SVLog();

                    log.ZapiszBlad("ZwrocArtykulKodKreskowy", "Wystąpił błąd podczas próby odczytu artykułu po kodzie kreskowym", ex);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Looks an article up through df_artykul_mapowanie, matching the symbol together with the
        /// counterparty id. Returns the first match, or null when none is found or when the query
        /// fails and is logged.
        /// </summary>
        public SimpleArticleDto ZwrocArtykulNaPodstawieSymbolu(string symbol, int kontrID)
        {
            using(var conn = this.GetConnectionPostG())
            {
                try
                {
                    var query = @"select a.art_id as Id, a.nazwa as Name, a.prefiks_indeks as PrefixIndex from artykul a left join df_artykul_mapowanie dam on a.art_id = dam.art_id where dam.kontr_id = :KontrId and dam.symbol = :Symbol";

                    var result = conn.QueryFirstOrDefault<SimpleArticleDto>(query, new { Symbol = symbol, KontrId = kontrID });
                    return result;
                }
                catch(Exception ex)
                {
                    var log = new SVLog();

                    log.ZapiszBlad("ZwrocArtykulNaPodstawieSymbolu", "Wystąpił błąd podczas próby odczytu artykułu po symbolu", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Exact match on prefiks_indeks. Returns null when no article has it or when a logged
        /// failure occurs.
        /// </summary>
        public SimpleArticleDto ZwrocArtykulNaPodstawiePrefiksuIndeksu(string prefiks_index)
        {
            using (var conn = this.GetConnectionPostG())
            {
                try
                {
                    var query = @"select a.art_id as Id, a.nazwa as Name, a.prefiks_indeks as PrefixIndex from artykul a where a.prefiks_indeks = :PrefiksIndeks";

                    var result = conn.QueryFirstOrDefault<SimpleArticleDto>(query, new { PrefiksIndeks = prefiks_index });
                    return result;
                }
                catch (Exception ex)
                {
                    var log = new SVLog();

                    log.ZapiszBlad("ZwrocArtykulKodKreskowy", "Wystąpił błąd podczas próby odczytu artykułu po prefiksu_indeksu", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored location of each listed article in one warehouse. An empty id list
        /// returns an empty array without opening a connection. A warehouse with terminal handling
        /// active also gets an empty array, since the select runs only when
        /// CzyObslugaTerminalowaAktywna is false. Failures are logged and also yield an empty
        /// array, so callers can't tell them from no data.
        /// </summary>
        public ArticleLocationDto[] ZwrocLokalizacjeArtykulow(int[] artykuly_id, int nr_magazynu)
        {
            if (artykuly_id.Length == 0)
            {
                return new ArticleLocationDto[0];
            }

            using (var conn = this.GetConnectionPostG())
            {
                var storageMgr = new SVMagazyn();

                try
                {
                    if (!storageMgr.CzyObslugaTerminalowaAktywna(nr_magazynu, conn))
                    {
                        var query = "select art_id as ArticleId, lokalizacja as Location from magazyn where art_id in :Ids and nr_magazynu = :StorageId";

                        // The int array is bound to the IN list. With buffered: true, all rows are
                        // read before the connection is disposed.
                        return conn.Query<ArticleLocationDto>(query, new { Ids = artykuly_id, StorageId = nr_magazynu }, buffered: true).ToArray();
                    }
                }
                catch (Exception ex)
                {
                    var log = new SVLog();

                    log.ZapiszBlad("ZwrocLokalizacjeArtykulow", "Wystąpił błąd poczas próby odczytu lokalizacji artykułów", ex);
                }
            }

            return new ArticleLocationDto[0];
        }

        /// <summary>
        /// Ustawia wskazana lokalizacje wszystkim wskazanym artykułom na wskazanym magazynie
        /// </summary>
        public void UstawLokalizacjeArtykulow(string lokacja, int nr_magazynu, int[] artykuly_id)
        {
            // There is nothing to update for an empty list, so no connection is opened.
            if (artykuly_id.Length == 0)
            {
                return;
            }

            using (var conn = this.GetConnectionPostG())
            {
                var storageMgr = new SVMagazyn();

                // The terminal check runs before the transaction opens. A warehouse with terminal
                // handling is refused with a logged error and a NotSupportedException, and no row
                // is changed.
                if (storageMgr.CzyObslugaTerminalowaAktywna(nr_magazynu, conn))
                {
                    var log = new SVLog();

                    log.ZapiszBlad("UstawLokalizacjeArtykulow", $"Wskazany magazyn {nr_magazynu} ma włączoną obsługę terminali, nie można ustawić lokalizacji dla takiego magazynu!", null);

                    throw new NotSupportedException("Requested storage have enabled data terminals which is not supported.");
                }

                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        var query = "update magazyn set lokalizacja = :Location where art_id in :ArticleIds and nr_magazynu = :StorageId";

                        // One UPDATE covers all listed articles. On failure the commit is skipped,
                        // and the error is logged and rethrown to the caller.
                        conn.Execute(query, new { Location = lokacja, ArticleIds = artykuly_id, StorageId = nr_magazynu }, transaction);

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        var log = new SVLog();

                        log.ZapiszBlad("UstawLokalizacjeArtykulow", "Wystąpił błąd podczas próby przypisania lokalizacji artykułom", ex);

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns ART_ID of the article with the given prefix and index, both upper-cased before
        /// comparison, or -1 when no row matches. With several matches, the first row read wins.
        /// </summary>
        public int ZwrocArtykulIdMBIZ(string prefiks, string indeks)
        {
            using(PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(
                    @"SELECT 
					   ART_ID
					FROM 
					   ARTYKUL
					WHERE
						PREFIKS = :prefiks AND INDEKS = :indeks"
                    , polaczenie);
                cmd.Parameters.AddWithValue("prefiks", prefiks.ToUpper());
                cmd.Parameters.AddWithValue("indeks", indeks.ToUpper());
                PgSqlDataReader odczyt = cmd.ExecuteReader();
            
                if (!odczyt.Read()) return -1;
                else
                {
                    return odczyt.GetInt(0);
                }
            }
        }

        /// <summary>
        /// The decimal id is cast to int in ZwrocArtykul, so a value such as 12.9 loads article 12.
        /// </summary>
        public DataRow ZwrocArtykulId(decimal id_artykulu)
        {
            return this.ZwrocArtykul("", "", id_artykulu, null);
        }

        private DataRow ZwrocArtykul(string prefiks_indeks, string nr_cyvedor, decimal id_artykulu, PgSqlConnection conn_source)
        {
            // A connection passed in is borrowed and left open. Only a connection opened here is
            // closed in the finally block, whether the loader returns or throws.
            PgSqlConnection conn = conn_source ?? this.GetConnectionPostG();
            try
            {
                // Empty strings mean "not given": the prefix-index wins, then nr_cyvedor, and only
                // then the numeric id, which is cast to int.
                if(prefiks_indeks != "")
                {
                    return this.ZaladujArtykulPrefiksIndeks(prefiks_indeks, conn);
                }
                else if(nr_cyvedor != "")
                {
                    return this.ZaladujArtykulPrefiksIndeks(nr_cyvedor, conn);
                }
                else
                {
                    return this.ZaladujArtykulArtId((int) id_artykulu, conn);
                }
            }
            finally
            {
                if(conn_source == null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Reads one article by ART_ID with the listed columns and returns the first entry that
        /// ZbudujTablice builds from the reader. The connection is closed in finally even when
        /// reading throws.
        /// </summary>
        public string DajArtykul(decimal id_artykulu)
        {
            PgSqlConnection polaczenie = this.GetConnectionPostG();
            try
            {
                PgSqlCommand zapytanie = new PgSqlCommand(@"select ART_ID,
								  AKTYWNY                 ,
								  RODZAJ                  ,
								  PREFIKS                 ,
								  INDEKS                  ,
								  PREFIKS_INDEKS          ,
								  NR_ORYGINALU            ,
								  NR_CYVEDOR              ,
								  NAZWA                   ,
								  OPIS                    ,
								  PKWIU                   ,
								  PRODUCENT               ,
								  TARYFA_CELNA            ,
								  CENA_BAZOWA             ,
								  NR_WALUTY_BAZOWEJ       ,
								  NR_STAWKI_VAT           ,
								  NR_GRUPY_RABATOWEJ      ,
								  NR_JEDNOSTKI_MIARY      ,
								  ZAMOWIONA_ILOSC         ,
								  ILOSC_SPRZEDAZNA        ,
								  CENA_WLASNA_CC          ,
								  PODSTAWOWA_CENA_ZBYTU   ,
								  NR_WALUTY_ZBYTU         ,
								  ID_ZASTEPNIKA           ,
								  ID_DOSTAWCY_WIODACEGO   ,
								  NR_DOSTAWCY             ,
								  KAUCJA                  ,
								  ROTACJA                 ,
								  ILOSC_W_OPAKOWANIU_A      ,
								  ZAMOWIONA_ILOSC         ,
								  UWAGI                   ,
								  OFEROWANY                 ,
                                  REGENERACJA_ID
					  from artykul wheRe Art_ID=:ART_ID"
                , polaczenie);
                zapytanie.Parameters.AddWithValue("ART_ID", id_artykulu);
                PgSqlDataReader odczyt = zapytanie.ExecuteReader();

                return this.ZbudujTablice(odczyt)[0];
            }
            finally
            {
                polaczenie.Close();
            }
        }

        /// <summary>
        /// Resolves a barcode to an article id through the prefix and index that
        /// ZwrocPrefiksIndeksKodKreskowy returns joined by '|'. Text such as ABC|123 gives prefix
        /// ABC and index 123, while text with no '|' makes the second Split index throw
        /// IndexOutOfRangeException.
        /// </summary>
        public int ZwrocArtId(string kodKreskowy)
        {
            using (var pg = GetConnectionPostG())
            {
                var zawartoscKodu = ZwrocPrefiksIndeksKodKreskowy(kodKreskowy);
                var prefiks = zawartoscKodu.Split('|')[0];
                var indeks = zawartoscKodu.Split('|')[1];
 
                return ZwrocArtId(prefiks, indeks);
            }    
        }

        /// <summary>
        /// Each public ZwrocArtykul overload sets exactly one selector and passes -1 or an empty
        /// string for the others, so the private builder appends a single WHERE clause.
        /// </summary>
        public string ZwrocArtykul(int idArt, int kontrId, int waluta, bool zaladujCeny, int nrMag, bool zwrocStanMP)
        {
            return this.ZwrocArtykul(idArt, -1, kontrId, "", "", waluta, zaladujCeny, nrMag, zwrocStanMP);
        }

        public string ZwrocArtykul(string prefiks_indeks, int kontrId, int waluta, bool zaladujCeny, int nrMag, bool zwrocStanMP)
        {
            return this.ZwrocArtykul(-1, -1, kontrId, prefiks_indeks, "", waluta, zaladujCeny, nrMag, zwrocStanMP);
        }

        public string ZwrocArtykulRegenerowany(int idReg, int kontrId, int waluta, bool zaladujCeny, int nrMag, bool zwrocStanMP)
        {
            return this.ZwrocArtykul(-1, idReg, kontrId, "", "", waluta, zaladujCeny, nrMag, zwrocStanMP);
        }

        /// <summary>
        /// Loads the fields needed for a margin calculation. The warehouse test sits in the left
        /// join's ON clause, so an article with no stock row in nrMag is still returned with a null
        /// FIFO price. FirstOrDefault gives null when no article has that prefix-index.
        /// </summary>
        public ArticleForMarginDto ZwrocArtykulDlaMarzy(string prefiks_indeks, int nrMag)
        {
            try
            {
                var query = @"select a.art_id as articleId, a.cena_bazowa, a.nr_grupy_rabatowej as grupa_rabatowa, m.cena_zakupu_fifo
                from ARTYKUL a left outer join magazyn m on a.art_id = m.art_id and (m.nr_magazynu = :nrMag or m.nr_magazynu is null) ";
                query += "WHERE prefiks_indeks = :pref_ind ";

                ArticleForMarginDto result;
                using (var conn = SVDBManager.OpenConnection())
                {
                     result = conn.Query<ArticleForMarginDto>(query, new { nrMag = nrMag, pref_ind = prefiks_indeks}, buffered: true).FirstOrDefault();
                }
              
                return result;
            } catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the string row of one article, priced for a counterparty and currency. It loads
        /// the per-prefix price multipliers and the export and retail rates once, and picks the
        /// counterparty's negative-discount setting. A currency of 0 is replaced by the default
        /// currency. It then selects the article joined to its stock in nrMag and hands the first
        /// row to StworzWierszArtykulu; an empty string means no article matched.
        /// </summary>
        private string ZwrocArtykul(int idArt, int idReg, int kontrId, string prefiks_indeks, string nr_cyvedor, int waluta, bool zaladujCeny, int nrMag,  bool zwrocStanMP)
        {
            using(PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                SVCeny ceny = new SVCeny();
                SVKontrahent kontr = new SVKontrahent();
                SVKursyWalut SVKurVal = new SVKursyWalut();
                bool zwrocKomisowe = this.SprawdzCzyKomis(nrMag, polaczenie);
                // domyslna wartościa jest ujemny rabat, bez ograniczeń
                char ujemny_rabat = 'B';
                int waluta_domyslna = SVKurVal.ZwrocWaluteDomyslna();

                Dictionary<string, Decimal> Przeliczniki = ceny.ZwrocPrzelicznikiPrefiks(polaczenie);
                Dictionary<Decimal, Decimal> KursExportowy = ceny.ZwrocKursyExportoweDlaWalutySl(polaczenie);
                Dictionary<decimal, decimal> KursDetal = ceny.ZwrocKursyDetaliczneDlaWalutySl(polaczenie);

                if(kontrId > 0)
                {
                    // The counterparty's wyliczanie_ujemnego_rabatu must hold exactly one
                    // character, or Char.Parse throws. Counterparty ids of 0 or below keep the
                    // default 'B'.
                    ujemny_rabat = Char.Parse(kontr.ZaladujKontrahenta(kontrId).Rows[0]["wyliczanie_ujemnego_rabatu"].ToString());
                }
                if (waluta == 0)
                {
                    waluta = waluta_domyslna;
                } 

                PgSqlCommand zapytanie = new PgSqlCommand();
                zapytanie.Connection = polaczenie;
                // The left join keeps the warehouse test in ON, so articles with no stock row
                // there are still returned. The subquery sums the stock of alternative suppliers
                // and is NULL when the article has none.
                string poZapytaniu =  @"select " + this.kolumnyArtykul + "," + kolumnyMagazyn +
                @"
                , (select SUM(assap.stock) from alternative_suppliers_stock_and_prices assap where assap.art_id = a.art_id) AS stan_dost_alternatywnych
				from ARTYKUL a left outer join magazyn m on a.art_id = m.art_id and (m.nr_magazynu = :nrMag or m.nr_magazynu is null)
                ";
                if (idArt != -1)
                {
                    poZapytaniu += "WHERE a.art_id = :artid ";
                }
                if (idReg != -1)
                {
                    poZapytaniu += "WHERE a.regeneracja_id = :regid ";
                }
                if(prefiks_indeks != "")
                {
                    poZapytaniu += "WHERE prefiks_indeks = :pref_ind ";
                }
                if(nr_cyvedor != "")
                {
                    poZapytaniu += "WHERE nr_cyvedor = :nrmoto ";
                }
                zapytanie.CommandText = poZapytaniu;
                zapytanie.Parameters.AddWithValue("nrMag", nrMag);
                // Parameters are added under the same conditions that appended their WHERE
                // clauses, so each placeholder in the text gets a value.
                if (idArt != -1)
                {
                    zapytanie.Parameters.AddWithValue("artid", idArt);
                }
                if (idReg != -1)
                {
                    zapytanie.Parameters.AddWithValue("regid", idReg);
                }
                if (prefiks_indeks != "")
                {
                    zapytanie.Parameters.AddWithValue("pref_ind", prefiks_indeks);
                }
                if (nr_cyvedor != "")
                {
                    zapytanie.Parameters.AddWithValue("nrmoto", nr_cyvedor);
                }
                DataSet DS = new DataSet();
                PgSqlDataAdapter adapter = new PgSqlDataAdapter();
                adapter.SelectCommand = zapytanie;
                adapter.Fill(DS);

                String output = "";
                // Only the first returned row is turned into output.
                if (DS.Tables[0].Rows.Count > 0)
                {
                    output = this.StworzWierszArtykulu(kontrId, ujemny_rabat, KursExportowy, KursDetal, Przeliczniki, waluta, waluta_domyslna, zaladujCeny, nrMag, ceny, kontr, zwrocStanMP, zwrocKomisowe, DS.Tables[0].Rows[0], polaczenie);
                }
                return output;
            }
        }

        /// <summary>
        /// Returns one page of article rows for a warehouse, each rendered by StworzWierszArtykulu,
        /// using keyset paging. The page continues after the row whose sort value is wartosc_sortu
        /// and whose id is art_id, or before it when kierunek is false. Extra filters narrow by
        /// prefix, non-zero stock, newness, a starting value and one of several search modes.
        /// rozmiar caps the row count.
        /// </summary>
        public string[] ZwrocArtykuly(int art_id, 
            int kontrId, 
            char ujemny_rabat, 
            string sort, 
            string wartosc_sortu, 
            bool Tylko_aktywny, int rozmiar, 
            int waluta, 
            int waluta_domyslna, 
            int nrMag, 
            bool zaladujCeny, 
            Dictionary<string, Decimal> Przeliczniki, 
            Dictionary<Decimal, Decimal> KursExportowy, 
            Dictionary<Decimal, Decimal> KursDetal, 
            bool tylko_niezerowe, 
            bool zwrocStanMP, 
            string prefiks, 
            bool ostatnia, 
            string filtr, 
            bool kierunek, 
            string FTS_filtr, SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych tryb, 
            int? nowoscIleDniOdZalozenia)
        {
            using(PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                SVCeny ceny = new SVCeny(); 
                List<string> artykuly = new List<string>();
                SVKontrahent kontr= null;
                bool zwrocKomisowe = this.SprawdzCzyKomis(nrMag, polaczenie);
                PgSqlCommand zapytanie = new PgSqlCommand();
                zapytanie.Connection = polaczenie;
                String operatorRozny = "<";
                DataSet DS;

                // ograniczenia na artykuly
                if(kierunek)
                {
                    // Forward paging (kierunek true) takes rows after the anchor. With a filtr the
                    // comparison becomes >=, which keeps the anchor itself; for example, (sort,
                    // art_id) >= (:wartosc, 57) includes the row with id 57.
                    operatorRozny = ">";
                    if(filtr != "")
                    {
                        operatorRozny = ">=";
                    }
                } else
                {
                    // Backward paging mirrors this with < or <=.
                    operatorRozny = "<";
                    if(filtr != "")
                    {
                        operatorRozny = "<=";
                    }
                }   
                // sort is later concatenated into the SQL text, so it is checked to be a plain
                // identifier before any use.
                if (!CzyNazwaKolumnySortowania(sort))
                {
                    throw new ArgumentException("Invalid sort column name.", nameof(sort));
                }
                // The order-by clause is built before sort gets its table prefix or coalesce
                // wrapper, so it uses the bare column name the caller passed, with nullable columns
                // ordered through the same coalesce as the keyset comparison.
                string kolumnaSortu = (sort == "indeks_2" || sort == "nr_Oryginalu" || sort == "lokalizacja") ? (" coalesce(" + sort + ",' ') ") : sort;
                // Ties on the sort column are broken by a.art_id in the same direction. This
                // matches the (sort, art_id) tuple in the keyset condition, so no row is skipped
                // or repeated between pages.
                string orderBySort = (kierunek) ? (" order by " + kolumnaSortu + ", a.art_id ") : (" order by " + kolumnaSortu + " desc, a.art_id desc ");
                if (sort == "indeks_2" || sort == "nr_Oryginalu")
                {
                    sort = " coalesce(a." + sort + ",' ') ";
                }
                else if (sort == "lokalizacja")
                {
                    // Location lives on the stock row, hence the m. prefix; the other nullable
                    // sort columns come from the article.
                    sort = " coalesce(m." + sort + ",' ') ";
                }
                else
                {
                    sort = "a." + sort;
                }
                // Row-value comparison: paging forward by nazwa with wartosc_sortu 'Filter' and
                // art_id 57 keeps rows whose (a.nazwa, a.art_id) is greater than ('Filter', 57).
                // That means a later name, or the same name with a higher id. art_id is written
                // into the text as a number.
                String Ograniczenia = " and (" + sort + ", a.art_id) " + operatorRozny + " (:wartosc, " + art_id.ToString() + ") ";
                if (sort == "prefiks_indeks")
                {
                    Ograniczenia = " and a." + sort + operatorRozny + " :wartosc ";
                    orderBySort = " order by a." + sort;
                }
                if(!kierunek)
                {
                    Ograniczenia = " and (" + sort + ", a.art_id) " + operatorRozny + " (:wartosc, " + art_id.ToString() + ") ";
                    if (sort == "prefiks_indeks")
                    {
                        Ograniczenia = " and " + sort + operatorRozny + " :wartosc ";
                        orderBySort = " order by " + sort + " desc ";
                    }

                }
                // For the last page the keyset condition is dropped, so the query takes rozmiar
                // rows in the chosen order. :wartosc is then not bound, since its binding below
                // depends on Ograniczenia being non-empty.
                if(ostatnia)
                {
                    Ograniczenia = "";
                }
                String prefiksFilter = " and prefiks = :pref ";
                if(prefiks == "")
                {
                    prefiksFilter = "";
                }
                string filtrZero = "";
                if(tylko_niezerowe)
                {
                    // Keeps only stock rows whose total exceeds stan_wz plus reservations.
                    filtrZero = " and (m.stan_calkowity > m.stan_wz + m.stan_rezerwacji) ";
                }
                
                string sqlIleDniOdZalozenia = string.Empty;

                if(nowoscIleDniOdZalozenia.HasValue)
                {
                    // The day count is written into the SQL as a number. For example, 30 keeps
                    // articles created after the date 30 days before today.
                    sqlIleDniOdZalozenia = $" and a.data_zalozenia > (current_date - {nowoscIleDniOdZalozenia})";
                }

                String filtrThere = "";
                if(filtr != "")
                {
                    // Uses the prefixed or coalesce-wrapped sort expression built above.
                    filtrThere = " and " + sort + " >= :filtr ";
                }
                String fullTextFilter = "";
                string fts_where = "";
                string filtr_oem_org = "";
                string filtr_oem = "";
                string filtr_indeks = "";
                string filtr_kod_kreskowy = "";
                string filtr_despatch = "";
                string filtr_tecdoc = "";
                
                // Each sub-query returns the art_id values whose number column matches :fts with
                // LIKE. This first one covers nr_oryginalu, skipping empty values, plus
                // artykul_numer entries of rodzaj 0.
                filtr_oem_org = "select art_id from artykul where upper(nr_oryginalu) like :fts and nr_oryginalu<> ''\r\n                                union all\r\n                                    select art_id from artykul_numer where rodzaj = 0 and upper(numer) like :fts";
                filtr_despatch = "select art_id from artykul_numer where rodzaj = 1 and upper(numer) like :fts";
                filtr_oem = "select art_id from artykul_numer where rodzaj = 2 and upper(numer) like :fts";
                filtr_indeks = "select art_id from artykul where upper(indeks) like :fts";

                // A barcode filter that contains any letter is matched against typ concatenated
                // with kod_kreskowy; otherwise it is matched against kod_kreskowy alone.
                if(Regex.IsMatch(FTS_filtr, "[a-zA-Z]+"))
                {
                    filtr_kod_kreskowy = "SELECT art_id from artykul_kodkreskowy where upper(typ || kod_kreskowy) like :fts";
                }
                else
                {
                    filtr_kod_kreskowy = "SELECT art_id from artykul_kodkreskowy where upper(kod_kreskowy) like :fts";
                }

                filtr_tecdoc = "select art_id from artykul where upper(tecdoc_nr) like :fts";

                switch(tryb)
                {
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.FTS:
                        // In FTS mode the search text is upper-cased and spaces become %, so
                        // 'brake pad' becomes BRAKE%PAD. Once wrapped in % when bound, it matches
                        // both words in that order, with anything between, across prefix, index,
                        // name and the upper-cased description.
                        FTS_filtr = FTS_filtr.ToUpper().Replace(" ", "%");
                        fullTextFilter = " and (prefiks||' '||indeks||' '||nazwa||' '||upper(coalesce(opis,''))) like :fts_pelny ";
                        break;
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.OEM_ORG:
                        // The remaining modes restrict art_id to a single sub-query. Their :fts
                        // value is bound unchanged, so LIKE matches exactly unless the text
                        // carries its own wildcards.
                        fts_where = "and a.art_id in ( " + filtr_oem_org + " )";
                        break;
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.Despatch:
                        fts_where = "and a.art_id in ( " + filtr_despatch + " )";
                        break;
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.OEM:
                        fts_where = "and a.art_id in ( " + filtr_oem + " )";
                        break;
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.KodKreskowy:
                        fts_where = "and a.art_id in ( " + filtr_kod_kreskowy + " )";
                        break;
                    case SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych.TecDoc:
                        fts_where = "and a.art_id in ( " + filtr_tecdoc + " )";
                        break;
                    // The enum's zero value adds no search filter.
                    case default(SelroTro.Ogolne.Abstractions.Articles.TrybFiltrowaniaDanych):
                        break;
                    default:
                        // Any other mode searches all six sources at once through UNION ALL.
                        fts_where = @"               
						    and a.art_id in (						              
								" + filtr_oem_org + @"
							union all
								" + filtr_despatch + @"
							union all
                                " + filtr_oem + @"
                            union all
								" + filtr_kod_kreskowy + @"
							union all
								" + filtr_indeks + @"
                            union all
								" + filtr_tecdoc + @")";
                        break;
                }
                // The inner select is wrapped as a, so the outer ORDER BY and LIMIT use bare
                // column names. The comma join on a.art_id=m.art_id drops articles that have no
                // stock row in nrMag, unlike the single-article query.
                String poZapytaniu = "SELECT * FROM (\r\n" + "\t\t\t\t\t\t\tselect " + this.kolumnyMagazyn + "," + this.kolumnyArtykul + @"
                            , (select SUM(assap.stock) from alternative_suppliers_stock_and_prices assap where assap.art_id = a.art_id) AS stan_dost_alternatywnych
							from magazyn m, artykul a
									WHERE a.aktywny <> :aktywny and a.art_id=m.art_id and m.nr_magazynu=:nrMag " 
									+ prefiksFilter + Ograniczenia + fullTextFilter + filtrThere + fts_where 
									+ filtrZero + sqlIleDniOdZalozenia + ") a " +
									orderBySort + 
									" limit " + rozmiar.ToString();  
                                    
                PgSqlDataAdapter adapter = new PgSqlDataAdapter();
                // With Tylko_aktywny, the condition aktywny <> 'N' drops articles flagged 'N'.
                // Otherwise only rows whose aktywny is a single space are excluded, so 'N' rows
                // are included.
                if(Tylko_aktywny)
                {
                    zapytanie.Parameters.AddWithValue("aktywny", "N");
                }
                else
                {
                    zapytanie.Parameters.AddWithValue("aktywny", " ");
                }
                zapytanie.Parameters.AddWithValue("nrMag", nrMag);
                if(prefiks != "")
                {
                    zapytanie.Parameters.AddWithValue("pref", prefiks);
                }
                if(filtr != "")
                {
                    zapytanie.Parameters.AddWithValue("filtr", filtr);

                }
                // Each parameter is bound only when its fragment appears in the text.
                if(Ograniczenia != "")
                {
                    zapytanie.Parameters.AddWithValue("wartosc", wartosc_sortu);
                }
                if(fts_where != "")
                {
                    zapytanie.Parameters.AddWithValue("fts", FTS_filtr);
                }
                if(fullTextFilter != "")
                {
                    // The FTS text is wrapped in % on both sides, which makes the match a
                    // substring search.
                    zapytanie.Parameters.AddWithValue("fts_pelny", "%" + FTS_filtr + "%");
                }
                zapytanie.CommandText = poZapytaniu;
                DS = new DataSet();
                adapter.SelectCommand = zapytanie;
                adapter.Fill(DS);

	
                // A row that fails to render is logged and skipped, so the page can hold fewer
                // than rozmiar entries.
                foreach(DataRow wykonanie in DS.Tables[0].Rows)
                {
                    try
                    {
                        String doDodania = this.StworzWierszArtykulu(kontrId, ujemny_rabat, KursExportowy, KursDetal, Przeliczniki, waluta, waluta_domyslna, zaladujCeny, nrMag, ceny, kontr, zwrocStanMP, zwrocKomisowe, wykonanie, polaczenie);
                        if(kierunek)
                        {
                            artykuly.Add(doDodania);
                        }
                        else
                        {
                            // Backward pages are read in descending order, and inserting each row
                            // at the front hands them back in ascending order.
                            artykuly.Insert(0, doDodania);
                        }
                    }
                    catch(Exception ex)
                    {
                        var log = new SVLog();

                        log.ZapiszBlad("ZwrocArtykuly", "", ex);
                    }        
                }
           
                return artykuly.ToArray();
            }

            
        }

        /// <summary>
        /// Accepts only a letter or underscore followed by letters, digits or underscores. For
        /// example, 'nazwa' passes, while 'nazwa desc', an empty string and null all fail.
        /// </summary>
        private static bool CzyNazwaKolumnySortowania(string nazwa)
        {
            return nazwa != null && Regex.IsMatch(nazwa, @"^[A-Za-z_][A-Za-z0-9_]*$");
        }
        #region PriorytetyDostaw
        /// <summary>
        /// QuerySingle throws when no article, or more than one, has that id. A NULL regeneracja_id
        /// comes back as null.
        /// </summary>
        public static int? ZwrocArtykulRegenerowanyId(int sourceArticleId)
        {
            var query = "SELECT regeneracja_id FROM artykul WHERE art_id = :sourceArticleId";

            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.QuerySingle<int?>(query, new { sourceArticleId = sourceArticleId });
            }
        }

        //Boolean ze skanieminarzedzia nbazie czy jest zadeklarowane ze istnieje zamiennik
        public bool CzyArtykulMaZamiennikiPriorytetowe(int art_id)
        {
            using(PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                PgSqlCommand zapytanie = new PgSqlCommand();
                zapytanie.Connection = polaczenie;
                // Counts articles flagged priorytet_sprzedazy = 'T' among three groups: the
                // replacements ZAMIENNIK lists for this article, the articles that list it with
                // typ 2, and other articles sharing one of its original numbers (nr_oryginalu or
                // artykul_numer of rodzaj 0). Placeholder numbers such as '-' or '*' are ignored.
                string poZapytaniu = @"select count(*) from artykul where art_id in (select zam_id as art_id from ZAMIENNIK where art_id = :aid
							union all
					  select art_id from ZAMIENNIK where zam_id = :aid and typ = 2
							union all
					  select distinct art_id from ARTYKUL_NUMER where art_id<> :aid and numer not in ('', '-',' ','*','_','#') and numer in 
											(select nr_oryginalu from ARTYKUL where  art_id = :aid
														union all
											select NUMER from artykul_numer an where rodzaj = 0 and art_id = :aid)
							union all
					  select art_id from ARTYKUL where art_id<> :aid and nr_oryginalu not in ('', '-',' ','*','_','#') and nr_oryginalu in 
											(select nr_oryginalu from ARTYKUL where art_id = :aid
														union all
											select NUMER from artykul_numer an where rodzaj = 0 and art_id = :aid)) and priorytet_sprzedazy = 'T'";

                zapytanie.CommandText = poZapytaniu;
                zapytanie.Parameters.AddWithValue("aid", art_id);
                // count(*) comes back as a 64-bit value, hence the cast to long; any positive
                // count means true.
                return (long) (zapytanie.ExecuteScalar()) > 0;
            }
        }
        #endregion 

        /// <summary>FIFO purchase price of the article in the warehouse (0 when it has no stock row there).</summary>
        internal decimal ZwrocCeneFifoArt(int art_id, int nr_magazynu, PgSqlConnection conn)
        {
            var cmd = new PgSqlCommand("select cena_zakupu_fifo from magazyn where art_id = :aid and nr_magazynu = :nrm", conn);
            cmd.Parameters.AddWithValue("aid", art_id);
            cmd.Parameters.AddWithValue("nrm", nr_magazynu);
            object cena = cmd.ExecuteScalar();
            // ExecuteScalar gives null when no stock row exists and DBNull when the price column
            // is empty; both map to 0.
            return cena == null || cena == DBNull.Value ? 0 : Convert.ToDecimal(cena);
        }

        /// <summary>Consignment stock of the article in the warehouse: what is left on its consignment receipts ('(').</summary>
        public decimal OdczytajStanPzW(int nr_magazynu, int art_id, PgSqlConnection conn)
        {
            var cmd = new PgSqlCommand("select coalesce(sum(p.ilosc_na_stanie), 0) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.rodzaj = '(' and d.nr_magazynu = :nrm and p.art_id = :aid", conn);
            cmd.Parameters.AddWithValue("nrm", nr_magazynu);
            cmd.Parameters.AddWithValue("aid", art_id);
            // coalesce turns a sum over no rows into 0, so the conversion always gets a number.
            return Convert.ToDecimal(cmd.ExecuteScalar());
        }
    }
}
