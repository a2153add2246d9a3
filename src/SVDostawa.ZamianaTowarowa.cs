/*
 * Looks up supply positions with free stock (stock minus blocked) and follows their source chain
 * through POZYCJA_ZRODLO. It also creates, edits and deletes the linked records behind an
 * exchange: a dokument_sp of rodzaj '?', a dokument_mag of rodzaj 'V' holding the returned
 * positions and, when stock is updated, a dokument_mag of rodzaj 'B' that receives the positions
 * marked docelowo 'D'. The public save, edit and delete methods each open a connection and a
 * transaction, hand that connection to the private helpers so all steps share the transaction,
 * commit at the end and, on an exception, roll back and return false. The lookups return position
 * data as a pipe-separated string of id, date, price, quantity, supplier invoice, document number
 * and VAT rate.
 */
using System;
using SelroTro.Ogolne;
using System.Data;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB {
    public partial class SVDostawa : SVDBManager {
        /// <summary>
        /// Returns the first position of the article in the given warehouse that lies on a
        /// dokument_mag of rodzaj 'A' with status 'W' and still has free quantity, provided its
        /// supplier matches kont_id. The string has the form poz_id|date|price|quantity|supplier
        /// invoice|document number|VAT rate. It returns "B" when no row qualifies. The query has no
        /// ORDER BY, so which qualifying row counts as first is up to the database.
        /// </summary>
        private static string WyszukajPozycjeDoZwrotuZPzm(int art_id, int nr_magazynu, int kontr_id, PgSqlConnection conn) {
            int kolejnoscPozycji;
            DateTime dataDok;
            decimal cenaNetto;
            decimal iloscSztuk;
            string numer;
            int nr_stawki_vat;
            string numer_faktury_dost = "";

            // The price is converted with the document's rate and rounded to two places. For
            // example, cena 10.005 at kurs 4 gives 40.02. Quantity is what is left after the
            // blocked amount.
            string SQL = @"select poz.art_id , poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc_na_stanie,round(poz.cena * dm.kurs,2) cena,poz.nr_stawki_vat,dm.data_wystawienia, dm.numer, dm.rodzaj, poz.poz_id, dm.dokmag_id, DM.NR_FAKT_DOSTAWCY
									from dokument_mag dm, pozycja poz 
									where poz.dokmag_id = dm.dokmag_id 
										and dm.rodzaj in ('A') 
										and dm.status = 'W' 
										and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0 
										and art_id = :aid  
										and nr_magazynu = :nrm                                 ";

            PgSqlCommand cmd = new PgSqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("nrm", nr_magazynu);
            cmd.Parameters.AddWithValue("aid", art_id);
            SVDokument dokument = new SVDokument();
            using (PgSqlDataReader reader = cmd.ExecuteReader()) {
                while (reader.Read()) {
                    char rodzaj = Char.Parse(reader.GetValue(reader.GetOrdinal("rodzaj")).ToString());
                    kolejnoscPozycji = int.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    dataDok = DateTime.Parse(reader.GetValue(reader.GetOrdinal("data_wystawienia")).ToString());
                    cenaNetto = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                    iloscSztuk = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc_na_stanie")).ToString());
                    numer = reader.GetValue(reader.GetOrdinal("numer")).ToString();
                    nr_stawki_vat = int.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                    // The supplier invoice number is fetched for every row read, before the
                    // supplier check, and only the first element of the returned array is used.
                    numer_faktury_dost = dokument.ZwrocNumerFakturyDostawcy(int.Parse(reader["poz_id"].ToString()), kontr_id, art_id, decimal.Parse(reader["cena"].ToString()), reader["rodzaj"].ToString(), conn)[0];
                    // A kontr_id of 0 accepts any supplier. Otherwise the row is kept only when
                    // the supplier at the end of its source chain, found by ZwrocIKontrIdDostawcy,
                    // equals kontr_id.
                    if (kontr_id == 0 || ZwrocIKontrIdDostawcy(art_id, kolejnoscPozycji, conn) == kontr_id) {
                        return kolejnoscPozycji.ToString() + "|" + dataDok.ToString() + "|" + cenaNetto.ToString() + "|" + iloscSztuk.ToString() + "|" + numer_faktury_dost + "|" + numer + "|" + nr_stawki_vat.ToString();
                    }
                }
                // Reached when every row was read and none passed the supplier check, or when the
                // query returned nothing.
                return "B";
            }
        }

        /// <summary>
        /// Wyszukuje kolejny dokument z łańcucha dostaw
        /// </summary>
        /// <param name="pozpz_id">numer pozycji PZ</param>
        internal static string ZwrocZrodlowePZ(int art_id, int pozpz_id, int kontr_id, string faDost, PgSqlConnection conn) {
            // The optional filters are added to the SQL text only when they are set: a non-empty
            // faDost restricts the source document's supplier invoice, and a non-zero kontr_id
            // restricts the source position's contractor. The matching parameters below are added
            // under the same conditions, so the text and the parameter list stay in step.
            string and_fa = "";
            if (faDost != "") { and_fa = " and DMPZ.NR_FAKT_DOSTAWCY = :nrFaDost "; }
            string and_kontr = "";
            if (kontr_id != 0) { and_kontr = " and ppz.kontr_id = :kid "; }
            // For the position :pid, this takes the position of the same article on the same
            // dokument_sp and follows its koryg_id into POZYCJA_ZRODLO to the source position ppz,
            // which is the next link of the chain.
            PgSqlCommand cmd = new PgSqlCommand(@"select ppz.poz_id, ppz.docelowo, DMPZ.NR_FAKT_DOSTAWCY 
								from pozycja p left outer join POZYCJA_ZRODLO pzr on p.koryg_id=pzr.poz_id 
																	left outer join pozycja ppz on pzr.pz_id=ppz.poz_id, 
											dokument_mag dmpz 
                                where 
                                ppz.dokmag_id = DMPZ.DOKMAG_ID
                                and p.art_id = :aid --and p.status = 'K'
								" + and_kontr + @"
								" + and_fa + @"
                                and p.doksp_id = (select doksp_id from POZYCJA ppzk where poz_id =  :pid)", conn);
            cmd.Parameters.AddWithValue("aid", art_id);
            // The parameter is created without a value because the loop sets a new value before
            // each run.
            cmd.Parameters.Add("pid", PgSqlType.Int);         
            if ( kontr_id != 0 ) cmd.Parameters.AddWithValue("kid", kontr_id);
            if ( faDost  != "" ) cmd.Parameters.AddWithValue("nrFaDost", faDost);

            PgSqlDataReader reader;
            char docelowoPoz = 'A';
            int pozpzId = pozpz_id;
            // The loop walks the chain one link per query until it reaches a position whose
            // docelowo is 'D', or until a query returns no row. For example, a start at 100 may
            // yield (80, 'A'), then 80 yields (55, 'D') and the walk stops at 55. If the very
            // first query finds nothing, pozpzId keeps the starting id and that position itself is
            // read below.
            while (docelowoPoz != 'D') {
                cmd.Parameters["pid"].Value = pozpzId;
                reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    docelowoPoz = Char.Parse(reader.GetValue(reader.GetOrdinal("docelowo")).ToString());
                    pozpzId = int.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    reader.Close();
                } else {
                    reader.Close();
                    break;
                }
            }
            // The quantity here is stock minus the blocked amount. WyszukajPozycjeDoZwrotuZPzm
            // reports the same figure in the same field.
            cmd = new PgSqlCommand(@"select poz.poz_id,poz.cena,poz.nr_stawki_vat, dm.data_wystawienia, poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc_na_stanie, dm.nr_fakt_dostawcy, dm.numer
											from pozycja poz,dokument_mag dm 
												where poz.dokmag_id = dm.dokmag_id
												and poz.poz_id = :pid", conn);
            // The final position is read with its raw cena. Unlike WyszukajPozycjeDoZwrotuZPzm,
            // the price here is not multiplied by the document rate or rounded.
            cmd.Parameters.AddWithValue("pid", pozpzId);
            reader = cmd.ExecuteReader();
            string result = "";
            if (reader.Read()) {
                result = reader.GetValue(reader.GetOrdinal("poz_id")).ToString() + "|" + reader.GetValue(reader.GetOrdinal("data_wystawienia")).ToString()
                    + "|" + reader.GetValue(reader.GetOrdinal("cena")).ToString() + "|" + reader.GetValue(reader.GetOrdinal("ilosc_na_stanie")).ToString()
                    + "|" + reader.GetValue(reader.GetOrdinal("nr_fakt_dostawcy")).ToString() + "|" + reader.GetValue(reader.GetOrdinal("numer")).ToString()
                    + "|" + reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString();
            }
            reader.Close();
            // An empty string means the final position id no longer joins to a dokument_mag row.
            return result;
        }


        /// <summary>
        /// Wyszukuje dostawce na pierwszej pozycji pz w ciągu dokumentów
        /// </summary>
        /// <param name="pozpz_id">numer pozycji PZ</param>
        internal static int ZwrocIKontrIdDostawcy(int art_id, int pozpz_id, PgSqlConnection conn) {
            // This walks the chain like ZwrocZrodlowePZ but links through id_powiazanej instead of
            // koryg_id and takes no invoice or contractor filter. It reads the kontr_id from the
            // dokument_mag of each position reached.
            using (PgSqlCommand cmd = new PgSqlCommand(@"select ppz.poz_id, ppz.docelowo, DMPZ.kontr_id 
								from pozycja p left outer join POZYCJA_ZRODLO pzr on p.id_powiazanej = pzr.poz_id 
																	left outer join pozycja ppz on pzr.pz_id=ppz.poz_id, 
											dokument_mag dmpz 
                                where 
                                ppz.dokmag_id = DMPZ.DOKMAG_ID
                                and p.art_id = :aid and p.doksp_id = (select doksp_id from POZYCJA ppzk where poz_id =  :pid)", conn)) {
                cmd.Parameters.AddWithValue("aid", art_id);
                cmd.Parameters.Add("pid", PgSqlType.Int);
                char docelowoPoz = 'A';
                int pozpzId = pozpz_id;
                int kontrId = 0;
                while (docelowoPoz != 'D') {
                    cmd.Parameters["pid"].Value = pozpzId;
                    using (PgSqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.Read()) {
                            // Columns are read by position, so the select list must keep the order
                            // poz_id, docelowo, kontr_id.
                            docelowoPoz = reader.GetString(1)[0];
                            pozpzId = reader.GetInt(0);
                            kontrId = reader.GetInt(2);
                        } else {
                            break;
                        }
                    }
                }
                // This is the contractor of the last position reached. It stays 0 when the first
                // query returns no row.
                return kontrId;
            }
        }

        /// <summary>
        /// Saves an exchange in one transaction. A new return document is always created. A draft
        /// then saves only the exchange document. Otherwise, when stock is updated, the exchange is
        /// saved and taken off stock, the return document gets its number, and a receiving document
        /// is created. Without a stock update, the existing exchange document is only edited. The
        /// out ids are zeroed first, so each one that is not produced stays 0, including when the
        /// method returns false.
        /// </summary>
        public bool ZapiszDokumentZamianyTowarowej(int dokwzd_id, int dokzt_id, int uzyt_id, string stacja, int filia_id, string uwagi, int kontrZr_id, int kontrDoc_id,
            int nr_magazynu, int sposob_podsumowania, int nr_waluty,
            bool aktualizacja_stanow, bool aktualizacja_cenZak, char aktualizacja_zamowien, bool w_przygotowaniu, out  int dokZt_id_new, out  int dokWzd_id_new, out int dokPZ_id_new) {
            using (var conn = GetConnectionPostG()) {
                dokZt_id_new = 0;
                dokWzd_id_new = 0;
                dokPZ_id_new = 0;
                PgSqlTransaction tran = conn.BeginTransaction();
                try {
                    bool czy_przed= w_przygotowaniu;
                    // Outside draft mode this moves the positions of dokwzd_id to the new document
                    // and deletes the old row. For that reason every later step uses dokWzd_id_new
                    // rather than dokwzd_id.
                    dokWzd_id_new = StworzDokumentZwrotuDlaZT(dokwzd_id, filia_id, uwagi, uzyt_id, kontrZr_id, nr_magazynu,nr_waluty,czy_przed, conn);
                    string numerZt = "";

                    if (w_przygotowaniu) {
                        dokZt_id_new = ZapiszDokumentZT(dokzt_id, filia_id, uwagi, uzyt_id, kontrDoc_id, nr_magazynu, nr_waluty, sposob_podsumowania,w_przygotowaniu, out numerZt, conn);
                    } else {
                        if (aktualizacja_stanow) {
                            dokZt_id_new = ZapiszDokumentZT(dokzt_id, filia_id, uwagi, uzyt_id, kontrDoc_id, nr_magazynu, nr_waluty, sposob_podsumowania,w_przygotowaniu, out numerZt, conn);
                            // The return document is stamped with the exchange number only after
                            // ZapiszDokumentZT has produced that number.
                            EdytujDokumentWzD(dokWzd_id_new, kontrZr_id, uzyt_id, sposob_podsumowania, numerZt,uwagi, conn);
                            dokPZ_id_new = StworzDokumentPZKDlaZT(dokZt_id_new, filia_id, uwagi, uzyt_id, kontrDoc_id, nr_magazynu, nr_waluty, sposob_podsumowania, numerZt, 1, aktualizacja_stanow, aktualizacja_cenZak, aktualizacja_zamowien, conn);
                        } else {
                            EdytujDokumentZT(dokzt_id, dokwzd_id, uwagi,kontrDoc_id,sposob_podsumowania,uzyt_id, conn);
                        }
                        SVSprzedaz sprzedaz = new SVSprzedaz();
                        // Outside draft mode, the return document is summarised in both branches
                        // after all changes to its positions.
                        sprzedaz.PodsumujDokument(dokWzd_id_new, true, sposob_podsumowania, uzyt_id, conn);
                    }
                    tran.Commit();
                    return true;
                } catch (Exception ex) {
                    tran.Rollback();
                    SVLog log = new SVLog();
                    // Only the ids and the draft flag are logged. The exception itself goes to the
                    // log and is not rethrown.
                    log.ZapiszBlad("ZapiszDokumentZamianyTowarowej", "dokwzd_id = "+ dokwzd_id.ToString() + ", dokzt_id = " + dokzt_id.ToString() + ", w_przygotowaniu = " + w_przygotowaniu.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The contractor parameters come in the order kontrDoc_id then kontrZr_id, the reverse of
        /// ZapiszDokumentZamianyTowarowej. Unlike save, this works on the existing return document
        /// dokwzd_id and creates no new one. On failure it rolls back and returns false without
        /// logging.
        /// </summary>
        public bool EdytujDokumentZamianyTowarowej(int dokwzd_id,int dokzt_id, int uzyt_id, string stacja, int filia_id, string uwagi, int kontrDoc_id, int kontrZr_id,
            int nr_magazynu, int sposob_podsumowania, int nr_waluty, bool aktualizacja_stanow, bool aktualizacja_cenZak, char aktualizacja_zamowien, bool w_przygotowaniu, out  int dokZt_id_new, out int dokPZ_id_new) {
            using (var conn = GetConnectionPostG()) {
                dokZt_id_new = 0;
                dokPZ_id_new = 0;
                PgSqlTransaction tran = conn.BeginTransaction();
                try {
                    if (aktualizacja_stanow) {
                        string numerZt = "";
                        // With a stock update, the positions of dokzt_id go to a freshly numbered
                        // exchange document, whose id is returned through dokZt_id_new. The other
                        // branch leaves dokZt_id_new and dokPZ_id_new at 0.
                        dokZt_id_new = ZapiszDokumentZT(dokzt_id, filia_id, uwagi, uzyt_id, kontrDoc_id, nr_magazynu, nr_waluty, sposob_podsumowania,w_przygotowaniu, out numerZt, conn);
                        EdytujDokumentWzD(dokwzd_id, kontrZr_id, uzyt_id, sposob_podsumowania, numerZt, uwagi, conn);
                        dokPZ_id_new = StworzDokumentPZKDlaZT(dokZt_id_new, filia_id, uwagi, uzyt_id, kontrDoc_id, nr_magazynu, nr_waluty, sposob_podsumowania, numerZt, 1, aktualizacja_stanow, aktualizacja_cenZak, aktualizacja_zamowien, conn);
                    } else {
                        SVSprzedaz sprzedaz = new SVSprzedaz();
                        // Here the return document is summarised before the exchange document is
                        // updated, which is the opposite order to the save path.
                        sprzedaz.PodsumujDokument(dokwzd_id, true, sposob_podsumowania, uzyt_id, conn);
                        EdytujDokumentZT(dokzt_id,dokwzd_id,uwagi, kontrDoc_id, sposob_podsumowania,uzyt_id, conn);
                    }  
                    tran.Commit();
                    return true;
                } catch {
                    tran.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets the linked-document number and remarks on a dokument_mag, then re-summarises it.
        /// </summary>
        private void EdytujDokumentWzD(int dokWzD_id,int kontr_id,int uzyt_id, int sposob_podsumowania,string numerZt,string uwagi, PgSqlConnection conn) {
            SVSprzedaz sprzedaz = new SVSprzedaz();
            string and_kontr = "";
            // The contractor is changed only for a positive kontr_id. The clause starts with a
            // comma because it is inserted into the SET list. With kontr_id 0, the SET list holds
            // only nr_dok_powiazanego and uwagi.
            if (kontr_id>0) { and_kontr = ", kontr_id = :kid "; }
            PgSqlCommand cmd = new PgSqlCommand("update dokument_mag set nr_dok_powiazanego = :nr_pow " + and_kontr + ", uwagi = :uwagi where dokmag_id = :dwzd_id", conn);
            if (kontr_id > 0) { cmd.Parameters.AddWithValue("kid", kontr_id); }
            cmd.Parameters.AddWithValue("nr_pow", numerZt);
            cmd.Parameters.AddWithValue("dwzd_id", dokWzD_id);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            cmd.ExecuteNonQuery();
            sprzedaz.PodsumujDokument(dokWzD_id, true, sposob_podsumowania, uzyt_id, conn);
        }
        /// <summary>
        /// Unlike EdytujDokumentWzD, this always overwrites kontr_id, even with 0. In this file the
        /// summary flag is false for this dokument_sp id and true for dokument_mag ids.
        /// </summary>
        private void EdytujDokumentZT(int dokZt_id, int dokWzD_id, string uwagi,  int kontr_id, int sposob_podsumowania, int uzyt_id, PgSqlConnection conn) {
            SVSprzedaz sprzedaz = new SVSprzedaz();
 
            PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set kontr_id = :kid, uwagi = :uwagi where doksp_id = :dzt_id", conn);
            cmd.Parameters.AddWithValue("kid", kontr_id);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            cmd.Parameters.AddWithValue("dzt_id", dokZt_id);
            cmd.ExecuteNonQuery();
            sprzedaz.PodsumujDokument(dokZt_id, false, sposob_podsumowania, uzyt_id, conn);
        }

        /// <summary>
        /// Creates a dokument_mag of rodzaj 'B' with status 'W' and its next number. Both callers
        /// pass the exchange number as nr_fak_dost, which is stored in two fields. It then gathers
        /// the exchange positions marked docelowo 'D' onto this document and processes it. Both
        /// callers pass true for aktualizacja_stanow.
        /// </summary>
        private int StworzDokumentPZKDlaZT(int dokzt_id, int filia_id, string uwagi, int uzyt_id, int kontr_id, int nr_magazynu, int nr_waluty,
        int sposob_podsumowania, string nr_fak_dost, int id_tabeli_kursu, bool aktualizacja_stanow, bool aktualizacja_cenZak, char aktualizacja_zamowien, PgSqlConnection conn) {
            SVPozycje pozycja = new SVPozycje();
            SVArtykul artykul = new SVArtykul();
            SVDokument dokument = new SVDokument();
            SVSprzedaz sprzedaz = new SVSprzedaz();
            ZnacznikDokMag wynik = ZnacznikDokMag.DOKUMENT_ZT;

            string numer = PobierzNumer('B', filia_id, conn);
            int dokmag_id = dokument.UtworzNowyDokumentMag('B', 'W', numer, uwagi, 'N', uzyt_id, 1.0m, kontr_id, 0.0m, 0.0m, nr_waluty, nr_magazynu, nr_fak_dost, id_tabeli_kursu, "", 'N', 'N', 0.0m, filia_id, nr_fak_dost, wynik,'N', conn);
            // The linking must come first: the later steps receive only dokmag_id, so they can
            // reach the positions only through this link.
            PowiazPozycjeDokZTzDokPZ(dokmag_id, dokzt_id, nr_magazynu, conn);
            pozycja.AnalizujPodpieciePozycji(dokmag_id, 0, conn);
            ZapiszDostawceNaPozycji(dokmag_id, kontr_id, conn);
            if (aktualizacja_stanow) artykul.AktualizujStanyMagazynoweDostawa(dokmag_id, nr_magazynu, kontr_id, aktualizacja_zamowien, false, true, conn);
            if (aktualizacja_cenZak) artykul.AktualizujCeny(dokmag_id, nr_magazynu, aktualizacja_cenZak, uzyt_id, numer, conn);
            // Stock and purchase prices are updated before the document's update status is set and
            // before waiting documents are analysed.
            UstawStatusAktualizacjiDokumentuPZ(dokmag_id, aktualizacja_cenZak, aktualizacja_zamowien, conn);
            AnalizujDokumentyOczekujace(dokmag_id, uzyt_id, nr_magazynu, sposob_podsumowania, filia_id, false, conn);
            sprzedaz.PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, conn);
            return dokmag_id;
        }

        /// <summary>
        /// Creates a dokument_sp of rodzaj '?' dated now and returns its id. The number used goes
        /// out through numer_ZT. A draft gets status 'Z' and a placeholder number. Otherwise the
        /// status is 'W' and the next real number is used.
        /// </summary>
        private int ZapiszDokumentZT(int dokzt_id, int filia_id, string uwagi, int uzyt_id,int kontr_id, int nr_magazynu, int nr_waluty, 
            int sposob_podsumowania,bool w_przygotowaniu, out string numer_ZT, PgSqlConnection conn) {
            SVDokument dokument = new SVDokument();
            SVSprzedaz sprzedaz = new SVSprzedaz();
            string numer = "";
            char wartosc = 'W';
            if (w_przygotowaniu) {
                numer = PobierzFormatNumeru('?', filia_id, conn);
                // The placeholder keeps the number format up to its first space. For example, a
                // format "ABC 123" gives "ABC PRZYGOTOWANIE". A format without a space makes
                // IndexOf return -1, Substring throws, and the caller rolls back.
                numer = numer.Substring(0, numer.IndexOf(' ')) + " PRZYGOTOWANIE";
                wartosc = 'Z';
            } else {
                numer = PobierzNumer('?', filia_id, conn); ;
            }
            int doksp_id = dokument.UtworzNowyDokumentSp(kontr_id, numer, '?', 0, DateTime.Now, nr_waluty, 1.0m, 0.0m, 0.0m, 0.0m, -1, DateTime.Now, 'N', uwagi, 'N', uzyt_id, 0, wartosc, "", 0, -1, 0.0m, "",filia_id, conn);
            // The positions move from the edited exchange to the new one before they are taken off
            // stock; a draft takes nothing off stock.
            PrzepnijPozycjeNaNowyDok(dokzt_id, doksp_id, conn);
            if (!w_przygotowaniu) sprzedaz.ZdejmijPozycjeZeStanuIZapiszDostawe(doksp_id, false, uzyt_id, conn);
            numer_ZT = numer;
            return doksp_id;
        }
        /// <summary>
        /// Creates the dokument_mag of rodzaj 'V'. Its status is the reverse of the exchange's
        /// status logic: a draft gets 'Z' and the placeholder number, while a final document gets
        /// 'W' and the next number. The number format is fetched in both cases, but only the draft
        /// uses it.
        /// </summary>
        private int StworzDokumentZwrotuDlaZT(int dokwzd_id, int filia_id, string uwagi, int uzyt_id, int kontr_id, int nr_magazynu, int nr_waluty,bool w_przygotowaniu, PgSqlConnection conn) {
            SVDokument dokument = new SVDokument();
            char wartosc = 'Z';
            string numerZwrotnyDok = PobierzFormatNumeru('V', filia_id, conn);
            if (w_przygotowaniu) {
                numerZwrotnyDok = numerZwrotnyDok.Substring(0, numerZwrotnyDok.IndexOf(' ')) + " PRZYGOTOWANIE";
            } else {
                numerZwrotnyDok = PobierzNumer('V', filia_id, conn);
                wartosc = 'W';
            }
            int dokmag_id = dokument.UtworzNowyDokumentMag('V', wartosc, numerZwrotnyDok, uwagi, 'N', uzyt_id, 1.0m, kontr_id, 0.0m, 0.0m, nr_waluty,  nr_magazynu,"", -1, "", 'N', 'N', 0.0m, filia_id,"", ZnacznikDokMag.DOKUMENT_ZT, 'N', conn);
            // In draft mode the positions stay on dokwzd_id, and the new document is created
            // without positions.
            if (!w_przygotowaniu) {
                // All positions are moved to the new document before the old row is deleted, so no
                // position still refers to the deleted row.
                PgSqlCommand kompromitacja = new PgSqlCommand("update pozycja set dokmag_id=:dmnew where dokmag_id=:dmold", conn);
                kompromitacja.Parameters.AddWithValue("dmnew", dokmag_id);
                kompromitacja.Parameters.AddWithValue("dmold", dokwzd_id);
                kompromitacja.ExecuteNonQuery();
                PgSqlCommand usun = new PgSqlCommand("delete from dokument_mag where dokmag_id=:dmold", conn);
                usun.Parameters.AddWithValue("dmold", dokwzd_id);
                usun.ExecuteNonQuery();
            }

            SVSprzedaz sprzedaz = new SVSprzedaz();
            // This summary uses a different overload from the other calls in this file, with fixed
            // arguments 1 and false instead of the caller's summary mode.
            sprzedaz.PodsumujDokument(dokmag_id, true, 1, false, uzyt_id, conn);
            return dokmag_id;
        }
        /// <summary>
        /// Changes the warehouse only while the document has no positions. A document with
        /// positions, or an unknown id, updates zero rows and still returns true, so true does not
        /// mean that anything changed.
        /// </summary>
        public bool ZmienMagazynNaNowymPustymWzD(int dokmag_id, int nr_mag_new) {
            using (var conn = GetConnectionPostG()) {
                PgSqlTransaction tran = conn.BeginTransaction();
                try {
                    PgSqlCommand cmd = new PgSqlCommand("update dokument_mag d set nr_magazynu=:nrmag where dokmag_id=:dokid and not exists (select * from pozycja where dokmag_id=d.dokmag_id)", conn);
                    cmd.Parameters.AddWithValue("nrmag", nr_mag_new);
                    cmd.Parameters.AddWithValue("dokid", dokmag_id);
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                } catch (Exception ex) {
                    tran.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZmienMagazynNaNowymPustymWzD", "", ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Attaches to dokmag_id those positions of the dokument_sp dokzt_new that are marked 'D'
        /// and are not yet on any dokument_mag, and sets their warehouse. Positions already
        /// attached are left alone, so a second run links nothing more.
        /// </summary>
        private void PowiazPozycjeDokZTzDokPZ(int dokmag_id, int dokzt_new, int nr_magazynu, PgSqlConnection conn) {
            try {
                PgSqlCommand cmd = new PgSqlCommand("update pozycja set dokmag_id=:dmid, nr_magazynu_poz = :nrm where doksp_id=:dsid and dokmag_id is null and docelowo = 'D'", conn);
                cmd.Parameters.AddWithValue("dsid", dokzt_new);
                cmd.Parameters.AddWithValue("dmid", dokmag_id);
                cmd.Parameters.AddWithValue("nrm", nr_magazynu);
                cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                SVLog log = new SVLog();
                log.ZapiszBlad("PowiazPozycjeDokZTzDokPZ", "dokmag_id="+ dokmag_id.ToString() + " doksp_id=" + dokzt_new.ToString(), ex);
                // The error is logged and then rethrown, so the caller's catch still rolls back
                // the whole transaction.
                throw;
            }
        }
        /// <summary>
        /// Deletes the dokument_sp row and the dokument_mag row together, so either both go or
        /// neither does. Ids that match no row delete nothing and still give true.
        /// </summary>
        public bool UsunDokumentZT(int dokZT_id, int dokWzD_id) {
            using (var conn = GetConnectionPostG()) {
                PgSqlTransaction tran = conn.BeginTransaction();
                try {
                    PgSqlCommand cmd = new PgSqlCommand("delete from dokument_sp where doksp_id = :dzt_id",conn );
                    cmd.Parameters.AddWithValue("dzt_id", dokZT_id);
                    cmd.ExecuteNonQuery();
                    cmd = new PgSqlCommand("delete from dokument_mag where dokmag_id = :wzd_id", conn);
                    cmd.Parameters.AddWithValue("wzd_id", dokWzD_id);
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                } catch(Exception ex) {
                    tran.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunDokumentZT", "dokZT_id = " + dokZT_id.ToString() + ", dokWzD_id = " + dokWzD_id.ToString(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Lists other delivery documents (rodzaj 'D', status not 'S') that carry the same supplier
        /// invoice number, compared case-insensitively. The document doksp_id itself is excluded,
        /// and an empty table means no other document uses the number. The receiving document is
        /// joined optionally, so numer_pz and data_pz can be null. The user join is required, so a
        /// document whose uzyt_id has no UZYTKOWNIK row is not listed.
        /// </summary>
        public DataTable SprawdzNumerFakturyDostawcy(string numer, int doksp_id) {
            using (var conn = GetConnectionPostG()) {
                DataTable dt = new DataTable("fakt_dost");

                PgSqlCommand cmd = new PgSqlCommand(@"select ds.numer numer_dost,dm.numer numer_pz, ds.data_wystawienia data_dost, dm.data_wystawienia data_pz, DS.NR_FAKT_DOSTAWCY numer_fa, U.NAZWISKO_IMIE uzytkownik 
									from dokument_sp ds left outer join dokument_mag dm on DS.ID_POWIAZANEGO = dm.dokmag_id, 
										UZYTKOWNIK u
									 where 
									   ds.uzyt_id = u.uzyt_id  
									   and ds.rodzaj = 'D' 
									   and ds.status <> 'S'	
									   and upper(ds.nr_fakt_dostawcy) = upper(:numer)
									   and ds.doksp_id <> :dsid", conn);
                cmd.Parameters.AddWithValue("numer", numer);
                cmd.Parameters.AddWithValue("dsid", doksp_id);
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Returns the contractor's dokument_mag of rodzaj 'P' whose positions, in the given
        /// branch, still have free quantity, newest id first. There is one row per pair of
        /// receiving document and dokument_sp. For example, positions with stock 5 and blocked 2
        /// plus a position with stock 0 sum to 3, so the document is listed. The unnamed sum column
        /// gets PostgreSQL's default name "sum".
        /// </summary>
        public DataTable ZwrocDokumentyPZKontrahneta(int kontr_id,int filia_id) {
            using (var conn = GetConnectionPostG()) {
                string sql = @"select dm.dokmag_id dok_id, dm.numer, DM.NR_FAKT_DOSTAWCY, DM.DATA_WYSTAWIENIA, DM.UZYT_ID, ds.doksp_id ,Dm.NUMER numer, dm.data_wystawienia as data, dm.nr_magazynu,
                        sum(poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada) from dokument_mag dm , pozycja poz, dokument_sp ds  
                        where DM.DOKMAG_ID = poz.dokmag_id 
                        and poz.doksp_id = ds.doksp_id
                        and dm.rodzaj = 'P'
                        and dm.kontr_id = :kid
						and ds.filia_id = :fid 
                        group by dm.dokmag_id, dm.numer, DM.NR_FAKT_DOSTAWCY, DM.DATA_WYSTAWIENIA, dm.uzyt_id, ds.doksp_id ,DS.NUMER , ds.data_wystawienia, dm.nr_magazynu  
                        having sum(ilosc_na_stanie-ilosc_na_stanie_blokada) > 0
                        order by dm.dokmag_id desc";

                DataTable tabela = new DataTable("pz");
                PgSqlCommand cmd = new PgSqlCommand(sql, conn);
                cmd.Parameters.Add("kid", PgSqlType.Int).Value = kontr_id;
                cmd.Parameters.Add("fid", PgSqlType.Int).Value = filia_id;

                PgSqlDataAdapter adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(tabela);
                return tabela;
            }
        }
    }
}
