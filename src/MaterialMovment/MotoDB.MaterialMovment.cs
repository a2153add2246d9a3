/*
 * Builds a new dokument_mag document and its positions from the open positions of a WZ document
 * within a material movement, then reprices, summarises and links the documents involved.
 * UtworzPZdlaMM drives the sequence: it reads the WZ header, calls UtworzPzMDoWZ to create the new
 * document and its positions, reprices the WZ positions, updates stock and prices, hands the
 * result to the waiting-document logic and finally calls PodsumujDokumenty to cross-link document
 * numbers. Every step runs commands on the caller's connection and opens no transaction itself.
 * MaterialMovementDirectMode is a thin entry point with fixed settings.
 */
namespace SelroTro.MotoDB.MaterialMovment
{
    using SelroTro.MotoDB.Lokalizacje;
    using SelroTro.Ogolne;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    internal class PzMM : SVDBManager
    {
        /// <summary>
        /// When true, the per-position update through WarehouseReturnsLocalization is skipped; no
        /// other step reads this flag.
        /// </summary>
        private bool _deliveryCheckingMode;

        public PzMM(bool deliveryCheckingMode)
        {
            this._deliveryCheckingMode = deliveryCheckingMode;
        }
    /// <summary>
    /// Returns the number assigned to the new document and passes its dokmag_id back through
    /// dokPzM_id. The steps must run in this order, because later updates and summaries read rows
    /// that earlier steps wrote.
    /// </summary>
    internal string UtworzPZdlaMM(int dokMM_id, int dokwz_id, string numerMM, int uzyt_id, string uwagi, char drukowanie_uwag, decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty, int nr_magazynu, int filia_id, string stacja, int sposob_podsumowania, bool tworzZrodlo, out int dokPzM_id, Devart.Data.PostgreSql.PgSqlConnection conn)
			{
	
				SVDokument dok = new SVDokument();
				SVPozycje pozm = new SVPozycje();
				SVArtykul art = new SVArtykul();
				SVDostawa dost = new SVDostawa();
				SVSprzedaz sprzed = new SVSprzedaz();
				// dokwz_id must exist: the header row is read as Rows[0] further down, so an
				// unknown id throws there.
				Devart.Data.PostgreSql.PgSqlCommand com = new Devart.Data.PostgreSql.PgSqlCommand("select * from dokument_mag where dokmag_id=:dokwzId", conn);
				com.Parameters.AddWithValue("dokwzId", dokwz_id);
				System.Data.DataSet ds = new System.Data.DataSet();
				new Devart.Data.PostgreSql.PgSqlDataAdapter(com).Fill(ds);
				// The header DataSet was filled before this update, so the row handed to
				// UtworzPzMDoWZ still holds the previous nr_waluty and kurs values.
				string sQuery = "update dokument_mag set nr_waluty=:nrWaluty, kurs=1 where dokmag_id=:dokwzId";
				Devart.Data.PostgreSql.PgSqlCommand cm = new Devart.Data.PostgreSql.PgSqlCommand(sQuery, conn);
				cm.Parameters.AddWithValue("nrWaluty", nr_waluty);
				cm.Parameters.AddWithValue("dokwzId", dokwz_id);
				cm.ExecuteNonQuery();
				string q;
				// Runs before the WZ prices are overwritten below, so it sees the WZ positions
				// with their prices unchanged.
				dokPzM_id = this.UtworzPzMDoWZ(uzyt_id, nr_magazynu, filia_id, conn, ds.Tables[0].Rows[0], numerMM, nr_waluty, dokMM_id, tworzZrodlo, out q);
				// Resets the price of every open ('O') WZ position to its own srednia_cena_zakupu.
				cm = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set cena=srednia_cena_zakupu where status='O' and dokmag_id=:dokwzId", conn);
				cm.Parameters.AddWithValue("dokwzId", dokwz_id);
				cm.ExecuteNonQuery();	
				// Copies each repriced WZ price onto the position that the WZ position points to
				// through id_powiazanej.
				cm = new Devart.Data.PostgreSql.PgSqlCommand("update mbiz.pozycja ppwm set cena = (select cena from pozycja pwz where pwz.id_powiazanej = ppwm.poz_id and pwz.dokmag_id = :dokwzId)\r\n\t\t\t\t\t\t\twhere ppwm.poz_id in (select id_powiazanej from pozycja p where p.dokmag_id = :dokwzId)", conn);
				cm.Parameters.AddWithValue("dokwzId", dokwz_id);
				cm.ExecuteNonQuery();
				// Stock and price updates target the new document, which now holds all its
				// positions.
				art.AktualizujStanyMagazynoweDostawa(dokPzM_id, nr_magazynu, kontr_id, 'N', false, false, conn);
				art.AktualizujCeny(dokPzM_id, nr_magazynu, true, uzyt_id, "", conn);
                SVSprzedaz svSprzedaz = sprzed;
                int sposobPodsumowania = sposob_podsumowania; 
                // sprzed and sposob_podsumowania are passed on unchanged through these two locals.
                svSprzedaz.PodsumujDokument(dokPzM_id, true, sposobPodsumowania, uzyt_id, conn); 

                // The flag is true when filia_kontrahent_tech has at least one row pairing the
                // contractor with the target branch.
                bool mechanizmFilRodzica = SprawwdzCzyMechanizmFiliiNadrzednej(kontr_id, filia_id, conn);
				
				// The list of waiting documents found for the new document is handed straight to
				// the reservation step, so both calls see the same stock state.
				var dokumentOczekujacegoList = dost.AnalizujDokumentyOczekujace(dokPzM_id, uzyt_id, nr_magazynu, sposob_podsumowania, filia_id, mechanizmFilRodzica, false, conn);
				dost.automatyczneTworzenieDokumentowWzZRezerwacji(dokumentOczekujacegoList, uzyt_id, sposob_podsumowania, conn);
				dok.ZmienStanWydrukuDok(dokPzM_id, true, true, uzyt_id, stacja, "", "", filia_id, conn);
				// Runs last, after the new document has its number and summary, because the
				// linking updates read that number.
				PodsumujDokumenty(dokMM_id, dokwz_id, dokPzM_id, sposob_podsumowania, uzyt_id, conn);

			return q;
		}

        /// <summary>
        /// The order of the updates matters: the second update of the MM row appends to the value
        /// that the first update writes. For example, a WZ numbered X and a new document numbered Y
        /// give "X-Y".
        /// </summary>
        private void PodsumujDokumenty(int dokMM_id, int dokwz_id, int dokPzM_id, int sposob_podsumowania, int uzyt_id, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            var svSprzedaz = new SVSprzedaz();
            var dokSPcmd = new Devart.Data.PostgreSql.PgSqlCommand("select doksp_id from mbiz.dokument_sp where id_powiazanego = :dokMMId", conn);
            dokSPcmd.Parameters.AddWithValue("dokMMId", dokMM_id);
            // ExecuteScalar returns null when no dokument_sp row references the MM id, and the
            // first block is then skipped.
            var dokSPnr = dokSPcmd.ExecuteScalar();
            if (dokSPnr != null)
            {
                int doksp_id = PBExtensions.ToInt(dokSPnr);

                svSprzedaz.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);
                // Stores the new document's number on the linked dokument_sp row and then sets
                // that row's status to 'W'.
                new Devart.Data.PostgreSql.PgSqlCommand(@"update mbiz.dokument_sp set nr_dok_powiazanego = (select numer from dokument_mag where dokmag_id = :dokPzMId) where doksp_id = :dokspId", conn)
                {
                    Parameters = { { "dokPzMId", dokPzM_id }, { "dokspId", doksp_id } }
                }.ExecuteNonQuery();
                new Devart.Data.PostgreSql.PgSqlCommand(@"update mbiz.dokument_sp set status = 'W' where doksp_id = :dokspId", conn)
                {
                    Parameters = { { "dokspId", doksp_id } }
                }.ExecuteNonQuery();
            }
            svSprzedaz.PodsumujDokument(dokMM_id, false, sposob_podsumowania, uzyt_id, conn);

                svSprzedaz.PodsumujDokument(dokwz_id, true, sposob_podsumowania, uzyt_id, conn);
                new Devart.Data.PostgreSql.PgSqlCommand(@"update mbiz.dokument_sp set nr_dok_powiazanego = (select numer from dokument_mag where dokmag_id = :dokwzId) where doksp_id = :dokMMId", conn)
                {
                    Parameters = { { "dokwzId", dokwz_id }, { "dokMMId", dokMM_id } }
                }.ExecuteNonQuery();
                // In PostgreSQL, || with a null operand yields null, so the combined number is
                // null when either subselect finds no row.
                new Devart.Data.PostgreSql.PgSqlCommand(@"update mbiz.dokument_sp set nr_dok_powiazanego = nr_dok_powiazanego || '-' || (select numer from dokument_mag where dokmag_id = :dokPzMId) where doksp_id = :dokMMId", conn)
                {
                    Parameters = { { "dokPzMId", dokPzM_id }, { "dokMMId", dokMM_id } }
                }.ExecuteNonQuery();
        }

        /// <summary>
        /// True when at least one filia_kontrahent_tech row pairs the contractor with the branch.
        /// ExecuteScalar returns null when no row matches.
        /// </summary>
        private bool SprawwdzCzyMechanizmFiliiNadrzednej(int kontrId, int filiaId, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
                var query = @"select 1 from mbiz.filia_kontrahent_tech where kontr_id = :kontrMMId and filia_id = :filiaIdDocel";
                using (Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand(query, conn))
                {
                cmd.Parameters.AddWithValue(":kontrMMId", kontrId);
                cmd.Parameters.AddWithValue(":filiaIdDocel", filiaId);
                var result = cmd.ExecuteScalar();
                return result != null;
                }
        }

        /// <summary>
        /// Creates the new document of kind 'A' in the target warehouse and branch, then adds one
        /// or more positions for each open WZ position. It returns the new dokmag_id and passes the
        /// assigned number back through numerPzM.
        /// </summary>
        private int UtworzPzMDoWZ(int uzyt_id, int nr_mag_docel, int filia_id_docel, Devart.Data.PostgreSql.PgSqlConnection conn, System.Data.DataRow drwznagl, string numerMM, int nr_waluty, int dokMM_id, bool przypisz_zrodlo, out string numerPzM)
			{
			SVSprzedaz sp = new SVSprzedaz();
			SVPozycje pozm = new SVPozycje();
			SVInne inne = new SVInne();
			SVDokument doku = new SVDokument();
			Devart.Data.PostgreSql.PgSqlCommand com = new Devart.Data.PostgreSql.PgSqlCommand("select p.*, a.rodzaj as rodzaj_art from pozycja p, artykul a where p.status='O' and p.art_id=a.art_id and p.dokmag_id=:dmid", conn);
			com.Parameters.AddWithValue("dmid", drwznagl["dokmag_id"]);
			System.Data.DataSet ds = new System.Data.DataSet();
			new Devart.Data.PostgreSql.PgSqlDataAdapter(com).Fill(ds);
			// Selects positions of article kind 'K' that no position of the same document
			// references through reg_id.
			com = new Devart.Data.PostgreSql.PgSqlCommand("select p.* from pozycja p, artykul a where p.dokmag_id=:dmid and p.art_id=a.art_id and a.rodzaj='K'\r\n\t\t\t\t\t\t\t\t\tand not exists (select * from pozycja where dokmag_id=:dmid and p.poz_id=reg_id)", conn);
			com.Parameters.AddWithValue("dmid", drwznagl["dokmag_id"]);
			System.Data.DataSet dsRegNiekontrolowane = new System.Data.DataSet();
			new Devart.Data.PostgreSql.PgSqlDataAdapter(com).Fill(dsRegNiekontrolowane);
			// Used only as a set of position ids; the stored value 0 is never read.
			Dictionary<int, int> regNiekontrolowaneDict = new Dictionary<int, int>();
			foreach (System.Data.DataRow drRn in dsRegNiekontrolowane.Tables[0].Rows)
			{
				regNiekontrolowaneDict[System.Convert.ToInt32(drRn["poz_id"])] = 0;
			}
			// The command is built once and reused for every reg_id lookup; only the parameter
			// value changes.
			com = new Devart.Data.PostgreSql.PgSqlCommand("select * from pozycja p where p.poz_id=:regid", conn);
			com.Parameters.Add("regid", Devart.Data.PostgreSql.PgSqlType.Int);
			System.Data.DataTable dt = ds.Tables[0];
			// This runs against the MM document before the new document is numbered and created.
			if (przypisz_zrodlo)
				sp.ZdejmijPozycjeZeStanuIZapiszDostawe(dokMM_id, true, uzyt_id, conn);
			numerPzM = PobierzNumer('A', filia_id_docel, conn);
			int kontr_id = 0;
			if (!drwznagl.IsNull("kontr_id"))
			{
				kontr_id = int.Parse(drwznagl["kontr_id"].ToString());
			}
			// A null kontr_id in the WZ header becomes 0. drukowanie_uwag must be non-empty,
			// because its first character is taken.
			int dokmag_id = doku.UtworzNowyDokumentMag('A', 'W', numerPzM, drwznagl["uwagi"].ToString(), drwznagl["drukowanie_uwag"].ToString()[0], uzyt_id, 1m, kontr_id, 0m, 0m, nr_waluty, nr_mag_docel, numerMM, 0, "", 'N', 'T', 0m, filia_id_docel, "", ZnacznikDokMag.BRAK, 'N', conn, null);
			// The command is prepared once with typed parameters and reused for every new
			// position, so each call must set every parameter again.
			Devart.Data.PostgreSql.PgSqlCommand cmUpdPoz = new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set id_powiazanej=:idpow, poz_id_oczek=:pozIdOczek where poz_id=:pozid", conn);
			cmUpdPoz.Parameters.Add("idpow", Devart.Data.PostgreSql.PgSqlType.Int);
			cmUpdPoz.Parameters.Add("pozid", Devart.Data.PostgreSql.PgSqlType.Int);
			cmUpdPoz.Parameters.Add("pozIdOczek", Devart.Data.PostgreSql.PgSqlType.Int).Value = DBNull.Value;
			var chechkRnKontroList = sp.SprawdzKontroleReg(conn);
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				// When reg control is on, kind 'K' positions are skipped unless they are in the
				// set built above.
				if (chechkRnKontroList && dr["rodzaj_art"].ToString() == "K" && !regNiekontrolowaneDict.ContainsKey(System.Convert.ToInt32(dr["poz_id"])))
				{
					continue;
				}
				int poz_id_wz = int.Parse(dr["poz_id"].ToString());
				int art_id = int.Parse(dr["art_id"].ToString());
				int reg_id = 0;
				// reg_id stays 0 when reg control is off, so in that case no extra reg position is
				// created.
				if (!dr.IsNull("reg_id") & chechkRnKontroList)
				{
					reg_id = int.Parse(dr["reg_id"].ToString());
				}
				decimal ilosc_pol_z_wz = decimal.Parse(dr["ilosc"].ToString());
				// Each entry is a '|'-separated string holding price, quantity, source warehouse,
				// branch and a fifth field. An empty list sends the position to the else branch
				// below.
				System.Collections.Generic.List<string> partiaList = pozm.ZwrocCeneZDostawyDlaPzM(poz_id_wz, ilosc_pol_z_wz, conn);
				System.Data.DataRow drRegSprzed = null;
				if (reg_id > 0)
				{
					com.Parameters["regid"].Value = reg_id;
					System.Data.DataSet dsReg = new System.Data.DataSet();
					new Devart.Data.PostgreSql.PgSqlDataAdapter(com).Fill(dsReg);
					// reg_id must match an existing position; otherwise Rows[0] throws. The row is
					// loaded once per WZ position and reused for every entry.
					drRegSprzed = dsReg.Tables[0].Rows[0];
				}
				int poz_id_pz = 0;
				int regPzId = 0;
				// A null poz_id_oczek becomes 0, and 0 is written back as DBNull.
				int pozIdOczek = dr.IsNull("poz_id_oczek") ? 0 : dr["poz_id_oczek"].ToInt();
				if (partiaList.Count > 0)
				{
					foreach (string par in partiaList)
					{
						// Commas are turned into dots before parsing. For example, "12,50|3|2|1|0"
						// gives price 12.50, quantity 3 and source warehouse 2. An entry with
						// fewer than five fields throws.
						string[] dane_pozycji = par.Split('|');
						decimal ilosc_wz_na_pz = decimal.Parse(dane_pozycji[1].Replace(',', '.'), nfi);
						decimal cena_pz = decimal.Parse(dane_pozycji[0].Replace(',', '.'), nfi);
						int nr_mag_zrodla = int.Parse(dane_pozycji[2]);
						int filia_id_zrodla = Convert.ToInt32(dane_pozycji[3]);
						int oczek_pzd = Convert.ToInt32(dane_pozycji[4]);
						poz_id_pz = pozm.UtworzNowaPozycje(dokmag_id, art_id, -1, ilosc_wz_na_pz, 0m, cena_pz, int.Parse(dr["nr_stawki_vat"].ToString()), 0m, 'T', 0m, System.DateTime.Now, -1, uzyt_id, dokMM_id, 'O', 'A', "", 'F', nr_mag_docel, nr_mag_zrodla, -1m, "", -1m, -1m, 0m, 0, conn);
						cmUpdPoz.Parameters["pozid"].Value = poz_id_pz;
						cmUpdPoz.Parameters["idpow"].Value = poz_id_wz;
						// Both branches must set the value, because the reused command would
						// otherwise carry the previous iteration's value.
						if (pozIdOczek != 0)
						{
							cmUpdPoz.Parameters["pozIdOczek"].Value = pozIdOczek;	
						}
						else
						{
							cmUpdPoz.Parameters["pozIdOczek"].Value = DBNull.Value;
						}
						
						cmUpdPoz.ExecuteNonQuery();
						// For each entry, a second position is created with the same quantity,
						// priced from the reg's delivery and linked to the first through
						// OznaczRegIdNaPozycji. Its id_powiazanej is set to the WZ position's
						// reg_id.
						if (reg_id > 0)
						{
							int nr_mag_zrodla_reg = 0;
							decimal cena_pz_reg = pozm.ZwrocCeneZDostawyDlaRegPzM(reg_id, out nr_mag_zrodla_reg, conn);
							regPzId = pozm.UtworzNowaPozycje(dokmag_id, System.Convert.ToInt32(drRegSprzed["art_id"]), -1, ilosc_wz_na_pz, 0m, cena_pz_reg, int.Parse(drRegSprzed["nr_stawki_vat"].ToString()), 0m, 'T', 0m, System.DateTime.Now, -1, uzyt_id, dokMM_id, 'O', 'A', "", 'F', nr_mag_docel, nr_mag_zrodla_reg, -1m, "", -1m, -1m, 0m, 0, conn);
							sp.OznaczRegIdNaPozycji(poz_id_pz, regPzId, conn);
							new Devart.Data.PostgreSql.PgSqlCommand("update pozycja set id_powiazanej=(select reg_id from mbiz.pozycja where poz_id=:pozWzid) where poz_id = :pzId", conn)
							{
								Parameters =
									{
										{ "pozWzid", poz_id_wz },
										{"pzId",regPzId }
									}
							}.ExecuteNonQuery();
						}
						// Only the article position and its quantity are passed on; the reg
						// position created above is not.
						if (!this._deliveryCheckingMode) {
                            var positionSource = new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, poz_id_pz);
                            var wrl = new WarehouseReturnsLocalization(false);
                            wrl.UpdateWarehouseReturnsLocalization(positionSource, ilosc_wz_na_pz, conn, uzyt_id);
                        }
					}
				}
				else
				{
					// With no entries, a single position takes the WZ quantity and
					// srednia_cena_zakupu, and 0 is passed as the source warehouse.
					decimal cena_nieskontr = decimal.Parse(dr["srednia_cena_zakupu"].ToString());
					decimal ilosc_nieskontr = decimal.Parse(dr["ilosc"].ToString());
					poz_id_pz = pozm.UtworzNowaPozycje(dokmag_id, art_id, -1, ilosc_nieskontr, ilosc_nieskontr, cena_nieskontr, int.Parse(dr["nr_stawki_vat"].ToString()), 0m, 'N', ilosc_nieskontr, System.DateTime.Now, -1, uzyt_id, dokMM_id, 'O', 'A', "", 'F', nr_mag_docel, 0, -1m, "", -1m, -1m, 0m, 0, conn);
					cmUpdPoz.Parameters["pozid"].Value = poz_id_pz;
					cmUpdPoz.Parameters["idpow"].Value = poz_id_wz;
					cmUpdPoz.Parameters["pozIdOczek"].Value = pozIdOczek != 0 ? (object)pozIdOczek : DBNull.Value;
					cmUpdPoz.ExecuteNonQuery();
				}
			}

			// Checked once, after all positions exist.
			if(przypisz_zrodlo)
				pozm.SprawdzPrzypisanieZrodla(dokMM_id, conn);
			return dokmag_id;
			}
		}

    internal class MaterialMovementDirectMode : SVDBManager
    {
        /// <summary>
        /// Always runs with delivery checking off and with source assignment on.
        /// </summary>
        internal string UtworzPzM(int dokMM_id, int dokwz_id, string numerMM, int uzyt_id, string uwagi, char drukowanie_uwag, decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty, int nr_magazynu, int filia_id, string stacja, int sposob_podsumowania, out int dokmag_id, Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            return new PzMM(false).UtworzPZdlaMM(dokMM_id, dokwz_id, numerMM, uzyt_id, uwagi, drukowanie_uwag, kurs, kontr_id, netto, vat, nr_waluty, nr_magazynu, filia_id, stacja, sposob_podsumowania, true, out dokmag_id, conn);
        }
    }
}
