/*
 * Creates position rows in the PostgreSQL table pozycja, links them to sales documents and
 * recomputes the link summary stored on the warehouse or sales document header. The shorter
 * UtworzNowaPozycje overloads fill in defaults and forward to the full overload. The full overload
 * reads the VAT rate, optionally fetches MotoProfit data through PobierzDaneMotoProfit, inserts
 * the row, optionally adds a note, and writes a history entry. The Powiaz methods set doksp_id on
 * unlinked rows; after that, AnalizujPodpieciePozycji rebuilds docelowo, dok_sprzedazy,
 * nr_dok_powiazanego and status from the current rows. Except for PobierzDaneMotoProfit and
 * ZaladujPozycjeOczekujace, all database work goes through the caller's connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        /// <summary>
        /// Forwards uzyt_id as both the position user and the history user. It passes dost_id 0 and
        /// uwagi "", so KONTR_ID is NULL and no note row is written. It passes wartosc_vat -1, so
        /// the VAT amount is computed from the rate. It passes cena_przed and ilosc_przed as -1 so
        /// both are stored as NULL, and srednia_cena_zakupu as 0.
        /// </summary>
        internal int UtworzNowaPozycje(int dokmag_id, int art_id, int koryg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int nr_stawki_vat, decimal rabat_procentowy, char sztywna_cena, decimal ilosc_na_stanie, DateTime data_zmiany_stanu, int id_zastepowanego, int uzyt_id, int doksp_id, char status, char docelowo, string zmieniona_nazwa, char zrodlo, int nr_magazynu, decimal cena_bez_wyprzedazy, PgSqlConnection conn)
        {
            return UtworzNowaPozycje(dokmag_id, art_id, koryg_id, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, ilosc_na_stanie, data_zmiany_stanu, id_zastepowanego, uzyt_id, uzyt_id, doksp_id, status, docelowo, zmieniona_nazwa, zrodlo, nr_magazynu, 0, -1, "", -1, -1, 0, cena_bez_wyprzedazy, conn);
        }

        /// <summary>
        /// Delegates to SVSprzedaz.PodsumujDokument on a connection obtained from a new
        /// SVDBManager, not on a caller-supplied connection.
        /// </summary>
        public void PodsumujDokument(int docId, bool mag_sp, int sposobPodsumowania, int uzyt_id)
        {
            new SVSprzedaz().PodsumujDokument(docId, mag_sp, sposobPodsumowania, uzyt_id, new SVDBManager().GetConnectionPostG());
        }

        /// <summary>
        /// Same as the full overload, except that uzyt_id is also used as uzyt_id_hist. Every other
        /// value, including the -1 sentinels for wartosc_vat, cena_przed and ilosc_przed, passes
        /// through unchanged.
        /// </summary>
        internal int UtworzNowaPozycje(int dokmag_id, int art_id, int koryg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int nr_stawki_vat, decimal rabat_procentowy, char sztywna_cena, decimal ilosc_na_stanie, DateTime data_zmiany_stanu, int id_zastepowanego, int uzyt_id, int doksp_id, char status, char docelowo, string zmieniona_nazwa, char zrodlo, int nr_magazynu, int dost_id, decimal wartosc_vat, string uwagi, decimal cena_przed, decimal ilosc_przed, decimal srednia_cena_zakupu, decimal cena_bez_wyprzedazy, PgSqlConnection conn)
        {
            return UtworzNowaPozycje(dokmag_id, art_id, koryg_id, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, ilosc_na_stanie, data_zmiany_stanu, id_zastepowanego, uzyt_id, uzyt_id, doksp_id, status, docelowo, zmieniona_nazwa, zrodlo, nr_magazynu, dost_id, wartosc_vat, uwagi, cena_przed, ilosc_przed, srednia_cena_zakupu, cena_bez_wyprzedazy, conn);
        }

        /// <summary>
        /// Several parameters use sentinels that become NULL columns: ids of 0 or less,
        /// DateTime.MinValue, an empty or null name, and -1 for cena_przed or ilosc_przed. A
        /// wartosc_vat of -1 means the amount is computed here. Returns the new poz_id.
        /// </summary>
        internal int UtworzNowaPozycje(int dokmag_id, int art_id, int koryg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int nr_stawki_vat, decimal rabat_procentowy, char sztywna_cena, decimal ilosc_na_stanie, DateTime data_zmiany_stanu, int id_zastepowanego, int uzyt_id, int uzyt_id_hist, int doksp_id, char status, char docelowo, string zmieniona_nazwa, char zrodlo, int nr_magazynu, int dost_id, decimal wartosc_vat, string uwagi, decimal cena_przed, decimal ilosc_przed, decimal srednia_cena_zakupu, decimal cena_bez_wyprzedazy, PgSqlConnection conn)
        {

            try
            {
                decimal vat = 0;
                string oznaczenieVAT = "";
                // If no rate row matches nr_stawki_vat, vat stays 0 and OZNACZENIE_VAT is stored
                // as "", so a computed VAT amount comes out as 0.
                PgSqlDataReader rdr = new PgSqlCommand("select * from s_stawka_vat where nr_stawki_vat=" + nr_stawki_vat, conn).ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    vat = decimal.Parse(rdr.GetValue(rdr.GetOrdinal("procent_vat")).ToString());
                    oznaczenieVAT = rdr.GetValue(rdr.GetOrdinal("oznaczenie")).ToString();
                }
                rdr.Close();

                bool czykoszt = new PgSqlCommand("select rodzaj from artykul where art_id=" + art_id, conn).ExecuteScalar().ToString() == "K";

                // The insert ends with "returning poz_id", which lets ExecuteScalar below return
                // the new key. Every :name placeholder must get exactly one parameter in the
                // branches that follow.
                PgSqlCommand cmd0 = new PgSqlCommand("insert into pozycja (DOKMAG_ID, ART_ID, KORYG_ID, ILOSC,ILOSC_W_DOSTAWIE, \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tCENA, WARTOSC_VAT, NR_STAWKI_VAT,\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tRABAT_PROCENTOWY, SZTYWNA_CENA, ILOSC_NA_STANIE, DATA_ZMIANY_STANU, \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tID_ZASTEPOWANEGO, UZYT_ID, DOKSP_ID, STATUS, DOCELOWO, ZMIENIONA_NAZWA,\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tZRODLO, NR_MAGAZYNU_POZ, OZNACZENIE_VAT, kontr_ID, ZNACZNIK, cena_przed, ilosc_przed, srednia_cena_zakupu, wyprzedaz_poz, cena_bez_wyp, motoprofitsegment, motoprofitmnoznik, przemnozonybonuswarsztat ) \t\t\t\t\t\t\t\t\t\t\t\t\t\t\tvalues (:DOKMAG_ID, :ART_ID, :KORYG_ID, :ILOSC,:ILOSC_W_DOSTAWIE, \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t:CENA, :WARTOSC_VAT, :NR_STAWKI_VAT,\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t:RABAT_PROCENTOWY, :SZTYWNA_CENA, :ILOSC_NA_STANIE, :DATA_ZMIANY_STANU,\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t:ID_ZASTEPOWANEGO, :UZYT_ID, :DOKSP_ID, :STATUS, :DOCELOWO,\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t:ZMIENIONA_NAZWA,:ZRODLO, :NR_MAGAZYNU_POZ, :OZNACZENIE_VAT, :KONTR_ID, \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t:ZNACZNIK, :cena_przed, :ilosc_przed, :srednia_cena_zakupu, :wyprzedaz_poz, :cena_bez_wyp, :segment_moto_profit, :mnoznik_moto_profit, :przemnozony_bonus_warsztat) returning poz_id", conn);

                if (dokmag_id > 0)
                    cmd0.Parameters.AddWithValue("DOKMAG_ID", dokmag_id);
                else
                    cmd0.Parameters.AddWithValue("DOKMAG_ID", DBNull.Value);
                cmd0.Parameters.AddWithValue("ART_ID", art_id);
                decimal bonusWykonczeniowyWarsztat = 0;
                decimal mnoznikMotoProfit = 0;
                string segmentMotoProfit = null;
                // The MotoProfit lookup runs whenever doksp_id is positive. Its values are written
                // only when koryg_id is also positive, as the branch at 74 shows.
                if (doksp_id > 0)
                {
                    cmd0.Parameters.AddWithValue("DOKSP_ID", doksp_id);
                    DataRow motoProfitData = PobierzDaneMotoProfit(doksp_id, art_id);
                    if (motoProfitData != null)
                    {
                        bonusWykonczeniowyWarsztat = motoProfitData["bonusWar"].ToDecimal();
                        segmentMotoProfit = motoProfitData["segment"].ToString();
                        mnoznikMotoProfit = motoProfitData["mnoznik"].ToString() != null ? motoProfitData["mnoznik"].ToDecimal() : 0;
                    }
                }
                else
                    cmd0.Parameters.AddWithValue("DOKSP_ID", DBNull.Value);
                if (koryg_id > 0)
                    cmd0.Parameters.AddWithValue("KORYG_ID", koryg_id);
                else
                    cmd0.Parameters.AddWithValue("KORYG_ID", DBNull.Value);

                // Example: with bonusWar 5 and mnoznik 1.5, przemnozony_bonus_warsztat is 7.5.
                // With mnoznik 0, the bonus is stored unmultiplied as 5. If either id is not
                // positive, all three MotoProfit columns are NULL.
                if (koryg_id > 0 && doksp_id > 0)
                {
                    cmd0.Parameters.AddWithValue("segment_moto_profit", segmentMotoProfit);
                    cmd0.Parameters.AddWithValue("mnoznik_moto_profit", mnoznikMotoProfit);
                    cmd0.Parameters.AddWithValue("przemnozony_bonus_warsztat", mnoznikMotoProfit != 0 ? bonusWykonczeniowyWarsztat * mnoznikMotoProfit : bonusWykonczeniowyWarsztat);
                }
                else
                {
                    cmd0.Parameters.AddWithValue("segment_moto_profit", DBNull.Value);
                    cmd0.Parameters.AddWithValue("mnoznik_moto_profit", DBNull.Value);
                    cmd0.Parameters.AddWithValue("przemnozony_bonus_warsztat", DBNull.Value);
                }

                cmd0.Parameters.AddWithValue("ILOSC", ilosc);
                cmd0.Parameters.AddWithValue("ILOSC_W_DOSTAWIE", ilosc_w_dostawie);
                cmd0.Parameters.AddWithValue("CENA", cena);
                decimal x = wartosc_vat;
                // Example with -1 passed in: cena 10.00, ilosc 3 and vat 23 give 30 × 23 / 100 =
                // 6.90. A raw value of 0.125 rounds away from zero to 0.13. Any other value,
                // including 0, is stored as given.
                if (wartosc_vat == -1)
                    x = Math.Round((cena * ilosc) * vat / 100m, 2, MidpointRounding.AwayFromZero);
                cmd0.Parameters.AddWithValue("WARTOSC_VAT", x);
                cmd0.Parameters.AddWithValue("NR_STAWKI_VAT", nr_stawki_vat);
                cmd0.Parameters.AddWithValue("RABAT_PROCENTOWY", rabat_procentowy);
                cmd0.Parameters.AddWithValue("SZTYWNA_CENA", sztywna_cena);
                cmd0.Parameters.AddWithValue("ILOSC_NA_STANIE", ilosc_na_stanie);
                cmd0.Parameters.AddWithValue("srednia_cena_zakupu", srednia_cena_zakupu);
                if (data_zmiany_stanu != DateTime.MinValue)
                    cmd0.Parameters.AddWithValue("DATA_ZMIANY_STANU", data_zmiany_stanu);
                else
                    cmd0.Parameters.AddWithValue("DATA_ZMIANY_STANU", DBNull.Value);
                if (id_zastepowanego > 0)
                    cmd0.Parameters.AddWithValue("ID_ZASTEPOWANEGO", id_zastepowanego);
                else
                    cmd0.Parameters.AddWithValue("ID_ZASTEPOWANEGO", DBNull.Value);
                // A negative user id is clamped to 0. The clamped value is also the one written
                // into the history entry below.
                if (uzyt_id < 0)
                    uzyt_id = 0;
                cmd0.Parameters.Add("UZYT_ID", PgSqlType.Int);
                cmd0.Parameters["UZYT_ID"].Value = uzyt_id;
                cmd0.Parameters.AddWithValue("STATUS", status);
                cmd0.Parameters.AddWithValue("DOCELOWO", docelowo);
                if (zmieniona_nazwa != null && zmieniona_nazwa != "")
                    cmd0.Parameters.AddWithValue("ZMIENIONA_NAZWA", zmieniona_nazwa);
                else
                    cmd0.Parameters.AddWithValue("ZMIENIONA_NAZWA", DBNull.Value);
                cmd0.Parameters.AddWithValue("ZRODLO", zrodlo);
                cmd0.Parameters.AddWithValue("NR_MAGAZYNU_POZ", nr_magazynu);
                cmd0.Parameters.AddWithValue("OZNACZENIE_VAT", oznaczenieVAT);
                cmd0.Parameters.Add("ZNACZNIK", PgSqlType.Int);
                cmd0.Parameters["ZNACZNIK"].Value = 0;
                if (dost_id > 0)
                    cmd0.Parameters.AddWithValue("KONTR_ID", dost_id);
                else
                    cmd0.Parameters.AddWithValue("KONTR_ID", DBNull.Value);
                // Only the -1 sentinel (strictly, any value not above -1) becomes NULL. A value of
                // 0 is stored as 0.
                if (cena_przed > -1)
                    cmd0.Parameters.AddWithValue("cena_przed", cena_przed);
                else
                    cmd0.Parameters.AddWithValue("cena_przed", DBNull.Value);
                if (ilosc_przed > -1)
                    cmd0.Parameters.AddWithValue("ilosc_przed", ilosc_przed);
                else
                    cmd0.Parameters.AddWithValue("ilosc_przed", DBNull.Value);
                // A positive pre-sale price marks the position with 'T' and stores that price.
                // Otherwise the position gets 'N' and 0, with cena_bez_wyp bound as an Int
                // parameter.
                if (cena_bez_wyprzedazy > 0)
                {
                    cmd0.Parameters.AddWithValue("wyprzedaz_poz", 'T');
                    cmd0.Parameters.AddWithValue("cena_bez_wyp", cena_bez_wyprzedazy);
                }
                else
                {
                    cmd0.Parameters.AddWithValue("wyprzedaz_poz", 'N');
                    cmd0.Parameters.Add("cena_bez_wyp", PgSqlType.Int);
                    cmd0.Parameters["cena_bez_wyp"].Value = 0;
                }

                int poz_id = (cmd0.ExecuteScalar().ToInt());
                // A note row in pozycja_uwagi is added only for a non-empty note. It is keyed by
                // the poz_id just returned, so it must come after the insert.
                if (uwagi != "")
                {
                    cmd0 = new PgSqlCommand("insert into pozycja_uwagi (poz_id, uwagi) values (:pozid, :uwagi)", conn);
                    cmd0.Parameters.AddWithValue("pozid", poz_id);
                    cmd0.Parameters.AddWithValue("uwagi", uwagi);
                    cmd0.ExecuteNonQuery();
                }
                // Each history entry is a "field=value|value" string. The entry is saved under
                // uzyt_id_hist for table POZYCJA and the new poz_id, on the same connection.
                // DateTime.Now is formatted with the current culture.
                SVHistoria poz_hist = new SVHistoria();
                System.Collections.Generic.List<string> pole = new System.Collections.Generic.List<string>();
                pole.Add("uzyt_id=" + uzyt_id + "|" + uzyt_id_hist);
                pole.Add("data_modyfikacji=" + DateTime.Now + "|0");
                poz_hist.ZapiszWHistorii(uzyt_id_hist, "POZYCJA", poz_id, pole, conn);
                return poz_id;
            }
            catch (Exception ex)
            {
                // The error is logged with the method name and then rethrown with "throw", which
                // keeps the original stack trace for the caller.
                SVLog logger = new SVLog();
                logger.ZapiszBlad("UtworzNowaPozycje", "", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the article's bonus together with the segment and multiplier of the sales
        /// document's contractor. It returns null when the document has no positive kontr_id or
        /// when the query returns no row. It opens and disposes its own connection instead of using
        /// the caller's.
        /// </summary>
        private DataRow PobierzDaneMotoProfit(int doksp_id, int art_id)
        {
            DataRow result = null;
            int idKontrahenta = -1;

            using (PgSqlConnection conn = GetConnectionPostG())
            using (PgSqlCommand cmd1 = new PgSqlCommand("select kontr_id from dokument_sp where doksp_id = :dokspID", conn))
            {
                cmd1.Parameters.Add("dokspID", doksp_id);
                using (PgSqlDataReader rdr = cmd1.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        idKontrahenta = rdr.GetInt(0);
                    }
                }

                // A missing document leaves idKontrahenta at -1, so both "not found" and a
                // non-positive contractor id end the lookup with null.
                if (idKontrahenta <= 0)
                {
                    return null;
                }

                // Both tables are filtered to a single key, so the join yields one row when the
                // contractor and the article both exist, and no row otherwise.
                using (PgSqlCommand cmd = new PgSqlCommand(@"select
					a.motoprofit_bonus_war as bonusWar,
					k.motoprofitsegment as segment,
					k.motoprofitmnoznik as mnoznik
					from kontrahent k, artykul a
					where k.kontr_id = :kontrID
					and a.art_id = :artID
					", conn))
                {
                    cmd.Parameters.Add("kontrID", idKontrahenta);
                    cmd.Parameters.Add("artID", art_id);
                    DataSet ds = new DataSet();
                    new PgSqlDataAdapter(cmd).Fill(ds);
                    result = ds?.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
                }
            }

            return result;
        }

        /// <summary>
        /// Assigns doksp_id to positions of one warehouse document that are not in status 'S' and
        /// have no doksp_id yet. Because already-linked rows are skipped, repeating the call does
        /// not relink them. Errors are logged with both ids and rethrown.
        /// </summary>
        internal void PowiazPozycjeWzZDokSp(int dokmag_id, int doksp_id, string docelowo, PgSqlConnection conn)
        {
            try
            {
                if (docelowo != "R" && docelowo != "5")
                {
                    // For any docelowo other than "R" or "5", only rows with exactly that docelowo
                    // are linked, and zrodlo is set to 'F'.
                    PgSqlCommand cmd = new PgSqlCommand("update pozycja set doksp_id=:dsid, zrodlo='F'  \r\n\t\t\t\t\t\t\t\t\t\t\twhere status<>'S' and dokmag_id=:dmid and docelowo=:doc and doksp_id is null", conn);
                    cmd.Parameters.AddWithValue("dsid", doksp_id);
                    cmd.Parameters.AddWithValue("dmid", dokmag_id);
                    cmd.Parameters.AddWithValue("doc", docelowo);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // brane pod uwage beda pozycje WZ WYDANIE NA PODSTAWIE RED
                    PgSqlCommand cmd = new PgSqlCommand("update pozycja set doksp_id=:dsid, zrodlo='F', docelowo='R'  \r\n\t\t\t\t\t\t\t\t\t\t\twhere status<>'S' and dokmag_id=:dmid and docelowo in ('N','5','Z','3') and doksp_id is null", conn);
                    cmd.Parameters.AddWithValue("dsid", doksp_id);
                    cmd.Parameters.AddWithValue("dmid", dokmag_id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SVLog logger = new SVLog();
                logger.ZapiszBlad("PowiazPozycjeWzZDokSp", "dokmag_id=" + dokmag_id + " doksp_id=" + doksp_id, ex);
                throw;
            }
        }

        /// <summary>
        /// Works like PowiazPozycjeWzZDokSp, but selects positions by an explicit id list instead
        /// of by dokmag_id.
        /// </summary>
        internal void PowiazPozycjeZDokSp(int[] poz_lista, int doksp_id, string docelowo, PgSqlConnection conn)
        {
            string listaPoz = "";
            // Example: {12, 15} builds "12,15" after the trailing comma is cut. An empty array
            // makes Substring(0, -1) throw ArgumentOutOfRangeException, which happens before the
            // try block, so nothing is logged.
            foreach (int poz in poz_lista)
            {
                listaPoz += poz.ToString() + ",";
            }
            listaPoz = listaPoz.Substring(0, listaPoz.Length - 1);
            try
            {
                if (docelowo != "R" && docelowo != "5")
                {
                    PgSqlCommand cmd = new PgSqlCommand(@"update pozycja set doksp_id=:dsid, zrodlo='F' 
							where status<>'S' and docelowo=:doc and doksp_id is null 
									and poz_id in (" + listaPoz + @")", conn);
                    cmd.Parameters.AddWithValue("dsid", doksp_id);
                    cmd.Parameters.AddWithValue("doc", docelowo);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // brane pod uwage beda pozycje WZ WYDANIE NA PODSTAWIE RED
                    PgSqlCommand cmd = new PgSqlCommand(@"update pozycja set doksp_id=:dsid, zrodlo='F', docelowo='R' 
							where status<>'S' and docelowo in ('N','5','Z','3') and doksp_id is null 
									and poz_id in (" + listaPoz + @")", conn);
                    cmd.Parameters.AddWithValue("dsid", doksp_id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SVLog logger = new SVLog();
                logger.ZapiszBlad("PowiazPozycjeZDokSp", " doksp_id=" + doksp_id, ex);
                throw;
            }
        }

        /// <summary>
        /// Defaults to updating the warehouse document status, with user 0.
        /// </summary>
        internal void AnalizujPodpieciePozycji(int dokmag_id, int doksp_id, PgSqlConnection conn)
        {
            AnalizujPodpieciePozycji(dokmag_id, doksp_id, true, 0, conn);
        }

        /// <summary>
        /// Exactly one of the two ids is expected to be positive. It selects whether the warehouse
        /// document header or the sales document header is recomputed from the positions in status
        /// 'O'. If both ids are positive, the error is logged and an exception is thrown before any
        /// query runs.
        /// </summary>
        internal void AnalizujPodpieciePozycji(int dokmag_id, int doksp_id, bool akt_status, int uzyt_id, PgSqlConnection conn)
        {
            SVLog logger = new SVLog();
            if (dokmag_id > 0 && doksp_id > 0)
            {
                logger.ZapiszBlad("AnalizujPodpieciePozycji", "Obydwa parametry większe od 0 - dokmag_id=" + dokmag_id + " doksp_id=" + doksp_id, null);
                throw new Exception("Błąd wewnętrzny");
            }

            int klucz = dokmag_id;
            string klucz_nazwa = "dokmag_id=";
            if (doksp_id > 0)
            {
                klucz = doksp_id;
                klucz_nazwa = "doksp_id=";
            }
            try
            {
                PgSqlCommand cmd = new PgSqlCommand("select docelowo, dokmag_id, doksp_id, status from pozycja where status = 'O' \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tand " + klucz_nazwa + klucz, conn);
                DataSet dsrel = new DataSet();

                new PgSqlDataAdapter(cmd).Fill(dsrel);

                // With no position in status 'O', neither header is touched.
                if (dsrel.Tables[0].Rows.Count == 0)
                    return;
                // docmix becomes true when any row's docelowo differs from the first row's, and
                // docelowomix is then replaced by "M". dokmagidmix ends as -1 if a row has no
                // dokmag_id, 0 if the rows hold different ids, and the common id otherwise.
                bool docmix = false;
                string docelowomix = dsrel.Tables[0].Rows[0]["docelowo"].ToString();
                int dokmagidmix = -1;
                if (!dsrel.Tables[0].Rows[0].IsNull("dokmag_id"))
                    dokmagidmix = int.Parse(dsrel.Tables[0].Rows[0]["dokmag_id"].ToString());
                // doksp_idmix is seeded from the first row, or -2 if that row is unlinked. It ends
                // as -2 if all rows are unlinked, and as -1 if linked and unlinked rows are mixed,
                // because -1 is sticky. It ends as 0 if all rows are linked to different
                // documents, and as the common id if all share one.
                int doksp_idmix = -2;
                if (!dsrel.Tables[0].Rows[0].IsNull("doksp_id"))
                    doksp_idmix = int.Parse(dsrel.Tables[0].Rows[0]["doksp_id"].ToString());
                string dok_sprzedazy = "T";
                string dok_sprzedazy_efh = "T";
                string dok_sprzedazy_fgn = "T";

                foreach (DataRow k in dsrel.Tables[0].Rows)
                {
                    int doksp_id_akt = 0;
                    if (!k.IsNull("doksp_id"))
                        doksp_id_akt = int.Parse(k["doksp_id"].ToString());
                    string docelowo_akt = k["docelowo"].ToString();
                    // In dokmag_id mode, every row carries the same dokmag_id, so dokmagidmix
                    // stays positive and every row is evaluated. In doksp_id mode, rows stop being
                    // evaluated once docelowo is mixed and dokmagidmix is 0 or -1. Only a positive
                    // dokmagidmix is used later, so the result is the same.
                    if (!docmix || dokmagidmix > 0)
                    {
                        if (docmix == false && docelowomix != docelowo_akt)
                            docmix = true;
                        if (dokmagidmix != -1)
                        {
                            if (k.IsNull("dokmag_id"))
                                dokmagidmix = -1; // nie ma powiazania                            
                            else
                            {
                                if (dokmagidmix != int.Parse(k["dokmag_id"].ToString()))
                                    dokmagidmix = 0;
                            }
                        }
                        if (doksp_idmix != -1)
                        {
                            if (doksp_id_akt == 0)
                            {
                                if (doksp_idmix > -1)
                                    doksp_idmix = -1;
                            }
                            else
                            {
                                if (doksp_idmix != doksp_id_akt)
                                {
                                    if (doksp_idmix == -2)
                                        doksp_idmix = -1;
                                    else
                                        doksp_idmix = 0;
                                }
                            }
                        }
                    }
                    // Each flag turns to "N" when at least one unlinked row has the matching
                    // docelowo. The three flags are stored together as one three-character value,
                    // for example "TNT".
                    if (docelowo_akt == "F" && doksp_id_akt == 0)
                        dok_sprzedazy = "N";
                    if (docelowo_akt == "G" && doksp_id_akt == 0)
                        dok_sprzedazy_efh = "N";
                    if (docelowo_akt.IndexOfAny(new char[] { 'F', 'G' }) == -1 && doksp_id_akt == 0)
                        dok_sprzedazy_fgn = "N";
                }
                if (docmix)
                    docelowomix = "M";

                if (dokmag_id > 0)
                {
                    string pol2 = "";
                    // A status of 'W' is set only when every row is linked (doksp_idmix of 0 or
                    // above). A value of -2 or -1 sets 'Z'.
                    if (akt_status)
                    {
                        if (doksp_idmix > -1)
                            pol2 = ", status='W'";
                        else
                            pol2 = ", status='Z'";
                    }
                    // Rows of rodzaj 'Y' are left unchanged by this update.
                    cmd = new PgSqlCommand("update dokument_mag set docelowo=:doc, dok_sprzedazy=:dsp, nr_dok_powiazanego=:nrpow, dok_sprzedazy_fgn=:dfgn " + pol2 + " where dokmag_id=:dmid and rodzaj<>'Y' ", conn);
                    cmd.Parameters.AddWithValue("dmid", dokmag_id);
                    cmd.Parameters.AddWithValue("doc", docelowomix);
                    cmd.Parameters.AddWithValue("dfgn", dok_sprzedazy + dok_sprzedazy_efh + dok_sprzedazy_fgn);
                    // Exactly one of these four branches binds "dsp", because doksp_idmix never
                    // drops below -2. The mapping is -2 to 'N', -1 to 'A', 0 to 'R' and a positive
                    // id to 'T'.
                    if (doksp_idmix == -2)
                        cmd.Parameters.AddWithValue("dsp", 'N');
                    if (doksp_idmix == -1)
                        cmd.Parameters.AddWithValue("dsp", 'A');
                    if (doksp_idmix == 0)
                        cmd.Parameters.AddWithValue("dsp", 'R');
                    if (doksp_idmix > 0)
                        cmd.Parameters.AddWithValue("dsp", 'T');
                    if (doksp_idmix > 0)
                    {
                        // The related number is filled only when all rows share one sales
                        // document. A missing document gives an empty string.
                        object numerSp = new PgSqlCommand("select numer from dokument_sp where doksp_id=" + doksp_idmix, conn).ExecuteScalar();
                        cmd.Parameters.AddWithValue("nrpow", numerSp != null ? numerSp.ToString() : "");
                    }
                    else cmd.Parameters.AddWithValue("nrpow", "");
                    cmd.ExecuteNonQuery();
                    string rodzaj;
                    cmd = new PgSqlCommand("select rodzaj, znacznik_mag, docelowo from dokument_mag where dokmag_id=" + dokmag_id, conn);
                    PgSqlDataReader rdr = cmd.ExecuteReader();
                    rdr.Read();
                    rodzaj = rdr.GetString(0);
                    int znacznik = (rdr[1]).ToInt();
                    rdr.Close();

                    // For rodzaj "W" with all rows linked, every row's doksp_id is non-null. Each
                    // linked sales document is checked one row at a time, and the check stops at
                    // the first status that is not "W".
                    if (rodzaj == "W")
                    {
                        if (doksp_idmix > -1)
                        {
                            cmd = new PgSqlCommand("select status from dokument_sp where doksp_id=:doksp", conn);
                            cmd.Parameters.Add("doksp", PgSqlType.Int);
                            bool wszy_ok = true;
                            foreach (DataRow k in dsrel.Tables[0].Rows)
                            {
                                cmd.Parameters["doksp"].Value = k["doksp_id"];
                                if (cmd.ExecuteScalar().ToString() != "W")
                                {
                                    wszy_ok = false;
                                    break;
                                }
                            }
                            if (wszy_ok)
                            {
                                // The expression adds 2 only when bit 2 is clear, so it works as a
                                // bitwise OR with 2. For example, 5 becomes 5 + 2 − 0 = 7, and 7
                                // stays 7 + 2 − 2 = 7.
                                cmd = new PgSqlCommand("update dokument_mag set znacznik_mag=((znacznik_mag+" + 2 + ")-(znacznik_mag & " + 2 + ")) where dokmag_id=" + dokmag_id, conn);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                else
                {
                    // On the sales side, nr_dok_powiazanego takes the warehouse document number
                    // only when all rows share one dokmag_id. Otherwise it is set to "".
                    cmd = new PgSqlCommand("update dokument_sp set nr_dok_powiazanego=:nrpow where doksp_id=:dsid", conn);
                    cmd.Parameters.AddWithValue("dsid", doksp_id);
                    if (dokmagidmix > 0)
                        cmd.Parameters.AddWithValue("nrpow", new PgSqlCommand("select numer from dokument_mag where dokmag_id=" + dokmagidmix, conn).ExecuteScalar().ToString());
                    else cmd.Parameters.AddWithValue("nrpow", "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SVLog loggerBledu = new SVLog();
                loggerBledu.ZapiszBlad("AnalizujPodpieciePozycji", "dokmag_id=" + dokmag_id + " doksp_id=" + doksp_id, ex);
                throw;
            }
        }

        /// <summary>
        /// Loads positions of warehouse documents of rodzaj 'O', together with article, contractor
        /// and optional note columns, sorted by modification time. A kontr_id or filia_id of 0 or
        /// less drops that filter.
        /// </summary>
        public DataTable ZaladujPozycjeOczekujace(int kontr_id, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string warunek = "";
                if (kontr_id > 0)
                    warunek = "and dm.kontr_id=" + kontr_id;

                string warunekFilia = "";
                // Both filters are placed inside the join conditions rather than in a WHERE
                // clause. Because these are inner joins, they still remove non-matching rows.
                if (filia_id > 0)
                    warunekFilia = " and dm.filia_id=" + filia_id;

                string sql = @"select prefiks, indeks, a.nazwa, p.ilosc, p.cena, p.nr_stawki_vat, k.skrot, p.data_modyfikacji,
									k.kontr_id, p.poz_id, p.znacznik, pu.uwagi, dm.filia_id, p.uzyt_id, p.zmieniona_nazwa, p.nr_magazynu_poz, k.nazwa as kontrahent_nazwa 
									from pozycja p left outer join pozycja_uwagi pu on pu.poz_id = p.poz_id
									join dokument_mag dm on p.dokmag_id = dm.dokmag_id " + warunekFilia + @" and dm.rodzaj = 'O'
									join kontrahent k on dm.kontr_id = k.kontr_id " + warunek + @"
									join artykul a on p.art_id = a.art_id
									order by p.data_modyfikacji ";
                try
                {
                    PgSqlDataAdapter dda = new PgSqlDataAdapter(sql, conn);
                    DataSet ds = new DataSet();
                    dda.Fill(ds);
                    return ds.Tables[0];
                }
                catch (Exception ex)
                {
                    SVLog logger = new SVLog();
                    logger.ZapiszBlad("ZaladujPozycjeOczekujace", "kontr_id=" + kontr_id, ex);
                    return null;
                }
            }
        }
    }
}
