/*
 * Builds report data from PostgreSQL for order, stocktaking, sales, GTU-code and purchase reports,
 * and returns it either as arrays of pipe-separated strings or as DataTables and DataSets. Most
 * methods follow one pattern: open a connection from GetConnectionPostG, add optional SQL
 * fragments with matching named parameters, then read rows with a reader or fill them with an
 * adapter. ZakupyIndeksPrefix works differently: it is an in-memory accumulator that takes
 * purchase lines through DodajWartosc and later turns them into one DataTable with
 * DajDaneDoRaportu. Two methods hand their work to query handlers over a connection from
 * OpenConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Reports.WarehouseStocks;
using SelroTro.Ogolne.Enums;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Queries.Handlers;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;

namespace SelroTro.MotoDB
{
	public partial class SVRaport:SVDBManager
    {
        /// <summary>
        /// Returns one pipe-separated string per logged web-service answer in the date range,
        /// optionally for one contractor; on any exception it logs the error and returns null
        /// rather than an empty array, so callers must check for both.
        /// </summary>
        public string[] RaportZamowieniaInternetowe(DateTime dataOd, DateTime dataDo, int? kontrId)
        {
            try
            {
                List<string> wynik = new List<string>();
                using (PgSqlConnection p = GetConnectionPostG())
                {
                    // The fragment ends in "AND " so that it joins the fixed conditions after {0};
                    // with no contractor the placeholder becomes empty and the WHERE starts with
                    // k.kontr_id=k.kontr_id.
                    string kontrWhere = !kontrId.HasValue ? string.Empty : "  k.kontr_id = :kontrId AND ";
                    PgSqlCommand q = new PgSqlCommand(string.Format(@"select
                     k.skrot, k.kontr_id, w.metoda, w.data, wp.pytanie nrCyveDor, wp.odpowiedz, wp.poz_id
                 FROM
                     kontrahent k JOIN ws_log w ON k.kontr_id = w.kontr_id AND w.metoda IN ('ZwrocStanCenyPH','ZwrocStanCeny', 'ZwrocStanCenyPHFilie','ZamowTowaryPH') and date(w.data) >= :dataod and date(w.data) < :datado
                     JOIN ws_log_pozycje wp ON w.op_id = wp.op_id
                 where               
                     {0}
                     k.kontr_id=k.kontr_id and wp.odpowiedz is not null", kontrWhere), p);
                    q.Parameters.AddWithValue("dataod", ZwrocDatePolnoc(dataOd));
                    // The upper bound is the day after dataDo and is compared with "<", so a range
                    // from day D to day D+2 returns rows from D, D+1 and D+2.
                    q.Parameters.AddWithValue("datado", ZwrocDatePolnoc(dataDo.AddDays(1)));
                    if (kontrId.HasValue)
                    {
                        q.Parameters.AddWithValue("kontrId", kontrId);
                    }
                    using (PgSqlDataReader r = q.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            object[] wiersz = new object[7];
                            r.GetValues(wiersz);
                            // The answer text may contain '|', which is the field separator of the
                            // output, so it is turned into ';' to keep every line at exactly seven
                            // fields.
                            wiersz[5] = wiersz[5].ToString().Replace("|", ";");
                            // Seven fields per row, in the SELECT order:
                            // skrot|kontr_id|metoda|data|nrCyveDor|odpowiedz|poz_id.
                            wynik.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", wiersz));
                        }
                    }
                }
                return wynik.ToArray();
            }
            catch (Exception e)
            {
                var log = new SVLog();
                log.ZapiszBlad("RaportZamowieniaInternetowe", "", e);
                return null;
            }
        }

        /// <summary>
        /// Builds the order report from the DefRaportZamowien base query plus optional fragments;
        /// int.MinValue for iKontrId or iUtworzylId means "no filter" and an empty or null prefix
        /// means no prefix filter. Unlike RaportZamowieniaInternetowe it has no catch, so database
        /// errors reach the caller.
        /// </summary>
        public string[] RaportZamowien(DateTime iDataOd, DateTime iDataDo, string iPrefiks, bool iZamowieniaNieZrealizowane, int iKontrId, int iUtworzylId)
        {
			List<string> wynik=new List<string>();
			string zapytanie = DefRaportZamowien;
            using (PgSqlConnection connection=GetConnectionPostG())
            {
                PgSqlCommand cmd = connection.CreateCommand();
                // Each fragment is appended together with its own parameter, so a parameter exists
                // only when its placeholder is in the SQL text.
                if (!string.IsNullOrEmpty(iPrefiks))
                {
                	zapytanie += DefRaportZamowienPrefiks;
                    cmd.Parameters.AddWithValue("prefiks", iPrefiks);
                }
                if (iKontrId != int.MinValue)
                {
                	zapytanie += DefRaportZamowienDostawca;
                    cmd.Parameters.AddWithValue("kontr_id", iKontrId);
                }
                if (iUtworzylId != int.MinValue)
                {
                	zapytanie += DefRaportZamowienTworzacy;
                  cmd.Parameters.AddWithValue("uzytId", iUtworzylId);
                }
                // Exactly one of the two status fragments is always appended, after the optional
                // filters, so the final SQL text ends with it.
                if (!iZamowieniaNieZrealizowane)
                {
                	zapytanie += DefRaportZamowienZamowieniaZrealizowane;
                }
                else
                {
                	zapytanie += DefRaportZamowienZamowieniaNieZrealizowane;
                }
                cmd.CommandText = zapytanie;
                cmd.Parameters.AddWithValue("dataOd", ZwrocDatePolnoc( iDataOd));
                // The day after iDataDo is passed so that the whole of iDataDo falls inside the
                // range.
                cmd.Parameters.AddWithValue("dataDo", ZwrocDatePolnoc(iDataDo).AddDays(1));
                
                using(PgSqlDataReader odr=cmd.ExecuteReader())
                {
                    while(odr.Read())
                    {
                        // The query is expected to return eleven columns; each is formatted into
                        // one pipe-separated line in column order.
                        object[] row = new object[11];
                        odr.GetValues(row);
                        wynik.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}", row));
                    }
                }

            }
            return wynik.ToArray();
        }

        internal partial class ZakupyIndeksPrefix: Dictionary<string, ZakupyIndeksPrefix.DaneWaluta>
        {
            /// <summary>
            /// Table returned by DajDaneDoRaportu; fixed columns are created in the constructor and
            /// one decimal column per currency symbol is added by DodajWartosc on first use.
            /// </summary>
            DataTable daneDoRaportu=new DataTable("ZakupyIndeksPrefiks");
            /// <summary>
            /// Grand totals over every added line, independent of the row grouping: quantity, stock
            /// quantity, value per currency, and value per supplier per currency.
            /// </summary>
            decimal iloscSumaryczna = 0;
            decimal iloscSumarycznaStanu = 0;
            Dictionary<string, decimal> wartoscSumaryczna = new Dictionary<string, decimal>();
            Dictionary<string, Dictionary<string, decimal>> wartoscSumarycznaDostawcy = new Dictionary<string, Dictionary<string, decimal>>();

            /// <summary>Values of one report row by currency symbol, with the row's article and document data.</summary>
            public class DaneWaluta : Dictionary<string, WartoscWaluty>
            {
                /// <summary>
                /// Descriptive data taken from the first line that created the entry; later lines
                /// with the same key only add to the sums and never change these.
                /// </summary>
                public string nazwa, NumerPz, NumerFaDost, Dostawca;
                public decimal ilosc, IloscNastanie;
                /// <summary>
                /// Set only on rows that collect "Zd" documents when pokazFaDost is on; maps each
                /// document number to its own sums so the parent row can be broken down.
                /// </summary>
                public Dictionary<string, DaneWaluta> daneWRozbiciuNaZd;

                /// <summary>
                /// Adds one line to the sums: the value in its own currency and in PLN go to that
                /// currency's entry, while quantities are summed across all currencies.
                /// </summary>
                public void Dodaj(string symbolWaluty, decimal netto, decimal nettoPln, decimal iIlosc, decimal iIloscStanu)
                {
                    if (!TryGetValue(symbolWaluty, out var w))
                        this[symbolWaluty] = w = new WartoscWaluty();
                    w.wartoscNetto += netto;
                    w.wartoscNettoPln += nettoPln;
                    ilosc += iIlosc;
                    IloscNastanie += iIloscStanu;
                }
            }

            public class WartoscWaluty
            {
                public decimal wartoscNetto, wartoscNettoPln;
            }

            /// <summary>
            /// Adds one purchase line. Lines of one article (and, when shown, of one document) are
            /// summed into one row; with pokazFaDost the "Zd" documents of an article are summed into
            /// its row and also listed below it one by one. Each currency gets its own column.
            /// </summary>
            public void DodajWartosc(string prefiks, string indeks, string nazwa, string symbolWaluty, decimal wartoscWWalucie, decimal ilosc,
                decimal wartoscPln, bool sumaPln, string numerDok, string numerFaDost, bool pokazFaDost, string dostawca, decimal iloscNaStanie)
            {
                // A currency seen for the first time gets a column defaulting to 0, so rows
                // without that currency show 0 instead of DBNull; a "PLN" symbol reuses the PLN
                // column created in the constructor.
                if (!daneDoRaportu.Columns.Contains(symbolWaluty))
                    daneDoRaportu.Columns.Add(symbolWaluty, typeof(decimal)).DefaultValue = 0m;
                bool zd = pokazFaDost && numerDok.StartsWith("Zd");
                // With pokazFaDost and a "Zd" number, the key is "prefiks|indeks||", so all Zd
                // lines of one article share one row; otherwise it is
                // "prefiks|indeks|numerDok|numerFaDost", e.g. "A|123|PZ/5|F9", giving one row per
                // article, document and supplier invoice. DajDaneDoRaportu splits this key on '|',
                // so prefix and index must not contain that character.
                string klucz = prefiks + "|" + indeks + (zd ? "||" : "|" + numerDok + "|" + numerFaDost);
                if (!TryGetValue(klucz, out var dane))
                    this[klucz] = dane = new DaneWaluta { nazwa = nazwa, NumerPz = zd ? "" : numerDok, NumerFaDost = zd ? "" : numerFaDost, Dostawca = dostawca };
                dane.Dodaj(symbolWaluty, wartoscWWalucie, wartoscPln, ilosc, iloscNaStanie);
                // Besides the shared article row, a Zd line is also summed under its own document
                // number, e.g. Zd/1 with 2 pieces and Zd/2 with 3 give a parent quantity of 5 and
                // two child entries of 2 and 3.
                if (zd)
                {
                    if (dane.daneWRozbiciuNaZd == null)
                        dane.daneWRozbiciuNaZd = new Dictionary<string, DaneWaluta>();
                    if (!dane.daneWRozbiciuNaZd.TryGetValue(numerDok, out var daneZd))
                        dane.daneWRozbiciuNaZd[numerDok] = daneZd = new DaneWaluta { nazwa = nazwa, NumerPz = numerDok, NumerFaDost = numerFaDost, Dostawca = dostawca };
                    daneZd.Dodaj(symbolWaluty, wartoscWWalucie, wartoscPln, ilosc, iloscNaStanie);
                }
                iloscSumaryczna += ilosc;
                iloscSumarycznaStanu += iloscNaStanie;
                // TryGetValue leaves suma at 0 when the currency is new, so the first value is
                // stored as 0 + value.
                wartoscSumaryczna.TryGetValue(symbolWaluty, out var suma);
                wartoscSumaryczna[symbolWaluty] = suma + wartoscWWalucie;
                if (!wartoscSumarycznaDostawcy.TryGetValue(dostawca, out var sumyDostawcy))
                    wartoscSumarycznaDostawcy[dostawca] = sumyDostawcy = new Dictionary<string, decimal>();
                sumyDostawcy.TryGetValue(symbolWaluty, out suma);
                sumyDostawcy[symbolWaluty] = suma + wartoscWWalucie;
            }

            /// <summary>
            /// Creates the fixed columns in this order: Prefiks, Indeks, Ilosc, PLN, Dostawca, and,
            /// only when iSumaPln is true, SumaWPLN; DajDaneDoRaportu with sumawPln set needs that
            /// last column, so both flags must agree.
            /// </summary>
            public ZakupyIndeksPrefix(bool iTylkoPodsumowanie, bool iSumaPln)
            {
                daneDoRaportu.Columns.Add("Prefiks", typeof(string)).Caption = "Prefiks";
                daneDoRaportu.Columns.Add("Indeks", typeof(string)).Caption = "Indeks";
                daneDoRaportu.Columns.Add("Ilosc", typeof(decimal)).Caption = "Ilość";

                DataColumn plnColumn = daneDoRaportu.Columns.Add("PLN", typeof(decimal));
                plnColumn.DefaultValue = 0;
                plnColumn.Caption = "Wartość netto PLN";

                daneDoRaportu.Columns.Add("Dostawca", typeof(string)).Caption = "Dostawca";

                if (!iSumaPln)
                {
                    return;
                }
                DataColumn sumaPlnColumn = daneDoRaportu.Columns.Add("SumaWPLN", typeof(decimal));
                sumaPlnColumn.DefaultValue = 0;
                sumaPlnColumn.Caption = "Suma wartości netto PLN";
            }

            /// <summary>
            /// Turns the collected entries into rows of daneDoRaportu; call it once after all
            /// DodajWartosc calls, since each call appends rows for every entry to the same table
            /// and, with pokazFaDost, adds the Numer, Nr_FAKT_DOSTAWCY and Ilosc_na_stanie columns
            /// again.
            /// </summary>
            public DataTable DajDaneDoRaportu(bool iTylkoPodsumowanie, bool sumawPln, bool pokazFaDost)
            {
                if (!daneDoRaportu.Columns.Contains("Nazwa"))
                {
                    daneDoRaportu.Columns.Add("Nazwa", typeof(string)).Caption = "Nazwa";
                }

                if (pokazFaDost)
                {
                    daneDoRaportu.Columns.Add("Numer", typeof(string)).Caption = "Numer dok.";
                    daneDoRaportu.Columns.Add("Nr_FAKT_DOSTAWCY", typeof(string)).Caption = "Numer faktury dostawcy";
                    daneDoRaportu.Columns.Add("Ilosc_na_stanie", typeof(decimal)).Caption = "Ilość na stanie";
                }
                foreach (KeyValuePair<string, DaneWaluta> pair in this)
                {
                    DataRow wierszDoDodania = daneDoRaportu.NewRow();
                    // The row is attached before being filled, so every column not set below keeps
                    // its default value, e.g. 0 in currency columns.
                    daneDoRaportu.Rows.Add(wierszDoDodania);
                    string[] klucz = pair.Key.Split('|');
                    string prefiks = klucz[0];
                    string indeks = klucz[1];
                    string nazwa = pair.Value.nazwa;
                    decimal ilosc = pair.Value.ilosc;
                    decimal iloscStanu = pair.Value.IloscNastanie;
                    string numerDok = pair.Value.NumerPz;
                    string numerFaktury = pair.Value.NumerFaDost;

                    wierszDoDodania["Prefiks"] = prefiks;
                    wierszDoDodania["Indeks"] = indeks;
                    wierszDoDodania["Ilosc"] = ilosc;
                    wierszDoDodania["Nazwa"] = nazwa;
                    wierszDoDodania["Dostawca"] = pair.Value.Dostawca;

                    if (pokazFaDost)
                    {
                        wierszDoDodania["Numer"] = numerDok;
                        wierszDoDodania["NR_FAKT_DOSTAWCY"] = numerFaktury;
                        wierszDoDodania["Ilosc_na_stanie"] = iloscStanu;
                    }

                    foreach (var waluta in pair.Value)
                    {
                        string w = waluta.Key;
                        decimal netto = waluta.Value.wartoscNetto;
                        wierszDoDodania[w] = netto;
                        // SumaWPLN starts from its default 0 and collects the PLN value of every
                        // currency on the row, e.g. 100 from EUR lines plus 50 from PLN lines
                        // gives 150.
                        if (sumawPln)
                        {
                            wierszDoDodania["SumaWPLN"] = (decimal) wierszDoDodania["SumaWPLN"] + waluta.Value.wartoscNettoPln;
                        }
                    }

                    // Child rows follow their parent row and set only quantities, document number
                    // and values; prefix, index and name stay empty so they read as a breakdown of
                    // the row above.
                    if (pokazFaDost && pair.Value.daneWRozbiciuNaZd != null)
                    {
                        foreach (KeyValuePair<string, DaneWaluta> pairZd in pair.Value.daneWRozbiciuNaZd)
                        {
                            wierszDoDodania = daneDoRaportu.NewRow();
                            daneDoRaportu.Rows.Add(wierszDoDodania);
                            wierszDoDodania["Ilosc_na_stanie"] = pairZd.Value.IloscNastanie;
                            wierszDoDodania["Ilosc"] = pairZd.Value.ilosc;

                            wierszDoDodania["Numer"] = pairZd.Value.NumerPz;

                            foreach (var waluta in pairZd.Value)
                            {
                                string w = waluta.Key;
                                decimal netto = waluta.Value.wartoscNetto;
                                wierszDoDodania[w] = netto;
                                if (sumawPln)
                                {
                                    wierszDoDodania["SumaWPLN"] = (decimal)wierszDoDodania["SumaWPLN"] + waluta.Value.wartoscNettoPln;
                                }
                            }
                        }
                    }
                }
                if (sumawPln)
                {
                    // Moves SumaWPLN to sit directly before Nazwa: with Prefiks, Indeks, Ilosc,
                    // PLN, Dostawca, SumaWPLN, EUR, Nazwa at positions 0 to 7, SetOrdinal(6) takes
                    // SumaWPLN out of position 5, which shifts EUR to 5 and Nazwa to 6, and
                    // inserts it at 6, pushing Nazwa to 7.
                    daneDoRaportu.Columns["SumaWPLN"].SetOrdinal(daneDoRaportu.Columns["Nazwa"].Ordinal - 1);
                }
                return daneDoRaportu;
            }
        }

		/// <summary>
		/// Stocktaking base query; each value column is the unit price times the matching quantity
		/// rounded to two decimals, and "where 1=1" lets every optional condition begin with "and".
		/// </summary>
		private const string DefRaportRemanent = @"select PREFIKS, 
									INDEKS, 
									nazwa, 
									cena_jednostkowa, 
									ilosc_faktyczna, 
									round(cena_jednostkowa*ilosc_faktyczna,2) as wartosc_faktyczna, 
									ilosc_ksiegowa,  
									round(ilosc_ksiegowa*cena_jednostkowa,2) as wartosc_ksiegowa, 
									ILOSC_PLUS, 
									round(ilosc_plus*cena_jednostkowa,2) as wartosc_plus,
									ILOSC_MINUS,
									round(ilosc_minus*cena_jednostkowa,2) as wartosc_minus,
									cena_plus,
									cena_minus

									from rem_stany_po r where 1=1 ";
		/// <summary>
		/// filtr picks one condition: 0 shortages, 1 surpluses, 2 either, 3 non-zero counted
		/// quantity, 4 non-zero book quantity; any other value adds no condition. An empty prefiks
		/// means all prefixes.
		/// </summary>
		public string[] RaportRemanent(int filtr, string prefiks)
		{
			using(var conn = GetConnectionPostG())
			{
				string cond = "";
				if(filtr==0) cond=" and ilosc_minus>0 ";
				if(filtr==1) cond=" and ilosc_plus>0 ";
				if(filtr==2) cond=" and (ilosc_plus>0 or ilosc_minus>0) ";
				if(filtr==3) cond=" and ilosc_faktyczna <> 0 ";
				if(filtr==4) cond=" and ilosc_ksiegowa <> 0 ";
				string pref="";
				if(prefiks!="") pref=" and prefiks=:pref ";
				var cmd=new PgSqlCommand(DefRaportRemanent+cond+pref ,conn);
				if(prefiks!="") cmd.Parameters.AddWithValue("pref", prefiks);
				// The reader is not in a using block; it is closed explicitly after the loop,
				// before the connection is disposed.
				var odr=cmd.ExecuteReader();
				List<string> wynik=new List<string>();
				while(odr.Read())
				{
					wynik.Add(ZbudujWierszODR(odr));
				}
				odr.Close();
				return wynik.ToArray();
			}
		}

        /// <summary>
        /// Lists only documents of kind 'F' with their currency and a PLN net value rounded to two
        /// decimals, newest document id first; both date bounds are inclusive because the column is
        /// cut to its date.
        /// </summary>
        private const string DefRaportDokumentyXpertisSelect = @"select numer,kontr_skrot,DS.DATA_WYSTAWIENIA, DS.NETTO,  SW.SYMBOL waluta, round(ds.netto * kurs,2) netto_pln, numerxpertis  
					from dokument_sp ds, s_waluta sw 
					where DS.NR_WALUTY = sw.nr_waluty 
						and rodzaj = 'F'
						and date(DS.DATA_WYSTAWIENIA) >= :dataOd
						and date(DS.DATA_WYSTAWIENIA) <= :dataDo
							order by doksp_id desc";
        /// <summary>
        /// The dates are passed unchanged; the query compares them with date(...) of the issue
        /// date, so both ends of the range count as whole days.
        /// </summary>
        public DataSet RaportDokumentyXpertis(DateTime dataOd, DateTime dataDo)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(DefRaportDokumentyXpertisSelect, conn);
                cmd.Parameters.AddWithValue("dataOd", dataOd);
                cmd.Parameters.AddWithValue("dataDo", dataDo);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }
		

		/// <summary>
		/// Returns stock of warehouse 1 for one prefix with zone and rack, plus empty nowa_strefa
		/// and nowy_regal columns; optional stock and zone filters and the sort order fill
		/// placeholders {0}, {1} and {2} in that order.
		/// </summary>
		public DataTable RaportStrefyRegalyMagazyn(string prefiks, bool tylkoAktywne, bool tylkoNiezerowe, string[] listaStref)
		{
			var tStrefyRegaly=new DataTable("StrefyRegaly");
			var zapytanie=@"select prefiks, indeks, nazwa, strefa, lokalizacja_strefa as regal, stan_calkowity, stan_wz, stan_rezerwacji, M.STAN_DOSTAWY,'' nowa_strefa, '' nowy_regal
                                    from magazyn m , artykul a 
                                    where m.art_id = a.art_id
                                    and nr_magazynu = 1
                                    and prefiks = :pref
                                    and aktywny <> :akt
                                        {0}{1}{2}";

			var stanyZero="";
			if(tylkoNiezerowe)
			{
				stanyZero=" and stan_calkowity > 0";
			}

			var strefy="";
			// An empty list adds no zone filter, so all zones are returned; the list itself must
			// not be null because its Length is read here.
			if(listaStref.Length>0)
			{
				StringBuilder sb=new StringBuilder();
				sb.Append(" and strefa in (");
				for(int i=0;i<listaStref.Length;i++)
				{
					// Each zone gets its own placeholder and the trailing comma is removed
					// afterwards, so two zones give " and strefa in (:strefa0,:strefa1)"; the loop
					// below binds values by the same indices.
					sb.Append(":strefa"+i+",");
				}
				sb.Remove(sb.Length-1,1);
				sb.Append(')');
				strefy = sb.ToString();
			}

			var sort=" order by prefiks, indeks";

			zapytanie=string.Format(zapytanie, stanyZero, strefy, sort);

			using(var connection=GetConnectionPostG())
			{
				using (var cmd=new PgSqlCommand(zapytanie, connection))
				{
                    cmd.Parameters.AddWithValue("pref",prefiks);
                    // With tylkoAktywne the condition becomes aktywny <> 'N', dropping inactive
                    // articles; otherwise it compares with a space.
                    cmd.Parameters.AddWithValue("akt",tylkoAktywne?'N':' ');
					for(int i=0;i<listaStref.Length;i++)
					{
						cmd.Parameters.AddWithValue("strefa"+i, listaStref[i]);
					}
					var da=new PgSqlDataAdapter(cmd);
					da.Fill(tStrefyRegaly);
				}
			}
			return tStrefyRegaly;
		}
		
		
		/// <summary>
		/// Returns sale-marked positions from sales documents of kinds F and G and from warehouse
		/// documents of kinds W, X and O in the date range; a kontr_id of zero or less means all
		/// contractors.
		/// </summary>
		public DataTable RaportWyprzedazy(int kontr_id, DateTime data_od, DateTime data_do)
		{
			using(var conn=GetConnectionPostG())
			{
				string koniond="";
				if(kontr_id>0)
				{
					// The contractor condition is appended to both halves of the UNION ALL, so
					// both sources are filtered the same way.
					koniond=" and d.kontr_id="+kontr_id.ToString();
				}

				var cmd=new PgSqlCommand(
					@"select d.kontr_skrot, d.numer, a.prefiks, a.indeks, p.cena, p.ilosc, p.cena_bez_wyp, sw.symbol
										from dokument_sp d, pozycja p, artykul a, s_waluta sw 
											where p.art_id=a.art_id and d.doksp_id=p.doksp_id and p.wyprzedaz_poz='T' and d.rodzaj in ('F','G') and d.nr_waluty=sw.nr_waluty and
											d.data_wystawienia >= :dataod and d.data_wystawienia < :datado "+koniond+
						@" union all select d.kontr_skrot, d.numer, a.prefiks, a.indeks, p.cena, p.ilosc, p.cena_bez_wyp, sw.symbol
										from dokument_mag d, pozycja p, artykul a, s_waluta sw  
											where p.art_id=a.art_id and d.dokmag_id=p.dokmag_id and p.wyprzedaz_poz='T' and d.rodzaj in ('W','X', 'O') and d.nr_waluty=sw.nr_waluty and
											d.data_wystawienia >= :dataod and d.data_wystawienia < :datado and p.doksp_id is null "+koniond, conn);
				cmd.Parameters.AddWithValue("dataod", ZwrocDatePolnoc(data_od));
				// Midnight after data_do, an exclusive bound, so the whole last day is covered.
				cmd.Parameters.AddWithValue("datado", ZwrocDatePolnoc(data_do.AddDays(1)));
				var da=new PgSqlDataAdapter(cmd);
				var dtWyn=new DataSet();
				da.Fill(dtWyn);
				return dtWyn.Tables[0];
			}
		}
		

		/// <summary>
		/// Lists barcode errors recorded during stocktaking as nine pipe-separated fields; the
		/// inner join keeps only entries with a matching user, while the outer join to artykul
		/// leaves prefix, index and name empty when no article matches.
		/// </summary>
		public string[] ZwrocRemanentBledneKodyKreskowe()
		{
			List<string> wynik = new List<string>();
			using (var conn=GetConnectionPostG())
			{
				using(var cmd=new PgSqlCommand(@"SELECT 
                  r.blad_id, r.art_id, r.kodkreskowy, p.nazwisko_imie, r.data, r.powodbledu, a.prefiks, a.indeks, a.nazwa  
                FROM 
                  remanent_blednekody r JOIN uzytkownik p ON 
                    r.uzyt_id = p.uzyt_id 
                  left outer JOIN artykul a ON 
                    a.art_id = r.art_id
                ", conn))
				{
					using(var odr = cmd.ExecuteReader())
					{
						while(odr.Read())
						{
							object[] row = new object[9];
							odr.GetValues(row);
							wynik.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}",row));
						}
					}
				}
			}
			return wynik.ToArray();
		}
		
		/// <summary>
		/// Lists deleted, unlinked positions in the date range; the query selects twelve columns
		/// but the row array holds eleven, so GetValues copies only the first eleven and uzyt_id
		/// does not reach the output.
		/// </summary>
		public string[] ZwrocSkasowaneOdpietePozycjeWzd(DateTime dataOd, DateTime dataDo)
		{
			List<String> rozwiazanie = new List<string>();
			using (var conn=GetConnectionPostG())
			{
				using(var cmd=new PgSqlCommand(@"SELECT 
                    k.skrot, a.prefiks, a.indeks, ps.ilosc, uz.nazwisko_imie as uzyt_utw, u.nazwisko_imie as uzyt_skas, ps.data_skasowania, ps.numer_wzd, ps.numer_zd, ps.numer_pz, ps.uwagi, ps.uzyt_id 
                FROM 
                    poz_skasowane_wzd_zd ps JOIN artykul a ON 
                        a.art_id = ps.art_id
                    JOIN uzytkownik u ON u.uzyt_id = ps.uzyt_id_skasowal
                    JOIN kontrahent k ON k.kontr_id = ps.kontr_id
					JOIN uzytkownik uz on uz.uzyt_id = ps.uzyt_id
                WHERE   
                    data_skasowania > :dataSkasowaniaOd and data_skasowania < :dataSkasowaniaDo", conn))
				{
					cmd.Parameters.AddWithValue("dataSkasowaniaOd", dataOd.Date);
					// The upper bound is midnight after dataDo, so deletions during the whole last
					// day are included.
					cmd.Parameters.AddWithValue("dataSkasowaniaDo", dataDo.AddDays(1).Date);
					using(var odr = cmd.ExecuteReader())
					{
						while(odr.Read())
						{
							object[] row = new object[11];
							odr.GetValues(row);
							rozwiazanie.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}", row));
						}
					}
				}
			}
			
			return rozwiazanie.ToArray();
		}

        /// <summary>
        /// Lists positions of issued documents of one kind with their GTU codes; kind 'P' reads
        /// dokument_mag keyed by dokmag_id, every other kind reads dokument_sp keyed by doksp_id.
        /// </summary>
        public DataTable RaportKodyGTUNaDokumentach(DateTime dataOd, DateTime dataDo, char rodzajDok)
        {
            var nazwaTab = "dokument_sp";
            var nazwaPK = "doksp_id";
            if(rodzajDok=='P') {
               nazwaTab = "dokument_mag";
               nazwaPK = "dokmag_id";
            }

            using (var conn = GetConnectionPostG())
            {
                // Placeholders {1}, {2} and {3} all receive the key column, used both for the GTU
                // join and for the position join; the outer join keeps documents with no GTU code
                // once, with a null code.
                var cmdSql = string.Format(@"with tab as (select poz.poz_id, d.numer, a.prefiks, a.indeks, a.nazwa, d.data_wystawienia,  gtd.kod, d.netto, d.vat , a.kod_gtu, a.znacznik_gtu 
										from {0} d 
                                        left outer join gtu_dokument gtd on d.{1} = gtd.dok_id 
                                        join pozycja poz on poz.{2} = d.{3} 
                                        join artykul a on poz.art_id = a.art_id 
                                        where d.rodzaj = :rodzajDok and d.status = 'W' and (gtd.rodzaj = :rodzajDok or gtd.rodzaj is null)
											  and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo"
                                      ,nazwaTab,nazwaPK,nazwaPK,nazwaPK);

                // For invoices, a second part adds positions of the linked document named by
                // id_powiazanego, showing the number as "invoice(linked number)" and the linked
                // document's net and VAT; UNION, unlike UNION ALL, removes identical rows.
                if (rodzajDok == 'F')
                {
                    cmdSql += @" union  select poz.poz_id, d.numer || '('|| dpg.numer||')' as numer, a.prefiks, a.indeks, a.nazwa, d.data_wystawienia,  gtd.kod, dpg.netto, dpg.vat , a.kod_gtu, a.znacznik_gtu 
										from mbiz.dokument_sp d
										left outer join mbiz.gtu_dokument gtd on d.doksp_id = gtd.dok_id
										join pozycja poz on poz.doksp_id = d.id_powiazanego
										join mbiz.dokument_sp dpg on d.id_powiazanego = dpg.doksp_id
										join artykul a on poz.art_id = a.art_id
										where d.rodzaj = 'F' and d.status = 'W' and(gtd.rodzaj = 'F' or gtd.rodzaj is null)
								and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo ";
                }

                // Both parts are wrapped in the "tab" CTE opened above so the combined result can
                // be sorted by issue date.
                cmdSql += " ) select * from tab order by tab.data_wystawienia ";
                var cmd = new PgSqlCommand(cmdSql, conn);
                cmd.Parameters.AddWithValue("rodzajDok", rodzajDok.ToString());
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                // Both bounds are compared with date(...) and "<=", so both days are included in
                // full.
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                var da = new PgSqlDataAdapter(cmd);
                var ds = new DataSet();
                da.Fill(ds);
                return ds.Tables[0];
            }

        }

        /// <summary>
        /// The handler runs inside the using block and returns an array, so its work is finished
        /// before the connection is disposed.
        /// </summary>
        public DocumentsWzByRouteQueryResultItem[] ZwrocDokumentyWzWgTras(DocumentsWzByRoutesQuery query)
        {
            using (var connection = OpenConnection())
            {
                var dataProvider = new DocumentsWzByRouteQueryHandler(connection);
                return dataProvider.Handle(query);
            }
        }

        /// <summary>
        /// Builds the stock report handler over a repository and a report factory sharing this
        /// connection, which is disposed once Handle returns.
        /// </summary>
        public string[] GenerateStockReport(DepotStockReportQuery query)
        {
            using (var connection = OpenConnection())
            {
                var dataProvider =
                    new DepotStockReportQueryHandler(new DepotStockReportRepository(connection,new StockReportFactory()));
                return dataProvider.Handle(query);
            }
        }
		
		/// <summary>
		/// Returns active articles filtered by GTU code, GTU marker and MPP flag, optionally only
		/// those with free stock; each condition is a SQL fragment joined into one query.
		/// </summary>
		public DataTable GetGtuMppArticles(ArticleGtuMppFilter filters, List<MotoCls.GTUKod> gtuCodes, bool mpp, bool hasGtu, bool articlesWithMoreThanZeroQuantity)
		{
			string mppT = mpp ? "T" : "N";
			// Each code gets its own placeholder, so two codes give ":gtu0,:gtu1" and the IN list
			// " and a.kod_gtu in (:gtu0,:gtu1)".
			string gtuCodesJoined = string.Join(",", gtuCodes.Select((a, i) => ":gtu" + i).ToArray());

			string gtuSql = gtuCodes.Count == 0 ? " and (a.kod_gtu isnull or a.kod_gtu = '')" : " and a.kod_gtu in ("+ gtuCodesJoined + ")";
			string mppSql = filters == ArticleGtuMppFilter.None ? string.Empty : " and a.mpp = :mppT";
			string hasGtuSql = hasGtu ? " and a.znacznik_gtu = 'N'" : string.Empty;

			// With no codes and hasGtu off, both the code and the marker must be empty, which
			// narrows the result to articles with no GTU data at all.
			if (!hasGtu && gtuCodes.Count == 0)
			{
				hasGtuSql = " and(a.znacznik_gtu isnull or a.znacznik_gtu = '')";
			}

			gtuSql += hasGtuSql;

			// MppOnly drops every GTU and marker condition, leaving only the MPP flag filter.
			if (filters == ArticleGtuMppFilter.MppOnly)
			{
				gtuSql = string.Empty;
			}

				using (var conn = GetConnectionPostG())
			{
				var cmd = new PgSqlCommand(@"select a.prefiks, a.indeks, a.nazwa, a.kod_gtu, a.znacznik_gtu, a.mpp 
						  from artykul a " +
						  (articlesWithMoreThanZeroQuantity ? @"join mbiz.magazyn m on m.art_id = a.art_id "
						  : string.Empty) +

						  @"where a.aktywny = 'T' " + gtuSql + " " + mppSql + " " +

						  (articlesWithMoreThanZeroQuantity ? 
						  @"group by a.art_id having(sum(m.stan_calkowity) > sum(m.stan_wz) + sum(m.stan_rezerwacji)) "
						  : string.Empty) +
							
						  @"order by a.prefiks, a.indeks",conn);

				if (filters != ArticleGtuMppFilter.None)
				{
					cmd.Parameters.AddWithValue("mppT", mppT);
				}

				// GTU parameters are bound only when their placeholders are still in the SQL,
				// which is not the case after MppOnly or with an empty code list; a null code is
				// bound as an empty string.
				if (gtuSql.Contains(":gtu"))
				{
					for (int i = 0; i < gtuCodes.Count; i++)
					{
						cmd.Parameters.AddWithValue("gtu" + i, gtuCodes[i].kod ?? string.Empty);
					}
				}

				var da = new PgSqlDataAdapter(cmd);
				var ds = new DataSet();
				da.Fill(ds);

				return ds.Tables[0];
			}
		}
		
		/// <summary>
		/// Returns the MotoProfit history rows of one contractor whose start date is on or after
		/// dateFrom, ordered by end date, with every column of the table.
		/// </summary>
		public DataTable GetContractorMotoProfitHistory(int kontr_id, DateTime dateFrom)
		{
			using (var conn = GetConnectionPostG())
			{
				var cmd = new PgSqlCommand(@"select * from kontrahent_motoprofit_historia where kontr_id=:kid and data_od>=:ddo order by data_do", conn);
				cmd.Parameters.AddWithValue("kid", kontr_id);
				cmd.Parameters.AddWithValue("ddo", dateFrom);
				var da = new PgSqlDataAdapter(cmd);
				var ds = new DataSet();
				da.Fill(ds);

				return ds.Tables[0];
			}
		}

		/// <summary>
		/// Same as GetContractorMotoProfitHistory but for all contractors, so rows of different
		/// contractors are mixed and ordered only by end date.
		/// </summary>
		public DataTable GetAllContractorsMotoProfitHistory(DateTime dateFrom)
		{
			using (var conn = GetConnectionPostG())
			{
				var cmd = new PgSqlCommand(@"select * from kontrahent_motoprofit_historia where data_od>=:ddo order by data_do", conn);
				cmd.Parameters.AddWithValue("ddo", dateFrom);
				var da = new PgSqlDataAdapter(cmd);
				var ds = new DataSet();
				da.Fill(ds);

				return ds.Tables[0];
			}
		}
    }
}
