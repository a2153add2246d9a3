/*
 * Supports a scan-and-invoice workflow over PostgreSQL tables in the mbiz schema. It lists
 * issue-document (rodzaj 'W') items that still need scanning or already have mupa_skan rows,
 * records a scan by spreading the scanned quantity over an article's open items, and invoices a
 * customer's scanned items. Most queries share the data_graniczna cutoff, so only documents issued
 * after it are considered. Invoicing runs the scan table updates, item splitting, sales-document
 * helpers and an HTTP status call inside one transaction. The remaining methods create customers
 * and their addresses and link addresses to baskets (dokument_mag_koszyk); a public method opens
 * its own connection unless one is passed in.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using SelroTro.Ogolne;
using Dapper;
using System.Net;
using System.Text;
using System.IO;
using SelroTro.MotoCls;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Holds no state except the cutoff date below; each method works only on the connection it
    /// opens or is given.
    /// </summary>
    public class SVPartsMarket: SVDBManager
    {
        /// <summary>
        /// Cutoff shared by the listing, scanning and invoicing queries: only documents with
        /// data_wystawienia strictly later than this value take part.
        /// </summary>
        private DateTime data_graniczna = new DateTime(2014, 11, 26);

        /// <summary>
        /// Returns issue-document items that are tied to a basket, have no sales document yet
        /// (doksp_id null) and are not of article kind 'U', with ilosc reduced to what is still
        /// left to scan. skan_id is always 0 here.
        /// </summary>
        public DataTable ZaladujPozycjeDoSkanowaniaMuPa()
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                // Pobranie dokumentów, z których powstało zamówienie, ale nie dodano do MuPa
                PgSqlCommand polecenie = new PgSqlCommand(@" 
select p.poz_id, a.prefiks, a.indeks, a.nazwa, p.ilosc, d.numer, d.data_wystawienia, p.art_id, 0 as skan_id, d.kontr_skrot, dmk.guid, a.rodzaj as rodzaj_art
							from 
							mbiz.dokument_mag d,
							mbiz.dokument_mag_koszyk dmk, 
							mbiz.pozycja p, 
							mbiz.artykul a 
							where d.dokmag_id=p.dokmag_id and 
									d.rodzaj='W' and
									a.rodzaj <> 'U' and
									d.dokmag_id=dmk.dokmag_wz_id and
									p.art_id=a.art_id and 
									d.data_wystawienia> :data and 
									p.doksp_id is null", polaczenie);

                // The same cutoff parameter is bound in every query that filters on
                // data_wystawienia, so all lists in this class agree on which documents count.
                polecenie.Parameters.Add(":data", this.data_graniczna);

                DataSet ds = new DataSet();
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(polecenie);
                adapter.Fill(ds);

                // Run once per row on the same open connection. It sums all scans already recorded
                // for that item, and gives no value when there are none.
                PgSqlCommand pIle = new PgSqlCommand("select sum(ilosc) from mupa_skan where poz_id=:pozid", polaczenie);
                pIle.Parameters.Add(":pozid", PgSqlType.Int);

                foreach (DataRow wiersz in ds.Tables[0].Rows)
                {
                    pIle.Parameters[":pozid"].Value = wiersz["poz_id"];
                    object ilo = pIle.ExecuteScalar();
                    // Starts at zero so that an item with no scans keeps its full quantity.
                    decimal ilosc_dodana=0;
                    if (ilo.IsNotEmpty())
                    {
                        ilosc_dodana = ilo.ToDecimal();
                    }

                    decimal ilosc = wiersz["ilosc"].ToDecimal();
                    // Example: ordered 5, scanned 2 gives a row showing 3. If more was scanned
                    // than ordered, neither branch runs and the row keeps its full quantity.
                    if (ilosc > ilosc_dodana)
                    {
                        wiersz["ilosc"] = (ilosc - ilosc_dodana);
                    }
                    if (ilosc == ilosc_dodana)
                    {
                        // Fill leaves rows Unchanged, so Delete only marks the row as Deleted and
                        // the foreach is not disturbed; the row is dropped later by AcceptChanges.
                        wiersz.Delete();
                    }
                }

                // Removes the rows marked Deleted and commits the quantity edits, so callers get
                // only items still to scan and no pending row states.
                ds.AcceptChanges();

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Companion list to the one above: one row per mupa_skan record, carrying the scanned
        /// quantity and its skan_id, which UsunSkanMuPa takes to delete that scan. No article-kind
        /// filter is applied here.
        /// </summary>
        public DataTable ZaladujPozycjeZeskanowaneMuPa()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Pobranie dokumentów, z których powstało zamówienie, już dodanych do MuPa
                PgSqlCommand polecenie = new PgSqlCommand(@" 
select p.poz_id, a.prefiks, a.indeks, a.nazwa, ms.ilosc, d.numer, d.data_wystawienia, p.art_id, ms.skan_id, dmk.guid, d.kontr_skrot
							from 
							mbiz.dokument_mag d,
							mbiz.dokument_mag_koszyk dmk, 
							mbiz.pozycja p, 
							mbiz.artykul a,
							mbiz.mupa_skan ms 
							where d.dokmag_id=p.dokmag_id and 
									p.poz_id=ms.poz_id and
									d.dokmag_id=dmk.dokmag_wz_id and
									d.rodzaj='W' and
									p.art_id=a.art_id and 
									d.data_wystawienia> :data and 
									p.doksp_id is null", polaczenie);

                polecenie.Parameters.Add(":data", this.data_graniczna);

                DataSet ds = new DataSet();
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(polecenie);
                adapter.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Records a scan of an article, identified either by art_id or, when art_id is 0, by the
        /// scanned code. It returns "0" when the code is not recognised, "BLAD" after a logged
        /// error, and otherwise "art_id|quantity not placed". lista_kontr gets one
        /// "kontr_skrot|quantity" entry per item that received part of the scan, and stays null
        /// unless the call succeeds.
        /// </summary>
        public string ZapiszArtykulSkanMuPa(string kod, int art_id, int ilosc, int uzyt_id, out string[] lista_kontr)
        {
            lista_kontr = null;
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                string art_prefiks_indeks = "";
                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    // Only an art_id of 0 triggers the code lookup; a non-zero art_id skips it and
                    // loads the article row directly.
                    if (art_id == 0)
                    {
                        SVMagazyn mag = new SVMagazyn();
                        art_prefiks_indeks = mag.WeryfikujKodArtykulu(kod, polaczenie);
                        // A bare "|" from the lookup is treated as an unknown code, and the method
                        // returns "0" before anything is written.
                        if (art_prefiks_indeks == "|")
                        {
                            return "0";
                        }
                    }

                    SVArtykul svart = new SVArtykul();
                    DataRow art_row = null;

                    if (art_id == 0)
                    {
                        // The lookup result is stripped of "|" characters before it is used as the
                        // prefix-and-index key.
                        art_row = svart.ZaladujArtykulPrefiksIndeks(art_prefiks_indeks.Replace("|", ""), polaczenie);
                    }
                    else
                    {
                        art_row = svart.ZaladujArtykulArtId(art_id, polaczenie);
                    }

                    // Wpisanie artykułu do skanu MuPa
                    PgSqlCommand polecenie = new PgSqlCommand("insert into mbiz.mupa_skan(POZ_ID, ILOSC, UZYT_ID, DATA_SKAN) values ( :POZID, :ILOSC, :UZYTID, localtimestamp)", polaczenie);
                    // The insert stamps the current time and leaves skan_id for the database to fill.
                    polecenie.Parameters.Add(":pozid", PgSqlType.Int);
                    polecenie.Parameters.Add(":ilosc", PgSqlType.Numeric);
                    // The user id is bound once. Item id and quantity are set again for each
                    // insert in the loop below.
                    polecenie.Parameters.Add(":uzytid", uzyt_id);

                    // Open items for the article with the quantity scanned so far (items not scanned yet too).
                    PgSqlCommand pPoz = new PgSqlCommand(@"select p.poz_id, d.kontr_skrot, p.ilosc, sum(coalesce(ms.ilosc, 0)) as ilosc_zeskan
								from mbiz.dokument_mag d ,mbiz.pozycja p 
								 LEFT JOIN mbiz.mupa_skan ms ON p.poz_id= ms.poz_id  
								 WHERE
										d.dokmag_id=p.dokmag_id and 
										d.rodzaj='W' and 
										p.doksp_id is null and 
										p.art_id=:artid and
										d.data_wystawienia > :data
									group by p.poz_id, d.kontr_skrot, p.ilosc
									having p.ilosc - sum(coalesce(ms.ilosc,0)) > 0									", polaczenie);

                    // Only items that still have a positive quantity left to scan are returned.
                    // They come in whatever order the query yields, since it has no ORDER BY.
                    pPoz.Parameters.Add(":data", this.data_graniczna);
                    pPoz.Parameters.Add(":artid", art_row["art_id"]);

                    DataSet ds = new DataSet();
                    PgSqlDataAdapter adapter = new PgSqlDataAdapter(pPoz);
                    adapter.Fill(ds);

                    // Running amount of the scan that is not yet assigned. It drops as each item
                    // is filled and is returned to the caller.
                    decimal iloscToAdd = ilosc;
                    List<string> lista = new List<string>();
                    foreach (DataRow wiersz in ds.Tables[0].Rows)
                    {
                        decimal ilosc_poz = wiersz["ilosc"].ToDecimal();
                        decimal ilosc_zeskan = wiersz["ilosc_zeskan"].ToDecimal();

                        // Example: scanning 5 against item A (ordered 3, scanned 1) and item B
                        // (ordered 4, scanned 0). A takes 2, leaving 3. B has room for 4, so it
                        // takes all 3 and the loop stops with 0 left. When the amount exactly
                        // fills an item, the else branch handles it.
                        if (ilosc_zeskan + iloscToAdd > ilosc_poz)
                        {
                            // więcej niż do przeskanowania
                            // wpisać rekord o ilości pozostałego do skanowania
                            // zmniejszyć ilositoAdd o pozostałe do skanowania
                            // kontynuować

                            polecenie.Parameters[":pozid"].Value = wiersz["poz_id"];
                            polecenie.Parameters[":ilosc"].Value = (ilosc_poz - ilosc_zeskan);
                            polecenie.ExecuteNonQuery();

                            lista.Add(wiersz["kontr_skrot"].ToString() + "|"+ (ilosc_poz - ilosc_zeskan).ToString());

                            // The item was topped up to its ordered quantity, so only its
                            // remaining room is subtracted and the next item gets the rest.
                            iloscToAdd = (iloscToAdd - (ilosc_poz - ilosc_zeskan));
                        }
                        else
                        {
                            // mniej niż do przeskanowania
                            // wpisać rekord o ilościToAdd
                            // zakończyć

                            polecenie.Parameters[":pozid"].Value = wiersz["poz_id"];
                            polecenie.Parameters[":ilosc"].Value = iloscToAdd;
                            polecenie.ExecuteNonQuery();

                            lista.Add(wiersz["kontr_skrot"].ToString() + "|" + iloscToAdd.ToString());

                            // Everything left fitted into this item, so the remainder is zero and
                            // no further items are touched.
                            iloscToAdd=0.0M;
                            break;
                        }
                    }

                    // The scan rows become visible only after this commit. If the open items
                    // cannot absorb the whole scan, the leftover stays in iloscToAdd and is
                    // reported in the return value.
                    transaction.Commit();
                    lista_kontr = lista.ToArray();
                    // Result format is art_id, a "|" separator, then the unassigned quantity, for
                    // example "123|0" when the scan was fully placed.
                    return art_row["art_id"]+"|"+ iloscToAdd;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszArtykulSkanMuPa", "", ex);

                    return "BLAD";
                }
            }
        }

        /// <summary>
        /// Per customer, returns the total quantity of article kinds 'T' and 'R' on open issue
        /// documents after the cutoff (wszystkie), together with how much of it has been scanned
        /// (zeskanowane).
        /// </summary>
        public DataTable ZaladujKlientowMuPa()
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                // zeskanowane is selected as a constant 0 so that the column exists; it is filled
                // for each customer by the second query below.
                PgSqlCommand polecenie = new PgSqlCommand(@"select d.kontr_id, d.kontr_skrot, 0 as zeskanowane, sum(p.ilosc) as wszystkie 
									from mbiz.dokument_mag d, mbiz.pozycja p, mbiz.artykul a 
								where d.dokmag_id=p.dokmag_id	and
									a.art_id=p.art_id and
									d.rodzaj='W' and 
									a.rodzaj in ('T','R') and
									p.doksp_id is null and 
									d.data_wystawienia > :data
							group by d.kontr_id, d.kontr_skrot", polaczenie);

                polecenie.Parameters.Add(":data", this.data_graniczna);

                DataSet ds = new DataSet();
                PgSqlDataAdapter adapter = new PgSqlDataAdapter(polecenie);
                adapter.Fill(ds);

                // The second query repeats the first query's filters and adds the join to
                // mupa_skan, so both totals cover the same items.
                polecenie = new PgSqlCommand(@"select sum(mp.ilosc) as zeskanowane 
							from mbiz.dokument_mag d, mbiz.pozycja p, mbiz.mupa_skan mp, mbiz.artykul a 
							where d.dokmag_id=p.dokmag_id and
									p.art_id=a.art_id and
									d.rodzaj='W' and 
									a.rodzaj in ('T','R') and
									mp.poz_id=p.poz_id and
									p.doksp_id is null and 
									d.data_wystawienia > :data and
									d.kontr_id=:kontrid", polaczenie);
                polecenie.Parameters.Add(":data", this.data_graniczna);
                polecenie.Parameters.Add(":kontrid", PgSqlType.Int);

                foreach (DataRow wiersz in ds.Tables[0].Rows)
                {
                    polecenie.Parameters[":kontrid"].Value = wiersz["kontr_id"];
                    object obj = polecenie.ExecuteScalar();
                    // A customer with no scans gets no sum back and keeps the initial 0.
                    if (obj.IsNotEmpty())
                    {
                        wiersz["zeskanowane"] = obj.ToInt();
                    }
                }

                // Accepts the zeskanowane edits so that the returned table carries no pending
                // changes.
                ds.AcceptChanges();

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Deletes a single scan row by its id. It returns true after commit, also when no row
        /// matched, and returns false after a rollback and a logged error.
        /// </summary>
        public bool UsunSkanMuPa(int skan_id)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    PgSqlCommand polecenie = new PgSqlCommand("delete from mbiz.mupa_skan where skan_id=" + skan_id.ToString(), polaczenie);
                    polecenie.ExecuteNonQuery();

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunSkanMuPa", "skan_id=" + skan_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// tworzy fakturę dla danego kontrahenta dla pozycji już obecnych w zeskanowanych magach
        /// <param name="kontr_id">identyfikator kontrahenta</param>
        /// <param name="uzyt_id">identyfikator użytkownika</param> 
        /// <returns></returns>
        public bool ZafakturujZeskanowaneMuPa(int kontr_id, int uzyt_id, int sposob_podsumowania, int filia_id)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                SVLog log = new SVLog();
                bool zablokowany = false;
                try
                {
                    SVDokument svDokument = new SVDokument();
                    SVKontrahent svKontrahent = new SVKontrahent();
                    SVCeny svCeny = new SVCeny();
                    SVPozycje svPozycje = new SVPozycje();
                    SVDostawa svDostawa = new SVDostawa();
                    SVSprzedaz svSprzedaz = new SVSprzedaz();

                    // Dodaj do skanu wszystkie pozycje nie dodane
                    PgSqlCommand polecenie = new PgSqlCommand(@"insert into mbiz.mupa_skan (skan_id, poz_id, ilosc, uzyt_id, data_skan)
											select nextval('mbiz.seq_mupa_skan'), p.poz_id, p.ilosc, " + uzyt_id.ToString() + @", localtimestamp 
												from mbiz.dokument_mag dm, mbiz.pozycja p, mbiz.dokument_mag_koszyk dmk 
												where dm.dokmag_id=p.dokmag_id and p.poz_id_org is null and p.doksp_id is null and dm.rodzaj='W' and dm.dokmag_id=dmk.dokmag_wz_id and dm.kontr_id=" + kontr_id.ToString() +
                            " and not exists (select * from mbiz.mupa_skan where poz_id=p.poz_id)", polaczenie);
                    // Runs first, inside the transaction, so the selection below already sees
                    // these generated rows. There is no date cutoff here, and only items without
                    // poz_id_org are covered.
                    polecenie.ExecuteNonQuery();

                    // Selects scanned items per basket guid with their ordered and scanned totals.
                    // A basket is skipped entirely if any of its items still has no scan row.
                    PgSqlCommand pPoz = new PgSqlCommand(@"select dmk.guid, p.poz_id, p.ilosc, sum(mp.ilosc) as zeskanowane 
										from mbiz.dokument_mag d, mbiz.pozycja p, mbiz.mupa_skan mp, mbiz.dokument_mag_koszyk dmk 
										where d.dokmag_id=p.dokmag_id and
												d.rodzaj='W' and 
												mp.poz_id=p.poz_id and
												p.doksp_id is null and 
												d.data_wystawienia > :data and
												d.kontr_id=:kontrid and
												d.dokmag_id=dmk.dokmag_wz_id" + @"
												and not exists (select * from mbiz.pozycja pp, mbiz.dokument_mag_koszyk dmkk 
                                      where pp.dokmag_id=dmkk.dokmag_wz_id and dmkk.guid=dmk.guid 
                                            and not exists (select * from mbiz.mupa_skan where poz_id=pp.poz_id))
										group by dmk.guid, p.poz_id, p.ilosc", polaczenie);

                    pPoz.Parameters.Add(":data", this.data_graniczna);
                    pPoz.Parameters.Add(":kontrid", kontr_id);

                    DataSet dsPoz = new DataSet();
                    new PgSqlDataAdapter(pPoz).Fill(dsPoz);

                    // Dane wspólne dla wszystkich dokumentów
                    PgSqlCommand pNakl = new PgSqlCommand(@"select p.cena, sv.procent_vat, p.rabat_procentowy, p.zmieniona_nazwa, p.docelowo, p.sztywna_cena, p.dokmag_id
				from mbiz.pozycja p, mbiz.s_stawka_vat sv where p.nr_stawki_vat=sv.nr_stawki_vat and p.poz_id=:pozid", polaczenie);
                    pNakl.Parameters.Add(":pozid", PgSqlType.Int);

                    // Finds the newest invoice draft for the customer that is in status 'Z' and
                    // not being edited (edycja_id null), so that new items are added to it rather
                    // than to a new document.
                    PgSqlCommand doksp_sel = new PgSqlCommand("select doksp_id from mbiz.dokument_sp where rodzaj='F' and status='Z' and edycja_id is null and kontr_id=:kid order by doksp_id desc", polaczenie);
                    doksp_sel.Parameters.Add(":kid", PgSqlType.Int);

                    // ladowanie z bazy domyslnych ustawien do odpowiedniej sprzedazy

                    svCeny.ZwrocKursyExportoweDlaWalutySl(polaczenie);
                    DataTable adnotacje = svDokument.ZaladujAdnotacje(true);

                    string[] kursy = svCeny.ZwrocKursyNBPDlaWaluty(System.DateTime.Now);
                    // Maps currency number to its rate. The last entry processed decides
                    // liczba_miejsc_po_przecinku, which later sets the decimal places of a new
                    // document.
                    Dictionary<int, decimal> dictKursNBP = new Dictionary<int, decimal>();
                    int liczba_miejsc_po_przecinku = 0;
                    foreach (string kurs in kursy)
                    {
                        string[] k = kurs.Split('|');
                        // Each rate string is "currency|rate|decimal places". A decimal comma is
                        // changed to a dot before parsing with nfi.
                        dictKursNBP[Convert.ToInt32(k[0])] = Convert.ToDecimal(k[1].Replace(',', '.'), nfi);
                        liczba_miejsc_po_przecinku = Convert.ToInt32(k[2]);
                    }

                    // Dodaj dokumenty i dodaj pozycje
                    // Pozycje dzielone na zamówione
                    PgSqlDataReader reader = new PgSqlCommand("select k.*, nr_waluty as waluta from mbiz.kontrahent k where kontr_id=" + kontr_id.ToString(), polaczenie).ExecuteReader();
                    // The customer row has to be read before UtworzObjKontrahent builds the object
                    // from the reader. The reader is closed right after, because the connection is
                    // used for more commands.
                    reader.Read();

                    CLKontrahent kontrahent = null;
                    kontrahent = svKontrahent.UtworzObjKontrahent(reader, polaczenie);
                    reader.Close();
                    // The customer is locked for editing while invoicing. The lock is taken on its own
                    // connection, so a rollback does not undo it; only a lock taken here is released,
                    // on success and on failure.
                    zablokowany = svSprzedaz.ZablokujKontrahentaDoEdycji(kontr_id, uzyt_id) == "";

                    int doksp_id = 0;
                    doksp_sel.Parameters[":kid"].Value = kontr_id;
                    object doksp_obj = doksp_sel.ExecuteScalar();
                    // A null or empty result means no open draft exists, and doksp_id stays 0.
                    if (doksp_obj != null && doksp_obj.ToString() != "")
                    {
                        doksp_id = int.Parse(doksp_obj.ToString());
                    }

                    if (doksp_id == 0)
                    {
                        // A customer whose currency has no entry in dictKursNBP throws
                        // KeyNotFoundException here, which rolls everything back.
                        doksp_id = svSprzedaz.UtworzDokumentSpPrzygotowanie('F', kontr_id, kontrahent.nr_waluty, dictKursNBP[kontrahent.nr_waluty],
                            kontrahent.nr_waluty == 2 ? 0 : liczba_miejsc_po_przecinku,// jeżeli waluta jest złotem ustawiamy 0 jako liczbę miejsc po przecinku
                            kontrahent.skonto,
                            kontrahent.nr_sposobu_platnosci,
                            kontrahent.termin_platnosci,
                            'N',
                            "", // nrZamowienia
                            kontrahent.drukowanie_uwag,
                            uzyt_id, kontrahent.nr_faktora, -1, "", System.DateTime.Now, 1, -1, 1, polaczenie, null);

                        // dodać adnotacje do faktur domyślne
                        DataRow[] adnots = null;
                        List<int> adn_add = new List<int>();
                        // Customers with rodzaj_kraj "K" get the annotations marked as default for
                        // invoices; all others get the ones marked as default for export invoices.
                        if (kontrahent.rodzaj_kraj == "K")
                        {
                            adnots = adnotacje.Select("domyslnie_do_faktury='T'");
                        }
                        else
                        {
                            adnots = adnotacje.Select("domyslnie_do_eksportowej='T'");
                        }

                        foreach (DataRow r in adnots)
                        {
                            adn_add.Add(Convert.ToInt32(r["adn_id"]));
                        }

                        // Annotations are attached only when the document is created here; an
                        // existing draft keeps the annotations it already has.
                        svDokument.ZapiszAdnotacjeDokumentu(doksp_id, true, adn_add.ToArray());
                    }


                    // Dodanie pozycji
                    List<int> poz_ids = new List<int>();
                    List<int> filie_ids=new List<int>();

                    //Polecenie do przypisania do pozycji wydania (nowa pozcyjka) jako skaniętych w pozycji zamówienia wszystkich ze skanu 
                    PgSqlCommand p_UpdateSkanWydania = new PgSqlCommand("update mbiz.mupa_skan set poz_id=:pozidnew where poz_id=:pozidold", polaczenie);
                    p_UpdateSkanWydania.Parameters.Add(":pozidold", PgSqlType.Int);
                    p_UpdateSkanWydania.Parameters.Add(":pozidnew", PgSqlType.Int);

                    // Collects each basket guid once, so the status call below runs only once per
                    // basket even when a basket has several items.
                    HashSet<string> guids = new HashSet<string>();
                    foreach (DataRow poz in dsPoz.Tables[0].Rows)
                    {
                        int id_poz = poz["poz_id"].ToInt();
                        int id_poz_dzielonej = id_poz;
                        guids.Add(poz["guid"].ToString());
                        // dane ze zwrotu ceny z bazy
                        pNakl.Parameters[":pozid"].Value = id_poz;
                        DbDataReader poz_reader = pNakl.ExecuteReader();
                        poz_reader.Read();
                        // Reads price, VAT percent, discount, renamed name, target and fixed-price
                        // flags, and dokmag_id from the item, in the order of the pNakl select
                        // list.
                        decimal cena = poz_reader.GetDecimal(0);
                        int stawkavat = (int)poz_reader.GetDecimal(1);
                        decimal rabat = poz_reader.GetDecimal(2);
                        string zmienionaNazwa = poz_reader.GetString(3);
                        string docelowo = poz_reader.GetString(4);
                        string sztywnaCena = poz_reader.GetString(5);
                        int id_magazyn = (int)poz_reader.GetDecimal(6);
                        poz_reader.Close();

                        // Example: ordered 5, scanned 3. The item is split so that 3 go onto the
                        // invoice under the new id, and the scans are moved to that id. When the
                        // two are equal, the original item is used as it is.
                        if (poz["ilosc"].ToInt() != poz["zeskanowane"].ToInt())
                        {
                            // rozbicie na przeskanowane i nie
                            if (!svPozycje.RozdzielPozycje(id_poz, poz["ilosc"].ToInt(), poz["zeskanowane"].ToInt(), cena, stawkavat, rabat, zmienionaNazwa, sztywnaCena[0], docelowo[0], sposob_podsumowania, uzyt_id, filia_id, polaczenie, out id_poz_dzielonej))
                            {
                                throw new Exception("Błąd przy rodzielaniu pozycji");
                            }
                            // aktualizuj skany wydania: przypisz wszystkie skany do pozycji dodanej do wydania
                            p_UpdateSkanWydania.Parameters[":pozidold"].Value = id_poz;
                            p_UpdateSkanWydania.Parameters[":pozidnew"].Value = id_poz_dzielonej;
                            p_UpdateSkanWydania.ExecuteNonQuery();
                        }
                        // Collects the item ids to attach, and each distinct dokmag_id read from
                        // the item once, for PodepnijPozycjeDoSp.
                        poz_ids.Add(id_poz_dzielonej);
                        if (!filie_ids.Contains(id_magazyn))
                        {
                            filie_ids.Add(id_magazyn);
                        }
                    }

                    // Podepnij do wszystkich dokumentów wybrane pozycje
                    svSprzedaz.PodepnijPozycjeDoSp(poz_ids.ToArray(), filie_ids.ToArray(), doksp_id,
                                                    "F", sposob_podsumowania, false, uzyt_id, polaczenie);
                    svSprzedaz.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, polaczenie);

                    SzyfrowanieDeszyfrowanie sd = new SzyfrowanieDeszyfrowanie();

                    // API credentials are kept encrypted in the app settings and decrypted only
                    // for building the Basic authorization header below.
                    string login = sd.Decrypt(ConfigurationManager.AppSettings.Get("xpApiUzytkownik"));
                    string haslo = sd.Decrypt(ConfigurationManager.AppSettings.Get("xpApiHaslo"));

                    foreach (string guid in guids)
                    {
                        // The xpAdresSerwera setting is the base address; the guid is substituted
                        // into the path, which ends with the target status Przygotowane.
                        HttpWebRequest xpRequest = (HttpWebRequest)WebRequest.Create((ConfigurationManager.AppSettings.Get("xpAdresSerwera") + "/api/zamowieniestatus/zmienstatuswgguid/{guid}/Przygotowane").Replace("{guid}", guid));
                        xpRequest.ContentLength = 0;
                        xpRequest.ContentType = "application/json";
                        xpRequest.Method = "POST";
                        // Basic authentication as base64 of "login:haslo" in the system default
                        // encoding.
                        xpRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(login + ":" + haslo));

                        using (HttpWebResponse response = (HttpWebResponse)xpRequest.GetResponse())
                        {
                            // A response other than OK that does not raise an exception is only
                            // logged, and invoicing goes on. An exception from the request lands
                            // in the catch and rolls back the database work.
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                log.ZapiszBlad("ZafakturujZeskanowaneMuPa", "Błąd potwierdzenia zamówienia guid=" + guid + " HTTP " + response.StatusCode.ToString() + " " + response.StatusDescription, (Exception)null);
                            }
                            else
                            {
                                using (Stream strumien = response.GetResponseStream())
                                {
                                    if (strumien != null)
                                    {
                                        using (StreamReader czytnik = new StreamReader(strumien))
                                        {
                                            // The body is read to the end and discarded; only the
                                            // status code matters.
                                            czytnik.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The lock is released only if this call took it (an empty result from
                    // ZablokujKontrahentaDoEdycji), so another user's lock is never removed.
                    if (zablokowany)
                    {
                        svSprzedaz.ZwolnijKontrahentaDoEdycji(kontr_id);
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Undoes scan inserts, splits and document changes. The lock taken on another
                    // connection is released separately just below.
                    transaction.Rollback();
                    if (zablokowany)
                    {
                        new SVSprzedaz().ZwolnijKontrahentaDoEdycji(kontr_id);
                    }
                    log.ZapiszBlad("ZafakturujZeskanowaneMuPa", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Overload that opens its own connection and delegates to the version below.
        /// </summary>
        public int ZalozKlientaMultiParts(string ipAdres, string skrot, string nazwa, string miejscowosc, string kod,
            string ulicaNr, string powiat, string wojewodztwo, string panstwo,
            string fax, string email, string telefon, string nip, string imie, string nazwisko, bool anonimowy)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                return ZalozKlientaMultiParts(polaczenie, ipAdres, skrot, nazwa, miejscowosc, kod,
                    ulicaNr, powiat, wojewodztwo, panstwo,
                    fax, email, telefon, nip, imie, nazwisko, anonimowy);
            }
        }

        /// <summary>
        /// Creates an active customer from web data with fixed defaults and a default address, and
        /// returns the new kontr_id. The short name falls back to the new id when the customer is
        /// anonymous or the name is already taken.
        /// </summary>
        public int ZalozKlientaMultiParts(PgSqlConnection polaczenie, string ipAdres, string skrot, string nazwa, string miejscowosc, string kod,
            string ulicaNr, string powiat, string wojewodztwo, string panstwo,
            string fax, string email, string telefon, string nip, string imie, string nazwisko, bool anonimowy)
        {
            using (PgSqlCommand iCmd = new PgSqlCommand(@"insert into mbiz.kontrahent (KONTR_ID, AKTYWNY, NAZWA, SKROT, MIEJSCOWOSC, KOD, ULICA_NR, 
																								TELEFON, EMAIL_1, MAILOWANIE_WZ,
																								NR_SPOSOBU_PLATNOSCI, 
																								RODZAJ_BLOKADY, BLOKADA_NIP, F_NAZWA, F_MIEJSCOWOSC, F_KOD,
																								F_ULICA_NR,  
																								DATA_ZALOZENIA, NR_WALUTY,  
																								WYLICZANIE_UJEMNEGO_RABATU, RODZAJ_ODBLOKOWANIA, 
																								SPRZEDAZ_NIEOFEROWANYCH, SKONTO, RODZAJ_TERMINU_PLATNOSCI,
																								MIESIAC_PLATNOSCI, DZIEN_PLATNOSCI, NIP, NIPX, ZBIORCZE_WYDANIE, TRASA_KOD, Filia_id)
									values
																(:ID_KONTRAHENTA, :AKTYWNY, :NAZWA, :SKROT, :MIEJSCOWOSC, :KOD, :ULICA_NR, 
																:TELEFON, :EMAIL_1, :MAILOWANIE_WZ,
																:NR_SPOSOBU_PLATNOSCI,
																:RODZAJ_BLOKADY, :BLOKADA_NIP, :F_NAZWA, :F_MIEJSCOWOSC, :F_KOD,
																:F_ULICA_NR, 
																current_date, :NR_WALUTY,  
																:WYLICZANIE_UJEMNEGO_RABATU, :RODZAJ_ODBLOKOWANIA,
																:SPRZEDAZ_NIEOFEROWANYCH, :SKONTO, :RODZAJ_TERMINU_PLATNOSCI,
																:MIESIAC_PLATNOSCI, :DZIEN_PLATNOSCI, :NIP, :NIPX, 'N', 'SPEC', :FILIAID)", polaczenie))
            {
                // The id is taken from a sequence before the insert, because it is needed for the
                // fallback short name and the address row. A PostgreSQL sequence value is consumed
                // even if the insert later fails.
                int noweId = ZwrocNoweKontrId(polaczenie);

                // The invoice (F_) name and address fields repeat the main ones.
                string f_nazwa = nazwa;

                string nazwa_skrot = skrot;
                if (anonimowy)
                {
                    nazwa_skrot = noweId.ToString();
                }
                else
                {
                    // Example: if "ABC" already exists, a customer who gets id 1050 is stored with
                    // short name "1050".
                    if (SprawdzCzySkrotIstnieje(polaczenie, nazwa_skrot))
                    {
                        nazwa_skrot = noweId.ToString();
                    }
                }

                SVKursyWalut svKursyWalut = new SVKursyWalut();

                char aktywny = 'T';
                char wyliczanie_ujemnego_rabatu = 'B';
                // Currency comes from the default currency setting. The other defaults, such as
                // payment method 4, day 15 and discount 0, are fixed literals.
                int nr_waluty = svKursyWalut.ZwrocWaluteDomyslna();
                int sposob_platnosci = 4;
                char rodzaj_blokady = 'G';
                char sprzedaz_nie_oferowanych = 'T';
                int skonto = 0;
                char rodzaj_terminu_platnosci = 'L';
                int miesiac_platnosci = 1;
                int dzien_platnosci = 15;
                char blokada_nip = 'N';
                char rodzaj_odblokowania = 'O';
                char mailowanie_wz = 'T';
                int filiaId = ZwrocGlownaFilia(polaczenie);

                iCmd.Parameters.Add(":ID_KONTRAHENTA", PgSqlType.Numeric).Value = noweId;
                iCmd.Parameters.Add(":AKTYWNY", PgSqlType.Char).Value = aktywny;
                iCmd.Parameters.Add(":NAZWA", PgSqlType.VarChar).Value = nazwa;
                iCmd.Parameters.Add(":SKROT", PgSqlType.VarChar).Value = nazwa_skrot;
                iCmd.Parameters.Add(":MIEJSCOWOSC", PgSqlType.VarChar).Value = miejscowosc;
                iCmd.Parameters.Add(":KOD", PgSqlType.VarChar).Value = kod;
                iCmd.Parameters.Add(":ULICA_NR", PgSqlType.VarChar).Value = ulicaNr;
                iCmd.Parameters.Add(":TELEFON", PgSqlType.VarChar).Value = telefon;
                iCmd.Parameters.Add(":EMAIL_1", PgSqlType.VarChar).Value = email;
                iCmd.Parameters.Add(":MAILOWANIE_WZ", PgSqlType.Char).Value = mailowanie_wz;
                iCmd.Parameters.Add(":NR_SPOSOBU_PLATNOSCI", PgSqlType.Numeric).Value = sposob_platnosci;
                iCmd.Parameters.Add(":RODZAJ_BLOKADY", PgSqlType.Char).Value = rodzaj_blokady;
                iCmd.Parameters.Add(":BLOKADA_NIP", PgSqlType.Char).Value = blokada_nip;
                iCmd.Parameters.Add(":F_NAZWA", PgSqlType.VarChar).Value = f_nazwa;
                iCmd.Parameters.Add(":F_MIEJSCOWOSC", PgSqlType.VarChar).Value = miejscowosc;
                iCmd.Parameters.Add(":F_KOD", PgSqlType.VarChar).Value = kod;
                iCmd.Parameters.Add(":F_ULICA_NR", PgSqlType.VarChar).Value = ulicaNr;
                iCmd.Parameters.Add(":NR_WALUTY", PgSqlType.Numeric).Value = nr_waluty;
                iCmd.Parameters.Add(":WYLICZANIE_UJEMNEGO_RABATU", PgSqlType.Char).Value = wyliczanie_ujemnego_rabatu;
                iCmd.Parameters.Add(":RODZAJ_ODBLOKOWANIA", PgSqlType.Char).Value = rodzaj_odblokowania;
                iCmd.Parameters.Add(":SPRZEDAZ_NIEOFEROWANYCH", PgSqlType.Char).Value = sprzedaz_nie_oferowanych;
                iCmd.Parameters.Add(":SKONTO", PgSqlType.Numeric).Value = skonto;
                iCmd.Parameters.Add(":RODZAJ_TERMINU_PLATNOSCI", PgSqlType.Char).Value = rodzaj_terminu_platnosci;
                iCmd.Parameters.Add(":MIESIAC_PLATNOSCI", PgSqlType.Numeric).Value = miesiac_platnosci;
                iCmd.Parameters.Add(":DZIEN_PLATNOSCI", PgSqlType.Numeric).Value = dzien_platnosci;
                iCmd.Parameters.Add(":NIP", PgSqlType.VarChar).Value = nip;
                iCmd.Parameters.Add(":FILIAID", PgSqlType.Int).Value = filiaId;

                string nipX = string.Empty;
                if (!string.IsNullOrEmpty(nip))
                {
                    // Keeps only the digits of the tax number. Example: "PL 123-456-78-90" becomes
                    // "1234567890". A null or empty number leaves NIPX empty.
                    nipX = nip.Where(t => t >= '0' && t <= '9').Aggregate(nipX, (current, t) => current + t.ToString());
                }
                iCmd.Parameters.Add(":NIPX", PgSqlType.VarChar).Value = nipX;

                iCmd.ExecuteNonQuery();

                // Adds the address as the customer's default (last argument true) on the same
                // connection.
                ZalozAdresKontrahentaMultiParts(polaczenie, noweId, ipAdres, imie, nazwisko, nazwa, miejscowosc, kod, ulicaNr, panstwo, nip, true);

                return noweId;
            }
        }

        /// <summary>
        /// True when any customer already uses this short name; the match is exact equality in SQL.
        /// </summary>
        bool SprawdzCzySkrotIstnieje(PgSqlConnection polaczenie, string skrot)
        {
            using (PgSqlCommand command = new PgSqlCommand(
                @"SELECT 1 FROM kontrahent WHERE skrot = :skrot", polaczenie))
            {
                command.Parameters.Add(":skrot", skrot);
                using (PgSqlDataReader r = command.ExecuteReader())
                {
                    return r.Read();
                }
            }
        }

        /// <summary>
        /// Returns the branch flagged as head office (centrala = 'T'), taking the first row if
        /// there are several, and 1 when none is flagged.
        /// </summary>
        int ZwrocGlownaFilia(PgSqlConnection polaczenie)
        {
            using (PgSqlCommand command = new PgSqlCommand(
               @"SELECT filia_id FROM s_filia WHERE centrala = 'T'", polaczenie))
            {
                using (PgSqlDataReader r = command.ExecuteReader())
                {
                    if (!r.Read())
                    {
                        return 1;
                    }
                    else
                    {
                        return r.GetInt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Next value of mbiz.seq_kontrahent, converted from its scalar text to int.
        /// </summary>
        private int ZwrocNoweKontrId(PgSqlConnection polaczenie)
        {
            using (PgSqlCommand cmd1 = new PgSqlCommand(@"select nextval('mbiz.seq_kontrahent')", polaczenie))
            {
                return int.Parse(cmd1.ExecuteScalar().ToString());
            }
        }

        /// <summary>
        /// Adds a non-default address for the customer that owns the basket with this guid, and
        /// returns the new adres_id.
        /// </summary>
        public int ZalozAdresKontrahentaMultiParts(PgSqlConnection polaczenie, string guid, string ip, string imie,
            string nazwisko, string nazwa, string miejscowosc, string kod, string ulicaNr, string panstwo,
            string nip)
        {
            int kontrId = ZwrocKontrIdZamowieniaGuid(polaczenie, guid);

            return ZalozAdresKontrahentaMultiParts(polaczenie, kontrId, ip, imie, nazwisko, nazwa, miejscowosc, kod, ulicaNr,
                                                        panstwo, nip, false);
        }

        /// <summary>
        /// kontr_id of the basket with this guid. If no basket matches, ExecuteScalar gives null,
        /// which Convert.ToInt32 turns into 0.
        /// </summary>
        static int ZwrocKontrIdZamowieniaGuid(PgSqlConnection polaczenie, string guid)
        {
            int kontrId;
            using (PgSqlCommand p = new PgSqlCommand("SELECT kontr_id FROM dokument_mag_koszyk WHERE guid = :guid", polaczenie))
            {
                p.Parameters.Add(":guid", guid);
                kontrId = Convert.ToInt32(p.ExecuteScalar());
            }
            return kontrId;
        }

        /// <summary>
        /// Links invoice and delivery addresses to a basket. Each side gets a newly created address
        /// when its street field is given, and otherwise the customer's default address, or -1 if
        /// there is none. Both links are written in one transaction. It returns false after a
        /// rollback and a logged error.
        /// </summary>
        public bool ZalozAdresyKontrahentaMultiPartsIPowiazZZamwowieniem(string guid, string ip, string fakturaImie, string fakturaNazwisko,
            string fakturaNazwa, string fakturaMiejscowosc, string fakturaKod, string fakturaUlicaNr, string fakturaPanstwo, string fakturaNip,
            string dostawaImie, string dostawaNazwisko, string dostawaNazwa, string dostawaMiejscowosc, string dostawaKod, string dostawaUlicaNr, string dostawaPanstwo, string dostawaNip)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                // Looked up before the transaction starts. It serves as the fallback for both
                // sides.
                int adresIdDomyslny = ZwrocAdresIdDomyslnyKontrahenta(polaczenie, guid);

                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    int adresacDoDokumentuId = adresIdDomyslny;
                    // Only a non-empty street triggers a new invoice address; the other invoice
                    // fields are not checked.
                    if (!string.IsNullOrEmpty(fakturaUlicaNr))
                    {
                        adresacDoDokumentuId = ZalozAdresKontrahentaMultiParts(polaczenie, guid, ip, fakturaImie, fakturaNazwisko, fakturaNazwa, fakturaMiejscowosc,
                                                                            fakturaKod, fakturaUlicaNr, fakturaPanstwo, fakturaNip);
                    }
                    PowiazRezerwacjeZAdresem(polaczenie, guid, adresacDoDokumentuId, true);

                    int adresacDoWysylkiId = adresIdDomyslny;
                    if (!string.IsNullOrEmpty(dostawaUlicaNr))
                    {
                        adresacDoWysylkiId = ZalozAdresKontrahentaMultiParts(polaczenie, guid, ip, dostawaImie, dostawaNazwisko, dostawaNazwa, dostawaMiejscowosc,
                                                                            dostawaKod, dostawaUlicaNr, dostawaPanstwo, dostawaNip);
                    }
                    PowiazRezerwacjeZAdresem(polaczenie, guid, adresacDoWysylkiId, false);

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZalozAdresyKontrahentaMultiPartsIPowiazZZamwowieniem", string.Format("guid={0}", guid), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// doFaktury picks the basket column to set: f_adres_id for the invoice address, d_adres_id
        /// for the delivery address. Every basket row with this guid is updated.
        /// </summary>
        void PowiazRezerwacjeZAdresem(PgSqlConnection polaczenie, string guid, int adresId, bool doFaktury)
        {
            string query = doFaktury ? "UPDATE dokument_mag_koszyk set f_adres_id = :adresId where guid = :guid" :
                                       "UPDATE dokument_mag_koszyk set d_adres_id = :adresId where guid = :guid";

            using (PgSqlCommand c = new PgSqlCommand(query, polaczenie))
            {
                c.Parameters.Add(":guid", guid);
                c.Parameters.Add(":adresId", adresId);
                c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts an address row with an id from seq_adres and returns that id. domyslny is stored
        /// as "T" or "N", and nothing here clears any other default address of the customer.
        /// </summary>
        public int ZalozAdresKontrahentaMultiParts(PgSqlConnection polaczenie, int kontrId, string ip,
            string imie, string nazwisko, string nazwa, string miejscowosc, string kod, string ulicaNr, string panstwo,
            string nip, bool domyslny)
        {
            int adresId = 0;
            using (PgSqlCommand p = new PgSqlCommand("SELECT nextval('seq_adres')", polaczenie))
            {
                adresId = Convert.ToInt32(p.ExecuteScalar());
            }

            using (PgSqlCommand command = new PgSqlCommand(
                    @"INSERT INTO adres (adres_id, kontr_id, imie, nazwisko, nazwa, miejscowosc, kod, ulica_nr, panstwo, nip, domyslny)
                  VALUES ( :adres_id, :kontr_id, :imie, :nazwisko, :nazwa, :miejscowosc, :kod, :ulica_nr, :panstwo, :nip, :domyslny)"

                , polaczenie))
            {
                command.Parameters.Add(":adres_id", adresId);
                command.Parameters.Add(":kontr_id", kontrId);
                command.Parameters.Add(":imie", imie);
                command.Parameters.Add(":nazwisko", nazwisko);
                command.Parameters.Add(":nazwa", nazwa);
                command.Parameters.Add(":miejscowosc", miejscowosc);
                command.Parameters.Add(":kod", kod);
                command.Parameters.Add(":ulica_nr", ulicaNr);
                command.Parameters.Add(":panstwo", panstwo);
                command.Parameters.Add(":nip", nip);
                command.Parameters.Add(":domyslny", domyslny ? "T" : "N");
                command.ExecuteNonQuery();
            }
            return adresId;
        }

        /// <summary>
        /// Returns the default ('T') address of the customer owning the basket, or -1 if none
        /// exists. If several addresses are marked as default, the first row read is returned.
        /// </summary>
        public int ZwrocAdresIdDomyslnyKontrahenta(PgSqlConnection polaczenie, string guid)
        {
            int kontrId = ZwrocKontrIdZamowieniaGuid(polaczenie, guid);

            using (PgSqlCommand c = new PgSqlCommand(@"SELECT 
                    adres_id
                  FROM 
                    adres 
                  WHERE 
                    kontr_id = :kontrId and domyslny = 'T'", polaczenie))
            {
                c.Parameters.Add(":kontrId", kontrId);
                using (PgSqlDataReader r = c.ExecuteReader())
                {
                    if (!r.Read())
                    {
                        return -1;
                    }
                    return r.GetInt(0);
                }
            }
        }

        /// <summary>
        /// Stores the order's invoice and payment choices on the basket row or rows with this guid.
        /// The booleans are stored as "T" or "N", and a guid with no match changes nothing.
        /// </summary>
        public void ZaktualizujZamowienie(string guid, bool czyFaPapierowa, bool osobaPrywatna, decimal skonto, int nrPlatnosci)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                using (PgSqlCommand c = new PgSqlCommand(@"UPDATE dokument_mag_koszyk 
                SET 
                    czy_fa_papierowa = :czyPapierowa, 
                    osoba_prywatna = :osobaPrywatna, 
                    skonto = :skonto, 
                    nr_sposobu_platnosci = :nrPlatnosci
                WHERE
                    guid = :guid ", polaczenie))
                {
                    c.Parameters.Add(":czyPapierowa", czyFaPapierowa ? "T" : "N");
                    c.Parameters.Add(":osobaPrywatna", osobaPrywatna ? "T" : "N");
                    c.Parameters.Add(":skonto", skonto);
                    c.Parameters.Add(":nrPlatnosci", nrPlatnosci);
                    c.Parameters.Add(":guid", guid);
                    c.ExecuteNonQuery();
                }
            }
        }
    }
}
