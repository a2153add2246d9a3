/*
 * Finalises stocktake documents in the partial SVRemanentRynek class, using direct SQL over a
 * PostgreSQL connection. UtworzPzKRemRyn takes open dokument_sp rows (rodzaj 'N', status 'Z') and
 * creates one warehouse document for each warehouse number found in their lines. It reprices those
 * lines, runs the summary, stock, price and waiting-document steps for each new document, and then
 * marks the source 'W'. UzupelnijREGNaRemanencieRyn adds a linked line through reg_id for every
 * line whose article has a regeneracja_id, in open dokument_mag ('Y'/'Z') and dokument_sp
 * documents. ZamknijMinusRemRyn closes a dokument_mag document: it lowers stock and reservations,
 * assigns sale sources through AssignSourceOfSale, resets prices and marks the document 'W'.
 * Public methods open their own connection and transaction, commit on success, and roll back, log
 * and return a failure value on error; the internal overload works on the caller's connection and
 * rethrows.
 */
using SelroTro.MotoDB;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using ProfiBiznesRynkowy.Sprzedaz.Factories;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB
{
    public partial class SVRemanentRynek : SVDBManager
    {
        /// <summary>
        /// Returns true after a commit and false after a rollback and log. A positive doksp_id
        /// processes only that document. Zero first merges the branch's matching documents and then
        /// processes what is left.
        /// </summary>
        public bool UtworzPzKRemRyn(int doksp_id, string numer, int filia_id, int sposob_podsumowania, string stacja, int uzyt_id)
        {
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                // The transaction starts before the merge, so the merge and all later per-document
                // work are kept or undone together.
                Devart.Data.PostgreSql.PgSqlTransaction zapis = conn.BeginTransaction();
                try
                {
                    // Merge step: every dokument_sp of the branch with rodzaj 'N', status 'Z' and
                    // znacznik not equal to 16384 is folded into the one with the lowest doksp_id,
                    // which comes first because of the order by.
                    if (doksp_id == 0)
                    {
                        Devart.Data.PostgreSql.PgSqlCommand polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"select doksp_id from dokument_sp where rodzaj='N' and status='Z' and filia_id=" + filia_id.ToString() + string.Format(" AND znacznik != {0} ", 16384) + " order by doksp_id", conn);
                        Devart.Data.PostgreSql.PgSqlDataReader reader = polecenie.ExecuteReader();
                        int unikalnyDok_id = 0;
                        if (reader.HasRows)
                        {
                            reader.Read();

                            unikalnyDok_id = (int)reader.GetDecimal(0);
                            // The reader is closed before any other command is run on the same
                            // connection.
                            reader.Close();
                            // Lines are moved before the headers are deleted, so no line is left
                            // pointing at a removed header. Example: open documents 5, 8 and 12
                            // give all their lines doksp_id 5, then headers 8 and 12 are deleted.
                            polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"update pozycja set doksp_id=" + unikalnyDok_id.ToString() + @" where doksp_id in 
																					(select doksp_id from dokument_sp where rodzaj='N' and status='Z' and filia_id=" + filia_id.ToString() + " and doksp_id<>" + unikalnyDok_id.ToString() + string.Format(" AND znacznik != {0} ", 16384) + ")", conn);
                            polecenie.ExecuteNonQuery();
                            polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"delete from dokument_sp where rodzaj='N' and status='Z' and filia_id=" + filia_id.ToString() + " and doksp_id<>" + unikalnyDok_id.ToString() + string.Format(" AND znacznik != {0} ", 16384), conn);
                            polecenie.ExecuteNonQuery();
                        }
                        else
                            reader.Close();
                    }

                    SVSprzedaz sprzedaz = new SVSprzedaz();

                    // A known id is handled directly by the internal overload, which runs on this
                    // connection and transaction.
                    if (doksp_id > 0)
                        UtworzPzKRemRyn(doksp_id, numer, filia_id, sposob_podsumowania, stacja, uzyt_id, conn);
                    else
                    {
                        // Uses the same filter as the merge inside the same transaction, so this
                        // returns either the one surviving document or nothing. With nothing, the
                        // method still commits and returns true.
                        Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from dokument_sp where rodzaj='N' and status='Z' and filia_id=" + filia_id.ToString() + string.Format(" AND znacznik != {0} ", 16384), conn);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        foreach (DataRow Dr in ds.Tables[0].Rows)
                        {
                            int id = int.Parse(Dr["doksp_id"].ToString());
                            // The document's own numer is passed on and used as the related number
                            // on each warehouse document created for it. PodsumujDokument then
                            // runs once more for the source, after the overload's own final
                            // summary.
                            UtworzPzKRemRyn(id, Dr["numer"].ToString(), filia_id, sposob_podsumowania, stacja, uzyt_id, conn);
                            sprzedaz.PodsumujDokument(id, false, sposob_podsumowania, uzyt_id, conn);
                        }
                    }

                    zapis.Commit();

                    return true;
                }
                catch (Exception e)
                {
                    // The rollback also undoes the merge and delete steps above.
                    zapis.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("UtworzPzKRem", "doksp_id=" + doksp_id.ToString(), e);

                    return false;
                }
            }
        }

        /// <summary>
        /// Has no transaction of its own and relies on the caller's. Any exception is logged and
        /// rethrown so that the caller can roll back. Lines are grouped by nr_magazynu_poz, and
        /// each distinct warehouse number gets one new warehouse document.
        /// </summary>
        internal void UtworzPzKRemRyn(int doksp_id, string numer, int filia_id, int sposob_podsumowania, string stacja, int uzyt_id, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            try
            {
                Devart.Data.PostgreSql.PgSqlCommand polecenie;

                Devart.Data.PostgreSql.PgSqlDataAdapter da;
                DataSet ds;

                // Inner joins with s_stawka_vat and artykul, so a line with no matching VAT rate
                // or article row is not returned and stays untouched.
                da = new Devart.Data.PostgreSql.PgSqlDataAdapter(@"select p.poz_id, p.nr_magazynu_poz, p.art_id, p.ilosc, p.cena, 
																p.ilosc, p.sztywna_cena,
																procent_vat, p.nr_stawki_vat, a.rodzaj as rodzaj_art, p.poz_id,
																a.cena_bazowa, a.nr_waluty_bazowej
															from pozycja p, s_stawka_vat sv, artykul a 
															where p.doksp_id=:dspid and sv.nr_stawki_vat=p.nr_stawki_vat and p.art_id=a.art_id", conn);
                da.SelectCommand.Parameters.AddWithValue("dspid", doksp_id);
                ds = new DataSet();
                da.Fill(ds);

                // Prepared once and reused for each line with new parameter values. It also copies
                // ilosc into ilosc_na_stanie and ilosc_w_dostawie.
                polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"update pozycja set dokmag_id=:dmid, ilosc_na_stanie=ilosc, ilosc_w_dostawie=ilosc, cena=:cena
										where poz_id=:pid", conn);
                polecenie.Parameters.Add("dmid", Devart.Data.PostgreSql.PgSqlType.Int);
                polecenie.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);
                polecenie.Parameters.Add("cena", Devart.Data.PostgreSql.PgSqlType.Numeric);

                SVKursyWalut walutki = new SVKursyWalut();
                int walutaDomyslna = walutki.ZwrocWaluteDomyslna();

                SVDokument dokument = new SVDokument();
                SVPozycje pozycje = new SVPozycje();
                SVCeny cen = new SVCeny();

                string[] tabl = cen.ZwrocKursyNBPDlaWaluty(DateTime.Now);
                Dictionary<int, decimal> kursyNBP = new Dictionary<int, decimal>();
                foreach (string t1 in tabl)
                {
                    string[] t2 = t1.Split('|');
                    kursyNBP[Convert.ToInt32(t2[0])] = Convert.ToDecimal(t2[1]);
                }

                // dokumentyMag maps a warehouse number to the warehouse document created for it.
                // licznik counts the documents created. retDocNumber keeps the number of the most
                // recently created one.
                Dictionary<int, int> dokumentyMag = new Dictionary<int, int>();
                int licznik = 0;
                string retDocNumber = "";

                foreach (DataRow Dr in ds.Tables[0].Rows)
                {
                    int nrMag = int.Parse(Dr["nr_magazynu_poz"].ToString());
                    int artId = int.Parse(Dr["art_id"].ToString());
                    int dokmagId = 0;

                    // Only the first line seen for a warehouse creates a document, and later lines
                    // reuse its id. Example: lines in warehouses 1, 2, 1 create two documents and
                    // leave licznik at 2.
                    if (!dokumentyMag.TryGetValue(nrMag, out dokmagId))
                    {
                        // A new number is drawn for each created document, for the 'B' type and
                        // this branch.
                        retDocNumber = PobierzNumer('B', filia_id, conn);
                        dokmagId = dokument.UtworzNowyDokumentMag('B', 'W', retDocNumber, "Nadwyżka remanentowa", 'N', uzyt_id, 1, 0, 0, 0, walutaDomyslna, nrMag, numer, 0, "", 'N', 'T', 0, filia_id, numer, ZnacznikDokMag.BRAK, 'N', conn);


                        dokumentyMag[nrMag] = dokmagId;
                        licznik++;
                    }

                    polecenie.Parameters["dmid"].Value = dokmagId;
                    polecenie.Parameters["pid"].Value = Dr["poz_id"];
                    // A line with sztywna_cena "N" gets the article's last price in that warehouse
                    // from ZwrocCeneOstatniaArt. Any other value, including a null column, keeps
                    // the line's existing cena.
                    if (Dr["sztywna_cena"].ToString() == "N")
                    {
                        decimal cenaZPZ = cen.ZwrocCeneOstatniaArt(artId, nrMag, conn);

                        polecenie.Parameters["cena"].Value = cenaZPZ;
                    }
                    else
                        polecenie.Parameters["cena"].Value = Dr["cena"];
                    polecenie.ExecuteNonQuery();
                }
                SVDostawa dostawy = new SVDostawa();
                SVArtykul artykul = new SVArtykul();
                SVSprzedaz sprzedaz = new SVSprzedaz();

                // Each created document goes through the same steps in turn: summary, stock
                // update, price update, analysis of waiting documents and print state.
                foreach (int nrMagDok in dokumentyMag.Keys)
                {
                    int dokid = dokumentyMag[nrMagDok];
                    sprzedaz.PodsumujDokument(dokid, true, sposob_podsumowania, uzyt_id, conn);
                    artykul.AktualizujStanyMagazynoweDostawa(dokid, nrMagDok, 0, 'N', false, false, conn);
                    artykul.AktualizujCeny(dokid, nrMagDok, true, uzyt_id, "", conn);
                    dostawy.AnalizujDokumentyOczekujace(dokid, uzyt_id, nrMagDok, sposob_podsumowania, filia_id, false, conn);
                    dokument.ZmienStanWydrukuDok(dokid, true, true, uzyt_id, stacja, "", "", filia_id, conn);
                }

                // A related document number is stored only when at most one warehouse document was
                // created. With two or more there is no single number to link, so the column is
                // left unchanged.
                string nrDokPowM = ", nr_dok_powiazanego=:nrpow ";
                if (licznik > 1)
                    nrDokPowM = "";

                // Marks the source document 'W' and stamps its issue time with the database's
                // current timestamp.
                polecenie = new Devart.Data.PostgreSql.PgSqlCommand("update dokument_sp set status='W', data_wystawienia=current_timestamp " + nrDokPowM + " where doksp_id=" + doksp_id.ToString(), conn);
                if (licznik <= 1)
                    polecenie.Parameters.AddWithValue("nrpow", retDocNumber);

                polecenie.ExecuteNonQuery();

                List<String> lista = new List<string>();
                SVHistoria historia = new SVHistoria();
                // Writes a history entry for the source document with an empty change list.
                historia.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, lista);

                // Summarises the source document last, after its lines have their new prices.
                sprzedaz.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);
            }
            catch (Exception e)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UtworzPzKRem", "doksp_id=" + doksp_id.ToString(), e);
                throw;
            }
        }

        /// <summary>
        /// Each art_bez_reg entry has the form "artId|quantity". That quantity is taken off the
        /// linked line created for lines of that article in warehouse documents. Returns true after
        /// a commit and false after a rollback and log.
        /// </summary>
        public bool UzupelnijREGNaRemanencieRyn(int uzyt_id, string[] art_bez_reg)
        {
            Dictionary<int, decimal> slownikARegArt = new Dictionary<int, decimal>();
            foreach (string art_n_reg in art_bez_reg)
            {
                // A repeated article id keeps the last quantity. An entry without '|' throws here,
                // before the connection is opened and outside the try, so the exception reaches
                // the caller.
                string[] talb = art_n_reg.Split('|');
                slownikARegArt[talb[0].ToInt()] = talb[1].ToDecimal();
            }

            // The candidate lines, rate dictionaries and default currency are read before the
            // transaction begins at the later BeginTransaction. Only the writes in the loops run
            // inside it.
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                // Picks lines of warehouse documents with rodzaj 'Y' and status 'Z' whose article
                // has a regeneracja_id and that have no linked line yet in the same document. The
                // areg alias is the regeneration article and supplies the price, currency, VAT
                // rate, name and prefix.
                Devart.Data.PostgreSql.PgSqlCommand polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"select p.poz_id, dm.dokmag_id, p.nr_magazynu_poz, p.ilosc, a.art_id, a.regeneracja_id, areg.podstawowa_cena_zbytu,
																					areg.nr_waluty_zbytu, areg.nr_stawki_vat, areg.nazwa, areg.prefiks
																				from pozycja p, dokument_mag dm, artykul a, artykul areg
													where  p.art_id=a.art_id and  dm.rodzaj='Y' and dm.status='Z' and p.dokmag_id=dm.dokmag_id 
																					and a.regeneracja_id is not null and a.regeneracja_id=areg.art_id and not exists
																					(select * from pozycja where dokmag_id=dm.dokmag_id and poz_id=p.reg_id)", conn);
                DataSet ds = new DataSet();
                new Devart.Data.PostgreSql.PgSqlDataAdapter(polecenie).Fill(ds);
                Devart.Data.PostgreSql.PgSqlCommand polecenieU = new Devart.Data.PostgreSql.PgSqlCommand(@"update pozycja set reg_id=:rid where poz_id=:pid", conn);
                polecenieU.Parameters.Add("rid", Devart.Data.PostgreSql.PgSqlType.Int);
                polecenieU.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);

                SVPozycje pz = new SVPozycje();
                SVCeny ceny = new SVCeny();
                SVKursyWalut walutki = new SVKursyWalut();
                // Export rates, retail rates and prefix converters are loaded once and reused for
                // every row of both passes.
                Dictionary<decimal, decimal> dKursyExp = ceny.ZwrocKursyExportoweDlaWalutySl(conn);
                Dictionary<decimal, decimal> dKursyDet = ceny.ZwrocKursyDetaliczneDlaWalutySl(conn);
                Dictionary<string, decimal> dPrzelicznikiPrefiks = ceny.ZwrocPrzelicznikiPrefiks(conn);
                int waluta_domyslna = walutki.ZwrocWaluteDomyslna(conn);

                // Always lowers stan_rezerwacji in warehouse 1, whatever warehouse the line
                // belongs to.
                Devart.Data.PostgreSql.PgSqlCommand polecenie2 = new Devart.Data.PostgreSql.PgSqlCommand(@"update magazyn set stan_rezerwacji=stan_rezerwacji-:ilosc where nr_magazynu=1 and art_id=:aid", conn);
                polecenie2.Parameters.Add("aid", Devart.Data.PostgreSql.PgSqlType.Int);
                polecenie2.Parameters.Add("ilosc", Devart.Data.PostgreSql.PgSqlType.Numeric);

                Devart.Data.PostgreSql.PgSqlTransaction zapis = conn.BeginTransaction();
                try
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        int dokmagId = row["dokmag_id"].ToInt();
                        int artId = row["art_id"].ToInt();
                        int numerMagazynu = row["nr_magazynu_poz"].ToInt();
                        int regId = row["regeneracja_id"].ToInt();
                        int nrWalutySprzedaz = row["nr_waluty_zbytu"].ToInt();
                        int stawkaVat = row["nr_stawki_vat"].ToInt();
                        int pozId = row["poz_id"].ToInt();
                        decimal ilosc = row["ilosc"].ToDecimal();
                        decimal cenaWaluta = row["podstawowa_cena_zbytu"].ToDecimal();

                        // The price of the new line is the regeneration article's
                        // podstawowa_cena_zbytu, converted from its nr_waluty_zbytu with its
                        // prefix through RetailPrice, and ValueInPLN is kept.
                        SelroTro.MotoDB.Sprzedaz.Exchange.ExchangeRates ER = new SelroTro.MotoDB.Sprzedaz.Exchange.ExchangeRates(
                          new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ProductPrefixRates(dPrzelicznikiPrefiks),
                                       new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ExportExchangeRates(dKursyExp),
                                       new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.RetailExchangeRates(dKursyDet),
                                       waluta_domyslna);
                        decimal cena = RetailPrice.From(new ArticleExchangeParams(nrWalutySprzedaz, cenaWaluta, row["prefiks"].ToString()), ER, waluta_domyslna).ValueInPLN;

                        decimal ilsocReg = ilosc;
                        decimal ileZostalo;
                        // Example: a line with ilosc 5 and a map value of 2 lowers the
                        // regeneration article's reservation by 2 and creates a linked line for 3.
                        // With a map value of 5 or more, no line is created and reg_id stays
                        // unset, so the same row is selected again on the next call.
                        if (slownikARegArt.TryGetValue(artId, out ileZostalo))
                        {
                            ilsocReg -= ileZostalo;
                            //udpatuujemy stan rez w mag 1
                            polecenie2.Parameters["aid"].Value = regId;
                            polecenie2.Parameters["ilosc"].Value = ileZostalo;
                            polecenie2.ExecuteNonQuery();
                        }


                        if (ilsocReg > 0)
                        {
                            // The new regeneration line goes into the same warehouse document and
                            // warehouse as the original line. The -1 passed in the sales-document
                            // position means the line is not attached to a dokument_sp.
                            int pozIdReg = pz.UtworzNowaPozycje(dokmagId, regId, -1, ilsocReg, 0, cena, stawkaVat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id, -1, 'O', 'N', row["nazwa"].ToString(), 'W', numerMagazynu, 0, conn);



                            // Storing the new line's id in the original line's reg_id is what
                            // makes the not-exists filter skip this line on later runs.
                            polecenieU.Parameters["pid"].Value = pozId;
                            polecenieU.Parameters["rid"].Value = pozIdReg;
                            polecenieU.ExecuteNonQuery();
                        }
                    }

                    //teraz trzeba obsłużyć też dokumenty sprzedaży z remanentem

                    polecenie = new Devart.Data.PostgreSql.PgSqlCommand(@"select p.poz_id, ds.doksp_id, p.nr_magazynu_poz, p.ilosc, a.regeneracja_id, areg.podstawowa_cena_zbytu,
																					areg.nr_waluty_zbytu, areg.nr_stawki_vat, areg.nazwa, areg.prefiks
																				from pozycja p, dokument_sp ds, artykul a, artykul areg
													where  p.art_id=a.art_id and  ds.rodzaj='N' and ds.status='Z' and p.doksp_id=ds.doksp_id 
																					and a.regeneracja_id is not null and a.regeneracja_id=areg.art_id  and not exists
																					(select * from pozycja where doksp_id=ds.doksp_id and poz_id=p.reg_id)", conn);
                    ds = new DataSet();
                    new Devart.Data.PostgreSql.PgSqlDataAdapter(polecenie).Fill(ds);

                    // Second pass over open dokument_sp documents with rodzaj 'N'. Here the full
                    // ilosc is used, art_bez_reg is not applied and no reservation is changed.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        int dokspId = row["doksp_id"].ToInt();
                        int numerMagazynu = row["nr_magazynu_poz"].ToInt();
                        int regId = row["regeneracja_id"].ToInt();
                        int nrWalutySprzedaz = row["nr_waluty_zbytu"].ToInt();
                        int stawkaVat = row["nr_stawki_vat"].ToInt();
                        int pozId = row["poz_id"].ToInt();
                        decimal ilsocReg = row["ilosc"].ToDecimal();
                        decimal cenaWaluta = row["podstawowa_cena_zbytu"].ToDecimal();

                        SelroTro.MotoDB.Sprzedaz.Exchange.ExchangeRates ER = new SelroTro.MotoDB.Sprzedaz.Exchange.ExchangeRates(
                          new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ProductPrefixRates(dPrzelicznikiPrefiks),
                                       new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ExportExchangeRates(dKursyExp),
                                       new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.RetailExchangeRates(dKursyDet),
                                       waluta_domyslna);
                        decimal cena = RetailPrice.From(new ArticleExchangeParams(nrWalutySprzedaz, cenaWaluta, row["prefiks"].ToString()), ER, waluta_domyslna).ValueInPLN;

                        // Created with -1 for the warehouse document and with dokspId, so the line
                        // belongs to the sales document.
                        int pozIdReg = pz.UtworzNowaPozycje(-1, regId, -1, ilsocReg, 0, cena, stawkaVat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id, dokspId, 'O', 'N', row["nazwa"].ToString(), 'W', numerMagazynu, 0, conn);

                        polecenieU.Parameters["pid"].Value = pozId;
                        polecenieU.Parameters["rid"].Value = pozIdReg;
                        polecenieU.ExecuteNonQuery();

                    }

                    // Both passes commit together, so the lines added to warehouse documents and
                    // to sales documents are kept or lost as one unit.
                    zapis.Commit();

                    return true;
                }
                catch (Exception e)
                {

                    // Undoes every line and reg_id link written in either pass.
                    zapis.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("UzupelnijREGNaRemanencie", "", e);

                    return false;
                }
            }
        }

        /// <summary>
        /// The procedure closes the remanent document.
        /// </summary>
        /// <param name="dok_id">0 if many documents are to be closed at once.</param>
        /// <param name="uzyt_id">id uzytkownika</param>
        /// <returns>The id of the closed document, 0 if there is no document to close, -1 on error.</returns>
        public int ZamknijMinusRemRyn(int dok_id, int uzyt_id, int sposob_podsumowania, int filia_id, bool remanentKomisu)
        {
            // Opens its own connection and transaction. Every exit after an error rolls back and
            // returns -1.
            using (Devart.Data.PostgreSql.PgSqlConnection conn = GetConnectionPostG())
            {
                Devart.Data.PostgreSql.PgSqlTransaction zapis = conn.BeginTransaction();
                try
                {
                    string polecenieS = "";

                    // With dok_id 0, all open stocktaking shortage documents of the branch are
                    // merged into the one with the lowest id: lines are moved first, then the
                    // emptied headers are deleted. Documents flagged 16384 (partial stocktake) are
                    // left out.
                    if (dok_id == 0)
                    {
                        polecenieS = @"select dokmag_id from dokument_mag where rodzaj='Y' and status='Z' and filia_id=" + filia_id.ToString() + string.Format(" AND znacznik_mag != {0} ", 16384) + " order by dokmag_id";
                        Devart.Data.PostgreSql.PgSqlCommand polecenieR = new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn);


                        Devart.Data.PostgreSql.PgSqlDataReader reader = polecenieR.ExecuteReader();
                        int unikalnyDok_id = 0;
                        if (reader.HasRows)
                        {
                            reader.Read();

                            unikalnyDok_id = (int)reader.GetDecimal(0);
                            reader.Close();
                            polecenieS = @"update pozycja set dokmag_id=" + unikalnyDok_id.ToString() + @" where dokmag_id in 
																					(select dokmag_id from dokument_mag where rodzaj='Y' and status='Z' and filia_id=" + filia_id.ToString() + " and dokmag_id<>" + unikalnyDok_id.ToString() + string.Format(" AND znacznik_mag != {0} ", 16384) + ")";
                            new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn).ExecuteNonQuery();
                            polecenieS = @"delete from dokument_mag where rodzaj='Y' and status='Z' and filia_id=" + filia_id.ToString() + " and dokmag_id<>" + unikalnyDok_id.ToString() + string.Format(" AND znacznik_mag != {0} ", 16384);
                            new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn).ExecuteNonQuery();
                            // The rest of the method then closes the surviving document. Example:
                            // open ids 3 and 7 move the lines of 7 to 3, delete header 7 and set
                            // dok_id to 3.
                            dok_id = unikalnyDok_id;
                        }
                        else
                        {
                            reader.Close();
                        }
                    }




                    // Nothing to close. For a commission stocktake the locks are still removed and
                    // committed before 0 is returned.
                    if (dok_id == 0)
                    {
                        if (remanentKomisu)
                        {
                            UsunBlokadyRemanentuKomisowego(conn);
                            zapis.Commit();
                        }
                        return 0;
                    }
                    SVSprzedaz sprzedaz = new SVSprzedaz();
                    // When this check is false, artIdReg and pozIdReg stay 0 for every line, so
                    // only the main article's stock and price are touched.
                    bool czyKontrReg = sprzedaz.SprawdzKontroleReg(conn);
                    // Leaves out lines that another line in the same document points to through
                    // reg_id. Those regeneration lines are handled together with the line that
                    // owns them, not on their own.
                    polecenieS = @"select p.poz_id, p.dokmag_id, p.art_id, p.nr_magazynu_poz, p.ilosc, p.cena, p.sztywna_cena, a.regeneracja_id, p.reg_id
                         from pozycja p, artykul a 
                         where (p.art_id=a.art_id and dokmag_id=@dokmagid) 
                         and p.poz_id not in (select reg_id from pozycja where dokmag_id=@dokmagid and reg_id is not null)";
                    Devart.Data.PostgreSql.PgSqlDataAdapter da = new Devart.Data.PostgreSql.PgSqlDataAdapter(polecenieS, conn);
                    da.SelectCommand.Parameters.AddWithValue("@dokmagid", dok_id);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    polecenieS = "update pozycja set cena=srednia_cena_zakupu where poz_id=:pid";
                    Devart.Data.PostgreSql.PgSqlCommand polecenie = new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn);
                    polecenie.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);

                    SVCeny cenyC = new SVCeny();
                    SVPozycje pozycje = new SVPozycje();
                    SVArtykul artykul = new SVArtykul();

                    // Subtracts the quantity from both total stock and reserved stock of the
                    // article in the line's warehouse.
                    polecenieS = @"update magazyn set stan_calkowity=stan_calkowity- :ilosc, 
                                                                    stan_rezerwacji=stan_rezerwacji- :ilosc 
								where art_id=:aid and nr_magazynu=:nrmag";
                    Devart.Data.PostgreSql.PgSqlCommand polecenie2 = new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn);
                    polecenie2.Parameters.Add("ilosc", Devart.Data.PostgreSql.PgSqlType.Numeric);
                    polecenie2.Parameters.Add("aid", Devart.Data.PostgreSql.PgSqlType.Int);
                    polecenie2.Parameters.Add("nrmag", Devart.Data.PostgreSql.PgSqlType.Int);
                    foreach (DataRow Dr in ds.Tables[0].Rows)
                    {
                        int artId = int.Parse(Dr["art_id"].ToString());
                        int nrMag = int.Parse(Dr["nr_magazynu_poz"].ToString());
                        int pozId = int.Parse(Dr["poz_id"].ToString());
                        decimal ilosc = decimal.Parse(Dr["ilosc"].ToString());
                        int artIdReg = 0;
                        if (!Dr.IsNull("regeneracja_id") & czyKontrReg)
                            artIdReg = int.Parse(Dr["regeneracja_id"].ToString());

                        int pozIdReg = 0;
                        if (!Dr.IsNull("reg_id") & czyKontrReg)
                            pozIdReg = int.Parse(Dr["reg_id"].ToString());

                        polecenie2.Parameters["ilosc"].Value = ilosc;
                        polecenie2.Parameters["aid"].Value = artId;
                        polecenie2.Parameters["nrmag"].Value = nrMag;
                        polecenie2.ExecuteNonQuery();

                        // The regeneration article loses the same quantity as the main line, in
                        // the same warehouse, but only when both the article link and the line
                        // link exist.
                        if (artIdReg > 0 && pozIdReg > 0)
                        {
                            polecenie2.Parameters["ilosc"].Value = ilosc;
                            polecenie2.Parameters["aid"].Value = artIdReg;
                            polecenie2.Parameters["nrmag"].Value = nrMag;
                            polecenie2.ExecuteNonQuery();
                        }

                        // Assigns the sale source for each line after its stock changes, passing
                        // the regeneration ids, which are 0 when they do not apply.
                        AssignSourceOfSale(remanentKomisu, conn, pozId, nrMag, artIdReg, pozIdReg, ilosc, uzyt_id);

                        artykul.AktualizujCenyFifo_Sr(artId, nrMag, conn);

                        // When sztywna_cena is "N" the line's cena is replaced by its own
                        // srednia_cena_zakupu. A linked regeneration line gets the same reset
                        // below, whatever its own sztywna_cena is.
                        if (Dr["sztywna_cena"].ToString() == "N")
                        {
                            polecenie.Parameters["pid"].Value = pozId;
                            polecenie.ExecuteNonQuery();
                        }

                        if (artIdReg > 0 && pozIdReg > 0)
                        {
                            polecenie.Parameters["pid"].Value = pozIdReg;
                            polecenie.ExecuteNonQuery();
                        }
                    }
                    // dok_id is positive here, because the zero case has already returned.
                    if (dok_id > 0)
                        polecenieS = @"update dokument_mag set status='W', data_wystawienia=current_timestamp 
                                                where dokmag_id=" + dok_id.ToString();

                    polecenie = new Devart.Data.PostgreSql.PgSqlCommand(polecenieS, conn);

                    polecenie.ExecuteNonQuery();

                    SVHistoria historia = new SVHistoria();
                    List<String> lista = new List<string>();
                    // Records the status change for the history entry of this warehouse document.
                    lista.Add("status=W|Z");
                    historia.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dok_id, lista);

                    // Summarises the closed document after its status and line prices have been
                    // updated.
                    sprzedaz.PodsumujDokument(dok_id, true, sposob_podsumowania, uzyt_id, conn);

                    // Locks are removed before the commit, so their removal is kept only if the
                    // whole close succeeds.
                    if (remanentKomisu)
                    {
                        UsunBlokadyRemanentuKomisowego(conn);
                    }

                    zapis.Commit();
                    return dok_id;

                }
                catch (Exception e)
                {
                    zapis.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZamknijMinusRem", "", e);

                    return -1;
                }
            }
        }

        /// <summary>
        /// Builds the lock repository for the given user on the caller's connection and creates the
        /// sale-source object for line pozid. For a commission stocktake it calls
        /// AssignOnlyCommission, otherwise AssignNonCommission, each with the warehouse,
        /// regeneration article id, regeneration line id and quantity.
        /// </summary>
        internal static void AssignSourceOfSale(bool remanentKomisu, Devart.Data.PostgreSql.PgSqlConnection conn, int pozid, int nrmag, int aregid, int pregid, decimal ilosc, int userId)
        {
            var grec = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId), conn);
            // The same repository object is passed for both constructor arguments of the lock
            // release service.
            var lrs = new LockReleaseService(grec, grec);
            var zzpf = new ZrodloSprzedazyPozycjiFactory(
                    new SelroTro.MotoDB.Magazyn.ZrodloSprzedazyPozycjiRepozytorium(conn, new SelroTro.MotoDB.SVPozycje(), grec, lrs),
                    lrs);
            var zzp = zzpf.Create(pozid);
            if (remanentKomisu)
                zzp.AssignOnlyCommission(nrmag, aregid, pregid, ilosc);
            else
                zzp.AssignNonCommission(nrmag, aregid, pregid, ilosc);
        }
    }
}
