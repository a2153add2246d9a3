/*
 * Posts goods documents into the warehouse tables and keeps article data current. For a delivery,
 * AktualizujStanyMagazynoweDostawa adds each position's quantity to the stock in magazyn and
 * records it as the position's remaining stock. AktualizujCeny writes the last purchase price and
 * then has AktualizujCenyFifo_Sr recompute the FIFO and weighted-average prices from positions
 * that still hold stock. Other methods keep replacement links between articles in zamiennik, save
 * base selling prices together with history, and load article rows by the combined prefix+index
 * code or by id. Internal methods run on the caller's PgSqlConnection, while public ones open
 * their own through GetConnectionPostG; errors are logged through SVLog and then rethrown, or
 * turned into false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using System.Data;
using Devart.Data;
using SelroTro.Ogolne;
using System.Text;

namespace SelroTro.MotoDB
{
    public partial class SVArtykul : SVDBManager
    {
        /// <summary>
        /// Runs one query for all positions of document dokmag_id and walks the rows. When
        /// aktualizacja_cenZak is true, each row's converted price becomes the article's
        /// cena_zakupu_ostatnia in warehouse nr_magazynu, and the FIFO and average prices are
        /// recomputed at once. When it is false, nothing is written.
        /// </summary>
        internal void AktualizujCeny(int dokmag_id, int nr_magazynu, bool aktualizacja_cenZak, int uzyt_id, string numerPz, PgSqlConnection conn_source)
        {
            try
            {
                SVCeny cenyClass = new SVCeny();
                // Each row carries the position price times the document's exchange rate, rounded
                // to two decimals by PostgreSQL. For example, 12.50 at rate 4.3215 gives 54.01875,
                // which rounds to 54.02.
                string commandText = "select art.art_id,art.cena_bazowa,art.nr_waluty_bazowej, round(poz.cena * dm.kurs,2) as cena, poz.ilosc, dm.nr_waluty, dm.kurs, art.prefiks from pozycja poz,artykul art,dokument_mag dm " +
                    "where poz.art_id = art.art_id and poz.dokmag_id = dm.dokmag_id and dm.dokmag_id = " + dokmag_id.ToString();

                string sqlUpdateCena = "update magazyn set cena_zakupu_ostatnia = :cenaZak where art_id = :aid and nr_magazynu = :nrMag";

                PgSqlCommand command = new PgSqlCommand(commandText, conn_source);
                // The update is built once and its parameters are re-bound for every row, so one
                // prepared statement serves the whole document.
                PgSqlCommand comUpdate = new PgSqlCommand(sqlUpdateCena, conn_source);

                comUpdate.Parameters.Add("cenaZak", PgSqlType.Float);
                comUpdate.Parameters.Add("aid", PgSqlType.Int);
                comUpdate.Parameters.Add("nrMag", PgSqlType.Int);

                decimal cenaObliczonaNetto = 0;
                decimal cenaZZakupu = 0;

                int artId = 0;

                Dictionary<int, decimal> artIdCenaSet = new Dictionary<int, decimal>();
                int artCount = 0;

                DataSet ds = new DataSet();
                new PgSqlDataAdapter(command).Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    artCount++;
                    artId = int.Parse(row["art_id"].ToString());
                    // A NULL price becomes an empty string here, which makes decimal.Parse throw;
                    // the catch block then logs the error and rethrows it.
                    cenaZZakupu = decimal.Parse(row["cena"].ToString());
                    
                    decimal FKurs = decimal.Parse(row["kurs"].ToString());

                    if (aktualizacja_cenZak)
                    {
                        cenaObliczonaNetto = cenaZZakupu;
                        comUpdate.Parameters["cenaZak"].Value = cenaObliczonaNetto;
                        comUpdate.Parameters["aid"].Value = artId;
                        comUpdate.Parameters["nrMag"].Value = nr_magazynu;
                        comUpdate.ExecuteNonQuery();

                        // The order matters. AktualizujCenyFifo_Sr copies cena_zakupu_ostatnia
                        // into both prices when no position has stock left, so the last price must
                        // already be written.
                        AktualizujCenyFifo_Sr(artId, nr_magazynu, conn_source);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the document id and rethrows, so the caller still sees the failure and can
                // stop its own work.
                SVLog log = new SVLog();
                log.ZapiszBlad("AktualizujCeny", "dokmag_id = " + dokmag_id.ToString(), ex);
                throw;
            }
        }

        

        /// <summary>
        /// For every position of the document that is not a service article ('U'), adds the
        /// quantity to stan_calkowity, sets the position's ilosc_na_stanie, and optionally lowers
        /// the expected delivery stock and updates orders. All statements use conn_source, and no
        /// transaction is opened here.
        /// </summary>
        internal void AktualizujStanyMagazynoweDostawa(int dokmag_id, int nr_magazynu, int kontr_id, char aktualizacja_zamowien, bool przyjecieSkan, bool aktualizacja_standostawy, PgSqlConnection conn_source)
        {
            try
            {
                SVZamowienie objZam = new SVZamowienie();
                string commandText = @"select poz.poz_id,poz.art_id,poz.ilosc,poz.ilosc_w_dostawie, art.rodzaj, dok.data_wystawienia from pozycja poz , artykul art , dokument_mag dok
								where poz.art_id = art.art_id AND dok.dokmag_id = poz.dokmag_id
								and poz.dokmag_id = " + dokmag_id.ToString();
                // When aktualizacja_standostawy is true, the same quantity that enters stock is
                // taken off stan_dostawy. When it is false, this fragment is emptied and
                // stan_dostawy is left as it is.
                string dodajSql = ", stan_dostawy = stan_dostawy - :ilosc";
                if (!aktualizacja_standostawy)
                {
                    dodajSql = "";
                }
                // coalesce keeps an existing data_pierwszej_pz, so only the first receipt's issue
                // date is ever stored for an article in a warehouse.
                string sqlUpdateMag = "update magazyn set stan_calkowity = stan_calkowity + :ilosc" + dodajSql + ", data_pierwszej_pz = coalesce(data_pierwszej_pz, :data_PZ) where art_id = :aid and nr_magazynu = :nrMag";
                string sqlUpdatePoz = "update pozycja set ilosc_na_stanie = :ilosc where poz_id = :pid";

                PgSqlCommand commandDaneZPZ = new PgSqlCommand(commandText, conn_source);
                PgSqlCommand commandUpdateMag = new PgSqlCommand(sqlUpdateMag, conn_source);
                PgSqlCommand commandUpdatePoz = new PgSqlCommand(sqlUpdatePoz, conn_source);

                commandUpdateMag.Parameters.Add("ilosc", PgSqlType.Float);
                commandUpdateMag.Parameters.Add("aid", PgSqlType.Int);
                // The warehouse number is the same for every row, so it is bound once; the other
                // parameters change per position.
                commandUpdateMag.Parameters.AddWithValue("nrMag", nr_magazynu);
                commandUpdateMag.Parameters.Add("data_PZ", PgSqlType.Date);

                commandUpdatePoz.Parameters.Add("ilosc", PgSqlType.Float);
                commandUpdatePoz.Parameters.Add("pid", PgSqlType.Int);

                DataSet ds = new DataSet();
                new PgSqlDataAdapter(commandDaneZPZ).Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Service articles have no stock, so they are skipped. AktualizujStanDostawy
                    // applies the same 'U' exclusion inside its SQL.
                    if (row["rodzaj"].ToString() == "U")
                        continue;
                    
                    int poz_id = int.Parse(row["poz_id"].ToString());
                    int art_id = int.Parse(row["art_id"].ToString());
                    decimal ilosc = decimal.Parse(row["ilosc"].ToString());
                    // For a scanned receipt, the quantity actually counted in the delivery
                    // replaces the document quantity for both updates and for the order update.
                    if (przyjecieSkan)
                    {
                        ilosc = decimal.Parse(row["ilosc_w_dostawie"].ToString());
                    }
                    // A direct cast, which throws InvalidCastException if the document has no
                    // issue date.
                    DateTime wystawienie = (DateTime)row["data_wystawienia"];

                    commandUpdateMag.Parameters["ilosc"].Value = ilosc;
                    commandUpdateMag.Parameters["aid"].Value = art_id;
                    commandUpdateMag.Parameters["data_PZ"].Value = wystawienie;

                    commandUpdatePoz.Parameters["ilosc"].Value = ilosc;
                    commandUpdatePoz.Parameters["pid"].Value = poz_id;

                    commandUpdateMag.ExecuteNonQuery();
                    // ilosc_na_stanie is the column that AktualizujCenyFifo_Sr sums as remaining
                    // stock, so a newly received position starts with its whole quantity
                    // available.
                    commandUpdatePoz.ExecuteNonQuery();

                    // Orders are updated only for the modes 'T', 'B' and 'S'. The mode is passed
                    // through so that SVZamowienie can tell them apart; any other character skips
                    // order handling.
                    if (aktualizacja_zamowien == 'T' || aktualizacja_zamowien == 'B' || aktualizacja_zamowien == 'S')
                    {
                        objZam.AktualizujZamowienia(poz_id, art_id, nr_magazynu, ilosc, kontr_id, conn_source, aktualizacja_zamowien);
                    }
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("AktualizujStanyMagazynoweDostawa", "dokmag_id = " + dokmag_id.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the first artykul row for art_id. Unlike ZaladujArtykulArtId, it throws instead
        /// of returning null when no article matches, because Rows[0] is read without a check.
        /// </summary>
        private DataRow ZwrocDanePodstawoweArtkulu(int art_id, PgSqlConnection conn)
        {
            DataSet ds = new DataSet();
            PgSqlCommand comSelect = new PgSqlCommand("select * from artykul where art_id = :aid", conn);
            comSelect.Parameters.AddWithValue("aid", art_id);
            new PgSqlDataAdapter(comSelect).Fill(ds);
            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Recomputes cena_zakupu_fifo and cena_zakupu_srednia for one article in one warehouse. It
        /// reads positions with status 'O' on documents of the listed kinds that still have stock,
        /// oldest issue date first. FIFO is the price of the oldest such position, and the average
        /// is weighted by remaining quantity. For example, rows (5 at 10.00) and (3 at 12.00) give
        /// FIFO 10.00 and average (50 + 36) / 8 = 10.75.
        /// </summary>
        public void AktualizujCenyFifo_Sr(int art_id, int nr_magazynu, PgSqlConnection conn)
        {
            try
            {
                string strSQL = @"select ilosc_na_stanie, cena * kurs  from pozycja poz ,dokument_mag dm 
								where poz.dokmag_id = dm.dokmag_id 
								  and dm.rodzaj in ('P','B','A','4','(') 
								  and art_id = :aid 
									and poz.status='O'
								    and nr_magazynu_poz = :nrm 
									and ilosc_na_stanie > 0
									order by data_wystawienia";
                // Stays true until the first position with nonzero stock has supplied the FIFO
                // price.
                bool czy_cena_fif = true;
                decimal cena_fifo = 0;
                decimal cena_srednia = 0;
                decimal stan = 0;
                decimal cena_ostatnia = 0;
                decimal cena_raz = 0;

                PgSqlCommand command = new PgSqlCommand(strSQL, conn);
                command.Parameters.AddWithValue("aid", art_id);
                command.Parameters.AddWithValue("nrm", nr_magazynu);

                PgSqlDataReader dr = command.ExecuteReader();

                // When no position has stock left, both prices fall back to the last purchase
                // price. The same command object is reused here with its aid and nrm parameters
                // still bound.
                if (!dr.HasRows)
                {
                    dr.Close();
                    command.CommandText = "update magazyn set cena_zakupu_srednia=cena_zakupu_ostatnia, cena_zakupu_fifo=cena_zakupu_ostatnia where art_id=:aid and nr_magazynu=:nrm";
                    command.ExecuteNonQuery();
                    return;
                }

                while (dr.Read())
                {
                    decimal stan_fifo = dr.GetDecimal(0);
                    decimal cena_poz = dr.GetDecimal(1);
                    if (czy_cena_fif)
                    {
                        cena_fifo = cena_poz;
                        // Because the query keeps only rows with ilosc_na_stanie > 0, the first
                        // row always ends the FIFO search.
                        if (stan_fifo != 0)
                        {
                            czy_cena_fif = false;
                        }
                    }
                    stan += stan_fifo;
                    // Accumulates quantity times price so the average can be formed after the
                    // loop.
                    cena_raz += stan_fifo * cena_poz;
                    // Ends up as the price of the newest position, because the rows are ordered by
                    // data_wystawienia.
                    cena_ostatnia = cena_poz;
                }
                dr.Close();

                // Guards the division: with a total stock of zero, the average stays 0 and is
                // handled by the next check.
                if (stan != 0)
                {
                    cena_srednia = cena_raz / stan;
                }
                // A zero average falls back to the newest position's price.
                if (cena_srednia == 0)
                {
                    cena_srednia = cena_ostatnia;
                }

                PgSqlCommand commandCeny = new PgSqlCommand("update magazyn set cena_zakupu_fifo = :fifo, cena_zakupu_srednia = :censr where art_id = :aid and  nr_magazynu = :nrm", conn);
                commandCeny.Parameters.AddWithValue("fifo", cena_fifo);
                commandCeny.Parameters.AddWithValue("censr", cena_srednia);
                commandCeny.Parameters.AddWithValue("aid", art_id);
                commandCeny.Parameters.AddWithValue("nrm", nr_magazynu);
                commandCeny.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("AktualizujCenyFifo_Sr", "art_id = " + art_id.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Adds ilosc to stan_dostawy for the article in the warehouse. The NOT EXISTS clause makes
        /// the statement change no row for a service article ('U'). Errors are not caught here and
        /// reach the caller.
        /// </summary>
        internal void AktualizujStanDostawy(int art_id, decimal ilosc, int nr_magazynu, PgSqlConnection conn_source)
        {
            PgSqlCommand comUpdateMag = new PgSqlCommand("update magazyn set stan_dostawy = stan_dostawy + :ilosc where art_id = :aid and nr_magazynu = :nrMag AND NOT exists (select 1 from artykul where art_id = :aid and rodzaj = 'U')", conn_source);
            comUpdateMag.Parameters.AddWithValue("ilosc", ilosc);
            comUpdateMag.Parameters.AddWithValue("aid", art_id);
            comUpdateMag.Parameters.AddWithValue("nrMag", nr_magazynu);

            comUpdateMag.ExecuteNonQuery();
        }


        /// <summary>
        /// pobiera zakres dat, a następnie pobiera wszystkie rekordy z tabeli sprzedaz_utracona w zakresie dat
        /// sumuje wartość pola ilosc i prezkazuje ilość sprzedaży utraconej
        /// </summary>
        public decimal UtraconaSprzedaz(int artId, DateTime dataOd, DateTime dataDo)
        {
            // Sums the lost-sales quantity in sprzedaz_utracona for one article. Both ends compare
            // by date only, so the whole dataDo day is included; for example, a record at 23:59 on
            // that day is counted. sum() returns NULL when nothing matches, and that case leaves
            // the result at 0.
            decimal iloscUtraconej = 0;
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();

                PgSqlCommand comSelect = new PgSqlCommand()
                {
                    Connection = conn
                };

                string strSelect = @"select sum(ilosc) as suma
								 from sprzedaz_utracona su
								 where su.art_id = :art_id
								 and date(su.data_utraty) >= :dataOd and date(su.data_utraty) <= :dataDo";

                comSelect.Parameters.AddWithValue("dataOd", dataOd.Date);
                comSelect.Parameters.AddWithValue("dataDo", dataDo.Date);
                comSelect.Parameters.AddWithValue("art_id", artId);
                comSelect.CommandText = strSelect;

                using (PgSqlDataReader dr = comSelect.ExecuteReader())
                {
                    if (dr.Read() && dr.GetValue(0) != DBNull.Value)
                    {
                        iloscUtraconej = dr.GetDecimal(0);
                    }
                }
            }
            return iloscUtraconej;
        }

        /// <summary>
        /// Zapisuje zamiennik.
        /// </summary>
        /// <param name="art_id">Artykuł</param>
        /// <param name="zam_id">Zamiennik</param>
        /// <param name="typ_zamiennika">Typ zamiennika</param>
        public bool ZapiszZamiennik(int art_id, int zam_id, int typ_zamiennika)
        {
            // Opens its own connection and inserts the single art_id → zam_id row. Failures are
            // logged and reported as false instead of being thrown. Unlike UsunZamiennik, it
            // writes no reverse row for type 2.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                try
                {
                    ZapiszZamiennik(art_id, zam_id, typ_zamiennika, conn_source);
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszZamiennik", "Art_id = " + art_id.ToString() + ";Zam_id = " + zam_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The insert on the caller's connection; exceptions propagate to the caller.
        /// </summary>
        internal void ZapiszZamiennik(int art_id, int zam_id, int typ_zamiennika, PgSqlConnection conn)
        {
            PgSqlCommand comInsert = new PgSqlCommand(@"insert into zamiennik (art_id,zam_id,typ) values (:aid,:zmid,:typ)", conn);
            comInsert.Parameters.AddWithValue("aid", art_id);
            comInsert.Parameters.AddWithValue("zmid", zam_id);
            comInsert.Parameters.AddWithValue("typ", typ_zamiennika);

            comInsert.ExecuteNonQuery();
        }

        /// <summary>
        /// Links an article to an original part number kept in nr_oryginalu, with no second article
        /// id.
        /// </summary>
        internal void ZapiszZamiennik_NumerOE(int art_id, string iNumer, int typ_zamiennika, PgSqlConnection conn)
        {
            PgSqlCommand comInsert = new PgSqlCommand(@"insert into zamiennik (art_id,nr_oryginalu,typ)
													   values (:aid,:numer,:typ)", conn);
            comInsert.Parameters.AddWithValue("aid", art_id);
            comInsert.Parameters.AddWithValue("numer", iNumer);
            comInsert.Parameters.AddWithValue("typ", typ_zamiennika);

            comInsert.ExecuteNonQuery();
        }

        /// <summary>
        /// usuwa zamiennik
        /// </summary>
        /// <param name="art_id">Artykuł</param>
        /// <param name="zam_id">Zamiennik</param>
        /// <param name="typ_zamiennika">Typ zamiennika (1 = podstawowy, 2 = wspólny, 3 = zwykły)</param>
        public bool UsunZamiennik(int art_id, int zam_id, int typ_zamiennika)
        {
            // Deletes the art_id → zam_id link whatever its type. For type 2, it also deletes the
            // reverse zam_id → art_id row by swapping the two parameter values on the same
            // command.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand commandDelete = new PgSqlCommand("delete from zamiennik where art_id =:aid and zam_id = :zmid", conn_source);
                    commandDelete.Parameters.AddWithValue("aid", art_id);
                    commandDelete.Parameters.AddWithValue("zmid", zam_id);
                    commandDelete.ExecuteNonQuery();

                    if (typ_zamiennika == 2)
                    {
                        commandDelete.Parameters["aid"].Value = zam_id;
                        commandDelete.Parameters["zmid"].Value = art_id;
                        commandDelete.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsuńZamiennik", "Art_id = " + art_id.ToString() + ";Zam_id = " + zam_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Changes the type of the art_id → zam_id row only; a reverse row, if one exists, keeps
        /// its old type. Returns false after logging on error.
        /// </summary>
        public bool EdytujZamiennik(int art_id, int zam_id, int typ)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand commandUpdate = new PgSqlCommand("update zamiennik set typ = :typ where art_id =:aid and zam_id = :zmid", conn_source);
                    commandUpdate.Parameters.AddWithValue("typ", typ);
                    commandUpdate.Parameters.AddWithValue("aid", art_id);
                    commandUpdate.Parameters.AddWithValue("zmid", zam_id);
                    commandUpdate.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("EdytujZamiennik", "Art_id = " + art_id.ToString() + ";Zam_id = " + zam_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Each entry has the form "artId|price", for example "123|45.60". Inside one transaction,
        /// the method reads the old base selling price, writes the new one, and adds a history
        /// record only when the value changed. Commit runs after the last entry, so on any failure
        /// the method logs, returns false and never commits.
        /// </summary>
        public bool ZapiszCeneZbytu(string[] listaCenZbytu, int uzyt_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction transaction = conn_source.BeginTransaction();

                PgSqlCommand command = new PgSqlCommand("select podstawowa_cena_zbytu from artykul where art_id = :aid", conn_source);
                command.Parameters.Add("aid", PgSqlType.Int);

                PgSqlCommand commandUpdate = new PgSqlCommand("update artykul set podstawowa_cena_zbytu = :cena where art_id =:aid", conn_source);
                commandUpdate.Parameters.Add("aid", PgSqlType.Int);
                commandUpdate.Parameters.Add("cena", PgSqlType.Float);

                int artCount = 0;
                decimal nowa_cena = 0;
                decimal stara_cena = 0;

                //Historia
                SVHistoria svh = new SVHistoria();
                List<string> pola = new List<string>();

                try
                {
                    foreach (string cena in listaCenZbytu)
                    {
                        string[] para = cena.Split('|');
                        // artCount holds the article id of the current entry, and the catch block
                        // logs it together with the price it was writing.
                        artCount = int.Parse(para[0]);
                        nowa_cena = para[1].ToDecimal();

                        command.Parameters["aid"].Value = artCount;
                        object res = command.ExecuteScalar();
                        if (res != null)
                            decimal.TryParse(res.ToString(), out stara_cena);

                        commandUpdate.Parameters["aid"].Value = artCount;
                        commandUpdate.Parameters["cena"].Value = nowa_cena;
                        commandUpdate.ExecuteNonQuery();

                        // A fresh list for each article, so a history record never carries fields
                        // from an earlier entry.
                        pola = new List<string>();
                        if (stara_cena != nowa_cena)
                        {
                            // The history field stores the new and old values joined by '|', for
                            // example "podstawowa_cena_zbytu=45.60|40.00".
                            pola.Add("podstawowa_cena_zbytu=" + nowa_cena.ToString() + "|" + stara_cena.ToString());
                            svh.ZapiszWHistorii(uzyt_id, "ARTYKUL", artCount, pola, conn_source);
                        }

                    }

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszCeneZbytu", "Art_id = " + artCount.ToString() + ";cena = " + nowa_cena.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Na podstawie podanych prefiksów i indeksów pobiera następujące dane każdego artykułu: 
        /// prefiks, indeks, nazwa, cena zbytu, symbol, nr dostawcy, nr jednostki miary, stawka vat, id artykułu, id regenerowanej części, rodzaj.
        /// </summary>
        /// <param name="lista">Lista prefiksów i indeksów</param>
        public string[] ZwrocDaneArtykulu(string[] lista)
        {
            // Returns one string per input code, in the same order. A found article gives 11
            // '|'-separated fields: prefiks, indeks, nazwa, gross price, nr_oryginalu, supplier
            // number, unit number, VAT rate number, art_id, regeneracja_id and rodzaj. A missing
            // article gives "-2|-2". Any exception makes the whole result null.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                List<string> dane = new List<string>();
                try
                {
                    PgSqlCommand comSelect = new PgSqlCommand(@"select nazwa, podstawowa_cena_zbytu, nr_waluty_zbytu, 
																prefiks, indeks, nr_oryginalu, nr_dostawcy, nr_jednostki_miary, nr_stawki_vat, regeneracja_id, art_id, rodzaj 
																from artykul where prefiks_indeks=:prefind", conn_source);
                    comSelect.Parameters.Add("prefind", PgSqlType.VarChar);


                    SVCeny svc = new SVCeny();
                    // The prefix multipliers are loaded once for the whole list instead of once
                    // per article.
                    var przeliczniki = svc.ZwrocPrzelicznikiPrefiks(conn_source);

                    foreach (string prefind in lista)
                    {
                        comSelect.Parameters["prefind"].Value = prefind;
                        // A reader is opened for each code and closed at the end of the iteration,
                        // so the same command can run again on the same connection.
                        PgSqlDataReader dr = comSelect.ExecuteReader();

                        if (dr.HasRows)
                        {
                            dr.Read();
                            decimal cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("podstawowa_cena_zbytu")).ToString());
                            // The currency number is parsed as a decimal so it can be compared
                            // with 1.00M below.
                            decimal waluta = decimal.Parse(dr.GetValue(dr.GetOrdinal("nr_waluty_zbytu")).ToString());

                            string nazwa = dr.GetValue(dr.GetOrdinal("nazwa")).ToString();
                            string prefiks = dr.GetValue(dr.GetOrdinal("prefiks")).ToString();
                            string indeks = dr.GetValue(dr.GetOrdinal("indeks")).ToString();
                            string symbol = dr.GetValue(dr.GetOrdinal("nr_oryginalu")).ToString();
                            string nrDostawcy = dr.GetValue(dr.GetOrdinal("nr_dostawcy")).ToString();
                            string nrJmMiary = dr.GetValue(dr.GetOrdinal("nr_jednostki_miary")).ToString();
                            string nr_stawki_vat = dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString();

                            decimal kurs = svc.ZwrocKursDetalicznyDlaWaluty(waluta, conn_source);


                            decimal mnoznik = 1.00M;
                            // The prefix multiplier applies only to prices in currency number 1;
                            // other currencies use 1.00.
                            if (przeliczniki.ContainsKey(prefiks) && waluta == 1.00M)
                            {
                                mnoznik = przeliczniki[prefiks];
                            }
                            // Rounds to two decimals, with halves rounding up in size. For
                            // example, 10.00 × 1.0125 × 1 = 10.125 becomes 10.13.
                            decimal cenaBruttoZbytu = Math.Round(cena * mnoznik * kurs, 2, MidpointRounding.AwayFromZero);

                            string regeneracja = "0";
                            // A NULL regeneracja_id is sent as "0".
                            if (!dr.IsDBNull(dr.GetOrdinal("regeneracja_id")))
                                regeneracja = dr.GetValue(dr.GetOrdinal("regeneracja_id")).ToString();

                            string artId = dr.GetValue(dr.GetOrdinal("art_id")).ToString();
                            string rodzaj = dr.GetValue(dr.GetOrdinal("rodzaj")).ToString();
                            // The comma is replaced so the price always uses a dot as the decimal
                            // separator, whatever the current culture.
                            dane.Add(prefiks + "|" + indeks + "|" + nazwa + "|" + cenaBruttoZbytu.ToString().Replace(',', '.') + "|" + symbol +
                                    "|" + nrDostawcy + "|" + nrJmMiary + "|" + nr_stawki_vat + "|" + artId + "|" + regeneracja + "|" + rodzaj);
                        }
                        else
                        {
                            dane.Add("-2|-2");
                        }
                        dr.Close();

                    }
                    return dane.ToArray();
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocDaneArtykulu","", ex);
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns the lead supplier id, or 0 when the article is missing or the column is NULL. In
        /// the NULL case ExecuteScalar gives DBNull, whose text is empty.
        /// </summary>
        internal int ZwrocIdDostawcyArtykulu(int art_id, PgSqlConnection conn)
        {
            PgSqlCommand comSelect = new PgSqlCommand("select id_dostawcy_wiodacego from artykul where art_id=:artid", conn);
            comSelect.Parameters.AddWithValue("artid", art_id);

            object res = comSelect.ExecuteScalar();
            if (res != null && res.ToString() != "")
            {
                return int.Parse(res.ToString());
            }
            return 0;
        }

        /// <summary>
        /// weryfikuje czy na liście prefiks+indeks więszkość już jest dodana do bazy.
        /// return array artykułów [prefiksindeks] w liście, których nie znaleziono w bazie
        /// </summary>
        public string[] WeryfikujListeArtykulow(string[] lista)
        {
            // Returns the codes that have no artykul row, in input order and with duplicates kept.
            // ExecuteScalar returns null only when the select finds no row.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                List<string> doDodania = new List<string>();
                PgSqlCommand comSelect = new PgSqlCommand(@"select 1 from artykul where prefiks_indeks=:prefind", conn_source);
                comSelect.Parameters.Add("prefind", PgSqlType.VarChar);


                foreach (string prefind in lista)
                {
                    comSelect.Parameters["prefind"].Value = prefind;


                    if(comSelect.ExecuteScalar()==null)
                        doDodania.Add(prefind);
                }
                return doDodania.ToArray();
            }
        }

        public string WyczyscNiedozwoloneZnakiXml(string tekst)
        {
            tekst = tekst.Replace("\"", "''");
            StringBuilder sb = new StringBuilder(tekst.Length);
            foreach (char ch in tekst)
            {
                int i = ch;
                if (
                    i == 0x9 ||
                    i == 0xA ||
                    i == 0xD ||
                    (i >= 0x20 && i <= 0xD7FF) ||
                    (i >= 0xE000 && i <= 0xFFFD) ||
                    (i >= 0x10000 && i <= 0x10FFFF))
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Loads the article for the code. If it has a substitute (id_zastepnika), the stock in
        /// nr_magazynu is compared with ilosc_bazowego − 1, and a quantity of 0 counts as 1. For a
        /// need of 3, a stock of 3 keeps the original, while a stock of 2 loads the substitute and
        /// reports the original's id in id_zastepowanego. The returned row is null if the code or
        /// the substitute id has no article.
        /// </summary>
        internal DataRow ZaladujArtykulZastepnik(string nr_cyvedor, out decimal id_zastepowanego, decimal ilosc_bazowego, int nr_magazynu, PgSqlConnection conn)
        {
            DataRow row = ZaladujArtykulPrefiksIndeks(nr_cyvedor, conn);
            id_zastepowanego = 0;
            if (row == null)
                return null;

            if (!row.IsNull("id_zastepnika"))
            {
                if (ilosc_bazowego == 0) ilosc_bazowego = 1;
                SVMagazyn svm = new SVMagazyn();
                if ((decimal)svm.ZaladujStanArtykulu(decimal.Parse(row["art_id"].ToString()), nr_magazynu, conn) > (ilosc_bazowego - 1))
                {
                    return row;
                }

                id_zastepowanego = decimal.Parse(row["art_id"].ToString());
                row = ZaladujArtykulArtId(int.Parse(row["id_zastepnika"].ToString()), conn);
            }
            return row;
        }


        /// <summary>
        /// Returns the first article row for the id, or null when there is none. Errors are not
        /// caught.
        /// </summary>
        internal DataRow ZaladujArtykulArtId(int art_id, PgSqlConnection conn)
        {
            PgSqlDataAdapter adapter = new PgSqlDataAdapter("select * from artykul where art_id=" + art_id.ToString(), conn);
            DataSet ds = new DataSet();

            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the first row matching the combined code, or null. Because errors are logged and
        /// also give null, callers cannot tell a failed query from a missing article.
        /// </summary>
        internal DataRow ZaladujArtykulPrefiksIndeks(string prefind, PgSqlConnection conn)
        {
            try
            {
                PgSqlDataAdapter adapter = new PgSqlDataAdapter("select * from artykul where prefiks_indeks=:prefind", conn);
                adapter.SelectCommand.Parameters.AddWithValue("prefind", prefind);
                DataSet ds = new DataSet();

                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0];
                }

                return null;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZaladujArtykulPrefiksIndeks", "prefind=" + prefind, ex);
                return null;
            }
        }

        public DataRow ZwrocWierszArtykulu(string prefiks, string indeks)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The code is the prefix followed directly by the index, with no separator; for
                // example "AB" and "123" give "AB123".
                string prefind = String.Format("{0}{1}", prefiks, indeks);
                // The row belongs to a filled DataSet, so its values stay readable after the using
                // block disposes the connection.
                return ZaladujArtykulPrefiksIndeks(prefind, conn);
            }
        }
    }
}
