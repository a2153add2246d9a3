/*
 * Reads and edits reservation positions (rows of the pozycja table) over PostgreSQL through Devart
 * connections. Public methods open their own connection. The editing ones begin a transaction,
 * call an internal overload that takes the open connection, then commit, or roll back and log
 * through SVLog and return false. Internal helpers take the caller's connection and leave its
 * lifetime and transaction to the caller. After a position changes, the owning documents are
 * re-summarised with SVSprzedaz.PodsumujDokument and AnalizujPodpieciePozycji.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne;
using Dapper;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {




        #region internal
        /// <summary>
        /// Splits quantity ilosc_calk of position poz_id across its source deliveries, newest
        /// first. Each entry is "cena|quantity|kontr_id|dokmag_id|reg_id". A delivery that covers
        /// the remaining quantity ends the walk. Otherwise its whole quantity is taken and the loop
        /// moves on. Example: ilosc_calk 10 with deliveries of 4 then 8 gives "c1|4|…" and then
        /// "c2|6|…". If the sources hold less than requested, the quantities sum to less than
        /// ilosc_calk. No source rows gives an empty list.
        /// </summary>
        internal List<string> ZwrocCeneZDostawyDlaPzM(Int32 poz_id, decimal ilosc_calk, PgSqlConnection conn)
        {
            decimal cena = 0;
            decimal ilosc_w_dostawie = 0;
            string kontr_id = "";
            int art_id = 0;
            string dok_id_pz = "";
            List<string> list_result = new List<string>();

            // The price comes back already multiplied by the delivery document's kurs. The data_pz
            // desc ordering decides which deliveries are consumed first.
            string query = @"select cena*kurs as cena, pzr.ilosc, pz.kontr_id, pz.art_id, dm.dokmag_id, pz.reg_id from " +
                        "pozycja_zrodlo pzr, pozycja pz,\r\n" + 
                      @"						dokument_mag dm where pzr.pz_id=pz.poz_id
									and pzr.poz_id=:pozid and pz.dokmag_id=dm.dokmag_id order by data_pz desc";

            // The command is not given a transaction explicitly and runs on whatever the caller's
            // connection has open.
            PgSqlCommand cmd = new PgSqlCommand(query, conn);
            cmd.Parameters.AddWithValue("pozid", poz_id);
            PgSqlDataReader dr = cmd.ExecuteReader();

            SVArtykul sva = new SVArtykul();
                             
            while (dr.Read())
            {
                //Pobieramy reg_id
                int reg_id = 0;
                // reg_id stays 0 when the source position has no link; the database returns it as
                // numeric, so it is read as decimal and cast.
                if (!dr.IsDBNull(dr.GetOrdinal("reg_id")))
                {
                    reg_id = (int)dr.GetDecimal(dr.GetOrdinal("reg_id"));
                }

                // Values go through ToString and decimal.Parse, so parsing follows the current
                // culture.
                ilosc_w_dostawie = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
                kontr_id = dr.GetValue(dr.GetOrdinal("kontr_id")).ToString();
                art_id = int.Parse(dr.GetValue(dr.GetOrdinal("art_id")).ToString());
                dok_id_pz = dr.GetValue(dr.GetOrdinal("dokmag_id")).ToString();
                // The remaining quantity fits in this delivery: record only what is still needed
                // and stop reading further sources.
                if (ilosc_w_dostawie - ilosc_calk >= 0)
                {                   
                    // A delivery without a contractor falls back to the article's default supplier
                    // from SVArtykul.
                    if (kontr_id == "")
                    {
                        //Mamy pobrać domyślnego dostawcę artykułu
                        kontr_id = sva.ZwrocIdDostawcyArtykulu(art_id, conn).ToString();
                    }
                    // The field order here must match whatever splits these strings on '|'.
                    list_result.Add(cena.ToString() + "|" + ilosc_calk.ToString() + "|" + kontr_id + "|" + dok_id_pz + "|" + reg_id.ToString());
                    break;

                }
                else
                {
                    if (kontr_id == "")
                    {
                        //Mamy pobrać domyślnego dostawcę artykułu
                        kontr_id = sva.ZwrocIdDostawcyArtykulu(art_id, conn).ToString();
                    }
                    // This delivery is exhausted; its full quantity is recorded and the rest is
                    // carried to the next, older source.
                    list_result.Add(cena.ToString() + "|" + ilosc_w_dostawie.ToString() + "|" + kontr_id + "|" + dok_id_pz + "|" + reg_id.ToString());
                    ilosc_calk = ilosc_calk - ilosc_w_dostawie;

                }
            }
            // The reader is closed before returning because the connection stays in use by the
            // caller and cannot run another command with a reader open.
            dr.Close();
            return list_result;
        }

        /// <summary>
        /// Returns the price of the single position reg_id, rounded in SQL to 2 places after
        /// multiplying by the document's kurs. Its supplier is returned through dost_id. When the
        /// position has no contractor, dost_id becomes the article's default supplier.
        /// </summary>
        internal decimal ZwrocCeneZDostawyDlaRegPzM(int reg_id, out int dost_id, PgSqlConnection conn)
        {
            dost_id = 0;
            // Columns are read by index below: 0 is cena, 1 is kontr_id, 2 is art_id.
            PgSqlCommand comm = new PgSqlCommand("select round(p.cena*d.kurs,2) as cena, p.kontr_id, p.art_id" +
                                                   " from pozycja p, dokument_mag d where p.dokmag_id=d.dokmag_id and p.poz_id=" + reg_id.ToString(), conn);
            PgSqlDataReader prd = comm.ExecuteReader();
            // No such position yields price 0 with dost_id left at 0.
            if (!prd.HasRows)
            {
                prd.Close();
                return 0;
            }
            prd.Read();
            decimal cena = prd.GetDecimal(0);
            // art_id is read before the null check because the default-supplier fallback needs it.
            int art_id = (int)prd.GetDecimal(2);
            if (prd.IsDBNull(1))
            {
                SVArtykul sva = new SVArtykul();
                dost_id = sva.ZwrocIdDostawcyArtykulu(art_id, conn);
            }
            else
            {
                dost_id = (int)prd.GetDecimal(1);
            }
            prd.Close();
            return cena;
        }

        /// <summary>
        /// Builds one placeholder per comma-separated element of rodzaj. For example, "'W','R'"
        /// gives ":rodz0, :rodz1". A null or empty rodzaj still yields one element, so ":rodz0".
        /// </summary>
        private static string ParametryRodzaju(string rodzaj)
        {
            string[] elementy = (rodzaj ?? "").Split(',');
            string[] nazwy = new string[elementy.Length];
            for (int i = 0; i < elementy.Length; i++)
            {
                nazwy[i] = ":rodz" + i.ToString();
            }
            return string.Join(", ", nazwy);
        }

        /// <summary>
        /// Binds the values for the placeholders made by ParametryRodzaju, splitting the same way
        /// so names and count match. Each element loses surrounding spaces and single quotes. For
        /// example, "'W', 'R'" binds rodz0="W" and rodz1="R".
        /// </summary>
        private static void DodajParametryRodzaju(PgSqlCommand comm, string rodzaj)
        {
            string[] elementy = (rodzaj ?? "").Split(',');
            for (int i = 0; i < elementy.Length; i++)
            {
                comm.Parameters.AddWithValue("rodz" + i.ToString(), elementy[i].Trim().Trim('\''));
            }
        }

        #endregion

        #region "ZaladujWszystkiePozycje"
        /// <summary>
        /// Returns open positions (status 'O') of contractor kontr_id in branch filia_id that are
        /// not attached to a sales document. They must sit on warehouse documents of the listed
        /// kinds, in warehouses marked do_sprzedazy='T'. The table is fully filled before the
        /// connection is disposed, so it remains usable afterwards.
        /// </summary>
        public DataTable ZaladujWszystkiePozycjeKontrahenta(int kontr_id, string rodzaj, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = new PgSqlCommand(@"select a.prefiks, a.indeks, a.nazwa, p.zmieniona_nazwa, p.ilosc, p.cena, 
													p.wartosc_vat, p.poz_id, 0 as doksp_id, dm.dokmag_id, p.art_id, p.nr_stawki_vat,
													'' as numer_sp, p.docelowo, p.status, p.nr_magazynu_poz, a.rodzaj as rodzaj_art, p.reg_id, coalesce(p.poz_id_pz, 0) poz_id_pz,	
													dm.data_wystawienia data_wz, dm.numer as numer_wz, a.tylko_faktura, a.motoprofit, a.wyprzedaz, a.niezwracalny, a.ekoprofit 
												from pozycja p, artykul a, dokument_mag dm
												where p.art_id=a.art_id and p.dokmag_id=dm.dokmag_id and p.doksp_id is null
																	 and dm.kontr_id=:kid 
                                                                     and dm.filia_id = :fid
																	 and p.status='O'
                                         and dm.rodzaj in (" + ParametryRodzaju(rodzaj) + ")" +
                                      @"				 and dm.nr_magazynu in (select nr_magazynu from s_magazyn where do_sprzedazy = 'T')"
                                         , conn);
                // The same rodzaj string must be passed to ParametryRodzaju and
                // DodajParametryRodzaju, or placeholders and bound values will not match.
                comm.Parameters.AddWithValue("kid", kontr_id);
                comm.Parameters.AddWithValue("fid", filia_id);
                DodajParametryRodzaju(comm, rodzaj);

                PgSqlDataAdapter pda = new PgSqlDataAdapter(comm);
                System.Data.DataSet ds = new System.Data.DataSet();
                pda.Fill(ds);
                return ds.Tables[0];
            }
        }
        #endregion

        #region "OdepnijPozycjeOdDokSp"
        /// <summary>
        /// Detaches the given positions from their sales documents, then re-analyses every
        /// warehouse and sales document they belonged to. This runs in one transaction; any
        /// exception rolls it all back, is logged, and returns false.
        /// </summary>
        public bool OdepnijPozycjeOdDokSp(int[] lista_poz, int sposob_podsumowania, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                //Pobieranie dokumentów magazynowych i sprzedaży pozycji
                string nr_poz = "";
                foreach (int nr in lista_poz)
                {
                    nr_poz += nr + ",";
                }
                // Drops the trailing comma. lista_poz must not be empty: otherwise Substring gets
                // length -1 and throws before any transaction is opened.
                nr_poz = nr_poz.Substring(0, nr_poz.Length - 1);
                // The owning documents are read before the update because the update clears
                // doksp_id.
                PgSqlDataAdapter dap_q = new PgSqlDataAdapter(new PgSqlCommand("select dokmag_id, doksp_id from pozycja where poz_id in (" + nr_poz + ")", conn));
                System.Data.DataSet ds_q = new DataSet();
                dap_q.Fill(ds_q);
                List<int> lista_doksp = new List<int>();
                List<int> lista_dokmag = new List<int>();

                foreach (DataRow drq in ds_q.Tables[0].Rows)
                {
                    if (!drq.IsNull("doksp_id"))
                    {
                        int slq = int.Parse(drq["doksp_id"].ToString());
                        // Duplicates are skipped so each document is summarised and analysed once,
                        // however many of its positions are detached.
                        if (!lista_doksp.Contains(slq))
                        {
                            lista_doksp.Add(slq);
                        }
                    }
                    if (!drq.IsNull("dokmag_id"))
                    {
                        int qmls = int.Parse(drq["dokmag_id"].ToString());
                        if (!lista_dokmag.Contains(qmls))
                        {
                            lista_dokmag.Add(qmls);
                        }
                    }
                }

                // Everything from the detach to the re-summaries commits or rolls back together.
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    new PgSqlCommand("update pozycja set doksp_id=null where poz_id in (" + nr_poz + ")", conn).ExecuteNonQuery();
                    foreach (int dm in lista_dokmag)
                    {
                        // Warehouse documents are analysed with the sales-document argument set to
                        // 0.
                        AnalizujPodpieciePozycji(dm, 0, conn);
                    }
                    SVSprzedaz sv = new SVSprzedaz();
                    foreach (int ds in lista_doksp)
                    {
                        // Sales documents are summarised after the detach so their totals exclude
                        // the removed positions. Here the second argument is false; the
                        // reservation edits pass true with a warehouse document id.
                        sv.PodsumujDokument(ds, false, sposob_podsumowania, uzyt_id, conn);
                        AnalizujPodpieciePozycji(0, ds, conn);
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svl = new SVLog();
                    svl.ZapiszBlad("OdepnijPozycjeOdDokSp", "", ex);
                    return false;
                }
            }
        }

        #endregion

        #region "Zaladuj Zrodla Pozycji"

        /// <summary>
        /// Lists, for each position of warehouse document dokmag_id, the source positions it was
        /// taken from and their sales documents. A missing supplier invoice number is looked up
        /// through SVDostawa.ZwrocZrodlowePZ. This lookup is skipped when the source document's
        /// kind is 'P' or 'A' or its znacznik_mag is 16.
        /// </summary>
        public DataTable ZaladujZrodlaPozycjiDokumentu(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                //Potrzebne nam będą informacje o dokumentach sposzytu i powiązanych za pomocą zródła pozycji
                PgSqlDataAdapter comm = new PgSqlDataAdapter(@"select poz.poz_id,ds.doksp_id,ds.numer,ds.nr_dok_powiazanego,ds.nr_fakt_dostawcy,pozzr.poz_id pozzr_id,A.ART_ID, dm.rodzaj dok_rodzaj,dm.znacznik_mag
									from pozycja poz, pozycja_zrodlo zr,pozycja pozzr,dokument_sp ds,artykul a,dokument_mag dm
									where poz.poz_id = zr.poz_id
									and zr.pz_id = pozzr.poz_id
									and pozzr.doksp_id = ds.doksp_id
									and POZ.ART_ID =a.art_id
									and POZzr.DOKMAG_ID=DM.DOKMAG_ID
									and poz.dokmag_id = " + dokmag_id, conn);
                DataSet dap = new DataSet();
                comm.Fill(dap);
                //Jeżeli nie ma numeru faktury dostawcy to szukamy go w źródłowym PZ
                foreach (DataRow dr in dap.Tables[0].Rows)
                {
                    // The conditions are joined with the non-short-circuit &, so every one is
                    // evaluated.
                    if (string.IsNullOrEmpty(dr["nr_fakt_dostawcy"].ToString()) && dr["dok_rodzaj"].ToString() != "P" & dr["znacznik_mag"].ToString() != "16" & dr["dok_rodzaj"].ToString() != "A")
                    {
                        // The lookup result is split on '|'. A first field of "B" means no source
                        // PZ was found. Otherwise the fifth field holds the invoice number.
                        string[] nr_faktury = SVDostawa.ZwrocZrodlowePZ(int.Parse(dr["art_id"].ToString()), int.Parse(dr["pozzr_id"].ToString()), 0, "", conn).Split('|');
                        if (nr_faktury[0] == "B") //Nie znaleziony dokument PZ
                            dr["nr_fakt_dostawcy"] = string.Empty;
                        else
                            dr["nr_fakt_dostawcy"] = nr_faktury[4];
                    }
                }
                // Filled-in invoice numbers are accepted so the returned rows are not marked as
                // modified.
                dap.Tables[0].AcceptChanges();
                return dap.Tables[0];
            }
        }

        /// <summary>
        /// Returns the source sales documents of a contractor's open positions in one branch and
        /// given document kinds. The query unions two cases: positions attached to a sales document
        /// with status 'Z', and positions attached to none. UNION removes rows that are identical
        /// in both halves.
        /// </summary>
        public DataTable ZaladujZrodlaWszystkichPozycjiKontrahenta(int kontr_id, string rodzaj, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = new PgSqlCommand(
                @"select poz.poz_id,ds.doksp_id,ds.numer,ds.nr_dok_powiazanego,ds.nr_fakt_dostawcy from pozycja poz, pozycja_zrodlo zr,pozycja pozzr,dokument_sp ds,dokument_mag dm,dokument_sp dsp
								where poz.poz_id = zr.poz_id
								and zr.pz_id = pozzr.poz_id
								and poz.dokmag_id = dm.dokmag_id
								and poz.doksp_id = dsp.doksp_id
								and pozzr.doksp_id = ds.doksp_id
								and dm.kontr_id=:kid 
								and poz.status='O' 
								and dsp.status='Z'
								and dm.filia_id = :fid
								and dm.rodzaj in (" + ParametryRodzaju(rodzaj) + ") "

                + @"
								union

								select poz.poz_id,DS.DOKSP_ID,DS.NUMER,DS.NR_DOK_POWIAZANEGO,DS.NR_FAKT_DOSTAWCY from POZYCJA poz, POZYCJA_ZRODLO zr,POZYCJA pozzr,dokument_sp ds,dokument_mag dm
								where POZ.POZ_ID = ZR.POZ_ID
								and ZR.PZ_ID = POZZR.POZ_ID
								and POZ.DOKMAG_ID = dm.dokmag_id
								and pozzr.doksp_id = ds.doksp_id
								and poz.doksp_id is null
								and dm.kontr_id=:kid 
								and poz.status='O'
								and dm.filia_id = :fid
								and dm.rodzaj in (" + ParametryRodzaju(rodzaj) + ")", conn);
                // Named parameters are bound once and serve both halves of the union, including
                // the twice-generated :rodzN list.
                comm.Parameters.AddWithValue("kid", kontr_id);
                comm.Parameters.AddWithValue("fid", filia_id);
                DodajParametryRodzaju(comm, rodzaj);
                PgSqlDataAdapter pda = new PgSqlDataAdapter(comm);
                System.Data.DataSet ds = new System.Data.DataSet();
                pda.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Sums net and gross values per docelowo for the contractor's positions on 'W' warehouse
        /// documents. Positions or documents with status 'S' are excluded. Included positions are
        /// either unattached or attached to a sales document with status 'Z'. Per row, netto is
        /// round(cena*ilosc*(1-skonto/100),2). Example: cena 100, ilosc 2, skonto 10 and 23% VAT
        /// give netto 180.00 and brutto 221.40.
        /// </summary>
        public DataTable WartoscNieprzypisanychPozycji(int kontr_id, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // UNION ALL keeps identical rows from different positions so each one is counted
                // in the sums.
                PgSqlCommand comm = new PgSqlCommand(@"select z.docelowo, sum(z.netto) as suma_netto, sum(z.brutto) as suma_brutto from
						(select p.docelowo, round(p.cena* p.ilosc* (1-dm.skonto/100),2) as netto,
										 round(p.cena* p.ilosc* (1-dm.skonto/100) * (1+sv.procent_vat/100),2) as brutto  
									from pozycja p, dokument_mag dm, dokument_sp dsp, s_stawka_vat sv
									 where dm.status<>'S' and p.status<>'S' and
										dm.rodzaj='W' and dm.dokmag_id=p.dokmag_id and p.doksp_id is not null and p.nr_stawki_vat=sv.nr_stawki_vat
										and p.doksp_id=dsp.doksp_id and dsp.status='Z' and dm.kontr_id=:kid and dm.filia_id=:fid
						union all                                                   
						select p.docelowo, round(p.cena* p.ilosc* (1-dm.skonto/100),2) as netto,
														round(p.cena* p.ilosc* (1-dm.skonto/100) * (1+sv.procent_vat/100),2) as brutto 
									from pozycja p, dokument_mag dm, s_stawka_vat sv 
									where dm.status<>'S' and p.status<> 'S' and
										dm.rodzaj='W' and dm.dokmag_id=p.dokmag_id and p.doksp_id is null and p.nr_stawki_vat=sv.nr_stawki_vat
										and dm.kontr_id=:kid and dm.filia_id=:fid) z
										 group by z.docelowo", conn);
                comm.Parameters.AddWithValue("kid", kontr_id);
                comm.Parameters.AddWithValue("fid", filia_id);

                PgSqlDataAdapter pda = new PgSqlDataAdapter(comm);
                System.Data.DataSet ds = new System.Data.DataSet();
                pda.Fill(ds);
                return ds.Tables[0];
            }
        }

        #endregion

        #region "MetodyEdytujPozycjeRezerwacji"
        /// <summary>
        /// Edycja pozycji rezerwacji w osobnej transakcji
        /// </summary>
        /// <param name="poz_id">ID Pozycji delikwenta</param>
        /// <param name="cena">Nowa Cena (-1 oznacza że cena nie zmienia się</param>
        /// <param name="rabat">Nowy Rabat (-1 oznacza że rabat nie zmienia się</param>
        /// <param name="docelowo">Nowy parametr docelowo</param>
        /// <param name="nazwa">Nowa Nazwa (pusta oznacza nie zmienia</param>
        /// <param name="sztywna_cena">Nowy parametr sztywna cena</param>
        /// <param name="uzyt_id">ID uzytkownika</param>
        /// <param name="sposob_podsumowania">Sposob podsumowania oferty/spzewazu</param>
        /// <returns></returns>
        public bool EdytujPozycjeRezerwacji(int poz_id, decimal cena, decimal rabat, char docelowo,
            string nazwa, char sztywna_cena, int uzyt_id, int sposob_podsumowania, bool lada)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // ilosc_po 0 keeps the stored quantity; kontr_id -1 and a null drart are
                    // passed as fixed values. A failure is logged by the inner method, rethrown,
                    // and logged again here before the rollback.
                    EdytujPozycjeRezerwacji(poz_id, cena, rabat, docelowo, nazwa, sztywna_cena, uzyt_id,
                       0, sposob_podsumowania, -1, null, lada, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svl = new SVLog();
                    svl.ZapiszBlad("EdytujPozycjeRezerwacji", "poz_id=" + poz_id, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Compares each requested value with the stored one. It builds a single UPDATE from the
        /// differences and records each change as "field=new|old" in history. Then it re-summarises
        /// the reservation and the warehouse document. A cena or rabat of -1, or an empty nazwa,
        /// leaves that field unchanged. The caller must own the transaction: errors are logged and
        /// rethrown so the caller can roll back.
        /// </summary>
        internal void EdytujPozycjeRezerwacji(int poz_id, decimal cena, decimal rabat, char docelowo,
            string nazwa, char sztywna_cena, int uzyt_id, decimal ilosc_po, int sposob_podsumowania, int kontr_id, DataRow drart, bool lada, PgSqlConnection conn)
        {
            try
            {
                string query = @"select * from pozycja p, s_stawka_vat s 
									where p.nr_stawki_vat=s.nr_stawki_vat and
									poz_id=" + poz_id.ToString();
                PgSqlDataAdapter pda = new PgSqlDataAdapter(query, conn);
                DataSet ds = new DataSet();
                pda.Fill(ds);
                // Rows[0] throws when the position, or its VAT rate row, does not exist; that
                // lands in the catch and is rethrown.
                DataRow dr = ds.Tables[0].Rows[0];
                decimal cena_stara = decimal.Parse(dr["cena"].ToString());
                decimal rabat_stary = decimal.Parse(dr["rabat_procentowy"].ToString());
                string docelowo_stare = dr["docelowo"].ToString();
                string nazwa_stara = dr["zmieniona_nazwa"].ToString();
                decimal procent_vat = decimal.Parse(dr["procent_vat"].ToString());
                decimal ilosc_stara = decimal.Parse(dr["ilosc"].ToString());
                string sztywna_stara = dr["sztywna_cena"].ToString();
                int nr_magaz = Convert.ToInt32(dr["nr_magazynu_poz"]);
                int art_id = Convert.ToInt32(dr["art_id"]);
                bool motoprofit_modif = false; //Czy zmieniono wartość zakupu na pozycji
                // Bit 2048 of znacznik marks the counter (lada) flag.
                bool lada_orig = (dr["znacznik"].ToInt() & 2048) > 0; //znacznik lady

                int dokmag_id = int.Parse(dr["dokmag_id"].ToString());
                int reg_id = 0;
                if (!dr.IsNull("reg_id"))
                {
                    reg_id = int.Parse(dr["reg_id"].ToString());
                }
                // 0 is the "keep the quantity" sentinel, so a position cannot be set to quantity 0
                // here.
                if (ilosc_po == 0)
                {
                    ilosc_po = ilosc_stara;
                }
                List<string> lista_hist = new List<string>();
                SVSprzedaz svs = new SVSprzedaz();
                // The no-op assignment lets every later fragment start with a comma, and keeps the
                // statement valid when nothing changed.
                query = "update pozycja set poz_id=poz_id ";
                if (cena_stara != cena && cena != -1)
                {
                    // Decimal ToString follows the current culture and may use a comma; SQL needs
                    // a dot.
                    query += ", cena=" + cena.ToString().Replace(',', '.');
                    lista_hist.Add("cena=" + cena.ToString() + "|" + cena_stara.ToString());
                    motoprofit_modif = true; //Zmieniono wartość motoprofitu właśnie
                }
                ////Robimy to przed podsumowaniem bo i tak się zmienia ilość
                if (ilosc_stara != ilosc_po)
                {
                    // ilosc and ilosc_w_dostawie are always written together with the same value.
                    query += ", ilosc=" + ilosc_po.ToString().Replace(',', '.') + ", ilosc_w_dostawie =" +
                        ilosc_po.ToString().Replace(',', '.');
                    lista_hist.Add("ilosc=" + ilosc_po.ToString() + "|" + ilosc_stara.ToString());
                }
                decimal cena_vat = cena != -1 ? cena : cena_stara;
                // VAT is always recomputed from the effective price and new quantity, without the
                // discount. Example: 12.50 × 3 × 23 / 100 = 8.625, which rounds away from zero to
                // 8.63.
                decimal vat = Math.Round((cena_vat * ilosc_po * procent_vat) / 100, 2, MidpointRounding.AwayFromZero);
                query += ", wartosc_vat=" + vat.ToString().Replace(',', '.');
                if (rabat_stary != rabat && rabat != -1)
                {
                    query += ", rabat_procentowy=" + rabat.ToString().Replace(',', '.');
                    lista_hist.Add("rabat_procentowy=" + rabat.ToString() + "|" + rabat_stary.ToString());

                }
                bool isDocelowoChangedInPosition = false;
                // Indexing [0] requires the stored docelowo to be non-empty; an empty value
                // throws.
                if (docelowo != docelowo_stare[0])
                {
                    query += ", docelowo='" + docelowo + "'";
                    lista_hist.Add("docelowo=" + docelowo + "|" + docelowo_stare);
                    isDocelowoChangedInPosition = true;
                }
                bool zmieniona_nazwa = false;
                if (nazwa != nazwa_stara && nazwa != "")
                {
                    // Only the name is sent as a parameter; zmien_nazwa_modyf is set to 'T'
                    // alongside it.
                    query += ", zmieniona_nazwa=:nazwa, zmien_nazwa_modyf='T'";
                    lista_hist.Add("zmieniona_nazwa=" + nazwa + "|" + nazwa_stara);
                    zmieniona_nazwa = true;
                }
                if (sztywna_cena != sztywna_stara[0])
                {
                    query += ", sztywna_cena='" + sztywna_cena + "'";
                    lista_hist.Add("sztywna_cena=" + sztywna_cena + "|" + sztywna_stara);
                }
                // The counter flag is only recorded in history here; it is applied later through
                // UstawZnacznikLadaNaPozycji.
                if (lada != lada_orig)
                {
                    lista_hist.Add("lada=" + (lada ? "T" : "N") + "|" + (lada_orig ? "T" : "N"));
                }


                query += " where poz_id=" + poz_id.ToString();
                PgSqlCommand cmdUpdate = new PgSqlCommand(query, conn);
                if (zmieniona_nazwa)
                {
                    cmdUpdate.Parameters.AddWithValue("nazwa", nazwa ?? "");
                }
                cmdUpdate.ExecuteNonQuery();
                //Zapisanie marży na pozycji
                if (motoprofit_modif)
                {
                    // The margin is stored after the UPDATE so it is computed from the new price.
                    svs.ZapiszMarzeNaPozycji(poz_id, conn);
                }

                //Robimy przed podsumowaniem (Przebicie ilości lub ceny jest przed)
                SVHistoria svc = new SVHistoria();
                // History is written before the summaries, which may change quantities or prices
                // again.
                svc.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista_hist, conn);

                //Jeżeli jest to odpowiednio z wymogami zmienia się status docelowo na pozycji powiązanej
                if (reg_id > 0 & isDocelowoChangedInPosition)
                {
                    // A changed docelowo is copied onto the linked position reg_id; unlinked
                    // positions (reg_id 0) skip this.
                    PgSqlCommand cmd = new PgSqlCommand("update pozycja set docelowo=:doc where poz_id=:rid", conn); //TABELA CORE
                    cmd.Parameters.AddWithValue("doc", docelowo);
                    cmd.Parameters.AddWithValue("rid", reg_id);
                    cmd.ExecuteNonQuery();
                }

                //Jeżeli zmieniono znacznik lady
                if (lada != lada_orig)
                {
                    //Wywołujemy funkcję która ustalaw znacznik
                    svs.UstawZnacznikLadaNaPozycji(poz_id, lada, conn);
                }

                //Podsumowujemy rezerwację
                svs.PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, conn);


                //Podsumowujemy dokument magazynowy
                AnalizujPodpieciePozycji(dokmag_id, 0, conn);

            }
            catch (Exception ex)
            {
                SVLog svl = new SVLog();
                svl.ZapiszBlad("EdytujPozycjeRezerwacji", "poz_id=" + poz_id, ex);
                // The error is rethrown so the caller's transaction is rolled back.
                throw;
            }

        }


        /// <summary>
        /// Each record is "poz_id|cena|rabat|lada", where lada is "T" for counter positions. A
        /// docelowo or sztywna_cena of 'B' leaves that field unchanged. For counter positions,
        /// rabat and sztywna_cena are not changed. wartosc_vat is not recomputed here, unlike the
        /// single edit.
        /// </summary>
        public bool EdytujPozycjeRezerwacjiMulti(string[] lista_poz_id, char docelowo,
            char sztywna_cena, int uzyt_id, int sposob_podsumowania)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    string query = @"select * from pozycja p, s_stawka_vat s 
									where p.nr_stawki_vat=s.nr_stawki_vat and
									poz_id=:pid";
                    PgSqlDataAdapter pda = new PgSqlDataAdapter(query, conn);
                    // The parameter is declared once and its value replaced per record, so one
                    // adapter serves the whole loop.
                    pda.SelectCommand.Parameters.Add("pid", PgSqlType.Int);
                    int dokmag_id = 0;
                    SVSprzedaz svs = new SVSprzedaz();
                    foreach (string rekord in lista_poz_id)
                    {
                        // A record with fewer than four fields throws, which rolls back the whole
                        // batch and returns false.
                        string[] rek = rekord.Split('|');
                        bool lada = false;
                        if (rek[3] == "T")
                            lada = true;
                        int poz_id = rek[0].ToInt();
                        decimal cena = rek[1].ToDecimal();
                        decimal rabat = rek[2].ToDecimal();
                        SprawdzSQLInjection(rekord);

                        ((PgSqlParameter)pda.SelectCommand.Parameters["pid"]).Value = poz_id;
                        // A fresh DataSet per record keeps Rows[0] pointing at the current
                        // position rather than the first one ever filled.
                        DataSet ds = new DataSet();

                        pda.Fill(ds);
                        DataRow dr = ds.Tables[0].Rows[0];
                        decimal rabat_stary = decimal.Parse(dr["rabat_procentowy"].ToString());
                        decimal cena_stara = decimal.Parse(dr["cena"].ToString());
                        string docelowo_stare = dr["docelowo"].ToString();
                        string sztywna_stara = dr["sztywna_cena"].ToString();
                        // Only the last position's document is kept. The analysis and summary
                        // after the loop therefore cover only that document, and expect all
                        // positions to belong to it. An empty list leaves dokmag_id at 0.
                        dokmag_id = Convert.ToInt32(dr["dokmag_id"]);
                        int art_id = dr["art_id"].ToInt();
                        int nr_magaz = dr["nr_magazynu_poz"].ToInt();

                        List<string> lista_hist = new List<string>();

                        query = "update pozycja set poz_id=poz_id ";
                        if (rabat_stary != rabat && !lada)
                        {
                            query += ", rabat_procentowy=" + rabat.ToString().Replace(',', '.');
                            lista_hist.Add("rabat_procentowy=" + rabat.ToString() + "|" + rabat_stary.ToString());

                        }
                        if (cena_stara != cena)
                        {
                            query += ", cena=" + cena.ToString().Replace(',', '.');
                            lista_hist.Add("cena=" + cena.ToString() + "|" + cena_stara.ToString());
                        }
                        // 'B' is the "no change" value for docelowo.
                        if (docelowo != docelowo_stare[0] && docelowo != 'B')
                        {
                            query += ", docelowo='" + docelowo + "'";
                            lista_hist.Add("docelowo=" + docelowo + "|" + docelowo_stare);
                        }
                        if (sztywna_cena != sztywna_stara[0] && !lada && sztywna_cena != 'B')
                        {
                            query += ", sztywna_cena='" + sztywna_cena + "'";
                            lista_hist.Add("sztywna_cena=" + sztywna_cena + "|" + sztywna_stara);
                        }
                        
                        query += " where poz_id=" + poz_id.ToString();
                        new PgSqlCommand(query, conn).ExecuteNonQuery();
                        //Zapisanie marży na pozycji
                        if (cena_stara != cena)
                            svs.ZapiszMarzeNaPozycji(poz_id, conn);

                        SVHistoria svh = new SVHistoria();
                        svh.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista_hist, conn);
                    }
                    //Podsumujemy dokument magazynowy
                    AnalizujPodpieciePozycji(dokmag_id, 0, conn);
                    //Podsumujemy rezerwację
                    svs.PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, conn);
                    // The warehouse analysis runs before the reservation summary here, the
                    // opposite order to the single-position edit.
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svl = new SVLog();
                    svl.ZapiszBlad("EdytujPozycjeRezerwacjiMulti", "", ex);
                    return false;
                }
            }
        }
        #endregion

        #region "RozdzielPozycje"
        /// <summary>
        /// Runs the connection-taking overload in its own transaction. The transaction is committed
        /// whatever bool the overload returns; only an exception rolls back, logs, and returns
        /// false.
        /// </summary>
        public bool RozdzielPozycje(int poz_id, decimal stara_ilosc, decimal nowa_ilosc, decimal cena, decimal stawka_vat,
            decimal rabat, string nazwa, char sztywna_cena, char docelowo, int sposob_podsumowania, int uzyt_id, int filia_id)
        {
            // The out value is required by the overload's signature; this method never uses it.
            int iddokmag = Int32.MinValue;
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
               
                try
                {
                    bool result = RozdzielPozycje(poz_id, stara_ilosc, nowa_ilosc, cena, stawka_vat, rabat, nazwa, sztywna_cena, docelowo, sposob_podsumowania, uzyt_id, filia_id, conn, out iddokmag);
                    trans.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog svl = new SVLog();
                    svl.ZapiszBlad("RozdzielPozycje", "", ex);
                    return false;
                }
            }
        }
        #endregion
    }
}
