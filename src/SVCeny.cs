/*
 * Prices order lines for a contractor and maintains price-related dictionaries, VAT rates and
 * retail prices in a PostgreSQL database. ZwrocCenyVatNew and PrzeliczCenyDlaKlienta walk a list
 * of CLZamowienie, load each article, and run ArticlePricesGenerator with an ExchangeRates built
 * from prefix multipliers, export and retail rate tables and the default currency; they then write
 * the prices back onto the order objects. ZwrocCenyDetal does the same with retail prices only.
 * Rate lookups go through ZwrocKursyDlaWaluty, which returns "currency|rate|table id|table number"
 * strings that ZwrocSlownik turns into dictionaries. Several helpers take an optional connection:
 * on null they open one and close it in finally, otherwise the caller's connection stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Extensions;
using SelroTro.MotoDB.Cls;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Utilities;
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Sprzedaz.Prices.Generators;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using Rates = SelroTro.MotoDB.Sprzedaz.Exchange.Rates;
using Dapper;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using SelroTro.MotoDB.GrupyRabatowe.Services;

namespace SelroTro.MotoDB
{
  	/// <summary>
  	/// Each public entry point either works on a PgSqlConnection passed in by the caller or opens
  	/// one with GetConnectionPostG inside a using block, so a connection is never kept between
  	/// calls.
  	/// </summary>
  	public class SVCeny : SVDBManager
    {
        #region GetCeny

        /// <summary>
        /// Prices every order line for one contractor and writes the results onto the CLZamowienie
        /// objects, saving nothing to the database. Lines whose article is missing, of kind "K",
        /// inactive or without a base price are only marked and skipped. Otherwise the generated
        /// customer price may be replaced by a clearance price, reduced by the internet cash
        /// discount and raised to a floor derived from the FIFO purchase price. VAT is then added
        /// and gross rounding applied.
        /// </summary>
        public void ZwrocCenyVatNew(List<CLZamowienie> lista_nr_cyvedor, DataRow dr_kontrahent)
		{
            // Declared outside the try so the catch can log which article was being priced. Before
            // the current article's prefix is read, it still holds the previous article's prefix,
            // or "" on the first one.
            string prefix = "";
            try
            {
                // A DBNull currency turns into "" here, so decimal.Parse throws FormatException,
                // which the catch logs and rethrows.
                decimal nr_waluty = decimal.Parse(dr_kontrahent["nr_waluty"].ToString());

                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    // Kept in its own variable because the margin floor below indexes it directly.
                    // A contractor currency missing from it throws KeyNotFoundException there.
                    Dictionary<decimal, decimal> exportRates = ZwrocKursyExportoweDlaWalutySl(conn);
                    // Built once per call and shared by every line. All rate tables are those in
                    // force on today's date.
                    ExchangeRates exchange =
                            new ExchangeRates(
                                new Rates.ProductPrefixRates(ZwrocPrzelicznikiPrefiks(conn)),
                                new Rates.ExportExchangeRates(exportRates),
                                new Rates.RetailExchangeRates(ZwrocKursyDetaliczneDlaWalutySl(conn)),
                                new SVKursyWalut().ZwrocWaluteDomyslna(conn));

                    // Called once, before the loop reads per-contractor margins from the same
                    // class through ZwrocMarzeDlaKontrahenta.
                    KontrahentMinMarza.Odswiez();
                    int filia = int.Parse(dr_kontrahent["filia_id"].ToString());
                    // The main warehouse of the contractor's branch is used both for the article
                    // lookup and for the FIFO purchase price.
                    int magazyn = new SVMagazyn().ZwrocGlownyMagazynFilii(filia, conn);
                    // Prefixes on this list are exempt from the purchase-price floor applied
                    // further down.
                    List<string> prefiks_bez_kontroli_ceny = new SVSprzedaz().OdczytajPrefiksyBezKontroliCeny(conn);
                    SVArtykul artsv = new SVArtykul();
                    foreach (CLZamowienie cl in lista_nr_cyvedor)
                    {
                        decimal wspolczynnik_energi;
                        // May return a substitute article instead of the requested one. A positive
                        // wspolczynnik_energi is later taken as the signal to copy the
                        // substitute's identity onto the line.
                        DataRow dr = artsv.ZaladujArtykulZastepnik(cl.NrCyvedor, out wspolczynnik_energi, 0, magazyn, conn);
                        if (dr == null)
                        {
                            cl.BrakArtykulu();
                            continue;
                        }

                        // Kind "K" is rejected before any price work, using the same
                        // ArtykulNieaktywny marker as inactive articles.
                        if (dr["rodzaj"].ToString() == "K")
                        {
                            cl.ArtykulNieaktywny();
                            continue;
                        }

                        var article = new ArticleDataRowMapped(dr);

                        // Recorded only so that an exception can be logged with the article being
                        // processed.
                        prefix = dr["prefiks_indeks"].ToString();

                        // When the leading supplier is NULL, DostawcaId keeps whatever value the
                        // line already had.
                        if (!dr.IsNull("id_dostawcy_wiodacego"))
                        {
                            cl.DostawcaId = Convert.ToInt32(dr["id_dostawcy_wiodacego"]);
                        }

                        // Parsed again on every pass even though the contractor is the same for
                        // the whole list.
                        int nr_kontr = int.Parse(dr_kontrahent["kontr_id"].ToString());

                        var discoutGroupId = article.DiscountGroupId;

                        // In extended discount-group mode the group comes from the article's id
                        // through the profiles handler, overriding the group stored on the article
                        // row.
                        if (DiscountGroupConfig.isExtendedMode()) {
                            discoutGroupId = new Slowniki.GrupyRabatowe.DiscoutProfilesHandler(null).GetDiscoutGroupId(article.Id, conn);
                        }

                        // The margin is a percentage. Zero or less switches the purchase-price
                        // floor off for this article.
                        decimal wartosc_marzy = KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(nr_kontr, discoutGroupId, conn);

                        string aktywny = dr["aktywny"].ToString();
                        int ilosc_sprzedazna = dr["ilosc_sprzedazna"].ToInt();
                        // Checked after the margin lookup, so the margin query still runs for
                        // articles that end up skipped here.
                        if (aktywny == "N" || article.BaseSalesPrice == Decimal.Zero)
                        {
                            cl.ArtykulNieaktywny();
                            continue;
                        }

                        var generator = new ArticlePricesGenerator();
                        // Only the first character of wyliczanie_ujemnego_rabatu is passed. An
                        // empty value throws IndexOutOfRangeException.
                        ArticlePrice articleSalesPrice = generator.RecalculateArticlePrices(nr_kontr, dr_kontrahent["wyliczanie_ujemnego_rabatu"].ToString()[0], (int)nr_waluty,
                                                                                        magazyn, conn, exchange, article);
                        var articlePrice = articleSalesPrice.CustomerPrice.Value;

                        bool wyprzedaz = artsv.SprawdzWyprzedaz(dr, 1, conn);
                        // A clearance price replaces the generated customer price and is divided
                        // by the export rate of the contractor's currency unless that rate is
                        // exactly 1. For example, wyp_cena 430 at a rate of 4.30 gives 100.00.
                        if (wyprzedaz)
                        {
                            articlePrice = dr["wyp_cena"].ToDecimal();
                            decimal kr_ex = exchange.GetExportRateOf((int)nr_waluty);
                            if (kr_ex != 1)
                                articlePrice = (articlePrice / kr_ex).RoundAmount();
                        }

                        // Unboxed straight to decimal, so a DBNull or non-decimal column throws
                        // InvalidCastException. The price is multiplied by the factor that
                        // FromDiscountPercent derives from this percentage and then rounded.
                        decimal skonto = (decimal)dr_kontrahent["skonto_internet"];
                        decimal cena_kontrahent = (articlePrice * (skonto.FromDiscountPercent())).RoundAmount();

                        // The floor applies only when all four conditions hold: the prefix is not
                        // exempt, the margin is positive, the article is not on clearance, and the
                        // customer price is not a special price.
                        if (!prefiks_bez_kontroli_ceny.Contains(article.Prefix)) // prefiks nie jest podlegajacy pod kontrole ceny kupna
                        {
                            if (wartosc_marzy > 0)
                            {
                                if (!wyprzedaz) // jesli wyprzedaz to nie kontroluj marzy
                                {
                                    if (!articleSalesPrice.CustomerPrice.IsSpecial)
                                    {
                                        // The FIFO purchase price is converted with the export
                                        // rate and divided by the factor derived from the margin.
                                        // For example, FIFO 86 at a rate of 4.30 gives 20 before
                                        // the margin factor. A missing warehouse row makes the
                                        // FIFO price 0, so the floor is 0 and never raises the
                                        // price.
                                        decimal cena_fifo_isk = (ZwrocCeneFIFOArt(article.Id, (int)magazyn, conn) / exportRates[nr_waluty] / wartosc_marzy.FromDiscountPercent()).RoundAmount();

                                        if (cena_kontrahent < cena_fifo_isk) cena_kontrahent = cena_fifo_isk;
                                    }
                                }
                            }
                        }

                        // VAT stays 0 unless the contractor's rodzaj_kraj is "K". In that case the
                        // whole rate dictionary is reloaded for each article, and an unknown rate
                        // number throws KeyNotFoundException.
                        decimal stawka_vat = 0;
                        if (dr_kontrahent["rodzaj_kraj"].ToString() == "K")
                        {
                            stawka_vat = (decimal)ZwrocStawkiVATSl(conn)[int.Parse(dr["nr_stawki_vat"].ToString())];
                        }

                        string round;
                        // The rounding setting is reread for each article. A value of 2 skips
                        // rounding. A value of 1 lifts gross up to the next tenth: 12.34 fails the
                        // Math.Round(…,1) check, so Floor(123.4)+1 gives 12.4, while 12.30 stays.
                        // A value of 0 lifts gross to the next whole unit (12.34 becomes 13). Any
                        // other value still round-trips net→gross→net with two-place rounding away
                        // from zero.
                        if (!HasDefaultRoundValue(out round, conn))
                        {
                            decimal cena_brutto = cena_kontrahent.ToGrossWorth(stawka_vat);
                            if (round == "1" && cena_brutto != Math.Round(cena_brutto, 1))
                                cena_brutto = (Math.Floor(cena_brutto * 10) + 1) / 10;
                            if (round == "0" && cena_brutto != Math.Round(cena_brutto))
                                cena_brutto = Math.Ceiling(cena_brutto);
                            cena_kontrahent = Math.Round(cena_brutto.ToNetWorth(stawka_vat), 2, MidpointRounding.AwayFromZero);
                        }

                        // Retail values come straight from the generator. The clearance, floor and
                        // rounding steps above change only cena_kontrahent.
                        cl.CenaDetaliczna = articleSalesPrice.RetailPrice.Value;
                        cl.CenaDetPLN = articleSalesPrice.RetailPrice.ValueInPLN;
                        cl.CenaKontrahent = cena_kontrahent;
                        cl.Vat = stawka_vat;
                        cl.IloscSprzedazna = ilosc_sprzedazna;

                        // zastepnik
                        if (wspolczynnik_energi > 0)
                        {
                            // Copies the substitute's number, name, prefix and index so the caller
                            // can show which article was actually priced in place of the requested
                            // one.
                            cl.NrCyvedorZastepnika = dr["nr_cyvedor"].ToString();
                            cl.NazwaZast = dr["nazwa"].ToString();
                            cl.PrefiksZast = dr["prefiks"].ToString();
                            cl.IndeksZast = dr["indeks"].ToString();
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocCenyVatNew", prefix, ex);

                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;

            }
		}

		/// <summary>
		/// Always returns the raw setting text through round. The result is true only when the
		/// setting parses to 2. Convert.ToInt32 turns a null string into 0, and non-numeric text
		/// throws FormatException.
		/// </summary>
		private bool HasDefaultRoundValue(out string round, PgSqlConnection connection)
		{
			round = new SVInne().OdczytajWartoscUstawienia("zaokr_detal", connection);
			return Convert.ToInt32(round) == 2;
		}

        /// <summary>
        /// Maps discount-group number to minimum margin for groups whose min_marza is above 0. The
        /// group number is read as decimal and truncated to int, and a repeated group keeps the
        /// last row read.
        /// </summary>
        internal Dictionary<int, decimal> ZaladujGrupyMinMarza()
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {

                Dictionary<int, decimal> dict_gr_min_marza = new Dictionary<int, decimal>();

                PgSqlCommand command = new PgSqlCommand("select nr_grupy_rabatowej, min_marza from s_grupa_rabatowa where min_marza>0", conn);

                PgSqlDataReader dr_marza = command.ExecuteReader();
                while (dr_marza.Read())
                {
                    dict_gr_min_marza[(int)dr_marza.GetDecimal(0)] = dr_marza.GetDecimal(1);
                }

                dr_marza.Close();

                return dict_gr_min_marza;
            }
        }

        /// <summary>
        /// Public wrapper that opens its own connection and returns the groups as an array.
        /// </summary>
        public int[] ZaladujGrupyBezKontroliMarzy(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZaladujGrupyBezKontroliMarzy(kontr_id, conn).ToArray();
            }
        }

        /// <summary>
        /// Lists the discount groups for which the contractor has rows in bezpiecznik_brak.
        /// Duplicate rows stay duplicated, and no rows gives an empty list.
        /// </summary>
        internal List<int> ZaladujGrupyBezKontroliMarzy(int kontr_id, PgSqlConnection conn) {
            List<int> dict_bez_kontroli_marzy = new List<int>();

            PgSqlCommand command = new PgSqlCommand("select nr_grupy_rabatowej from bezpiecznik_brak where kontr_id=:kid", conn);
            command.Parameters.AddWithValue("kid", kontr_id);
            PgSqlDataReader dr_bb = command.ExecuteReader();
            while (dr_bb.Read())
            {
                dict_bez_kontroli_marzy.Add((int)dr_bb.GetDecimal(0));
            }
            dr_bb.Close();

            return dict_bez_kontroli_marzy;
        }

        /// <summary>
        /// Delegates with rate kind "B".
        /// </summary>
        public decimal ZwrocKursEksportowyDlaWaluty(decimal nr_waluty, PgSqlConnection conn_source)
        {
            return ZwrocKursDlaWaluty(nr_waluty, "B", conn_source);
        }

        /// <summary>
        /// Delegates with rate kind "P".
        /// </summary>
        public decimal ZwrocKursDetalicznyDlaWaluty(decimal nr_waluty, PgSqlConnection conn_source)
        {
            return ZwrocKursDlaWaluty(nr_waluty, "P", conn_source);
        }

        /// <summary>
        /// Returns the newest rate of the given kind for one currency in force on or before today.
        /// ExecuteScalar takes the first row of the date-descending result. With no row the result
        /// is 0, and a NULL kurs makes decimal.Parse throw on "". A connection opened here is
        /// closed in finally, while a caller's connection is left open.
        /// </summary>
        private decimal ZwrocKursDlaWaluty(decimal nr_waluty, string rodzaj_kursu, PgSqlConnection conn_source)
        {
            PgSqlConnection conn = conn_source;
            if (conn == null) conn = GetConnectionPostG();
            try
            {
                PgSqlCommand command = new PgSqlCommand("SELECT mk.kurs FROM kurs mk, tabela_kursow mtk" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE mtk.id_tabeli = mk.id_tabeli AND mtk.rodzaj = :rodzaj" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tAND mk.nr_waluty = :nr" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tAND date(data_obowiazywania) <= :dzisiaj" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\torder by data_obowiazywania desc ", conn);

                // Parameters are bound by name, so adding them in a different order from their use
                // in the SQL is harmless. The currency is bound as Double.
                command.Parameters.Add("nr", PgSqlType.Double).Value = nr_waluty;
                command.Parameters.Add("rodzaj", PgSqlType.VarChar, 1).Value = rodzaj_kursu;
                command.Parameters.Add("dzisiaj", PgSqlType.Date).Value = ZwrocDatePolnoc(DateTime.Now);
                object obj = command.ExecuteScalar();

                decimal res = 0;
                if (obj != null) res = decimal.Parse(obj.ToString());
                return res;
            }
            finally
            {
                if (conn_source == null) conn.Close();
            }
        }

        #region dicts
        /// <summary>
        /// Looks up the rate marked 0% with a zero percentage. The result is 0 when IsNotEmpty
        /// rejects the scalar, for example when no row matches.
        /// </summary>
        internal int ZwrocNumerStawkiZero()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				object wynik = new PgSqlCommand(@"select nr_stawki_vat from s_stawka_vat where procent_vat=0 and oznaczenie='0%'", conn).ExecuteScalar();
				int nr_stawki = 0;
				if (wynik.IsNotEmpty())
					nr_stawki = wynik.ToInt();
				return nr_stawki;
			}
        }

		/// <summary>
		/// Public wrapper that opens and disposes its own connection.
		/// </summary>
		public Dictionary<int, int> ZwrocStawkiVATSl() {
            using (PgSqlConnection conn = GetConnectionPostG()) {
                return ZwrocStawkiVATSl(conn);
            }
        }

		/// <summary>
		/// Maps VAT rate number to percentage. The decimal percentage is cast to int, which
		/// truncates toward zero (5.5 becomes 5). The rate number is parsed from text, so any
		/// numeric column type is accepted.
		/// </summary>
		internal Dictionary<int, int> ZwrocStawkiVATSl(PgSqlConnection conn)
		{
			Dictionary<int, int> sl_stawki_vat = new Dictionary<int, int>();

			PgSqlCommand cmd = new PgSqlCommand("select nr_stawki_vat, procent_vat from s_stawka_vat", conn);
			PgSqlDataReader dr_stawki_vat = cmd.ExecuteReader();
			while (dr_stawki_vat.Read())
			{
				sl_stawki_vat[int.Parse(dr_stawki_vat.GetValue(dr_stawki_vat.GetOrdinal("nr_stawki_vat")).ToString())]
					= (int)dr_stawki_vat.GetDecimal(dr_stawki_vat.GetOrdinal("procent_vat"));
			}

			dr_stawki_vat.Close();
			return sl_stawki_vat;
		}

        /// <summary>
        /// Each entry is number|designation|percent|default|original number. A NULL original number
        /// becomes "0", so consumers that split on '|' always get five fields unless a designation
        /// itself contains '|'.
        /// </summary>
        public List<string> ZwrocSlownikVAT()
        {
            List<string> stawki = new List<string>();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("select nr_stawki_vat, oznaczenie,procent_vat,domyslna, nr_stawki_vat_org from s_stawka_vat", conn);
                PgSqlDataReader dr_stawki_vat = cmd.ExecuteReader();
                while (dr_stawki_vat.Read())
                {
                    string nr_stawki_vat_org = "0";
                    if (!dr_stawki_vat.IsDBNull(4))
                        nr_stawki_vat_org = dr_stawki_vat.GetValue(4).ToString();
                    stawki.Add((dr_stawki_vat[0].ToString() + "|" + dr_stawki_vat[1].ToString() + "|" + dr_stawki_vat[2].ToString() + "|" + dr_stawki_vat[3].ToString() + "|" + nr_stawki_vat_org));
                }
                dr_stawki_vat.Close();

                return stawki;
            }
        }

        /// <summary>
        /// Wrapper that passes no connection.
        /// </summary>
        public Dictionary<string, decimal> ZwrocPrzelicznikiPrefiks()
        {
            return ZwrocPrzelicznikiPrefiks(null);
        }

        #endregion

		/// <summary>
		/// Returns a multiplier only for active prefixes whose przelicznik differs from 1, keyed by
		/// prefix text with the last duplicate winning.
		/// </summary>
		internal Dictionary<string, decimal> ZwrocPrzelicznikiPrefiks(PgSqlConnection conn_source)
        {
            Dictionary<string, decimal> prefiksy = new Dictionary<string, decimal>();
            PgSqlConnection conn = conn_source;
            using (conn = GetConnectionPostG())
            {
                PgSqlCommand command = new PgSqlCommand("select prefiks, przelicznik from s_prefiks where aktywny='T' and przelicznik <> 1", conn);
                PgSqlDataReader dr_prefiks = command.ExecuteReader();
                while (dr_prefiks.Read())
                {
                    prefiksy[dr_prefiks.GetString(0)] = dr_prefiks.GetDecimal(1);
                }
                dr_prefiks.Close();

                return prefiksy;
            }
        }
		/// <summary>
		/// Today's export rates as a currency→rate dictionary, using a connection of its own.
		/// </summary>
		public Dictionary<decimal, decimal> ZwrocKursyExportoweDlaWalutySl()
		{
			return ZwrocKursyExportoweDlaWalutySl(null);
		}

		/// <summary>
		/// Normalizes now to midnight and reads kind "B". Table id and number are dropped by
		/// ZwrocSlownik.
		/// </summary>
		public Dictionary<decimal, decimal> ZwrocKursyExportoweDlaWalutySl(PgSqlConnection conn_source)
		{
			return ZwrocSlownik(ZwrocKursyDlaWaluty("B", ZwrocDatePolnoc(DateTime.Now), conn_source));
		}

		/// <summary>
		/// Today's retail rates, using a connection of its own.
		/// </summary>
		public Dictionary<decimal, decimal> ZwrocKursyDetaliczneDlaWalutySl()
		{
			return ZwrocKursyDetaliczneDlaWalutySl(null);
		}

		/// <summary>
		/// Same as the export variant, but with rate kind "P".
		/// </summary>
		public Dictionary<decimal, decimal> ZwrocKursyDetaliczneDlaWalutySl(PgSqlConnection conn_source)
		{
			return ZwrocSlownik(ZwrocKursyDlaWaluty("P", ZwrocDatePolnoc(DateTime.Now), conn_source));
		}

        /// <summary>
        /// Rates of kind "K" for the given day. ZwrocKursyDlaWaluty shifts that day back before
        /// querying.
        /// </summary>
        public Dictionary<decimal, decimal> ZwrocKursyNBPDlaWalutySl(DateTime data)
        {
            return ZwrocSlownik(ZwrocKursyDlaWaluty("K", ZwrocDatePolnoc(data), null));
        }

		/// <summary>
		/// Splits each "a|b|c|d" string on '|' and maps the first field to the second through
		/// ToDecimal. Later fields are ignored, and a repeated currency keeps its last value.
		/// </summary>
		private Dictionary<decimal, decimal> ZwrocSlownik(string[] lista)
		{
			Dictionary<decimal, decimal> slownik = new Dictionary<decimal, decimal>();

			foreach (string str in lista)
			{
				string[] elem = str.Split(new char[] { '|' });
				slownik[elem[0].ToDecimal()] = elem[1].ToDecimal();
			}

			return slownik;
		}

		/// <summary>
		/// These four wrappers pass the date as given and no connection. The SQL compares only the
		/// date part, so the time of day does not matter.
		/// </summary>
		public string[] ZwrocKursyExportoweDlaWaluty(DateTime data)
		{
			return ZwrocKursyDlaWaluty("B", data, null);
		}

		public string[] ZwrocKursyDetaliczneDlaWaluty(DateTime data)
		{
			return ZwrocKursyDlaWaluty("P", data, null);
		}

        public string[] ZwrocKursySpecjalneDlaWaluty(DateTime data)
        {
            return ZwrocKursyDlaWaluty("N", data, null);
        }

        public string[] ZwrocKursyNBPDlaWaluty(DateTime data)
        {
            return ZwrocKursyDlaWaluty("K", data, null);
        }

		/// <param name="rodzaj_kursu">B - eksportowy; P - Detaliczny; K - NBP</param>
		private string[] ZwrocKursyDlaWaluty(string rodzaj_kursu, DateTime data, PgSqlConnection conn_source)
		{
			// For kind "K" only tables dated exactly on the shifted day match. For other kinds,
			// every rate from the newest table dated on or before data is returned. Each row
			// becomes number|rate|table id|table number, and no match gives an empty array.
			List<string> lista = new List<string>();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                string zapytanie = "";
                if (rodzaj_kursu == "K")
                {
                    zapytanie = @"SELECT mk.nr_waluty,mk.kurs,mtk.id_tabeli,mtk.numer_tabeli
								FROM kurs mk, tabela_kursow mtk
							   WHERE mtk.id_tabeli = mk.id_tabeli AND mtk.rodzaj = :rodzaj
								 AND date(data_obowiazywania) = date(:data)";

                    // bierzemy z dnia o dzien wczesniej
                    
                    // + mapujemy dni z sobotniego lub urzedowo wolnego, zamieniajac na piatek
                    // ogolnie szukamy (wstecz) wpisanej daty
                    data = data.AddDays(-1);
                    // Steps back one day at a time while DzienWolny reports a free day, then moves
                    // a Saturday to Friday. Called for a Monday, data first becomes Sunday. If
                    // Sunday is reported free it becomes Saturday, and if Saturday is not free the
                    // loop stops and the Saturday check moves it to Friday.
                    for (; DzienWolny(data,true); data = data.AddDays(-1)) ;
                    if(data.DayOfWeek==DayOfWeek.Saturday)data=data.AddDays(-1);
                }
                else
                {
                    // The subquery picks the newest table date of this kind. A currency missing
                    // from that table is absent from the result even when older tables list it.
                    zapytanie = @"SELECT mk.nr_waluty,mk.kurs,mtk.id_tabeli,mtk.numer_tabeli
						   FROM kurs mk, tabela_kursow mtk
						  WHERE mtk.id_tabeli = mk.id_tabeli AND mtk.rodzaj = :rodzaj
							and date(data_obowiazywania) <= date(:data)
							and date(data_obowiazywania) = (select max(date(data_obowiazywania))
															   from tabela_kursow
															   where rodzaj = :rodzaj and date(data_obowiazywania) <= date(:data))";
                }

                PgSqlCommand cmd_kursy = new PgSqlCommand(zapytanie, conn);

                // :rodzaj appears twice in the non-"K" query but is bound once by name.
                cmd_kursy.Parameters.AddWithValue("rodzaj", rodzaj_kursu);
                cmd_kursy.Parameters.AddWithValue("data", data);
                
				PgSqlDataReader dr_kursy = cmd_kursy.ExecuteReader();
				while (dr_kursy.Read())
				{
					lista.Add(
						dr_kursy[0].ToString() + "|" +
						dr_kursy[1].ToString() + "|" +
						dr_kursy[2].ToString() + "|" +
						dr_kursy[3].ToString());
				}
				dr_kursy.Close();


				return lista.ToArray();
			}
        }

        #endregion

        #region SetCeny
        /// <summary>
        /// Recomputes prices on order lines by looking up each article by its number, or by the
        /// substitute's number when that is set. Lines whose number matches no article are left
        /// unchanged. Rates are loaded through the wrappers, each on its own connection, before the
        /// main connection is opened. The customer price is also expressed in PLN through the
        /// export rate of the contractor's currency.
        /// </summary>
        public void PrzeliczCenyDlaKlienta(List<CLZamowienie> orders, DataRow dr_kontr, bool przelicz, List<Price> prices)
        {
            Dictionary<decimal, decimal> kursy_eksportowe = ZwrocKursyExportoweDlaWalutySl();
            ExchangeRates exchange =
                            new ExchangeRates(
                                new Rates.ProductPrefixRates(ZwrocPrzelicznikiPrefiks()),
                                new Rates.ExportExchangeRates(kursy_eksportowe),
                                new Rates.RetailExchangeRates(ZwrocKursyDetaliczneDlaWalutySl()),
                                new SVKursyWalut().ZwrocWaluteDomyslna());
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // One command is reused for every line, and only its cyvedorNumber value changes
                // per iteration.
                PgSqlCommand command_art = new PgSqlCommand("select art_id, prefiks, podstawowa_cena_zbytu, nr_waluty_zbytu, nr_grupy_rabatowej, cena_bazowa, nr_waluty_bazowej, ilosc_sprzedazna,narzut_cena_bazowa  from artykul where nr_cyvedor = :cyvedorNumber", conn);

                command_art.Parameters.Add("cyvedorNumber", PgSqlType.VarChar);

                SVMagazyn svmag = new SVMagazyn();
                int filia = int.Parse(dr_kontr["filia_id"].ToString());
                int magazyn = svmag.ZwrocGlownyMagazynFilii(filia, conn);

                foreach (CLZamowienie cl in orders)
                {
                    command_art.Parameters["cyvedorNumber"].Value = cl.NrCyvedor;
                    // A non-empty substitute number takes precedence over the requested article
                    // number.
                    if (!String.IsNullOrEmpty(cl.NrCyvedorZastepnika))
                    {
                        command_art.Parameters["cyvedorNumber"].Value = cl.NrCyvedorZastepnika;
                    }
                    PgSqlDataReader dr_art = command_art.ExecuteReader();

                    // Contractor id, currency and the negative-discount flag are reparsed on every
                    // line. An empty flag throws IndexOutOfRangeException.
                    int nr_kontr = int.Parse(dr_kontr["kontr_id"].ToString());
                    decimal nr_waluty = decimal.Parse(dr_kontr["nr_waluty"].ToString());
                    char wyliczanie_ujemnego_rabatu = dr_kontr["wyliczanie_ujemnego_rabatu"].ToString()[0];

                    // When several articles share a number, only the first row read is used.
                    if (dr_art.HasRows)
                    {
                        dr_art.Read();

                        int art_id = int.Parse(dr_art.GetValue(dr_art.GetOrdinal("art_id")).ToString());

                        string prefix = dr_art.GetValue(dr_art.GetOrdinal("prefiks")).ToString();
                        decimal cena_podst = decimal.Parse(dr_art.GetValue(dr_art.GetOrdinal("podstawowa_cena_zbytu")).ToString());
                        decimal nr_waluty_zbytu = decimal.Parse(dr_art.GetValue(dr_art.GetOrdinal("nr_waluty_zbytu")).ToString());
                        // These are parsed from text with no catch in this method, so a NULL
                        // column produces FormatException, which propagates to the caller.
                        int nr_grupy_rabatowej = int.Parse(dr_art.GetValue(dr_art.GetOrdinal("nr_grupy_rabatowej")).ToString());
                        decimal cena_bazowa = decimal.Parse(dr_art.GetValue(dr_art.GetOrdinal("cena_bazowa")).ToString());
                        // The markup-on-base-price flag is true only for the exact value "T".
                        bool narzut_cena = dr_art.GetValue(dr_art.GetOrdinal("narzut_cena_bazowa")).ToString() == "T";
                        decimal ilosc_sprzedazna = decimal.Parse(dr_art.GetValue(dr_art.GetOrdinal("ilosc_sprzedazna")).ToString());

                        // In this mode articles are skipped unless the ownership read from
                        // mpstany.s_prefiks (the other database "mpstany", here a schema) is "G"; the reader is left open by continue.
                        if (geparts && !kejparts)
                        {
                            if (new PgSqlCommand("select wlasnosc from mpstany.s_prefiks", conn).ExecuteScalar().ToString() != "G")
                                continue;
                        }

                        if (cl.NrCyvedorZastepnika != "" || przelicz)
                        {
                            // The article is built from the fetched columns rather than from a
                            // DataRow. The sales currency is cast to int.
                            var article = new ArticleDataRowMapped(art_id, nr_grupy_rabatowej, prefix, cena_bazowa, (int)nr_waluty_zbytu, cena_podst, narzut_cena);
                            var generator = new ArticlePricesGenerator();
                            ArticlePrice articleSalesPrice = generator.RecalculateArticlePrices(nr_kontr, wyliczanie_ujemnego_rabatu, (int)nr_waluty, magazyn, conn, exchange, article);

                            cl.CenaDetaliczna = articleSalesPrice.RetailPrice.Value;
                            cl.CenaKontrahent = articleSalesPrice.CustomerPrice.Value;
                            // The customer price in the contractor's currency times that
                            // currency's export rate, rounded. For example, 100.00 at 4.30 gives
                            // 430.00. A currency missing from kursy_eksportowe throws
                            // KeyNotFoundException.
                            cl.CenaKontrPLN = (articleSalesPrice.CustomerPrice.Value * kursy_eksportowe[nr_waluty]).RoundAmount();
                            cl.IloscSprzedazna = ilosc_sprzedazna;
                        }
                    }
                    dr_art.Close();
                }

                return;
            }
        }

        /// <summary>
        /// FIFO purchase price of one article in one warehouse, or 0 when there is no magazyn row.
        /// On a null conn it opens a connection and closes it in finally, leaving a caller's
        /// connection open.
        /// </summary>
        public decimal ZwrocCeneFIFOArt(decimal art_id, int nr_magazynu, PgSqlConnection conn)
        {
            PgSqlConnection conn_source = conn;
            if (conn == null)
                conn = GetConnectionPostG();
            try
            {

                PgSqlCommand command = new PgSqlCommand("select cena_zakupu_fifo from magazyn where nr_magazynu = :nrm and art_id = :aid", conn);
                command.Parameters.AddWithValue("aid", art_id);
                command.Parameters.AddWithValue("nrm", nr_magazynu);
                object obj = command.ExecuteScalar();

                decimal cena = 0;
                if (obj != null) cena = decimal.Parse(obj.ToString());
                return cena;
            }
            finally
            {
                if (conn_source == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Average purchase price with the same lookup, zero default and connection handling as the
        /// FIFO variant.
        /// </summary>
        public decimal ZwrocCeneSredniaArt(decimal art_id, int nr_magazynu, PgSqlConnection conn)
        {
            PgSqlConnection conn_source = conn;
            if (conn == null)
                conn = GetConnectionPostG();
            try
            {
                PgSqlCommand command = new PgSqlCommand("select cena_zakupu_srednia from magazyn where nr_magazynu = :nrm and art_id = :aid", conn);
                command.Parameters.AddWithValue("aid", art_id);
                command.Parameters.AddWithValue("nrm", nr_magazynu);
                object obj = command.ExecuteScalar();

                decimal cena = 0;
                if (obj != null) cena = decimal.Parse(obj.ToString());
                return cena;
            }
            finally
            {
                if (conn_source == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Last purchase price with the same lookup, zero default and connection handling as the
        /// FIFO variant.
        /// </summary>
        internal decimal ZwrocCeneOstatniaArt(decimal art_id, int nr_magazynu, PgSqlConnection conn)
        {
            PgSqlConnection conn_source = conn;
            if (conn == null)
                conn = GetConnectionPostG();
            try
            {

                PgSqlCommand command = new PgSqlCommand("select cena_zakupu_ostatnia from magazyn where nr_magazynu = :nrm and art_id = :aid", conn);
                command.Parameters.AddWithValue("aid", art_id);
                command.Parameters.AddWithValue("nrm", nr_magazynu);
                object obj = command.ExecuteScalar();

                decimal cena = 0;
                if (obj != null) cena = decimal.Parse(obj.ToString());
                return cena;
            }
            finally
            {
                if (conn_source == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Same query as ZwrocKursDlaWaluty with the kind given as a char. It returns the newest
        /// rate on or before today, or 0 when none exists.
        /// </summary>
        public decimal ZwrocKursWaluty(decimal nr_waluty, char rodzaj_kursu, PgSqlConnection conn)
        {
            PgSqlConnection conn_source = conn;
            if (conn == null) conn = GetConnectionPostG();
            try
            {
                PgSqlCommand command = new PgSqlCommand("SELECT mk.kurs FROM kurs mk, tabela_kursow mtk" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE mtk.id_tabeli = mk.id_tabeli AND mtk.rodzaj = :rodzaj" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tAND mk.nr_waluty = :nr" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\tAND date(data_obowiazywania) <= :dzisiaj" +
                                "\r\n\t\t\t\t\t\t\t\t\t\t\t\torder by data_obowiazywania desc ", conn);
                command.Parameters.Add("nr", PgSqlType.Double).Value = nr_waluty;
                command.Parameters.Add("rodzaj", PgSqlType.VarChar, 1).Value = rodzaj_kursu;
                command.Parameters.Add("dzisiaj", PgSqlType.Date).Value = ZwrocDatePolnoc(DateTime.Now);
                object obj = command.ExecuteScalar();

                decimal res = 0;
                if (obj != null) res = decimal.Parse(obj.ToString());
                return res;
            }
            finally
            {
                if (conn_source == null) conn.Close();
            }
        }

        /// <summary>
        /// Odczytuje rabat dla klienta i grupy rabatowej.
        /// </summary>
        public decimal ZwrocRabatKontrahenta(int kontr_id, ArticleInformation art, out char kurs_specjalny, PgSqlConnection conn_source) {
            // Extended mode never sets kurs_specjalny, so it stays 'N'. Only the standard path can
            // change it from the discount row.
            decimal rabat = 0;
            kurs_specjalny = 'N';

           if(DiscountGroupConfig.isExtendedMode()){
                rabat = ZwrocRabatKontrahenta_ksztaltowanieCeny(art, kontr_id, conn_source);
            }else{
                rabat = ZwrocRabatKontrahentaStandard(kontr_id, art.DiscountGroupId, out kurs_specjalny, conn_source);
            }
            return rabat;
        }
        /// <summary>
        /// Requires an open connection, since Dapper's QuerySingleOrDefault is called on it
        /// directly. That call throws when more than one contractor row matches, and a missing or
        /// NULL profile becomes 0. An individual discount overrides the profile value only when it
        /// is non-zero, so an individual 0 falls back to the profile discount.
        /// </summary>
        private decimal ZwrocRabatKontrahenta_ksztaltowanieCeny(ArticleInformation art, int kontr_id, PgSqlConnection conn_source){
            PgSqlConnection conn = conn_source;
            string sqll = @"select nr_profilu_rabat from mbiz.kontrahent where kontr_id = :kid";
            int discoutProfilId = conn.QuerySingleOrDefault<int?>(sqll, new { kid = kontr_id }) ?? 0;
            //---- now need take value for this profile.. no can be individual discout ------///
            DiscoutGroupContractorValue manager = new DiscoutGroupContractorValue(new Utilities.ConnectionHandler.SimpleConnectionHandler());
            ArticleGroupComboBoxServiceSource serviceSource = new ArticleGroupComboBoxServiceSource(new Utilities.ConnectionHandler.SimpleConnectionHandler());
            DiscoutGroupPosition discoutGroup = serviceSource.GetPositionForArticleById((int)art.ArticleId, art.BasePrice);
            DiscoutGroupContractorValue.ContractorDiscouts discoutValues = manager.GetContractorDiscoutByArticleId(kontr_id, discoutProfilId, discoutGroup);
            decimal rabat = discoutValues.ProfileDiscoutValue;
            if (discoutValues.IndividualValue != 0)
            {
                rabat = discoutValues.IndividualValue;
            }
            return rabat;        
        }
        /// <summary>
        /// The union returns the contractor's own discount tagged 'R' and the profile discount
        /// tagged 'P', in no guaranteed order. A 'P' first row is replaced by the following row, so
        /// the own discount wins either way. Rows (P 10, R 15) and (R 15, P 10) both give 15. A
        /// profile row alone gives its value with 'N', and no rows gives 0 with 'N'.
        /// </summary>
        private decimal ZwrocRabatKontrahentaStandard(int kontr_id, int nr_grrab, out char kurs_specjalny, PgSqlConnection conn_source){
            kurs_specjalny = 'N';
            PgSqlConnection conn = conn_source;
            if (conn == null) conn = GetConnectionPostG();

            PgSqlCommand cmdRabat = new PgSqlCommand(@"select rabat_procentowy, kurs_specjalny, 'R' from rabat where kontr_id=:kid and nr_grupy_rabatowej=:nrrab
						union all
						select wartosc, 'N', 'P' from rabat_profil rp, kontrahent k where k.kontr_id=:kid and rp.nr_profilu=k.nr_profilu_rabat and rp.nr_grupy_rabatowej=:nrrab", conn);

            try
            {
                cmdRabat.Parameters.AddWithValue("kid", kontr_id);
                cmdRabat.Parameters.AddWithValue("nrrab", nr_grrab);
                PgSqlDataReader dr_rabat = cmdRabat.ExecuteReader();

                decimal r = 0;
                if (dr_rabat.HasRows)
                {
                    dr_rabat.Read();
                    r = dr_rabat.GetDecimal(0);
                    // The first character of kurs_specjalny is taken, so an empty value throws
                    // IndexOutOfRangeException.
                    kurs_specjalny = dr_rabat.GetValue(1).ToString()[0];
                    string rodzaj_rabatu = dr_rabat.GetString(2);
                    if (dr_rabat.Read() && rodzaj_rabatu == "P")
                    {
                        r = dr_rabat.GetDecimal(0);
                        kurs_specjalny = dr_rabat.GetValue(1).ToString()[0];
                    }
                }
                dr_rabat.Close();
                return r;
            }
            finally
            {
				if (conn_source == null) conn.Close();
            }
        }

        #endregion

        #region SetStawkeVAT

        /// <summary>
        /// Returns every column and row of s_stawka_vat as one detached DataTable.
        /// </summary>
        public DataTable ZaladujTabeleStawkiVAT()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlDataAdapter da = new PgSqlDataAdapter(@"select * from s_stawka_vat", conn);	
				DataSet ds = new DataSet();
				da.Fill(ds);
				return ds.Tables[0];
			}
		}

		/// <summary>
		/// The row update and the default flag run in one transaction. On any exception it rolls
		/// back, logs and returns false. With domyslna "T" all rows are cleared first and then this
		/// rate is set, leaving one default. Any other value leaves every default flag, including
		/// this row's, unchanged.
		/// </summary>
		public bool EdytujStawkeVat(int nr_stawki, string domyslna, string aktywna, string oznaczenie, string fisk_char, string fisk_int)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction transakcja = conn.BeginTransaction();

				try
				{
                    PgSqlCommand command = new PgSqlCommand(@"update s_stawka_vat set oznaczenie=:ozn, aktywna=:akt, fisk_char=:fc, fisk_int=:fi
										where nr_stawki_vat=:nr", conn);
                    command.Parameters.AddWithValue("ozn", oznaczenie);
                    command.Parameters.AddWithValue("akt", aktywna);
                    command.Parameters.AddWithValue("fc", fisk_char);
                    command.Parameters.AddWithValue("fi", fisk_int);
                    command.Parameters.AddWithValue("nr", nr_stawki);
                    command.ExecuteNonQuery();

					if (domyslna == "T")
					{
                        new PgSqlCommand(@"update s_stawka_vat set domyslna='N'", conn).ExecuteNonQuery();
                        new PgSqlCommand(@"update s_stawka_vat set domyslna='T' where nr_stawki_vat=" + nr_stawki.ToString(), conn).ExecuteNonQuery(); ;
					}

					transakcja.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transakcja.Rollback();

					SVLog log = new SVLog();
					log.ZapiszBlad("EdytujStawkeVat", "", ex);

					return false;
				}
			}
		}

		/// <summary>
		/// Inserts a new rate that starts as non-default, then applies the same default handling as
		/// EdytujStawkeVat. It returns false after rollback and logging on any failure.
		/// </summary>
		public bool ZapiszStawkeVat(string domyslna, string aktywna, string oznaczenie, int procent, string fisk_char, string fisk_int)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction transakcja = conn.BeginTransaction();

				try
				{
					// The next number is max+1; COALESCE makes it 1 on an empty table.
					int nr_stawki = int.Parse(new PgSqlCommand(@"select coalesce(max(nr_stawki_vat), 0)+1 from s_stawka_vat", conn).ExecuteScalar().ToString());

					PgSqlCommand command = new PgSqlCommand(@"insert into s_stawka_vat
								(nr_stawki_vat, oznaczenie, procent_vat, aktywna, domyslna, fisk_char, fisk_int)
									values
								(:nr, :ozn, :pr, :akt, 'N', :fc, :fi)", conn);
                    command.Parameters.AddWithValue("ozn", oznaczenie);
                    command.Parameters.AddWithValue("akt", aktywna);
                    command.Parameters.AddWithValue("fc", fisk_char);
                    command.Parameters.AddWithValue("fi", fisk_int);

                    command.Parameters.AddWithValue("nr", nr_stawki);
                    command.Parameters.AddWithValue("pr", procent);

                    command.ExecuteNonQuery();

					if (domyslna == "T")
					{
						new PgSqlCommand(@"update s_stawka_vat set domyslna='N'", conn).ExecuteNonQuery();
                        new PgSqlCommand(@"update s_stawka_vat set domyslna='T' where nr_stawki_vat=" + nr_stawki.ToString(), conn).ExecuteNonQuery(); ;
					}

					transakcja.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transakcja.Rollback();

					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszStawkeVat", "", ex);

					return false;
				}
			}
		}

		#endregion

		#region ModyfikacjaCenDetalicznych

		/// <summary>
		/// Zmienia ceny detaliczne artykulow wyliczajac je na podstawie nowej marzy lub wartosci
		/// </summary>
		/// <param name="parametr">0 - Pomin artykuly ponizej min.marzy; 1 - Kopiuj cene min. marzy; 2 - Nie uwzgledniaj min.marzy</param>
		public bool ModyfikacjaCenDetalicznych(int nr_grupy, string prefix, int ktora_cena_zak, decimal procent, int uzyt_id, int nr_magazynu, int parametr, bool bezREG)
		{
            // A clone of the installed UI culture's format with '.' as decimal separator. Together
            // with the comma replacement below, "25,5" and "25.5" both parse as 25.5.
            System.Globalization.NumberFormatInfo nfi = null;
            nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = ".";

            using (PgSqlConnection conn = GetConnectionPostG())
			{
				// A prefix longer than three characters returns false before any query runs.
				if (prefix.Length > 3)
					return false;

                SVInne svinne = new SVInne();
				decimal MinMarzaProcent = Decimal.Parse(svinne.OdczytajWartoscUstawienia("marza_minimalna", conn).Replace(',', '.'), nfi);

				// Without filters every article matches. A prefix replaces the group filter rather
				// than adding to it, so group 5 with prefix "AB" filters on prefix only. bezREG
				// appends the exclusion of kind 'K' to whichever filter is active.
				string gr_rab_filtr = " 1=1 ";
				if (nr_grupy > 0) gr_rab_filtr = " nr_grupy_rabatowej=" + nr_grupy.ToString();
				if (prefix != "") gr_rab_filtr = " prefiks=:prefiks";
				if (bezREG) gr_rab_filtr += " and a.rodzaj <> 'K' ";

                // Only articles with modyf_cen_det='T' that have a row in the chosen warehouse are
                // selected, and all rows are buffered before any update runs.
                PgSqlCommand cmd_zarts = new PgSqlCommand(@"select a.art_id, podstawowa_cena_zbytu, nr_waluty_zbytu, cena_zakupu_fifo, cena_zakupu_srednia, cena_zakupu_ostatnia, prefiks
										from artykul a, magazyn m where modyf_cen_det='T' and m.nr_magazynu=:nrmag and m.art_id=a.art_id and " + gr_rab_filtr, conn);

				cmd_zarts.Parameters.AddWithValue("nrmag", nr_magazynu);
				if (prefix != "") cmd_zarts.Parameters.AddWithValue("prefiks", prefix);

				Dictionary<decimal, decimal> kursy_eksportowe = ZwrocKursyExportoweDlaWalutySl();
				Dictionary<decimal, decimal> kursy_detaliczne = ZwrocKursyDetaliczneDlaWalutySl();
				Dictionary<string, decimal> przelicznik_prefix = ZwrocPrzelicznikiPrefiks();
                SVKursyWalut svkw = new SVKursyWalut();
				int wal_dom = svkw.ZwrocWaluteDomyslna();

                // One update command is reused, with its price bound as Double and its id as Int.
                PgSqlCommand cmdUpdate = new PgSqlCommand("update artykul set podstawowa_cena_zbytu=:cena where art_id=:aid", conn);
				cmdUpdate.Parameters.Add("cena", PgSqlType.Double);
				cmdUpdate.Parameters.Add("aid", PgSqlType.Int);

				SVHistoria svhist = new SVHistoria();
				Dictionary<int, List<string>> pola_historia = new Dictionary<int, List<string>>();

                DataSet ds_zart = new DataSet();
                new PgSqlDataAdapter(cmd_zarts).Fill(ds_zart);

                foreach (DataRow dr_zart in ds_zart.Tables[0].Rows)
                {
                        int art_id = dr_zart[0].ToInt();
                        decimal stara_cena_det = dr_zart[1].ToDecimal();
                        int waluta = dr_zart[2].ToInt();
                        decimal cena_fifo = dr_zart[3].ToDecimal();
                        decimal cena_srednia = dr_zart[4].ToDecimal();
                        decimal cena_ostatnia = dr_zart[5].ToDecimal();

                        // Selects 0 for FIFO, 1 for average and 2 for last purchase price. Any
                        // other value keeps -1, and the new price is then derived from the current
                        // retail price instead.
                        decimal cena_zak_wyb = -1;

                        if (ktora_cena_zak >= 0)
                        {
                            if (ktora_cena_zak==0) cena_zak_wyb = cena_fifo;
                            if (ktora_cena_zak==1) cena_zak_wyb = cena_srednia;
                            if (ktora_cena_zak==2) cena_zak_wyb = cena_ostatnia;
                        }

                        decimal cena_det_plnbr = 0;

                        if (cena_zak_wyb > -1)
                        {
                            // A positive procent is a margin on the selling price: cost 80 at 20
                            // gives 80/0.8 = 100. Zero or a negative procent is a markup on cost:
                            // cost 80 at -25 gives 20 + 80 = 100, and 0 leaves the cost.
                            if (procent > 0)
                                cena_det_plnbr = cena_zak_wyb / (1 - procent / 100);
                            else
                                cena_det_plnbr = -procent * cena_zak_wyb /100 + cena_zak_wyb;
                        }
                        else
                        {
                            string prefix_ = dr_zart["prefiks"].ToString();
                            ExchangeRates exchange = new ExchangeRates(new Rates.ProductPrefixRates(przelicznik_prefix),
                                                                        new Rates.ExportExchangeRates(kursy_eksportowe),
                                                                        new Rates.RetailExchangeRates(kursy_detaliczne), wal_dom);
                            // The current retail price is converted to PLN through the exchange
                            // rates, then procent is applied with ToGrossWorth.
                            var retailPrice = RetailPrice.From(new Sprzedaz.Prices.Params.ArticleExchangeParams(waluta, stara_cena_det, prefix_), exchange, wal_dom);
                            cena_det_plnbr = retailPrice.ValueInPLN.ToGrossWorth(procent);
                        }

						// The minimum-margin comparison price always uses the FIFO cost, whichever
						// purchase price was chosen. minmarza records the breach for every
						// parametr, but only 1 raises the price to this value.
						decimal cena_porownanie = (cena_fifo / MinMarzaProcent.FromDiscountPercent()).RoundAmount();
                        bool minmarza=false;
                        if (cena_det_plnbr < cena_porownanie)
                        {
						    if (parametr == 1) cena_det_plnbr = cena_porownanie;
                            minmarza = true;
						}

                        // Converts to the article's sales currency by dividing by its retail rate.
                        // For example, 430 at 4.30 gives 100. A currency missing from
                        // kursy_detaliczne throws KeyNotFoundException.
                        if (waluta != wal_dom)
                            cena_det_plnbr = cena_det_plnbr / kursy_detaliczne[waluta];

                        cena_det_plnbr = cena_det_plnbr.RoundAmount();

                        cmdUpdate.Parameters["aid"].Value = art_id;
                        cmdUpdate.Parameters["cena"].Value = cena_det_plnbr;

                        // Each update executes immediately. Entries of the form
                        // "podstawowa_cena_zbytu=new|old" are collected per art_id, so repeated
                        // rows for one article append to the same list.
                        if (minmarza==false || (minmarza==true && parametr!=0))
                        {
                            cmdUpdate.ExecuteNonQuery();

                            List<string> natransakcji;
                            if (!pola_historia.TryGetValue(art_id, out natransakcji))
                            {
                                natransakcji = new System.Collections.Generic.List<string>(); ;
                                pola_historia[art_id] = natransakcji;
                            }

                            natransakcji.Add("podstawowa_cena_zbytu=" + cena_det_plnbr.ToString() + "|" + stara_cena_det.ToString());
                        }
                }

                // History is written once, after the loop. If the loop throws, the updates already
                // executed remain and no history is recorded for them.
                svhist.ZapiszWHistoriiGrupe(uzyt_id, "ARTYKUL", pola_historia);

				return true;
			}

		}

		#endregion

		#region OdczytywanieCenyWSprzedazy

		/// <summary>
		/// Retail-only pricing, in which the customer price is set equal to the retail price.
		/// Unlike ZwrocCenyVatNew, it also rejects articles not marked oferowany and always applies
		/// the article's own VAT rate. Exceptions are logged with the last prefix and rethrown.
		/// </summary>
		public void ZwrocCenyDetal(List<CLZamowienie> listaNrCyvedor)
		{
            string prefix = "";
            using (PgSqlConnection conn = GetConnectionPostG())
			{
                try
                {
                    // dane do przeliczania cen detlicznego
                    SVKursyWalut svkw = new SVKursyWalut();
                    int waluta_podstawowa = svkw.ZwrocWaluteDomyslna(conn);
                    Dictionary<string, decimal> przelicznik_prefix = ZwrocPrzelicznikiPrefiks(conn);
                    Dictionary<int, int> sl_stawki_vat = ZwrocStawkiVATSl(conn);
                    Dictionary<decimal, decimal> kursy_eksportowe = ZwrocKursyExportoweDlaWalutySl(conn);
                    Dictionary<decimal, decimal> kursy_detaliczne = ZwrocKursyDetaliczneDlaWalutySl(conn);
                    SVArtykul svart = new SVArtykul();

                    foreach (CLZamowienie cl in listaNrCyvedor)
                    {
                        decimal wsp_energi;
                        // The article lookup uses a fixed warehouse argument of 1 instead of a
                        // branch's main warehouse.
                        DataRow dr = svart.ZaladujArtykulZastepnik(cl.NrCyvedor, out wsp_energi, 0, 1, conn);
                        if (dr == null)
                        {
                            cl.BrakArtykulu();
                            continue;
                        }

                        if (dr["rodzaj"].ToString() == "K")
                        {
                            cl.ArtykulNieaktywny();
                            continue;
                        }

                        prefix = dr["prefiks_indeks"].ToString();

                        int nr_stawki_vat = int.Parse(dr["nr_stawki_vat"].ToString());
                        int nr_waluty_zbytu = int.Parse(dr["nr_waluty_zbytu"].ToString());
                        decimal podstawowa_cena_zbytu = 0;
                        // A NULL base price is treated as 0, which makes the check below mark the
                        // line inactive.
                        if (!dr.IsNull("podstawowa_cena_zbytu"))
                            podstawowa_cena_zbytu = decimal.Parse(dr["podstawowa_cena_zbytu"].ToString());
                        string aktywny = dr["aktywny"].ToString();
                        string prefiks = dr["prefiks"].ToString();
                        int ilosc_sprzedazna = int.Parse(dr["ilosc_sprzedazna"].ToString());

                        if (aktywny == "N" || podstawowa_cena_zbytu == 0 || dr["oferowany"].ToString() == "N")
                        {
                            cl.ArtykulNieaktywny();
                            continue;
                        }

                        // A new ExchangeRates is built for each line from the same preloaded
                        // dictionaries, so every line sees identical rates.
                        ExchangeRates exchange = new ExchangeRates(new Rates.ProductPrefixRates(przelicznik_prefix),
                                                                        new Rates.ExportExchangeRates(kursy_eksportowe),
                                                                        new Rates.RetailExchangeRates(kursy_detaliczne), waluta_podstawowa);

                        RetailPrice retailPrice = RetailPrice.From(new Sprzedaz.Prices.Params.ArticleExchangeParams(nr_waluty_zbytu, podstawowa_cena_zbytu, prefiks), exchange, waluta_podstawowa);

                        cl.CenaDetaliczna = retailPrice.Value;
                        cl.CenaDetPLN = retailPrice.ValueInPLN;
                        cl.CenaKontrahent = retailPrice.Value;
                        // An article whose rate number is missing from the dictionary throws
                        // KeyNotFoundException, which is logged with its prefix and rethrown.
                        cl.Vat = (decimal)sl_stawki_vat[nr_stawki_vat];
                        cl.IloscSprzedazna = ilosc_sprzedazna;
                    }

                    return;
                }
                catch (Exception ex)
                {
					SVLog log = new SVLog();
					log.ZapiszBlad("ZwrocCenyDetal", prefix, ex);
                    throw;
				}
			}
		}
       
        #endregion
    }
}
