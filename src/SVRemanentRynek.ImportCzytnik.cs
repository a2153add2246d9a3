/*
 * Serves stocktaking work for a PostgreSQL database: it sums scanned quantities per user, exports
 * current snapshot rows, imports semicolon-separated files into new documents, adds articles to
 * the snapshot one at a time or by location, records single scans, logs bad barcodes, lists
 * branches and warehouses served by terminals, and moves positions from rodzaj 'X' documents onto
 * a new document. Public methods open their own connection with GetConnectionPostG or
 * OpenConnection, while helpers that take a PgSqlConnection work on the caller's connection, so
 * their statements run inside whatever transaction that caller began. Writing methods begin a
 * transaction, commit only after every step has passed, and on an exception they log through SVLog
 * and report a result code or an error message instead of rethrowing.
 */
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Newtonsoft.Json.Linq;
using ProfiBiznesRynkowy.Sprzedaz;
using Dapper;

namespace SelroTro.MotoDB
{
    public partial class SVRemanentRynek : SVDBManager
    {
        /// <summary>
        /// Sprawdzamy ile jest zeskanowane w aktualnej sesji
        /// </summary>
        /// <param name="artId"></param>
        /// <param name="pracId"></param>
        /// <returns></returns>
        public int ZwrocIloscJuzZeskanowanaRemanentRyn(int artId, int pracId)
        {            
            // Sums remanent_skan quantities for this user, counting only scans tied to the current
            // snapshot row (ostatni = 'T') of the article in warehouse 1. For example, scans of 3
            // and 2 give 5.
            using (var polaczenie = GetConnectionPostG())
            {
                // The warehouse is fixed at 1 in the join. ZwrocIloscJuzZeskanowanaRemanent runs
                // the same query with the warehouse as a parameter and returns a decimal.
                using (var pobierzStanZeskanowany = new PgSqlCommand(
                            "SELECT " +
                            "  Sum(ilosc) AS ilosc " +
                            "FROM " +
                            "  remanent_skan rs JOIN remanent_snapshot rst ON " +
                            "	rs.rs_id = rst.rs_id AND ostatni = 'T' AND nr_magazynu = 1 AND art_id = :artId  " +
                            "WHERE " +
                            "  rs.uzyt_id = :pracId", polaczenie))
                {
                    pobierzStanZeskanowany.Parameters.AddWithValue("pracId", pracId);
                    pobierzStanZeskanowany.Parameters.AddWithValue("artId", artId);
                    object ilosc = pobierzStanZeskanowany.ExecuteScalar();
                    // SUM over no matching rows still returns one row holding NULL, which
                    // ExecuteScalar hands back as DBNull.Value, so "nothing scanned yet" comes out
                    // as 0.
                    if (ilosc == DBNull.Value)
                    {
                        return 0;
                    }
                    else
                    { 
                        return Convert.ToInt32(ilosc);
                    }
                }
            }
        }

        /// <summary>
        /// Wczytujemy dane do eksportu ze snapshota remanentu
        /// </summary>
        public DataTable ZaladujSnapshotEksportRyn(int filia_id, string filtr, DateTime data_dodania, bool tylko_niezerowe, int tryb)
        {
            // Builds the export query from a fixed select plus optional clauses, fills a DataSet
            // and returns its only table.
            DataSet temat = new DataSet();

            using (var polaczenie = GetConnectionPostG())
            {
                String gdzie_data = "";
                // Passing DateTime.MinValue, or any earlier value, turns the date filter off. Any
                // later value keeps only rows whose data_wpisu equals it.
                if (data_dodania > DateTime.MinValue)
                    gdzie_data = " and rs.data_wpisu=:data";
                String gdzie_zero = "";
                // Keeps rows with stock left after stan_wz. For example, stan_calkowity 5 and
                // stan_wz 5 give 0, so that row is dropped.
                if (tylko_niezerowe)
                    gdzie_zero = " and (rs.stan_calkowity - rs.stan_wz)>0 ";
                String gdzie_reszta = "";
                // tryb 2 keeps rows flagged czy_roznica = 'T'. tryb 3 keeps rows whose data_zmiany
                // equals DateTime.MinValue, which is bound below. Any other tryb adds no clause.
                if (tryb == 2)
                    gdzie_reszta = " and czy_roznica='T' ";
                if (tryb == 3)
                    gdzie_reszta = " and data_zmiany=:datazero ";

                // filtr is appended verbatim right after the filia_id condition, so it must bring
                // its own leading connector (for example " and ..."), or be empty. roznica is
                // reported as 0 whenever czy_roznica is 'N', and stan_min_wz is stan_calkowity
                // minus stan_wz.
                PgSqlCommand komenda = new PgSqlCommand("select rs.nr_magazynu,m.lokalizacja, " +
                    "\r\n" +
                    "a.prefiks,a.indeks,a.nazwa, " +
                    "\r\n" +
                    "rs.stan_calkowity, " +
                    "rs.stan_calkowity - rs.stan_wz as stan_min_wz, " +
                    "\r\n" +
                    "m.stan_rezerwacji, " +
                    "\r\n" +
                    "rs.stan_wz, " +
                    "\r\n" +
                    "rs.stan_stwierdzony, " +
                    "\r\n" +
                    "case rs.czy_roznica when 'N' then 0 else rs.roznica end as roznica, " +
                    "\r\n" +
                    "rs.uwagi,u.nazwisko_imie " +
                    "\r\n" +
                    "from remanent_snapshot rs, magazyn m, artykul a, uzytkownik u " +
                    "\r\n" +
                    "where u.uzyt_id=rs.uzyt_id and a.art_id=rs.art_id  " +
                    "and rs.nr_magazynu=m.nr_magazynu and rs.ostatni='T' and rs.art_id=m.art_id and rs.filia_id=" + filia_id.ToString() +
                filtr + gdzie_data + gdzie_zero + gdzie_reszta, polaczenie);

                // The :data parameter is bound only when its clause was added, because the query
                // text and its parameters must match.
                if (gdzie_data != "") komenda.Parameters.AddWithValue("data", data_dodania);
                if (tryb == 3) komenda.Parameters.AddWithValue("datazero", DateTime.MinValue);

                PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);
                adapter.Fill(temat);

                return temat.Tables[0];
            }
        }

        /// <summary>
        /// Import plusa z plik
        /// </summary>
        /// <param name="plik"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="nr_waluty"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="filia_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <returns></returns>
        public string[] ImportPlusaZPlikuRyn(string[] plik, Int32 uzyt_id, Int32 nr_waluty, Int32 nr_magazynu, Int32 filia_id, Int32 sposob_podsumowania)
        {
            // All lines of the file go into one new document inside one transaction. Lines that
            // are rejected only add a message, and only an exception rolls back the whole import.
            DataSet tabela;

            SVArtykul art = new SVArtykul();
            SVDokument dok = new SVDokument();
            SVPozycje poz = new SVPozycje();

            using (var polaczenie = GetConnectionPostG())
            {
                List<String> bledy = new List<string>();

                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    Decimal cena_akt;

                    // Creates the empty document (first argument "N") on this connection before
                    // any line is read, and every accepted line becomes a position of dok_id.
                    int dok_id = UtworzPustyDokRemRyn("N", nr_waluty, nr_magazynu, filia_id, uzyt_id, polaczenie);

                    // A single command and adapter are reused for every line, and only the prefind
                    // value changes. The lookup matches prefiks_indeks against the first two
                    // fields joined together.
                    PgSqlCommand komenda = new PgSqlCommand("select m.cena_zakupu_ostatnia, a.art_id, a.nr_stawki_vat, a.nazwa, a.rodzaj" +
                                            "\n\t\t\t\t\t\t\tfrom artykul a, magazyn m where a.art_id=m.art_id and a.prefiks_indeks=:prefind and m.nr_magazynu=:nrmag", polaczenie);
                    komenda.Parameters.AddWithValue("prefind", PgSqlType.VarChar);
                    komenda.Parameters.AddWithValue("nrmag", nr_magazynu);
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);

                    foreach (String linia_bufor in plik)
                    {
                        // Field 0 and field 1 form the article key and field 2 is the quantity. A
                        // line with too few fields throws, which rolls back every position already
                        // added.
                        String[] linia = linia_bufor.Split(';');

                        ((PgSqlParameter)komenda.Parameters["prefind"]).Value = linia[0] + linia[1];
                        tabela = new DataSet();
                        adapter.Fill(tabela);

                        // When the key matches several rows, only the first row is used.
                        if (tabela.Tables[0].Rows.Count > 0)
                        {
                            DataRow wiersz = tabela.Tables[0].Rows[0];
                            cena_akt = wiersz["cena_zakupu_ostatnia"].ToDecimal();
                            int art_id = wiersz["art_id"].ToInt();
                            Int32 vat = wiersz["nr_stawki_vat"].ToInt();
                            String nazwa = wiersz["nazwa"].ToString();
                            String rodzaj = wiersz["rodzaj"].ToString();

                            Decimal ilosc = linia[2].ToDecimal();
                            // Zero or negative quantities are rejected per line, and the remaining
                            // lines still run.
                            if (ilosc > 0)
                            {
                                // Articles with rodzaj "K" are not added here and are reported
                                // with their own message.
                                if (rodzaj != "K")
                                {
                                    Decimal cena = cena_akt;
                                    // The position is priced at cena_zakupu_ostatnia, and the same
                                    // quantity fills both quantity arguments.
                                    poz.UtworzNowaPozycje(-1, art_id, -1, ilosc, ilosc, cena, vat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id, dok_id, 'O', 'N', nazwa, 'F', nr_magazynu, 0, polaczenie);
                                }
                                else
                                {
                                    bledy.Add("Regeneracja zostanie dodana automatycznie " + linia[0] + linia[1]);
                                }
                            }
                            else
                            {
                                bledy.Add("Ilość musi być większa od zera " + linia[0] + linia[1]);
                            }
                        }
                        else
                        {
                            bledy.Add("Brak artykułu: " + linia[0] + linia[1]);
                        }
                    }

                    SVSprzedaz Sprz = new SVSprzedaz();
                    // The document is summed once, after every line has been processed, with false
                    // as the second argument. The minus import passes true.
                    Sprz.PodsumujDokument(dok_id, false, sposob_podsumowania, uzyt_id, polaczenie);

                    // The commit is reached even when some lines were rejected, so the document
                    // keeps the accepted lines.
                    transaction.Commit();
                }
                catch (Exception er)
                {
                    transaction.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("ImportPlusaZPliku", "", er);
                    bledy.Add("Wystąpił błąd");
                }
                // An empty array means every line was imported. A failed import returns the
                // per-line messages gathered so far plus "Wystąpił błąd".
                return bledy.ToArray();
            }
        }

        /// <summary>
        /// Import minusa z plik
        /// </summary>
        /// <param name="plik"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="nr_waluty"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="filia_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <returns></returns>
        public string[] ImportMinusaZPlikuRyn(string[] plik, Int32 uzyt_id, Int32 nr_waluty, Int32 nr_magazynu, Int32 filia_id, Int32 sposob_podsumowania)
        {
            // Follows the same flow as ImportPlusaZPlikuRyn, but it creates the document with "Y",
            // prices from cena_zakupu_fifo, and adds each line through a stock reservation instead
            // of a plain position.
            DataSet tabela;

            SVArtykul art = new SVArtykul();
            SVDokument dok = new SVDokument();
            SVPozycje poz = new SVPozycje();
            SVSprzedaz Sprz = new SVSprzedaz();

            using (var polaczenie = GetConnectionPostG())
            {
                List<String> bledy = new List<String>();

                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    SVKursyWalut SVKursyWalut1 = new SVKursyWalut();
                    // The default currency goes to the reservation call, while the document itself
                    // is created with nr_waluty.
                    int waluta = SVKursyWalut1.ZwrocWaluteDomyslna(polaczenie);

                    Decimal cena_akt;

                    int dok_id = UtworzPustyDokRemRyn("Y", nr_waluty, nr_magazynu, filia_id, uzyt_id, polaczenie);

                    PgSqlCommand komenda = new PgSqlCommand("select m.cena_zakupu_fifo, a.art_id, a.nr_stawki_vat, a.nazwa, a.rodzaj" +
                                            "\n\t\t\t\t\t\t\tfrom artykul a, magazyn m where a.art_id=m.art_id and a.prefiks_indeks=:prefind and m.nr_magazynu=:nrmag", polaczenie);
                    komenda.Parameters.Add("prefind", PgSqlType.VarChar);
                    komenda.Parameters.AddWithValue("nrmag", nr_magazynu);
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(komenda);

                    foreach (String linia_bufor in plik)
                    {
                        String[] linia = linia_bufor.Split(';');

                        ((PgSqlParameter)komenda.Parameters["prefind"]).Value = linia[0] + linia[1];
                        tabela = new DataSet();
                        adapter.Fill(tabela);

                        if (tabela.Tables[0].Rows.Count > 0)
                        {
                            DataRow wiersz = tabela.Tables[0].Rows[0];
                            cena_akt = wiersz["cena_zakupu_fifo"].ToDecimal();
                            int art_id = wiersz["art_id"].ToInt();
                            int vat = wiersz["nr_stawki_vat"].ToInt();
                            String nazwa = wiersz["nazwa"].ToString();
                            String rodzaj = wiersz["rodzaj"].ToString();

                            // Unlike the plus import, the quantity is not checked for being
                            // positive before the reservation.
                            Decimal ilosc = linia[2].ToDecimal();
                            if (rodzaj != "K")
                            {
                                {
                                    Decimal cena = cena_akt;

                                    // The result is a string array. Its first entry carries, in
                                    // field 1 after splitting on '|', the quantity actually
                                    // obtained.
                                    var rezerwacje = Sprz.RezerwacjaArtykuluNaMagazynie(art_id, nr_magazynu, ilosc, false, false, 0, cena, cena, dok_id,
                                        waluta, 0, 'N', uzyt_id, 'N', nazwa, filia_id, "", sposob_podsumowania, true, 0, true, false, 0, false, polaczenie, -1);

                                    // mozemy otrzymac rezerwacje lub pozycja_mag
                                    var splitRez = rezerwacje[0].Split('|');

                                    // For example, if 10 is requested and field 1 holds 4, ilosc
                                    // becomes 4 and the line is reported as "Brak stanu. Utworzono
                                    // ilość: 4". If field 1 holds 0, the line is reported as "Brak
                                    // stanu".
                                    if (splitRez[1].ToDecimal() > 0)
                                    {
                                        if (splitRez[1].ToDecimal() < ilosc)
                                        {
                                            ilosc = splitRez[1].ToDecimal();
                                            bledy.Add("Brak stanu. Utworzono ilość: " + ilosc.ToString() + "; " + linia[0] + linia[1]);
                                        }

                                        // A second entry carries a pozycja id in field 0.
                                        // References to it through reg_id are cleared first,
                                        // because the row can be deleted only after they are
                                        // cleared.
                                        if (rezerwacje.Length > 1)
                                        {
                                            // musimy usunac powiazanie minusow by dalo sie usunac nieprzydzielony minus
                                            var minusId = int.Parse(rezerwacje[1].Split('|')[0]);
                                            var usunpowiazanie = new PgSqlCommand("update pozycja set reg_id=null where reg_id=" + minusId.ToString(), polaczenie);
                                            usunpowiazanie.ExecuteNonQuery();
                                            var usunpoz = new PgSqlCommand("delete from pozycja where poz_id=" + minusId.ToString(),
                                                polaczenie);
                                            usunpoz.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        bledy.Add("Brak stanu " + linia[0] + linia[1]);
                                    }
                                }
                            }
                            else
                            {
                                bledy.Add("Regeneracja zostanie dodana automatycznie " + linia[0] + linia[1]);
                            }
                        }
                        else
                        {
                            bledy.Add("Brak artykułu: " + linia[0] + linia[1]);
                        }
                    }

                    // The summary runs after all lines and before the commit, so its effects roll
                    // back together with the positions.
                    Sprz.PodsumujDokument(dok_id, true, sposob_podsumowania, uzyt_id, polaczenie);

                    transaction.Commit();
                }
                catch (Exception er)
                {
                    transaction.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("ImportMinusaZPliku", "", er);
                    bledy.Add("Wystąpił błąd");
                }
                return bledy.ToArray();
            }
        }

        /// <summary>
        /// sprawdzamy czy article jest juz w aktualnym Migawce
        /// </summary>
        /// <param name="artId">Id artykułu</param>
        /// <param name="filia_id">Id filii</param>
        /// <param name="nr_magazynu">Magazyn</param>
        /// <returns></returns>
        internal bool SprawdzCzyArtykulJuzWMigawce(int artId, int filia_id, int nr_magazynu, PgSqlConnection polaczenie)
        {
            // Counts only current rows (ostatni = 'T'). ExecuteScalar returns null when no row
            // matches, so the result is true exactly when at least one row exists.
            using (var komenda = new PgSqlCommand("SELECT 1 FROM remanent_snapshot where art_id = :artId and nr_magazynu = :nrmag and filia_id=:fid and ostatni = 'T'", polaczenie))
            {
                komenda.Parameters.AddWithValue("artId", artId);
                komenda.Parameters.AddWithValue("nrmag", nr_magazynu);
                komenda.Parameters.AddWithValue("fid", filia_id);
                return komenda.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// sprawdzamy czy article jest juz w aktualnym Migawce
        /// </summary>
        /// <param name="artId">Id artykułu</param>
        /// <param name="filia_id">Id filii</param>
        /// <param name="nr_magazynu">Magazyn</param>
        /// <returns></returns>
        public bool SprawdzCzyArtykulJuzWMigawce(int artId, int filia_id, int nr_magazynu)
        {
            // Opens its own connection for callers outside a transaction. Callers inside one
            // should use the overload above.
            using (var polaczenie = GetConnectionPostG())
            {
                return SprawdzCzyArtykulJuzWMigawce(artId, filia_id, nr_magazynu, polaczenie);
            }
        }

        /// <summary>
        /// Dodaj artykuł, generuj snapshot dodajac tylko tego artykulu
        /// </summary>        
        /// <param name="polaczenie">Połączenie</param>
        /// <param name="art_id">Artykuł</param>
        /// <param name="filia_id">Filia Id</param>
        /// <param name="nr_magazynu">Nr magazynu</param>
        /// <param name="uzyt_id">Id Użytkownika</param>
        /// <returns></returns>
        internal int DodajArtDoMigawki(PgSqlConnection polaczenie, int art_id, int filia_id, int nr_magazynu, int uzyt_id)
        {
            // Result codes: 0 when the first element of the snapshot result is "BLAD", 2 when the
            // stany output is non-empty, and 1 otherwise. Callers treat any value other than 1 as
            // a stop.
            string[] stany;
            var wynik = PrzygotujDaneDoMigawkiRyn(polaczenie, nr_magazynu, "", false, uzyt_id, filia_id, art_id, true, true, false, true, out stany);
            if (wynik.Length > 0 && wynik[0] == "BLAD")
                return 0;
            if (stany.Length != 0)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Metoda dodaje pojedynczy artykuł do magazynu, przy czym sprawdza czy artykuł już nie jest dodany w migawce na tym magazynie.
        /// </summary>
        /// <param name="art_id"></param>
        /// <param name="magId">Może mieć wartość 0 w tedy nie ustawiajm lokalizacji</param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="lokalizacjaId"></param>
        /// <returns></returns>
        public int DodajArtDoLokalizacjiIdoMigawkiCzytnik(int art_id, int magId, int filia_id, int nr_magazynu, int uzyt_id, int lokalizacjaId)
        {
            string[] stany;
            using (var polaczenie = GetConnectionPostG())
            {
                // An article already in the current snapshot returns 1 straight away, and its
                // location is not changed.
                if (SprawdzCzyArtykulJuzWMigawce(art_id, filia_id, nr_magazynu, polaczenie))
                {
                    return 1;
                }

                var transaction = polaczenie.BeginTransaction();
                try
                {
                    var magazyn = new SVMagazyn();
                    // Links the article to the location first, on the same connection, so it falls
                    // inside the transaction begun above.
                    magazyn.DodajLokalizacjaDoArtykulu(art_id, lokalizacjaId, magId, 0, polaczenie, uzyt_id);

                    // Location stocks are zeroed before the snapshot row is built. The early
                    // returns here and below leave before Commit is reached.
                    if (!ZerujStanyLokalizacji(polaczenie, art_id, nr_magazynu))
                    {
                        return 0;
                    }

                    // Uses the same call and the same result checks as DodajArtDoMigawki.
                    var wynik = PrzygotujDaneDoMigawkiRyn(polaczenie, nr_magazynu, "", false, uzyt_id, filia_id, art_id, true, true, false, true, out stany);
                    if (wynik.Length > 0 && wynik[0] == "BLAD")
                        return 0;
                    if (stany.Length != 0)
                    {
                        return 2;
                    }

                    transaction.Commit();

                    return 1; // wszystko ok
                }
                catch (Exception er)
                {
                    // An exception is logged with the branch, user and warehouse, and the method
                    // returns 0.
                    var log = new SVLog();
                    log.ZapiszBlad("DodajArtDoMigawkiCzytnik", "filia_id=" + filia_id + ", uzyt_id=" + uzyt_id+", nr_magazynu=" + nr_magazynu, er);
                    return 0; // blad
                }
            }
        }

        /// <summary>
        /// Metoda dodaje artykuły z jednej lokalizacji do magazynu, przy czym sprawdza czy artykuł już nie jest dodany w migawce na tym magazynie.
        /// </summary>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="lokalizacjaId"></param>
        /// <returns></returns>
        public int DodajArtykulyDoMigawkiCzytnik(int filia_id, int nr_magazynu, int uzyt_id, int lokalizacjaId)
        {
            // Selects every article assigned to the given location.
            string sqlLokalizacja =
                    "SELECT " +
                        "art_id " +
                    "FROM " +
                        "mag_lokalizacja " +
                    "WHERE " +
                        "lokalizacja_id = :lokalizacjaId";

            using (var polaczenie = OpenConnection() as PgSqlConnection)
            {
                try
                {
                    var transaction = polaczenie.BeginTransaction();

                    // Dapper's Query buffers its results by default, so every id is read before
                    // the loop sends other commands on this connection.
                    foreach (var artId in polaczenie.Query<int>(sqlLokalizacja, new { lokalizacjaId = lokalizacjaId }))
                    {

                        // Articles that already have a current snapshot row are skipped without
                        // any message.
                        if (!SprawdzCzyArtykulJuzWMigawce(artId, filia_id, nr_magazynu, polaczenie))
                        {
                            if (!ZerujStanyLokalizacji(polaczenie, artId, nr_magazynu))
                            {
                                return 0;
                            }

                            // The first result other than 1 (0 or 2) ends the whole run and is
                            // returned, and the commit below is not reached.
                            var wynik = DodajArtDoMigawki(polaczenie, artId, filia_id, nr_magazynu, uzyt_id);
                            if (wynik != 1)
                                return wynik;
                        }
                    }

                    transaction.Commit();

                    return 1; // wszystko ok                    
                }
                catch (Exception er)
                {
                    var log = new SVLog();
                    log.ZapiszBlad("DodajArtykulyDoMigawkiCzytnik", "filia_id=" + filia_id + ", uzyt_id=" + uzyt_id + ", nr_magazynu=" + nr_magazynu, er);
                    return 0; // blad
                }
            }
        }

        /// <summary>
        /// Zapisujemy skan w migawce 
        /// </summary>
        /// <param name="art_id"></param>
        /// <param name="ilosc"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="uzyt_id"></param>
        /// <returns></returns>
        public int ZapiszSkanWMigawce(int art_id, int ilosc, int nr_magazynu, int uzyt_id, int? lokalizacjaId)
        {
            // Result codes: 1 saved, 0 when there is no current snapshot row or the update changed
            // nothing, -1 error, -2 article locked, -3 when zerowanie is 'N'.
            using (var polaczenie = GetConnectionPostG())
            {
                // The lock is taken before the try/finally below, so a -2 return does not run the
                // unlock.
                string blokada = ZablokujArtykulWMigawceRyn(nr_magazynu, art_id, 0);
                if (blokada != "")
                    return -2;

                Decimal stan;
                stan = 0;
                // rs_id stays 0 when there is no current row, and that 0 is what the finally block
                // passes to the unlock.
                int rs_id = 0;

                try
                {
                    // pobieramy stary stan stwierdzony
                    var komenda = new PgSqlCommand("select rs_id, stan_stwierdzony, zerowanie from remanent_snapshot where art_id=:aid and nr_magazynu=:nrmag and ostatni='T'", polaczenie);
                    komenda.Parameters.AddWithValue("aid", art_id);
                    komenda.Parameters.AddWithValue("nrmag", nr_magazynu);
                    using (var ddr = komenda.ExecuteReader())
                    {
                        // Reads only the first current row of the article in this warehouse.
                        if (ddr.HasRows)
                        {
                            ddr.Read();
                            stan = ddr["stan_stwierdzony"].ToDecimal();
                            rs_id = ddr["rs_id"].ToInt();

                            // A row with zerowanie 'N' refuses the scan before any transaction
                            // starts.
                            if (ddr["zerowanie"].ToString() == "N")
                                return -3;
                        }
                        else
                        {
                            return 0;
                        }
                    }

                    // The transaction begins only after the reader has been disposed, so that no
                    // open reader remains on the connection when the updates run.
                    var transaction = polaczenie.BeginTransaction();

                    try
                    {
                        // migawka

                        int aktuRemanent = AktualizujArtykulRemanentRyn(
                            art_id,
                            nr_magazynu,
                            ilosc + stan,
                            "",
                            uzyt_id, false, polaczenie);

                        // The new counted stock is the previous stan_stwierdzony plus this scan,
                        // for example 7 + 3 = 10. A result of 0 rolls back quietly, while -1 is
                        // turned into an exception so the catch can log it.
                        if (aktuRemanent == 0)
                        {
                            transaction.Rollback();
                            return 0;
                        }
                        else if (aktuRemanent == -1)
                        {
                            throw new Exception("Błąd aktualizacji stanu w migawce");
                        }

                        // zapisujemy skan
                        ZapiszPojedynczySkanRyn(rs_id, ilosc, uzyt_id, lokalizacjaId, polaczenie);

                        // Location stock is updated only when a location id is passed. With null,
                        // only the snapshot and the scan record change.
                        if (lokalizacjaId != null)
                        {
                            AktualizujStanLokalizacji(polaczenie, art_id, nr_magazynu, lokalizacjaId.Value, ilosc);
                        }

                        transaction.Commit();

                        return 1;
                    }
                    catch (Exception er)
                    {
                        transaction.Rollback();

                        var log = new SVLog();
                        log.ZapiszBlad("ZapiszSkanWMigawceCzytnik", "art_id=" + art_id + ", uzyt_id=" + uzyt_id + ", nr_magazynu=" + nr_magazynu, er);
                        return -1; // blad
                    }
                }
                finally
                {
                    // Runs on every path out of the outer try, including the 0, -3, 1 and -1
                    // returns.
                    OdblokujArtykulSnapshotRyn(rs_id);
                }
            }
        }

        /// <summary>
        /// Wstawiamy artykul niepoprawny do listy
        /// </summary>
        /// <param name="artId"></param>
        /// <param name="kodkreskowy"></param>
        /// <param name="uzytId"></param>
        /// <param name="powodBledu"></param>
        /// <param name="nrMagazynu"></param>
        public void WstawBlednyArtykul(int artId, string kodkreskowy, int uzytId, int powodBledu, int nrMagazynu)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                using (var wstawRerki = new PgSqlCommand(
                    " INSERT into remanent_blednekody ( art_id, kodKreskowy, uzyt_id, powodBledu, nr_magazynu)" +
                    "\r\n" +
                    "VALUES( :art_id, :kodKreskowy, :uzyt_id, :powodBledu, :nrMagazynu)", polaczenie))
                {
                    // int.MinValue is written as a NULL art_id, so a barcode that matched no
                    // article can still be recorded.
                    if (artId == int.MinValue)
                    {
                        wstawRerki.Parameters.AddWithValue("art_id", DBNull.Value);
                    }
                    else
                    {
                        wstawRerki.Parameters.AddWithValue("art_id", artId);
                    }
                    wstawRerki.Parameters.AddWithValue("kodKreskowy", kodkreskowy);
                    wstawRerki.Parameters.AddWithValue("uzyt_id", uzytId);
                    wstawRerki.Parameters.AddWithValue("powodBledu", powodBledu);
                    wstawRerki.Parameters.AddWithValue("nrMagazynu", nrMagazynu);

                    wstawRerki.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sprawdzamy ile jest zeskanowane w aktualnej sesji
        /// </summary>
        /// <param name="artId"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="uzyt_id"></param>
        /// <returns></returns>
        public decimal ZwrocIloscJuzZeskanowanaRemanent(int artId, int nr_magazynu, int uzyt_id)
        {            
            // Same sum as ZwrocIloscJuzZeskanowanaRemanentRyn, but for any warehouse and returned
            // as a decimal, so fractional sums are kept.
            using (var polaczenie = GetConnectionPostG())
            {
                using (var pobierzStanZeskanowany = new PgSqlCommand(
                            "SELECT " +
                            "  Sum(ilosc) AS ilosc " +
                            "FROM " +
                            "  remanent_skan rs JOIN remanent_snapshot rst ON " +
                            "	rs.rs_id = rst.rs_id AND ostatni = 'T' AND nr_magazynu = :nrmag AND art_id = :artId  " +
                            "WHERE " +
                            "  rs.uzyt_id = :uzytid", polaczenie))
                {
                    pobierzStanZeskanowany.Parameters.AddWithValue("uzytid", uzyt_id);
                    pobierzStanZeskanowany.Parameters.AddWithValue("artId", artId);
                    pobierzStanZeskanowany.Parameters.AddWithValue("nrmag", nr_magazynu);
                    object ilosc = pobierzStanZeskanowany.ExecuteScalar();
                    // No matching scans give DBNull.Value, which maps to 0.
                    if (ilosc == DBNull.Value)
                    {
                        return 0;
                    }
                    else
                    {
                        return Convert.ToDecimal(ilosc);
                    }
                }
            }
        }

        /// <summary>
        /// Zwraca listę filii
        /// </summary>
        /// <returns></returns>
        public string[] ZwrocFilie()
        {
            var lista = new List<string>();
            using (var conn = GetConnectionPostG())
            {
                // Lists only branches that have at least one s_magazyn row with obsluga_terminali
                // = 'T'.
                using (var ddr = conn.ExecuteReader(
                    @"SELECT 
                    s.filia_id, s.skrot 
                  FROM 
                    s_filia s 
                  where 
                    exists (select 1 from s_magazyn where filia_id = s.filia_id and obsluga_terminali = 'T')"))
                {
                    while (ddr.Read())
                    {
                        var id = ddr.GetInt(0);
                        var n = ddr.GetString(1);
                        // Each entry has the form "id|skrot", so callers split on '|' and the id
                        // comes first.
                        lista.Add(string.Format("{0}|{1}", id, n));
                    }
                }
            }
            return lista.ToArray();
        }

        
        /// <summary>
        /// Zwraca listę magazynów filii
        /// </summary>
        /// <returns></returns>
        public string[] ZwrocMagazynyFilii(int filiaId)
        {
            var lista = new List<string>();
            using (var conn = GetConnectionPostG())
            {
                // Dapper binds the anonymous object's filiaId property to :filiaId. Only
                // warehouses with obsluga_terminali = 'T' are returned, each as
                // "nr_magazynu|nazwa".
                using (var ddr = conn.ExecuteReader(
                    "SELECT nr_magazynu, nazwa FROM s_magazyn WHERE filia_id = :filiaId and obsluga_terminali = 'T'", new { filiaId = filiaId }))
                {
                    while (ddr.Read())
                    {
                        var id = ddr.GetInt(0);
                        var n = ddr.GetString(1);
                        lista.Add(string.Format("{0}|{1}", id, n));
                    }
                }
            }
            return lista.ToArray();
        }

        /// <summary>
        /// Sprawdzamy czy istnieje migawka dla filii
        /// </summary>
        /// <returns></returns>
        public bool SprawdzCzyJestMigawka(int filia_id)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                // Any snapshot row of the branch counts, whatever its ostatni value. With no row,
                // ExecuteScalar returns null and the result is false.
                var tabela = new PgSqlCommand("select 1 from remanent_snapshot where filia_id=:filiaid limit 1", polaczenie);
                tabela.Parameters.AddWithValue("filiaid", filia_id);
                var ist = tabela.ExecuteScalar();
                if (SelroTro.Ogolne.PBExtensions.IsNotEmpty(ist) && ist.ToString() == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Przenosimy elementy RZ na MINR, tworzac MINRy i usuwajac RZ
        /// </summary>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <returns></returns>
        public int PrzeniesRZNaMinR(int filia_id, int nr_magazynu, int uzyt_id, int sposob_podsumowania)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                // The target contractor is the one whose id is stored in ustawienia.kontr_id_tech.
                // If it is missing, the method returns -1 before any transaction starts.
                var daneKontr = new PgSqlCommand("select * from kontrahent where kontr_id=(select kontr_id_tech::integer from ustawienia)", polaczenie);
                var adapter = new PgSqlDataAdapter(daneKontr);
                var table = new DataSet();
                adapter.Fill(table);
                if (table.Tables[0].Rows.Count == 0)
                {
                    return -1;
                }
                var wiersz = table.Tables[0].Rows[0];

                var transaction = polaczenie.BeginTransaction();

                try
                {
                    // The new document takes its currency from that contractor's nr_waluty.
                    int dok_id = UtworzPustyDokRemRyn("Y", wiersz["nr_waluty"].ToInt(), nr_magazynu, filia_id, uzyt_id, polaczenie);

                    // podpinamy RZ do nowo powstalych MINRow
                    var podepnijRZdoMINR = new PgSqlCommand(
                        "update pozycja p set dokmag_id=:minid from dokument_mag d where d.rodzaj='X' and d.dokmag_id=p.dokmag_id and d.kontr_id=:kid and d.filia_id=:fid",
                        polaczenie)
                    {
                        Parameters =
                        {
                            {"kid", wiersz["kontr_id"]},
                            { "fid", filia_id },
                            {"minid", dok_id}
                        }
                    };
                    // Moves every position of the branch's rodzaj 'X' documents for that
                    // contractor onto the new document, whatever their warehouse. If no position
                    // moves, everything rolls back and 0 is returned, so no empty document is left
                    // behind.
                    if (podepnijRZdoMINR.ExecuteNonQuery() == 0)
                    {
                        transaction.Rollback();
                        return 0;
                    }

                    // usuwamy niepotrzebne dokumenty. wykonlatwione pozycje
                    var usunDokumenty = new PgSqlCommand(
                       "delete from dokument_mag d where not exists (select * from pozycja p where p.dokmag_id=d.dokmag_id) and d.rodzaj='X' and d.kontr_id=:kid and d.filia_id=:fid",
                       polaczenie)
                    {
                        Parameters =
                        {
                            {"kid", wiersz["kontr_id"]},
                            { "fid", filia_id }
                        }
                    };
                    // Only 'X' documents of this contractor and branch that now hold no positions
                    // are deleted.
                    usunDokumenty.ExecuteNonQuery();

                    // podsumowuemy MINRa
                    var przelicznik = new SVSprzedaz();
                    przelicznik.PodsumujDokument(dok_id, true, sposob_podsumowania, uzyt_id, polaczenie);
                    
                    // Result codes: 1 moved, 0 nothing to move, -1 no contractor, -2 exception,
                    // which is logged and rolled back.
                    transaction.Commit();
                    return 1;
                }
                catch (Exception er)
                {
                    transaction.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("PrzeniesRZNaMinR", "", er);
                    return -2;
                }
            } 
        }

        /// <summary>
        /// Sets strefa_rem on the current snapshot row that matches all three ids and returns the
        /// number of rows changed, 0 when none match. data_zmiany is stamped with now(), so the row
        /// no longer appears in the tryb 3 export of ZaladujSnapshotEksportRyn.
        /// </summary>
        public int UpdateLokalizacji(int artId, int nr_magazynu, int uzyt_id, string nowaLokalizacja, int renamentSnapshotId)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                var zapytanie = new PgSqlCommand("update mbiz.remanent_snapshot rs " +
                                                 "\n                                set strefa_rem = :rem, data_zmiany= now()                                      " +
                                                 "\n                                where rs.art_id=:artId and rs.nr_magazynu = :magNr and rs.rs_id = :rsId and rs.ostatni='T'",
                polaczenie);
                zapytanie.Parameters.AddWithValue("rem", nowaLokalizacja);
                zapytanie.Parameters.AddWithValue("artId", artId);
                zapytanie.Parameters.AddWithValue("magNr", nr_magazynu);
                zapytanie.Parameters.AddWithValue("rsId", renamentSnapshotId);
                return zapytanie.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sproboj zerowac stany w lokalizacjach
        /// Sprawdzac czy istnieje na migawce, bo jak jest to nie zerujemy
        /// Wylaczac lokalizacje uslugowe
        /// </summary>
        /// <param name="polaczenie"></param>
        /// <param name="artId"></param>
        /// <param name="nrMagazynu"></param>
        /// <returns></returns>
        private bool ZerujStanyLokalizacji(PgSqlConnection polaczenie, int artId, int nrMagazynu)
        {
            try
            {
                // Zeroes stan_calkowity in every location of the article's magazyn row. It does so
                // only when no remanent_snapshot row exists for the article and warehouse (of any
                // ostatni value), and it leaves out locations marked komis = 'T'. If the magazyn
                // subquery finds more than one row, the statement fails and the method returns
                // false.
                const string sql =
                        @"update mag_lokalizacja ml set stan_calkowity = 0 
                    WHERE ml.mag_id = (select mag_id from magazyn where art_id = :artId and nr_magazynu  = :nrMagazynu ) 
                        and not exists (select 1 from remanent_snapshot where art_id = :artId and nr_magazynu = :nrMagazynu)
                        and lokalizacja_id NOT IN (select lokalizacja_id from s_lokalizacja sl where lokalizacja_id = sl.lokalizacja_id and sl.komis = 'T')";

                using (var zapytanie = new PgSqlCommand(sql, polaczenie))
                {
                    zapytanie.Parameters.Add("artId", artId);
                    zapytanie.Parameters.Add("nrMagazynu", nrMagazynu);

                    zapytanie.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception er)
            {
                var log = new SVLog();
                log.ZapiszBlad("ZerujStanyLokalizacji", $"ArtId = {artId}, NrMagazynu = {nrMagazynu}", er);
                return false;
            }
        }
    }
}
