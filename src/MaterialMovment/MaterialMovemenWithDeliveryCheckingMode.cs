/*
 * Builds the receiving side of a warehouse-to-warehouse movement. UtworzPwM runs on the caller's
 * connection and transaction. It copies the open positions of the issue document identified by
 * dokWzId onto a new document in the target warehouse, and links each source position to its copy.
 * UtworzPz opens its own connection and transaction. It reads the header of the movement tied to a
 * given receipt, has PzMM create the goods receipt, and reserves any shortfall against a technical
 * contractor. ZwrocMagazynDocelowy resolves a receipt's target warehouse through its linked
 * movement.
 */
using System; 
using System.Collections.Generic; 
using System.Linq;
using System.Data; 
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne; 

namespace SelroTro.MotoDB.MaterialMovment
{
  	  /// <summary>
  	  /// Declares no fields of its own; each method gets its connection from its caller or from the
  	  /// inherited helpers.
  	  /// </summary>
  	  public class MaterialMovemenWithDeliveryCheckingMode : SVDBManager
    {
		/// <summary>
		/// Neither opens nor commits a transaction, so it relies on the caller's.
		/// ZapiszNowyDokumentMM calls it only after the issue document and its positions exist.
		/// Returns the new document id and passes its number out through numerPwM.
		/// </summary>
		internal int UtworzPwM(int uzyt_id, int nr_mag_docel, int filia_id_docel, PgSqlConnection conn,
			int kontr_id, int dokWzId, string numerMM, int nr_waluty, int dokMM_id,
			int sposob_podsumowania,
			out string numerPwM)
		{
			SVSprzedaz sprzedaz = new SVSprzedaz();
			SVPozycje pozycje = new SVPozycje();
			SVDokument dokument = new SVDokument();
            // Loads the issue document's positions with status 'O', together with each article's
            // kind, which the loop below uses to decide whether a row is copied.
            PgSqlCommand com = new PgSqlCommand("select p.*, a.rodzaj as rodzaj_art " +
				"from pozycja p, artykul a " +
				"where p.status='O' and p.art_id=a.art_id and p.dokmag_id= " + dokWzId.ToString(), conn);
            DataSet ds = new DataSet();
			(new PgSqlDataAdapter(com)).Fill(ds);
			// Finds 'K' positions on the same document that no other position points to through
			// reg_id. Their ids go into rl, so the loop can still copy such unpaired positions
			// when the check is on.
			com = new PgSqlCommand(@"select p.* from pozycja p, artykul a where p.dokmag_id=:dmid and p.art_id=a.art_id and a.rodzaj='K' and not exists 
					(select * from pozycja where dokmag_id=:dmid and p.poz_id=reg_id)", conn); 
			com.Parameters.AddWithValue("dmid", dokWzId); 
			DataSet ds_regalowe_bez = new DataSet();
			(new PgSqlDataAdapter(com)).Fill(ds_regalowe_bez);
			// Used only as a set of position ids; the stored value 0 is never read.
			var rl = new Dictionary<int, int>();
			foreach (DataRow row in ds_regalowe_bez.Tables[0].Rows)
			{
				rl[Convert.ToInt32(row["poz_id"])] = 0;
			} 
			// Prepared once and re-executed with a new regid value for each row that points to
			// another position.
			com = new PgSqlCommand("select * from pozycja p where p.poz_id=:regid", conn);
			com.Parameters.Add("regid", PgSqlType.Int);  
			DataTable dt = ds.Tables[0];
			int dok_id = 0; 
			// The number is drawn for the target branch, because the new document belongs to the
			// receiving side.
			numerPwM = PobierzNumer('*', filia_id_docel, conn);
			dok_id = dokument.UtworzNowyDokumentSp(kontr_id, numerPwM, '*', dokMM_id,
							 DateTime.Now, nr_waluty, 1, 0, 0, 0, -1, DateTime.Now, 'N', "", 'N',
							uzyt_id, 000, 'P', numerMM, -1, -1, 0, numerMM, filia_id_docel, conn); 
			// When this is false, every loaded row is copied and reg_id stays 0, so no paired
			// second position is created.
			bool kontrolaRegalowych = sprzedaz.SprawdzKontroleReg(conn); 
			SVInne inne = new SVInne(); 
			foreach (DataRow row in dt.Rows)
			{
				// Cases: check off, row copied. Check on and kind not 'K', row copied. Kind 'K',
				// copied only if it is in rl. A 'K' row that another row references is skipped
				// here, because it is recreated as the second position of the referencing row.
				if (!kontrolaRegalowych || row["rodzaj_art"].ToString() != "K" || rl.ContainsKey(Convert.ToInt32(row["poz_id"])))
				{
					int p_id = int.Parse(row["poz_id"].ToString());
					int art_id = int.Parse(row["art_id"].ToString());
					int reg_id = 0;
					// reg_id stays 0 when the column is null or the check is off.
					if (!row.IsNull("reg_id") & kontrolaRegalowych)
					{
						reg_id = int.Parse(row["reg_id"].ToString());
					}
					decimal ilosc = decimal.Parse(row["ilosc"].ToString());
					decimal cena = decimal.Parse(row["cena"].ToString()); 

					DataRow pozRegalowa = null;
					if (reg_id > 0)
					{
						com.Parameters["regid"].Value = reg_id;
						DataSet ds1 = new DataSet();
						(new PgSqlDataAdapter(com)).Fill(ds1);
						// Expects the referenced position to exist; Rows[0] throws on an empty
						// result, and the caller's catch rolls back.
						pozRegalowa = ds1.Tables[0].Rows[0];
					}
					int dokPwReg_art_poz_id = 0;
					int dokPzReg_art_poz_id = 0;
					int poz_id_oczek_mm_old = 0;
					if (!row.IsNull("poz_id_oczek")) { poz_id_oczek_mm_old = row["poz_id_oczek"].ToInt(); }
					decimal cenZakupuFifo = decimal.Parse(row["cena"].ToString());
					decimal iloscWPz = decimal.Parse(row["ilosc"].ToString()); 
					// The copy keeps the source quantity and price and is placed in nr_mag_docel
					// on the new document dok_id.
					dokPwReg_art_poz_id = pozycje.UtworzNowaPozycje(0, art_id, -1, iloscWPz, 0, cenZakupuFifo,
						int.Parse(row["nr_stawki_vat"].ToString()), 0, 'N', 0, DateTime.Now, -1, uzyt_id, dok_id, 'O', 'A', "", 'F', nr_mag_docel, 0, -1, "", 
						-1, -1, 0, 0, conn);
					// Points the source position at its copy through id_powiazanej, so each issued
					// line can be followed to its received line.
					PgSqlCommand cmU = new PgSqlCommand("update pozycja set id_powiazanej=:idpow where poz_id=:pozid", conn);
					cmU.Parameters.AddWithValue("idpow", dokPwReg_art_poz_id);
					cmU.Parameters.AddWithValue("pozid", Convert.ToInt32(row["poz_id"]));
					cmU.ExecuteNonQuery();
					if (reg_id > 0)
					{
						int nrDostawyReg = 0;
						// The paired position's price and delivery number come from a lookup on
						// reg_id, not from the referenced row's cena.
						decimal cenaRegalowa = pozycje.ZwrocCeneZDostawyDlaRegPzM(reg_id, out nrDostawyReg, conn);
						dokPzReg_art_poz_id = pozycje.UtworzNowaPozycje(0, Convert.ToInt32(pozRegalowa["art_id"]), -1, iloscWPz, 
							0, cenaRegalowa,
							int.Parse(pozRegalowa["nr_stawki_vat"].ToString()), 0, 'T', 0, DateTime.Now, -1, uzyt_id, dok_id, 'O', 'A', "", 
							'F', nr_mag_docel, nrDostawyReg, -1, "", -1, -1, 0, 0, conn);
						// Ties the copy to its paired position, mirroring the reg_id relation on
						// the issue side.
						sprzedaz.OznaczRegIdNaPozycji(dokPwReg_art_poz_id, dokPzReg_art_poz_id, conn); //druga pozycja
					}
				}
			}
			// Totals are computed once, after all positions have been added.
			sprzedaz.PodsumujDokument(dok_id, false, sposob_podsumowania, uzyt_id, conn);
			return dok_id;
		}

		/// <summary>
		/// Works in its own connection and transaction. Any exception rolls back the receipt and
		/// the reservations together, is logged with the receipt id, and is rethrown.
		/// </summary>
		public void UtworzPz(int dokPwMId, int uzytId, string stacja, int sposobPodsumowania, int nrMagazynu, int filiaId, bool tworzZrodlo)
		{
			using (var polaczenie = OpenConnection())
			{
				var transakcja = polaczenie.BeginTransaction();
				try
				{
					// Walks from the receipt dokPwMId through id_powiazanego to the movement, then
					// through its positions to the warehouse document. If the positions span
					// several warehouse documents, distinct still leaves several rows and only the
					// first is used.
					string sql = $@"select distinct ds.doksp_id as {nameof(Models.Header.dokMM_id)}, 
												ds.numer  as {nameof(Models.Header.numerMM)},
												ds.uwagi as {nameof(Models.Header.uwagi)}, 
												ds.drukowanie_uwag as {nameof(Models.Header.drukowanie_uwag)},
												ds.nr_waluty as {nameof(Models.Header.nr_waluty)},
												ds.kontr_id as {nameof(Models.Header.kontr_id)},
												ds.kurs as {nameof(Models.Header.kurs)}, ds.netto as {nameof(Models.Header.netto)}, ds.vat as {nameof(Models.Header.vat)},
												dm.dokmag_id as {nameof(Models.Header.dokWz_id)} 
											from mbiz.dokument_sp ds, mbiz.pozycja p, mbiz.dokument_mag dm, mbiz.dokument_sp pwm
												where ds.doksp_id = p.doksp_id
												and p.dokmag_id = dm.dokmag_id
												and pwm.id_powiazanego = ds.doksp_id 
												and pwm.doksp_id = {dokPwMId} ";
					var dokMM = polaczenie.QueryFirstOrDefault<Models.Header>(sql);
					int dokId;
					// Created inside the same transaction, so a failure in the reservation step
					// below also removes the receipt.
					new PzMM(true).UtworzPZdlaMM(dokMM.dokMM_id, dokMM.dokWz_id, dokMM.numerMM, uzytId, dokMM.uwagi, dokMM.drukowanie_uwag,
						dokMM.kurs, dokMM.kontr_id, dokMM.netto, dokMM.vat, dokMM.nr_waluty, nrMagazynu, filiaId, stacja, sposobPodsumowania,
						tworzZrodlo,
						out dokId, (PgSqlConnection)polaczenie);

					// Reads the positions of the receipt itself. IloscBrakow is not among the
					// selected columns; it comes from Models.Position.
					sql = $@"select
								a.art_id as {nameof(Models.Position.ArtId)},
								poz_id as {nameof(Models.Position.PozID)} ,
								prefiks as {nameof(Models.Position.Prefiks)}, 
								indeks as {nameof(Models.Position.Indeks)}, 
								nazwa as {nameof(Models.Position.Nazwa)},
								ilosc as {nameof(Models.Position.Ilosc)},
								ilosc_w_dostawie as {nameof(Models.Position.IloscWdostawie)},
								cena as {nameof(Models.Position.Cena)} 
							from mbiz.pozycja p, mbiz.artykul a 
							where p.art_id = a.art_id 
						     and doksp_id = {dokPwMId}";
					var pozycje = polaczenie.Query<Models.Position>(sql);

					var sprzedaz = new SVSprzedaz();
					var kontrah = (Kontrahent.Repositories.IKontrahentTechniczny)new Kontrahent.Repositories.KontrahentTechnicznyRepository();
					var kontrahentTech = kontrah.ZwrocKontrahenta();
					// One reservation covers all shortfalls, and it is created only if some
					// position is short. For example, shortages of 0, 2 and 1 give a single
					// reservation with two lines.
					if (pozycje.Any(a => a.IloscBrakow > 0))
					{
						var rezerwId = sprzedaz.UtworzNowaRezerwacje(filiaId, kontrahentTech.KontrId, 'N', uzytId, 1, kontrahentTech.NrWaluty, nrMagazynu, -1, 'N', $"Braki przy przyjęciu {dokMM.numerMM}", (PgSqlConnection)polaczenie);
						foreach (var poz in pozycje.Where(w => w.IloscBrakow > 0))
						{
							// Each short position is reserved in the target warehouse for its
							// shortage quantity, using its own price as both price arguments.
							sprzedaz.RezerwacjaArtykuluNaMagazynie(poz.ArtId, nrMagazynu, poz.IloscBrakow, false, false, dokMM.kontr_id, poz.Cena, poz.Cena,
								rezerwId, dokMM.nr_waluty, 0, 'T', uzytId, 'N', poz.Nazwa, filiaId, "", sposobPodsumowania, true, 0, true, false, 0, false, (PgSqlConnection)polaczenie);
						}
					}

					transakcja.Commit();
				}
				catch (Exception ex)
				{
					transakcja.Rollback();
					var log = new SVLog();
					log.ZapiszBlad("UtworzPz MM z kontrola dostaw", "dokMMId=" + dokPwMId.ToString(), ex);
					throw;
				}
			}
		}


		/// <summary>
		/// QuerySingle throws unless exactly one receipt row matches. Returns 0 when the movement
		/// has no target record; ZwrocMMFilieMagazynDocelowy uses a separate connection of its own.
		/// </summary>
		public int ZwrocMagazynDocelowy(int dokPwmId)
		{
			using (var polaczenie = OpenConnection())
			{
				var dokmmId = polaczenie.QuerySingle<int>("select id_powiazanego from mbiz.dokument_sp where doksp_id = :dokPwmId", new { dokPwmId = dokPwmId });
				var MaterialMovmentBase = new MaterialMovmentBase();
				var dokumentMM = MaterialMovmentBase.ZwrocMMFilieMagazynDocelowy(dokmmId);
				return dokumentMM != null ? dokumentMM.NrMagazynu : 0;
			}
		}
	}
}
