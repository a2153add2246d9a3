/*
 * Creates a goods-receipt (PZ) warehouse document from a delivery and runs the work that follows
 * it. First the delivery positions are attached, then the supplier, stock, purchase, base and sale
 * prices are updated. An optional discrepancy document, the waiting-document analysis and the
 * document summary come last. The waiting-document analysis takes the quantity received per
 * article and hands it to waiting positions of 'O' documents in priority order. It shrinks or
 * deletes each position it takes from, groups the taken lines by contractor and by
 * remarks/currency, and passes them to the reservation step. Every step runs on the caller's
 * PgSqlConnection, and no transaction is opened here.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.BasePrice;
using SelroTro.MotoDB.ProceduryVATGTU;
using SelroTro.MotoDB.PzParamModel;
using SelroTro.MotoDB;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Abstractions.BasePrice;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB {
    public partial class SVDostawa : SVDBManager
    {
        private IBasePriceCommandRepository basePriceCommand;

            public SVDostawa() { 
      
            }

        /// <summary>
        /// Ustawia idoryginalu na pozycji
        /// </summary>
        /// <param name="poz_id"></param>
        /// <param name="poz_id_org"></param>
        /// <param name="conn"></param>
        internal void PrzypiszPozIdOrg(int poz_id, int poz_id_org, PgSqlConnection conn) {
            // The ids are bound as named parameters. A poz_id that matches no row updates nothing
            // and raises no error.
            PgSqlCommand com = new PgSqlCommand(@"update pozycja set poz_id_org=:porg where poz_id=:pid", (PgSqlConnection)conn);
            com.Parameters.AddWithValue("porg", poz_id_org);
            com.Parameters.AddWithValue("pid", poz_id);
            com.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts one nota_pozycja row per whole unit of ilosc, and each row gets the same kwota.
        /// The loop runs while i &lt;= ilosc, so ilosc 3 gives three rows, ilosc 2.5 gives two (i =
        /// 1, 2), and zero or a negative value gives none.
        /// </summary>
        internal void UtworzPozycjeNotyPrzyDostawie(int poz_id, decimal ilosc, decimal kwota, PgSqlConnection conn) {

            PgSqlCommand comIn = new PgSqlCommand(@"insert into nota_pozycja(
																KWOTA,
																POZ_ID)
														values
																(
																:KWOTA,
																:POZ_ID)", conn);

            // The parameters are declared once, with kwota typed as Double. Each pass of the loop
            // only reassigns their values before executing the same command.
            comIn.Parameters.Add("POZ_ID", PgSqlType.Int);
            comIn.Parameters.Add("KWOTA", PgSqlType.Double);

            for (decimal i = 1; i <= ilosc; i++) {
                comIn.Parameters["POZ_ID"].Value = poz_id;
                comIn.Parameters["KWOTA"].Value = kwota;
                comIn.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves every position of the old delivery header onto the new one and then deletes the
        /// old header. The update must come first so that no pozycja row still refers to the header
        /// being removed.
        /// </summary>
        private void PrzepnijPozycjeNaNowyDok(int doksp_id_old, int doksp_id, PgSqlConnection conn) {
            PgSqlCommand com = new PgSqlCommand(@"update pozycja set doksp_id=:dsnew where doksp_id=:dsold", (PgSqlConnection)conn);
            com.Parameters.AddWithValue("dsnew", doksp_id);
            com.Parameters.AddWithValue("dsold", doksp_id_old);
            com.ExecuteNonQuery();

            PgSqlCommand comDel = new PgSqlCommand(@"delete from dokument_sp where doksp_id=" + doksp_id_old.ToString(), (PgSqlConnection)conn);
            comDel.ExecuteNonQuery();
        }

        /// <summary>
        /// Passes null as the position list, so the main overload attaches all positions of
        /// param.doksp_id. dostawaWTrakciePrzyjecia keeps its default of false.
        /// </summary>
        internal int StworzDokumentPZ(PzParamBaseModel param, out string numerPZ, PgSqlConnection conn) {
            numerPZ = "";
            return StworzDokumentPZ(
                param.doksp_id,
                null,
                param.uwagi,
                param.drukowanie_uwag,
                param.uzyt_id,
                param.kurs,
                param.kontr_id,
                param.netto,
                param.vat,
                param.nr_waluty,
                param.nr_magazynu,
                param.numerDost,
                param.id_tabeli_kursu,
                param.aktualizacja_cenZak,
                param.aktualizacja_stanow,
                param.aktualizacja_zamowien,
                param.sposob_podsumowania,
                param.filia_id,
                param.nr_fakt_dostawcy,
                param.rodzaj_pz,
                param.zakoncz_pz,
                param.aktualizacja_oczekujacych,
                param.aktualizacja_standostawy,
                param.komis_przyjecie,
                param.aktualizacja_cenBazowych,
                out numerPZ,
                conn);
        }

        /// <summary>
        /// Same as the overload above, but only the positions whose ids are in lista_pozid are
        /// attached to the new PZ. The sale-price update later is then limited to that PZ.
        /// </summary>
        internal int StworzDokumentPZ(PzParamBaseModel param, List<int> lista_pozid, out string numerPZ, PgSqlConnection conn) {
            numerPZ = "";
            return StworzDokumentPZ(param.doksp_id,
                                      lista_pozid,
                                      param.uwagi,
                                      param.drukowanie_uwag,
                                      param.uzyt_id,
                                      param.kurs,
                                      param.kontr_id,
                                      param.netto,
                                      param.vat,
                                      param.nr_waluty,
                                      param.nr_magazynu,
                                      param.numerDost,
                                      param.id_tabeli_kursu,
                                      param.aktualizacja_cenZak,
                                      param.aktualizacja_stanow,
                                      param.aktualizacja_zamowien,
                                      param.sposob_podsumowania,
                                      param.filia_id,
                                      param.nr_fakt_dostawcy,
                                      param.rodzaj_pz,
                                      param.zakoncz_pz,
                                      param.aktualizacja_oczekujacych,
                                      param.aktualizacja_standostawy,
                                      param.komis_przyjecie,
                                      param.aktualizacja_cenBazowych,
                                      out numerPZ,
                                      conn);
        }

        /// <summary>
        /// Tworzy dokument PZ
        /// </summary>
        /// <param name="doksp_id">ID dokumentu dostawy</param>
        /// <param name="uwagi"></param>
        /// <param name="uzyt_id">ID uzytkownika</param>
        /// <param name="kurs"></param>
        /// <param name="lista_pozid">Lista ID pozycji, null to wszystkie</param>
        /// <param name="kontr_id"></param>
        /// <param name="netto"></param>
        /// <param name="vat"></param>
        /// <param name="nr_waluty"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="numerDost"></param>
        /// <param name="numerPZ"></param>
        /// <param name="id_tabeli_kursu"></param>
        /// <param name="aktualizacja_cenZak"></param>
        /// <param name="aktualizacja_stanow"></param>
        /// <param name="aktualizacja_zamowien"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <param name="filia_id"></param>
        /// <param name="drukowanie_uwag"></param>
        /// <param name="nr_fakt_dostawcy"></param>
        /// <param name="rodzaj_pz"></param>
        /// <param name="zakoncz_pz"></param>
        /// <param name="aktualizacja_oczekujacych"></param>
        /// <param name="aktualizacja_cenBazowych">Czy z pozycji na zakupie aktualizuje cena bazowa zakupu</param>
        /// <returns></returns>
        private int StworzDokumentPZ(int doksp_id,
                                     List<int> lista_pozid,
                                     string uwagi,
                                     char drukowanie_uwag,
                                     int uzyt_id,
                                     decimal kurs,
                                     int kontr_id,
                                     decimal netto,
                                     decimal vat,
                                     int nr_waluty,
                                     int nr_magazynu,
                                     string numerDost,
                                     int id_tabeli_kursu,
                                     bool aktualizacja_cenZak,
                                     bool aktualizacja_stanow,
                                     char aktualizacja_zamowien,
                                     int sposob_podsumowania,
                                     int filia_id,
                                     string nr_fakt_dostawcy,
                                     char rodzaj_pz,
                                     bool zakoncz_pz,
                                     bool aktualizacja_oczekujacych,
                                     bool aktualizacja_standostawy,
                                     bool komis_przyjecie,
                                     bool aktualizacja_cenBazowych,
                                     out string numerPZ,
                                     PgSqlConnection conn,
                                     bool dostawaWTrakciePrzyjecia = false) {

            // The steps below depend on order. The header and number come first, then position
            // linking, stock and prices, then the discrepancy document and waiting documents, and
            // the document summary runs last of these.
            SVDokument svDokument = new SVDokument();
            SVPozycje pozClass = new SVPozycje();
            SVArtykul svArt = new SVArtykul();
            SVKontrahent svKontr = new SVKontrahent();
            // ZnacznikDok feeds the header marker and later, after it may be reassigned, the
            // discrepancy document marker. rodzaj is the dokument_mag kind and stays 'P' unless
            // the branches below change it.
            int ZnacznikDok = 0;
            char rodzaj = 'P';

            // rodzaj_pz is tested before komis_przyjecie. An 'I', '4' or 'B' receipt therefore
            // never takes the commission path, even when the commission flag is set.
            if (rodzaj_pz == 'I')
            {
                numerPZ = PobierzNumer('I', filia_id, conn);
                // Only an 'I' receipt gets marker 1 on the header. Its kind still stays 'P'; only
                // its numerator differs.
                ZnacznikDok = 1;
            }
            else if (rodzaj_pz == '4')
            {
                numerPZ = PobierzNumer('4', filia_id, conn);
                rodzaj = '4';
            }
            else if(rodzaj_pz == 'B')
            {
                // Opening-balance receipts draw no numerator. Their number is built from the
                // warehouse, so warehouse 2 gives "BO 2".
                numerPZ = "BO " + nr_magazynu; 
            }
            else if (komis_przyjecie)
            {
                // Kind '(' is also what later skips the sale-price update, so commission receipts
                // never change podstawowa_cena_zbytu.
                rodzaj = '(';
                numerPZ = PobierzNumer('(', 1, conn); //pobierz numerator bez filii
            }
            else
            {
                numerPZ = PobierzNumer('P', filia_id, conn);
            }
            // The header is created with PodsumujDok 'N' and zero cost, because the summary is
            // done later by PodsumujDokument. Enum.Parse on the text of ZnacznikDok maps 0, or 1
            // for an 'I' receipt, to the ZnacznikDokMag member with that numeric value.
            int dokmag_idPZ = svDokument.UtworzNowyDokumentMag(rodzaj, //rodzaj
                                                               'W', //wartosc
                                                               numerPZ, //Numer
                                                               uwagi, //Opis1
                                                               drukowanie_uwag, //Wydruk
                                                               uzyt_id, //UzytId
                                                               kurs, //Kurs
                                                               kontr_id, //Kontrahent
                                                               netto, //netto dokumentu
                                                               vat, //vat dokumentu
                                                               nr_waluty, //waluta
                                                               nr_magazynu, //nr magazynu
                                                               numerDost, //docelowo
                                                               id_tabeli_kursu, //Tabela kursow
                                                               "", //Podmiot
                                                               'N', //ZatwierdzonaZew
                                                               'N', //PodsumujDok
                                                               decimal.Zero, //Koszt
                                                               filia_id,
                                                               nr_fakt_dostawcy,
                                                               (ZnacznikDokMag)Enum.Parse(typeof(ZnacznikDokMag), ZnacznikDok.ToString()), 
                                                               'N',
                                                               conn); 

            // A null list links all positions of the delivery; otherwise only the listed position
            // ids are linked. Either way this runs before any step that works on positions by
            // dokmag_idPZ.
            if (lista_pozid == null) {
                PowiazPozycjeDokDostZDokMag(dokmag_idPZ,
                                                doksp_id,
                                                numerPZ,
                                                nr_magazynu,
                                                conn);
            }
            else {
                PowiazPozycjeCzescPZ(lista_pozid,
                                         nr_magazynu,
                                         dokmag_idPZ,
                                         conn);
            }
            // This is called only after the positions are linked, because it works from the new
            // document id.
            pozClass.AnalizujPodpieciePozycji(dokmag_idPZ, 0, conn);
            // A kontr_id of 0 or less leaves the kontr_id already stored on the positions
            // unchanged.
            if (kontr_id > 0) {
                ZapiszDostawceNaPozycji(dokmag_idPZ, kontr_id, conn);
            }
            // The stock update runs before the waiting-document analysis below, which reads
            // ilosc_na_stanie from this PZ's positions.
            if (aktualizacja_stanow) {
                svArt.AktualizujStanyMagazynoweDostawa(dokmag_idPZ,
                                                       nr_magazynu,
                                                       kontr_id,
                                                       aktualizacja_zamowien,
                                                       false,
                                                       aktualizacja_standostawy,
                                                       conn);
            }
            // Inside this branch aktualizacja_cenZak is always true, so AktualizujCeny always
            // receives true here.
            if (aktualizacja_cenZak) {
                svArt.AktualizujCeny(dokmag_idPZ,
                                         nr_magazynu,
                                         aktualizacja_cenZak,
                                         uzyt_id,
                                         numerPZ,
                                         conn);
            }
            if (aktualizacja_cenBazowych)
            {
                // Base prices are set from the delivery id (doksp_id), not the PZ id, and the
                // repository is given no connection argument.
                new BasePriceCommandRepository().SetArticleBasePriceFromDeliveryNotePosition(doksp_id);
            }

            UstawStatusAktualizacjiDokumentuPZ(dokmag_idPZ, aktualizacja_cenZak, aktualizacja_zamowien, conn);
            //Tworzenie dokumentu rozbieznosci
            if (komis_przyjecie)
            {
                // The marker is reassigned only after the header exists, so these changes affect
                // only the discrepancy document. dostawaWTrakciePrzyjecia is checked second and
                // wins over the commission marker when both are set.
                ZnacznikDok = (int)ZnacznikDokMag.KomisPrzyjecie;
            }
            if (dostawaWTrakciePrzyjecia)
            {
                ZnacznikDok = (int)ZnacznikDokMag.DostawaWTrakciePrzyjecia;
            }
            // The discrepancy document is created only when the receipt is being closed. Its
            // number joins the PZ and delivery numbers with a dash, so "A1" and "B2" give "A1-B2".
            if (zakoncz_pz) {
                StworzDokumentRozbieznosciDostawy(dokmag_idPZ,
                                                  doksp_id,
                                                  DateTime.Now,
                                                  uzyt_id,
                                                  kurs,
                                                  kontr_id,
                                                  nr_magazynu,
                                                  filia_id,
                                                  sposob_podsumowania,
                                                  nr_fakt_dostawcy,
                                                  numerPZ + "-" + numerDost, //numer
                                                  (ZnacznikDokMag)Enum.Parse(typeof(ZnacznikDokMag), ZnacznikDok.ToString()),
                                                  conn);
            }
            SVSprzedaz sprzedaz = new SVSprzedaz();
            //Analiza dokumentów oczekujących
            if (aktualizacja_oczekujacych) {
                int mpfKontrNr = svKontr.ZwrocKontrahentaMpf(conn);

                //Pierw powiazane i potem normalne
                if (kontr_id == mpfKontrNr)
                {
                    AnalizujDokumentyOczekujaceTylkoPowiazane(dokmag_idPZ, uzyt_id, nr_magazynu, filia_id, sposob_podsumowania,conn);
                }
                int[] dokspIds = AnalizujDokumentyOczekujaceWyn(dokmag_idPZ,
                                                                uzyt_id,
                                                                nr_magazynu,
                                                                sposob_podsumowania,
                                                                filia_id,
                                                                conn);
                automatyczneTworzenieDokumentowWzZRezerwacji(dokspIds, uzyt_id, sposob_podsumowania, conn);
            }
            // The PZ is summarised only after stock, prices and waiting documents have been
            // processed, so the totals reflect the final state of its positions.
            sprzedaz.PodsumujDokument(dokmag_idPZ,
                                      true,
                                      sposob_podsumowania,
                                      false,
                                      uzyt_id,
                                      conn);

            if (rodzaj != '(')
            {
                if (lista_pozid == null)
                {  //wszystkie
                    // Passing 0 drops the dokmag filter, so sale prices from every position of the
                    // delivery are applied. The branch below limits them to positions of this
                    // partial PZ.
                    AktualizujCenyZbytuDlaDostawy(doksp_id, 0, numerPZ, uzyt_id, conn, nr_magazynu);
                }
                else
                {
                    AktualizujCenyZbytuDlaDostawy(doksp_id, dokmag_idPZ, numerPZ, uzyt_id, conn, nr_magazynu);
                }
            

            }
            // When the document qualifies under the MPP check, it is tagged with GTU value "MPP"
            // of type "P".
            if (svDokument.CheckDocumentWithMpp(dokmag_idPZ, conn))
            {
                GTUCodeValueRepository gtu = new GTUCodeValueRepository();
                gtu.SetDocumentGTUValue("MPP", dokmag_idPZ, "P", conn, uzyt_id);
            }

            return dokmag_idPZ;
        }

        /// <summary>
        /// Reads the sale prices stored for the delivery's positions and writes each one to
        /// artykul.podstawowa_cena_zbytu. A history entry is recorded only for articles whose price
        /// actually changed.
        /// </summary>
        private void AktualizujCenyZbytuDlaDostawy(int dokspId, int dokmag_id, string numerPZ, int uzytId, PgSqlConnection conn, int nrMagazynu) {
            // The dokmag filter and its :dmid parameter are added under the same dokmag_id > 0
            // test, which keeps the SQL placeholders and the parameters in step.
            string dokmag_idWarunek = dokmag_id > 0 ? " and p.dokmag_id=:dmid " : "";

            PgSqlCommand cenyZbytuDostCom = new PgSqlCommand("select p.art_id, cena_zbytu, p.ilosc, a.prefiks from pozycja_dostawa_ceny_zbytu zb, pozycja p, artykul a" +
                                                            @" where zb.poz_id = p.POZ_ID and p.art_id = a.art_id and p.doksp_id = :dsid " + dokmag_idWarunek,
                                                            (PgSqlConnection)conn);
            cenyZbytuDostCom.Parameters.AddWithValue("dsid", dokspId);
            if (dokmag_id > 0) {
                cenyZbytuDostCom.Parameters.AddWithValue("dmid", dokmag_id);
            }

            // Both per-article commands are prepared once outside the loop. Each row then only
            // sets their aid and cena values.
            PgSqlCommand cenaZbytuCurrent = new PgSqlCommand("select podstawowa_cena_zbytu from artykul where art_id = :aid",
                                                            (PgSqlConnection)conn);
            cenaZbytuCurrent.Parameters.Add("aid", PgSqlType.Int);

            PgSqlCommand aktualizujCenaZbytu = new PgSqlCommand("update artykul set podstawowa_cena_zbytu = :cena where art_id =:aid",
                                                                (PgSqlConnection)conn);

            aktualizujCenaZbytu.Parameters.Add("aid", PgSqlType.Int);
            aktualizujCenaZbytu.Parameters.Add("cena", PgSqlType.Double);

            int artId = 0;
            decimal cenaZbytu = 0;
            decimal stanActua = 0;
            decimal cenaZbytuOld = 0;

            SVHistoria history = new SVHistoria();
            List<string> zmainy = new List<string>();

            SVArtykul sv_art = new SVArtykul();

            DataSet ds = new DataSet();
            new PgSqlDataAdapter(cenyZbytuDostCom).Fill(ds);

            // Rows are applied in turn, so an article listed on several positions ends up with the
            // price from the row read last.
            foreach (DataRow dr in ds.Tables[0].Rows) {
                artId = dr["art_id"].ToInt();
                cenaZbytu = dr["cena_zbytu"].ToDecimal();
                stanActua = dr[2].ToDecimal();
                string prefiks = dr[3].ToString();

                cenaZbytuCurrent.Parameters["aid"].Value = artId;
                // A NULL current price comes back as DBNull. Its empty text fails TryParse, which
                // sets cenaZbytuOld to 0.
                object cecu = cenaZbytuCurrent.ExecuteScalar();
                if (cecu != null) {
                    decimal.TryParse(cecu.ToString(), out cenaZbytuOld);
                }
                aktualizujCenaZbytu.Parameters["aid"].Value = artId;
                aktualizujCenaZbytu.Parameters["cena"].Value = cenaZbytu;
                aktualizujCenaZbytu.ExecuteNonQuery();
                zmainy = new List<string>();
                if (cenaZbytuOld != cenaZbytu)
                {
                    // The entry holds the new price with the PZ number, then the old price after
                    // '|'. For example, new 12, old 10 and PZ "A1" give "podstawowa_cena_zbytu=12
                    // (A1)|10".
                    zmainy.Add("podstawowa_cena_zbytu=" + cenaZbytu.ToString() + " (" + numerPZ + ")|" + cenaZbytuOld.ToString());
                    history.ZapiszWHistorii(uzytId, "ARTYKUL", artId, zmainy, conn);
                }
                }
            }

        /// <summary>
        /// Zapisuje Dostawce na pozycji
        /// </summary>
        /// <param name="dokmag_id"></param>
        /// <param name="kontr_id"></param>
        /// <param name="conn"></param>
        private void ZapiszDostawceNaPozycji(int dokmag_id, int kontr_id, PgSqlConnection conn)
        {
            // Stamps the supplier on every position of the warehouse document, overwriting any
            // kontr_id those positions already had.
            PgSqlCommand com = new PgSqlCommand("update pozycja set kontr_id = " + kontr_id.ToString() + " where dokmag_id = " + dokmag_id.ToString(),
                                                conn);
            com.ExecuteNonQuery();
        }

        /// <summary>
        /// With dokmag_id 0 the PZ-position query is skipped and the caller's
        /// "art|qty|poz_id_oczek" entries are used directly. korekta is false, and the linked pass
        /// runs before the unlinked pass.
        /// </summary>
        internal void AnalizujDokumentyOczekujace(List<string> lista_nowych,
                                                 int uzyt_id, int nr_magazynu, int sposob_podsumowania, int filia_id, PgSqlConnection conn) {
            AnalizujDokumentyOczekujace(0,
                                        lista_nowych,
                                        uzyt_id,
                                        nr_magazynu,
                                        sposob_podsumowania,
                                        filia_id,
                                        new List<string>(),
                                        false, conn);
        }

        /// <summary>
        /// Runs only the unlinked pass (powiazane false) over this document's positions. Unlike
        /// AnalizujDokumentyOczekujaceWyn, it skips the linked pass.
        /// </summary>
        internal void AnalizujDokumentyOczekujace(int dokmag_id,                                                
                                                int uzyt_id, int nr_magazynu, int sposob_podsumowania, int filia_id, bool korekta, PgSqlConnection conn) {
            AnalizujDokumentyOczekujace(dokmag_id,
                                                lista_nowych: null,
                                                uzyt_id,
                                                nr_magazynu,
                                                sposob_podsumowania,
                                                filia_id,
                                                 new List<string>(),
                                                false,korekta, conn);
        }

        /// DAstawa
        public int[] AnalizujDokumentyOczekujaceWyn(int dokmag_id,
                                                                   int uzyt_id, int nr_magazynu, int sposob_podsumowania, int filia_id, PgSqlConnection conn) {
            // Returns the ids collected from the linked pass followed by those from the unlinked
            // pass, as produced by the nine-argument overload with korekta false.
            return AnalizujDokumentyOczekujace(
                  dokmag_id,
                  lista_nowych: null,  //analizuj tylko dostawę
                  uzyt_id,
                  nr_magazynu,
                  sposob_podsumowania,
                  filia_id,
                  new List<string>(),
                  false, conn);
        }

        internal int[] AnalizujDokumentyOczekujace(int dokmag_id,      
                                                int uzyt_id, int nr_magazynu, int sposob_podsumowania, int filia_id, bool powiazane, bool korekta, PgSqlConnection conn) {
            // Runs a single pass chosen by powiazane, with the korekta filter as given.
            return AnalizujDokumentyOczekujace(
                  dokmag_id,
                  lista_nowych: null,  //analizuj tylko dostawę
                  uzyt_id,
                  nr_magazynu,
                  sposob_podsumowania,
                  filia_id,
                  new List<string>(),
                  powiazane,korekta, conn);
        }

        /// <summary>
        /// With recipient entries it runs one linked pass over them. Otherwise it runs the linked
        /// pass, which covers PZ positions that carry poz_id_oczek, then the unlinked pass over the
        /// rest, and concatenates the document ids they return.
        /// </summary>
        private int[] AnalizujDokumentyOczekujace(int dokmag_id,
                                               List<string> lista_nowych,
                                               int uzyt_id,
                                               int nr_magazynu,
                                               int sposob_podsumowania,
                                               int filia_id,
                                               List<string> lista_odbiorcow,
                                               bool korekta,
                                               PgSqlConnection conn) {
            if (lista_odbiorcow.Count > 0) {
                return AnalizujDokumentyOczekujace(dokmag_id, lista_nowych, uzyt_id, nr_magazynu, sposob_podsumowania, filia_id, lista_odbiorcow, true, korekta, conn);  //powiazane
            }
            List<int> zwrocDokId = new List<int>();
            int[] powiazaneInt = AnalizujDokumentyOczekujace(dokmag_id, lista_nowych, uzyt_id, nr_magazynu, sposob_podsumowania, filia_id, new List<string>(), true, korekta,conn);  //powiazane
            zwrocDokId.AddRange(powiazaneInt);

            int[] nieSuPowiazaneInt = AnalizujDokumentyOczekujace(dokmag_id, lista_nowych, uzyt_id, nr_magazynu, sposob_podsumowania, filia_id, new List<string>(), false, korekta,conn);
            zwrocDokId.AddRange(nieSuPowiazaneInt);

            return zwrocDokId.ToArray();
        }
        
                /// <summary>
        /// Analiza dokumentow oczekujacych po uaktualnieniu  stanu magazynu
        /// </summary>
        /// <param name="dokmag_id"></param>
        /// <param name="lista_nowych"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="filia_id"></param>
        /// <param name="conn"></param>
        private int[] AnalizujDokumentyOczekujace(int dokmag_id,
                                               List<string> lista_nowych,
                                               int uzyt_id,
                                               int nr_magazynu,
                                               int sposob_podsumowania,
                                               int filia_id,
                                               List<string> lista_odbiorcow,
                                               bool powiazane,
                                               bool korekta,
                                               PgSqlConnection conn) {

            // Quantities are parsed with a copy of the installed UI culture whose decimal
            // separator is '.'. Together with Replace(',', '.') below, "2,5" and "2.5" both parse
            // as 2.5.
            System.Globalization.NumberFormatInfo numberFormat = null;
            numberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.Clone();
            numberFormat.NumberDecimalSeparator = ".";

            SVHistoria sv_hist = new SVHistoria();

            SVSprzedaz sprzedaz = new SVSprzedaz();
            // The regeneration id is copied into the line only when SprawdzKontroleReg returns
            // true; otherwise wZP stays 0.
            bool moznaZapisacRegeneracjeWPozycji = sprzedaz.SprawdzKontroleReg(conn);

            SVInne sv_inne = new SVInne();
            bool analizaDokSd = sv_inne.OdczytajWartoscUstawienia("automatyczne_wzd") == "T";

            try {
                // Maps the waiting document's contractor id to a second key made of remarks and
                // currency, and that key to the lines taken. RezerwujTowarNaMagazynieZOczek
                // receives this grouping.
                Dictionary<int, Dictionary<string, List<string>>> new_wz = new Dictionary<int, Dictionary<string, List<string>>>();

                if (lista_odbiorcow.Count == 0) {
                    if (dokmag_id > 0) {
                        // The poz_id_oczek filter matches the pass: the linked pass reads only PZ
                        // positions pointing at a waiting position, and the unlinked pass reads
                        // only those that do not.
                        PgSqlCommand com_nowe = new PgSqlCommand(@"select art_id,ilosc_na_stanie, poz_id_oczek from pozycja where dokmag_id = :dmid" +
                            (powiazane ? " and poz_id_oczek is not null" : " and poz_id_oczek is null"), (PgSqlConnection)conn);
                        com_nowe.Parameters.AddWithValue("dmid", dokmag_id);
                        DataSet ds = new DataSet();
                        new PgSqlDataAdapter(com_nowe).Fill(ds);
                        lista_nowych = new List<string>();
                        foreach (DataRow dr in ds.Tables[0].Rows) {
                            // Builds "art|qty|poz_id_oczek", so article 15 with 4 units and no
                            // link gives "15|4|". The empty third field is read later as 0.
                            string zapis = dr["art_id"]?.ToString() + "|" + dr["ilosc_na_stanie"]?.ToString() + "|" + dr["poz_id_oczek"]?.ToString();
                            lista_nowych.Add(zapis);
                        }
                    }
                }
                else {
                    lista_nowych = lista_odbiorcow;
                }

                // A filter is added only when the automatyczne_wzd setting is "T" and this is a
                // correction. Only articles whose own automatyczne_wzd is 'N' then match.
                string warunekDokWz = !analizaDokSd ? "" : (korekta ? " and a.automatyczne_wzd = 'N'" : "");

                // Selects positions of 'O' documents for one article in the same branch and
                // warehouse. znacznik_sort is 0 when bit 4 of znacznik is set and 1 otherwise, so
                // flagged positions sort first.
                string sql_select_dzafek = @"select dm.dokmag_id,
													poz.poz_id,
													dm.kontr_id,
													poz.ilosc,
													poz.cena,
													poz.sztywna_cena,
													poz.nr_stawki_vat,
													poz.docelowo,
													poz.zmieniona_nazwa,
													poz.rabat_procentowy,
													dm.nr_waluty,
													pu.uwagi,
													poz.znacznik,
													a.regeneracja_id,
													poz.data_modyfikacji,
													poz.uzyt_id, 
													a.nazwa,
													poz.niezwracalny,
													case (poz.znacznik & 4) 
													when 4 then 0 else 1 end as znacznik_sort,
													poz.cena_bez_wyp,
													poz.id_powiazanej,
                                                    coalesce(poz.zmien_nazwa_modyf,'N') as zmien_nazwa_modyf
												  from dokument_mag dm, 
															pozycja poz left outer join pozycja_uwagi pu on poz.poz_id=pu.poz_id, 
															artykul a
												where dm.dokmag_id = poz.dokmag_id and poz.art_id = :aid and poz.art_id=a.art_id and dm.rodzaj = 'O'
												and dm.filia_id = :fid and DM.NR_MAGAZYNU = :nrm " + warunekDokWz;
                if (lista_odbiorcow.Count > 0) {
                    sql_select_dzafek += " and dm.kontr_skrot=:ks ";
                }
                if (powiazane) {

                    sql_select_dzafek += " and poz.poz_id = :pozIdOczek ";
                }
                else {
                    // The subquery also scans the row itself, so any waiting position that carries
                    // a poz_id_oczek is excluded. So is any waiting position that another position
                    // points at.
                    sql_select_dzafek += " and not exists (select 1 from pozycja where poz_id_oczek = poz.poz_id or poz_id_oczek = poz.poz_id_oczek)";
                }
                PgSqlCommand com = new PgSqlCommand(sql_select_dzafek, (PgSqlConnection)conn);
                // aid is declared once and set per entry. ks and pozIdOczek are added only when
                // their clause was appended to the SQL.
                com.Parameters.Add("aid", PgSqlType.Int);
                com.Parameters.AddWithValue("fid", filia_id);
                com.Parameters.AddWithValue("nrm", nr_magazynu);
                if (lista_odbiorcow.Count > 0) {
                    com.Parameters.Add("ks", PgSqlType.VarChar);
                }
                if (powiazane) {
                    com.Parameters.Add("pozIdOczek", PgSqlType.Int);
                }
                // Holds the currency of the row currently being read and forms part of the
                // grouping key below.
                int waluta = 0;
                foreach (string zapis in lista_nowych) {

                    string[] podz = zapis.Split('|');
                    int artId = 0;
                    decimal ilosc_nowa = 0;
                    string kodKontr = "";
                    int wymuszonyKod = 0;
                    int pozIdOczek = 0;
                    // Recipient entries read "art|contractor code|qty|forced code", so
                    // "15|ABC|2,5|0" gives article 15, code "ABC", 2.5 units and forced code 0.
                    // pozIdOczek stays 0 for them.
                    if (lista_odbiorcow.Count > 0) {
                        artId = Int32.Parse(podz[0]);
                        kodKontr = podz[1];
                        ilosc_nowa = decimal.Parse(podz[2].Replace(',', '.'), numberFormat);
                        com.Parameters["ks"].Value = kodKontr;
                        wymuszonyKod = Int32.Parse(podz[3]);
                    }
                    else {
                        artId = Int32.Parse(podz[0]);
                        ilosc_nowa = decimal.Parse(podz[1].Replace(',', '.'), numberFormat);
                        if (podz.Length == 3) {
                            pozIdOczek = String.IsNullOrWhiteSpace(podz[2]) ? 0 : podz[2].ToInt();
                        }
                    }
                    com.Parameters["aid"].Value = artId;
                    if (powiazane) {
                        com.Parameters["pozIdOczek"].Value = pozIdOczek;
                    }
                    DataSet ds = new DataSet();
                    new PgSqlDataAdapter(com).Fill(ds);
                    // Without recipients, rows are taken with flagged positions first and then in
                    // order of data_modyfikacji. With recipients, the empty sort keeps the order
                    // the rows were filled in.
                    string sort = "";
                    if (lista_odbiorcow.Count == 0) {
                        sort = "znacznik_sort, data_modyfikacji";
                    }

                    foreach (DataRow dr in ds.Tables[0].Select("", sort)) {

                        //Czytaj kolejne pozycje i dolicz
                        int dokmag_idPoz = dr["dokmag_id"].ToInt();
                        int poz_id = dr["poz_id"].ToInt();
                        int warNr = dr["kontr_id"].ToInt();
                        decimal ilosc = dr["ilosc"].ToDecimal();
                        decimal cena = dr["cena"].ToDecimal();
                        char czy_sztywna_cena = dr["sztywna_cena"].ToString()[0];
                        int stawkaVat = dr["nr_stawki_vat"].ToInt();
                        char docelowoWz = dr["docelowo"].ToString()[0];
                        string PozNazwa = dr["nazwa"].ToString();
                        if (!dr.IsNull("zmieniona_nazwa")) {
                            PozNazwa = dr["zmieniona_nazwa"].ToString();
                        }
                        decimal rabat_proc = dr["rabat_procentowy"].ToDecimal();
                        waluta = dr["nr_waluty"].ToInt();
                        int znacznik = dr["znacznik"].ToInt();
                        int wZP = 0;
                        if (!dr.IsNull("regeneracja_id") & moznaZapisacRegeneracjeWPozycji) {
                            wZP = dr["regeneracja_id"].ToInt();
                        }
                        long modyf = dr["data_modyfikacji"].ToDateTime().Ticks;
                        int pozUzytId = dr["uzyt_id"].ToInt();
                        decimal cena_bez_rab = 0;
                        if (!dr.IsNull("cena_bez_wyp")) {
                            cena_bez_rab = dr["cena_bez_wyp"].ToDecimal();
                        }
                        int znacznikPow = 0;
                        // Bits 4, 32 and 1024 of znacznik are turned into the 0/1 fields
                        // znacznikPow, ofProg and naPrzelad of the line.
                        if ((znacznik & 4) == 4) {
                            znacznikPow = 1;
                        }
                        int ofProg = 0;
                        if ((znacznik & 32) == 32) {
                            ofProg = 1;
                        }
                        int naPrzelad = 0;
                        if ((znacznik & 1024) == 1024) {
                            naPrzelad = 1;
                        }
                        // cenaULista is always written as 0 in the line.
                        int cenaULista = 0;
                        string niezwr = "N";
                        if (!dr.IsNull("niezwracalny")) {
                            niezwr = dr["niezwracalny"].ToString();
                        }
                        string uwagipoz = "";
                        if (!dr.IsNull("uwagi")) {
                            uwagipoz = dr["uwagi"].ToString();
                        }

                        // Holds zmien_nazwa_modyf, which is 'N' when the column is NULL, and is
                        // sent as the line's last field.
                        string pozIdOczekDan = dr["zmien_nazwa_modyf"].ToString();
                        decimal ilOczek = 0;
                        decimal iloscByla = ilosc;
                        // Once the received quantity is used up, the remaining rows for this
                        // article are left untouched. A starting quantity of 0 takes nothing at
                        // all.
                        if (ilosc_nowa == decimal.Zero) {
                            break;
                        }
                        // Each waiting position takes the smaller of its own quantity and what is
                        // left. For example, 5 received against rows of 3 and 4 gives take 3 (row
                        // deleted), then take 2 (row cut from 4 to 2), and then the loop stops.
                        if (ilosc <= ilosc_nowa) {
                            ilOczek = ilosc;
                            ilosc = decimal.Zero;
                        }
                        else {
                            ilOczek = ilosc_nowa;
                            ilosc = ilosc - ilosc_nowa;
                        }

                        ilosc_nowa -= ilOczek;
                        string idPoz = poz_id.ToString();
                        // A fully taken position passes its real poz_id because it is deleted
                        // below. A partly taken one stays with its remainder and passes "0".
                        if (ilosc > decimal.Zero) {
                            // ustalenie, ze sa do poz_id_oczek ilosci przejete do dokumentu
                            idPoz = "0";
                        }

                        // A NULL id_powiazanej is sent as -1.
                        int id_powiazanej = dr.IsNull("id_powiazanej") ? -1 : dr["id_powiazanej"].ToInt();
                        // The line has 21 '|'-separated fields in a fixed order, and
                        // RezerwujTowarNaMagazynieZOczek receives them in that order. ilOczek is
                        // the quantity taken, not the position's remaining quantity.
                        string linia = artId + "|" +
                            PozNazwa + "|" +
                            cena +
                            "|" + stawkaVat +
                            "|" + rabat_proc +
                            "|" + ilOczek +
                            "|" + czy_sztywna_cena +
                            "|" + docelowoWz +
                            "|" + wZP +
                            "|" + znacznikPow +
                            "|" + modyf +
                            "|" + pozUzytId +
                            "|" + ofProg +
                            "|" + niezwr +
                            "|" + idPoz +
                            "|" + wymuszonyKod +
                            "|" + naPrzelad +
                            "|" + cenaULista +
                            "|" + cena_bez_rab +
                            "|" + id_powiazanej +
                            "|" + pozIdOczekDan;
                        Dictionary<string, List<string>> dwzi;
                        List<string> nwzi;


                        // The first line for a contractor creates its inner dictionary, and later
                        // lines reuse it. Remarks "" with currency 1 form the key "|1".
                        if (!new_wz.ContainsKey(warNr)) {
                            dwzi = new Dictionary<string, List<string>>();
                            new_wz.Add(warNr, dwzi);
                        }
                        else {
                            dwzi = new_wz[warNr];
                        }
                        if (!dwzi.ContainsKey(uwagipoz + "|" + waluta.ToString())) {
                            nwzi = new List<string>();
                            dwzi[uwagipoz + "|" + waluta.ToString()] = nwzi;
                        }
                        else {
                            nwzi = dwzi[uwagipoz + "|" + waluta.ToString()];
                        }
                        nwzi.Add(linia);
                        // A remainder updates the waiting position, and history records
                        // "ilosc=new|old", for example "ilosc=2|4". A zero remainder deletes the
                        // position instead.
                        if (ilosc != decimal.Zero) {
                            AktualizujIloscOczek(poz_id, cena, ilosc, nr_magazynu, stawkaVat, conn);
                            if (iloscByla != ilosc) {
                                List<string> m_zmianyPoz = new List<string>();
                                m_zmianyPoz.Add("ilosc=" + ilosc.ToString() + "|" + iloscByla.ToString());
                                sv_hist.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, m_zmianyPoz);
                            }
                        }
                        else {
                            UsunPozycjeOczek(poz_id, conn);
                        }
                    }
                }
                // All taken lines from every article are reserved in one call after the loop.
                // Advance payments are updated only when that call returns document ids.
                int[] zwrocDokId = RezerwujTowarNaMagazynieZOczek(new_wz,
                                                                  nr_magazynu,
                                                                  uzyt_id,
                                                                  sposob_podsumowania,
                                                                  filia_id,
                                                                  conn);
                if (zwrocDokId.Length > 0) {
                    new SelroTro.MotoDB.Zaliczka.ZaliczkaRepository().AktualizujZaliczkiOczekujacych(zwrocDokId, conn);
                }
                return zwrocDokId;
            }
            catch (Exception ex) {
                SVLog sv_log = new SVLog();
                sv_log.ZapiszBlad("AnalizujDokumentyOczekujace", "dokmag_id = " + dokmag_id.ToString(), ex);
                throw;
            }
        }
    }
}
