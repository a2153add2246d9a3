/*
 * Edits the item lines of a delivery document (dokument_sp) and keeps a linked shortage document
 * in step with them, all through PostgreSQL commands on one connection. Public entry points open a
 * connection and a transaction, call an internal overload that takes that connection, then commit
 * or roll back depending on the returned id, the status code or an exception. Shortage handling
 * reads each receipt (PZ) line's shortfall, ilosc minus ilosc_w_dostawie. It then creates, adjusts
 * or removes matching shortage lines and their pozycja_zrodlo links, and moves the same amounts
 * into magazyn.stan_wz. Flags on the delivery record are single bits in its znacznik integer.
 */
namespace SelroTro.MotoDB
{
    using SelroTro.MotoCls;
    using SelroTro.MotoDB.BasePrice;
    using SelroTro.Ogolne;
    using SelroTro.Ogolne.Dto.CenaBazowa;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public partial class SVDostawa : SVDBManager
    {
        /// <summary>
        /// Builds a new shortage document for the receipt dokpz_id when any of its lines, other
        /// than articles of rodzaj 'U', were delivered short. It must run inside the caller's
        /// transaction on conn_source, because it makes several dependent writes and commits none
        /// of them. The related-document number and the znacznik value come from the caller.
        /// </summary>
        private void StworzDokumentRozbieznosciDostawy(int dokpz_id, int dokdost_id, DateTime dataPZ, int uzyt_id, decimal kurs, int kontr_id, int nr_magazynu, int filia_id, int sposob_podsumowania, string nr_fakt_dostawcy, string numerDokPowiazanego, ZnacznikDokMag znacznik, Devart.Data.PostgreSql.PgSqlConnection conn_source)
        {
            // For each short line the query also returns ilosc_sp, the summed quantity already
            // linked to that PZ line through pozycja_zrodlo, with 0 when there is no link. That
            // way quantity already covered by other documents is not counted again.
            string commandText = "select poz.poz_id, poz.art_id,poz.ilosc - ilosc_w_dostawie as ilosc,cena,poz.nr_stawki_vat,procent_vat,coalesce(sum(pzr.ilosc),0)   ilosc_sp\r\n                                from pozycja poz left outer join POZYCJA_ZRODLO pzr on poz.poz_id = PZR.PZ_ID join artykul a on a.art_id = poz.art_id and a.rodzaj <> 'U' ,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\ts_stawka_vat vat\r\n                                where poz.nr_stawki_vat = vat.nr_stawki_vat \r\n                                    and ilosc_w_dostawie < poz.ilosc\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tand dokmag_id = " + dokpz_id.ToString() + " group by poz.poz_id, poz.art_id, poz.ilosc - ilosc_w_dostawie ,cena,poz.nr_stawki_vat,procent_vat";
            string str2 = "update magazyn set stan_wz = stan_wz+:ilosc \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere art_id=:aid and nr_magazynu=:nrm";
            Devart.Data.PostgreSql.PgSqlCommand selectCommand = new Devart.Data.PostgreSql.PgSqlCommand(commandText, conn_source);
            Devart.Data.PostgreSql.PgSqlCommand command2 = new Devart.Data.PostgreSql.PgSqlCommand(str2, conn_source);
            // The update command is prepared once and reused in the loop. Only ilosc and aid
            // change per row, and the warehouse number stays fixed.
            command2.Parameters.Add("ilosc", Devart.Data.PostgreSql.PgSqlType.Double);
            command2.Parameters.Add("aid", Devart.Data.PostgreSql.PgSqlType.Int);
            command2.Parameters.AddWithValue("nrm", nr_magazynu);
            DataSet dataSet = new DataSet();
            new Devart.Data.PostgreSql.PgSqlDataAdapter(selectCommand).Fill(dataSet);
            // When no PZ line is short, nothing is created: no document number is taken, no flag
            // is set and no stock is changed.
            if (dataSet.Tables[0].Rows.Count != 0)
            {
                SVPozycje spoz = new SVPozycje();
                SVDokument sdok = new SVDokument();
                new SVCeny();
                SVKursyWalut skw = new SVKursyWalut();
                int wal_id = skw.ZwrocWaluteDomyslna(conn_source);
                // A document number is taken before the document is created. It is taken even if
                // every row later nets to a zero shortfall.
                string str3 = base.PobierzNumer('C', filia_id, conn_source);
                int dokmag_id = sdok.UtworzNowyDokumentMag('C', 'Z', str3, "", 'N', uzyt_id, 1M, kontr_id, 0M, 0M, wal_id, nr_magazynu, numerDokPowiazanego, 0, "", ' ', 'N', 0M, filia_id, nr_fakt_dostawcy, znacznik, 'N', conn_source, null);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    int num2 = int.Parse(row["poz_id"].ToString());
                    int art_id = int.Parse(row["art_id"].ToString());
                    decimal ilosc = decimal.Parse(row["ilosc"].ToString());
                    decimal d = decimal.Parse(row["cena"].ToString());
                    int nr_stawki_vat = int.Parse(row["nr_stawki_vat"].ToString());
                    // The PZ price is converted with kurs and rounded to 2 places away from zero.
                    // For example, cena 2.345 at kurs 1 gives 2.35.
                    decimal num7 = Math.Round(d * kurs, 2, MidpointRounding.AwayFromZero);
                    decimal num8 = PBExtensions.ToDecimal(row["ilosc_sp"]);
                    // Net shortfall example: ilosc 10, ilosc_w_dostawie 7 and ilosc_sp 1 give 10 -
                    // 7 - 1 = 2 units to book.
                    ilosc -= num8;
                    // Rows whose shortfall is already fully covered (0 or less) get no shortage
                    // line, no source link and no stan_wz change.
                    if (ilosc > 0M)
                    {
                        int pozz_id = spoz.UtworzNowaPozycje(dokmag_id, art_id, -1, ilosc, 0M, num7, nr_stawki_vat, 0M, 'N', 0M, DateTime.MinValue, -1, uzyt_id, -1, 'O', 'Z', "", 'C', nr_magazynu, 0M, conn_source);
                        // The source link ties the new shortage line to its PZ line, num2. This
                        // link is what the ilosc_sp sum and EdytujDokumentBrakow read back later.
                        spoz.ZapiszZrodloSprzedazy(pozz_id, num2, dataPZ, ilosc, conn_source);
                        command2.Parameters["ilosc"].Value = ilosc;
                        command2.Parameters["aid"].Value = art_id;
                        // stan_wz for this article and warehouse goes up by exactly the quantity
                        // booked on the shortage line.
                        command2.ExecuteNonQuery();
                    }
                }
                // dokdost_id is passed where the flag setter expects a dokument_sp id, so the
                // shortage bit (4) is set on the delivery record.
                this.UstawZnacznikBrakiNaDostawie(dokdost_id, true, conn_source);
                // Selects new shortage lines whose source PZ line has reg_id > 0. These lines need
                // their own reg_id pointed at the matching shortage line.
                Devart.Data.PostgreSql.PgSqlCommand command3 = new Devart.Data.PostgreSql.PgSqlCommand("select pbr.poz_id from pozycja pbr join pozycja_zrodlo pzr on pzr.poz_id=pbr.poz_id \r\n                                    join pozycja pz on pzr.pz_id=pz.poz_id\r\n                                where pz.reg_id>0 and pbr.dokmag_id=:dmid", conn_source);
                command3.Parameters.AddWithValue("dmid", dokmag_id);
                dataSet = new DataSet();
                new Devart.Data.PostgreSql.PgSqlDataAdapter(command3).Fill(dataSet);
                // For each such line, reg_id becomes the poz_id of the pozycja_zrodlo row whose
                // pz_id equals the source PZ line's reg_id. The subquery yields one value, so more
                // than one matching link makes the update fail.
                command3 = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja pbr set reg_id=(select pzrreg.poz_id from \r\n\t                                pozycja_zrodlo pzr join pozycja pz on pzr.pz_id=pz.poz_id\r\n\t                                join pozycja_zrodlo pzrreg on pzrreg.pz_id=pz.reg_id\r\n\t\t\t\t\t                where pzr.poz_id=pbr.poz_id)\r\n                                where pbr.poz_id=:pid", conn_source);
                command3.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    command3.Parameters["pid"].Value = row["poz_id"];
                    command3.ExecuteNonQuery();
                }
                SVSprzedaz ssprz = new SVSprzedaz();
                // The document totals are summarized last, after all lines and reg_id links exist,
                // using the caller's sposob_podsumowania.
                ssprz.PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, conn_source);
            }
        }

        /// <summary>
        /// Reads dokument_sp.znacznik, sets or clears bit 0x400 to match zerowy_vat and writes the
        /// whole value back. Other bits are kept.
        /// </summary>
        private void UstawZnacznikZerowyVatNaDostawie(object doksp_id, bool zerowy_vat, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            int num = 0;
            Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand("select znacznik from dokument_sp where  doksp_id = :did", conn);
            command.Parameters.AddWithValue("did", doksp_id);
            object obj2 = command.ExecuteScalar();
            // A missing row or null znacznik is treated as 0. The later update then affects no row
            // when doksp_id does not exist.
            if (obj2 != null)
            {
                num = int.Parse(obj2.ToString());
            }
            // The bit tests make the call idempotent. With znacznik 0x405 and zerowy_vat false,
            // 0x400 is subtracted to give 5. With true, the value stays 0x405.
            if (zerowy_vat && ((num & 0x400) == 0))
            {
                num += 0x400;
            }
            if (!zerowy_vat && ((num & 0x400) > 0))
            {
                num -= 0x400;
            }
            command = new Devart.Data.PostgreSql.PgSqlCommand("update dokument_sp set znacznik =:zn where doksp_id = :did", conn);
            command.Parameters.AddWithValue("zn", num);
            command.Parameters.AddWithValue("did", doksp_id);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same read-modify-write pattern as the zero-VAT setter, for bit 4. Other bits are
        /// untouched.
        /// </summary>
        private void UstawZnacznikBrakiNaDostawie(object doksp_id, bool sa_braki, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            int num = 0;
            Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand("select znacznik from dokument_sp where  doksp_id = :did", conn);
            command.Parameters.AddWithValue("did", doksp_id);
            object obj2 = command.ExecuteScalar();
            if (obj2 != null)
            {
                num = int.Parse(obj2.ToString());
            }
            // Example: znacznik 5 with sa_braki false gives 5 & 4 = 4 > 0, so it becomes 1. With
            // sa_braki true it stays 5, because the bit is already set.
            if (sa_braki && ((num & 4) == 0))
            {
                num += 4;
            }
            if (!sa_braki && ((num & 4) > 0))
            {
                num -= 4;
            }
            command = new Devart.Data.PostgreSql.PgSqlCommand("update dokument_sp set znacznik =:zn where doksp_id = :did", conn);
            command.Parameters.AddWithValue("zn", num);
            command.Parameters.AddWithValue("did", doksp_id);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Recomputes the shortage document of a receipt and returns true on commit or false on
        /// rollback after logging. When dokBr_id is 0 it creates the document. Otherwise it
        /// reconciles every PZ line against the existing shortage lines in one transaction.
        /// </summary>
        public bool EdytujDokumentBrakow(int dokDost_id, int dokPz_id, int dokBr_id, DateTime dataPZ, decimal kurs, int kontr_id, int uzyt_id, int nr_magazynu, int filia_id, int sposob_podsumowania, string nr_fakt_dostawcy, string NumerPzD, string NumerPz)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = base.GetConnectionPostG())
            {
                SVPozycje spoz = new SVPozycje();
                new Devart.Data.PostgreSql.PgSqlCommand();
                Devart.Data.PostgreSql.PgSqlTransaction transaction = conn.BeginTransaction();
                new SVKursyWalut().ZwrocWaluteDomyslna(conn);
                try
                {
                    if (dokBr_id == 0)
                    {
                        // The related-document number joins both numbers with a hyphen, so NumerPz
                        // "A" and NumerPzD "B" give "A-B".
                        this.StworzDokumentRozbieznosciDostawy(dokPz_id, dokDost_id, dataPZ, uzyt_id, kurs, kontr_id, nr_magazynu, filia_id, sposob_podsumowania, nr_fakt_dostawcy, NumerPz + "-" + NumerPzD, ZnacznikDokMag.BRAK, conn);
                    }
                    else
                    {
                        bool flag = false;
                        Dictionary<int, string> dictionary = new Dictionary<int, string>();
                        Dictionary<int, int> dictionary2 = new Dictionary<int, int>();
                        // Loads the current shortage lines with their source PZ line id. Both
                        // dictionaries are keyed by shortage poz_id, so a line with two source
                        // links makes Add throw, which rolls everything back.
                        Devart.Data.PostgreSql.PgSqlCommand command2 = new Devart.Data.PostgreSql.PgSqlCommand("select pz.pz_id,poz.* from pozycja poz,pozycja_zrodlo pz where poz.poz_id = pz.poz_id and dokmag_id = " + dokBr_id.ToString(), conn);
                        Devart.Data.PostgreSql.PgSqlDataReader reader = command2.ExecuteReader();
                        while (reader.Read())
                        {
                            // Stored as "pz_id|ilosc|cena|nr_stawki_vat"; index 1 of the split
                            // text is later read as the old shortage quantity.
                            dictionary.Add(int.Parse(reader["poz_id"].ToString()), reader["pz_id"].ToString() + "|" + reader["ilosc"].ToString() + "|" + reader["cena"].ToString() + "|" + reader["nr_stawki_vat"].ToString());
                            dictionary2.Add(int.Parse(reader["poz_id"].ToString()), int.Parse(reader["pz_id"].ToString()));
                        }
                        reader.Close();
                        // Unlike the creation query, this one keeps fully delivered lines (ilosc
                        // equal to ilosc_w_dostawie). A zero shortfall can then remove an existing
                        // shortage line.
                        Devart.Data.PostgreSql.PgSqlCommand selectCommand = new Devart.Data.PostgreSql.PgSqlCommand("select poz_id,art_id,ilosc - ilosc_w_dostawie as ilosc,cena,poz.nr_stawki_vat,procent_vat \r\n\t\t\t\t\t\t\t\t\tfrom pozycja poz,s_stawka_vat vat \r\n\t\t\t\t\t\t\t\t\twhere poz.nr_stawki_vat = vat.nr_stawki_vat \r\n\t\t\t\t\t\t\t\t\tand ilosc >= ilosc_w_dostawie\r\n\t\t\t\t\t\t\t\t\tand dokmag_id = " + dokPz_id.ToString(), conn);
                        Devart.Data.PostgreSql.PgSqlCommand command3 = new Devart.Data.PostgreSql.PgSqlCommand("update magazyn set stan_wz=stan_wz+:ilosc \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere art_id=:aid and nr_magazynu=:nrm", conn);
                        command3.Parameters.Add("ilosc", Devart.Data.PostgreSql.PgSqlType.Double);
                        command3.Parameters.Add("aid", Devart.Data.PostgreSql.PgSqlType.Int);
                        command3.Parameters.AddWithValue("nrm", nr_magazynu);
                        // num and num2 accumulate the net and VAT totals written to the shortage
                        // document header. Every selected PZ line adds to them, including lines
                        // with a zero shortfall.
                        decimal num = 0M;
                        decimal num2 = 0M;
                        DataSet dataSet = new DataSet();
                        new Devart.Data.PostgreSql.PgSqlDataAdapter(selectCommand).Fill(dataSet);
                        foreach (DataRow row in dataSet.Tables[0].Rows)
                        {
                            int pozId = int.Parse(row["poz_id"].ToString());
                            int num4 = int.Parse(row["art_id"].ToString());
                            decimal ilosc = decimal.Parse(row["ilosc"].ToString());
                            // The price is rounded after currency conversion, but the VAT amount
                            // num6 is not rounded. For example, d 10.00, ilosc 3 and procent_vat
                            // 23 give 6.9.
                            decimal d = Math.Round(decimal.Parse(row["cena"].ToString()) * kurs, 2, MidpointRounding.AwayFromZero);
                            decimal num6 = ((d * ilosc) * decimal.Parse(row["procent_vat"].ToString())) / 100M;
                            int num7 = int.Parse(row["nr_stawki_vat"].ToString());
                            num += d * ilosc;
                            num2 += num6;
                            // key and num9 are reset per PZ line, so num9 stays 0 when the line
                            // has no existing shortage line.
                            int key = 0;
                            decimal num9 = 0M;
                            bool flag2 = false;
                            // Reverse lookup: finds the shortage line whose source is this PZ line
                            // by scanning values. The first match wins.
                            foreach (KeyValuePair<int, int> pair in dictionary2)
                            {
                                if (pozId == pair.Value)
                                {
                                    flag2 = true;
                                    key = pair.Key;
                                    break;
                                }
                            }
                            if (flag2 == true)
                            {
                                string[] textArray1 = dictionary[key].Split(new char[] { '|' });
                                num9 = decimal.Parse(textArray1[1]);
                                decimal num10 = decimal.Parse(textArray1[2]);
                                // The query filters ilosc >= ilosc_w_dostawie, so a fully
                                // delivered line reads a zero shortfall here.
                                if (ilosc == 0M)
                                {
                                    // Shortfall dropped to zero, so the source link is deleted
                                    // before the line itself, and the event is written to the
                                    // error log with full identifiers.
                                    spoz.UsunZrodloSprzedazy(key, conn);
                                    spoz.UsunPozycje(key, conn);
                                    new SVLog().ZapiszBlad("Upz - EdytujDokumentBrakow", string.Format("poz_id = {0}, art_id = {1}, pozzr_id = {2}, ilosc = {3}, nr_mag = {4}, dokmag_id = {5}, data = {6}", new object[] { key, num4, pozId, ilosc, nr_magazynu, dokPz_id.ToString(), DateTime.Now }), new Exception());
                                }
                                else if (ilosc != num9)
                                {
                                    // Only the difference is applied. An old shortage of 3 and a
                                    // new one of 5 pass +2, and 5 to 3 passes -2.
                                    this.EdytujPozycjeBraki(key, pozId, ilosc - num9, num6, conn);
                                    flag = true;
                                }
                                else
                                {
                                    // Unchanged quantities still count as a remaining shortage, so
                                    // the document is kept.
                                    flag = true;
                                }
                            }
                            else if (ilosc > 0M)
                            {
                                // A PZ line that became short since the last edit gets a new
                                // shortage line and source link for its full shortfall.
                                key = this.DodajPozcyjeBraki(dokBr_id, dokDost_id, num4, ilosc, d, num7, uzyt_id, nr_magazynu, conn);
                                spoz.ZapiszZrodloSprzedazy(key, pozId, dataPZ, ilosc, conn);
                                flag = true;
                            }
                            // stan_wz moves by the change in shortage: old 3 to new 5 adds 2,
                            // removal with old 3 adds -3, and a new line adds its whole quantity.
                            command3.Parameters["ilosc"].Value = ilosc - num9;
                            command3.Parameters["aid"].Value = num4;
                            command3.ExecuteNonQuery();
                        }
                        // Header totals are overwritten with the sums over all PZ lines read
                        // above, not added to the previous values.
                        Devart.Data.PostgreSql.PgSqlCommand command4 = new Devart.Data.PostgreSql.PgSqlCommand("update dokument_mag set netto = :netto,vat = :vat where dokmag_id = :did", conn);
                        command4.Parameters.AddWithValue("netto", num);
                        command4.Parameters.AddWithValue("vat", num2);
                        command4.Parameters.AddWithValue("did", dokBr_id);
                        command4.ExecuteNonQuery();
                        // When no shortage remains, the document is removed and the delivery's
                        // shortage bit is cleared, unless other shortage lines of the delivery
                        // remain, inside the same transaction.
                        if (!flag)
                        {
                            SVDokument sdok = new SVDokument();
                            sdok.SkasujDokument(dokBr_id, true, true, true, uzyt_id, conn);
                            this.SprawdzPrzypisanieDokumentuBrakow(dokDost_id, conn);
                        }
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception exception)
                {
                    // Any exception undoes every change since BeginTransaction, including the
                    // document creation path, and the method reports false instead of throwing.
                    transaction.Rollback();
                    new SVLog().ZapiszBlad("EdytujDokumentBrakow", "dokPz_id=" + dokPz_id.ToString() + " dokDost_id=" + dokDost_id.ToString(), exception);
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates one shortage line on dokBr_id through UtworzNowaPozycje, passing dokDost_id in
        /// the argument slot where document creation passes -1. Returns the new poz_id for the
        /// source link the caller writes next.
        /// </summary>
        private int DodajPozcyjeBraki(int dokBr_id, int dokDost_id, int art_id, decimal iloscPZ, decimal cenaPZ, int nr_satwki_Vat, int uzyt_id, int nr_magazynu, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVPozycje spoz = new SVPozycje();
            return spoz.UtworzNowaPozycje(dokBr_id, art_id, -1, iloscPZ, 0M, cenaPZ, nr_satwki_Vat, 0M, 'N', 0M, DateTime.MinValue, 0, uzyt_id, dokDost_id, 'O', 'D', "", 'C', nr_magazynu, 0M, conn);
        }

        /// <summary>
        /// Adds ilosc, which may be negative, to the shortage line and sets its VAT value. It then
        /// subtracts the same amount from the source line's ilosc_na_stanie and adds it to their
        /// source link, so the three stay in step.
        /// </summary>
        internal void EdytujPozycjeBraki(int pozBr_id, int pozz_id, decimal ilosc, decimal wartosc_vat, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            // Example: ilosc -2 on a shortage line of 5 leaves 3, adds 2 back to the source line's
            // ilosc_na_stanie and lowers the link from 5 to 3.
            Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set ilosc = ilosc + :il, wartosc_vat = :wart_vat where poz_id = :pid", conn);
            command.Parameters.AddWithValue("pid", pozBr_id);
            command.Parameters.AddWithValue("il", ilosc);
            command.Parameters.AddWithValue("wart_vat", wartosc_vat);
            command.ExecuteNonQuery();
            command = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set ilosc_na_stanie = ilosc_na_stanie - :il where poz_id = :pid", conn);
            command.Parameters.AddWithValue("pid", pozz_id);
            command.Parameters.AddWithValue("il", ilosc);
            command.ExecuteNonQuery();
            command = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja_zrodlo set ilosc = ilosc + :il where poz_id = :pbr and pz_id = :pid", conn);
            command.Parameters.AddWithValue("pbr", pozBr_id);
            command.Parameters.AddWithValue("pid", pozz_id);
            command.Parameters.AddWithValue("il", ilosc);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Attaches the delivery's unassigned lines to warehouse document dokmag_id and stores the
        /// reverse link on the delivery.
        /// </summary>
        private void PowiazPozycjeDokDostZDokMag(int dokmag_id, int doksp_id, string numerPZ, int nr_mag, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            try
            {
                // Only lines with no warehouse document yet and positive ilosc are moved, so lines
                // attached earlier or with zero or negative quantities are left alone.
                Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set dokmag_id=:dmid, nr_magazynu_poz = :nrm where doksp_id=:dsid and dokmag_id is null and ilosc > 0", conn);
                command.Parameters.AddWithValue("dsid", doksp_id);
                command.Parameters.AddWithValue("dmid", dokmag_id);
                command.Parameters.AddWithValue("nrm", nr_mag);
                command.ExecuteNonQuery();
                command = new Devart.Data.PostgreSql.PgSqlCommand("update dokument_sp set id_powiazanego = :dmid , nr_dok_powiazanego = :nrpz where doksp_id = :dsid", conn);
                command.Parameters.AddWithValue("dmid", dokmag_id);
                // A null numerPZ is stored as an empty string.
                command.Parameters.AddWithValue("nrpz", numerPZ ?? "");
                command.Parameters.AddWithValue("dsid", doksp_id);
                command.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                new SVLog().ZapiszBlad("PowiazPozycjeDokDostZDokMag", "dokmag_id=" + dokmag_id.ToString() + " doksp_id=" + doksp_id.ToString(), exception);
                // The error is logged and rethrown so the caller's transaction can roll back the
                // partial link.
                throw;
            }
        }

        /// <summary>
        /// Creates a pair of delivery lines with the same quantities, one for art_id at cena and
        /// one for reg_id at cenaReg, and maps them together. It returns both ids, or {0, 0} after
        /// logging any failure.
        /// </summary>
        internal int[] UtworzPozycjeDostawyZRegeneracja(int art_id, int reg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, decimal cenaReg, int nr_stawki_vat, int uzyt_id, int doksp_id, int nr_magazynu, decimal cenaZbytu, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVPozycje spoz = new SVPozycje();
            try
            {
                int pozId = spoz.UtworzNowaPozycje(-1, art_id, -1, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, 0M, 'N', 0M, DateTime.MinValue, -1, uzyt_id, doksp_id, 'O', 'D', "", 'P', nr_magazynu, 0M, conn);
                int pozzrId = spoz.UtworzNowaPozycje(-1, reg_id, -1, ilosc, ilosc_w_dostawie, cenaReg, nr_stawki_vat, 0M, 'N', 0M, DateTime.MinValue, -1, uzyt_id, doksp_id, 'O', 'D', "", 'P', nr_magazynu, 0M, conn);
                spoz.PrzypiszMapowanieRegeneracji(pozId, pozzrId, conn);
                // Both articles' delivery stock changes by ilosc here. The single-line creator
                // uses ilosc_w_dostawie instead and skips zero.
                new SVArtykul().AktualizujStanDostawy(art_id, ilosc, nr_magazynu, conn);
                new SVArtykul().AktualizujStanDostawy(reg_id, ilosc, nr_magazynu, conn);
                // A sale price is stored only for the main line and only when it is nonzero, so 0
                // means no price.
                if (cenaZbytu != 0M)
                {
                    this.ZapiszCenazbytuPozycjiDostawy(pozId, doksp_id, cenaZbytu, conn);
                }
                return new int[] { pozId, pozzrId };
            }
            catch (Exception exception)
            {
                new SVLog().ZapiszBlad("UtworzPozycjeDostawyZRegeneracja", "", exception);
                // new int[2] is {0, 0}. The public overload treats a first element of 0 as failure
                // and rolls back.
                return new int[2];
            }
        }

        /// <summary>
        /// Runs the pair creation in its own transaction, committing only when the first id is
        /// positive. The array is returned either way.
        /// </summary>
        public int[] UtworzPozycjeDostawyZRegeneracja(int art_id, int reg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, decimal cenaReg, int nr_stawki_vat, int uzyt_id, int doksp_id, int nr_magazynu, decimal cenaZbytu)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = base.GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction transaction = conn.BeginTransaction();
                int[] numArray = this.UtworzPozycjeDostawyZRegeneracja(art_id, reg_id, ilosc, ilosc_w_dostawie, cena, cenaReg, nr_stawki_vat, uzyt_id, doksp_id, nr_magazynu, cenaZbytu, conn);
                if (numArray[0] > 0)
                {
                    transaction.Commit();
                    return numArray;
                }
                transaction.Rollback();
                return numArray;
            }
        }

        /// <summary>
        /// Runs single-line creation in its own transaction and commits only when the returned
        /// poz_id is positive. Otherwise it rolls back and returns 0.
        /// </summary>
        public int UtworzPozycjeDostawy(int art_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int nr_stawki_vat, int uzyt_id, int doksp_id, int nr_magazynu, decimal cenaZbytu, decimal cenaBazowa)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = base.GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction transaction = conn.BeginTransaction();
                int num = this.UtworzPozycjeDostawy(art_id, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, uzyt_id, doksp_id, nr_magazynu, cenaZbytu, cenaBazowa, conn);
                if (num > 0)
                {
                    transaction.Commit();
                    return num;
                }
                transaction.Rollback();
                return num;
            }
        }

        /// <summary>
        /// Creates one delivery line on doksp_id and applies the optional side effects. It returns
        /// the new poz_id, or 0 after logging any exception.
        /// </summary>
        internal int UtworzPozycjeDostawy(int art_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int nr_stawki_vat, int uzyt_id, int doksp_id, int nr_magazynu, decimal cenaZbytu, decimal cenaBazowa, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVPozycje spoz = new SVPozycje();
            try
            {
                int num = spoz.UtworzNowaPozycje(-1, art_id, -1, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, 0M, 'N', 0M, DateTime.MinValue, -1, uzyt_id, doksp_id, 'O', 'D', "", 'P', nr_magazynu, 0M, conn);
                // Stock is changed only by the already delivered quantity, and only when it is
                // nonzero.
                if (ilosc_w_dostawie != 0M)
                {
                    new SVArtykul().AktualizujStanDostawy(art_id, ilosc_w_dostawie, nr_magazynu, conn);
                }
                if (cenaZbytu != 0M)
                {
                    this.ZapiszCenazbytuPozycjiDostawy(num, doksp_id, cenaZbytu, conn);
                }
                // The base price is sent through a repository that receives no connection or
                // transaction argument. A zero cenaBazowa skips it.
                if (cenaBazowa != 0M)
                {
                    new BasePriceCommandRepository().SetDeliveryNotePositionBasePrice(new DeliveryPositionBasePriceDto
                    {
                        ArticleId = art_id,
                        BasePrice = cenaBazowa,
                        DeliveryNoteId = doksp_id
                    });
                }
                return num;
            }
            catch (Exception exception)
            {
                new SVLog().ZapiszBlad("UtworzNowaPozycjeDostwy", "", exception);
                return 0;
            }
        }

        /// <summary>
        /// Upserts the sale price for one delivery line: update first, insert only when no row was
        /// updated.
        /// </summary>
        private void ZapiszCenazbytuPozycjiDostawy(int pozId, int dokspId, decimal cenaZbytu, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand("update POZYCJA_DOSTAWA_CENY_ZBYTU set cena_zbytu = :cena where poz_id = :pid ", conn);
            command.Parameters.AddWithValue("cena", cenaZbytu);
            command.Parameters.AddWithValue("pid", pozId);
            if (command.ExecuteNonQuery() == 0)
            {
                command.CommandText = "insert into POZYCJA_DOSTAWA_CENY_ZBYTU (poz_id, doksp_id, cena_zbytu) values (:pid, :dsid, :cena)";
                // The command keeps its cena and pid parameters, so only dsid needs adding before
                // the insert runs.
                command.Parameters.AddWithValue("dsid", dokspId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Edits a delivery line and, when pozReg_id is nonzero, its paired regeneration line, all
        /// in one transaction. It returns 0 on success, -2 when the location check fails and -1 on
        /// any other error, with every change rolled back in both error cases.
        /// </summary>
        public int EdytujPozycjeDostawy(int poz_id, int pozReg_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, decimal cenaReg, int stawka_vat_nr, int uzyt_id, int doksp_id, decimal cenaZbytu, int sposob_podsumowania, string uwagi, bool komis, decimal cenaBazowa)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = base.GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction transaction = conn.BeginTransaction();
                try
                {
                    int num = this.EdytujPozycjeDostawy(poz_id, ilosc, ilosc_w_dostawie, cena, stawka_vat_nr, uzyt_id, doksp_id, cenaZbytu, sposob_podsumowania, uwagi, komis, false, cenaBazowa, conn);
                    if (pozReg_id != 0)
                    {
                        // The paired line gets cenaReg, no sale price and regeneracja true, so the
                        // location bookkeeping runs only once, for the main line.
                        this.EdytujPozycjeDostawy(pozReg_id, ilosc, ilosc_w_dostawie, cenaReg, stawka_vat_nr, uzyt_id, doksp_id, 0M, sposob_podsumowania, uwagi, komis, true, cenaBazowa, conn);
                    }
                    transaction.Commit();
                    return num;
                }
                catch (Exception exception)
                {
                    transaction.Rollback();
                    new SVLog().ZapiszBlad("EdytujPozycjeDostwy", "", exception);
                    // The error code is picked by exception text, so the message
                    // "Brak_lokalizacji" thrown below must stay identical for -2 to be returned.
                    return (exception.Message == "Brak_lokalizacji") ? -2 : -1;
                }
            }
        }

        /// <summary>
        /// Overwrites one delivery line's quantities, price and VAT, then applies the follow-on
        /// updates and records the changed fields in history. It returns 0 or throws into the
        /// caller's transaction.
        /// </summary>
        private int EdytujPozycjeDostawy(int poz_id, decimal ilosc, decimal ilosc_w_dostawie, decimal cena, int stawka_vat_nr, int uzyt_id, int doksp_id, decimal cenaZbytu, int sposob_podsumowania, string uwagi, bool komis, bool regeneracja, decimal cenaBazowa, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            string commandText = "select * from pozycja where poz_id = " + poz_id.ToString();
            string sql = "update pozycja set ilosc = :ilosc,ilosc_w_dostawie = :ilDost,cena = :cena,wartosc_vat = :wartvat \r\n\t\t\t\t\t\t\t\twhere poz_id = :pid";
            Devart.Data.PostgreSql.PgSqlCommand selectCommand = new Devart.Data.PostgreSql.PgSqlCommand(commandText, conn);
            DataTable dataTable = new DataTable();
            new Devart.Data.PostgreSql.PgSqlDataAdapter(selectCommand).Fill(dataTable);
            // The old values are read before the update for the history entries and stock
            // correction. A missing poz_id throws here, which the caller maps to -1.
            DataRow erow = dataTable.Rows[0];
            int art_id = Convert.ToInt32(erow["art_id"]);
            int nr_magazynu = Convert.ToInt32(erow["nr_magazynu_poz"]);
            decimal num3 = PBExtensions.ToDecimal(erow["cena"]);
            decimal num4 = PBExtensions.ToDecimal(erow["wartosc_vat"]);
            decimal num5 = PBExtensions.ToDecimal(erow["ilosc"]);
            decimal num6 = PBExtensions.ToDecimal(erow["ilosc_w_dostawie"]);
            SVPozycje spoz = new SVPozycje();
            new SVDokument();
            SVCeny sceny = new SVCeny();
            Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand(sql, conn);
            command.Parameters.AddWithValue("pid", poz_id);
            command.Parameters.AddWithValue("ilosc", ilosc);
            command.Parameters.AddWithValue("ilDost", ilosc_w_dostawie);
            command.Parameters.AddWithValue("cena", cena);
            // VAT is looked up by stawka_vat_nr and rounded to 2 places away from zero. For
            // example, cena 10.05, ilosc 3 and rate 23 give 693.45 / 100 = 6.9345, which rounds to
            // 6.93.
            decimal wartvat = Math.Round((cena * ilosc * (decimal)sceny.ZwrocStawkiVATSl()[stawka_vat_nr]) / 100M, 2, MidpointRounding.AwayFromZero);
            command.Parameters.AddWithValue("wartvat", wartvat);
            command.ExecuteNonQuery();
            LokalizacjaZwroty[] nowa_lok;
            // The new shortfall, ilosc minus ilosc_w_dostawie, is passed on. The out array is not
            // used further here.
            this.SzukajUsunBraki(poz_id, ilosc - ilosc_w_dostawie, uzyt_id, sposob_podsumowania, uwagi, conn, out nowa_lok);
            if (cenaZbytu != 0M)
            {
                this.ZapiszCenazbytuPozycjiDostawy(poz_id, doksp_id, cenaZbytu, conn);
            }
            if (cenaBazowa != 0M)
            {
                new BasePriceCommandRepository().SetDeliveryNotePositionBasePrice(new DeliveryPositionBasePriceDto
                {
                    ArticleId = art_id,
                    BasePrice = cenaBazowa,
                    DeliveryNoteId = doksp_id
                });
            }
            // Each history entry has the form "field=new|old", and only fields whose value
            // actually changed are listed.
            List<string> list = new List<string>();
            if (num3 != cena)
            {
                list.Add("cena=" + cena.ToString() + "|" + num3.ToString());
            }
            if (num4 != wartvat)
            {
                list.Add("wartosc_vat=" + wartvat.ToString() + "|" + num4.ToString());
            }
            if (num5 != ilosc)
            {
                list.Add("ilosc=" + ilosc.ToString() + "|" + num5.ToString());
                SVArtykul sart3 = new SVArtykul();
                // Stock is corrected by removing the old quantity and adding the new one. Old 10
                // and new 12 give -10 then +12, a net change of +2.
                sart3.AktualizujStanDostawy(art_id, -num5, nr_magazynu, conn);
                sart3.AktualizujStanDostawy(art_id, ilosc, nr_magazynu, conn);
            }
            if (num6 != ilosc_w_dostawie)
            {
                list.Add("ilosc_w_dostawie=" + ilosc_w_dostawie.ToString() + "|" + num6.ToString());
            }
            new SVHistoria().ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, list, conn);
            if (komis && !regeneracja)
            {
                // Only the change in delivered quantity is booked to locations. Going from 5
                // delivered to 8 passes 3, and going from 8 to 5 passes -3.
                decimal iloscPozostala = ilosc_w_dostawie - num6;
                decimal? nullable = this.ZapiszStanLokalizacji(conn, iloscPozostala, poz_id, true, uzyt_id);
                if ((nullable == null) && new SVInne().SprawdzObslugeTerminali(conn, nr_magazynu))
                {
                    // A null result fails the edit only when terminal handling is on for that
                    // warehouse. The throw makes the public overload roll back and return -2.
                    throw new Exception("Brak_lokalizacji");
                }
            }
            return 0;
        }
    }
}
