/*
 * Runs PostgreSQL reads and writes for shopping carts, reservations, WZ issue documents and cost
 * positions. Most public methods open a connection with GetConnectionPostG and pass it to private
 * helpers, so those steps share one session and, where one is begun, one transaction. A cart is
 * found by its guid in dokument_mag_koszyk, which links it to its reservation and WZ documents.
 * From there the code reads or changes the special-reservation flag, builds pipe-delimited invoice
 * text, or adds cost positions and resummarises the document. Scanning methods record scanned
 * quantities per position and mark a WZ as handled, committing only when every step succeeds.
 */
namespace SelroTro.MotoDB
{
    using Dapper;
    using Devart.Data.PostgreSql;
    using SelroTro.MotoCls.Terminal;
    using SelroTro.MotoDB;
    using SelroTro.MotoDB.Articles;
    using SelroTro.MotoDB.AutoWzd;
    using SelroTro.MotoDB.Blokady;
    using SelroTro.MotoDB.Documents.CommandHandlers;
    using SelroTro.MotoDB.Documents.Commands;
    using SelroTro.MotoDB.Documents.Exceptions;
    using SelroTro.MotoDB.Documents.Models;
    using SelroTro.MotoDB.Slowniki;
    using SelroTro.MotoDB.Sprzedaz;
    using SelroTro.Ogolne;
    using SelroTro.Ogolne.Abstractions.Uzytkownik;
    using SelroTro.Ogolne.Dto.Dokument;
    using SelroTro.Ogolne.Dto.Magazyn;
    using SelroTro.Ogolne.Dto.Slowniki;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public partial class SVDokument : SVDBManager
    {
        /// <summary>
        /// Returns true when at least one kontrahent row refers to the priority; it counts matching
        /// rows and compares the count with zero.
        /// </summary>
        public bool SprawdzCzyPriorytetUzywany(int priorytetId)
        {
            using (PgSqlConnection pgSqlConnection = this.GetConnectionPostG())
            using (PgSqlCommand cmd = new PgSqlCommand("select count(1) from kontrahent where priorytet_id = :priorytetId", pgSqlConnection))
            {
                cmd.Parameters.Add("priorytetId", priorytetId);
                return cmd.ExecuteScalar().ToInt() != 0;
            }
        }

        /// <summary>
        /// Deletes the priority row and returns true even when no row matched. A database error is
        /// logged with the priority id, and the method then returns false instead of throwing.
        /// </summary>
        public bool UsunPriorytetWz(int priorytetId)
        {
            using (PgSqlConnection pgSqlConnection = this.GetConnectionPostG())
            {
                try
                {
                    using (PgSqlCommand cmd = new PgSqlCommand("DELETE FROM s_priorytet_wz where priorytet_id = :priorytetId", pgSqlConnection))
                    {
                        cmd.Parameters.Add("priorytetId", priorytetId);
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (System.Exception e)
                {
                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("UsunPriorytetWz", string.Format("priorytetId {0}", priorytetId), e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the cart's reservation id, or null when the guid has no cart row or the cart has
        /// no reservation. The other out values from the lookup are discarded.
        /// </summary>
        public int? ZwrocIdRezerwacjiNaPodstawieKoszykId(string guid)
        {
            int? dokmagRezId, dokmagWzId;
            dokmagRezId = dokmagWzId = null;
            bool zamowione = false;
            int kontrId = 0;

            using (PgSqlConnection connection = this.GetConnectionPostG())
            {
                if (ZwrocIdRezerwacjiNaPodstawieKoszykId(connection, guid, out dokmagRezId, out dokmagWzId, out zamowione, out kontrId))
                    return dokmagRezId;

                return null;
            }
        }

        /// <summary>
        /// Opens its own connection for the lookup and closes it before returning.
        /// </summary>
        public bool ZwrocIdRezerwacjiNaPodstawieKoszykId(string guid, out int? dokmagRezId, out int? dokmagWzId, out bool zamowione, out int kontrId)
        {
            using (PgSqlConnection connection = this.GetConnectionPostG())
                return ZwrocIdRezerwacjiNaPodstawieKoszykId(connection, guid, out dokmagRezId, out dokmagWzId, out zamowione, out kontrId);
        }

        /// <summary>
        /// Fills all four out values from the first cart row with this guid and returns true only
        /// when that row has a reservation id. With no row, every out value keeps its default
        /// (null, null, false, 0).
        /// </summary>
        public bool ZwrocIdRezerwacjiNaPodstawieKoszykId(PgSqlConnection polaczenie, string guid, out int? dokmagRezId, out int? dokmagWzId, out bool zamowione, out int kontrId)
        {
            dokmagRezId = dokmagWzId = null;
            zamowione = false;
            kontrId = 0;

            const string SQL = @"SELECT 
                        dk.dokmag_rez_id, dk.dokmag_wz_id, d.znacznik_mag, dk.kontr_id 
                    FROM 
                        dokument_mag_koszyk dk LEFT OUTER JOIN dokument_mag d ON dk.dokmag_rez_id = d.dokmag_id   
                    WHERE 
                        dk.guid = :guid";

            using (PgSqlCommand cmd = new PgSqlCommand(SQL, polaczenie))
            {
                cmd.Parameters.Add(":guid", guid);
                using (var dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // A NULL column becomes null rather than failing in GetInt.
                        dokmagRezId = !dr.IsDBNull(0) ? new int?(dr.GetInt(0)) : null;
                        dokmagWzId = !dr.IsDBNull(1) ? (int?)dr.GetInt(1) : null;

                        // Bit 8 of znacznik_mag marks a special reservation; when that bit is
                        // clear the cart counts as ordered. A NULL here (no matching dokument_mag
                        // row from the left join) leaves the cart not ordered.
                        if (!dr.IsDBNull(2) && (dr.GetInt(2) & 8) != 8)
                            zamowione = true;

                        // A missing contractor is reported as 0, the same value used when no row
                        // is found.
                        kontrId = !dr.IsDBNull(3) ? dr.GetInt(3) : 0;

                        return dokmagRezId.HasValue;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 3 when the cart has no reservation and 8 when it already has a WZ or counts as
        /// ordered. Otherwise it clears the special flag on the reservation and returns 0. kontrId
        /// is filled by the lookup in every case.
        /// </summary>
        public int ZmienRezerwacjeSpecjalnaNaDoRealizacji(string ipAdres, string guid, out int kontrId)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                int? dokmagRezId, dokmagWzId;
                dokmagRezId = dokmagWzId = null;
                bool zamowione = false;

                this.ZwrocIdRezerwacjiNaPodstawieKoszykId(polaczenie, guid, out dokmagRezId, out dokmagWzId, out zamowione, out kontrId);

                if (!dokmagRezId.HasValue)
                    return 3;

                // Once a WZ exists or the special bit is already clear, the flag is left as it is.
                if (dokmagWzId.HasValue || zamowione)
                    return 8;

                this.UstawRezerwacjaSpecjalna(dokmagRezId.Value, false, polaczenie);

                return 0;
            }
        }

        /// <summary>
        /// Returns false with pozycje null when no invoice with status 'W' is found for the cart.
        /// daneNaglowkowe is then null as well.
        /// </summary>
        public bool ZwrocDaneFakturyMultiParts(string guid, out string daneNaglowkowe, out string[] pozycje)
        {
            pozycje = null;
            using (PgSqlConnection connection = this.GetConnectionPostG())
            {
                int dokSpId = int.MinValue;
                daneNaglowkowe = ZwrocDaneNaglowkoweFakturyMultiParts(connection, guid, out dokSpId);
                
                // int.MinValue is the sentinel the header query leaves in place when it reads no
                // row.
                if (dokSpId == int.MinValue)
                    return false;

                // The position query reuses the same connection and needs the invoice id read from
                // the header.
                pozycje = ZwrocPozycjeFakturyMultiParts(connection, dokSpId);
            }

            return true;
        }

        /// <summary>
        /// The subquery takes the invoice id of any position on the cart's WZ document (LIMIT 1),
        /// and the outer query keeps it only if that invoice has status 'W'.
        /// </summary>
        private string ZwrocDaneNaglowkoweFakturyMultiParts(PgSqlConnection polaczenie, string guid, out int dokspId)
        {
            dokspId = int.MinValue;

            const string SQL = @"SELECT 
					doksp_id,
					numer, 
					symbol waluta,
					data_wystawienia,
					data_transakcji,
					termin_platnosci,
					netto,
					vat,
                    kontr_id 
				FROM 
				  dokument_sp  ds JOIN s_Waluta sw ON ds.nr_Waluty = sw.nr_waluty 
				WHERE 
				  doksp_id = (
							  SELECT 
								  DISTINCT doksp_id 
							  FROM 
								  pozycja p JOIN dokument_mag_koszyk d ON d.dokmag_wz_id = p.dokmag_id  WHERE guid = :guid LIMIT 1
							 ) and ds.status = 'W'";

            using (PgSqlCommand cmd = new PgSqlCommand(SQL, polaczenie))
            {
                cmd.Parameters.Add(":guid", guid);
                using (var dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                        return null;

                    // The nine columns are joined with '|' in SELECT order: id, number, currency
                    // symbol, issue, transaction and payment dates, net, VAT, and contractor. Each
                    // value is formatted with the current culture.
                    var values = new object[9];
                    dr.GetValues(values);

                    dokspId = Convert.ToInt32(values[0]);
                    return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", values);
                }
            }
        }
        /// <summary>
        /// Builds one '|' line per invoice position, in the column order of the SELECT below. An
        /// invoice with no positions gives an empty array.
        /// </summary>
        private string[] ZwrocPozycjeFakturyMultiParts(PgSqlConnection polaczenie, int dokspId)
        {
            var result = new List<string>();

            const string SQL = @"SELECT   
				  a.nr_cyvedor,
				  a.nazwa, 
				  a.pkwiu,
				  p.cena,
				  p.ilosc,      
				  s.oznaczenie jednostkaMiary,
				  Nvl(ds.skonto,0) skonto,
				  v.procent_vat,
				  p.wartosc_vat
				FROM 
				  pozycja p JOIN artykul a ON 
					p.art_id = a.art_id  
				  LEFT OUTER JOIN dokument_sp ds ON 
					ds.doksp_id = p.doksp_id
				  JOIN s_jednostka_miary s ON 
					s.nr_jednostki_miary = a.nr_jednostki_miary
				  JOIN s_stawka_vat v ON v.nr_stawki_vat = a.nr_stawki_vat  
				WHERE 
				  p.doksp_id = :doksp_id";

            using (PgSqlCommand cmd = new PgSqlCommand(SQL, polaczenie))
            {
                cmd.Parameters.Add(":doksp_id", dokspId);
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // A new array for each row, because GetValues overwrites its contents.
                        var values = new object[9];
                        dr.GetValues(values);

                        result.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", values));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// With specjalna true the query adds 8 and subtracts the bit already present, so bit 8
        /// ends up set either way, for example 5 becomes 13 and 13 stays 13. zbiorcze_wydanie is
        /// also set to 'N'. With false, the query ANDs with 65527, which clears that bit, so 13
        /// becomes 5. The row is chosen by dokmag_id alone.
        /// </summary>
        internal void UstawRezerwacjaSpecjalna(int rez_id, bool specjalna, PgSqlConnection conn)
        {
            string zmienna = string.Concat(" ((znacznik_mag + ", 8.ToString(), ") - bitand(znacznik_mag, ", 8.ToString(), " )), zbiorcze_wydanie='N' ");
            if (!specjalna)
            {
                zmienna = " bitand(znacznik_mag,65527) ";
            }
            new PgSqlCommand(string.Concat("update mbiz.dokument_mag set znacznik_mag=", zmienna, " where dokmag_id=", rez_id.ToString()), conn).ExecuteNonQuery();
        }

        /// <summary>
        /// Adds one cost position per requested item to the cart's reservation document, then
        /// summarises the document and links the new positions to the guid. Returns 14 as soon as
        /// an item's cost type is not in the dictionary, and 0 otherwise.
        /// </summary>
        public int DodajPozycjeKosztowZamowienieMultiParts(string guid, List<PozycjaKosztowaXParts> dodatkowePozycjeKosztowe)
        {
            SVPozycje svPozycje = new SVPozycje();
            SVSprzedaz svSprzedaz = new SVSprzedaz();
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                var slownikTowarowKosztowych = ZwrocSlownikTowarowKosztowych(polaczenie);
                int dokmagId = ZwrocDokmagIdGuida(polaczenie, guid);
                var listaPozId = new List<int>();

                foreach (var pozKosztowa in dodatkowePozycjeKosztowe)
                {
                    if (!slownikTowarowKosztowych.ContainsKey(pozKosztowa.RodzajKosztu))
                        return 14;

                    // The stored value is "artId|vat number|vat percent", as built by
                    // ZwrocSlownikTowarowKosztowych. Formatting and parsing both use the current
                    // culture, so the decimal separator reads back the same way.
                    var towarKosztowyZapisany = slownikTowarowKosztowych[pozKosztowa.RodzajKosztu];
                    var towarKosztowyZapisanyCechy = towarKosztowyZapisany.Split('|');
                    var artIdTowarowKosztowego = Convert.ToInt32(towarKosztowyZapisanyCechy[0]);
                    var nrStawkiVat = Convert.ToInt32(towarKosztowyZapisanyCechy[1]);
                    var wartoscStawkiVat = Convert.ToDecimal(towarKosztowyZapisanyCechy[2]);

                    string opis = pozKosztowa.Nazwa;
                    decimal cenaKosztu = pozKosztowa.Cena;
                    bool czyBrutto = pozKosztowa.CzyBrutto;
                    decimal ilosc = pozKosztowa.Ilosc;

                    // Converts a gross price to net at the article's VAT rate, rounded half away
                    // from zero. For example, 10.00 at 23 gives 10 / 1.23 = 8.130…, which becomes
                    // 8.13.
                    if (czyBrutto)
                        cenaKosztu = decimal.Round(cenaKosztu / (1 + wartoscStawkiVat / 100), 2, MidpointRounding.AwayFromZero);

                    // The net price is passed in three places, and the quantity is passed twice.
                    int pozId = svPozycje.UtworzNowaPozycje(dokmagId, artIdTowarowKosztowego, -1, ilosc, ilosc, cenaKosztu, nrStawkiVat, 0.0M, 'T', -1.0M, DateTime.MinValue, -1, 0, -1, 'O', 'G', opis, 'W', 1, 0, -1.0M, "", -1.0M, -1.0M, cenaKosztu, cenaKosztu, polaczenie);
                    listaPozId.Add(pozId);
                }

                // Summary and link analysis run after every position exists, so the totals include
                // all of the added costs.
                svSprzedaz.PodsumujDokument(dokmagId, true, 1, 0, polaczenie);
                svPozycje.AnalizujPodpieciePozycji(dokmagId, 0, false, 0, polaczenie);
                // Links the ids of this call's positions to the cart guid.
                svSprzedaz.ZapiszPowiazaniePozycjaGuidXParts(polaczenie, listaPozId, guid);
            }
            return 0;
        }

        /// <summary>
        /// Maps each cost type (rodzaj) to its cost article and that article's VAT data. If several
        /// rows share a cost type, the last one read wins.
        /// </summary>
        private Dictionary<int, string> ZwrocSlownikTowarowKosztowych(PgSqlConnection polaczenie)
        {
            Dictionary<int, string> slownikTowarowKosztowych = new Dictionary<int, string>();
            const string SQL = @"select ak.art_id, ak.rodzaj, a.nr_stawki_vat, s.procent_vat from artykul_koszt ak JOIN artykul a ON a.art_id = ak.art_id JOIN s_stawka_vat s ON s.nr_stawki_vat = a.nr_stawki_vat";
            using (PgSqlCommand komenda = new PgSqlCommand(SQL, polaczenie))
            using (PgSqlDataReader danyOdczytaneTabeli = komenda.ExecuteReader())
                while (danyOdczytaneTabeli.Read())
                {
                    int artId = danyOdczytaneTabeli.GetInt(0);
                    int rodzajKosztu= danyOdczytaneTabeli.GetInt(1);
                    int nrStawkiVat = danyOdczytaneTabeli.GetInt(2);
                    decimal wartoscStawkiVat = danyOdczytaneTabeli.GetDecimal(3);
                    slownikTowarowKosztowych[rodzajKosztu] = String.Format("{0}|{1}|{2}", artId, nrStawkiVat, wartoscStawkiVat);
                }
            return slownikTowarowKosztowych;
        }

        /// <summary>
        /// Returns the reservation document id stored on the cart row for this guid.
        /// </summary>
        private int ZwrocDokmagIdGuida(PgSqlConnection polaczenie, string guid)
        {
            string zapytanie = "SELECT dokmag_rez_id FROM dokument_mag_koszyk WHERE guid = :guid";
            using (PgSqlCommand komenda = new PgSqlCommand(zapytanie, polaczenie))
            {
                komenda.Parameters.Add(":guid", guid);
                using (PgSqlDataReader daneZPolaczenia = komenda.ExecuteReader())
                {
                    daneZPolaczenia.Read();
                    return daneZPolaczenia.GetInt(0);
                }
            }
        }

        /// <summary>
        /// True when a handled ('T') lock row exists for the document.
        /// </summary>
        public bool SprawdzCzySkanowany(int dokmagId)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            using (PgSqlCommand komenda = new PgSqlCommand("SELECT 1 from wydanie_wz_blokada where dokmag_id = :dokmagId and obsluzono = 'T' ", polaczenie))
            {
                komenda.Parameters.Add("dokmagId", dokmagId);
                using (var dr = komenda.ExecuteReader())
                {
                    return dr.Read();
                }
            }
        }

        /// <summary>
        /// Records the WZ as handled, sets its document status to issued and marks every position
        /// as fully scanned, all in one transaction. The commit happens only if both the status
        /// change and every position scan report success; otherwise everything rolls back.
        /// </summary>
        public void OznaczWzJakoZeskanowany(int dokmagId, int uzytId)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                var transakcja = polaczenie.BeginTransaction();

                // The select inserts a row only when the document is of type 'W'. If the lock row
                // already exists, only obsluzono is changed, and uzyt_id and data keep their old
                // values.
                const string UPSERT_SQL = @"insert into mbiz.wydanie_wz_blokada (dokmag_id, uzyt_id, data, obsluzono )
					select dokmag_id, 0, now(), 'T' from dokument_mag where rodzaj = 'W'  and dokmag_id =:dokmagId
					ON CONFLICT (dokmag_id) DO UPDATE SET obsluzono = EXCLUDED.obsluzono";
                using (PgSqlCommand komenda = new PgSqlCommand(UPSERT_SQL, polaczenie))
                {
                    komenda.Parameters.Add(":dokmagId", dokmagId);
                    komenda.ExecuteNonQuery();
                }

                SVMagazyn svMagazyn = new SVMagazyn();
                bool czyUstawionyStatus = svMagazyn.UstawStatusDokumentWydany(polaczenie, dokmagId);
                var pozycjeOznaczone = OznaczPozycjeJakoZeskanowane(polaczenie, dokmagId, uzytId);

                if (pozycjeOznaczone && czyUstawionyStatus)
                {
                    transakcja.Commit();
                    return;
                }

                transakcja.Rollback();
            }
        }

        /// <summary>
        /// For each position on the document, the full quantity is saved as a scan and then as the
        /// scanned quantity. The method stops with false at the first result that is not OK, and an
        /// empty document returns true.
        /// </summary>
        private bool OznaczPozycjeJakoZeskanowane(PgSqlConnection polaczenie, int dokmagId, int uzytId)
        {
            SVMagazyn svMagazyn = new SVMagazyn();
            using (PgSqlCommand komenda = new PgSqlCommand("SELECT poz_id, ilosc from pozycja where dokmag_id = :dokmagId", polaczenie))
            {
                komenda.Parameters.Add("dokmagId", dokmagId);
                using (var dr = komenda.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int pozId = dr.GetInt(0);
                        decimal ilosc = dr.GetDecimal(1);

                        if (svMagazyn.ZapiszSkanPozycjiWydaniaWzZPolaczeniem(polaczenie, pozId, ilosc, uzytId) != EWynikSkanu.OK)
                            return false;

                        if (svMagazyn.AktualizujIloscZeskanowanaNaPozycji(polaczenie, pozId, ilosc) != EWynikSkanu.OK)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Loads today's documents for the contractor with type 'V', status 'Z' and flag 8192 set
        /// in znacznik_mag. Both format slots get the same number, so the test is for that bit.
        /// </summary>
        public DataTable ZaladujNaglowekAutomatycznegoDokumentuWzd(int kontrId)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                string sql = string.Format("select * from dokument_mag where date(data_wprowadzenia) = date(current_timestamp) and kontr_id = :kontrId and rodzaj = 'V' and status = 'Z' and znacznik_mag & {0} = {1}", 8192, 8192);

                using (var dzienneDokumentyWzd = new PgSqlDataAdapter(sql, conn))
                {
                    dzienneDokumentyWzd.SelectCommand.Parameters.Add("kontrId", kontrId);

                    DataTable autoWzdTable = new DataTable("AutoWzd");
                    dzienneDokumentyWzd.Fill(autoWzdTable);

                    return autoWzdTable;
                }
            }
        }

        /// <summary>
        /// Lists the source positions that pozycja_zrodlo links to the given position, with each
        /// source document's data, oldest issue date first. Only the supplier invoice number may be
        /// NULL; it is read as an empty string.
        /// </summary>
        public ClAutoWzdDaneDostawyDto[] ZwrocDaneDostawyPozycji(int pozId)
        {
            const string SQL = @"select 
	            dm.kontr_id, pzr.pz_id, pzr.ilosc, dm.rodzaj, p.art_id, dm.dokmag_id, dm.numer, dm.data_wystawienia, dm.nr_fakt_dostawcy, p.cena, dm.nr_magazynu
            from 
	            pozycja_zrodlo pzr join pozycja p on p.poz_id = pzr.pz_id
	            join dokument_mag dm on dm.dokmag_id = p.dokmag_id
            where 
	            pzr.poz_id = :pozId
            order by dm.data_wystawienia";

            var result = new List<SelroTro.MotoDB.AutoWzd.ClAutoWzdDaneDostawyDto>();

            using (PgSqlConnection conn = this.GetConnectionPostG())
            using (PgSqlCommand cmd = new PgSqlCommand(SQL, conn))
            {
                cmd.Parameters.Add("pozId", pozId);
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int kontrId = dr.GetInt(0);
                        int pz_id = dr.GetInt(1);
                        decimal ilosc = dr.GetDecimal(2);
                        string rodzajDok = dr.GetString(3);
                        int artId = dr.GetInt(4);
                        int dokmagId = dr.GetInt(5);
                        string numerDokPZ = dr.GetString(6);
                        DateTime dataDostawy = dr.GetDateTime(7);
                        string nrFakDostawcy = dr.IsDBNull(8) ? "" : dr.GetString(8);
                        decimal cenaZakupu = dr.GetDecimal(9);
                        int nrMagazynu = dr.GetInt(10);

                        result.Add(new SelroTro.MotoDB.AutoWzd.ClAutoWzdDaneDostawyDto()
                        {
                            PzId = pz_id,
                            KontrId = kontrId,
                            Ilosc = ilosc,
                            RodzajDok = rodzajDok,
                            ArtId = artId,
                            DokMagId = dokmagId,
                            NumerPz = numerDokPZ,
                            DataDostawy = dataDostawy,
                            NumerFaDost = nrFakDostawcy,
                            CenaZakupu = cenaZakupu,
                            NrMagazynu = nrMagazynu
                        });
                    }
                }
            }

            return result.ToArray();
        }

        public int ZwrocLiczbeOtwartychRZInternetowych()
        {
            // LIKE with no wildcards matches the status 'I' exactly.
            const string SQL = "select count(*) FROM mbiz.dokument_mag where status like 'I'";
            using (PgSqlConnection conn = this.GetConnectionPostG())
            using (PgSqlCommand cmd = new PgSqlCommand(SQL, conn))
                return (int)((long)cmd.ExecuteScalar());
        }

        /// <summary>
        /// Returns correction lines (status 'K') on the invoice for articles flagged for automatic
        /// WZD. Each line's quantity is before minus after, so 10 corrected to 7 gives 3, and PozId
        /// holds the koryg_Id of the row.
        /// </summary>
        public ClAutoWzdPozycjaKorektyDto[] ZwrocPozycjeKorekty(int dokspId)
        {
            const string SQL = @"select 
	                p.koryg_Id, p.ilosc_przed - p.ilosc ilosc, d.nr_waluty 
                from 
	                dokument_sp d join pozycja p on p.doksp_id = d.doksp_id  join artykul a on a.art_id = p.art_id and p.status = 'K'
                where  
	                a.automatyczne_wzd = 'T' and d.doksp_id = :dokspId";

            var result = new List<ClAutoWzdPozycjaKorektyDto>();

            using (PgSqlConnection conn = this.GetConnectionPostG())
            using (PgSqlCommand cmd = new PgSqlCommand(SQL, conn))
            {
                cmd.Parameters.Add("dokspId", dokspId);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var korygId = dr.GetInt(0);
                        decimal ilosc = dr.GetDecimal(1);
                        int nrWaluty = dr.GetInt(2);

                        result.Add(new ClAutoWzdPozycjaKorektyDto()
                        {
                            PozId = korygId,
                            Ilosc = ilosc,
                            NrWaluty = nrWaluty
                        });
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Writes a single scan row per position: an existing row gets its quantity and user
        /// replaced by the given values, so the stored value is whatever was last passed in, not a
        /// running sum.
        /// </summary>
        public void DoliczArtykulNaLiscieZeskanowanychPozycjiWz(int pozId, decimal ilosc, int uzytId)
        {
            using (PgSqlConnection polaczenie = this.GetConnectionPostG())
            {
                using (var transakcja = polaczenie.BeginTransaction())
                {
                    const string UPSERT_SQL = @"INSERT INTO pozycja_skanowanie_wz (poz_id, ilosc, uzyt_id)
                    VALUES (:pozId, :ilosc, :uzytId)
                    ON CONFLICT (poz_id) DO UPDATE
                    SET uzyt_id = :uzytId, ilosc = :ilosc;";

                    using (PgSqlCommand komenda = new PgSqlCommand(UPSERT_SQL, polaczenie))
                    {
                        komenda.Parameters.Add(":pozId", pozId);
                        komenda.Parameters.Add(":ilosc", ilosc);
                        komenda.Parameters.Add(":uzytId", uzytId);

                        komenda.ExecuteNonQuery();
                    }

                    transakcja.Commit();
                }
            }
        }

        /// <summary>
        /// Dapper expands the array into the IN list and maps PozId and ScannedQuantity onto the
        /// DTO by name. Positions with no scan row are missing from the result.
        /// </summary>
        public IloscZeskanowanychPozycjiDto[] ZwrocIloscZeskanowanychDlaPozycjiWz(int[] pozycjeWZ)
        {
            string SQL = @"select 
                    poz_id as PozId,
                    ilosc ScannedQuantity
                    FROM pozycja_skanowanie_wz
                    where poz_id in :WZ_POZ_IDS;";

            using (var conn = this.GetConnectionPostG())
            {
                return conn.Query<IloscZeskanowanychPozycjiDto>(SQL, new { WZ_POZ_IDS = pozycjeWZ }).ToArray();
            }
        }

        /// <summary>
        /// Sets the status on every magazyn_wydanie row of the document inside its own transaction.
        /// </summary>
        public void UstawStatusMagazynowyWz(int dokmagId, int status)
        {
            const string SQL = "update magazyn_wydanie set status = :stat where dokmag_id = :dokmagid";

            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                using (var transakcja = conn.BeginTransaction())
                {
                    using (PgSqlCommand cmd = new PgSqlCommand(SQL, conn))
                    {
                        cmd.Parameters.AddWithValue("dokmagid", dokmagId);
                        cmd.Parameters.AddWithValue("stat", status);

                        cmd.ExecuteNonQuery();
                    }
                    transakcja.Commit();
                }
            }
        }

        /// <summary>
        /// Removes the listed WZ positions and reserves the same items for the contractor, both on
        /// one connection and transaction. Because removal comes first, any failure in either step
        /// rolls back both and is rethrown wrapped with the document id.
        /// </summary>
        public void UsunBrakiMagazynowe(UsunBrakiMagazynoweCommand command)
        {
            SVSprzedaz sVSprzedaz = new SVSprzedaz();
            SVDokument sVDokument = new SVDokument();


            using (var conn = this.GetConnectionPostG())
            {
                using (var transakcja = conn.BeginTransaction())
                {
                    try
                    {
                        this.UsunPozycjeWz(command, conn);

                        // The reservation is built for the user who issued the command.
                        SimpleCurrentUserProvider currentUserProvider = new SimpleCurrentUserProvider();
                        currentUserProvider.CurrentUserId = command.UserId;

                        FiliaRepozytorium filiaRepozytorium = new FiliaRepozytorium(conn);
                        ArticleRepository articleRepository = new ArticleRepository(conn);
                        RezerwacjaRepozytorium rezerwacjaRepozytorium = new RezerwacjaRepozytorium(conn, sVSprzedaz);

                        CurrencyRepository currencyRepository = new CurrencyRepository(conn);


                        // Every repository and the lock manager share this connection, so their
                        // work belongs to the open transaction.
                        BlokadyManager blokadyManager = new BlokadyManager(conn, sVDokument);
                        RezerwacjaBuilder rezerwacjaBuilder = new RezerwacjaBuilder(currentUserProvider, articleRepository, rezerwacjaRepozytorium, blokadyManager);

                        UtworzRezerwacjeCommandHandler handler = new UtworzRezerwacjeCommandHandler(
                            filiaRepozytorium,
                            rezerwacjaBuilder);

                        var pozycje = new List<PozycjaRezerwacjiDto>();

                        // Each removed WZ position becomes one reservation position.
                        foreach (var pozycjeWzDoUsuniecia in command.PozycjeWzDoUsuniecia)
                            pozycje.Add(new PozycjaRezerwacjiDto(pozycjeWzDoUsuniecia));

                        var currencyId = currencyRepository.QueryDefaultCurrencyId();

                        // The reservation uses the default currency at rate 1.0 with rate table 0.
                        var request = new UtworzRezerwacjeCommand()
                        {
                            UserId = command.UserId,
                            KontrahentId = command.KontrahentId,
                            PozycjeRezerwacji = pozycje.ToArray(),
                            Waluta = new WalutaDto()
                            {
                                NumerWaluty = currencyId,
                                Kurs = 1.0M,
                                TabelaKursowId = 0
                            }
                        };

                        handler.Handle(request);
                        var wynik = request.Result;
                        conn.Commit();
                    }
                    catch (Exception ex)
                    {
                        transakcja.Rollback();
                        throw new FailedToHandleWarehouseLacksOnWzDocumentException(command.DokMagId, ex);
                    }

                }
            }
        }
    }
}
