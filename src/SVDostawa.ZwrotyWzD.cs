/*
 * Handles supplier deliveries and returns to suppliers in PostgreSQL. It edits and deletes
 * delivery documents and their positions, closes deliveries that are still being received, lists
 * online suppliers, updates prices in bulk, and creates return documents and their positions. Most
 * public methods open their own connection through GetConnectionPostG and start a transaction.
 * They run their steps, then commit; on an exception they roll back, log through SVLog, and return
 * false, 0 or an empty string. Internal and private methods take an open connection and leave the
 * commit to the caller. This lets the public wrappers combine several of them into one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using SelroTro.Ogolne;
using Dapper;
using System.Text;

namespace SelroTro.MotoDB
{
    public partial class SVDostawa : SVDBManager
    {

        #region Publiczne
        /// <param name="lokalizacjaZwroty">Lokalizacja wraz z informacją ile towaru brakuje</param>
        private void SzukajUsunBraki(int pz_id, decimal ilosc, int uzyt_id, int sposob_podsumowania,
            string uwagi, PgSqlConnection conn, out LokalizacjaZwroty[] lokalizacjaZwroty)
        {
            // The out array is cleared first so it is assigned even when no matching issue row
            // exists. In that case the method returns with it still null and throws nothing.
            lokalizacjaZwroty = null;

            // Finds issue positions (documents of kind 'C') whose source link in pozycja_zrodlo
            // points to the given receipt position, with the issue document id and its branch.
            PgSqlCommand dkQuery = new PgSqlCommand(
                @"select pbr.poz_id, pbr.ilosc, pbr.dokmag_id, pzr.pozzr_id, dbr.filia_id
												from pozycja_zrodlo pzr, pozycja pbr, dokument_mag dbr
												where pbr.dokmag_id=dbr.dokmag_id and pzr.poz_id=pbr.poz_id and dbr.rodzaj='C'
												and pzr.pz_id=" + pz_id.ToString()
                , conn);

            var dr = dkQuery.ExecuteReader();
            bool zaktualizowano = true;
            // Only the first row is used, so any further issue positions tied to the same pz_id
            // are left untouched. With no rows zaktualizowano keeps its initial true and no
            // exception follows.
            if (dr.HasRows)
            {
                dr.Read();
                // Identifier columns are read as decimal and narrowed to int.
                int poz_id = (int)dr.GetDecimal(0);
                Decimal ilosc_z_rozchodu = dr.GetDecimal(1);
                int dokwz_id = (int)dr.GetDecimal(2);
                int pozzr_id = (int)dr.GetDecimal(3);
                int filia_z_wz = (int)dr.GetDecimal(4);

                // Passes the caller's quantity and the branch taken from the issue document, with
                // 0 and false in the fixed arguments. The locations found come back through
                // lokalizacjaZwroty.
                zaktualizowano = AktualizujPozycjeBraki_WZD(dokwz_id, 0, poz_id,
                   ilosc, uzyt_id, sposob_podsumowania, filia_z_wz,
                    false, uwagi, conn, out lokalizacjaZwroty);
            }
            // The reader is closed before any exception is thrown, so the connection is free for
            // the caller's rollback.
            dr.Close();
            // A failed shortage update throws, so the caller rolls the whole edit back.
            if (!zaktualizowano)
                throw new Exception("Błąd aktualizacji braków, pz_id = " + pz_id);

        }

        /// <summary>
        /// Usunięcie pozycji na w trakcie przyjmowania dostawy 
        /// </summary>
        /// <param name="poz_id">Usuwana pozycja</param>		
        /// <param name="pozreg_id">Regeneracja do usunięcia - domyślnie 0</param>
        /// <param name="kaucja">Czy kaucja? - domyślnie false</param>
        public bool UsunPozycjeDostawy(int poz_id, int pozreg_id, bool kaucja, int uzyt_id)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                // All deletions and stock changes share this transaction, so a failure at any step
                // leaves the delivery unchanged.
                PgSqlTransaction trans = conn.BeginTransaction();

               var pozycjaSql = "select * from pozycja where poz_id=:pid";
               
                // Removes commission links for every row sharing the deleted position's
                // poz_id_org, not only the deleted row's own link.
                string strDelPomDostawy =
                        "delete from pozycja_pz_komis where poz_id_org in (select poz_id_org from pozycja where poz_id=:pid)";
                string strDelPozycje =
                    "delete from pozycja where poz_id = :pid";
                string strKauPozDostawy =
                    "update pozycja set reg_id = null where reg_id = :pid";
                string strDelMarzaFifo = "delete from POZYCJA_DOSTAWA_CENY_ZBYTU where poz_id = :pid";
                string strDelSkan = "delete from dostawa_poz_skanowanie where poz_id = :pid";

                try
                {

                    PgSqlCommand pzQuery = new PgSqlCommand(pozycjaSql, conn);
                    pzQuery.Parameters.AddWithValue("pid", poz_id);

                    DataSet dsPozycja = new DataSet();
                    new PgSqlDataAdapter(pzQuery).Fill(dsPozycja);

                    // Rows[0] throws when the position does not exist. The catch then rolls back
                    // and the method returns false.
                    DataRow drPozycja = dsPozycja.Tables[0].Rows[0];

                    var svArtykul = new SVArtykul();
                    // Delivery stock for the article in the position's warehouse is lowered by the
                    // quantity the position held in the delivery; e.g. ilosc_w_dostawie 5 gives a
                    // change of -5.
                    svArtykul.AktualizujStanDostawy(
                        Convert.ToInt32(drPozycja["art_id"]),
                        -Convert.ToDecimal(drPozycja["ilosc_w_dostawie"]),
                        Convert.ToInt32(drPozycja["nr_magazynu_poz"]),
                        conn);

                    // Dependent rows (FIFO sale prices, commission links, scan records) are
                    // removed before the position row itself.
                    PgSqlCommand pzCommand = new PgSqlCommand(strDelMarzaFifo, conn);
                    pzCommand.Parameters.AddWithValue("pid", poz_id);
                    pzCommand.ExecuteNonQuery();
                    
                    pzCommand = new PgSqlCommand(strDelPomDostawy, conn);
                    pzCommand.Parameters.AddWithValue("pid", poz_id);
                    pzCommand.ExecuteNonQuery();
                    
                    pzCommand = new PgSqlCommand(strDelSkan, conn);
                    pzCommand.Parameters.AddWithValue("pid", poz_id);
                    pzCommand.ExecuteNonQuery();
                    
                    // The command built for scans is reused with new text, and its pid parameter
                    // still holds poz_id.
                    pzCommand.CommandText = strDelPozycje;
                    pzCommand.ExecuteNonQuery();

                    if (pozreg_id != 0)
                    {
                        // The regeneration row is read with the same select by swapping the
                        // parameter value to pozreg_id.
                        pzQuery.Parameters["pid"].Value = pozreg_id;
                        dsPozycja = new DataSet();
                        new PgSqlDataAdapter(pzQuery).Fill(dsPozycja);

                        drPozycja = dsPozycja.Tables[0].Rows[0];
                        // Unlike the main position, the regeneration's stock change is taken from
                        // its ilosc column, not ilosc_w_dostawie.
                        svArtykul.AktualizujStanDostawy(
                             Convert.ToInt32(drPozycja["art_id"]),
                             -Convert.ToDecimal(drPozycja["ilosc"]),
                             Convert.ToInt32(drPozycja["nr_magazynu_poz"]),
                             conn);
                        
                        // pzCommand still carries the position delete text, so this removes the
                        // regeneration row itself.
                        pzCommand.Parameters["pid"].Value = pozreg_id;
                        pzCommand.ExecuteNonQuery();
                    }

                    if (kaucja)
                    {
                        // Clears reg_id on rows pointing at the current parameter value. That
                        // value is poz_id, or pozreg_id when a regeneration was removed above.
                        pzCommand.CommandText = strKauPozDostawy;
                        pzCommand.ExecuteNonQuery();
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // The caller only sees false; the details go to the error log.
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("UsunPozycjeDostawy", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Ustawia znacznik aktulizacji PZ.
        /// </summary>
        internal void UstawStatusAktualizacjiDokumentuPZ(int dokmag_id, bool aktualizacja_cenZak, char aktualizacja_zam,
            PgSqlConnection conn_source)
        {
            // Builds a three-character flag. The first character is the purchase price update (T
            // or N), the second is always N, and the third is the character passed for orders;
            // e.g. true and 'T' give "TNT".
            string znacznik_aktualizacji = aktualizacja_cenZak ? "T" : "N";
            znacznik_aktualizacji += "N"; //aktualizacja_cen
            znacznik_aktualizacji += aktualizacja_zam.ToString();

            // Runs on the caller's connection, which is left open; any commit belongs to the
            // caller.
            var pgUpdDokWz = new PgSqlCommand(
                "update dokument_mag set aktualizacja_pz = :akt where dokmag_id = :dmid", conn_source);
            pgUpdDokWz.Parameters.AddWithValue("akt", znacznik_aktualizacji);
            pgUpdDokWz.Parameters.AddWithValue("dmid", dokmag_id);
            pgUpdDokWz.ExecuteNonQuery();
        }

        /// <summary>
        /// Aktualizuje dane dotyczące dokumentu magazynowego PZ
        /// </summary>
        /// <param name="doksp_id">dokument, który będzie aktualizowany</param>
        /// <param name="kontr_id">kontrahent z którego otrzymały artykuły z dostawy</param>
        /// <param name="dataTrans">data transakcji, dostawy</param>
        /// <param name="nr_waluty">domyślnie 841 (PLN)</param>
        /// <param name="kurs">domyślnie 1.0000</param>
        /// <param name="netto">netto dostawy</param>
        /// <param name="vat">należne vat dla dostawy</param>
        /// <param name="nr_sposobu_platnosci">domyślnie -1 (gotówka)</param>
        /// <param name="termin_platnosci">domyślnie 1900-01-01</param>
        /// <param name="uwagi">dodatkowe uwagi do dostawy</param>
        /// <param name="drukowanie_uwag">czy drukować uwagi "T" - tak lub "N" - nie</param>
        /// <param name="numer_fakDost">podajemy numer faktury dostawcy</param>
        /// <param name="id_tabeli_kursu">wartość 0</param>
        /// <param name="wartosc">wartość dostawy</param>
        /// <param name="uzyt_id">aktualny użytkownik systemu enova</param>
        /// <param name="sposob_podsumowania">0,1 - różnica na korektę</param>
        public bool AktualizujPzD(int doksp_id, int kontr_id, DateTime dataTrans, Int32 nr_waluty,
            Decimal kurs, Decimal netto, Decimal vat, int nr_sposobu_platnosci, DateTime termin_platnosci, string uwagi,
            char drukowanie_uwag, string numer_fakDost, int id_tabeli_kursu, Decimal wartosc, int uzyt_id,
            int sposob_podsumowania, int filia_id, bool zerowy_vat, string kontr_skrot, string numerPzD,
            char? rodzaj_pz = null)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                SVDokument svDokument = new SVDokument();

                try
                {
                    // The document's status is checked first. A delivery with status 'W' is
                    // reported as success without editing anything or committing.
                    var rodzajQuery = new PgSqlCommand("select status from dokument_sp where doksp_id =  " + doksp_id.ToString(), conn);
                    var x = rodzajQuery.ExecuteScalar();

                    if (x != null && x.ToString() == "W")
                    {
                        return true;
                    }
                    // With zerowy_vat the VAT sent to the edit is forced to 0, whatever the caller
                    // passed, and the same flag is then stored on the delivery.
                    if (zerowy_vat)
                        vat = 0;

                    // The header edit and the zero-VAT flag run in one transaction, so either both
                    // are saved or neither is.
                    svDokument.EdytujDokumentDostawy(doksp_id, kontr_id, dataTrans, nr_waluty, kurs, netto, vat, nr_sposobu_platnosci, termin_platnosci,
                        uwagi, drukowanie_uwag, uzyt_id, numer_fakDost, id_tabeli_kursu, wartosc, kontr_skrot, conn, rodzaj_pz);

                    UstawZnacznikZerowyVatNaDostawie(doksp_id, zerowy_vat, conn);

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    var logError = new SVLog();
                    // Errors from this method are logged under the label EdytujDokumentDostawy.
                    logError.ZapiszBlad("EdytujDokumentDostawy", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes a delivery that is still being received. It switches the sales document's kind
        /// and clears the flags of the matching warehouse receipt, all in one transaction.
        /// </summary>
        public void ZakonczPrzyjmowanieWTrakcieDostawy(int dokDostId)
        {
            using (var connection = (PgSqlConnection)GetConnectionPostG())
            {
                var trans = connection.BeginTransaction();

                try
                {
                    // Only a document still of kind 'Q' is switched to 'D'. For any other kind the
                    // update changes nothing, and the remaining steps still run.
                    connection.Execute(
                        "UPDATE dokument_sp SET rodzaj = 'D' WHERE doksp_id = :dokspId and rodzaj = 'Q'",
                        new { dokspId = dokDostId });

                    // The warehouse document is matched by text: its nr_dok_powiazanego must equal
                    // the delivery's linked number, a hyphen, and the delivery's own number; e.g.
                    // "A1" and "7" give "A1-7". QuerySingleOrDefault yields null when nothing
                    // matches and throws for more than one match, which lands in the catch.
                    var dokmagId = connection.QuerySingleOrDefault<int?>(
                        "SELECT dm.dokmag_id " +
                        " FROM dokument_sp ds, mbiz.dokument_mag dm " +
                        "where CONCAT(ds.NR_DOK_POWIAZANEGO,'-',ds.NUMER) =  dm.nr_dok_powiazanego " +
                        "and dm.rodzaj = 'C' and ds.doksp_id = :dokspId",
                        new { dokspId = dokDostId });

                    if (dokmagId != null)
                    {
                        // Sets znacznik_mag to 0, clearing every flag on it, not just one.
                        connection.Execute(
                            "UPDATE dokument_mag SET znacznik_mag = 0 WHERE dokmag_id = :dokmagId",
                            new { dokmagId });
                    }

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed. The method returns normally either way, so
                    // a caller cannot tell a rollback from success.
                    trans.Rollback();
                    var logErr = new SVLog();
                    logErr.ZapiszBlad("ZakonczPrzyjmowanieWTrakcieDostawy", "dokDostId=" + dokDostId.ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Returns the ids of active online suppliers of a branch that have document download
        /// enabled and no interface assigned.
        /// </summary>
        public DataTable PobierzDostawcowInternetowych(int filia_id)
        {
            string queryString =
                @"SELECT dd.kontr_ID
							FROM DOSTAWCA_ONLINE dd
							WHERE dd.pobierz_dokumenty='T' 
								AND dd.AKTYWNY='T' 
								AND dd.interfejs_id IS NULL
								AND dd.filia_id=" + filia_id;

            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // The adapter fills a detached DataSet, so the returned table stays usable after
                // the connection is disposed.
                new PgSqlDataAdapter(new PgSqlCommand(queryString, conn)).Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Lists active online suppliers of a branch with stock and price checking enabled and no
        /// interface. Each row has the contractor's short name, mpf and gp flags, and every
        /// supplier column.
        /// </summary>
        public DataTable ZwrocDostawcowOnLineStanCeny(int filia_id)
        {
            string queryString =
                @"SELECT k.kontr_ID, k.skrot, k.mpf, k.gp, dd.* 
													FROM DOSTAWCA_ONLINE dd, kontrahent k
													WHERE dd.kontr_id=k.kontr_id 
                                                        AND dd.interfejs_id IS NULL    
                                                        AND dd.sprawdzaj_stan_cene='T' 
                                                        AND dd.AKTYWNY='T' 
                                                        AND dd.filia_id=" + filia_id;
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                new PgSqlDataAdapter(new PgSqlCommand(queryString, conn)).Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Same join as ZwrocDostawcowOnLineStanCeny, but limited to contractors with mpf = 'T' and
        /// without the interfejs_id filter, so suppliers with an interface are included too. The
        /// branch is bound as a parameter.
        /// </summary>
        public DataTable ZwrocDostawceMpf(int filiaId)
        {
            string queryString =
            @"SELECT k.kontr_ID, k.skrot, k.mpf, k.gp, dd.* 
													FROM DOSTAWCA_ONLINE dd, kontrahent k
													WHERE dd.kontr_id=k.kontr_id and
															dd.sprawdzaj_stan_cene='T' and dd.AKTYWNY='T' and k.mpf = 'T' and dd.filia_id= :filiaId";
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                new PgSqlDataAdapter(new PgSqlCommand(queryString, conn)
                {
                    Parameters =
                        {
                            {"filiaId", filiaId}
                        }
                }).Fill(ds);
                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Aktualizuj cenę cyvedoru na pozycjach dokumentu w którym są co najmniej jakieś przyjęcia
        /// </summary>
        public void AktualizujCenyPzw(string[] listaCyvedor, Decimal[] listaCen)
        {
            // Both lists are turned into SQL literal lists. If either comes back empty, the method
            // returns without touching the database.
            var cyvedory = ZwrocWartosciPolaString(listaCyvedor);
            var ceny = ZwrocWartosciPolaDecimal(listaCen);
            if (string.IsNullOrEmpty(cyvedory) || string.IsNullOrEmpty(ceny))
            {
                return;
            }

            // UNNEST over the two arrays pairs them by position, so listaCyvedor[i] gets
            // listaCen[i]; e.g. {"AS 541","CC 51"} with {10.5, 3} sets AS 541 to 10.5 and CC 51 to
            // 3. When the lengths differ, PostgreSQL pads the shorter array with NULL. Only
            // positions on documents of kind '(' with ilosc_na_stanie > 0, whose article has a
            // matching nr_cyvedor, are updated.
            var szablon = string.Format(
                            @"update pozycja set cena = b.cena from (
					select 
						p.poz_id, c.cena 
					from 
						dokument_mag d join pozycja p on d.dokmag_id = p.dokmag_id and d.rodzaj = '('
						and p.ilosc_na_stanie > 0 join artykul a on a.art_id = p.art_id 
						join (SELECT nrcyvedor, cena FROM UNNEST(ARRAY[{0}],ARRAY[{1}]) as ceny(nrcyvedor, cena)) c on c.nrcyvedor = a.nr_cyvedor		
				) b where b.poz_id = pozycja.poz_id", cyvedory, ceny);

            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                // The whole update is one statement, run without an explicit transaction.
                using (PgSqlCommand cmd = new PgSqlCommand(szablon, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the distinct cyvedor numbers of articles on the given document's positions,
        /// skipping positions with status 'S'. The order is whatever the database returns.
        /// </summary>
        public string[] ZwrocPozycjeNaRw(int dokspId)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                using (PgSqlCommand cmd = new PgSqlCommand(
                    "select distinct a.nr_cyvedor from pozycja p " +
                    "join artykul a on a.art_id = p.art_id and p.status <> 'S'" +
                    " and p.doksp_id = :dokspId", conn))
                {
                    cmd.Parameters.Add("dokspId", dokspId);

                    using (PgSqlDataReader rs = cmd.ExecuteReader())
                    {
                        List<String> wynik = new List<String>();

                        while (rs.Read())
                        {
                            var moto = rs.GetString(0);
                            wynik.Add(moto);
                        }
                        return wynik.ToArray();
                    }
                }
            }
        }
        #endregion Publiczne

        #region Prywatne
        /// <summary>
        /// Zwraca zserializowaną wartość np. 10.00, 10.92
        /// </summary>
        protected string ZwrocWartosciPolaDecimal(IEnumerable<decimal> wartosci)
        {
            var wynik = new StringBuilder();
            foreach (var wartosc in wartosci)
            {
                // decimal.ToString() follows the current culture, so a comma decimal separator is
                // swapped for a dot to form a SQL numeric literal; e.g. 10.92 printed as "10,92"
                // becomes "10.92".
                wynik.AppendFormat("{0},", wartosc.ToString().Replace(",", "."));
            }

            var szablon = string.Empty;
            if (wynik.IsNotEmpty())
            {
                // Every value is followed by a comma, so the final character is dropped. With no
                // values szablon keeps its empty start value.
                szablon = wynik.Remove(wynik.Length - 1, 1).ToString();
            }

            return szablon;
        }

        /// <summary>
        /// Zwraca zserializowaną wartość np. 'AS 541', 'CC 51'
        /// </summary>
        protected string ZwrocWartosciPolaString(IEnumerable<string> wartosci)
        {
            var wynik = new StringBuilder();
            foreach (var wartosc in wartosci)
            {
                // Each value is quoted, and any apostrophe becomes a backtick so it cannot end the
                // literal early. For example "O'K" becomes 'O`K', which then matches only a number
                // stored with the backtick. A null element throws here.
                wynik.AppendFormat("'{0}',", wartosc.Replace("'", "`"));
            }

            var szablon = string.Empty;
            if (wynik.IsNotEmpty())
            {
                szablon = wynik.Remove(wynik.Length - 1, 1).ToString();
            }

            return szablon;
        }
        #endregion Prywatne

        /// <summary>
        /// Usuwa dokument PZ W TRAKCIE DOSTAWY
        /// </summary>
        public bool SkasujDokumentDostawy(int doksp_id, bool permanentnie, bool z_pozycjami, int uzyt_id)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    SVDokument obiektDokument = new SVDokument();

                    // Claims linked to this document's deposit notes are removed first, because
                    // their subquery needs the nota_kaucyjna rows deleted two steps later.
                    PgSqlCommand notKaucyjne = new PgSqlCommand("delete from wierzytelnosc where nota_id in (select nota_id from " +
                        "nota_kaucyjna where doksp_id=" + doksp_id.ToString() + ")", conn);
                    notKaucyjne.ExecuteNonQuery();

                    // Note lines tied to any position of the document are removed next, before the
                    // notes they belong to.
                    notKaucyjne = new PgSqlCommand("delete from nota_pozycja where poz_id in (select p.poz_id from" +
                        " dokument_sp d,pozycja p where d.doksp_id=p.doksp_id and d.doksp_id=" + doksp_id.ToString() +
                        ")", conn);
                    notKaucyjne.ExecuteNonQuery();

                    notKaucyjne = new PgSqlCommand("delete from nota_kaucyjna where doksp_id=" +
                        doksp_id.ToString(), conn);
                    notKaucyjne.ExecuteNonQuery();

                    // The document itself goes last, on the same connection and transaction, with
                    // permanentnie and z_pozycjami passed through.
                    obiektDokument.SkasujDokument(doksp_id, false, permanentnie,
                        z_pozycjami, uzyt_id, conn);

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // If any step fails, nothing is deleted and the caller gets false.
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("SkasujDokumentDostawy", "doksp_id=" + doksp_id.ToString(), ex);

                    return false;
                }
            }
        }

        /// <summary>
        /// Wykonuje polecenie PostgreSQL, w ramach globalnej transakcji.
        /// </summary>
        internal string ZapiszNoweWzDZwrot(int kontr_id, decimal netto, decimal vat, string uwagi,
            char drukowanie_uwag, decimal kurs, int nr_waluty, int id_tab_kursu,
            int uzyt_id, int filia_id, int nr_magazynu, string nr_dokumentu_powiazanego, int sposob_pods,
            string nr_fakt_dostawcy, PgSqlConnection conn, out int dokWZZwrotu_id)
        {
            NumberFormatInfo numberformat = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            numberformat.NumberDecimalSeparator = ".";

            SVDokument dokMag = new SVDokument();
            string numcwl = "";
            dokWZZwrotu_id = 0;

            // The branch's number format for kind 'V' is cut at its first space, and "
            // PRZYGOTOWANIE" is appended; e.g. "AB 1/C" becomes "AB PRZYGOTOWANIE". A format with
            // no space makes IndexOf return -1, and Substring then throws.
            numcwl = PobierzFormatNumeru('V', filia_id, conn);
            numcwl = numcwl.Substring(0, numcwl.IndexOf(' ')) + " PRZYGOTOWANIE";
            var status = ZnacznikDokMag.BRAK;

            // The document is created as kind 'V' with status 'Z' and the flag ZnacznikDokMag.BRAK
            // on the caller's connection. Its new id comes back through dokWZZwrotu_id, and
            // committing is up to the caller.
            dokWZZwrotu_id = dokMag.UtworzNowyDokumentMag('V', 'Z',
                    numcwl, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id, netto, vat,
                    nr_waluty, nr_magazynu, nr_dokumentu_powiazanego, id_tab_kursu, "", 'N', 'N',
                    0, filia_id, nr_fakt_dostawcy, status, 'N', conn);

            // Returns the provisional number, not the id; the id travels in the out parameter.
            return numcwl;
        }

        /// <summary>
        /// Creates a return document in its own transaction and can mark it as automatic. On any
        /// error it rolls back, logs, and returns an empty number with id 0.
        /// </summary>
        public string ZapiszNoweWzDZwrot(int kontr_id, decimal netto, decimal vat, string uwagi,
            char drukowanie_uwag, decimal kurs, int nr_waluty, int id_tab_kursu,
            int uzyt_id, int filia_id, int nr_magazynu, string nr_dokumentu_powiazanego,
            int sposob_pods, string nr_fakt_dostawcy, bool autoWzd, out int dokWZZwrotu_id)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    var result = ZapiszNoweWzDZwrot(kontr_id, netto, vat, uwagi, drukowanie_uwag,
                        kurs, nr_waluty, id_tab_kursu, uzyt_id, filia_id, nr_magazynu,
                        nr_dokumentu_powiazanego, sposob_pods, nr_fakt_dostawcy, conn, out dokWZZwrotu_id);

                    // The automatic flag is set inside the same transaction, so a failure here
                    // also discards the new document.
                    if (autoWzd)
                        UstawAutomatyczneWzd(conn, dokWZZwrotu_id);

                    trans.Commit();

                    return result;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("ZapiszNoweWzD_Zwrot", "", ex);

                    // The out id is reset because the inner call may already have assigned an id
                    // that the rollback has now removed.
                    dokWZZwrotu_id = 0;
                    return "";
                }
            }
        }

        /// <summary>
        /// Adds 8192 to the document's znacznik_mag on the given connection. Because this is
        /// addition rather than a bitwise set, a second call on the same document adds it again.
        /// </summary>
        public void UstawAutomatyczneWzd(PgSqlConnection polaczenie, int dokmagId)
        {
            using (PgSqlCommand ustawWzdCmd = new PgSqlCommand(
                       string.Format("update dokument_mag set znacznik_mag = (znacznik_mag + {0} ) where dokmag_id= :dokmag_id",
                        8192), polaczenie))
            {
                ustawWzdCmd.Parameters.Add(":dokmag_id", dokmagId);

                ustawWzdCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a return document under an id supplied by the caller, instead of going through
        /// SVDokument. It uses the same provisional number as ZapiszNoweWzDZwrot and commits in its
        /// own transaction.
        /// </summary>
        public string ZapiszNoweWzDZwrot_GdyBrak(int dokmag_id, int kontr_id, string uwagi, char drukowanie_uwag,
            int nr_waluty, int uzyt_id, int filia_id, int nr_magazynu, int sposob_pods)
        {
            NumberFormatInfo numberformat = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            numberformat.NumberDecimalSeparator = ".";

            SVDokument dokMag = new SVDokument();
            string numcwl = "";

            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    // Same provisional numbering as ZapiszNoweWzDZwrot, including the exception
                    // when the format has no space.
                    numcwl = PobierzFormatNumeru('V', filia_id, conn);
                    numcwl = numcwl.Substring(0, numcwl.IndexOf(' ')) + " PRZYGOTOWANIE";
                    char status = 'Z';

                    #region Tworzy nowy dokument.
                    try
                    {
                        // The new row has zero amounts and skonto, exchange rate 1, no linked
                        // document or order number, exchange table -1, znacznik_mag 0, and
                        // current_date for both dates. The caller's currency, warehouse and branch
                        // are kept.
                        PgSqlCommand pgInsDokZZM = new PgSqlCommand(
                            @"insert into dokument_mag(DOKMAG_ID, RODZAJ, STATUS, NUMER, DATA_WPROWADZENIA,
													UWAGI, DRUKOWANIE_UWAG, UZYT_ID, AKTUALIZACJA_CEN, KURS, KONTR_ID, NETTO, VAT, NR_WALUTY, 
													NR_MAGAZYNU, DATA_WYSTAWIENIA, NR_DOK_POWIAZANEGO, ID_TABELI_KURSU, NR_ZLECENIA, 
													DOCELOWO, DOK_SPRZEDAZY, skonto, filia_id,nr_fakt_dostawcy, znacznik_mag)
												values
													(:DOKMAG_ID, :RODZAJ, :STATUS, :NUMER, current_date,
													:UWAGI, :DRUKOWANIE_UWAG, :UZYT_ID, :AKTUALIZACJA_CEN, :KURS, :KONTR_ID, :NETTO, :VAT, :NR_WALUTY, 
													:NR_MAGAZYNU, current_date, :NR_DOK_POWIAZANEGO, :ID_TABELI_KURSU, :NR_ZLECENIA, 
													:DOCELOWO, :DOK_SPRZEDAZY, :SKONTO, :FILIA_ID,:nr_fakt_dostawcy, :znacznik_mag)", conn);

                        char druk_uwagi = 'N';
                        // Any value other than 'T' is stored as 'N'.
                        if (drukowanie_uwag == 'T') druk_uwagi = 'T';

                        pgInsDokZZM.Parameters.AddWithValue("DOKMAG_ID", dokmag_id);
                        pgInsDokZZM.Parameters.AddWithValue("RODZAJ", 'V');
                        pgInsDokZZM.Parameters.AddWithValue("STATUS", status);
                        pgInsDokZZM.Parameters.AddWithValue("NUMER", numcwl);
                        pgInsDokZZM.Parameters.AddWithValue("UWAGI", uwagi);
                        pgInsDokZZM.Parameters.AddWithValue("DRUKOWANIE_UWAG", druk_uwagi);
                        pgInsDokZZM.Parameters.AddWithValue("UZYT_ID", uzyt_id);
                        pgInsDokZZM.Parameters.AddWithValue("AKTUALIZACJA_CEN", 'N');
                        pgInsDokZZM.Parameters.AddWithValue("KURS", 1);
                        pgInsDokZZM.Parameters.AddWithValue("KONTR_ID", kontr_id);
                        // Money fields are bound explicitly as Double with value 0.
                        pgInsDokZZM.Parameters.Add("NETTO", PgSqlType.Double); pgInsDokZZM.Parameters["NETTO"].Value = 0;
                        pgInsDokZZM.Parameters.Add("VAT", PgSqlType.Double); pgInsDokZZM.Parameters["VAT"].Value = 0;
                        pgInsDokZZM.Parameters.AddWithValue("NR_WALUTY", nr_waluty);
                        pgInsDokZZM.Parameters.AddWithValue("NR_MAGAZYNU", nr_magazynu);

                        pgInsDokZZM.Parameters.AddWithValue("NR_DOK_POWIAZANEGO", "");
                        pgInsDokZZM.Parameters.AddWithValue("ID_TABELI_KURSU", -1);
                        pgInsDokZZM.Parameters.AddWithValue("NR_ZLECENIA", "");
                        pgInsDokZZM.Parameters.AddWithValue("DOCELOWO", 'Z');
                        pgInsDokZZM.Parameters.AddWithValue("DOK_SPRZEDAZY", 'N');
                        pgInsDokZZM.Parameters.Add("SKONTO", PgSqlType.Double); pgInsDokZZM.Parameters["SKONTO"].Value = 0;
                        pgInsDokZZM.Parameters.AddWithValue("FILIA_ID", filia_id);
                        pgInsDokZZM.Parameters.AddWithValue("nr_fakt_dostawcy", "");
                        pgInsDokZZM.Parameters.Add("znacznik_mag", PgSqlType.Int); pgInsDokZZM.Parameters["znacznik_mag"].Value = 0;

                        pgInsDokZZM.ExecuteNonQuery();
                    }
                    catch (Exception ex1)
                    {
                        // The inner catch logs under UtworzNowyDokumentMag and rethrows, so the
                        // outer catch also logs and rolls back. For example, an already used
                        // dokmag_id yields two log entries and an empty string.
                        SVLog exceptionZapis1 = new SVLog();
                        exceptionZapis1.ZapiszBlad("UtworzNowyDokumentMag", "", ex1);
                        throw;
                    }
                    #endregion


                    trans.Commit();

                    return numcwl;

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("ZapiszNoweWzDZwrot_GdyBrak", "dokmag_id = " + dokmag_id.ToString(), ex);

                    return "";
                }
            }
        }

        public int[] UtworzPozycjeZwrotuZRegeneracja(int art_id, int reg_id, int pozzr_id, int pozRegZr_id, DateTime dataPz, decimal ilosc,
            decimal cena, decimal cena_reg, Int32 nr_stawki_vat, int uzyt_id, int nr_magazynu, int dokWZD_id, string tryb, int kontr_id, int dokZt_id)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                SVPozycje pozycjeObj = new SVPozycje();

                try
                {
                    // The article and its regeneration are added with the same quantity and
                    // document, each with its own source position and price.
                    int pozWzId = UtworzPozycjeZwrotu(art_id, pozzr_id, dataPz, ilosc, cena, nr_stawki_vat, uzyt_id, nr_magazynu, dokWZD_id, tryb, kontr_id, dokZt_id, true, conn);
                    int pozRegWzId = UtworzPozycjeZwrotu(reg_id, pozRegZr_id, dataPz, ilosc, cena_reg, nr_stawki_vat, uzyt_id, nr_magazynu, dokWZD_id, tryb, kontr_id, dokZt_id, true, conn);

                    // A zero id means stock could not be blocked. Both positions are rolled back
                    // and {0, 0} is returned, the same shape as after an exception.
                    if (pozWzId == 0 || pozRegWzId == 0)
                    {
                        trans.Rollback();
                        return new int[2];
                    }

                    // The link between the two positions is stored only after both exist.
                    pozycjeObj.PrzypiszMapowanieRegeneracji(pozWzId, pozRegWzId, conn);

                    trans.Commit();
                    return new int[] { pozWzId, pozRegWzId };
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("UtworzPozycjeZwrotuZRegeneracja", "", ex);
                    return new int[2];
                }
            }
        }

        public int UtworzPozycjeZwrotu(int art_id, int pozzr_id, DateTime dataPz, decimal ilosc,
            decimal cena, Int32 nr_stawki_vat, int uzyt_id, int nr_mag, int dokWZD_id, string tryb, int kontr_id, int dokzt_id)
        {
            using (PgSqlConnection conn =
                GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    // Always asks for reservations to be taken into account when blocking stock.
                    int pozWzId = UtworzPozycjeZwrotu(art_id, pozzr_id, dataPz, ilosc, cena, nr_stawki_vat, uzyt_id, nr_mag, dokWZD_id, tryb, kontr_id, dokzt_id, true, conn);
                    // Rolls back on 0 because the internal method leaves the inserted position in
                    // place when blocking fails.
                    if (pozWzId == 0)
                    {
                        // wystapil blad w tworzeniu pozycji
                        trans.Rollback();
                    }
                    else
                    {
                        trans.Commit();
                    }

                    return pozWzId;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog blad = new SVLog();
                    blad.ZapiszBlad("UtworzNowaPozycjeZwrotu", "", ex);

                    return 0;
                }
            }
        }

        /// <summary>
        /// Wykonuje polecenie PostgreSQL, w ramach globalnej transakcji.
        /// Tworzy pozycję WZ na podstawie przekazanych parametrów. WStawia pozycje w trybie oczekujący i co ważne w ramach dokumentu o wskazanym numerze.
        /// </summary>
        internal int UtworzPozycjeZwrotu(int art_id, int pozzr_id, DateTime dataPz, decimal ilosc,
            decimal cena, Int32 nr_stawki_vat, int uzyt_id, int nr_mag, int dokmag_id, string tryb, int kontr_id, int dokzt_id, bool uwzgledniaj_rezerwacje, PgSqlConnection conn)
        {
            SVPozycje pozycje = new SVPozycje();

            // The position is inserted first, with fixed markers 'O', 'Z' and 'W' and zero or -1
            // defaults, because blocking stock needs its id.
            int pozwz_id = pozycje.UtworzNowaPozycje(dokmag_id, art_id, -1, ilosc, 0, cena,
                nr_stawki_vat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id,
                dokzt_id, 'O', 'Z', null, 'W', nr_mag, kontr_id, -1, "", -1, -1, 0, 0, conn);

            // When blocking fails the inserted row is not deleted here. The method returns 0, and
            // the caller's rollback undoes the insert.
            if (!ZablokujTowarDoZwrotu(pozwz_id, pozzr_id, dataPz, art_id, ilosc, nr_mag, tryb, uwzgledniaj_rezerwacje, conn))
            {
                return 0;
            }

            return pozwz_id;
        }
    }
}
