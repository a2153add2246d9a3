/*
 * Handles delivery documents (dokument_sp of kind 'D') and their positions in PostgreSQL. It lists
 * a contractor's surpluses and shortages, changes a position's surplus quantity with a history
 * entry, and turns a delivery into a partial or final goods receipt by splitting positions. It
 * also creates a new delivery document from delimited text rows, with an optional computed sale
 * price, and runs read-only queries for stock and blockades. The public writing methods each open
 * their own connection and transaction, commit on success, and on any exception roll back, log
 * through SVLog and return a failure value (false, "BŁĄD" or 0). Helpers that take a connection
 * run inside the caller's transaction. UtworzNowePzD sets the static CLOgolne.MarzaNarzut before
 * it prices positions and later reads the same static value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using System.Linq;

using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
	//klasa przygotowana do użycia w Silver
	public partial class SVDostawa : SVDBManager
    {
        /// <summary>
        /// Fills two tables from two queries that share the kontrid parameter. tabPlusy holds
        /// delivery positions received above their quantity. tabBraki holds positions of warehouse
        /// documents of kind 'C' that are not yet tied to any dokument_sp.
        /// </summary>
        public DataSet ZaladujPlusyBraki(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                ds.Tables.Add("tabPlusy");
                ds.Tables.Add("tabBraki");

                // ilosc_plus is the surplus, e.g. ilosc_w_dostawie 12 and ilosc 10 give 2. Only
                // documents and positions not in status 'S', with sprawdzona_mag 'M', are listed.
                // The left join keeps positions that have no remarks, giving uwagi null. stan_mag2
                // is always 0.
                PgSqlCommand cmdPlusy = new PgSqlCommand(String.Concat(@"select a.prefiks, a.indeks, p.ilosc_w_dostawie-p.ilosc as ilosc_plus, p.cena, d.kurs, 
																				d.numer, d.data_wystawienia, p.poz_id, a.art_id, p.reg_id, a.rodzaj as rodzaj_art, a.regeneracja_id, d.doksp_id as dok_pzd_id,
																				a.nazwa, d.status, sw.symbol as waluta, d.nr_waluty, pu.uwagi, 0 as stan_mag2
																			from dokument_sp d, artykul a, s_waluta sw, 
																					pozycja p left outer join pozycja_uwagi pu on p.poz_id=pu.poz_id
																		where 
																						d.rodzaj='D' and 
																						d.status <> 'S' and 
																						d.doksp_id=p.doksp_id and 
																						p.art_id=a.art_id and
																						p.status <> 'S' and 
																						d.kontr_id=:kontrid and 
																						p.ilosc_w_dostawie>ilosc and 
																						d.nr_waluty=sw.nr_waluty and 
																						d.sprawdzona_mag='M'")
                    , conn);
                cmdPlusy.Parameters.AddWithValue("kontrid", kontr_id);
                PgSqlDataAdapter dapPlusy = new PgSqlDataAdapter(cmdPlusy);
                // The table starts empty, so Fill creates its columns from the query result.
                dapPlusy.Fill(ds.Tables["tabPlusy"]);

                // A shortage position p is linked through pozycja_zrodlo to its source position
                // pz, then to pz's delivery document pzd (currency, rate, number) and warehouse
                // document dpz (nr_dok_powiazanego). These are inner joins, so a shortage without
                // a pozycja_zrodlo row is not returned.
                PgSqlCommand cmdBraki = new PgSqlCommand(String.Concat(@"select a.prefiks, a.indeks, p.ilosc as ilosc_brak, pz.cena, pzd.numer, pzd.data_wystawienia, p.poz_id, a.art_id, d.dokmag_id as dok_braki_id, d.nr_magazynu, pzd.doksp_id as dok_pzd_id,
																				d.numer as numer_brak, dpz.numer as nr_dok_powiazanego, a.nazwa, p.reg_id, a.regeneracja_id, a.rodzaj as rodzaj_art, pzd.kurs, sw.symbol as waluta, pzd.nr_waluty, pz.dokmag_id as dok_pz_id,
																				pzd.id_tabeli_kursu, pzd.nr_sposobu_platnosci, pu.uwagi
																				from dokument_mag d, artykul a, pozycja_zrodlo pzr, pozycja pz, dokument_sp pzd, s_waluta sw, dokument_mag dpz,
																					pozycja p left outer join pozycja_uwagi pu on p.poz_id=pu.poz_id
																		where d.rodzaj='C' and 
																					d.dokmag_id=p.dokmag_id and 
																					p.art_id=a.art_id and 
																					d.kontr_id=:kontrid and 
																					pzd.nr_waluty=sw.nr_waluty and 
																					p.poz_id=pzr.poz_id and 
																					pzr.pz_id=pz.poz_id and 
																					pz.doksp_id=pzd.doksp_id and 
																					pz.dokmag_id=dpz.dokmag_id and
																					p.doksp_id is null "), conn);
                cmdBraki.Parameters.AddWithValue("kontrid", kontr_id);
                PgSqlDataAdapter dapBraki = new PgSqlDataAdapter(cmdBraki);
                dapBraki.Fill(ds.Tables["tabBraki"]);

                // The DataSet is disconnected, so it stays usable after the connection is
                // disposed.
                return ds;
            }
        }

        /// <summary>
        /// Runs on the caller's connection and transaction. The first statement marks the position
        /// 'S' only when both quantities are 0 and docelowo is 'D'. The second then marks its
        /// delivery document 'S' when none of its positions is left in another status, so the two
        /// must run in this order.
        /// </summary>
        internal void SkasujPozycjeDostawyJezeliZero(int poz_id_plus, PgSqlConnection conn)
        {
            new PgSqlCommand("update pozycja set status='S' where ilosc=0 and ilosc_w_dostawie=0 and docelowo='D' and poz_id=" + poz_id_plus.ToString(), conn).ExecuteNonQuery();
            new PgSqlCommand(@"update dokument_sp d set status='S' where d.rodzaj='D' and d.doksp_id=(select doksp_id from pozycja where poz_id=" + poz_id_plus.ToString() + @") and
								not exists (select * from pozycja where doksp_id=d.doksp_id and status<>'S')", conn).ExecuteNonQuery();
        }

        /// <summary>
        /// Sets ilosc_w_dostawie to the stored ilosc plus ile_plus, e.g. ilosc 10 and ile_plus 3
        /// give 13. The change is recorded in history. Returns true on commit and false after
        /// rollback.
        /// </summary>
        public bool ZmienIloscPlus(int poz_id, decimal ile_plus, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand(" select ilosc_w_dostawie, ilosc from pozycja where poz_id=:pozid", conn);
                    cmd.Parameters.AddWithValue("pozid", poz_id);
                    decimal ilosc_w_dostawie = 0;
                    decimal ilosc = 0;
                    PgSqlDataReader dr = cmd.ExecuteReader();
                    // If no position has this poz_id, GetDecimal throws, and the catch path rolls
                    // back and returns false.
                    dr.Read();
                    ilosc_w_dostawie = dr.GetDecimal(0);
                    ilosc = dr.GetDecimal(1);
                    // The new value is computed in SQL from the current ilosc column, not from the
                    // variable read above.
                    cmd = new PgSqlCommand("update pozycja set ilosc_w_dostawie=ilosc + :ileplus where poz_id=:pozid", conn);
                    cmd.Parameters.AddWithValue("ileplus", ile_plus);
                    cmd.Parameters.AddWithValue("pozid", poz_id);
                    cmd.ExecuteNonQuery();
                    List<string> lista = new List<string>();
                    SVHistoria hist = new SVHistoria();
                    // History entry in the form "new|old", where old is the ilosc_w_dostawie read
                    // before the update.
                    lista.Add("ilosc_w_dostawie=" + (ilosc + ile_plus).ToString() + "|" + ilosc_w_dostawie.ToString());
                    hist.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("ZmienIloscPlus", "poz_id=" + poz_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a receipt (PZ) for delivery document pzd_id. It splits partly delivered positions
        /// unless zakoncz_pz is set, then selects the positions, creates the PZ through
        /// StworzDokumentPZ and updates the delivery's status and linked number. Returns the PZ
        /// designation from StworzDokumentPZ, or "BŁĄD" on failure. dokpz_id stays 0 when no
        /// position qualifies.
        /// </summary>
        public string UtworzCzesciowePZ(int[] lista_pozidpzd, int pzd_id, int uzyt_id, int sposob_podsumowania, bool aktualizacja_cenZak,
                                            char aktualizacja_zam, string uwagi, char drukowanie_uwag, int nr_magazynu, bool zakoncz_pz, char rodzaj_pz,
                                            bool komis_przyjecie, bool aktualizacja_cenBazowych, out int dokpz_id, bool dostawaWTrakciePrzyjecia = false)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                dokpz_id = 0;
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = null;
                    string poz_id_lista = "";

                    // For ids {5,7} this yields " and p.poz_id in (5,7) ". An empty array adds no
                    // filter, so every position of the document is considered.
                    if (lista_pozidpzd.Length != 0)
                    {
                        poz_id_lista = " and p.poz_id in (";

                        foreach (int a in lista_pozidpzd)
                            poz_id_lista += a.ToString() + ",";

                        // Drops the trailing comma left by the loop.
                        poz_id_lista = poz_id_lista.Substring(0, poz_id_lista.Length - 1);
                        poz_id_lista += ") ";
                    }

                    if (!zakoncz_pz)
                    {

                        // The work table name depends only on the current millisecond (0–999).
                        string ld_rozdost = "ld_rozdost" + DateTime.Now.Millisecond.ToString();

                        // Copies the positions delivered only in part: more than 0 but less than
                        // ordered, and not yet on a warehouse document.
                        cmd = new PgSqlCommand(@"create table " + ld_rozdost + @" as select p.*
												from pozycja p where p.ilosc_w_dostawie > 0 and p.ilosc_w_dostawie < p.ilosc
												and p.dokmag_id is null and p.doksp_id=" + pzd_id.ToString() + poz_id_lista, conn);
                        cmd.ExecuteNonQuery();

                        // Turns each copy into the undelivered remainder with a fresh poz_id, e.g.
                        // ilosc 10 with 4 delivered gives a copy with ilosc 6 and ilosc_w_dostawie
                        // 0.
                        cmd = new PgSqlCommand("update " + ld_rozdost + " set " +
                            "ilosc=ilosc-ilosc_w_dostawie, " +
                            "ilosc_w_dostawie=0, " +
                            "poz_id=nextval('pozycja_poz_id_seq') ", conn);
                        cmd.ExecuteNonQuery();

                        // Works because the table was created with select p.*, so its columns
                        // match pozycja in order.
                        cmd = new PgSqlCommand("insert into pozycja select * from " + ld_rozdost, conn);
                        cmd.ExecuteNonQuery();

                        cmd = new PgSqlCommand("drop table " + ld_rozdost, conn);
                        cmd.ExecuteNonQuery();

                        // Shrinks the originals to the delivered amount, so 10/4 becomes 4/4. This
                        // must follow the copy, which needed the original ilosc. Over-delivered
                        // rows (e.g. 12 of 10) were not copied and here get ilosc 12.
                        cmd = new PgSqlCommand(@"update pozycja p set ilosc=ilosc_w_dostawie where ilosc_w_dostawie > 0 and ilosc_w_dostawie <> ilosc and dokmag_id is null and doksp_id=" + pzd_id.ToString() + poz_id_lista, conn);
                        cmd.ExecuteNonQuery();
                    }

                    string sel_do_pz = poz_id_lista + " and p.ilosc_w_dostawie > 0 ";

                    //gdy zakoncz_pz=true, to ilosc zostanie nadpisana ilością z ilosc_w_dostawie, 
                    //dlatego trzeba zaznaczyc wszystkie pozycje
                    if (zakoncz_pz)
                    {
                        // When finishing, neither the id filter nor the ilosc_w_dostawie > 0
                        // condition applies. Every position of the document with ilosc > 0 and no
                        // warehouse document goes onto the PZ.
                        sel_do_pz = "";
                    }

                    // The header columns repeat on every row. Only the first row's values are used
                    // for the new PZ.
                    cmd = new PgSqlCommand(@"select p.poz_id, p.ilosc, p.ilosc_w_dostawie, d.kurs, d.kontr_id, d.nr_waluty, d.numer, d.nr_fakt_dostawcy, d.status	, d.filia_id
											from dokument_sp d, pozycja p where d.doksp_id=p.doksp_id
											and p.dokmag_id is null and p.ilosc > 0 and d.doksp_id=" + pzd_id.ToString() + sel_do_pz, conn);
                    PgSqlDataAdapter dap = new PgSqlDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    dap.Fill(ds);

                    string typ_dok_ih = "";
                    // Stays "C" when no position is selected, so the later "P" check cannot match.
                    string status_pzd = "C";
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr = ds.Tables[0].Rows[0];
                        List<int> lista_pozid = new List<int>();

                        decimal kurs = dr["kurs"].ToDecimal();
                        int kontr_id = dr["kontr_id"].ToInt();
                        int nr_waluty = dr["nr_waluty"].ToInt();
                        string nrdok = dr["numer"].ToString();
                        string nr_fakt_dostawcy = dr["nr_fakt_dostawcy"].ToString();
                        int filia_id = dr["filia_id"].ToInt();
                        status_pzd = dr["status"].ToString();

                        foreach (DataRow r in ds.Tables[0].Rows)
                            lista_pozid.Add(r["poz_id"].ToInt());

                        // Runs on the same connection, so the PZ belongs to this transaction. It
                        // returns the new document id and sets typ_dok_ih through its out
                        // parameter.
                        int dok_pzd_id = StworzDokumentPZ(pzd_id, lista_pozid, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id, decimal.Zero, decimal.Zero, nr_waluty,
                            nr_magazynu, nrdok, -1, aktualizacja_cenZak, true, aktualizacja_zam, sposob_podsumowania, filia_id, nr_fakt_dostawcy, rodzaj_pz, zakoncz_pz, true, true,
                            komis_przyjecie, aktualizacja_cenBazowych, out typ_dok_ih, conn, dostawaWTrakciePrzyjecia);

                        dokpz_id = dok_pzd_id;
                    }

                    // The settlement document and the wierzytelnosc number are written only on a
                    // final, non-consignment receipt. typ_dok_ih is empty if no PZ was created.
                    if (zakoncz_pz && !komis_przyjecie)
                    {
                        SVWierzytelnosc w = new SVWierzytelnosc();
                        w.StworzDokumentRozliczenia(pzd_id, "D", 0, conn);
                        cmd = new PgSqlCommand("update wierzytelnosc set numer=:nrdok where doksp_id=" + pzd_id.ToString(), conn);
                        cmd.Parameters.AddWithValue("nrdok", typ_dok_ih);
                        cmd.ExecuteNonQuery();
                    }

                    // status_pzd is the status read before this update. Only a document that was
                    // 'P' and is being finished gets the PZ designation as its linked number;
                    // otherwise it gets the literal "PZ częściowe".
                    cmd = new PgSqlCommand("update dokument_sp set status=:status, nr_dok_powiazanego=:nrdok where doksp_id=" + pzd_id.ToString(), conn);
                    if (zakoncz_pz)
                        cmd.Parameters.AddWithValue("status", 'W');     //zakonczone w przyjęciu
                    else
                        cmd.Parameters.AddWithValue("status", 'C');     //został zrobiony PZ
						
                    if (status_pzd == "P" && zakoncz_pz)
                        cmd.Parameters.AddWithValue("nrdok", typ_dok_ih);
                    else
                        cmd.Parameters.AddWithValue("nrdok", "PZ częściowe");
                    cmd.ExecuteNonQuery();

                    // History is written only when a PZ was actually created.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        SVHistoria sv = new SVHistoria();
                        List<string> lista = new List<string>();
                        lista.Add("NOWE_PZ=" + typ_dok_ih + "|");
                        sv.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", pzd_id, lista, conn);
                    }

                    trans.Commit();
                    return typ_dok_ih;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("UtworzCzesciowePZ", "", ex);
                    return "BŁĄD";
                }
            }
        }

        /// <summary>
        /// Reuses one command, changing only the pozid value per iteration, to assign each listed
        /// position to warehouse document dokmag_id and warehouse nr_magazynu. An empty list does
        /// nothing.
        /// </summary>
        private void PowiazPozycjeCzescPZ(List<int> lista_pozid, int nr_magazynu, int dokmag_id, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand("update pozycja set dokmag_id=:dmid, nr_magazynu_poz = :nrm where poz_id=:pozid", conn);
            cmd.Parameters.Add("pozid", PgSqlType.Int);
            cmd.Parameters.AddWithValue("dmid", dokmag_id);
            cmd.Parameters.AddWithValue("nrm", nr_magazynu);
            foreach (int pozid in lista_pozid)
            {
                cmd.Parameters["pozid"].Value = pozid;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a delivery document and one position per input row. Each row is
        /// "head&lt;=&gt;fields", with fields split by '|': 7 and 8 select the article, 9 and 10
        /// are regeneration ids, and 2–6 feed the position. Returns the new doksp_id, or 0 after
        /// rollback. numerPzD holds the number taken for the document.
        /// </summary>
        public int UtworzNowePzD(string[] pozycje, int kontr_id, DateTime dataTrans, int nr_waluty, decimal kurs, int nr_sposobu_platnosci, DateTime termin_platnosci,
                            string uwagi, char drukowanie_uwag, int uzyt_id, string numer_fakDost, int id_tabeli_kursu, decimal wartosc, int sposob_podsumowania,
                            char elektroniczny, int filia_id, char rodzaj_pz, bool zerowy_vat, bool fa_komis, bool wz_komis, bool kontrola_detalu, bool marza_narzut, string numerKsef, out string numerPzD)
        {
            string numer = "";
            numerPzD = "";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                Dictionary<int[], decimal[]> lista_spiec = new Dictionary<int[], decimal[]>();

                SVDokument dok = new SVDokument();
                SVPozycje poz = new SVPozycje();
                SVArtykul art = new SVArtykul();
                SVCeny svce = new SVCeny();

                // This static setting is assigned before the try block, so it keeps its new value
                // even if the transaction later fails.
                if (marza_narzut)             
                    SelroTro.Ogolne.CLOgolne.MarzaNarzut = MarzaNarzut.Marza;
                else
                    SelroTro.Ogolne.CLOgolne.MarzaNarzut = MarzaNarzut.Narzut;

                bool warunek_ceny_sprz = false;

                try
                {
                    SVInne svi = new SVInne();
                    // When this returns true and fa_komis is false, pole6 is zeroed before each
                    // position is created.
                    warunek_ceny_sprz = svi.SprawdzKontroleDostawFilia(filia_id);

                    numer = PobierzNumer('D', filia_id, conn);                    
                    numerPzD = numer;

                    int id_dok = dok.UtworzNowyDokumentSp(kontr_id, numer, 'D', 0, dataTrans, nr_waluty, kurs, decimal.Zero, decimal.Zero, decimal.Zero,
                            nr_sposobu_platnosci, termin_platnosci, elektroniczny, uwagi, drukowanie_uwag, uzyt_id, 0, 'P',
                            "", id_tabeli_kursu, -1, wartosc, numer_fakDost, filia_id, conn);

                    if (!string.IsNullOrEmpty(numerKsef)) 
                    {
                        dok.ZapiszNumerKsefNaDoksp(id_dok, numerKsef, conn);
                    }

                    UstawZnacznikZerowyVatNaDostawie(id_dok, zerowy_vat, conn);

                    // Prepared once; only the parameter values change for each row.
                    PgSqlCommand cmd = new PgSqlCommand("select art_id, nr_waluty_zbytu from artykul where prefiks=:pref and indeks=:ind", conn);
                    cmd.Parameters.Add("pref", PgSqlType.VarChar);
                    cmd.Parameters.Add("ind", PgSqlType.VarChar);

                    PgSqlCommand cmdMarza = new PgSqlCommand("select marza from s_prefiks where prefiks=:pref", conn);
                    // The initial value is replaced by the row's prefix before every ExecuteScalar
                    // call.
                    cmdMarza.Parameters.AddWithValue("pref", "aaa");

                    Dictionary<int, int> regeneracje = new Dictionary<int, int>();
                    // regeneracje maps regpoz_id to the newly created poz_id. Together with
                    // regeneracjePoz, it is resolved after the loop.
                    Dictionary<int, int> regeneracjePoz = new Dictionary<int, int>();  //zwraca pairy : reg->id pozycji powiązanej z pozycją wadliwą...

                    List<string> pozycje_pzd = new List<string>();

                    // Caches margins per prefix and retail rates per currency so each is queried
                    // once per call.
                    Dictionary<string, decimal> MARZA_slownik = new Dictionary<string, decimal>(50);
                    Dictionary<int, decimal> KursyWalut_slownik = new Dictionary<int, decimal>(10);

                    Dictionary<string, decimal> PRZELICZNIKI_prefiks = null;
                    // Loaded only when kontrola_detalu is set, which is also the only case that
                    // reads it below.
                    if (kontrola_detalu)
                        PRZELICZNIKI_prefiks = svce.ZwrocPrzelicznikiPrefiks(conn);

                    foreach (string pozycja in pozycje)
                    {
                        // ele[0] is the part before "<=>"; ele[1] carries the '|' fields.
                        string[] ele = pozycja.Split(new string[] { "<=>" }, StringSplitOptions.None);
                        
                        string[] pole = ele[1].Split('|');
                        int regpoz_id = 0;
                        int poz_id_org = 0;
                        string prefiks = pole[7];
                        string indeks = pole[8];

                        cmd.Parameters["pref"].Value = prefiks;
                        cmd.Parameters["ind"].Value = indeks;

                        /// blok kodu mający na celu ustawienie prawidłowego numeru artykułu na dokumencie dostaw
                        int art_id = 0;
                        using (PgSqlDataReader dr = cmd.ExecuteReader())
                        {
                            // A row whose prefix and index match no article is skipped and creates
                            // no position.
                            if (dr.HasRows == false)
                            {
                                dr.Close();
                            }
                            else
                            {
                                dr.Read();
                                art_id = dr.GetInt32("art_id");
                                int wal_zb = dr.GetInt32("nr_waluty_zbytu");
                                dr.Close();

                                // Any malformed numeric field throws here or below, which rolls
                                // back the whole document and returns 0.
                                regpoz_id = int.Parse(pole[9]);
                                poz_id_org = int.Parse(pole[10]);
                                if (poz_id_org > 0)
                                {
                                    regeneracjePoz[regpoz_id] = poz_id_org;
                                }

                                // Parsed with the nfi number format; cenazbytu below goes through
                                // ToDecimal instead.
                                decimal pole5 = decimal.Parse(pole[5], nfi);
                                decimal pole6 = decimal.Parse(pole[6], nfi);
                                if (ele[0] != "")
                                {
                                    pozycje_pzd.Add(art_id.ToString() + "|" + ele[0] + "|" + pole6.ToString() + "|" + regpoz_id.ToString());
                                }

                                if (warunek_ceny_sprz && (!fa_komis))      //taki wyjątek na temat cen dostawy zostanie zrobiony w zależności od flagi "W" na prefiksie (trzeba ją dodać przy wyłączeniu kntroli cen dostawy w Nowa->Własność->Prefiksy)
                                {
                                    pole6 = 0.0m;
                                }

                                SVMagazyn magazynSlownik = new SVMagazyn();
                                // The main warehouse of the branch receives every position and
                                // stock update.
                                int glowny_nr_mag = magazynSlownik.ZwrocGlownyMagazynFilii(filia_id, conn);

                                decimal cenazbytu = pole[2].ToDecimal();
                                int poz_id = poz.UtworzNowaPozycje(-1, art_id, -1, pole5, pole6, cenazbytu, int.Parse(pole[4].ToString()),
                                    decimal.Zero, 'N', decimal.Zero, DateTime.MinValue, -1, uzyt_id, id_dok,
                                    'O', 'D', "", 'F', glowny_nr_mag, kontr_id, decimal.Parse(pole[3], nfi), "",
                                                                                    decimal.MinusOne, decimal.MinusOne, decimal.Zero, decimal.Zero, conn);
                                PrzypiszPozIdOrg(poz_id, regpoz_id, conn);

                                // Delivery stock is updated by the quantity in pole5, except for
                                // consignment invoices.
                                if (!fa_komis)
                                    art.AktualizujStanDostawy(art_id, pole5, glowny_nr_mag, conn);

                                if (kontrola_detalu && (!wz_komis))
                                {
                                    decimal MARZA = 0;

                                    // On a cache miss, TryGetValue leaves MARZA at 0. An empty
                                    // result is cached as 0 too, so that prefix is not queried
                                    // again.
                                    if (!MARZA_slownik.TryGetValue(prefiks, out MARZA))
                                    {
                                        cmdMarza.Parameters["pref"].Value = prefiks;
                                        object objMarza = cmdMarza.ExecuteScalar();

                                        if (objMarza.IsNotEmpty())
                                            MARZA = objMarza.ToDecimal();

                                        MARZA_slownik[prefiks] = MARZA;
                                    }
                                   
                                    // A prefix with no positive margin gets no computed sale
                                    // price.
                                    if (MARZA > 0)  //sprawdzany jest prefiks
                                    {
                                        decimal pln = decimal.One;

                                        // The default of 1 is overwritten by TryGetValue; on a
                                        // miss the rate comes from ZwrocKursDetalicznyDlaWaluty.
                                        if (!KursyWalut_slownik.TryGetValue(wal_zb, out pln))
                                        {
                                            pln = svce.ZwrocKursDetalicznyDlaWaluty(wal_zb, conn);
                                            KursyWalut_slownik[wal_zb] = pln;
                                        }

                                        decimal obliczeniePZ;
                                        obliczeniePZ = 0;

                                        decimal przelicznikPrefiks;
                                        // A prefix without a conversion factor uses 1.
                                        if (!PRZELICZNIKI_prefiks.TryGetValue(prefiks, out przelicznikPrefiks))
                                        {
                                            przelicznikPrefiks = 1.0M;
                                        }

                                        // Example with MARZA 25, cenazbytu 10, kurs 4 and pln and
                                        // factor both 1. Markup gives 1.25 × 40 = 50.00. The
                                        // margin branch gives 40 / 0.75 = 53.33.
                                        if (CLOgolne.MarzaNarzut == MarzaNarzut.Narzut)
                                        {
                                            //Cena zbytu = (Marża% / 100 + 1) * Cena zakupu w walucie zakupu
                                            // przeliczona na PLN / kurs dzienny waluty zbytu / przelicznik detaliczny prefiksu
                                            obliczeniePZ = Math.Round((MARZA / 100.0M + 1.0M) * (cenazbytu * kurs) / (pln * przelicznikPrefiks), 2, MidpointRounding.AwayFromZero);
                                        }
                                        else
                                        {
                                            // With 99.99 the divisor becomes 0.0001, so the 40
                                            // from the example yields 400000.00.
                                            if (MARZA == 100.0M)  //podzien przez 0
                                            {
                                                MARZA = 99.99M;
                                            }
                                            //Cena zbytu = Cena zakupu w walucie zakupu przeliczona na PLN / 
                                            //(1 - Marża% / 100) / kurs dzienny waluty zbytu  / przelicznik detaliczny prefiksu   
                                            obliczeniePZ = Math.Round(cenazbytu * kurs / (1.0M - MARZA / 100.0M) / (pln * przelicznikPrefiks), 2, MidpointRounding.AwayFromZero);
                                        }

                                        ZapiszCenazbytuPozycjiDostawy(poz_id, id_dok, obliczeniePZ, conn);
                                    }
                                }

                                // Only rows with a positive regpoz_id enter the map used to
                                // resolve regenerations.
                                if (regpoz_id > 0)
                                    regeneracje[regpoz_id] = poz_id;

                                // pole[2] converted with the document's rate; together with
                                // pole[6], it is stored only for rows whose pole[6] is non-zero.
                                decimal poz_dok_plus2 = decimal.Parse(pole[2], nfi) * kurs;

                                if (decimal.Parse(pole[6].ToString(), nfi) != 0)
                                {
                                    // Keys are new arrays, which compare by reference, so every
                                    // Add succeeds even for repeated ids.
                                    lista_spiec.Add(new int[] { poz_id, int.Parse(pole[1]) }, new decimal[] { decimal.Parse(pole[6], nfi), poz_dok_plus2 });
                                }
                            }
                        }
                    }

                    // Example: rows with regpoz 3 (org 0) and regpoz 5 (org 3) give regeneracje
                    // {3→101, 5→102} and regeneracjePoz {5→3}, so the mapping call gets (102,
                    // 101). If either key was not among the processed rows, the lookup throws and
                    // everything rolls back.
                    if (regeneracjePoz.Count > 0)
                    {
                        foreach (int key in regeneracjePoz.Keys)
                        {
                            int regpoz = regeneracje[key];
                            int pozupdate = regeneracjePoz[key];

                            int org = regeneracje[pozupdate];

                            poz.PrzypiszMapowanieRegeneracji(regpoz, org, conn);
                        }
                    }

                    //Podsumowanie zmienia flagę "O" na "N", co spowoduje szybsze zniknięcie PzD z listy "Dostaw do przyjęcia" i przyjecia skroconego PZ gdy się anuluje ostatnie
                    //reczne przyjęcie cy. PZ...
                    var sv = new SVSprzedaz();
                    // Runs in the same transaction, before the flag update and commit.
                    sv.PodsumujDokument(id_dok, false, sposob_podsumowania, false, uzyt_id, conn);

                    //Oznaczam PZD od razu, w przypadku ZZ jak umiałem tu jest właściwe miejsce, w przypadku fa nie stosuje, bo idzie ona od razu po edycji PZD
                    if (wz_komis)
                    {
                        // ORs in bit 8 (value 256) and keeps the other flag bits.
                        new PgSqlCommand(String.Concat("update dokument_sp set znacznik=(znacznik | ", (1 << 8), ") where doksp_id=", id_dok), conn).ExecuteNonQuery();
                    }

                    trans.Commit();
                    return id_dok;

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("UtworzNowePzD", "", ex);
                    return 0;
                }
            }
        }
				//klasa przygotowana do użycia w Silver
				public string[] ZaladujSkasowaneBraki(DateTime data_skas_od, DateTime data_skas_do, int filia_id)
				{
						// Returns one string per deleted-shortage row of the branch in the date
						// range, built by ZbudujStringDoListy from eight fields. The deletion time
						// is sent as its Ticks value.
						using (PgSqlConnection conn = GetConnectionPostG())
						{
								// The left join with coalesce gives ' ' when the row has no
								// contractor. The other joins are inner, so a row needs its users,
								// article and source position.
								PgSqlCommand cmd = new PgSqlCommand(String.Concat(@"select coalesce(k.skrot,' '), a.prefiks, a.indeks, sb.ilosc, uz.nazwisko_imie as uzyt_utw, sb.data_skasowania, us.nazwisko_imie as uzyt_skas, sb.uwagi
												from skasowane_braki sb left outer join kontrahent k on sb.kontr_id=k.kontr_id,
															uzytkownik us, artykul a, pozycja p, uzytkownik uz
                                        where sb.uzyt_id_skasowal=us.uzyt_id and sb.art_id=a.art_id and p.poz_id=sb.pz_id and uz.uzyt_id=p.uzyt_id
                                                and sb.data_skasowania > :dataOd 
                                                and sb.data_skasowania < :dataDo
                                                and sb.filia_id=:filia"), conn);

								cmd.Parameters.AddWithValue("dataOd", ZwrocDatePolnoc(data_skas_od));
								// The upper bound is midnight after data_skas_do, and the
								// comparison is strict, so the whole last day is included.
								cmd.Parameters.AddWithValue("dataDo", data_skas_do.AddDays(1).Date);
								cmd.Parameters.AddWithValue("filia", filia_id);

								// Column positions of the select list above, in the same order.
								int n0 = 0;   //kontr
								int n1 = 1;   //prefiks
								int n2 = 2;   //indeks
								int n3 = 3;   //ilość
								int n4 = 4;   //uzyt_utw
								int n5 = 5;   //data_skasowania
								int n6 = 6;   //uzyt_skas
								int n7 = 7;   //uwagi
								List<string> lista_skasowanych_brakow = new List<string>();
								using (PgSqlDataReader dr = cmd.ExecuteReader())
								{
										while (dr.Read())
										{
												string uwagi = "";
												// Only uwagi is checked for null. A null in any
												// other column makes GetString throw.
												if (!dr.IsDBNull(n7))
														uwagi = dr.GetString(n7);

												string los = ZbudujStringDoListy(new string[] {
																dr.GetString(n0),
																dr.GetString(n1),
																dr.GetString(n2),
																dr.GetDecimal(n3).ToString(),
																dr.GetString(n4),
																dr.GetDateTime(n5).Ticks.ToString(),
																dr.GetString(n6),
																uwagi });

												lista_skasowanych_brakow.Add(los);
										}
										dr.Close();

										return lista_skasowanych_brakow.ToArray();
								}
						}
				}

        /// <summary>
        /// Lists stock positions of the article in one warehouse for document kinds P, B, A and
        /// '('. ilosc is stock minus blocked, e.g. 5 − 2 = 3. The filter is on ilosc_na_stanie
        /// alone, so ilosc can still be 0 or less.
        /// </summary>
        public DataTable ZwrocDostawyDlaArtykulu(int art_id, int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(@"select 
                                    d.numer, 
                                    d.nr_fakt_dostawcy, 
                                    p.ilosc_na_stanie-p.ilosc_na_stanie_blokada as ilosc, 
                                    p.cena, 
                                    d.data_wystawienia, 
                                    d.kontr_skrot, 
                                    p.poz_id
								from pozycja p, dokument_mag d 
								where p.dokmag_id=d.dokmag_id 
                                    and p.art_id=:aid 
                                    and d.rodzaj in ('P','B','A', '(') 
                                    and p.ilosc_na_stanie>0 
                                    and d.nr_magazynu=:nrmag", conn);
                cmd.Parameters.AddWithValue("aid", art_id);
                cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                DataSet ds = new DataSet();
                PgSqlDataAdapter pgda = new PgSqlDataAdapter(cmd);
                pgda.Fill(ds);

                // Fill created exactly one table, holding the query result.
                return ds.Tables[0];
            }

        }

        /// <summary>
        /// Lists positions whose poz_id_pz is the given receipt position. The left join leaves
        /// numer_sp null when a position has no dokument_sp. The inner join with dokument_mag drops
        /// positions without a warehouse document.
        /// </summary>
        public DataTable ZwrocBlokadyDostawy(int poz_id_pz)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(@"select a.prefiks, a.indeks, p.ilosc, dm.numer as numer_mag, dsp.numer as numer_sp
													from pozycja p left outer join dokument_sp dsp on p.doksp_id=dsp.doksp_id,
																artykul a, dokument_mag dm where p.art_id=a.art_id and dm.dokmag_id=p.dokmag_id and p.poz_id_pz=" + poz_id_pz.ToString(), conn);
                DataSet ds = new DataSet();
                PgSqlDataAdapter pgda = new PgSqlDataAdapter(cmd);
                pgda.Fill(ds);

                return ds.Tables[0];
            }

        }
    }
}
