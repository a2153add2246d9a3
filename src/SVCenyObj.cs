/*
 * Computes article prices from PostgreSQL data, first a retail price in a chosen currency and then
 * a price for a given customer. The retail price multiplies the stored sale price by a per-prefix
 * conversion factor and a retail rate. It then divides by the export rate of the target currency.
 * Rate tables, conversion factors, the default currency and the connection are loaded lazily on
 * first use and kept for the life of the instance. Special prices and discounts are queried one at
 * a time for the first ten calls. After that they come from whole per-customer tables held in
 * memory, which are reloaded whenever the customer id changes.
 */
using System;
using System.Collections.Generic;

using System.Data;



using Devart.Data.PostgreSql;



namespace SelroTro.MotoDB
{
    /// <summary>
    /// Every cache here belongs to one instance, so rates and the default currency stay as they
    /// were first read until a new instance is made.
    /// </summary>
    public class SVCenyObj : SVCeny
    {
        /// <summary>
        /// Klasa przechowująca wyliczone ceny dla innych kontrahentów
        /// </summary>
        private class CLArtykulCeny
        {
            /// <summary>
            /// Explicit backing fields are needed because DajArtCen passes them as out arguments to
            /// TryParse, which a property cannot take.
            /// </summary>
            private int id_artykulu;
            private string prefiks;
            private int nr_grupy_rabatowej;
            private int nr_stawki_vat;
            private decimal podstawowa_cena_zbytu;
            private int nr_waluty_zbytu;
            private int nr_waluty_bazowej;
            private decimal cena_bazowa;

            public int Id_artykulu { get { return id_artykulu; } set { id_artykulu = value; } }
            public string Prefiks { get { return prefiks; } set { prefiks = value; } }
            public int Nr_grupy_rabatowej { get { return nr_grupy_rabatowej; } set { nr_grupy_rabatowej = value; } }
            public int Nr_stawki_vat { get { return nr_stawki_vat; } set { nr_stawki_vat = value; } }
            public decimal Podstawowa_cena_zbytu { get { return podstawowa_cena_zbytu; } set { podstawowa_cena_zbytu = value; } }
            public int Nr_waluty_zbytu { get { return nr_waluty_zbytu; } set { nr_waluty_zbytu = value; } }
            public int Nr_waluty_bazowej { get { return nr_waluty_bazowej; } set { nr_waluty_bazowej = value; } }
            public decimal Cena_bazowa { get { return cena_bazowa; } set { cena_bazowa = value; } }

            SVLog svLog;
            /// <summary>
            /// Created on first access, so an article that passes every check never builds a
            /// logger.
            /// </summary>
            private SVLog SvLog
            {
                get
                {
                    if (svLog == null)
                        svLog = new SVLog();
                    return svLog;
                }
            }

            /// <summary>
            /// Zwraca wszystkie ceny dla danego artykułu.
            /// Id_artykulu i Prefiks ustawiane na podstawie id_artykulu i prefiksu z obiektu
            /// </summary>
            public static CLArtykulCeny DajArtCen(int id_artykulu, PgSqlConnection conn)
            {
                string 
                sql =  "SELECT ART_ID,PREFIKS,PODSTAWOWA_CENA_ZBYTU,NR_WALUTY_ZBYTU,nr_waluty_bazowej, NR_GRUPY_RABATOWEJ,CENA_BAZOWA, NR_WALUTY_ZBYTU " +
                            "FROM ARTYKUL " +
                            "WHERE ART_ID = :ART_ID";

                DataSet ds = new DataSet();

                PgSqlCommand myCommand = new PgSqlCommand(sql, conn);

                // The parameter name matches the :ART_ID placeholder in the query text.
                myCommand.Parameters.Add(new PgSqlParameter("ART_ID", id_artykulu));

                PgSqlDataAdapter myDataAdapter = new PgSqlDataAdapter(myCommand);
                myDataAdapter.Fill(ds);

                // The article must exist: an empty result makes Rows[0] throw instead of returning
                // null.
                DataRow dr = ds.Tables[0].Rows[0];

                CLArtykulCeny artCen = new CLArtykulCeny();


                // Every column is read as text and parsed, and a database NULL turns into an empty
                // string that fails TryParse. Any failure logs the requested id and returns null,
                // so callers never get a partly filled object.
                if (!int.TryParse(dr["ART_ID"].ToString(), out artCen.id_artykulu))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w identyfikatorze artykułu: " + id_artykulu.ToString(), null);
                    return null;
                }
                artCen.Prefiks = dr["PREFIKS"].ToString();

                // Prefiks is later used as the key into Przeliczniki; a two-letter value such as
                // "PL" passes, while one letter or four letters are rejected.
                if (artCen.Prefiks.Length < 2 || artCen.Prefiks.Length > 3)
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu PREFIKS, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }

                if (!decimal.TryParse(dr["PODSTAWOWA_CENA_ZBYTU"].ToString(), out artCen.podstawowa_cena_zbytu))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu PODSTAWOWA_CENA_ZBYTU, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }

                if (!int.TryParse(dr["NR_WALUTY_ZBYTU"].ToString(), out artCen.nr_waluty_zbytu))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu NR_WALUTY_ZBYTU, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }

                // The query writes this column in lower case; DataRow lookup by name falls back to
                // a case-insensitive match when the exact spelling is absent.
                if (!int.TryParse(dr["NR_WALUTY_BAZOWEJ"].ToString(), out artCen.nr_waluty_bazowej))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu NR_WALUTY_BAZOWEJ, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }


                if (!int.TryParse(dr["NR_GRUPY_RABATOWEJ"].ToString(), out artCen.nr_grupy_rabatowej))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu NR_GRUPY_RABATOWEJ, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }
                if (!decimal.TryParse(dr["CENA_BAZOWA"].ToString(), out artCen.cena_bazowa))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu CENA_BAZOWA, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }
                if (!int.TryParse(dr["NR_WALUTY_ZBYTU"].ToString(), out artCen.nr_waluty_zbytu))
                {
                    artCen.SvLog.ZapiszBlad("DajArtCen", "Błąd w polu NR_WALUTY_ZBYTU, artykułu(ART_ID): " + id_artykulu.ToString(), null);
                    return null;
                }

                return artCen;
            }
        }
        /// <summary>
        /// One discount per discount group, with its special-rate flag; profile discounts always
        /// carry 'N'.
        /// </summary>
        private class RabatKontrahenta
        {
            public int nrGrupyRabatowej;
            public decimal rabat;
            public char kursSpecjalny;
        }

        /// <summary>
        /// Maps a currency number to its export rate. Loaded on first read, and ZwrocCeneDetaliczna
        /// divides by it to reach the target currency.
        /// </summary>
        public Dictionary<decimal, decimal>    KursExportowy
        {
            get
            {
                if (kursExportowy == null)
                {
                    kursExportowy = ZwrocKursyExportoweDlaWalutySl(Conn);
                }
                return kursExportowy;
            }
        }
        /// <summary>
        /// Maps a currency number to the retail rate that ZwrocCeneDetaliczna multiplies the sale
        /// price by.
        /// </summary>
        public Dictionary<decimal, decimal> KursDetaliczny
        {
            get
            {
                if (kursDetaliczny == null)
                {
                    kursDetaliczny = ZwrocKursyDetaliczneDlaWalutySl(Conn);
                }
                return kursDetaliczny;
            }
        }
        /// <summary>
        /// Conversion factors keyed by article prefix; they are applied only to articles whose sale
        /// currency is not the default one.
        /// </summary>
        public Dictionary<string, decimal> Przeliczniki
        {
            get
            {
                if (przeliczniki == null)
                {
                    przeliczniki = ZwrocPrzelicznikiPrefiks(Conn);
                }
                return przeliczniki;
            }
        }

        SVKontrahent svKontrahent;
        public SVKontrahent SvKontrahent
        {
            get
            {
                if (svKontrahent == null)
                    svKontrahent = new SVKontrahent();
                return svKontrahent;
            }
        }
        SVKursyWalut svKursyWalut;
        public SVKursyWalut SvKursyWalut
        {
            get
            {
                if (svKursyWalut == null)
                    svKursyWalut = new SVKursyWalut();
                return svKursyWalut;
            }
        }
        private Dictionary<decimal, decimal> kursExportowy;
        private Dictionary<decimal, decimal> kursDetaliczny;
        private Dictionary<string, decimal> przeliczniki;

        private PgSqlConnection conn;
        /// <summary>
        /// Uses the connection passed to the constructor, or opens one with GetConnectionPostG on
        /// first use.
        /// </summary>
        private PgSqlConnection Conn
        {
            get
            {
                if (conn == null)
                {
                    conn = GetConnectionPostG();
                }
                return conn;
            }

        }
        private int nrWalutyDomyslnej;
        /// <summary>
        /// A separate flag records that the value was read. The query therefore runs only once,
        /// even if the default currency number is 0.
        /// </summary>
        public int NrWalutyDomyslnej
        {
            get
            {
                if (czyPobranaWalutaDomyslna == false)
                {
                    nrWalutyDomyslnej = SvKursyWalut.ZwrocWaluteDomyslna(Conn);
                    czyPobranaWalutaDomyslna = true;
                }
                return nrWalutyDomyslnej;
            }
        }
        //Mechanizm do zabezpieczenia przed wielokrotnym wykonywaniem jednego GET'a 
        private int rabatyKontrahentaCounter = 0;
        /// <summary>
        /// DajRabatKontrahenta queries the database directly on calls 1 to 10, and from call 11 on
        /// it uses a whole per-customer table. The counter is never reset.
        /// </summary>
        private readonly int RABATY_KONTRAHENTA_LIMIT = 10;
        private Dictionary<int, RabatKontrahenta> rabatyKontrahenta = null;
        /// <summary>
        /// Customer id whose discounts are held in rabatyKontrahenta; a different id forces a
        /// reload.
        /// </summary>
        private int rabatyKontrahentaKontrId;
        private int cenySpecjalneCounter = 0;
        /// <summary>
        /// Same switch for special prices: ten direct queries, then a per-customer table whose
        /// owner is cenySpecjalneKontrId.
        /// </summary>
        private readonly int CENY_SPECJALNE_LIMIT = 10;
        private Dictionary<int, decimal> cenySpecjalne = null;
        private int cenySpecjalneKontrId;

        /// <summary>
        /// Negative-discount flag per customer id. It grows with each new customer and is never
        /// cleared.
        /// </summary>
        private Dictionary<int, char> dictWyliczanieUjemnegoRabatu = new Dictionary<int, char>();

        private bool czyPobranaWalutaDomyslna = false;

        public SVCenyObj()
        {
        }
        /// <summary>
        /// Every query made by this instance then runs on the caller's connection.
        /// </summary>
        public SVCenyObj(PgSqlConnection conn)
        {
            this.conn = conn;
        }


        /// <summary>
        /// Ceny bez rabatów u klientów.
        /// </summary>
        /// <param name="id_artykulu">Id artykułu w CDNMAG</param>
        /// <param name="nr_waluty">Nr_waluty ceny</param>
        /// <returns>Cena Detaliczna</returns>
        public decimal ZwrocCeneDetaliczna(int id_artykulu, decimal nr_waluty) 
        {
            // Stays 0 when DajArtCen returns null, so an invalid article shows a zero price rather
            // than an error.
            decimal cena = 0;
            
            CLArtykulCeny artCen = CLArtykulCeny.DajArtCen(id_artykulu, Conn);
            if (artCen != null)
            {
                cena = ZwrocCeneDetaliczna(artCen.Id_artykulu, artCen.Prefiks, artCen.Podstawowa_cena_zbytu, artCen.Nr_waluty_zbytu, nr_waluty);
            }
            return cena;
        }
        /// <summary>
        /// Worked example: with cena_zbytu 100, a non-default sale currency, a prefix factor 1.2
        /// and a retail rate 4.5, the interim price is 100 × 1.2 × 4.5 = 540. With an export rate
        /// of 4.0 for nr_waluty it becomes 135.00.
        /// </summary>
        public decimal ZwrocCeneDetaliczna(int id_artykulu,string prefiks, decimal cena_zbytu, decimal nr_waluty_zbytu, decimal nr_waluty)
        {
            decimal cena = 0;
            decimal Przelicznik = 1;
            // In the default sale currency the prefix factor stays 1; a prefix missing from
            // Przeliczniki also gives 1.
            if (nr_waluty_zbytu != NrWalutyDomyslnej)
                if (!Przeliczniki.TryGetValue(prefiks, out Przelicznik))
                    Przelicznik = 1;
            decimal kursSrodek;
            // A sale currency with no retail rate leaves the price unscaled at this step.
            if (!KursDetaliczny.TryGetValue(nr_waluty_zbytu, out kursSrodek))
            {
                kursSrodek = 1;    
            }

            cena = cena_zbytu * Przelicznik * kursSrodek;

            decimal kursDomyslny = 1;
            // A target currency with no export rate leaves the price undivided, while a stored
            // rate of 0 would throw DivideByZeroException on the division.
            if (!KursExportowy.TryGetValue(nr_waluty, out kursDomyslny))
            {
                kursDomyslny = 1;    
            }

            cena /= kursDomyslny;
            // Math.Round without a mode rounds midpoints to even: 2.345 becomes 2.34, and 2.355
            // becomes 2.36.
            cena = System.Math.Round(cena, 2);
            return cena;
        }

        public decimal[] ZwrocCenyDetaliczne(int[] arrayIdArtykul, decimal nrWaluty) //uzywany przy aktualizowaniu cen w magazynie
        {		
	        // Results follow the input order, index for index. Each article costs one query
	        // through DajArtCen, and an invalid article gives 0.
	        decimal[] tablica = new decimal[arrayIdArtykul.Length];
	        for (int i = 0; i < arrayIdArtykul.Length; i++)
	        {
		        tablica[i] = ZwrocCeneDetaliczna(arrayIdArtykul[i], nrWaluty);
	        }
	        return tablica;		
        }

        /// <summary>
        /// Zwraca cene artykułu dla klienta
        /// </summary>
        /// <param name="nr_magazynu">nazwa na liście magazynów</param>
        /// <param name="prefiks">kod waluty artykuly PLN, EUR ,ttz </param>
        /// <param name="nr_grupy_rabatowej">Grupa rabatowa 1 -8</param>
        /// <param name="nr_waluty_zbytu">Cena waluta</param>
        /// <param name="nr_waluty_bazowej">1 [EUR], 2 [PLN], 3 [USD]</param>
        /// <param name="nr_waluty_kontr">Cena dla kontrahenta</param>
        public decimal ZwrocCeneDlaKlienta(int id_kontrahenta, 
                                        int id_artykulu, 
                                        int nr_magazynu,
                                        string prefiks,
                                        int nr_grupy_rabatowej, 
                                        int nr_stawki_vat, 
                                        decimal podstawowa_cena_zbytu, 
                                        int nr_waluty_zbytu, 
                                        decimal cena_bazowa, 
                                        int nr_waluty_bazowej, 
                                        int nr_waluty_kontr,
                                        out decimal rabat_proc)
        {
            // The flag, the retail price in the customer's currency, the special price and the
            // discount are gathered first. The overload then combines them.
            char wyliczanie_ujemnego_rabatu = DajWyliczanieUjemnegoRabatu(id_kontrahenta);
            decimal ceny_detaliczna = ZwrocCeneDetaliczna(id_artykulu, prefiks, podstawowa_cena_zbytu, nr_waluty_zbytu, nr_waluty_kontr);
            decimal cena_specjalna = DajCeneSpecjalna(id_kontrahenta, id_artykulu);

            char kursSpecjalny;
            // rabat_proc is then passed by ref, so the caller sees whatever value the overload
            // leaves in it.
            rabat_proc = DajRabatKontrahenta(id_kontrahenta, nr_grupy_rabatowej, out kursSpecjalny);

            return ZwrocCeneDlaKlienta(id_kontrahenta, wyliczanie_ujemnego_rabatu, id_artykulu, nr_magazynu, prefiks, nr_waluty_kontr, ceny_detaliczna,
                            KursExportowy, Przeliczniki, nr_grupy_rabatowej, cena_bazowa, nr_waluty_bazowej, cena_specjalna, ref rabat_proc, kursSpecjalny, Conn);
        }
        /// <summary>
        /// Returns 0 when the article has no special price for this customer.
        /// </summary>
        private decimal DajCeneSpecjalna(int id_kontrahenta, int id_artykulu)
        {
            decimal cena_specjalna = 0;

            #region Proceduralme
            // The count rises on every call whatever the customer is, so the switch to the table
            // happens after ten calls in total.
            ++cenySpecjalneCounter;
            if (cenySpecjalneCounter <= CENY_SPECJALNE_LIMIT)
            {
                cena_specjalna = ZwrocCeneSpecjalnaKontrahenta(id_kontrahenta, id_artykulu, Conn);
            }
            else
            {
                // The cached list belongs to one id_kontrahenta and is reloaded when the customer
                // changes.
                if (cenySpecjalne == null || cenySpecjalneKontrId != id_kontrahenta)
                {
                    cenySpecjalne = DajCenySpecjalne(id_kontrahenta);
                    cenySpecjalneKontrId = id_kontrahenta;
                }

                // An article with no special price gives 0. If loading failed, cenySpecjalne is
                // null and the price is queried directly.
                if (cenySpecjalne != null)
                    cenySpecjalne.TryGetValue(id_artykulu, out cena_specjalna);
                else
                    cena_specjalna = ZwrocCeneSpecjalnaKontrahenta(id_kontrahenta, id_artykulu, Conn);
            }
            #endregion

            return cena_specjalna;
            
        }

        /// <summary>
        /// Loads only the special prices valid today, meaning data_od is on or before the current
        /// date and data_do on or after it. This reads the conn field directly, which the ten
        /// earlier calls through Conn have already set.
        /// </summary>
        private Dictionary<int, decimal> DajCenySpecjalne(int id_kontrahenta)
        {
            Dictionary<int, decimal> d = new Dictionary<int,decimal>();

            string q = "SELECT ART_ID, CENA FROM CENNIK_KONTRAHENTA WHERE KONTR_ID=:IDK  and data_od <= current_date and data_do >=current_date";

            PgSqlCommand cmd = new PgSqlCommand(q, conn);
            cmd.Parameters.AddWithValue("IDK", id_kontrahenta);

            try
            {
                using (PgSqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        object o = myReader.GetValue(myReader.GetOrdinal("ART_ID"));
                        int idart = int.Parse(o.ToString());

                        object o1 = myReader.GetValue(myReader.GetOrdinal("CENA"));
                        decimal cena = decimal.Parse(o1.ToString());

                        // A duplicate ART_ID makes Add throw. That error, like a parse failure, is
                        // caught below, and the whole table comes back as null.
                        d.Add(idart, cena);
                    }
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("DajCenySpecjalne", "", ex);
                d = null;
            }
            finally
            {
                cmd.Dispose();
            }

            return d;
        }


        /// <summary>
        /// The first lookup for a customer goes through SvKontrahent, and every later one is served
        /// from dictWyliczanieUjemnegoRabatu.
        /// </summary>
        private char DajWyliczanieUjemnegoRabatu(int id_kontrahenta)
        {
            char wyliczanie_ujemnego_rabatu = ' ';

            if (!dictWyliczanieUjemnegoRabatu.TryGetValue(id_kontrahenta, out wyliczanie_ujemnego_rabatu))
            {
                wyliczanie_ujemnego_rabatu = SvKontrahent.DajWyliczanieUjemnegoRabatu(id_kontrahenta, Conn);
                dictWyliczanieUjemnegoRabatu.Add(id_kontrahenta, wyliczanie_ujemnego_rabatu);
            }
            return wyliczanie_ujemnego_rabatu;
        }
        /// <summary>
        /// A discount group missing from the loaded table gives rabat 0 and kursSpecjalny 'N'.
        /// </summary>
        private decimal DajRabatKontrahenta(int kontr_id, int nr_grrab, out char kursSpecjalny)
        {
            kursSpecjalny = 'N';

            decimal rabat = 0;

            #region Proceduralme
            // Same switch as for special prices: per-call queries for the first 10 calls, then one
            // in-memory table per customer, reloaded when the customer changes.
            ++rabatyKontrahentaCounter;
            if (rabatyKontrahentaCounter <= RABATY_KONTRAHENTA_LIMIT)
            {
                rabat = ZwrocRabatKontrahenta(kontr_id, nr_grrab, out kursSpecjalny, Conn);
            }
            else
            {
                if (rabatyKontrahenta == null || rabatyKontrahentaKontrId != kontr_id)
                {
                    rabatyKontrahenta = DajRabatyKontrahenta(kontr_id);
                    rabatyKontrahentaKontrId = kontr_id;
                }
                RabatKontrahenta rk = null;
                // If DajRabatyKontrahenta returned null after an error, the discount is queried directly.
                if (rabatyKontrahenta == null)
                    rabat = ZwrocRabatKontrahenta(kontr_id, nr_grrab, out kursSpecjalny, Conn);
                else if (rabatyKontrahenta.TryGetValue(nr_grrab, out rk))
                {
                    kursSpecjalny = rk.kursSpecjalny;
                    rabat = rk.rabat;
                }
            }
            #endregion

            return rabat;
        }
        /// <summary>
        /// Builds the table in two passes. Discounts from the customer's discount profile come
        /// first, then rows from RABAT for this customer, which overwrite the same group through
        /// the indexer. Example: a profile value of 10 for group 3 and a RABAT row of 15 for group
        /// 3 give 15 with that row's flag.
        /// </summary>
        private Dictionary<int, RabatKontrahenta> DajRabatyKontrahenta(int kontr_id)
        {
            Dictionary<int, RabatKontrahenta> rabatyKontrahenta = new Dictionary<int, RabatKontrahenta>();

            string q;

            q = "select nr_grupy_rabatowej,wartosc from RABAT_profil rp, kontrahent k where k.kontr_id = :kontrahent and k.nr_profilu_rabat=rp.nr_profilu";
            PgSqlCommand cmd = new PgSqlCommand(q, Conn);
            cmd.Parameters.AddWithValue("kontrahent", kontr_id);
            // This first query is outside the try, so an error here reaches the caller instead of
            // producing null.
            PgSqlDataReader myReader = cmd.ExecuteReader();
            while (myReader.Read())
            {
                RabatKontrahenta k = new RabatKontrahenta();
                // The group number is read as a decimal and cast to int to serve as the dictionary
                // key.
                k.nrGrupyRabatowej = (int)myReader.GetDecimal(0);
                k.rabat = myReader.GetDecimal(1);
                k.kursSpecjalny = 'N';
                rabatyKontrahenta[k.nrGrupyRabatowej] = k;
            }
            // Closed before the second command is run on the same connection.
            myReader.Close();


            q = @"   SELECT NR_GRUPY_RABATOWEJ, RABAT_PROCENTOWY, KURS_SPECJALNY 
                                FROM RABAT 
                                WHERE KONTR_ID=:IDK ";

            cmd = new PgSqlCommand(q, Conn);
            cmd.Parameters.AddWithValue("IDK", kontr_id);

            try
            {
                using (PgSqlDataReader myReader1 = cmd.ExecuteReader())
                {
                    while (myReader1.Read())
                    {
                        RabatKontrahenta k = new RabatKontrahenta();
                        k.nrGrupyRabatowej = int.Parse(myReader1.GetValue(myReader1.GetOrdinal("NR_GRUPY_RABATOWEJ")).ToString());
                        k.rabat = myReader1.GetDecimal(myReader1.GetOrdinal("RABAT_PROCENTOWY"));
                        // Only the first character of KURS_SPECJALNY is kept; an empty value
                        // throws and is caught below.
                        k.kursSpecjalny = myReader1.GetValue(myReader1.GetOrdinal("KURS_SPECJALNY")).ToString()[0];
                        rabatyKontrahenta[k.nrGrupyRabatowej] = k;
                    }
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("DajRabatyKontrahenta", "", ex);
                // Any failure in the second pass also drops the profile discounts. The caller then
                // falls back to a direct query.
                return null;
            }
            finally
            {
                cmd.Dispose();
            }


            return rabatyKontrahenta;
        }
    }
}
