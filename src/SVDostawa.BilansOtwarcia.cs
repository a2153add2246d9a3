/*
 * Handles delivery-side stock operations in PostgreSQL. It removes a shortage or return line from
 * a warehouse document and undoes its stock, source link and prices. It builds opening-balance
 * documents from staged rows for each warehouse, rewrites VAT on a document's lines, and fills a
 * return document from delivery lines that have free stock. Methods that take a connection run
 * inside the caller's transaction. UtworzBilansOtwarcia, AktualizujStawkiVatPozycji and
 * ImportujArtykulDoZwrotu open their own connection and transaction, commit on success, and on
 * failure roll back, log the error and report it through their return value. Delivery-line lookups
 * come back as pipe-separated strings: "B" means nothing was found, and any other result holds the
 * fields poz_id|date|price|quantity|invoice|number|VAT rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using System.Data;
using System.Data.Common;
using System.Web.Services.Protocols;
using SelroTro.Ogolne;
using SelroTro.MotoCls;
using SelroTro.MotoDB.Lokalizacje;
using SelroTro.MotoDB.PzParamModel;

namespace SelroTro.MotoDB
{
    public partial class SVDostawa : SVDBManager
    {
		/// <summary>
		/// Undoes one line taken from a delivery. It returns location returns, restores stock,
		/// removes the source link and the position, reprices the article and recomputes document
		/// totals. With braki set it also records the cancelled shortage. If the position has no
		/// source row, nothing changes and the out array stays null.
		/// </summary>
		internal void SkasujPozycjeBraki_WZD(int dokmag_id, int doksp_id, int poz_id, int sposob_podsum, int uzyt_id, int filia_id, bool braki, string uwagi, bool analizuj_oczekujace, PgSqlConnection conn, out LokalizacjaZwroty[] lokalizacjaZwroty) {
            lokalizacjaZwroty = null;
            SVPozycje sv_poz = new SVPozycje();
            SVArtykul sv_art = new SVArtykul();
            SVSprzedaz sv_spr = new SVSprzedaz();
            // Starts from the source link of poz_id (pz.poz_id) and joins the delivery line it
            // draws from (pz.pz_id), so art_id, warehouse and supplier come from that delivery
            // line and its document, while ilosc is the linked quantity.
            PgSqlCommand comm = new PgSqlCommand(
                @"select 
                                        art_id,
                                        poz.poz_id,
                                        pz.data_pz,
                                        pz.ilosc,
                                        poz.cena,
                                        poz.wartosc_vat,
                                        poz.nr_magazynu_poz, 
                                        dm.kontr_id 
									from 
                                        pozycja_zrodlo pz,
                                        dokument_mag dm,
                                        pozycja poz 
									where 
                                        poz.dokmag_id = dm.dokmag_id
										and poz.poz_id = pz.pz_id
										and pz.poz_id =	:pid", conn);
            comm.Parameters.AddWithValue("pid", poz_id);
            PgSqlDataReader dr = comm.ExecuteReader();
            // Only the first source row is processed, so a position with several source links is
            // undone only for one of them per call.
            if (dr.Read())
            {
                // Values go through ToString and Parse, so a NULL column becomes an empty string
                // and makes the parse throw; all these columns must be filled.
                int artyk_id = int.Parse(dr.GetValue(dr.GetOrdinal("art_id")).ToString());
                int pz_f_id = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
                decimal ilosc_p = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                DateTime data = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_pz")).ToString());
                int nr_mag = int.Parse(dr.GetValue(dr.GetOrdinal("nr_magazynu_poz")).ToString());
                int kontr_id = int.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());

                bool kregeneracji = sv_spr.SprawdzKontroleReg(conn);
                PgSqlCommand comm_reg = new PgSqlCommand(@"select reg_id from pozycja where poz_id = :pid", conn);
                comm_reg.Parameters.AddWithValue("pid", poz_id);
                object wynik = comm_reg.ExecuteScalar();
                int reg_poz_id = 0;
                // The linked regeneration position is followed only when regeneration control is
                // on or shortages are being cancelled, and only when the position has a reg_id;
                // otherwise reg_poz_id stays 0 and no recursive call is made.
                if ((kregeneracji || braki) && wynik.IsNotEmpty())
                {
                    reg_poz_id = int.Parse(wynik.ToString());
                }

                var ds = new SelroTro.MotoDB.Lokalizacje.PositionDataSource(ZrodloDanychPozycji.PozycjaDostawaZrodlo, pz_f_id, poz_id);
                lokalizacjaZwroty = new LokalizacjaZwroty[1];
                // Location returns are built for the source pair before the link and position are
                // deleted, because the data source refers to both ids; the flag passed is the
                // inverse of braki.
                lokalizacjaZwroty[0] = new WarehouseReturnsLocalization(!braki).UpdateWarehouseReturnsLocalization(ds, ilosc_p, conn, uzyt_id);

                // Removes the sale-source link for exactly the quantity read above.
                sv_poz.UsunZrodloSprzedazy(poz_id, pz_f_id, ilosc_p, conn);

                // Writes a log entry with the ids and old quantity before any stock is changed, so
                // the log holds the state from before the removal.
                new SVLog().ZapiszBlad("Uzs - SkasujPozycjeBraki_WZD",
                                       "poz_id = " + poz_id.ToString() +
                                       ", pozzr_id = " + pz_f_id.ToString() +
                                       ", art_id = " + artyk_id.ToString() +
                                       ", stara_ilosc = " + ilosc_p.ToString() +
                                       ", nr_mag = " + nr_mag.ToString() +
                                       ", data = " + DateTime.Now.ToString(),
                                       new Exception());

                // Passes the negated quantity as a stock delta, e.g. a linked quantity of 3
                // changes the stock by -3.
                AktualizujStanMagWZ_Braki(artyk_id, nr_mag, -ilosc_p, conn);

                // The position is deleted only after its quantity has been taken back out of
                // stock.
                sv_poz.UsunPozycje(poz_id, conn);

                new SVLog().ZapiszBlad("Upz - SkasujPozycjeBraki_WZD",
                                       "poz_id = " + poz_id.ToString() +
                                       ", art_id = " + artyk_id.ToString() +
                                       ", pozzr_id = " + pz_f_id.ToString() +
                                       ", stara_ilosc = " + ilosc_p.ToString() +
                                       ", nr_mag = " + nr_mag.ToString() +
                                       ", dokmag_id = " + dokmag_id.ToString() +
                                       ", data = " + DateTime.Now.ToString(),
                                       new Exception());

                // FIFO and average prices are recomputed after the stock and position changes, so
                // they reflect the reduced stock.
                sv_art.AktualizujCenyFifo_Sr(artyk_id, nr_mag, conn);

                // For a shortage cancellation, the delivery line's ilosc_w_dostawie is reset to
                // its full ilosc. The cancellation is stored in SKASOWANE_BRAKI, the
                // shortage-document assignment is checked and position linking is re-analysed.
                if (braki)
                {
                    PgSqlCommand comm2 = new PgSqlCommand(
                        @"update pozycja set ilosc_w_dostawie = ilosc where poz_id = :pzrid", conn);
                    comm2.Parameters.AddWithValue("pzrid", pz_f_id);
                    comm2.ExecuteNonQuery();

                    ZapiszSkasowanieBrakow(artyk_id, pz_f_id, ilosc_p, kontr_id, uzyt_id, filia_id, uwagi, conn);
                    SprawdzPrzypisanieDokumentuBrakow(doksp_id, conn);

                    sv_poz.AnalizujPodpieciePozycji(dokmag_id, 0, conn);
                }

                // Totals are recomputed for the warehouse document and, when doksp_id is not 0,
                // for the sales document.
                sv_spr.PodsumujDokument(dokmag_id, true, sposob_podsum, uzyt_id, conn);
                if (doksp_id != 0)
                {
                    sv_spr.PodsumujDokument(doksp_id, false, sposob_podsum, uzyt_id, conn);
                }

                // The regeneration position is removed by the same method with analizuj_oczekujace
                // false, so pending documents are analysed once here; its location returns are
                // discarded, and its failure is rethrown wrapped with the message "pozycja
                // regeneracji".
                try
                {
                    if (reg_poz_id != 0)
                    {
                        LokalizacjaZwroty[] lokalizacjaZwrotyTemp;
                        SkasujPozycjeBraki_WZD(dokmag_id, doksp_id, reg_poz_id, sposob_podsum, uzyt_id, filia_id, braki, uwagi, false, conn, out lokalizacjaZwrotyTemp);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("pozycja regeneracji", ex);
                }

                if (analizuj_oczekujace)
                {
                    // Pending-document analysis gets one "art_id|quantity" entry, e.g. "125|3",
                    // for the warehouse of the removed line.
                    List<string> oczekuj_art_mag = new List<string>();
                    oczekuj_art_mag.Add(artyk_id.ToString() + "|" + ilosc_p.ToString());
                    AnalizujDokumentyOczekujace(oczekuj_art_mag, uzyt_id, nr_mag, sposob_podsum, filia_id, conn);
                }
            }
            dr.Close();
        }

        		/// <summary>
        		/// Inserts one row into SKASOWANE_BRAKI; the poz_id argument fills the PZ_ID column
        		/// and the timestamp comes from the database clock.
        		/// </summary>
        		private void ZapiszSkasowanieBrakow(int art_id, int poz_id, decimal ilosc, int kontr_id, int uzyt_id, int filia_id, string uwagi, PgSqlConnection conn) {
					PgSqlCommand comm = new PgSqlCommand(
				@"INSERT
						INTO SKASOWANE_BRAKI
						  (
							 
							 ART_ID,
							 ILOSC,
							 PZ_ID,
							 KONTR_ID,
							 DATA_SKASOWANIA,
							 UZYT_ID_SKASOWAL,
							 FILIA_ID,
							 UWAGI
						  )
						  VALUES
						  (
							 
							 :ART_ID,
							 :ILOSC,
							 :PZ_ID,
							 :KONTR_ID,
							 current_timestamp,
							 :UZYT_ID_SKASOWAL,
							 :FILIA_ID,
							 :UWAGI
						  )", conn);
							  comm.Parameters.AddWithValue("ART_ID", art_id);
							  comm.Parameters.AddWithValue("ILOSC", ilosc);
							  comm.Parameters.AddWithValue("PZ_ID", poz_id);
							  comm.Parameters.AddWithValue("KONTR_ID", kontr_id);
							  comm.Parameters.AddWithValue("UZYT_ID_SKASOWAL", uzyt_id);
							  comm.Parameters.AddWithValue("FILIA_ID", filia_id);
							  comm.Parameters.AddWithValue("UWAGI", uwagi);
							  comm.ExecuteNonQuery();
							}         

		/// <summary>
		/// Turns the staged rows of bo_pozycje into opening-balance documents: for each warehouse
		/// with rows, a sales-side delivery document with positions, then a PZ built from it.
		/// Returns false after rollback on any error.
		/// </summary>
		public bool UtworzBilansOtwarcia()
		{
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
			// All warehouses share one transaction, so a failure in any warehouse discards the
			// documents created for every warehouse.
			PgSqlTransaction tran = conn.BeginTransaction();
			try
			{
				// Maps warehouse number to branch id; a repeated number keeps the last branch
				// read.
				Dictionary<int, int> s_magazyn = new Dictionary<int, int>();
				// pobierz z tabeli s_magazyn informacje o magazynach
				PgSqlCommand comm = new PgSqlCommand("select nr_magazynu, filia_id from s_magazyn", conn);
				PgSqlDataReader dr = comm.ExecuteReader();
				while (dr.Read())
				{
					s_magazyn[int.Parse(dr.GetValue(dr.GetOrdinal("nr_magazynu")).ToString())] = int.Parse(dr.GetValue(dr.GetOrdinal("filia_id")).ToString());
				}
				dr.Close();

				// Documents are created as the user with login ADMIN; if there is none,
				// ExecuteScalar returns null, ToString throws, and the whole operation rolls back.
				comm = new PgSqlCommand("select uzyt_id from uzytkownik where login='ADMIN'", conn);
				int uz = int.Parse(comm.ExecuteScalar().ToString());

				// Staged quantities and prices per article for one warehouse; the left join adds
				// the base selling price of the article's regeneration article, or NULL when it
				// has none.
				comm = new PgSqlCommand(@"select 
				b.art_id, b.cena, b.ilosc, a.nr_stawki_vat, a.regeneracja_id, ar.podstawowa_cena_zbytu 
			from 
				bo_pozycje b, artykul a left outer join artykul ar on a.regeneracja_id = ar.art_id
			where 
				b.art_id=a.art_id AND
				nr_magazynu=:nrmag", conn);
				// One command is reused for every warehouse; only the nrmag value changes between
				// executions.
				comm.Parameters.Add("nrmag", PgSqlType.Int);

				SVDokument sv_dok = new SVDokument();
				SVKursyWalut sv_kurs = new SVKursyWalut();
				SVPozycje sv_pozycje = new SVPozycje();
				SVSprzedaz sv_sprzedaz = new SVSprzedaz();

				int waluta = sv_kurs.ZwrocWaluteDomyslna(conn);

				foreach (int nr_mag in s_magazyn.Keys)
				{
					comm.Parameters["nrmag"].Value = nr_mag;
					dr = comm.ExecuteReader();
					// Warehouses with no staged rows get no documents.
					if (dr.HasRows)
					{
						//utworzenie informacji dokmag
						//dla FIFO nr faktury dostawcy jako ... 'BOD nr_mag'
						string nr_faktury = "BOD " + nr_mag.ToString();
						// Creates a 'D' document with supplier invoice "BOD n", number "BO n" and
						// the warehouse's branch, in the default currency with rate 1.
						int dokdosp_id = sv_dok.UtworzNowyDokumentSp(0, nr_faktury, 'D', 0, DateTime.Now, waluta, 1, 0, 0, 0, 0, DateTime.Now, 'N', "Bilans otwarcia dla magazynu " + nr_mag.ToString(), 'N', uz, 0, 'W', "BO " + nr_mag.ToString(), -1, -1, 0, "", s_magazyn[nr_mag], conn);
						while (dr.Read())
						{
							//utworzenie informacji w pozycja
							int art_id = int.Parse(dr.GetValue(0).ToString());
							int nr_stawki_vat = int.Parse(dr.GetValue(3).ToString());
							decimal cena = decimal.Parse(dr.GetValue(1).ToString());
							decimal ilosc = decimal.Parse(dr.GetValue(2).ToString());
							int? regeneracja_id = dr.IsDBNull(4) ? null : (int?)DBExtensions.GetInt(dr, 4);
							// A NULL regeneration base price becomes 0.
							decimal bokWymienica= dr.IsDBNull(5)==true ? 0 : dr.GetDecimal(5);
							// Articles without a regeneration link get a plain position with the
							// staged quantity used for both quantity arguments; the others go
							// through the regeneration path, which also receives the regeneration
							// article's price.
							if ( ! regeneracja_id.HasValue)
							{
								sv_pozycje.UtworzNowaPozycje(-1, art_id, -1, ilosc, 
									ilosc, cena, nr_stawki_vat, 0, 'N', 0, DateTime.MinValue, -1, uz, dokdosp_id, 
									'O', 'D', null, 'F', nr_mag, 0, -1, "", -1, -1, 0, 0, conn);
							}
							else {
								UtworzPozycjeDostawyZRegeneracja(art_id, regeneracja_id.Value, ilosc,ilosc, cena, bokWymienica, nr_stawki_vat,
									uz, dokdosp_id, nr_mag,0,conn);
							}
						}
						string nr_faktury_dost = "";
						// The sales document is summarised before the PZ is built from it, and the
						// PZ is summarised after it is created.
						sv_sprzedaz.PodsumujDokument(dokdosp_id, false, 1, uz, conn);
						PzParamModel.BilansOtwarciaCreationParam parametr =
							new PzParamModel.BilansOtwarciaCreationParam(dokdosp_id, uz, waluta, nr_mag, nr_faktury, s_magazyn[nr_mag]);
						int dokmag_id = StworzDokumentPZ(parametr, out nr_faktury_dost, conn);
						sv_sprzedaz.PodsumujDokument(dokmag_id, true, 1, uz, conn);
					}
					dr.Close();
				}
				tran.Commit();
				// The staging table is emptied only after the commit has succeeded.
				comm = new PgSqlCommand("truncate table bo_pozycje", conn);
				comm.ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				// Any error discards every document from this run, leaves bo_pozycje filled, and
				// is logged.
				tran.Rollback();
				SVLog sv_n = new SVLog();
				sv_n.ZapiszBlad("UtworzBilansOtwarcia", "", ex);
				return false;
			}
		}
	}

		///<summary>
		///aktualizuje stawki VAT dla wszystkich pozycji na dok dost jako
		///stawka zalezna od towaru lub jako globalna stawka 0%
		///</summary>
		///<param name="doksp_id">id dokumentu</param>
		///<param name="stawkaVatExp">czy stawka globalna</param>
		public bool AktualizujStawkiVatPozycji(int doksp_id, bool stawkaVatExp)
		{
			PgSqlCommand comm = null;
			PgSqlDataReader dr;
			PgSqlTransaction trans=null;
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
			trans = conn.BeginTransaction();
			try
			{
				// In export mode every line of the document gets the rate marked '0%' with a VAT
				// value of 0; otherwise each line gets its article's rate with the VAT recomputed.
				if (stawkaVatExp)
				{
					comm = new PgSqlCommand("update POZYCJA set nr_stawki_vat = :stVat,wartosc_vat = 0,oznaczenie_vat = :oznVat where doksp_id = :dsid", conn);
					//sprawdzenie id stawki i oznaczenie dla stawki 0% export
					dr = new PgSqlCommand("select nr_stawki_vat,oznaczenie from s_stawka_vat where oznaczenie = '0%'", conn).ExecuteReader();
					// Without a '0%' rate the method returns false and no line is changed.
					if (!dr.HasRows)
					{
						//nie ma stawki export - nie mozna globalnie ustawic 0%
						return false;
					}
					dr.Read();
					comm.Parameters.AddWithValue("stVat", dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString());
					comm.Parameters.AddWithValue("oznVat", dr.GetValue(dr.GetOrdinal("oznaczenie")).ToString());
					comm.Parameters.AddWithValue("dsid", doksp_id);
					comm.ExecuteNonQuery();
					dr.Close();
				}
				else
				{
					// Per-line mode uses one prepared update; the values are refilled for each
					// selected line.
					comm = new PgSqlCommand(@"update pozycja set nr_stawki_vat = :stVat,wartosc_vat = :wart_vat,oznaczenie_vat = :oznVat where poz_id = :pid", conn);
					comm.Parameters.Add("stVat", PgSqlType.Int);
					comm.Parameters.Add("oznVat", PgSqlType.VarChar);
					comm.Parameters.Add("wart_vat", PgSqlType.Double);
					comm.Parameters.Add("pid", PgSqlType.Int);

					// Picks the lines of the document together with the VAT rate of their article,
					// not the rate currently stored on the line.
					PgSqlCommand comm_sel = new PgSqlCommand(@"select p.poz_id,p.ilosc,p.cena, sv.nr_stawki_vat,sv.oznaczenie 
												from pozycja p , artykul a , s_stawka_vat sv 
												where p.art_id = a.art_id and a.nr_stawki_vat = sv.nr_stawki_vat and doksp_id = :dsid", conn);
					comm_sel.Parameters.AddWithValue("dsid", doksp_id);
					dr = comm_sel.ExecuteReader();
					decimal cena = new decimal();
					decimal ilosc = new decimal();
					int stVat = 0;
					SVCeny sv_cen = new SVCeny();
					while (dr.Read())
					{
						cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
						ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
						stVat = int.Parse(dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString());
						comm.Parameters["stVat"].Value = stVat;
						comm.Parameters["oznVat"].Value = dr.GetValue(dr.GetOrdinal("oznaczenie")).ToString();
						// VAT = cena × ilosc × rate / 100, rounded to 2 places with halves away
						// from zero, e.g. 10.00 × 3 at 23 gives 6.90, and a raw 0.125 becomes
						// 0.13; the percentage is looked up by rate number.
						comm.Parameters["wart_vat"].Value = Math.Round(cena * ilosc * (decimal)sv_cen.ZwrocStawkiVATSl()[stVat] / 100, 2, System.MidpointRounding.AwayFromZero);
						comm.Parameters["pid"].Value = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
						comm.ExecuteNonQuery();
					}
					dr.Close();
				}
				trans.Commit();
				return true;
			}
			catch (Exception ex)
			{
				trans.Rollback();
				SVLog sv_log = new SVLog();
				sv_log.ZapiszBlad("AktualizujStawkiVatPozycji", "", ex);
				return false;
			}
				}		
		}
		/// <summary>
		/// importuj pozycje do pzk ze wskazaniem na dostarczone wczesniej ilosci
		/// </summary>
		/// <param name="prefiks">prefiks artykulu</param>
		/// <param name="indeks">indeks artykulu</param>
		/// <param name="ilosc">ilosc do zaimportowania</param>
		/// <param name="faDost">nr faktury dostawcy</param>
		/// <param name="KontrId">id dostawcy</param>
		/// <param name="nrMagazynu">nr magazynu przyjmowania towaru na magazynie</param>
		/// <param name="dokmag_id">id dokumentu pzk</param>
		/// <param name="uzyt_id">id usera wykonujacego operacje</param>
		public string[] ImportujArtykulDoZwrotu(string prefiks, string indeks, decimal ilosc, string faDost, int KontrId, int nrMagazynu, int dokmag_id, int uzyt_id, bool zwrotzPzm)
		{
			List<string> wynik = new List<string>();
			using (PgSqlConnection conn = this.GetConnectionPostG())
			{
			PgSqlTransaction tran = conn.BeginTransaction();
			try
			{
				SVArtykul sv_art = new SVArtykul();
				DataRow dr_art = sv_art.ZaladujArtykulPrefiksIndeks(prefiks + indeks, conn);
				// Free stock = max(total - issued - reserved, 0), e.g. 10 - 2 - 3 = 5; with no
				// magazyn row it stays 0.
				PgSqlCommand comm = new PgSqlCommand(@"select stan_calkowity, stan_wz, stan_rezerwacji from magazyn m 
										where m.nr_magazynu = :nrm 
									   and m.art_id = :aid", conn);
				comm.Parameters.AddWithValue("nrm", nrMagazynu);
				comm.Parameters.AddWithValue("aid", int.Parse(dr_art["art_id"].ToString()));
				decimal ilosc_mag = new decimal();
				PgSqlDataReader dr = comm.ExecuteReader();
				if (dr.Read())
				{
					//zmniejszam ilosc artykulow do zwrotu tylko w przypadku jezeli wszystkich nie ma na stanie
					ilosc_mag = Math.Max(decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_calkowity")).ToString()) - decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_wz")).ToString()) - decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_rezerwacji")).ToString()), 0);
				}
				dr.Close();

				// Takes no more than the free stock, e.g. 8 requested with 5 free takes 5 and
				// reports "B|S|prefix|index|3" as the shortage.
				decimal ilosc_pobierz = Math.Min(ilosc, ilosc_mag);

				if (ilosc_pobierz != ilosc)
				{
					wynik.Add("B|S|" + prefiks + "|" + indeks + "|" + (ilosc - ilosc_pobierz).ToString());
				}

				// With nothing free, only the shortage entry is returned and no changes are
				// committed.
				if (ilosc_pobierz == 0)
				{
					return wynik.ToArray();
				}
				// Each pass finds one delivery line with free stock and returns up to its
				// quantity, until the amount taken is used up or no line is found.
				while (ilosc_pobierz != 0)
				{
					//wyceniam ten zwrot na cene pierwszej dostawy do KONTRAHENTA!!!
					string[] poz_info = WyszukajPozycjeDostawyDoZwrotu(int.Parse(dr_art["art_id"].ToString()), ilosc_pobierz, faDost, nrMagazynu, KontrId, zwrotzPzm, conn).Split(new char[] { '|' });
					// When no delivery line is found, the rest is reported as a "B|D" shortage and
					// the loop ends; lines already added in earlier passes are still committed.
					if (poz_info[0] == "B")
					{
						//wyslij informacje na forma o braku mozliwosci skasowania
						wynik.Add("B|D|" + prefiks + "|" + indeks + "|" + ilosc_pobierz.ToString());
						break;
					}
					int poz_id = int.Parse(poz_info[0]);
					DateTime data_dost = DateTime.Parse(poz_info[1]);
					decimal cena_dost = decimal.Parse(poz_info[2]);
					decimal ilosc_na_stanie = decimal.Parse(poz_info[3]);
					int nr_stawki_vat = int.Parse(poz_info[6]);
					// Takes what this line holds, e.g. 5 remaining with 2 on the line returns 2
					// and leaves 3 for the next pass.
					decimal ilosc_do_kasowania = Math.Min(ilosc_pobierz, ilosc_na_stanie);
					if (ilosc_do_kasowania == 0)
					{
						// A line with no quantity on stock first gets the goods moved onto it by
						// FIFO, and then the whole remainder is taken from it.
						PrzeniesTowarNaPZwgFIFO(int.Parse(dr_art["art_id"].ToString()), ilosc_pobierz, nrMagazynu, poz_id, conn);
						ilosc_do_kasowania = ilosc_pobierz;
					}
					// A result of 0 from return-line creation aborts the import, and everything is
					// rolled back.
					if (UtworzPozycjeZwrotu(int.Parse(dr_art["art_id"].ToString()), poz_id, data_dost, ilosc_do_kasowania, cena_dost, nr_stawki_vat, uzyt_id, nrMagazynu, dokmag_id, "", KontrId, -1, true, conn) == 0)
						throw new Exception("Brak wolnego stanu do zablokowania, poz_id = " + poz_id);

					// Success entry: "O|prefix|index|quantity|supplier invoice|document number",
					// with the last two taken from fields 4 and 5 of the lookup.
					wynik.Add("O|" + prefiks + "|" + indeks + "|" + ilosc_do_kasowania.ToString() + "|" + poz_info[4] + "|" + poz_info[5]);

					ilosc_pobierz -= ilosc_do_kasowania;
					if (ilosc_do_kasowania == 0)//zapobiega czasami zapetleniu
						ilosc_pobierz = 0;
				}
				tran.Commit();
				return wynik.ToArray();
			}
			catch (Exception ex)
			{
				// On any error everything is rolled back. Entries for return lines are dropped,
				// because none of them were kept, and only the shortage messages are returned.
				tran.Rollback();
				new SVLog().ZapiszBlad("ImportujArtykulDoZwrotu", "", ex);
				wynik.RemoveAll(w => w.StartsWith("O|"));
				return wynik.ToArray();
			}
				}
		}
		
		/// <summary>
		/// wyszukaj wolna pozycje do zwrotu
		/// </summary>
		/// <param name="art_id">id artykulu</param>
		/// <param name="ilosc">ilosc</param>
		/// <param name="faDost">faktura dostawcy</param>
		/// <param name="kontr_id">id dostawcy</param>
		/// <param name="nr_magazynu">nr magazynu</param>
		public string WyszukajPozycjeDostawyDoZwrotu(int art_id, decimal ilosc, string faDost, int nr_magazynu, int kontr_id, bool zwrotzPzm, PgSqlConnection conn)
		{
			// zwrotzPzm selects the lookup over 'B' documents; otherwise 'P' documents are
			// searched first with a fallback. The quantity argument is not passed on.
			if (zwrotzPzm)
			{
				return WyszukajPozycjeDoZwrotuZPzm(art_id, nr_magazynu, kontr_id, conn);
			}
			else
			{
				return WyszukajPozycjeDoZwrotuzPzPzk(art_id, faDost, nr_magazynu, kontr_id, conn);
			}

		}

		private string WyszukajPozycjeDoZwrotuzPzPzk(int art_id, string faDost, int nr_magazynu, int kontr_id, PgSqlConnection conn)
		{
			// The invoice filter and its parameter are added only for a non-empty faDost.
			string andFaDost = "";
			if (faDost != "")
			{
				andFaDost = "and DM.NR_FAKT_DOSTAWCY = :nrFaDost";
			}
			// Finds 'P' documents of this supplier in this warehouse whose line has unblocked
			// stock, with the price converted by the document's rate and rounded to 2 places; the
			// first row returned is used, since there is no ORDER BY.
			string selectComm =
							   @"select poz.art_id , poz.ilosc_na_stanie,round(poz.cena * dm.kurs,2) cena, poz.nr_stawki_vat,dm.data_wystawienia,dm.numer, dm.rodzaj, poz.poz_id, dm.dokmag_id, DM.NR_FAKT_DOSTAWCY  
                                from artykul art , pozycja poz , dokument_mag dm 
                                where art.art_id = poz.art_id 
                                    and poz.dokmag_id = dm.dokmag_id
                                    and DM.RODZAJ = 'P' 
                                    and dm.kontr_id = :kid
                                    and DM.NR_MAGAZYNU  = :nrm
                                    and poz.art_id = :aid
                                    and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0
									" + andFaDost;

			// Fallback over 'B' documents, ignoring supplier and invoice, taking the line with the
			// oldest issue date first; its invoice column is an empty literal.
			string selectCommPZM =
								@"select poz.art_id , poz.ilosc_na_stanie,round(poz.cena * dm.kurs,2) cena,poz.nr_stawki_vat,dm.data_wystawienia, dm.numer, dm.rodzaj, poz.poz_id, dm.dokmag_id, '' as nr_fak_dostawcy 
                                from artykul art , pozycja poz , dokument_mag dm 
                                where art.art_id = poz.art_id 
                                    and poz.dokmag_id = dm.dokmag_id
                                    and DM.RODZAJ in ('B') 
                                    and DM.NR_MAGAZYNU  = :nrm
                                    and poz.art_id = :aid
                                    and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0 
                                order by art_id,DATA_WYSTAWIENIA";
			int poz_id = 0;
			decimal cena = new decimal();
			DateTime data_wyst = DateTime.MinValue;
			char rodzaj = 'A';
			decimal ilosc = new decimal();
			string numer = "";
			string fakturaDostawcy = "";
			int stawka_vat = 0;

			PgSqlCommand comm = new PgSqlCommand(selectComm, conn);
			comm.Parameters.AddWithValue("kid", kontr_id);
			comm.Parameters.AddWithValue("nrm", nr_magazynu);
			comm.Parameters.AddWithValue("aid", art_id);
			if (faDost != "")
			{
				comm.Parameters.AddWithValue("nrFaDost", faDost);
			}
			PgSqlDataReader dr = comm.ExecuteReader();
			if (dr.Read())
			{
				rodzaj = char.Parse(dr.GetValue(dr.GetOrdinal("rodzaj")).ToString());
				poz_id = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
				data_wyst = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_wystawienia")).ToString());
				cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
				ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc_na_stanie")).ToString());
				numer = dr.GetValue(dr.GetOrdinal("numer")).ToString();
				fakturaDostawcy = dr.GetValue(dr.GetOrdinal("nr_fakt_dostawcy")).ToString();
				stawka_vat = int.Parse(dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString());
			}
			else
			{
				dr.Close();
				comm = new PgSqlCommand(selectCommPZM, conn);
				comm.Parameters.AddWithValue("nrm", nr_magazynu);
				comm.Parameters.AddWithValue("aid", art_id);
				dr = comm.ExecuteReader();
				if (dr.Read())
				{
					rodzaj = char.Parse(dr.GetValue(dr.GetOrdinal("rodzaj")).ToString());
					poz_id = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
					data_wyst = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_wystawienia")).ToString());
					cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
					ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc_na_stanie")).ToString());
					numer = dr.GetValue(dr.GetOrdinal("numer")).ToString();
					stawka_vat = int.Parse(dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString());

				}
				else
				{
					dr.Close();
					// "B" is returned when neither query finds a line.
					return "B";
				}
			}

			dr.Close();
			// For a line found through the fallback, the source PZ is traced. Its date, invoice,
			// number and VAT rate replace the found ones, while poz_id, price and quantity stay
			// those of the found line.
			if (rodzaj != 'P')
			{
				//gdy pozycja jest z regeneracji lub dostawy
				string[] zr_info = ZwrocZrodlowePZ(art_id, poz_id, kontr_id, faDost, conn).Split(new char[] { '|' });

				if (zr_info.Length == 0 || zr_info[0] == "B")
					return "B";
				rodzaj = 'P';
				data_wyst = DateTime.Parse(zr_info[1]);
				fakturaDostawcy = zr_info[4];
				numer = zr_info[5];
				stawka_vat = int.Parse(zr_info[6]);
			}
			// Result layout read by ImportujArtykulDoZwrotu: poz_id|date|price|quantity|supplier
			// invoice|number|VAT rate number.
			return poz_id.ToString() + "|" + data_wyst.ToString() + "|" + cena.ToString() + "|" + ilosc.ToString() + "|" + fakturaDostawcy + "|" + numer + "|" + stawka_vat.ToString();
		}
    }
}
