/*
 * Edits and deletes return positions that are linked to earlier deliveries, and builds or edits
 * the WZ document for a return, all in one PostgreSQL connection and transaction per public call.
 * Each public method opens the connection and starts the transaction, then calls a worker that
 * takes the connection. It commits on success, and on any exception it rolls back, logs and
 * returns false or an empty result. Changing a return position first releases the old reservation:
 * the sales-source link is removed, stan_wz in magazyn is lowered and FIFO/average prices are
 * refreshed. It then reserves the new quantity under a row lock, optionally moves stock by FIFO
 * and relinks the source. Any quantity left over goes to pending-document analysis and to returns
 * localization. The WZ part copies an existing dokument_mag header into a new 'V'/'Z' document,
 * moves its positions to it and deletes the old header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroTro.MotoCls;

using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using SelroTro.Ogolne;

using SelroTro.MotoDB.Lokalizacje;

namespace SelroTro.MotoDB
{
    public partial class SVDostawa: SVDBManager
    {
        #region ZWROTY

        /// <summary>
        /// Wraps the connection-taking overload in one transaction and returns true after commit,
        /// or false after rollback and logging. lokalizacjaZwroty is only set when the inner call
        /// reached its leftover branch.
        /// </summary>
        public bool EdytujPozycjeZwrotu(int poz_id, decimal ilosc, int nr_mag, string tryb, int uzyt_id, int sposob_podsumowania, int filia_id, out LokalizacjaZwroty lokalizacjaZwroty)
        {
            lokalizacjaZwroty = null;
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                // The transaction covers every nested step, including the recursive edit of a
                // regeneration position, so a failure anywhere undoes the stock, reservation and
                // position changes together.
                Devart.Data.PostgreSql.PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    EdytujPozycjeZwrotu(poz_id, ilosc, nr_mag, tryb, uzyt_id, sposob_podsumowania, filia_id, conn, out lokalizacjaZwroty);

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("EdytujPozycjeZwrotu", "", ex);

                    return false;
                }
            }
        }
        /// <summary>
        /// Moves a return position from its old linked quantity to ilosc. It releases the whole old
        /// quantity, rewrites the position row and reserves the new quantity. The difference is
        /// treated as uncovered. Example: old 5, new 3 means release 5, reserve 3, and a leftover
        /// of 2 goes to pending-document analysis and to localization. Raising the quantity, say 3
        /// to 5, produces no leftover. Ends by applying the same ilosc to the linked regeneration
        /// position, if there is one.
        /// </summary>
        private void EdytujPozycjeZwrotu(int poz_id, decimal ilosc, int nr_mag,
                                                string tryb, int uzyt_id, int sposob_podsumowania, int filia_id, Devart.Data.PostgreSql.PgSqlConnection conn, out SelroTro.MotoCls.LokalizacjaZwroty lokalizacjaZwroty)
        {
            lokalizacjaZwroty = null;

            SVPozycje svPoz = new SVPozycje();

            // Starts from the return position's pozycja_zrodlo row (pz.poz_id) and joins the
            // source delivery position (pz.pz_id) and its document. ilosc and data_pz come from
            // the link row, and the price is poz.cena times kurs, rounded to 2 places.
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand(@"select art_id,poz.poz_id,pz.data_pz,pz.ilosc,round(poz.cena * kurs,2) cena , poz.wartosc_vat, poz.reg_id 
									from pozycja_zrodlo pz ,dokument_mag dm ,pozycja poz where 
									poz.dokmag_id = dm.dokmag_id
									and poz.poz_id = pz.pz_id
									and pz.poz_id =	:pid", conn);
            cmd.Parameters.AddWithValue("pid", poz_id);
            Devart.Data.PostgreSql.PgSqlDataReader dr = cmd.ExecuteReader();
            // Only the first linked row is read; the values below all come from it.
            dr.Read();
            // ilPz is the quantity currently linked, which is the old quantity to be released and
            // the base for the leftover.
            int artId = Int32.Parse(dr["art_id"].ToString());
            decimal ilPz = Convert.ToDecimal(dr["ilosc"]);
            int pz_poz_id = Int32.Parse(dr["poz_id"].ToString());
            DateTime dataPz = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_pz")).ToString());
            // cena_fifo and wartvat come from the source position and are written unchanged into
            // the return position by the update below.
            decimal cena_fifo = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
            decimal wartvat = decimal.Parse(dr.GetValue(dr.GetOrdinal("wartosc_vat")).ToString());

            int reg_id = 0;

            // Reads reg_id from the return position itself, not from the source row. A non-zero
            // value makes the same edit run recursively at the end of this method.
            object pozRegId = new Devart.Data.PostgreSql.PgSqlCommand("select reg_id from pozycja where poz_id = " + poz_id, conn).ExecuteScalar();
            if (pozRegId.IsNotEmpty())
            {
                reg_id = Int32.Parse(pozRegId.ToString());
            }

            #region Odblokowanie towaru

            // Releases the full old linked quantity while the reader is still open. art_id is read
            // again from the current row.
            OdblokujTowarZwrotu(poz_id, pz_poz_id, Int32.Parse(dr["art_id"].ToString()), ilPz, nr_mag, conn);


            dr.Close();
            #endregion

            // Overwrites quantity, price and VAT of the return position with the new quantity and
            // the source values.
            Devart.Data.PostgreSql.PgSqlCommand cmdUpd = new Devart.Data.PostgreSql.PgSqlCommand(@"update pozycja set ilosc = :ilosc,
																 cena = :cena,
																 wartosc_vat = :wartvat
														where poz_id = :pid", conn);

            cmdUpd.Parameters.AddWithValue("pid", poz_id);
            cmdUpd.Parameters.AddWithValue("ilosc", ilosc);
            cmdUpd.Parameters.AddWithValue("cena", cena_fifo);
            cmdUpd.Parameters.AddWithValue("wartvat", wartvat);
            cmdUpd.ExecuteNonQuery();

            #region Zablokowanie towaru


            // Reserves the new quantity and re-links the sales source. A reservation that does not
            // fit throws, so the caller rolls the whole edit back; a quantity of 0 reserves nothing.
            if (!ZablokujTowarDoZwrotu(poz_id, pz_poz_id, dataPz, artId, ilosc, nr_mag, tryb, true, conn) && ilosc > 0)
                throw new Exception("Brak wolnego stanu do zablokowania, art_id = " + artId + ", ilosc = " + ilosc);
            #endregion Zablokowanie towaru

            // Example: ilPz 5, ilosc 3 gives iloscReszty 2. Zero or a negative result skips the
            // block below.
            decimal iloscReszty = ilPz - ilosc;

            if (iloscReszty > 0)
            {
                var artykulBezPokrycia = new List<string>();
                // The pending-document analysis takes entries in the form "art_id|quantity".
                artykulBezPokrycia.Add(artId.ToString() + "|" + iloscReszty.ToString());
                AnalizujDokumentyOczekujace(artykulBezPokrycia, uzyt_id, nr_mag, sposob_podsumowania, filia_id, conn);
                // Localization here is keyed by the return position itself (PozycjaArtykulu) and
                // uses only the leftover quantity.
                var pozycjaDataSourceDlaDataPz = new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, poz_id);
                lokalizacjaZwroty = new WarehouseReturnsLocalization(positionScanRequired: true).UpdateWarehouseReturnsLocalization(pozycjaDataSourceDlaDataPz, iloscReszty, conn, uzyt_id);
            }

            // The regeneration position gets the same ilosc. Its own reg_id recurses again, and
            // any failure is rewrapped so the outer caller rolls back everything.
            try
            {
                if (reg_id != 0)
                {
                    SelroTro.MotoCls.LokalizacjaZwroty lokalizacjaPozReg = null;
                    EdytujPozycjeZwrotu(reg_id, ilosc, nr_mag, tryb, uzyt_id, sposob_podsumowania, filia_id, conn, out lokalizacjaPozReg);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Błąd pozycji regeneracji", e);
            }
   
        }

        /// <summary>
        /// Deletes a return position in one transaction. Order: detach regeneration references,
        /// update localization for the full quantity, annotate the WZD position as deleted, release
        /// the reservation, delete the row, re-check the document's position links, then pass the
        /// full quantity to pending-document analysis.
        /// </summary>
        public bool UsunPozycjeZwrotu(int poz_id, int art_id, int pozzr_id, decimal ilosc, int nr_mag, int dokmag_id, int uzyt_id, int sposob_podsumowania, int filia_id, out LokalizacjaZwroty lokalizacjaZwroty)
        {
            lokalizacjaZwroty = null;
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                SVPozycje svPoz = new SVPozycje();
                SVSprzedaz svSpr = new SVSprzedaz();

                Devart.Data.PostgreSql.PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // Clears reg_id on every position that points at this one, so no row keeps a
                    // reference to the deleted position.
                    var updateRegIdCommand = new Devart.Data.PostgreSql.PgSqlCommand(@"update pozycja set reg_id=null where reg_id=" + poz_id, conn);
                    updateRegIdCommand.ExecuteNonQuery();

                    // Unlike the edit, localization is keyed by both the source position pozzr_id
                    // and the return position, and it uses the whole ilosc.
                    var positionDataSource = new PositionDataSource(ZrodloDanychPozycji.PozycjaDostawaZrodlo, pozzr_id, poz_id);
                    lokalizacjaZwroty = new WarehouseReturnsLocalization(positionScanRequired: true).UpdateWarehouseReturnsLocalization(positionDataSource, ilosc, conn, uzyt_id);

                    // The annotation is written while the position row still exists; UsunPozycje
                    // removes it a few steps later.
                    svSpr.ZapiszAdnotacjePozycjiWzdJakoSkasowana(conn, poz_id.ToString(), uzyt_id);

                    #region Odblokowanie towaru
                    OdblokujTowarZwrotu(poz_id, pozzr_id, art_id, ilosc, nr_mag, conn);
                    #endregion

                    //Usuniecie pozycji
                    svPoz.UsunPozycje(poz_id, conn);

                    SVLog sLog = new SVLog();
                    // Writes an audit-style entry through the error log, passing an empty
                    // Exception object together with all key ids.
                    sLog.ZapiszBlad("Upz - UsunPozycjeZwrotu", "poz_id = " + poz_id + ", art_id = " + art_id + ", pozzr_id = " + pozzr_id + ", ilosc = " + ilosc + ", nr_mag = " + nr_mag + ", dokmag_id = " + dokmag_id + ", data = " + DateTime.Now, new Exception());

                    // Re-checks the remaining position links of the WZ document after the position
                    // is gone.
                    svPoz.AnalizujPodpieciePozycji(dokmag_id, 0, conn);

                    var artykulBezPokrycia = new List<string>();
                    // The whole deleted quantity counts as uncovered, in the same
                    // "art_id|quantity" form as in the edit.
                    artykulBezPokrycia.Add(art_id.ToString() + "|" + ilosc.ToString());
                    AnalizujDokumentyOczekujace( artykulBezPokrycia, uzyt_id, nr_mag, sposob_podsumowania, filia_id, conn);

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // The rollback also undoes the localization, the annotation and the reg_id
                    // clearing done earlier on this connection.
                    trans.Rollback();
                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("UsunPozycjeZwrotu", "", ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns false only when ZarezerwujArtykulDoZwrotu returned 0 or less, and in that case
        /// it makes no further change. Otherwise it optionally moves stock by FIFO, records the
        /// sales-source link for il_wz (equal to ilosc here) and refreshes the prices.
        /// </summary>
        private bool ZablokujTowarDoZwrotu(int poz_id, int pozzr_id, DateTime dataPz, int art_id, decimal ilosc, int nr_mag, string tryb, bool uwzgledniaj_rezerwacje, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVPozycje svPoz = new SVPozycje();
            SVArtykul svArt = new SVArtykul();
            SVSprzedaz svSpr = new SVSprzedaz();
            decimal il_wz = ZarezerwujArtykulDoZwrotu(art_id, nr_mag, ilosc, uwzgledniaj_rezerwacje, conn);
            if (il_wz <= 0)
                return false;

            // Only the exact string "FIFO" moves stock; any other mode leaves ilosc_na_stanie
            // untouched.
            if (tryb == "FIFO")
            {
                PrzeniesTowarNaPZwgFIFO(art_id, ilosc, nr_mag, pozzr_id, conn);
            }

            svPoz.ZapiszZrodloSprzedazy(poz_id, pozzr_id, dataPz, il_wz, conn);

            svArt.AktualizujCenyFifo_Sr(art_id, nr_mag, conn);

            return true;
        }

        /// <summary>
        /// Takes ilosc from ilosc_na_stanie of the oldest open receipt positions (kinds P, B, A, 4
        /// with status O, unblocked stock above zero, this article and warehouse), in order of
        /// issue date. It then adds the full ilosc to the source position pozzr_id. Example: with
        /// ilosc 5 and rows holding 3 and 4, the first row is lowered by 3 (2 remain), the second
        /// by 2, and pozzr_id is raised by 5.
        /// </summary>
        private void PrzeniesTowarNaPZwgFIFO(int art_id, decimal ilosc, int nr_mag, int pozzr_id, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            string sqlFifo = @"select poz_id, ilosc_na_stanie, data_wystawienia from pozycja p, dokument_mag dm
													where dm.dokmag_id=p.dokmag_id and rodzaj in ('P', 'B', 'A', '4') and p.status='O' and art_id=:artid
														and ilosc_na_stanie-ilosc_na_stanie_blokada > 0	and nr_magazynu=:nrm
														order by data_wystawienia";

            Devart.Data.PostgreSql.PgSqlCommand cmdFifo = new Devart.Data.PostgreSql.PgSqlCommand(sqlFifo, conn);
            cmdFifo.Parameters.AddWithValue("artid", art_id);
            cmdFifo.Parameters.AddWithValue("nrm", nr_mag);
            Devart.Data.PostgreSql.PgSqlDataReader dr = cmdFifo.ExecuteReader();

            decimal ilosc_fifo = ilosc;

            // One update command is reused for every row and for the final credit; only its two
            // parameter values change.
            Devart.Data.PostgreSql.PgSqlCommand cmdUpdPoz = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja poz set ilosc_na_stanie = poz.ilosc_na_stanie + :il where poz.poz_id = :pid", conn);
            cmdUpdPoz.Parameters.Add("il", Devart.Data.PostgreSql.PgSqlType.Double);
            cmdUpdPoz.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);

            while (dr.Read())
            {
                decimal il_na_stanie = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc_na_stanie")).ToString());
                int poz_id = Int32.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
                // The test is strict. Example: ilosc_fifo 3 and a row holding 3 goes to the else
                // branch, which zeroes that row and leaves 0. The next row, if any, is then
                // updated by -0 and the loop breaks.
                if ((il_na_stanie - ilosc_fifo) > 0)
                {
                    cmdUpdPoz.Parameters["il"].Value = -ilosc_fifo;
                    cmdUpdPoz.Parameters["pid"].Value = poz_id;
                    cmdUpdPoz.ExecuteNonQuery();
                    break;
                }
                else
                {
                    cmdUpdPoz.Parameters["il"].Value = -il_na_stanie;
                    cmdUpdPoz.Parameters["pid"].Value = poz_id;
                    cmdUpdPoz.ExecuteNonQuery();
                    ilosc_fifo = ilosc_fifo - il_na_stanie;
                }
            }
            dr.Close();

            // Runs whether the loop ended by break or by running out of rows, and credits pozzr_id
            // with the full requested ilosc.
            cmdUpdPoz.Parameters["il"].Value = ilosc;
            cmdUpdPoz.Parameters["pid"].Value = pozzr_id;
            cmdUpdPoz.ExecuteNonQuery();
        }
        /// <summary>
        /// Locks the magazyn row with FOR UPDATE until the transaction ends. Free stock is computed
        /// as stan_calkowity minus stan_rezerwacji (optional) minus stan_wz. When it covers ilosc,
        /// stan_wz is raised by ilosc and ilosc is returned; otherwise nothing is written and 0 is
        /// returned. Example: 10 - 3 - 4 leaves 3, so ilosc 3 fits and stan_wz becomes 7, while
        /// ilosc 4 gives -1 and returns 0.
        /// </summary>
        private decimal ZarezerwujArtykulDoZwrotu(int art_id, int nr_mag, decimal ilosc, bool uzwgledniaj_rezerwacje, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            string Sqlstan = @"select stan_calkowity, stan_rezerwacji, stan_wz from magazyn
													where nr_magazynu=:nr and art_id=:aid for update";

            Devart.Data.PostgreSql.PgSqlCommand cmdSql = new Devart.Data.PostgreSql.PgSqlCommand(Sqlstan, conn);
            cmdSql.Parameters.AddWithValue("nr", nr_mag);
            cmdSql.Parameters.AddWithValue("aid", art_id);
            DbDataReader dr = cmdSql.ExecuteReader();
            // Expects one magazyn row for this article and warehouse; only that row's values are
            // used.
            dr.Read();

            decimal dostawa = 0;

            decimal stan_calkowity = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_calkowity")).ToString());
            decimal stan_rezerwacji = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_rezerwacji")).ToString());
            decimal stan_wz = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_wz")).ToString());

            dr.Close();

            Sqlstan = @"update magazyn set stan_wz=:stwz where nr_magazynu=:nrm and art_id=:aid";

            // When reservations are not counted, free stock ignores stan_rezerwacji. The edit path
            // always passes true.
            if (!uzwgledniaj_rezerwacje)
                stan_rezerwacji = 0;

            if ((stan_calkowity - stan_rezerwacji - stan_wz - ilosc) >= 0)
            {
                Devart.Data.PostgreSql.PgSqlCommand cmdWZ = new Devart.Data.PostgreSql.PgSqlCommand(Sqlstan, conn);
                dostawa = ilosc;

                cmdWZ.Parameters.AddWithValue("stwz", stan_wz + dostawa);
                cmdWZ.Parameters.AddWithValue("nrm", nr_mag);
                cmdWZ.Parameters.AddWithValue("aid", art_id);
                cmdWZ.ExecuteNonQuery();
            }

            return dostawa;
        }
        /// <summary>
        /// Mirrors the reservation in reverse order. It removes the sales-source link for ilosc,
        /// logs an audit entry, lowers stan_wz and refreshes the prices after the stock change.
        /// </summary>
        private void OdblokujTowarZwrotu(int poz_id, int pozzr_id, int art_id, decimal ilosc, int nr_mag, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVPozycje svPoz = new SVPozycje();
            SVArtykul svArt = new SVArtykul();

            svPoz.UsunZrodloSprzedazy(poz_id, pozzr_id, ilosc, conn);

            SVLog sLog = new SVLog();
            sLog.ZapiszBlad("Uzs - OdblokujTowarZwrotu", "poz_id = " + poz_id + ", pozzr_id = " + pozzr_id + ", art_id = " + art_id + ", ilosc = " + ilosc + ", nr_mag = " + nr_mag + ", data = " + DateTime.Now, new Exception());

            UsunRezerwacjeArtykuluDoZwrotu(art_id, nr_mag, ilosc, conn);

            svArt.AktualizujCenyFifo_Sr(art_id, nr_mag, conn);
        }

        /// <summary>
        /// Uses the UsunZrodloSprzedazy overload without a quantity and then refreshes the prices.
        /// Unlike OdblokujTowarZwrotu, it leaves stan_wz untouched.
        /// </summary>
        internal void PrzywrocStanPz(int pozId, int artId, int nrMagazynu, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            var svPozycje = new SVPozycje();
            svPozycje.UsunZrodloSprzedazy(pozId, conn);
            var artykul = new SVArtykul();
            artykul.AktualizujCenyFifo_Sr(artId, nrMagazynu, conn);
        }

        /// <summary>
        /// Locks the magazyn row and writes back stan_wz - ilosc exactly as computed, undoing the
        /// increase made by ZarezerwujArtykulDoZwrotu.
        /// </summary>
        private void UsunRezerwacjeArtykuluDoZwrotu(int art_id, int nr_mag, decimal ilosc, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            string Sqlstan = @"select stan_wz from magazyn
													where nr_magazynu=:nr and art_id=:aid for update";

            Devart.Data.PostgreSql.PgSqlCommand cmdSql = new Devart.Data.PostgreSql.PgSqlCommand(Sqlstan, conn);
            cmdSql.Parameters.AddWithValue("nr", nr_mag);
            cmdSql.Parameters.AddWithValue("aid", art_id);
            DbDataReader dr = cmdSql.ExecuteReader();
            dr.Read();

            decimal stan_wz = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_wz")).ToString());

            dr.Close();

            Sqlstan = @"update magazyn set stan_wz=:stwz where nr_magazynu=:nrm and art_id=:aid";

            Devart.Data.PostgreSql.PgSqlCommand cmdWZ = new Devart.Data.PostgreSql.PgSqlCommand(Sqlstan, conn);

            cmdWZ.Parameters.AddWithValue("stwz", stan_wz - ilosc);
            cmdWZ.Parameters.AddWithValue("nrm", nr_mag);
            cmdWZ.Parameters.AddWithValue("aid", art_id);
            cmdWZ.ExecuteNonQuery();
        }

        /// <summary>
        /// Replaces document dokmag_id with a new 'V'/'Z' document numbered in the branch's 'V'
        /// series, with header values copied from the old row. It moves all positions to the new
        /// document, repoints regeneration links, deletes the old header and runs PodsumujDokument
        /// on the new id. Depending on the flags, it then marks the document printed and creates a
        /// warehouse release. Returns the new number and gives the new id in dokmag_new.
        /// </summary>
        internal string WydrukujUtworzWZdlaZwrotu(int dokmag_id, int uzyt_id, string stacja,
                                                int filia_id, bool drukuj_wz, string uwagi,
                                                int kontr_id, char drukowanie_Uwag, int nr_magazynu, bool drukuj_fizycznie_wz,
                                                int sposob_podsumowania, int nr_waluty, bool wydanie_magazynowe, Devart.Data.PostgreSql.PgSqlConnection conn,
                                                out int dokmag_new)
        {
            dokmag_new = 0;

            System.Data.DataRow r;

            // If reading the header row throws, the catch below calls ZapiszNoweWzDZwrot_GdyBrak
            // and reads the row again. A second failure propagates to the caller's rollback.
            try
            {
                Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from dokument_mag where dokmag_id=" + dokmag_id, conn);
                System.Data.DataSet ds = new System.Data.DataSet();
                da.Fill(ds);
                r = ds.Tables[0].Rows[0];
            }
            catch (Exception exCreateTable)
            {
                //najpewniej dokument WZ zostanal skasowany, codzienne procedury (np. eksport Symfonia, Comarch) go kasuja, baza MotoBiznes
                ZapiszNoweWzDZwrot_GdyBrak(dokmag_id, kontr_id, uwagi, drukowanie_Uwag, nr_waluty, uzyt_id, filia_id, nr_magazynu, sposob_podsumowania);

                Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from dokument_mag where dokmag_id=" + dokmag_id, conn);
                System.Data.DataSet ds = new System.Data.DataSet();
                da.Fill(ds);
                r = ds.Tables[0].Rows[0];

                    // The recovery is logged only after the re-read has succeeded, with the
                    // original exception attached.
                    SVLog sLog = new SVLog();
                    sLog.ZapiszBlad("WydrukujUtworzWZdlaZwrotu. Awaryjne tworzenie dok", " dokmag_id=" + dokmag_id, exCreateTable);
            }

            #region Utworzenie WZ

            SVDokument svDok = new SVDokument();
            // The number is taken on the same connection, so it belongs to the caller's
            // transaction.
            string numer_dok = PobierzNumer('V', filia_id, conn);

#pragma warning disable CS0618 // Type or member is obsolete
            // Copies kurs, netto, vat, currency, rate table, order number, the first character of
            // docelowo, skonto, the supplier invoice number and znacznik_mag (parsed by name into
            // ZnacznikDokMag). The contractor, warehouse, remarks and branch come from the
            // parameters instead.
            dokmag_new = svDok.UtworzNowyDokumentMag('V', 'Z', numer_dok, uwagi, drukowanie_Uwag, uzyt_id, Decimal.Parse(r["kurs"].ToString()),
                            kontr_id, decimal.Parse(r["netto"].ToString()), decimal.Parse(r["vat"].ToString()), Int32.Parse(r["nr_waluty"].ToString()),
                            nr_magazynu, "", Int32.Parse(r["id_tabeli_kursu"].ToString()), r["nr_zlecenia"].ToString(),
                            r["docelowo"].ToString()[0], 'N', decimal.Parse(r["skonto"].ToString()), filia_id, r["nr_fakt_dostawcy"].ToString(), (ZnacznikDokMag)Enum.Parse(typeof(ZnacznikDokMag), r["znacznik_mag"].ToString()), wydanie_magazynowe ? 'T' : 'N', conn, null);
#pragma warning restore CS0618 // Type or member is obsolete

            // Positions are moved before the old header is deleted below, so the delete leaves
            // them attached to the new document.
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set dokmag_id=:dmnew where dokmag_id=:dmold", conn);
            cmd.Parameters.AddWithValue("dmnew", dokmag_new);
            cmd.Parameters.AddWithValue("dmold", dokmag_id);
            cmd.ExecuteNonQuery();

            // Aktualizacja RASz dla załączonych w RASz dokumentów:
            int linkedC = CheckIfWzDIsLinkedWithAnotherWzD(conn, dokmag_id);
            // CheckIfWzDIsLinkedWithAnotherWzD returns 1 only when some regeneration split row
            // references the old document.
            if (linkedC == 1)
            {
                UpdateTableStoredLinkedWZDsPositions(conn, dokmag_id, dokmag_new);
            }
            cmd = new Devart.Data.PostgreSql.PgSqlCommand("delete from dokument_mag where dokmag_id=" + dokmag_id, conn);
            cmd.ExecuteNonQuery();

            SVSprzedaz svSpr = new SVSprzedaz();
            svSpr.PodsumujDokument(dokmag_new, true, 1, uzyt_id, conn);

            // "Z" goes to ZmienStanWydrukuDok as extra information only when a physical print is
            // requested; otherwise an empty string is passed.
            string dodatkowaInformacja = "Z";
            if (!drukuj_fizycznie_wz)
                dodatkowaInformacja = "";
            if (drukuj_wz)
            {
                svDok.ZmienStanWydrukuDok(dokmag_new, true, true, uzyt_id, stacja, dodatkowaInformacja, "B", filia_id, conn);
            }

            // Precedence makes this (drukuj_wz & drukuj_fizycznie_wz) && (branch setting &
            // wydanie_magazynowe). The branch setting is read only when both print flags are true,
            // and the release document is created only when all four hold.
            if (drukuj_wz & drukuj_fizycznie_wz && new SelroTro.MotoDB.WMSSettings.WMSBranchSettings().CzyObslugaMagazynowa(filia_id) & wydanie_magazynowe)
            {
                SVMagazyn svm = new SVMagazyn();
                svm.UtworzDokumentDoWydania(dokmag_new, 1, conn);
            }

            #endregion

            return numer_dok;
        }

        /// <summary>
        /// Repoints every regeneration split row from the old document id to the new one, so the
        /// links survive the delete of the old header.
        /// </summary>
        private void UpdateTableStoredLinkedWZDsPositions(Devart.Data.PostgreSql.PgSqlConnection conn, int dokmag_id, int dokmag_new)
        {
            var cmd = new Devart.Data.PostgreSql.PgSqlCommand("UPDATE reklamacje_rozbite_pozycje_regeneracyjne SET id_pierwotnego_dokumentu = :dokmag_new WHERE id_pierwotnego_dokumentu = :dokmag_id", conn);
            cmd.Parameters.AddWithValue("dokmag_new", dokmag_new);
            cmd.Parameters.AddWithValue("dokmag_id", dokmag_id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// SELECT 1 yields 1 when at least one row references the document and null otherwise, so
        /// the method returns 1 or 0.
        /// </summary>
        private int CheckIfWzDIsLinkedWithAnotherWzD(Devart.Data.PostgreSql.PgSqlConnection conn, int dokmag_id)
        {
            var cmd = new Devart.Data.PostgreSql.PgSqlCommand("SELECT 1 FROM reklamacje_rozbite_pozycje_regeneracyjne WHERE id_pierwotnego_dokumentu = :idDok", conn);
            cmd.Parameters.AddWithValue("idDok", dokmag_id);
            object result = cmd.ExecuteScalar();
            int query = 0;
            if (result != null)
            {
                query = int.Parse(cmd.ExecuteScalar().ToString());
            }
            return query;
        }
        #region Do obsluzenia sytuacji w ktorej dokument WZ zostal skasowany

        /// <summary>
        /// Public wrapper for the internal overload. On failure it rolls back, so the old document
        /// and its positions stay as they were, and it returns "" with dokmag_new set to 0.
        /// </summary>
        public string WydrukujUtworzWZdlaZwrotu(int dokmag_id, int uzyt_id, string stacja,
                                                int filia_id, bool drukuj_wz, string uwagi,
                                                int kontr_id, char drukowanie_Uwag, int nr_magazynu, bool drukuj_fizycznie_wz,
                                                int sposob_podsumowania, int nr_waluty, bool wydanie_magazynowe,
                                                out int dokmag_new)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    string numer_dok = WydrukujUtworzWZdlaZwrotu(dokmag_id, uzyt_id, stacja, filia_id, drukuj_wz, uwagi, kontr_id, drukowanie_Uwag, nr_magazynu,
                            drukuj_fizycznie_wz, sposob_podsumowania, nr_waluty, wydanie_magazynowe, conn, out dokmag_new);

                    trans.Commit();
                    return numer_dok;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("WydrukujUtworzWZ", "dokmag_id=" + dokmag_id, ex);

                    dokmag_new = 0;
                    return "";
                }
            }
        }

        #endregion

        /// <summary>
        /// Deletes the document through SVDokument.SkasujDokument in its own transaction and
        /// returns true after commit, or false after rollback and logging.
        /// </summary>
        public bool SkasujDokumentWZdlaZrotu(int dokmag_id, int uzyt_id)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    SVDokument svDok = new SVDokument();
                    svDok.SkasujDokument(dokmag_id, true, true, false, uzyt_id, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("SkasujDokumentWZdlaZrotu", "dokmag_id=" + dokmag_id, ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Updates uwagi, drukowanie_uwag and zbiorcze_wydanie on an existing WZ and records each
        /// changed field in history. It then runs PodsumujDokument, optionally marks the document
        /// printed and re-checks its position links, all in one transaction.
        /// </summary>
        public bool EdytujWZdlaZwrotu(int dokmag_id, int uzyt_id, string stacja,
                                                int filia_id, bool drukuj_wz, string uwagi, int sposob_podsumowania, char drukowanie_uwag, bool drukuj_fizycznie_wz, bool wydanie_magazynowe)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from dokument_mag where dokmag_id=" + dokmag_id, conn);
                    System.Data.DataSet ds = new System.Data.DataSet();
                    da.Fill(ds);
                    System.Data.DataRow r = ds.Tables[0].Rows[0];
                    var cmd = new Devart.Data.PostgreSql.PgSqlCommand(
                                    @"update dokument_mag set 
                                                        uwagi = :uwagi,
														drukowanie_uwag = :druk_uwagi,
														zbiorcze_wydanie = :wydanieMag
														where dokmag_id= :dmid", conn);
                    List<string> zmiany = new List<string>();
                    cmd.Parameters.AddWithValue("dmid", dokmag_id);
                    cmd.Parameters.AddWithValue("uwagi", uwagi);
                    // History entries have the form "column=new|old". Example: remarks changed
                    // from "a" to "b" give "uwagi=b|a". Unchanged fields add nothing, and
                    // ZapiszWHistorii is called even when the list is empty.
                    if (r["uwagi"].ToString() != uwagi)
                        zmiany.Add("uwagi=" + uwagi + "|" + r["uwagi"].ToString());
                    cmd.Parameters.AddWithValue("druk_uwagi", drukowanie_uwag);
                    if (r["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString())
                        zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + r["drukowanie_uwag"].ToString());
                    // The flag is stored as 'T' or 'N', and the same character, as a string, is
                    // compared with the stored value.
                    cmd.Parameters.AddWithValue("wydanieMag", wydanie_magazynowe ? 'T' : 'N');
                    if (r["zbiorcze_wydanie"].ToString() != (wydanie_magazynowe ? 'T' : 'N').ToString())
                        zmiany.Add("zbiorcze_wydanie=" + (wydanie_magazynowe ? 'T' : 'N').ToString() + "|" + r["zbiorcze_wydanie"].ToString());
                    cmd.ExecuteNonQuery();

                    SVHistoria svHist = new SVHistoria();
                    svHist.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dokmag_id, zmiany, conn);

                    SVSprzedaz svSpr = new SVSprzedaz();
                    svSpr.PodsumujDokument(dokmag_id, true, 1, uzyt_id, conn);
                    string dodatkowaInformacja = "Z";
                    if (!drukuj_fizycznie_wz)
                        dodatkowaInformacja = "";

                    SVDokument svDok = new SVDokument();

                    if (drukuj_wz)
                    {
                        svDok.ZmienStanWydrukuDok(dokmag_id, true, true, uzyt_id, stacja, dodatkowaInformacja, "B", filia_id, conn);
                    }

                    SVPozycje svPoz = new SVPozycje();
                    svPoz.AnalizujPodpieciePozycji(dokmag_id, 0, conn);

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    SVLog svLog = new SVLog();
                    svLog.ZapiszBlad("EdytujWZdlaZwrotu", "dokmag_id=" + dokmag_id, ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns documents with status 'Z' for the contractor, branch and warehouse whose rodzaj
        /// is in the comma-separated list. Each list element is bound as its own parameter.
        /// Example: "'P','B'" becomes "rodzaj in (:rodz0, :rodz1)" with the values P and B. An
        /// empty string still yields one parameter with an empty value.
        /// </summary>
        public DataTable ZaladujDokumentyDoZwrotu(string rodzaj, int kontr_id, int filia_id, int nr_magazynu)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                string[] rodzaje = rodzaj.Split(',');
                var rodzajeParametry = new List<string>();
                for (int i = 0; i < rodzaje.Length; i++)
                    rodzajeParametry.Add(":rodz" + i);

                Devart.Data.PostgreSql.PgSqlCommand cmdSql = new Devart.Data.PostgreSql.PgSqlCommand(@"select numer, netto, vat, data_wystawienia, rodzaj, dokmag_id, uwagi, znacznik_mag from dokument_mag
                                                    where rodzaj in (" + string.Join(", ", rodzajeParametry) + ") and status='Z' and kontr_id = :kid and filia_id = :fiid and nr_magazynu = :nrmag", conn);
                for (int i = 0; i < rodzaje.Length; i++)
                    cmdSql.Parameters.AddWithValue("rodz" + i, WartoscRodzaju(rodzaje[i]));
                cmdSql.Parameters.AddWithValue("kid", kontr_id);
                cmdSql.Parameters.AddWithValue("fiid", filia_id);
                cmdSql.Parameters.AddWithValue("nrmag", nr_magazynu);
                Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter(cmdSql);
                System.Data.DataSet ds = new System.Data.DataSet();
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Trims the element and strips one pair of surrounding single quotes, turning doubled
        /// quotes inside into single ones. Example: " 'A' " gives A, and P stays P. An element of
        /// length 1, such as a lone quote, is returned as trimmed.
        /// </summary>
        private static string WartoscRodzaju(string element)
        {
            string wartosc = element.Trim();
            if (wartosc.Length >= 2 && wartosc[0] == '\'' && wartosc[wartosc.Length - 1] == '\'')
                wartosc = wartosc.Substring(1, wartosc.Length - 2).Replace("''", "'");
            return wartosc;
        }
        #endregion
    }
}
