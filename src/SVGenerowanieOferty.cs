/*
 * Builds pipe-delimited text rows for offer exports: prices with stock, per-branch stock tables,
 * customer and contract prices, full article data with substitutes, discount groups, substitute
 * pairs and a retail exchange-rate line. Public methods that take a currency symbol first resolve
 * it to a currency number through DajNumerWaluty, and return null or an empty string when the
 * symbol is not found. The query methods append one named parameter per requested prefix, read the
 * rows and join the fields with '|'. Text fields have any '|' they contain replaced with a space,
 * so the column count stays fixed. Price columns are computed from the three rate dictionaries and
 * the default currency number held in the fields, and the two export-price methods share the
 * lazily created Conn connection, which they close in their finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Data.OleDb;
using Devart.Data.PostgreSql;
using System.Linq;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// The rate tables are loaded once per instance and reused by every call.
    /// DajOferteCenySpecjalneExpSkr is the exception: it reloads its retail rates through Conn,
    /// although its divisor still comes from the cached export table.
    /// </summary>
    public class SVGenerowanieOferty : SVDBManager
    {
        /// <summary>
        /// Backing field for Conn. It stays null until the first read of Conn, and the same object
        /// is kept after it is closed.
        /// </summary>
        private PgSqlConnection conn;
        /// <summary>
        /// Export rates keyed by currency number. DajOferteCenySpecjalneExpSkr reads this
        /// dictionary directly for its price divisor, and the other price methods pass it on
        /// wrapped in ExportExchangeRates.
        /// </summary>
        private readonly Dictionary<decimal, decimal> _exportExchangeRates;
        /// <summary>
        /// Retail rates keyed by currency number, wrapped in RetailExchangeRates for the
        /// retail-price calculations.
        /// </summary>
        private readonly Dictionary<decimal, decimal> _retailExchangeRates;
        /// <summary>
        /// Rates keyed by the article prefix string, wrapped in ProductPrefixRates. Lookups use the
        /// prefix after '|' has been replaced with a space.
        /// </summary>
        private readonly Dictionary<string, decimal> _productPrefixRates;
        private const string DefZwrocDaneZPozaOferty = "SELECT art_id, Id_zastepnika, waga, niezwracalny FROM artykul\r\nWHERE RODZAJ IN ('T','K') AND AKTYWNY = 'T' AND PREFIKS IS NOT NULL AND INDEKS IS NOT NULL";
        private const string DefZwrocKodyKreskowe = "SELECT \r\n  art_id, kod_kreskowy, typ  \r\nFROM \r\n  artykul_kodkreskowy\r\n  WHERE typ <> 'MP' AND typ <> 'B'";
        /// <summary>
        /// Creates the connection on first access and returns the same instance afterwards. Callers
        /// open it when its State is not Open and close it in finally, so the next export call
        /// reopens the cached object instead of creating a new one.
        /// </summary>
        private PgSqlConnection Conn
        {
                get
                {
                    if (conn == null)
                        conn = GetConnectionPostG();
                    return conn;
                }
        }

        /// <summary>
        /// The default currency number used in every rate bundle built from the fields. Only the
        /// parameterless constructor overwrites the initial 1; the three-dictionary constructor
        /// leaves it at 1.
        /// </summary>
        private readonly int _globalCurrencyId = 1;
        /// <summary>
        /// Loads the default currency and all three rate tables from the database, so constructing
        /// the object already requires database access.
        /// </summary>
        public SVGenerowanieOferty()
        {
            SVKursyWalut svKurs = new SVKursyWalut();
            _globalCurrencyId = svKurs.ZwrocWaluteDomyslna();

            SVCeny svCeny = new SVCeny();
            _productPrefixRates = svCeny.ZwrocPrzelicznikiPrefiks();
            _exportExchangeRates = svCeny.ZwrocKursyExportoweDlaWalutySl();
            _retailExchangeRates = svCeny.ZwrocKursyDetaliczneDlaWalutySl();
        }

        /// <summary>
        /// Each null argument is replaced by a freshly loaded table, while non-null dictionaries
        /// are stored by reference, so later changes made by the caller are visible here. The
        /// default currency number is not loaded and stays 1.
        /// </summary>
        public SVGenerowanieOferty(
            Dictionary<decimal, decimal> exportExchangeRates,
            Dictionary<decimal, decimal> retailExchangeRates, 
            Dictionary<string, decimal> productPrefixRates)
        {
            // Created even when all three tables are supplied. It is used only for the null
            // fallbacks below.
            var svCeny = new SVCeny();

            _productPrefixRates = productPrefixRates;
            if (_productPrefixRates == null)
                _productPrefixRates = svCeny.ZwrocPrzelicznikiPrefiks();

            _exportExchangeRates = exportExchangeRates;
            if (_exportExchangeRates == null)
                _exportExchangeRates = svCeny.ZwrocKursyExportoweDlaWalutySl();

            _retailExchangeRates = retailExchangeRates;
            if (_retailExchangeRates == null)
                _retailExchangeRates = svCeny.ZwrocKursyDetaliczneDlaWalutySl();
        }

        /// <summary>
        /// Returns -1 for a symbol that is not exactly three letters or digits, and also when no
        /// currency row matches. Both sides are upper-cased, so "eur" and "EUR" resolve to the same
        /// number. A null symbol throws at the Length check.
        /// </summary>
        private int DajNumerWaluty(string symbol)
        {
            // The format check rejects bad input before any connection is opened, for example "EU"
            // or "EU$".
            if (symbol.Length != 3) return -1;
            foreach (char c in symbol)
                if (!Char.IsLetterOrDigit(c))
                    return -1;

            int retVal;
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("SELECT NR_WALUTY FROM S_WALUTA " +
                    "WHERE UPPER(SYMBOL) = UPPER(:SYMBOL) ",con);
                cmd.Parameters.AddWithValue("SYMBOL", symbol);
                // Only the first matching row is used. Its value goes through ToString before
                // Int32.Parse, so numeric column types of any width are accepted.
                PgSqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                    retVal = Int32.Parse(dr.GetValue(0).ToString());
                else retVal=-1;
                cmd.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Currency-symbol front end. It returns null for an unknown symbol, otherwise the rows
        /// built by DajOferteCenyStanOgolna for that currency number.
        /// </summary>
        public string[] DajOferteCenyStan(string waluta, string[] prefiksy, int filia_id, bool tylkoOferowane, bool oferowaneArtykul)
        {
            int nr_waluty = DajNumerWaluty(waluta);
            if (nr_waluty >= 0) return DajOferteCenyStanPH(nr_waluty, prefiksy, filia_id, tylkoOferowane, oferowaneArtykul);
            return null;
        }

        /// <summary>
        /// Takes the currency number as given, without checking it against S_WALUTA.
        /// </summary>
        public string[] DajOferteCenyStanPH(int waluta, string[] prefiksy, int filia_id, bool tylkoOferowane, bool oferowaneArtykul)
        {
            return DajOferteCenyStanOgolna(waluta, prefiksy, filia_id, tylkoOferowane, oferowaneArtykul);
        }

        /// <summary>
        /// Reads active, priced articles with a non-empty NR_CYVEDOR from the branch's main
        /// warehouse, ordered by prefix and index. Stock is total minus reservations minus WZ, so
        /// it can be negative. Any failure while reading is logged and turns the whole result into
        /// null rather than a partial list.
        /// </summary>
        private string[] DajOferteCenyStanOgolna(int waluta, string[] prefiksy, int filia_id, bool tylkoOferowane, bool oferowaneArtykul)
        {
            using (PgSqlConnection con = GetConnectionPostG())
            {
                SVMagazyn svMagazyn = new SVMagazyn();
                // The branch's main warehouse number is bound later as :NR_MAGAZYNU, so the
                // MAGAZYN join yields one stock row per article.
                int nr_magazynu = svMagazyn.ZwrocGlownyMagazynFilii(filia_id);

                List<string> out_lista = new List<string>();

                PgSqlCommand cmd = new PgSqlCommand();
                SVArtykul svArtykul = new SVArtykul();
                string sql = @"SELECT A.ART_ID, A.PREFIKS,A.NR_WALUTY_ZBYTU, A.PODSTAWOWA_CENA_ZBYTU,
								A.NR_CYVEDOR, STAN_CALKOWITY - STAN_rezerwacji - STAN_WZ AS STAN ";
                sql += ", A.ART_ID_ORG ";
                sql += @" FROM ARTYKUL A ,S_PREFIKS P, MAGAZYN M
                            WHERE A.PREFIKS = P.PREFIKS 
                            AND A.ART_ID = M.ART_ID
                            AND A.AKTYWNY = 'T' 
                            AND A.RODZAJ = 'T' 
                            AND A.NR_CYVEDOR <> '-' 
                            AND A.NR_CYVEDOR IS NOT NULL
                            AND A.PODSTAWOWA_CENA_ZBYTU IS NOT NULL
                            AND M.NR_MAGAZYNU = :NR_MAGAZYNU ";
                // An empty array means no prefix filter, and a null array throws here. Each prefix
                // gets its own parameter, with null sent as an empty string. For example,
                // {"AB","CD"} produces " AND A.PREFIKS IN ( :PREFIKS0,:PREFIKS1) ".
                if (prefiksy.Length > 0)
                {
                    string prefiksyString = " AND A.PREFIKS IN ( ";
                    int nrPrefiksu = 0;
                    foreach (string s in prefiksy)
                    {
                        prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                        cmd.Parameters.AddWithValue("PREFIKS" + nrPrefiksu, s ?? string.Empty);
                        nrPrefiksu++;
                    }
                    // Drops the comma after the last placeholder, which the loop always leaves
                    // behind.
                    prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                    prefiksyString += ") ";
                    sql += prefiksyString;
                }
                // Filters on the prefix-level offered flag. The next condition filters on the
                // article-level flag, and both can apply together.
                if (tylkoOferowane)
                {
                    sql += " AND P.OFEROWANY = 'T' ";
                }
                if(oferowaneArtykul)
                {
                    sql += " AND A.OFEROWANY = 'T' ";
                }
                sql += " ORDER BY A.PREFIKS,A.INDEKS";
                cmd.CommandText = sql;
                cmd.Connection = con;
                cmd.Parameters.AddWithValue("NR_MAGAZYNU", nr_magazynu);

                // Built once per call from the cached tables and the default currency, then shared
                // by every row's price calculation.
                var exchangeRates = new Sprzedaz.Exchange.ExchangeRates(
                new Sprzedaz.Exchange.Rates.ProductPrefixRates(_productPrefixRates),
                new Sprzedaz.Exchange.Rates.ExportExchangeRates(_exportExchangeRates),
                new Sprzedaz.Exchange.Rates.RetailExchangeRates(_retailExchangeRates),
                _globalCurrencyId);

                try
                {
                    PgSqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        int art_id = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("ART_ID")));
                        string nr_CYVEDOR = dr.GetValue(dr.GetOrdinal("NR_CYVEDOR")).ToString();
                        decimal stan = Convert.ToDecimal(dr.GetValue(dr.GetOrdinal("STAN")));
                        var objWaluty = dr.GetValue(dr.GetOrdinal("NR_WALUTY_ZBYTU"));
                        // A null currency number becomes 0 and a null base price becomes 0.
                        // RetailPrice then receives these values.
                        int nr_waluty = objWaluty == DBNull.Value ? 0 : Convert.ToInt32(objWaluty);
                        var objPodstawaCenaZbytu = dr.GetValue(dr.GetOrdinal("PODSTAWOWA_CENA_ZBYTU"));
                        decimal podstawowa_cena_zbytu = objPodstawaCenaZbytu == DBNull.Value ? 0 : Convert.ToDecimal(objPodstawaCenaZbytu);
                        // The prefix has '|' replaced before the rate lookup, so a prefix
                        // containing '|' is looked up in its replaced form.
                        string prefiks = dr.GetValue(dr.GetOrdinal("PREFIKS")).ToString().Replace('|', ' ');
                        // The retail price of the article is converted into the requested
                        // currency, and that value is exported.
                        decimal cena = RetailPrice.From(new ArticleExchangeParams(nr_waluty, podstawowa_cena_zbytu, prefiks), exchangeRates, waluta).Value;

                        // Line format: article id|price|stock|NR_CYVEDOR. Numbers use the current
                        // culture's decimal separator.
                        string wiersz = art_id.ToString() + "|" + cena.ToString() + "|" + stan.ToString() + "|" + nr_CYVEDOR;
                        out_lista.Add(wiersz);
                    }
                    // Reached only after every row was read. Any exception skips to the catch, so
                    // callers receive either all rows or null.
                    dr.Close();
                }
                catch (Exception exc)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocOferteCenyStan", "", exc);
                    return null;
                }
                return out_lista.ToArray();
            }
        }
        
        /// <summary>
        /// funkcja zwraca stany towarów z GŁÓWNYCH magazynów filii w katalogu
        /// </summary>
        /// <param name="prefiksy"></param>
        /// <returns></returns>
        public string[] ZwrocStanyNaFiliach(string[] prefiksy, bool tylkoOferowane, bool oferowaneArtykul)
        {
            // Produces a header line "artId|SHORT1|SHORT2..." and one row per article, with one
            // stock column per main branch warehouse. A single command is re-executed with :nrm
            // changed for each warehouse, and stock is total minus reservations minus WZ.
            using (PgSqlConnection con = GetConnectionPostG())
            {
                string sql = @"select a.art_id, stan_calkowity - stan_rezerwacji - stan_wz as stan
									from magazyn m, artykul a, s_prefiks p 
									where a.art_id=m.art_id and p.prefiks=a.prefiks and nr_magazynu=:nrm ";
                // Builds the same prefix placeholders as the other methods. Their values are bound
                // after the command is created, in the loop below, because here only the SQL text
                // exists.
                if (prefiksy.Length > 0)
                {
                    string prefiksyString = " AND A.PREFIKS IN ( ";
                    int nrPrefiksu = 0;
                    foreach (string s in prefiksy)
                    {
                        prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                        nrPrefiksu++;
                    }
                    prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                    prefiksyString += ") ";
                    sql += prefiksyString;
                }
                if (tylkoOferowane)
                {
                    sql += " AND P.OFEROWANY = 'T' ";
                }
                if (oferowaneArtykul)
                {
                    sql += " AND A.OFEROWANY = 'T' ";
                }
                PgSqlCommand cmd = new PgSqlCommand(sql, con);
                // Declared with a type and no value. The loop assigns each warehouse number before
                // executing.
                cmd.Parameters.Add("nrm", PgSqlType.Int);
                for (int i = 0; i < prefiksy.Length; i++)
                    cmd.Parameters.AddWithValue("PREFIKS" + i, prefiksy[i] ?? string.Empty);

                // Selects main warehouses whose branch has a non-null catalogue short name,
                // ordered by branch id. This order sets the column order of the header and of
                // every row.
                sql = @"select m.nr_magazynu, skrot_katalog 
							from s_filia f, s_magazyn m
							where f.filia_id=m.filia_id and glowny_dla_filii='T' and skrot_katalog is not null 
							order by f.filia_id ";

                PgSqlDataAdapter pda = new PgSqlDataAdapter(new PgSqlCommand(sql, con));
                DataSet ds = new DataSet();
                pda.Fill(ds);

                Dictionary<int, string> list = new Dictionary<int,string>();
                // Starts the header. Each warehouse adds one "|name" column, so the number of
                // pipes equals the number of warehouses read so far.
                string listaMagazynow = "artId";

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int id_magazynu = Int32.Parse(dr["nr_magazynu"].ToString());
                    ((PgSqlParameter)cmd.Parameters["nrm"]).Value = id_magazynu;
                    listaMagazynow += "|" + dr["skrot_katalog"].ToString();
                    PgSqlDataReader drn = cmd.ExecuteReader();
                    while (drn.Read())
                    {
                        int artId = Int32.Parse(drn.GetValue(drn.GetOrdinal("art_id")).ToString());
                        decimal stanMagazynu = Decimal.Parse(drn.GetValue(drn.GetOrdinal("stan")).ToString());
                        string temp = "";
                        // An article missing from an earlier warehouse's result starts its row
                        // here and is padded with empty columns, so it lines up with the header
                        // built in listaMagazynow.
                        if (!list.TryGetValue(artId, out temp))
                        {
                            temp = artId.ToString();
                        }
                        // Pads up to the previous warehouse column and then appends this one. For
                        // example, with header "artId|A|B|C" (3 pipes), an article first seen at C
                        // goes "17" → "17||" → "17|||4", and one seen only at A goes "17|5" →
                        // "17|5||4". Columns after the last warehouse that lists an article are
                        // not padded, so a row can have fewer columns than the header.
                        while (temp.Count(c => c == '|') < listaMagazynow.Count(c => c == '|') - 1)
                            temp += "|";
                        temp += "|";
                        // Stock values always use '.' as the decimal separator, whatever the
                        // current culture.
                        temp += stanMagazynu.ToString().Replace(',', '.');
                        list[artId] = temp;
                    }
                    drn.Close();
                }

                List<string> lst = new List<string>();
                // When no main warehouse exists, the result is an empty array with no header line.
                if (listaMagazynow != "artId")
                {
                    lst.Add(listaMagazynow);
                    // Rows follow the dictionary's enumeration order. Nothing sorts them by
                    // article id.
                    foreach (string s in list.Values)
                    {
                        lst.Add(s);
                    }
                }
                return lst.ToArray();
            }

        }

        /// <summary>
        /// For each offered, priced article, computes a customer price and a retail price in the
        /// requested currency through ArticlePricesGenerator. Rows are
        /// "prefix|index|name|customer|retail", with "|STAN_MP" appended when czyStanMp is set. An
        /// unknown currency symbol is logged and returns null, as does any exception while reading.
        /// </summary>
        public string[] DajOferteCenyExpSkr(
            int contractorId, 
            string waluta, 
            string[] prefiksy, 
            bool tylkoOferowane, 
            int depotId, 
            bool czyStanMp,
            bool niezerowe)
        {
            int nr_waluty = DajNumerWaluty(waluta);
            if (nr_waluty < 0)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("DajOferteCenyExport", "Brak numeru waluty dla parametru wywołania:" + waluta, null);
                return null;
            }

            var exchangeRates = new Sprzedaz.Exchange.ExchangeRates(
                new Sprzedaz.Exchange.Rates.ProductPrefixRates(_productPrefixRates),
                new Sprzedaz.Exchange.Rates.ExportExchangeRates(_exportExchangeRates),
                new Sprzedaz.Exchange.Rates.RetailExchangeRates(_retailExchangeRates),
                _globalCurrencyId);

            List<string> out_lista = new List<string>();

            PgSqlCommand cmd = new PgSqlCommand();
            // When niezerowe is set, the query joins MAGAZYN and keeps only rows where the total
            // exceeds WZ plus reservations. DISTINCT then collapses the repeats an article would
            // get from several qualifying warehouse rows.
            string sql = @"SELECT DISTINCT A.ART_ID, A.PREFIKS,A.INDEKS, A.NAZWA, A.PODSTAWOWA_CENA_ZBYTU,
                                A.NR_GRUPY_RABATOWEJ, A.NR_STAWKI_VAT,A.CENA_BAZOWA,a.nr_waluty_bazowej, NR_CYVEDOR, NR_WALUTY_ZBYTU , A.STAN_MP, A.NARZUT_CENA_BAZOWA
                                FROM ARTYKUL A ,S_PREFIKS P" + (niezerowe ? ", MAGAZYN M " : string.Empty) + @"
                                WHERE A.AKTYWNY = 'T' 
                                AND A.RODZAJ = 'T' 
                                " + (niezerowe ? "AND A.ART_ID = M.ART_ID " : string.Empty) + @"
                                " + (niezerowe ? "AND (M.STAN_CALKOWITY > M.STAN_WZ + M.STAN_REZERWACJI) " : string.Empty);
            // These conditions always apply, so the prefix must be offered and the base price
            // positive regardless of tylkoOferowane.
            sql += @" AND A.PREFIKS = P.PREFIKS
                        AND P.OFEROWANY = 'T'
                        AND A.PODSTAWOWA_CENA_ZBYTU > 0";
            if (prefiksy.Length > 0)
            {
                string prefiksyString = " AND A.PREFIKS IN ( ";
                int nrPrefiksu = 0;
                foreach (string s in prefiksy)
                {
                    prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                    cmd.Parameters.AddWithValue("PREFIKS" + nrPrefiksu, s ?? string.Empty);
                    nrPrefiksu++;
                }
                prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                prefiksyString += ") ";
                sql += prefiksyString;
            }
            if (tylkoOferowane)
            {
                sql += " AND P.OFEROWANY = 'T' ";
            }
            sql += " ORDER BY A.PREFIKS,A.INDEKS";
            cmd.CommandText = sql;
            // Uses the shared connection. It is opened in the try block if needed and always
            // closed in finally, including after the return inside try.
            cmd.Connection = Conn;

            try
            {
                if(cmd.Connection.State != ConnectionState.Open)
                    cmd.Connection.Open();
                PgSqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int art_id = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("ART_ID")));
                    string prefiks = dr.GetValue(dr.GetOrdinal("PREFIKS")).ToString().Replace('|', ' ');
                    string indeks = dr.GetValue(dr.GetOrdinal("INDEKS")).ToString().Replace('|', ' ');
                    string nazwa = dr.GetValue(dr.GetOrdinal("NAZWA")).ToString().Replace('|', ' ');
                    // The value stays -1 only when the column is null. A non-null value that does
                    // not parse becomes 0, because TryParse overwrites the out value on failure.
                    int grupa_rabatowa = -1;
                    var objGrupaRabatowa = dr.GetValue(dr.GetOrdinal("NR_GRUPY_RABATOWEJ"));
                    if (objGrupaRabatowa != DBNull.Value)
                        Int32.TryParse(objGrupaRabatowa.ToString(), out grupa_rabatowa);
                    var objPodstawaCenaZbytu = dr.GetValue(dr.GetOrdinal("PODSTAWOWA_CENA_ZBYTU"));
                    decimal podstawowa_cena_zbytu = objPodstawaCenaZbytu == DBNull.Value ? 0 : Convert.ToDecimal(objPodstawaCenaZbytu);
                    var objWaluty = dr.GetValue(dr.GetOrdinal("NR_WALUTY_ZBYTU"));
                    int nr_waluty_zbytu = objWaluty == DBNull.Value ? 0 : Convert.ToInt32(objWaluty);
                    // The markup flag is true only when the column text is exactly "T".
                    bool czy_narzut = dr.GetValue(dr.GetOrdinal("narzut_cena_bazowa")).ToString() == "T";
                    // A base price stays 0 for a null column and is also set to 0 when its text
                    // does not parse.
                    decimal cena_bazowa = 0;
                    var objCenaBazowa = dr.GetValue(dr.GetOrdinal("CENA_BAZOWA"));
                    if (objCenaBazowa != DBNull.Value)
                        decimal.TryParse(objCenaBazowa.ToString(), out cena_bazowa);
                    // The customer-price output column. It stays 0 unless a contractor is given.
                    var cenaBazowa = 0m;

                    var articleDataRow = new SelroTro.MotoDB.Sprzedaz.Contractor.ArticleDataRowMapped(
                        art_id,
                        grupa_rabatowa,
                        prefiks,
                        cena_bazowa,
                        nr_waluty_zbytu,
                        podstawowa_cena_zbytu,
                        czy_narzut);

                    // Runs once per row. The negative-discount setting is fetched again for each
                    // row over the same Conn that the open reader is using.
                    var prices = new Sprzedaz.Prices.Generators.ArticlePricesGenerator().RecalculateArticlePrices(
                        contractorId, 
                        new SVKontrahent().DajWyliczanieUjemnegoRabatu(contractorId, Conn),
                        nr_waluty, 
                        depotId, 
                        Conn, 
                        exchangeRates, 
                        articleDataRow);

                    // With contractorId 0, the computed customer price is ignored and the column
                    // prints 0.
                    if (contractorId != 0)
                        cenaBazowa = prices.CustomerPrice.Value;
                    decimal cena = prices.RetailPrice.Value;

                    // STAN_MP is read for every row but written out only when czyStanMp is true.
                    var stanMagazynu = dr.GetInt(dr.GetOrdinal("STAN_MP"));
                    string wiersz = prefiks + "|" + indeks + "|" + nazwa + "|" + cenaBazowa.ToString() + "|" + cena.ToString();
                    if (czyStanMp)
                        wiersz += "|" + stanMagazynu.ToString();
                    out_lista.Add(wiersz);
                }
                return out_lista.ToArray();
            }
            catch (Exception exc)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocOferteCenyStan", "", exc);
                return null;
            }
            finally
            {
                cmd.Dispose();
                // Closing leaves the cached object in conn, so the next export method reopens it
                // through its State check.
                Conn.Close();
            }
        }

        /// <summary>
        /// Lists the contractor's contract prices valid today, with a second column holding the
        /// retail price in the requested currency. Rows are "prefix|index|name|contract|retail",
        /// with "|STAN_MP" when czyStanMp is set. An unknown currency symbol or a read failure is
        /// logged and returns null.
        /// </summary>
        public string[] DajOferteCenySpecjalneExpSkr(
            int idKontrahenta,
            string waluta,
            string[] prefiksy,
            bool tylkoOferowane,
            bool czyStanMp,
            bool niezerowe)
        {
            int nr_waluty = DajNumerWaluty(waluta);
            if (nr_waluty < 0)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("DajOferteCenyExport", "Brak numeru waluty dla parametru wywołania:" + waluta,null);
                return null;
            }

            // Unlike the other price methods, this one reloads all rate tables and the default
            // currency from the database on every call, over Conn. The divisor below still comes
            // from the constructor-time export table.
            var exchangeRates = new Sprzedaz.Exchange.ExchangeRates(
                new Sprzedaz.Exchange.Rates.ProductPrefixRates(new SVCeny().ZwrocPrzelicznikiPrefiks(Conn)),
                new Sprzedaz.Exchange.Rates.ExportExchangeRates(new SVCeny().ZwrocKursyExportoweDlaWalutySl(Conn)),
                new Sprzedaz.Exchange.Rates.RetailExchangeRates(new SVCeny().ZwrocKursyDetaliczneDlaWalutySl(Conn)),
                new SVKursyWalut().ZwrocWaluteDomyslna(Conn));

            decimal exchangeRate;
            // A currency missing from the export table divides by 1, leaving contract prices
            // unchanged. For example, a rate of 4.0 turns a contract price of 100 into 25.
            if (!_exportExchangeRates.TryGetValue(nr_waluty, out exchangeRate))
                exchangeRate = 1;

            List<string> out_lista = new List<string>();

            PgSqlCommand cmd = new PgSqlCommand();
            // The price list entry must satisfy DATA_OD ≤ today ≤ DATA_DO, both bounds inclusive.
            // DISTINCT removes repeats from the optional MAGAZYN join, which niezerowe controls as
            // in DajOferteCenyExpSkr.
            string sql = @"SELECT DISTINCT AR.ART_ID, AR.PREFIKS,AR.INDEKS, AR.NAZWA,CK.CENA, AR.PODSTAWOWA_CENA_ZBYTU, AR.NR_WALUTY_ZBYTU, AR.NR_GRUPY_RABATOWEJ, AR.STAN_MP, AR.NARZUT_CENA_BAZOWA
                            FROM ARTYKUL AR, S_PREFIKS SP, CENNIK_KONTRAHENTA CK" + (niezerowe ? ", MAGAZYN M " : string.Empty) + @"
                            WHERE AR.PREFIKS = SP.PREFIKS 
                            AND CK.ART_ID = AR.ART_ID 
                            " + (niezerowe ? "AND AR.ART_ID = M.ART_ID " : string.Empty) + @"
                            AND AR.AKTYWNY = 'T' 
                            AND AR.RODZAJ = 'T' 
							AND CK.DATA_OD <= CURRENT_DATE AND CK.DATA_DO >=CURRENT_DATE	
                            AND AR.PODSTAWOWA_CENA_ZBYTU > 0 
                            AND CK.KONTR_ID = :KONTR_ID 
                            " + (niezerowe ? "AND (M.STAN_CALKOWITY > M.STAN_WZ + M.STAN_REZERWACJI) " : string.Empty);
            if (prefiksy.Length > 0)
            {
                string prefiksyString = " AND AR.PREFIKS IN ( ";
                int nrPrefiksu = 0;
                foreach (string s in prefiksy)
                {
                    prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                    cmd.Parameters.AddWithValue("PREFIKS" + nrPrefiksu, s ?? string.Empty);
                    nrPrefiksu++;
                }
                prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                prefiksyString += ") ";
                sql += prefiksyString;
            }
            if (tylkoOferowane)
            {
                sql += " AND SP.OFEROWANY = 'T' ";
            }
            sql += " ORDER BY AR.PREFIKS,AR.INDEKS";
            cmd.CommandText = sql;
            cmd.Connection = Conn;
            PgSqlParameter param = new PgSqlParameter("KONTR_ID", idKontrahenta);
            cmd.Parameters.Add(param);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                    cmd.Connection.Open();
                PgSqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string prefiks = dr.GetValue(dr.GetOrdinal("PREFIKS")).ToString().Replace('|', ' ');
                    string indeks = dr.GetValue(dr.GetOrdinal("INDEKS")).ToString().Replace('|', ' ');
                    string nazwa = dr.GetValue(dr.GetOrdinal("NAZWA")).ToString().Replace('|', ' ');
                    var objCeny = dr.GetValue(dr.GetOrdinal("CENA"));
                    // A null contract price becomes 0, and so does its divided value.
                    decimal cena = objCeny == DBNull.Value ? 0 : Convert.ToDecimal(objCeny);
                    var objPodstawaCenaZbytu = dr.GetValue(dr.GetOrdinal("PODSTAWOWA_CENA_ZBYTU"));
                    decimal podstawowa_cena_zbytu = objPodstawaCenaZbytu == DBNull.Value ? 0 : Convert.ToDecimal(objPodstawaCenaZbytu);
                    var objWaluty = dr.GetValue(dr.GetOrdinal("NR_WALUTY_ZBYTU"));
                    // A null currency number is passed as 0, and the retail price uses the freshly
                    // loaded rate bundle.
                    decimal CenaDetaliczna = RetailPrice.From(new ArticleExchangeParams(objWaluty == DBNull.Value ? 0 : Convert.ToInt32(objWaluty), podstawowa_cena_zbytu, prefiks),
                        exchangeRates, nr_waluty).Value;

                    cena /= exchangeRate;

                    var stanMagazynu = dr.GetInt(dr.GetOrdinal("STAN_MP"));
                    string wiersz = prefiks + "|" + indeks + "|" + nazwa + "|" + cena.ToString() + "|" + CenaDetaliczna.ToString();
                    if (czyStanMp)
                        wiersz += "|" + stanMagazynu.ToString();
                    out_lista.Add(wiersz);
                }
                return out_lista.ToArray();
            }
            catch (Exception exc)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocOferteCenyStan", "", exc);
                return null;
            }
            finally
            {
                cmd.Dispose();
                Conn.Close();
            }
        }

        /// <summary>
        /// Emits one row per active article with a non-empty NR_CYVEDOR, containing every selected
        /// column in SELECT order joined by '|'. The MPZAMIENNIKI slot is filled with
        /// comma-separated substitute ids. The out array collects "articleId|substituteIndex" pairs
        /// for every substitute found across all articles. Exceptions are not caught here and reach
        /// the caller.
        /// </summary>
        public string[] DajOferteArtykuly(string[] prefiksy, bool tylkoOferowane, bool oferowaneArtykul, out string[] zamienniki_numery)
        {
            List<string> lista_zamienniki = new List<string>();
            List<string> lista_dane = new List<string>();
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                SVArtykul svArtykul = new SVArtykul();
                // Appended as the last SELECT column, so every row ends with a constant 0.
                string polecenieTowarGratisowy = "0 as MPTOWARGP";
                // Constant columns such as ELID, MID and MPSORT still take their place in each
                // row. MPNOWOSC is 1 for articles created within the last 30 days. MPKAUCJA takes
                // the regeneration article's base price when it is positive, otherwise the
                // article's own KAUCJA. The left join keeps articles that have no regeneration
                // article.
                string sql = 
@"SELECT AR.ART_ID AS ARTID,
                            0 AS ELID,
                            AR.NAZWA AS MPNAZWA,
                            AR.OPIS AS MPOPIS,
                            AR.PREFIKS AS MPPREFIKS,
                            AR.INDEKS AS MPINDEKS,
                            AR.NR_CYVEDOR AS MPNRCYVEDOR,
                            AR.ILOSC_SPRZEDAZNA AS MPILOSCSPR,
                            AR.NR_JEDNOSTKI_MIARY AS MPJEDNMIARY,
                            AR.PREFIKS || ar.INDEKS || ar.NAZWA AS MPPREFIKSINDEKSNAZWA,
                            SV.PROCENT_VAT  AS  MPVAT,
                            0 AS MID,
                            AR.NR_ORYGINALU AS MPOE,
                            '' AS MPZAMIENNIKI,
                            AR.NR_GRUPY_RABATOWEJ AS RABATID,
                            1 AS MPSORT,
                            1 AS MPOESORT,
                            CASE WHEN current_timestamp - AR.DATA_ZALOZENIA < interval '30 days' THEN 1 ELSE 0 END AS MPNOWOSC,
                            case when areg.podstawowa_cena_zbytu > 0 then areg.podstawowa_cena_zbytu else AR.KAUCJA end AS MPKAUCJA,
                            AR.NR_DOSTAWCY AS MPNRDOSTAWCY,
                            0 AS MPZNACZNIK,
                            CASE WHEN AR.ART_ID_ORG IS NOT NULL THEN 1 ELSE 0 END AS MPTOWARMP,
                            0 AS GENID,
							AR.ILOSC_W_OPAKOWANIU," + polecenieTowarGratisowy + @" FROM ARTYKUL AR left outer join artykul areg on ar.regeneracja_id=areg.art_id, S_PREFIKS P, S_STAWKA_VAT SV
                            WHERE AR.PREFIKS = P.PREFIKS 
                            AND AR.NR_STAWKI_VAT = SV.NR_STAWKI_VAT
                            AND AR.AKTYWNY = 'T' 
                            AND AR.RODZAJ = 'T' 
                            AND AR.NR_CYVEDOR <> '-' 
                            AND AR.NR_CYVEDOR IS NOT NULL ";
                if (prefiksy.Length > 0)
                {
                    string prefiksyString = " AND AR.PREFIKS IN ( ";
                    int nrPrefiksu = 0;
                    foreach (string s in prefiksy)
                    {
                        prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                        cmd.Parameters.AddWithValue("PREFIKS" + nrPrefiksu, s ?? string.Empty);
                        nrPrefiksu++;
                    }
                    prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                    prefiksyString += ") ";
                    sql += prefiksyString;
                }
                if (tylkoOferowane)
                {
                    sql += " AND P.OFEROWANY = 'T' ";
                }
                if (oferowaneArtykul)
                {
                    sql += " AND AR.OFEROWANY = 'T' ";
                }
                sql += " ORDER BY AR.PREFIKS,AR.INDEKS";
                cmd.CommandText = sql;
                cmd.Connection = con;
                PgSqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // PostgreSQL folds unquoted aliases to lower case, so they are read back by
                    // lower-case names.
                    int art_id = int.Parse(dr.GetValue(dr.GetOrdinal("artid")).ToString());
                    // Position of the empty MPZAMIENNIKI column. Its value is replaced with the
                    // output of ZaladujZamienniki for this article.
                    int j = dr.GetOrdinal("mpzamienniki");
                    StringBuilder tmpBuilder = new StringBuilder();
                    // Runs a second query per article on the same connection while this reader is
                    // still open. Substitute ids are joined with commas, so they never add extra
                    // '|' columns.
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (i == j)
                            tmpBuilder.Append(ZaladujZamienniki(art_id, lista_zamienniki, con));
                        else
                            tmpBuilder.Append(dr[i].ToString().Replace("|", " "));
                        tmpBuilder.Append("|");
                    }
                    // Removes the separator appended after the last field.
                    tmpBuilder.Remove(tmpBuilder.Length - 1, 1);
                    lista_dane.Add(tmpBuilder.ToString());
                }
                dr.Close();
                // Assigned only on the success path, because an exception leaves the method before
                // this line.
                zamienniki_numery = lista_zamienniki.ToArray();
                return lista_dane.ToArray();
            }
        }
        /// <summary>
        /// Collects substitutes in both directions: articles listed as substitutes of artid, plus
        /// articles that list artid as their substitute with typ 2. It returns their ids joined
        /// with commas, for example "12,40", or an empty string when there are none. UNION ALL
        /// keeps repeats, so one id can appear twice.
        /// </summary>
        private string ZaladujZamienniki(int artid, List<string> zam_num, PgSqlConnection conn)
        {
           
            PgSqlCommand cmd = new PgSqlCommand(
         @"select zam_id as art_id, a.indeks from ZAMIENNIK z, artykul a where z.art_id = :aid
											and z.zam_id=a.art_id
                            union all 
                      select z.art_id, a.indeks from ZAMIENNIK z, artykul a where z.zam_id = :aid 
											and z.typ = 2 and z.art_id=a.art_id", conn);
            cmd.Parameters.AddWithValue("aid", artid);
            PgSqlDataReader dr = cmd.ExecuteReader();
            string zam = "";
            while (dr.Read())
            {
                zam += dr.GetValue(dr.GetOrdinal("art_id")).ToString() + ",";
                // Column 1 is the substitute's index. Each pair is keyed by the article being
                // exported, not by the substitute's own id.
                zam_num.Add(artid.ToString() + "|" + dr.GetValue(1).ToString());
            }
            dr.Close();
            // Drops the trailing comma, and only when at least one id was appended.
            if (zam != "")
                zam = zam.Substring(0, zam.Length - 1);
            return zam;
        }

        /// <summary>
        /// Returns one row per discount group with id, name and default percent in that column
        /// order. The text of each row comes from ZbudujListe applied to the reader.
        /// </summary>
        public string[] DajOferteGrupyRabatowe()
        {
            List<string> lista_dane = new List<string>();
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();
            SVArtykul svArtykul = new SVArtykul();
            string sql = @"SELECT NR_GRUPY_RABATOWEJ AS RABATID,
                                      NAZWA AS RABATNAZWA,
                                      DOMYSLNY_RABAT AS RABATPROCENT
                                FROM S_GRUPA_RABATOWA ";
            cmd.CommandText = sql;
            cmd.Connection = conn;
            PgSqlDataReader dr = cmd.ExecuteReader();
            List<string> lista_dane1 = ZbudujListe(dr);
            dr.Close();
            cmd.Dispose();
            conn.Close();
            return lista_dane1.ToArray();
        }

        /// <summary>
        /// Returns substitute pairs: the article id and the index of its substitute, ordered by the
        /// substitute's prefix and index. Errors are logged and return null, and the connection is
        /// closed in finally.
        /// </summary>
        public string[] DajOferteZamienniki(string[] prefiksy)
        {
            List<string> lista_dane = new List<string>();
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();
            SVArtykul svArtykul = new SVArtykul();
            string sql = @"SELECT ZA.ART_ID, AR.INDEKS
                                FROM ZAMIENNIK ZA, ARTYKUL AR
                                WHERE ZA.ZAM_ID = AR.ART_ID ";
            // The prefix filter applies to AR, the substitute article, not to the article in
            // ZA.ART_ID.
            if (prefiksy.Length > 0)
            {
                string prefiksyString = " AND AR.PREFIKS IN ( ";
                int nrPrefiksu = 0;
                foreach (string s in prefiksy)
                {
                    prefiksyString += ":PREFIKS" + nrPrefiksu + ",";
                    cmd.Parameters.AddWithValue("PREFIKS" + nrPrefiksu, s ?? string.Empty);
                    nrPrefiksu++;
                }
                prefiksyString = prefiksyString.Remove(prefiksyString.Length - 1);
                prefiksyString += ") ";
                sql += prefiksyString;
            }
            sql += " ORDER BY AR.PREFIKS,AR.INDEKS";
            try
            {
                cmd.CommandText = sql;
                cmd.Connection = conn;
                PgSqlDataReader dr = cmd.ExecuteReader();
                lista_dane = ZbudujListe(dr);
                return lista_dane.ToArray();
            }
            catch (Exception exc)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("Generowanie oferty - DajOferteZamienniki", "", exc);
                return null;
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
            }
        }
         /// <summary>
        ///    funkcja zwraca obecny kurs wymiany dla waluty detalicznej
        /// </summary>
        /// <param name="waluta"></param>
        /// <returns></returns>
        public string DajDaneKursoweCenyDetalicznej(string waluta)
        {
            // An unknown symbol gives an empty string here, while the numeric overload returns
            // null only on exceptions.
            int nr_waluty = DajNumerWaluty(waluta);
            if (nr_waluty >= 0)
            {
                return DajDaneKursoweCenyDetalicznej(nr_waluty);
            }
            return string.Empty;
        }
        /// <summary>
        ///    funkcja zwraca obecny kurs wymiany dla waluty detalicznej
        /// </summary>
        /// <param name="nr_waluty"></param>
        /// <returns></returns>
        public string DajDaneKursoweCenyDetalicznej(decimal nr_waluty)
        {
            PgSqlConnection conn = GetConnectionPostG();
            PgSqlCommand cmd = new PgSqlCommand();
            // The inner ORDER BY DESC combined with the outer limit 1 picks the single most recent
            // qualifying table.
            string sql = @"SELECT DOMYSLNA, SYMBOL,PANSTWO, KURS  FROM (
                                  SELECT SW.DOMYSLNA,SW.SYMBOL,SW.PANSTWO, K.KURS  FROM KURS K, TABELA_KURSOW TK, S_WALUTA SW
                                  WHERE TK.ID_TABELI = K.ID_TABELI 
                                  AND K.NR_WALUTY = SW.NR_WALUTY
                                  AND TK.RODZAJ = 'P'
                                  AND K.NR_WALUTY = :NR_WALUTY 
                                  AND date(TK.DATA_OBOWIAZYWANIA) <= date(current_date -1)	
                                  ORDER BY DATA_OBOWIAZYWANIA DESC) tk
                                  limit 1 ";
            cmd.CommandText = sql;
            cmd.Connection = conn;
            cmd.Parameters.AddWithValue("NR_WALUTY", nr_waluty);
            string wiersz = "";
            try
            {
                PgSqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    wiersz = dr.GetValue(0).ToString().Replace('|', ' ') + "|" +
                                    dr.GetValue(1).ToString().Replace('|', ' ') + "|" +
                                    dr.GetValue(2).ToString().Replace('|', ' ') + "|" +
                                    dr.GetValue(3).ToString().Replace('|', ' ');
                }
                else
                {
                    //jednak w tabeli tabela_kursow rózne waluty mogą mieć różne tabele - trzeba sprawdzić czy obecna waluta ma jakąś
                    //jeśli nie jest ustawiona to powinna być to waluta domyslna
                    sql = @"SELECT SW.DOMYSLNA, SW.SYMBOL, SW.PANSTWO, 1  
                                    FROM  S_WALUTA SW
                                    WHERE SW.NR_WALUTY = :NR_WALUTY ";
                    PgSqlCommand cmdWaluta = new PgSqlCommand() { CommandText = sql, Connection = conn };
                    cmdWaluta.Parameters.AddWithValue("NR_WALUTY", nr_waluty);
                    // The first reader is closed before the second command runs on the same
                    // connection.
                    dr.Close();
                    dr = cmdWaluta.ExecuteReader();
                    if (dr.Read())
                    {
                        string domyslna = dr.GetValue(0).ToString();
                        // Only the default currency gets a fallback row, with rate 1 taken from
                        // the constant in the query. A non-default currency without any table
                        // keeps wiersz empty.
                        if (domyslna.ToUpper() == "T")
                        {
                            wiersz = domyslna + "|" +
                                        dr.GetValue(1).ToString().Replace('|', ' ') + "|" +
                                        dr.GetValue(2).ToString().Replace('|', ' ') + "|" +
                                        dr.GetValue(3).ToString().Replace('|', ' ');
                        }
                    }
                    dr.Close();
                    cmdWaluta.Dispose();
                }
                // Empty string when neither query produced a row.
                return wiersz;
            }
            catch (Exception exc)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("Generowanie oferty - DajDaneKursoweCenyDetalicznej", "", exc);
                return null;
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
            }
        }
    }
}
