/*
 * Reads an article price list or offer, plus web-service log entries, from a PostgreSQL database,
 * using connections obtained from the base manager. The price-list method loads active, offered
 * articles together with their stock in warehouse 1. It converts each net price and deposit into
 * the contractor's currency using exchange rates loaded once per call, then passes the built
 * offers to CLBazaCennikOferta.ToArrayCennikOferta to produce the returned string array. Failures
 * on single rows are collected as messages next to the formatter's own errors instead of aborting
 * the whole list. Currency lookup and log reading are separate single-query helpers, and each
 * opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Exchange.Rates;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.MotoCls.MCOnlineCennik;
using System.Configuration;

namespace SelroTro.MotoDB
{
    public class SVMCOnlineCennik : SVDBManager
    {

        /// <summary>
        /// The members are backed by the character codes 'W' and 'R', which are stored as their
        /// integer values.
        /// </summary>
        private enum Rodzaj { ZAPIS = 'W', ODCZYT = 'R' };

        /// <summary>
        /// The initial 501 is replaced in the constructor, because int.TryParse writes its out
        /// argument even when parsing fails.
        /// </summary>
        private int batchSize = 501;

        public SVMCOnlineCennik()
        {
            // If the batchSize setting is missing or is not an integer, TryParse leaves the field
            // at 0 rather than at 501.
            int.TryParse(ConfigurationManager.AppSettings.Get("batchSize"), out batchSize);
        }

        /// <summary>
        /// Maps a currency number from the contractor side (NR_WALUTY_ORG) to the local NR_WALUTY
        /// and its symbol.
        /// </summary>
        public int ZwrocNrWaluty(int nrWaluryKontrMp, out string symbol)
        {
            symbol = string.Empty;
            // The value -1 together with an empty symbol is what callers receive when no S_WALUTA
            // row matches.
            int nrWaluty = -1;
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                PgSqlCommand cmdWaluta = new PgSqlCommand("select NR_WALUTY,SYMBOL from S_WALUTA where NR_WALUTY_ORG =:nr_waluty_org", conn);
                cmdWaluta.Parameters.AddWithValue("nr_waluty_org", nrWaluryKontrMp);
                using (PgSqlDataReader dr = cmdWaluta.ExecuteReader())
                {
                    // Only the first matching row is read, so if several rows share NR_WALUTY_ORG,
                    // the database's row order decides which one is returned.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        nrWaluty = DBExtensions.GetInt(dr, dr.GetOrdinal("NR_WALUTY"));
                        symbol = dr.GetString(dr.GetOrdinal("symbol"));
                    }

                }
                return nrWaluty;
            }
        }

        /// <summary>
        /// Returns one string record per offered article, with prices expressed in
        /// contractorCurrencyId, whose symbol is walutaKontr. Row errors and formatter errors come
        /// back through listaBledowArr. On any unhandled failure, both the return value and
        /// listaBledowArr are null.
        /// </summary>
        public string[] ZwrocCennikOferte(int contractorCurrencyId, string walutaKontr, bool czyCennik, out string[] listaBledowArr)
        {
            try
            {
                List<string> listaBledow = new List<string>();
                using (PgSqlConnection conn = this.GetConnectionPostG())
                {
                    // The left joins keep articles that have no replacement or regeneration
                    // article; in those cases the deposit and replacement columns come back NULL.
                    // The inner joins drop any article that lacks a warehouse-1 stock row, a VAT
                    // rate, a unit or a currency.
                    PgSqlCommand cmdCennikOferta = new PgSqlCommand(@"select a.prefiks, 
								a.INDEKS,
								a.NR_CYVEDOR,
								a.NAZWA,
								a.OPIS,
								a.PODSTAWOWA_CENA_ZBYTU,
								m.STAN_CALKOWITY stan,
								v.procent_vat STAWKA_VAT,
								a.nr_oryginalu nroe,
								a.ilosc_sprzedazna,
								j.oznaczenie JEDNOSTKA_MIARY,
								areg.PODSTAWOWA_CENA_ZBYTU KAUCJA_NETTO,
								w.symbol waluta,
								A.NR_WALUTY_ZBYTU nr_waluta_zbytu,
								AREG.NR_WALUTY_ZBYTU nr_waluta_zbytu_reg,
								a.NIEZWRACALNY,
								aZast.nr_cyvedor nr_cyvedor_zastepnika
								from 
								artykul a left outer join artykul aZast on a.ID_ZASTEPNIKA = aZast.art_Id
													left outer join	ARTYKUL areg on A.REGENERACJA_ID = Areg.art_ID,
								magazyn m,
								s_stawka_vat v,
								s_jednostka_miary j,
								s_waluta w
								where a.ART_ID=m.ART_ID 
								and v.NR_STAWKI_VAT=a.nr_stawki_vat 
								and j.nr_jednostki_miary=a.nr_jednostki_miary
								and w.nr_waluty=a.nr_waluty_zbytu
								and a.aktywny='T' and a.oferowany='T' 
								and A.RODZAJ = 'T'
								and m.nr_magazynu=1", conn);
                    List<CLBazaCennikOferta> collBazaCennikOferta = new List<CLBazaCennikOferta>();
                    using (PgSqlDataReader dr = cmdCennikOferta.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            int prefiks = dr.GetOrdinal("prefiks");
                            int indeks = dr.GetOrdinal("indeks");
                            int numerMn = dr.GetOrdinal("NR_CYVEDOR");
                            int nazwa = dr.GetOrdinal("NAZWA");
                            int opis = dr.GetOrdinal("OPIS");
                            int cenaN = dr.GetOrdinal("PODSTAWOWA_CENA_ZBYTU");
                            int stan = dr.GetOrdinal("stan");
                            int vat = dr.GetOrdinal("STAWKA_VAT");
                            int nroe = dr.GetOrdinal("nroe");
                            int ilSpr = dr.GetOrdinal("ilosc_sprzedazna");
                            int jedMiary = dr.GetOrdinal("JEDNOSTKA_MIARY");
                            int kaucja = dr.GetOrdinal("KAUCJA_NETTO");
                            int waluta = dr.GetOrdinal("waluta");
                            int nr_waluty = dr.GetOrdinal("nr_waluta_zbytu");
                            int nr_waluty_reg = dr.GetOrdinal("nr_waluta_zbytu_reg");
                            int indexOfNo = dr.GetOrdinal("NIEZWRACALNY");
                            int indexOfZast = dr.GetOrdinal("nr_cyvedor_zastepnika");

                            //Odczyt kursow walut
                            SVKursyWalut svKW = new SVKursyWalut();
                            // Rates are loaded only when the query returned rows, and they reuse
                            // the connection that the open reader holds.
                            SVCeny svC = new SVCeny();
                            var exchangeRates = new ExchangeRates(
                                                new ProductPrefixRates(svC.ZwrocPrzelicznikiPrefiks(conn)),
                                                new ExportExchangeRates(svC.ZwrocKursyExportoweDlaWalutySl(conn)),
                                                new RetailExchangeRates(svC.ZwrocKursyDetaliczneDlaWalutySl(conn)),
                                                svKW.ZwrocWaluteDomyslna());
                            while (dr.Read())
                            {
                                string prefiksString = string.Empty;
                                string indeksString = string.Empty;
                                try
                                {
                                prefiksString = dr.GetString(prefiks);
                                indeksString = dr.GetString(indeks);
                                string nrCyvedor = dr.GetValue(numerMn).ToString();
                                string nazwaString = dr.GetValue(nazwa).ToString();
                                string opisString = dr.GetValue(opis).ToString();
                                decimal cenaNDecimal = dr.GetDecimal(cenaN);
                                int stanInt = DBExtensions.GetInt(dr, stan);
                                decimal vatDecimal = dr.GetDecimal(vat);
                                string nroeString = dr.GetValue(nroe).ToString();
                                decimal ilSprDecimal = dr.GetDecimal(ilSpr);
                                string jedMiaryString = dr.GetString(jedMiary);

                                // A deposit exists only when a regeneration article is joined.
                                // Without one, the deposit stays 0 and its currency stays -1,
                                // which later skips conversion.
                                decimal kaucjaDecimal = new decimal();
                                int nr_waluty_reg_int = -1;
                                if (!dr.IsDBNull(kaucja))
                                {
                                    kaucjaDecimal = dr.GetDecimal(kaucja);
                                    nr_waluty_reg_int = DBExtensions.GetInt(dr, nr_waluty_reg);

                                }
                                var walutaString = dr.GetValue(waluta).ToString();
                                int nr_waluty_int = DBExtensions.GetInt(dr, nr_waluty);
                                // Example: with contractor currency 2 and article currency 1, the
                                // net price is converted and the symbol becomes walutaKontr. When
                                // both are 2, the stored price and the article's own symbol are
                                // kept.
                                if (contractorCurrencyId != nr_waluty_int)
                                {
                                    cenaNDecimal = RetailPrice.From(new ArticleExchangeParams(nr_waluty_int, cenaNDecimal, prefiksString),
                                                      exchangeRates,
                                                      contractorCurrencyId).ValueInPLN;
                                    walutaString = walutaKontr;
                                }
                                // The deposit is converted on its own, using the regeneration
                                // article's currency, which can differ from the main article's
                                // currency.
                                if (nr_waluty_reg_int != -1 && nr_waluty_reg_int != contractorCurrencyId) kaucjaDecimal = RetailPrice.From(new ArticleExchangeParams(nr_waluty_reg_int, kaucjaDecimal, prefiksString),
                                                     exchangeRates,
                                                     contractorCurrencyId).ValueInPLN;
                                // A NULL non-returnable flag defaults to "N".
                                string indexOfNoString = "N";
                                if (!dr.IsDBNull(indexOfNo))
                                {
                                    indexOfNoString = dr.GetString(indexOfNo);
                                }
                                // When there is no replacement article, GetValue returns DBNull,
                                // and its ToString gives an empty string.
                                string indexOfZastString = dr.GetValue(indexOfZast).ToString();

                                // A row that throws while it is read or its offer is built is skipped. It is
                                // recorded as "prefix index: message", and the remaining rows are
                                // still processed.
                                    CLOferta cLOferta = new CLOferta();
                                    cLOferta.Prefiks = prefiksString;
                                    cLOferta.Indeks = indeksString;
                                    cLOferta.NrCyveDor = nrCyvedor;
                                    cLOferta.Nazwa = nazwaString;
                                    cLOferta.Opis = opisString;
                                    cLOferta.CenaNetto = cenaNDecimal;
                                    cLOferta.Stan = stanInt;
                                    cLOferta.StawkaVat = vatDecimal;
                                    cLOferta.NrOE = nroeString;
                                    cLOferta.IloscSprzedazna = ilSprDecimal;
                                    cLOferta.JednMiary = jedMiaryString;
                                    cLOferta.Kaucja = kaucjaDecimal;
                                    cLOferta.Waluta = walutaString;
                                    cLOferta.czyNiezwracalny = indexOfNoString;
                                    cLOferta.NR_CYVEDOR_ZASTEPNIKA = indexOfZastString;
                                    collBazaCennikOferta.Add(cLOferta);
                                }
                                catch (Exception e)
                                {
                                    listaBledow.Add(prefiksString + " " + indeksString + ": " + e.Message);
                                }
                            }

                        }

                    }
                        
                    


                    // The formatter decides the record layout from czyCennik and reports its own
                    // errors through listaBledowArr.
                    string[] arrayRecords = CLBazaCennikOferta.ToArrayCennikOferta(collBazaCennikOferta, czyCennik,
                                                                                  out listaBledowArr);
                    //Dodanie bledow towarow sprawdzanych oddzielnie do standardowych otrzymanych z funkcji ToArrayCennikOferta
                    if (listaBledow.Count > 0)
                    {
                        // Row-level errors come first, followed by the formatter's errors. When no
                        // row failed, the formatter's array is returned unchanged.
                        listaBledow.AddRange(listaBledowArr);
                        listaBledowArr = listaBledow.ToArray();
                    }
                    return arrayRecords;
                }
            }
            catch (Exception e)
            {
                // The failure is logged under the method name before both outputs are set to null.
                SVLog svL = new SVLog();
                svL.ZapiszBlad("ZwrocCennikOferte", string.Empty, e);
                listaBledowArr = null;
                return null;
            }
        }

        /// <summary>
        /// Returns the newest ws_log entry, the one with the highest op_id, for the given
        /// contractor and method, as eight fields separated by "|". Returns an empty string when
        /// there is no entry.
        /// </summary>
        public string OdczytajLogDlaPB(int kontr_id, string metoda)
        {
            string r = "";
            using (PgSqlConnection connection = GetConnectionPostG())
            {
                // The ORDER BY with "limit 1" means only the latest operation is read.
                PgSqlCommand cmd = new PgSqlCommand(@"select * from ws_log where kontr_id = :kontrid and metoda = :metoda order by op_id desc limit 1", connection);
                cmd.Parameters.AddWithValue("kontrid", kontr_id);
                cmd.Parameters.AddWithValue("metoda", metoda);

                try
                {
                    PgSqlDataReader dr = cmd.ExecuteReader();

                    if (dr.HasRows && dr.Read())
                    {
                        // Field order: op_id, kontr_id, ip, nr_przekierowanego, guid, data,
                        // metoda, serwer. NULL columns become empty segments, so an entry with no
                        // ip reads like "15|7||...".
                        r = dr["op_id"] + "|" + dr["kontr_id"] + "|" + dr["ip"]?.ToString() + "|" + dr["nr_przekierowanego"] + "|" + dr["guid"] + "|" + dr["data"] + "|" + dr["metoda"] + "|" + dr["serwer"];

                    }

                    return r;
                }
                catch (Exception e)
                {
                    // The error is logged under the name "ZapiszPytanieWsLog2" and then rethrown,
                    // so callers still see the exception.
                    SVLog dl = new SVLog();
                    dl.ZapiszBlad("ZapiszPytanieWsLog2", "", e);
                    throw;
                }
            }
        }
    }
}
