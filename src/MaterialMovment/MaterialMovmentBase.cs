/*
 * Creates and maintains inter-warehouse movement documents. UtworzMMPrzygotowanie gathers order
 * lines into a draft movement for a contractor, reusing that contractor's highest-numbered draft
 * or creating one through ZapiszNowyDokumentMM. ZapiszNowyDokumentMM creates the header and
 * records the target branch and warehouse, all in its own transaction. For a non-draft it also
 * issues the stock through UtworzWZdlaMM and then builds the receiving side, either through
 * MaterialMovemenWithDeliveryCheckingMode.UtworzPwM or through the direct mode, as
 * MaterialMovmentMode.isDeliveryChecking decides. The target branch and warehouse live in
 * dok_sp_mm_docelowy: the upsert writes them and ZwrocMMFilieMagazynDocelowy reads them back.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using SelroTro.Ogolne;
using SelroTro.MotoDB.MaterialMovment.Helpers;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Cls;
using SelroTro.Ogolne.Models.Documents;
using SelroTro.MotoDB.Dtos;
using SelroTro.MotoDB.WMSSettings;

namespace SelroTro.MotoDB.MaterialMovment
{
    /// <summary>
    /// Declares no fields; every method works through a connection it is given or opens itself.
    /// </summary>
    public class MaterialMovmentBase : SVDBManager
    {
        /// <summary>
        /// Tworzy przygotowanie MM na podstawie listy zamówień do wykonania na Mocy Porozumienia Handlowego.
        /// </summary>
        /// <param name="polaczenie">Połączenie w obrębie którego ma się odbyć tworzenie przygotowania.</param>
        /// <param name="magZrodlowy">Magazyn źródłowy z którego artykuły są przesunięte w ruchu MM.</param>
        /// <param name="magDocelowy">Magazyn docelowy do którego artykuły są przesunięte w ruchu MM.</param>
        /// <param name="filiaId">Filia wystawiająca dokument MM.</param>
        /// <param name="filiaIdDocelowa">Filia docelowa dla dokumentu MM.</param>
        /// <param name="kontrId">Kontrahent na zamówieniu.</param>
        /// <param name="pozycje">Lista pozycji do przesunięcia w ruchu MM.</param>
        /// <param name="juzZarezerwowane">Określa czy artykuły z listy pozycji są już zarezerwowane.</param>
        /// <param name="login_id">Id pracownika wykonującego dane działanie.</param>
        /// <returns>True jeśli nie udało się dla wszystkich artykułów utworzyć pozycji MM. Inaczej false.</returns>
        public bool UtworzMMPrzygotowanie(PgSqlConnection polaczenie, int magZrodlowy, int magDocelowy, int filiaId,
            int filiaIdDocelowa, int kontrId, List<CLZamowienie> pozycje, bool juzZarezerwowane, int login_id)
        {
            var svdokument = new SVDokument();
            var svkw = new SVKursyWalut();
            var svpozycje = new SVPozycje();
            var sprzedaz = new SVSprzedaz();
            var dok_id = 0;

            //Sprawdzenie czy jest dokument na danego kontrahenta - dla sprawniejszej pracy na
            //zestawie filii sprzedażowo-dostawczych. Zapewnia obecność artykułu na grafiku od rana
            var nrWaluty = svkw.ZwrocWaluteDomyslna();
            // Returns the highest draft id for the contractor, or -1 if there is none.
            dok_id = ZwrocMMPrzygotowanieNaKontrahenta(polaczenie, kontrId);
            var svartykul = new SVArtykul();
            // Locking is tried only for an existing draft. A non-empty result means the lock was
            // not obtained, so the draft is dropped and a new one is made.
            if (dok_id > 0 && !string.IsNullOrWhiteSpace(svdokument.ZablokujDokumentDoEdycji(dok_id, "M", 0)))
                dok_id = -1;
            //Jeżeli nie będzie nic na niego wystawione to zrobimy nowy dokument...
            if (dok_id == -1)
            {
                // Passing w_przygotowaniu true makes the call create only the header and the
                // target record, with no issue or receipt. It commits on its own connection,
                // independently of polaczenie.
                dok_id = ZapiszNowyDokumentMM(0, kontrId, nrWaluty, 1, 0, 0, "", 'N', login_id,
                    magZrodlowy, magDocelowy, 0, true, false, 'N', "",filiaId,filiaIdDocelowa,
                    (int)CLOgolne.SposobPodsumowania, false).MaterialMovementId;
            }
 
            var brakiWStawieniu = false;
            foreach (var poz in pozycje)
            {
                //Pobierz art_id i nr_vat ze słownika artykułu...
                var r = svartykul.ZwrocArtykulPrefiksIndeks(poz.NrCyvedor, polaczenie);
                int artId = r["art_id"].ToInt();
                int nrVat = r["nr_stawki_vat"].ToInt();
                //POTRZEBUJEMY
                var potrzeba = poz.IloscZamawiana - poz.IloscZamowionaPH;
                var cenaNetto = svartykul.ZwrocCeneFifoArt(artId, magZrodlowy, polaczenie);
                if (potrzeba <= 0) continue;
                
                // The result is either text containing "BRAK" or "BLAD", or "positionId|quantity"
                // as split below.
                var wynik = svpozycje.StworzPozycjeMM(dok_id, artId, magZrodlowy, potrzeba, cenaNetto, nrVat, poz.LoginId,
                    juzZarezerwowane, polaczenie);

                // A failed line only sets the flag; the remaining lines are still processed.
                if (wynik.ContainsAny("BRAK") || wynik.ContainsAny("BLAD"))
                {
                    brakiWStawieniu = true;
                }
                else
                {
                    var wynikArr = wynik.Split('|');
                    var nrPozycji = wynikArr[0].ToInt(); //newPoz - nrPozycji dla nowo utworzonej pozycji na MM
                    var nowaIlosc = wynikArr[1].ToDecimal(); //nowastan - nowaIloscOczekujaca dla aktualnie sprawdzanego art
                    poz.PozIdMM = nrPozycji;
                    // Trace: ordered 10, PH 4, nowaIlosc 5 gives IloscDoZamowieniaMP 1 and PH 9,
                    // and the flag is set. With nowaIlosc 6 the result is 0 and the flag stays
                    // unset.
                    poz.IloscDoZamowieniaMP = poz.IloscZamawiana - (poz.IloscZamowionaPH + nowaIlosc);
                    poz.IloscOczekujacychDoZalozenia = nowaIlosc;
                    poz.IloscZamowionaPH = poz.IloscZamowionaPH + nowaIlosc;
                    if (poz.IloscDoZamowieniaMP != 0)
                    {
                        brakiWStawieniu = true;
                    }
                }
            }
            // Totals are recomputed even when no line was added. The document is then released,
            // and the method returns true if any line failed or was not fully covered.
            sprzedaz.PodsumujDokument(dok_id, false, (int)CLOgolne.SposobPodsumowania, true, 0, polaczenie);
            svdokument.ZwolnijDokumentDoEdycji(dok_id, "M", false, 0, polaczenie);
            return brakiWStawieniu;

        }

        /// <summary>
        /// Everything up to the commit is atomic. GoodsReceiptId is filled only in direct mode and
        /// stays 0 for drafts and in delivery-checking mode, where UtworzPwM's result is not kept.
        /// </summary>
        public MaterialMovementCreationInfo ZapiszNowyDokumentMM(int dokMM_id_old, int kontr_id,
            int nr_waluty, decimal kurs, decimal netto, decimal vat, string uwagi, char drukowanie_uwag,
            int uzyt_id, int nr_magazynu_zrodlo, int nr_magazynu_docel, decimal wartosc,
            bool w_przygotowaniu, bool wydrukWz, char wydanie_magazynowe, string stacja, int filia_zrodlo,
            int filia_docel,int sposob_podsumowania, bool reczny)
        {
            var invInfo = CultureInfo.InstalledUICulture.NumberFormat;
            var polishInfo = (NumberFormatInfo)invInfo.Clone();
            polishInfo.NumberDecimalSeparator = ".";
            var numerMM = "";
            var numerPwm = "";
            var numerWz = "";
            var znacznikMm = 'W';
            var dokMM_id = 0;
            var dokPwM_id = 0;
            var dokWZ_id = 0;
            var svdokument = new SVDokument();
            var svdostawa = new SVDostawa();
            var pozycje = new SVPozycje();
            var sprzedaz = new SVSprzedaz();
            using (var polaczenie = GetConnectionPostG())
            {
                var trans = polaczenie.BeginTransaction();
                try
                {
                    if (w_przygotowaniu)
                    {
                        // A draft gets the format prefix up to its first space plus "
                        // PRZYGOTOWANIE", so no sequence number is used. The format must contain a
                        // space, since IndexOf returning -1 makes Substring throw.
                        numerMM = PobierzFormatNumeru('M', filia_zrodlo, polaczenie);
                        numerMM = numerMM.Substring(0, numerMM.IndexOf(' ')) + " PRZYGOTOWANIE";
                        znacznikMm = 'Z';
                    }
                    else
                    {
                        // Only non-drafts take a real number from the sequence.
                        numerMM = PobierzNumer('M', filia_zrodlo, polaczenie);
                    }
                    dokMM_id = svdokument.UtworzNowyDokumentSp(kontr_id, numerMM, 'M', -1,
                        DateTime.Now, nr_waluty, kurs, 0, netto, vat, 0, DateTime.MinValue, 'N',
                        uwagi, drukowanie_uwag, uzyt_id, 000, znacznikMm, "", 0, -1,
                        0, "", filia_zrodlo, polaczenie);

                    // Positions of the earlier document are moved to the new header before the old
                    // header is deleted, so none is left pointing at a removed row.
                    if (dokMM_id_old != 0)
                    {
                        //Jeżeli "przyjęty" w przygotowaniu, to trzeba nadpisać powiązania na pozycjach i usunąć stary dok_sp...
                        var cmd = new PgSqlCommand("update pozycja set doksp_id=:dsnew where doksp_id=:dsold", polaczenie);
                        cmd.Parameters.AddWithValue("dsnew", dokMM_id);
                        cmd.Parameters.AddWithValue("dsold", dokMM_id_old);
                        cmd.ExecuteNonQuery();
                        cmd = new PgSqlCommand("delete from dokument_sp where doksp_id=" + dokMM_id_old.ToString(), polaczenie);
                        cmd.ExecuteNonQuery();
                    }
                    // An upsert, so saving again replaces the earlier target branch and warehouse.
                    ZapiszFilieMagazynDocelowy(polaczenie, dokMM_id, filia_docel, nr_magazynu_docel);

                    // Read once and used both for choosing the receiving path and for the check
                    // after commit, which also runs for drafts.
                    var madc = MaterialMovmentMode.isDeliveryChecking();

                    if (!w_przygotowaniu)
                    {
                        // The issue document comes first because both receiving paths need
                        // dokWZ_id.
                        numerWz = UtworzWZdlaMM(dokMM_id, numerMM, uzyt_id, uwagi, drukowanie_uwag, kurs,
                            kontr_id, netto, vat, nr_waluty, nr_magazynu_zrodlo, wydrukWz, stacja,
                            sposob_podsumowania,filia_zrodlo,wydanie_magazynowe,
                            out dokWZ_id, polaczenie);
                        // In checking mode the receipt is built from the issue positions. Then
                        // ZdejmijPozycjeZeStanuIZapiszDostawe is run on the movement.
                        if (madc)
                        {
                            string nrPwM;
                     
                            //nastąpi gdy istnieje konieczność kontroli dostaw
                            new MaterialMovemenWithDeliveryCheckingMode().UtworzPwM(uzyt_id, nr_magazynu_docel, filia_docel, polaczenie,
                                kontr_id, dokWZ_id, numerMM, nr_waluty, dokMM_id, sposob_podsumowania, out nrPwM);
                            numerPwm = nrPwM;
                            
                            //normalny przebieg MM (dostawa->fifo->MM)
                            sprzedaz.ZdejmijPozycjeZeStanuIZapiszDostawe(dokMM_id, true, uzyt_id, polaczenie);
                        }
                        else
                        {
                            // Direct mode creates the receipt at once and returns its id through
                            // dokPwM_id.
                            numerPwm = new MaterialMovementDirectMode().UtworzPzM(dokMM_id, dokWZ_id,
                                numerMM, uzyt_id, uwagi, drukowanie_uwag, kurs, kontr_id, netto, vat, nr_waluty,
                                nr_magazynu_docel, filia_docel, stacja,
                                sposob_podsumowania, out dokPwM_id, polaczenie);
                        }
                        // Stores both numbers joined by a hyphen, so issue "A" and receipt "B"
                        // give "A-B". znacznik is 8192 for a manual movement and 0 otherwise.
                        var cmp = new PgSqlCommand(@"update dokument_sp set nr_dok_powiazanego = :nrpow, znacznik=:znacznik where doksp_id = :did", polaczenie);
                        cmp.Parameters.AddWithValue("nrpow", numerWz + "-" + numerPwm);
                        cmp.Parameters.AddWithValue("did", dokMM_id);
                        if (reczny)
                        {
                            cmp.Parameters.AddWithValue("znacznik", 8192);
                        }
                        else
                        {
                            cmp.Parameters.AddWithValue("znacznik", PgSqlType.Int);
                            cmp.Parameters["znacznik"].Value = 0;
                        }

                        cmp.ExecuteNonQuery();

                        // The issue document is summarised before the movement.
                        sprzedaz.PodsumujDokument(dokWZ_id, true, sposob_podsumowania, uzyt_id, polaczenie);
                        sprzedaz.PodsumujDokument(dokMM_id, false, sposob_podsumowania, uzyt_id, polaczenie);
                    }
                    trans.Commit();
                    // Runs after the commit, on the same connection, outside the transaction.
                    if (madc)
                    {
                        //sprawdzenie czy jest odpowiednie przypisanie zrodla
                        pozycje.SprawdzPrzypisanieZrodla(dokMM_id, polaczenie);
                    }
                    return new MaterialMovementCreationInfo()
                    {
                        MaterialMovementId = dokMM_id,
                        GoodsReceiptId = dokPwM_id,
                        DeliveryNoteId = dokWZ_id
                    };
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    var log = new SVLog();
                    log.ZapiszBlad("ZapiszNowyDokumentMM","",ex);
                    throw;
                }

            }
        }

        /// <summary>
        /// Uses the caller's connection and transaction and returns the issue number, passing out
        /// the new document id through dokmag_id.
        /// </summary>
        internal string UtworzWZdlaMM(int dokMM_id, string numerMM, int uzyt_id, string uwagi, char drukowanie_uwag,
            decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty, int nr_magazynu, 
            bool wydrukWz, string stacja, int sposob_podsumowania, int filia_id, char wydanie_magazynowe, out int dokmag_id,
            PgSqlConnection conn)
        {
            // Selects every position of the movement, while the link step further down updates
            // only those with zrodlo 'W'.
            var cmdSqlPoz = "select * from pozycja where doksp_id = " + dokMM_id.ToString();
            var a = PobierzNumer('W',filia_id, conn);

            dokmag_id = new SVDokument().UtworzNowyDokumentMag('W', 'W', a, uwagi, drukowanie_uwag,
                uzyt_id, kurs, kontr_id, netto, vat, nr_waluty, nr_magazynu, numerMM, 000, "", 'A', 'T', 0,
                filia_id, "", ZnacznikDokMag.BRAK, wydanie_magazynowe, conn);

            var ds = new DataSet();
            (new PgSqlDataAdapter(cmdSqlPoz, conn)).Fill(ds);

            // Moves each position's quantity from reserved to issued. A position of 3 lowers
            // stan_rezerwacji by 3 and raises stan_wz by 3 for its article in nr_magazynu.
            var cmdUMagNaArt = new PgSqlCommand("update magazyn set stan_rezerwacji = stan_rezerwacji - :ilosc, " +
                                       "stan_wz = stan_wz + :ilosc " +
                                       "where art_id = :aid and nr_magazynu = :nrm", conn);
            cmdUMagNaArt.Parameters.AddWithValue("aid", PgSqlType.Int);
            cmdUMagNaArt.Parameters.Add("ilosc", PgSqlType.Double);
            cmdUMagNaArt.Parameters.AddWithValue("nrm", nr_magazynu);

            foreach (DataRow r in ds.Tables[0].Rows)
            {
                cmdUMagNaArt.Parameters["aid"].Value = int.Parse(r["art_id"].ToString());
                cmdUMagNaArt.Parameters["ilosc"].Value = decimal.Parse(r["ilosc"].ToString());

                cmdUMagNaArt.ExecuteNonQuery();
            }
           
            var cmdUPoz = new PgSqlCommand("update pozycja set dokmag_id = :dmid where doksp_id = :dsid and zrodlo = 'W'", conn);
            cmdUPoz.Parameters.AddWithValue("dmid", dokmag_id);
            cmdUPoz.Parameters.AddWithValue("dsid", dokMM_id);
            cmdUPoz.ExecuteNonQuery();
            var sprzedaz = new SVSprzedaz();
            sprzedaz.PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, conn);

            var svpozycje = new SVPozycje();
            // Runs after the positions are linked and summarised, so the analysis sees the
            // finished document.
            svpozycje.AnalizujPodpieciePozycji(dokmag_id, 0, conn);

            var formularzWz = "";
            // Passes form "Z" only when printing is requested; otherwise the form is empty.
            if (wydrukWz) 
                formularzWz = "Z";

            new SVDokument().ZmienStanWydrukuDok(dokmag_id, true, true, uzyt_id, stacja, formularzWz, "B",filia_id, conn);

            // A warehouse release document is created only when printing is requested, the branch
            // has warehouse handling, and wydanie_magazynowe is 'T'.
            if (wydrukWz)
            {
                var svwmsbs = new WMSBranchSettings();
                if (svwmsbs.CzyObslugaMagazynowa(filia_id) && wydanie_magazynowe == 'T')
                {
                    var svMag = new SVMagazyn();
                    svMag.UtworzDokumentDoWydania(dokmag_id, 1, conn);
                }
            }
            return a;
        }

        /// <summary>
        /// max yields one row with null when no draft exists, so the IsDBNull branch is the usual
        /// way -1 is returned.
        /// </summary>
        private int ZwrocMMPrzygotowanieNaKontrahenta(PgSqlConnection polaczenie, int kontrId)
        {
            using (var command = new PgSqlCommand($"SELECT max(doksp_id) from dokument_sp where rodzaj = 'M' and kontr_id = :kontrId and status = 'Z'", polaczenie))
            {

                command.Parameters.Add("kontrId", kontrId);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.IsDBNull(0) ? -1 : reader.GetInt(0);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// ON CONFLICT on doksp_id keeps one row per document; a repeat call overwrites its branch
        /// and warehouse.
        /// </summary>
        internal void ZapiszFilieMagazynDocelowy(PgSqlConnection polaczenie, int dokspId, int filiaId, int nrMagazynu)
        {
            const string query = @"insert into dok_sp_mm_docelowy (doksp_id, filia_id, nr_magazynu )
						values(:dokspId, :filiaId, :nrMagazynu) 
					ON CONFLICT (doksp_id) DO UPDATE SET
						filia_id = EXCLUDED.filia_id , 
						nr_magazynu = EXCLUDED.nr_magazynu";
            using (var cmd = new PgSqlCommand(query, polaczenie))
            {
                cmd.Parameters.Add("dokspId", dokspId);
                cmd.Parameters.Add("filiaId", filiaId);
                cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Usuwa wskazany dokument MM
        /// </summary>
        /// <param name="DokMM_id">Id dokumentu ktory ma zostac usunięty</param>
        /// <param name="uzyt_id">Id uzytkownika usuwającego dokument</param>
        public void UsunDokumentMM(int DokMM_id, int uzyt_id)
        {
            var svdokument = new SVDokument();
            svdokument.SkasujDokument(DokMM_id, false, true, false, uzyt_id, GetConnectionPostG());
        }

        /// <summary>
        /// Zapisuje filię oraz magazyn docelowy dla dokumentu MM.
        /// </summary>
        /// <param name="dokspId">Identyfikator dokumentu MM.</param>
        /// <param name="filiaId">Filia docelowa dokumentu MM w ruchu między sprzedażą.</param>
        /// <param name="nrMagazynu">Magazyn docelowy dokumentu MM.</param>
        public void ZapiszFilieMagazynDocelowy(int dokspId, int filiaId, int nrMagazynu)
        {
            // Opens its own connection, so this write is not part of any caller's transaction.
            using (var polaczenie = GetConnectionPostG())
            {
                ZapiszFilieMagazynDocelowy(polaczenie, dokspId, filiaId, nrMagazynu);
            }
        }

        /// <summary>
        /// Zwraca dane o filii i magazynie docelowym.
        /// </summary>
        /// <param name="dokspId">Identyfikator dokumentu MM.</param>
        public MMFiliaMagazynDocelowyDto ZwrocMMFilieMagazynDocelowy(int dokspId)
        {
            // Returns null when the document has no target record; ZwrocMagazynDocelowy maps that
            // to 0.
            using (var polaczenie = GetConnectionPostG())
            using (var cmd = new PgSqlCommand("SELECT filia_id,nr_magazynu from dok_sp_mm_docelowy where doksp_id = :dokspId", polaczenie))
            {
                cmd.Parameters.Add("dokspId", dokspId);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new MMFiliaMagazynDocelowyDto { FiliaId = reader.GetInt(0), NrMagazynu = reader.GetInt(1) };
                    }
                }

                return null;
            }
        }
    }
}
