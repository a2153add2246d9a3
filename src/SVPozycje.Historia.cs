/*
 * Builds the history of one document line (pozycja) from PostgreSQL and answers narrower questions
 * about such a line. HistoriaPozycji reads the sales and warehouse document kinds of the line. If
 * the line is a correction, it jumps to the line it corrects. It then appends a sale block, a
 * delivery block or both to a string list, and fills side tables in dsInne. Most other methods
 * open their own connection through GetConnectionPostG or SVDBManager.OpenConnection and run one
 * query. The internal methods work on the caller's connection instead. The lock-aware methods
 * build a GoodReceiptEntryLocksRepository and a LockReleaseService and hand them to
 * ZrodloSprzedazyPozycjiRepozytorium.
 */
namespace SelroTro.MotoDB
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Ogolne;
    using Devart.Data.PostgreSql;
    using SelroTro.Ogolne.Abstractions.Sprzedaz;
    using Dapper;
    using System.Runtime.Remoting;
    using SelroTro.MotoCls.HistoriaPozycji;
    using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
    using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
    using SelroTro.Ogolne.Abstractions.Uzytkownik;
    using SelroTro.MotoDB.Magazyn;
    using SelroTro.MotoDB.Sprzedaz;

    /// <summary>
    /// SVPozycje kontroler tabeli Pozycje, generowany przez Asystenta Projektu
    /// </summary>
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        /// <summary>
        /// Returns pipe-separated history rows for poz_id and puts related tables ("korekty",
        /// "rozchody") into dsInne. It returns null when the line's header query finds no row. It
        /// returns an empty array when neither the sale branch nor the delivery branch applies.
        /// </summary>
        public string[] HistoriaPozycji(int poz_id, out DataSet dsInne)
        {
            // One connection serves every query here, including the one inside
            // ZwrocRodzajNiezwracalnosci, which receives it as a parameter.
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                List<string> lista = new List<string>();
                // Left joins keep the row even when the line has no sales or warehouse document;
                // the missing kind then comes back as NULL.
                PgSqlCommand cmdRodzaj = new PgSqlCommand(
                            @"select sp.rodzaj as rodzaj_sp, dm.rodzaj as rodzaj_dm 
											from pozycja p left outer join dokument_mag dm on p.dokmag_id=dm.dokmag_id
																				left outer join dokument_sp sp on  p.doksp_id=sp.doksp_id
										where p.poz_id=:poz_id", conn);
                cmdRodzaj.Parameters.AddWithValue("poz_id", poz_id);
                DataSet ds = new DataSet();
                new PgSqlDataAdapter(cmdRodzaj).Fill(ds);
                // Rows[0] needs an existing line: for an unknown poz_id the table is empty and
                // this indexing throws before dsInne is assigned.
                DataRow rod = ds.Tables[0].Rows[0];
                // Both kinds default to empty strings, so a NULL kind matches none of the checks
                // below.
                string rodzaj_dok_sp = string.Empty;
                string rodzaj_dok_mag = string.Empty;
                if (!rod.IsNull(0)) rodzaj_dok_sp = rod[0].ToString();
                if (!rod.IsNull(1)) rodzaj_dok_mag = rod[1].ToString();
                // Korekty dokumentów sprzedaży
                if (rodzaj_dok_sp.ContainsAny("K|T|{"))
                {
                    // Only correction-type sales kinds reach this lookup. koryg_id points at the
                    // line being corrected.
                    PgSqlCommand cmdKoryg = new PgSqlCommand("select koryg_id from pozycja where poz_id=:poz_id", conn);
                    cmdKoryg.Parameters.AddWithValue("poz_id", poz_id);
                    object koryg = cmdKoryg.ExecuteScalar();
                    // An empty or NULL koryg_id leaves poz_id and both kinds unchanged, so a
                    // correction without a target goes through the normal checks with its own
                    // kinds.
                    if (koryg != null && koryg.ToString() != "")
                    {
                        // From here on every query uses the corrected line's id. Forcing warehouse
                        // kind "W" and sales kind "F" sends it into the sale branch. "W" contains
                        // none of P, B, A, 4, '(' so the delivery branch is skipped.
                        poz_id = Convert.ToInt32(koryg);
                        rodzaj_dok_mag = "W";
                        rodzaj_dok_sp = "F";
                    }
                }
                // Assigned before either early return, so the out parameter is always set when the
                // method returns normally.
                dsInne = new DataSet();

                // The sale branch is chosen by the warehouse kind through ContainsAny, or by a
                // sales kind equal to exactly "M".
                if ((rodzaj_dok_mag.ContainsAny("W|V|C|3|X|Y")) || (rodzaj_dok_sp == "M"))
                {
                    // Inner joins to uzytkownik and artykul mean a line missing either match
                    // yields no row, and the method returns null.
                    PgSqlCommand cmd1 = new PgSqlCommand(
                                @"select p.data_modyfikacji, u.nazwisko_imie, a.prefiks_indeks, p.dokmag_id, p.doksp_id, p.zmieniona_nazwa, 
																a.nazwa, p.status_potwierdzony, p.data_potwierdzenia, p.ip_potwierdzajacego 
															from pozycja p, uzytkownik u, artykul a
														where p.art_id=a.art_id and p.uzyt_id=u.uzyt_id and poz_id=:poz_id", conn);
                    cmd1.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds1 = new DataSet();
                    new PgSqlDataAdapter(cmd1).Fill(ds1);
                    DataRow dr1 = null;
                    if (ds1.Tables[0].Rows.Count > 0) dr1 = ds1.Tables[0].Rows[0];
                    if (dr1 == null) return null;
                    string nazwaArtykulu = dr1["nazwa"].ToString();
                    // A per-line changed name, when present, replaces the article name in the
                    // header.
                    if (!dr1.IsNull("zmieniona_nazwa")) nazwaArtykulu = dr1["zmieniona_nazwa"].ToString();

                    // Web-service log entries that touched this line. Only the first row is used
                    // below.
                    PgSqlCommand cmdWs = new PgSqlCommand(
                            @"select wl.ip, wl.data, k.skrot from ws_log wl, ws_log_pozycje wlp, kontrahent k
										where wl.op_id=wlp.op_id and 
															wl.kontr_id=k.kontr_id and	
															wlp.poz_id=:poz_id", conn);
                    cmdWs.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds2 = new DataSet();
                    new PgSqlDataAdapter(cmdWs).Fill(ds2);
                    // History rows for table number 7 keyed by this line whose old status was
                    // 'OCZEKUJĄCA'. The first row's czas_zmiany becomes the state-change time.
                    PgSqlCommand cmdPrzyjecie = new PgSqlCommand(
                            @"select * from historia h, h_pozycja hp where h.hist_id=hp.hist_id and h.nr_tabeli=7 and hp.stara='OCZEKUJĄCA' and h.klucz=:poz_id", conn);
                    cmdPrzyjecie.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds3 = new DataSet();
                    new PgSqlDataAdapter(cmdPrzyjecie).Fill(ds3);
                    // Issue document data, found only when the line's warehouse document is of
                    // kind W, V or C. Otherwise the four warehouse fields stay empty.
                    PgSqlCommand cmdWz = new PgSqlCommand(
                            @"select dm.data_wystawienia, dm.kontr_skrot, dm.numer, u.nazwisko_imie from dokument_mag dm, uzytkownik u 
								where dm.rodzaj in ('W','V','C') and u.uzyt_id=dm.uzyt_id and dm.dokmag_id=(select dokmag_id from pozycja where poz_id=:poz_id)", conn);
                    cmdWz.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds4 = new DataSet();
                    new PgSqlDataAdapter(cmdWz).Fill(ds4);
                    PgSqlCommand cmdWzSp = new PgSqlCommand(
                            @"select ds.data_wystawienia, ds.kontr_skrot, ds.numer, u.nazwisko_imie from dokument_sp ds, uzytkownik u 
								where u.uzyt_id=ds.uzyt_id and ds.doksp_id=(select doksp_id from pozycja where poz_id=:poz_id)", conn);
                    cmdWzSp.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds5 = new DataSet();
                    new PgSqlDataAdapter(cmdWzSp).Fill(ds5);
                    // Lines that correct this one. ilosc is computed as ilosc_przed minus ilosc,
                    // e.g. 5 before and 3 after gives 2.
                    PgSqlCommand cmdKorekty = new PgSqlCommand(
                            @"select ds.data_wystawienia, ds.numer, pkor.ilosc_przed-pkor.ilosc as ilosc, ds.pochodzenie_korekty 
								from dokument_sp ds, pozycja pkor
							where pkor.doksp_id=ds.doksp_id and  pkor.koryg_id=:poz_id", conn);
                    cmdKorekty.Parameters.AddWithValue("poz_id", poz_id);
                    // The table is created empty before Fill, so "korekty" exists in dsInne even
                    // when no corrections are found.
                    dsInne.Tables.Add("korekty");
                    PgSqlDataAdapter da = new PgSqlDataAdapter(cmdKorekty);
                    da.Fill(dsInne.Tables["korekty"]);

                    // ip keeps this fixed text when no web-service log row exists, and skrot then
                    // stays empty.
                    string ip = "Program PeldaRen", skrot = string.Empty;
                    string czasStanu = "", dataMag = "", numerMag = "", uzytkMag = "", skrotMag = "";
                    string dataSp = "", numerSp = "", uzytSp = "", skrotSp = "";

                    if (ds2.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr2 = ds2.Tables[0].Rows[0];
                        ip = dr2["ip"].ToString();
                        skrot = dr2["skrot"].ToString();
                    }
                    if (ds3.Tables[0].Rows.Count > 0) czasStanu = ds3.Tables[0].Rows[0]["czas_zmiany"].ToString();
                    if (ds4.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr4 = ds4.Tables[0].Rows[0];
                        dataMag = dr4["data_wystawienia"].ToString();
                        numerMag = dr4["numer"].ToString();
                        uzytkMag = dr4["nazwisko_imie"].ToString();
                        skrotMag = dr4["kontr_skrot"].ToString();
                    }
                    if (ds5.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr5 = ds5.Tables[0].Rows[0];
                        dataSp = dr5["data_wystawienia"].ToString();
                        numerSp = dr5["numer"].ToString();
                        uzytSp = dr5["nazwisko_imie"].ToString();
                        skrotSp = dr5["kontr_skrot"].ToString();
                    }
                    string dataPot = "";
                    if (!dr1.IsNull("data_potwierdzenia"))
                    {
                        dataPot = dr1["data_potwierdzenia"].ToString();
                    }
                    string ipPot = "";
                    if (!dr1.IsNull("ip_potwierdzajacego"))
                    {
                        ipPot = dr1["ip_potwierdzajacego"].ToString();
                    }

                    // Empty when no non-return label applies. Otherwise the label is appended to
                    // the header after "   -   ".
                    string rodzaj = ZwrocRodzajNiezwracalnosci(conn, poz_id);
                    // The sale block is six entries: marker "S"; header; modification
                    // (date|ip|user|contractor|state time); warehouse document
                    // (date|number|contractor|user); sales document (same layout); confirmation
                    // (status|date|ip).
                    lista.Add("S");
                    lista.Add(dr1["prefiks_indeks"].ToString() + "     " + nazwaArtykulu + (string.IsNullOrEmpty(rodzaj) ? "" : "   -   " + rodzaj));
                    // Kinds containing V or C get "||||" instead. Split on '|' that is still five
                    // empty fields, so consumers see the same field count.
                    if (rodzaj_dok_mag.IndexOfAny(new[] { 'V', 'C' }) == -1) // VAT lub kupca
                    {
                        lista.Add(dr1["data_modyfikacji"].ToString() + "|" + ip + "|" + dr1["nazwisko_imie"].ToString() + "|" + skrot + "|" + czasStanu);
                    }
                    else
                    {
                        lista.Add("||||");
                    }
                    lista.Add(dataMag + "|" + numerMag + "|" + skrotMag + "|" + uzytkMag);
                    lista.Add(dataSp + "|" + numerSp + "|" + skrotSp + "|" + uzytSp);

                    // Confirmation date and IP fall back to empty strings when NULL. The status
                    // column is written as stored.
                    lista.Add(dr1["status_potwierdzony"].ToString() + "|" + dataPot + "|" + ipPot);
                }

                // szukanie przyjecia magazynowego i/lub dostawy
                if (rodzaj_dok_mag.IndexOfAny(new[] { 'P', 'B', 'A', '4', '(' }) != -1)
                {
                    // The delivery branch can follow the sale branch for the same line, e.g. sales
                    // kind "M" with warehouse kind "P". The list then holds an "S" block followed
                    // by a "D" block.
                    PgSqlCommand cmdDost = new PgSqlCommand(
                            @"select a.nazwa, a.prefiks_indeks, p.zmieniona_nazwa, p.ilosc, p.ilosc_na_stanie, p.ilosc_w_dostawie
									from pozycja p, artykul a where p.art_id=a.art_id and p.poz_id=:poz_id", conn);
                    cmdDost.Parameters.AddWithValue("poz_id", poz_id);
                    DataSet ds6 = new DataSet();
                    new PgSqlDataAdapter(cmdDost).Fill(ds6);
                    DataRow dr6 = null;
                    if (ds6.Tables[0].Rows.Count > 0) dr6 = ds6.Tables[0].Rows[0];
                    // Returning here discards any sale block already built, although dsInne keeps
                    // the tables filled so far.
                    if (dr6 == null) return null;
                    string nazwaArtykulu = dr6["nazwa"].ToString();
                    if (!dr6.IsNull("zmieniona_nazwa")) nazwaArtykulu = dr6["zmieniona_nazwa"].ToString();
                    lista.Add("D");
                    // The quantities are written as ilosc|ilosc_w_dostawie|ilosc_na_stanie, in a
                    // different order from the select list.
                    lista.Add(dr6["prefiks_indeks"].ToString() + "     " + nazwaArtykulu + "|" + dr6["ilosc"].ToString() + "|" + dr6["ilosc_w_dostawie"].ToString() + "|" + dr6["ilosc_na_stanie"].ToString());

                    // Outgoing lines that took stock from this receipt line through
                    // pozycja_zrodlo. Number, date and contractor come from the sales document
                    // when it has a number, otherwise from the warehouse document.
                    PgSqlCommand cmd7 = new PgSqlCommand(
                            @"select pzr.ilosc,	p.cena,	p.poz_id,
												case when sp.numer is null then dm.numer else sp.numer end as numer,
												case when sp.data_wystawienia is null then dm.data_wystawienia else sp.data_wystawienia end as data_wystawienia,
                        case when sp.numer is null then kdm.skrot else k.skrot end skrot
											from pozycja_zrodlo pzr, 
														pozycja p left outer join dokument_mag dm on p.dokmag_id=dm.dokmag_id
																														left outer join dokument_sp sp on p.doksp_id=sp.doksp_id
																														left outer join kontrahent k on sp.kontr_id = k.kontr_id
																														left outer join kontrahent kdm	on dm.kontr_id = kdm.kontr_id
											where pzr.poz_id=p.poz_id and pzr.pz_id =:poz_id", conn);
                    cmd7.Parameters.AddWithValue("poz_id", poz_id);
                    // As with "korekty", the table exists even when no outgoing lines are found.
                    dsInne.Tables.Add("rozchody");
                    PgSqlDataAdapter da2 = new PgSqlDataAdapter(cmd7);
                    da2.Fill(dsInne.Tables["rozchody"]);
                }
                return lista.ToArray();
            }
        }

        /// <summary>
        /// Returns "NZW_dla_artykułu", "NZW_dla_pozycji" or "". A label is only considered when the
        /// line's warehouse document has a contractor. The article-level flag is checked before the
        /// line-level flag, so an article flagged 'T' wins even if the line is also flagged.
        /// </summary>
        private string ZwrocRodzajNiezwracalnosci(PgSqlConnection polaczenie, int pozId)
        {
            var artId = -1;
            var kontrId = -1;

            // The read result is not checked, so this relies on the line existing. HistoriaPozycji
            // calls it only after reading the same line.
            using (var artIdQuery = new PgSqlCommand("select art_id from pozycja where poz_id = :pozId", polaczenie))
            {
                artIdQuery.Parameters.AddWithValue("pozId", pozId);
                using (var reader = artIdQuery.ExecuteReader())
                {
                    reader.Read();
                    artId = reader.GetInt(0);
                }
            }

            // A line without a warehouse document, or with a NULL contractor, leaves kontrId at -1
            // and ends the method with "".
            using (var kontrIdQuery = new PgSqlCommand("SELECT kontr_id from dokument_mag WHERE dokmag_id =( SELECT dokmag_id FROM pozycja WHERE poz_id = :pozId)", polaczenie))
            {
                kontrIdQuery.Parameters.AddWithValue("pozId", pozId);
                using (var reader = kontrIdQuery.ExecuteReader())
                {
                    if (reader.Read() && !reader.IsDBNull(0))
                    {
                        kontrId = reader.GetInt(0);
                    }
                }
            }

            if (artId == -1 || kontrId == -1)
            {
                return "";
            }

            // Only the exact value "T" counts. Any other value falls through to the line-level
            // check.
            using (var czyNiezwracalnyQuery = new PgSqlCommand(
                @"SELECT niezwracalny FROM artykul WHERE art_id = (select art_id from pozycja where poz_id = :pozId)",
                polaczenie))
            {
                czyNiezwracalnyQuery.Parameters.AddWithValue("pozId", pozId);
                using (var reader = czyNiezwracalnyQuery.ExecuteReader())
                {
                    if (reader.Read() && reader.GetString(0) == "T")
                    {
                        return "NZW_dla_artykułu";
                    }
                }
            }

            // SELECT 1 returns a row only when the line itself is flagged 'T', so the mere
            // presence of a row decides the result.
            using (
                var czyNiezwracalnyNaPozycjiQuery =
                    new PgSqlCommand("SELECT 1 FROM pozycja WHERE niezwracalny = 'T' AND poz_id = :pozId", polaczenie))
            {
                czyNiezwracalnyNaPozycjiQuery.Parameters.AddWithValue("pozId", pozId);
                using (var reader = czyNiezwracalnyNaPozycjiQuery.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return "NZW_dla_pozycji";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Sets id_powiazanej of the waiting line to the reservation id. It runs on the caller's
        /// connection and neither opens nor closes it. An unknown poz_id_oczek updates nothing
        /// without error.
        /// </summary>
        internal void PowiazOczekujacaZRezerwacja(int poz_id_oczek, int rez_id, PgSqlConnection conn)
        {
            var cmd = new PgSqlCommand(@"update pozycja set id_powiazanej = :rezid where poz_id = :pid", conn);
            cmd.Parameters.AddWithValue("rezid", rez_id);
            cmd.Parameters.AddWithValue("pid", poz_id_oczek);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the linked delivery line id poz_id_pz, or 0 when the line is missing or the
        /// column is empty by IsNotEmpty.
        /// </summary>
        public int OdczytajPowiazanieZDostawa(int poz_id)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("select poz_id_pz from pozycja where poz_id=:poz_id", conn);
                cmd.Parameters.AddWithValue("poz_id", poz_id);
                object o = cmd.ExecuteScalar();
                if (o.IsNotEmpty())
                {
                    return o.ToInt();
                }
                return 0;
            }
        }


        /// <summary>
        /// True only when the blockade linked through the line's warehouse document has obsluzono =
        /// 'T'. No blockade, NULL or any other value gives false. ExecuteScalar reads only the
        /// first row if several match.
        /// </summary>
        public bool SprawdzCzyPozycjaZeskanowana(int poz_id)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("select wwb.obsluzono from pozycja p, wydanie_wz_blokada wwb where p.dokmag_id=wwb.dokmag_id and p.poz_id=:poz_id", conn);
                cmd.Parameters.AddWithValue("poz_id", poz_id);
                object o = cmd.ExecuteScalar();
                if (o.IsNotEmpty() && o.ToString() == "T")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Dapper maps by the column aliases. The two '= 'T'' comparisons yield boolean columns for
        /// Zeskanowano and CzyKomis. The left join leaves NazwaLokalizacji null for scans without a
        /// location. The inner join on wydanie_wz_blokada drops scans whose warehouse document has
        /// no blockade.
        /// </summary>
        public DtoHistoriaSkanowaniaWydania[] ZwrocHistorieSkanowania(int pozId)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                return
                    conn.Query<DtoHistoriaSkanowaniaWydania>(
                        @"select 
							a.ilosc as Ilosc
, data_skanu as DataSkanowania
, b.obsluzono = 'T' as Zeskanowano
, u.nazwisko_imie as Uzytkownik
, sl.nazwa as NazwaLokalizacji
, sl.Komis = 'T' as CzyKomis
						from
							wydanie_wz_poz_term_skan a join pozycja p on
									p.poz_id = a.poz_id
								join wydanie_wz_blokada b on
									p.dokmag_id = b.dokmag_id
								join uzytkownik u on u.uzyt_id = a.uzyt_id
                                left outer join s_lokalizacja sl ON a.lokalizacja_id = sl.lokalizacja_id
							where
								a.poz_id = :pozId", new { pozId }).ToArray();
            }
        }

        public string ZwrocNumerLp(int pozId)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                // The UNION looks for the waybill both through the issue's warehouse document and
                // through the sales document and removes duplicate numbers. With no ORDER BY, the
                // number returned when several differ is whichever row comes first.
                using (
                    var cmd =
                        new PgSqlCommand(
                            @"select 
						lp.numer
					from 
						magazyn_wydanie m join magazyn_lista_przewozowa lp on m.doklp_id = lp.doklp_id
						join pozycja p on p.dokmag_id = m.dokmag_id and p.poz_id = :pozId
					union
					select 
						lp.numer
					from 
						magazyn_lp_pozycja m join magazyn_lista_przewozowa lp on m.doklp_id = lp.doklp_id
						join pozycja p on p.doksp_id = m.doksp_id and p.poz_id = :pozId
					", conn))
                {
                    // One parameter serves both occurrences of :pozId in the query.
                    cmd.Parameters.Add("pozId", pozId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return reader.IsDBNull(0) ? "" : reader.GetString(0);
                        }
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first scan row, or a new default DTO when there is none, so callers never
        /// get null.
        /// </summary>
        public HistoriaSkanowaniaWzDto ZwrocHistorieSkanowaniaWz(int pozId)
        {
            var query =
                @"select
	p.data_modyfikacji as Date,
	p.ilosc as Count,
	u.login as UserName
from
	pozycja_skanowanie_wz p join uzytkownik u on p.uzyt_id = u.uzyt_id
where
    p.poz_id = :P_POZ_ID";
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                return conn.Query<HistoriaSkanowaniaWzDto>(query, new { P_POZ_ID = pozId }).FirstOrDefault() ??
                       new HistoriaSkanowaniaWzDto();
            }
        }

        /// <summary>
        /// Lock handling runs as userId on the caller's connection. The same repository instance is
        /// passed for both roles of LockReleaseService. The linking itself is delegated to
        /// ZrodloSprzedazyPozycjiRepozytorium.
        /// </summary>
        internal void PowiazPozycjeZDostawa(int poz_id, decimal ilosc, int poz_id_pz, PgSqlConnection conn,
            int userId)
        {
            var locksRepository =
                new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId), conn);
            var lockReleaseService = new LockReleaseService(locksRepository, locksRepository);
            ZrodloSprzedazyPozycjiRepozytorium rep = new ZrodloSprzedazyPozycjiRepozytorium(conn, this, locksRepository,
                lockReleaseService);
            rep.PowiazPozycjeZDostawa(poz_id, ilosc, poz_id_pz);
        }

        /// <summary>
        /// Builds the same lock-aware repository on a fresh connection with user id 0. Only a
        /// document number is read here.
        /// </summary>
        public string ZwrocNumerDokumentuZrodlaSprzedazyPozycji(int idPozycji)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                var locksRepository =
                    new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(0), conn);
                var lockReleaseService = new LockReleaseService(locksRepository, locksRepository);
                ZrodloSprzedazyPozycjiRepozytorium rep = new ZrodloSprzedazyPozycjiRepozytorium(conn, this, locksRepository,
                    lockReleaseService);
                return rep.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(idPozycji);
            }
        }

        /// <summary>
        /// Delegates to PurchasePriceRepository on a connection that is disposed right after the
        /// call.
        /// </summary>
        public decimal QueryEntryPurchasePrice(int entryId)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                var repo = new PurchasePriceRepository(conn);
                return repo.QueryEntryPurchasePrice(entryId);
            }
        }

        /// <summary>
        /// Same pattern as QueryEntryPurchasePrice, but for a goods receipt line id.
        /// </summary>
        public decimal QueryGoodsReceiptEntryPurchasePrice(int goodsReceiptEntryId)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                var repo = new PurchasePriceRepository(conn);
                return repo.QueryForGoodsReceiptEntry(goodsReceiptEntryId);
            }
        }

        /// <summary>
        /// Copies every line of warehouse document dokpwm_id into document dokpzm_id in one INSERT
        /// ... SELECT. All listed columns carry over unchanged except dokmag_id. poz_id is not
        /// listed, so the new rows get their ids from the column default. A source document with no
        /// lines inserts nothing.
        /// </summary>
        public void UtworzPozycjePzMNaPodstawiePwM(int dokpwm_id, int dokpzm_id)
        {
            var pozycjaStest = @"INSERT INTO pozycja (dokmag_id, art_id, koryg_id, ilosc, cena, nr_stawki_vat, 
                                            rabat_procentowy, sztywna_cena, ilosc_na_stanie, data_zmiany_stanu, id_zastepowanego, status_potwierdzony, 
                                            data_potwierdzenia, potwierdzil_id, uzyt_id, data_modyfikacji, id_pozycji_m, doksp_id, 
                                            status, docelowo, zmieniona_nazwa, data_czas_stanu, id_dokumentu_m, id_korygowanej_m, zrodlo, srednia_cena_zakupu, 
                                            ilosc_w_dostawie, id_powiazanej, wazna, ip_potwierdzajacego, wartosc_vat, oznaczenie_vat, nr_magazynu_poz, 
                                            znacznik, wartosc_brutto, kontr_id, zmienil_potw, reg_id, cena_przed, ilosc_przed, odchylenie, poz_id_org, 
                                            nr_przekierowanego, niezwracalny, poz_id_pzkfk, marza_wz, narzut_wz, wyprzedaz_poz, cena_bez_wyp, data_temp, 
                                            poz_id_pz, ilosc_na_stanie_blokada, ilosc_zeskanowana, poz_id_oczek) 
                                        SELECT :dokpzm_id, art_id, koryg_id, ilosc, cena, nr_stawki_vat, 
                                            rabat_procentowy, sztywna_cena, ilosc_na_stanie, data_zmiany_stanu, id_zastepowanego, status_potwierdzony, 
                                            data_potwierdzenia, potwierdzil_id, uzyt_id, data_modyfikacji, id_pozycji_m, doksp_id, 
                                            status, docelowo, zmieniona_nazwa, data_czas_stanu, id_dokumentu_m, id_korygowanej_m, zrodlo, srednia_cena_zakupu, 
                                            ilosc_w_dostawie, id_powiazanej, wazna, ip_potwierdzajacego, wartosc_vat, oznaczenie_vat, nr_magazynu_poz, 
                                            znacznik, wartosc_brutto, kontr_id, zmienil_potw, reg_id, cena_przed, ilosc_przed, odchylenie, poz_id_org, 
                                            nr_przekierowanego, niezwracalny, poz_id_pzkfk, marza_wz, narzut_wz, wyprzedaz_poz, cena_bez_wyp, data_temp, 
                                            poz_id_pz, ilosc_na_stanie_blokada, ilosc_zeskanowana, poz_id_oczek 
                                          FROM pozycja 
                                          WHERE dokmag_id =:dokpwm_id";

            using (var conn = this.GetConnectionPostG())
            {
                // The INSERT runs through QueryFirstOrDefault and the result is discarded. The
                // statement executes as one command on its own connection.
                conn.QueryFirstOrDefault(pozycjaStest, new { dokpzm_id, dokpwm_id });
            }
        }

        public bool SprawdzCzyPozycjaJestArtykulemWyprzedazy(int idPozycji)
        {
            using (var conn = this.GetConnectionPostG())
            {
                var query = @"SELECT a.wyprzedaz FROM artykul a 
                             JOIN pozycja p ON p.art_id = a.art_id 
                             WHERE p.poz_id = :pid";
                var wynik = conn.Query<string>(query, new { pid = idPozycji }).FirstOrDefault();

                // FirstOrDefault gives null when the line or article is missing, so only an
                // explicit "T" returns true.
                return wynik == "T" ? true : false;

            }
        }

        public bool SprawdzCzyPozycjaJestArtykulemNZW(int idPozycji)
        {
            using (var conn = this.GetConnectionPostG())
            {
                var query = @"SELECT a.niezwracalny FROM artykul a 
                             JOIN pozycja p ON p.art_id = a.art_id 
                             WHERE p.poz_id = :pid";
                var wynik = conn.Query<string>(query, new { pid = idPozycji }).FirstOrDefault();

                // Same rule as the sale check: a missing row, NULL or any value other than "T"
                // returns false.
                return wynik == "T" ? true : false;

            }
        }
    }
}
