/*
 * Maintains a per-warehouse stocktaking snapshot in PostgreSQL and posts its results as documents.
 * ZapiszSnapshotRyn inserts snapshot rows from pipe-delimited lines. AktualizujArtykulRemanentRyn
 * records a counted quantity and recomputes the difference. UsunSnapshotRyn deletes current rows
 * and reinstates earlier ones. UtworzDokumentyRemanentRyn turns the branch's differences into a
 * warehouse document and a sales document, then clears its snapshot. The shared state is the
 * ostatni='T' row per article and warehouse, plus magazyn.stan_rezerwacji, which holds the size of
 * every negative difference for the article and its regeneration article; each method releases the
 * old amount before it writes or deletes a row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.Ogolne;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
	public partial class SVRemanentRynek: SVDBManager
	{
		/// <summary>
		/// Opens its own connection and runs the whole batch in one transaction, so one bad line
		/// rolls back every line already inserted.
		/// </summary>
		public bool ZapiszSnapshotRyn(int nr_magazynu, string[] lista, int uzyt_id, int filia_id, bool roznice_jeszcze_raz, bool zerowanie)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction trans = conn.BeginTransaction();
				if (ZapiszSnapshotRyn(nr_magazynu, lista, uzyt_id, filia_id, roznice_jeszcze_raz, zerowanie, conn))
				{
					trans.Commit();
					return true;
				}
				else
				{
					trans.Rollback();
					return false;
				}
			}
		}

		/// <summary>
		/// Each lista entry holds eight '|' fields, read by index: art_id, stan_calkowity, stan_wz,
		/// stan_minus, roznica, art_id_reg, mig_id, czy_roznica. Any exception, including a
		/// malformed line, is logged and gives false, and the caller rolls back.
		/// </summary>
		private bool ZapiszSnapshotRyn(int nr_magazynu, string[] lista, int uzyt_id, int filia_id, bool roznice_jeszcze_raz, bool zerowanie, PgSqlConnection conn)
		{
			// The subselects copy prefix, index, name, prefiks_indeks, location and login into the
			// row at insert time, so later edits to artykul or uzytkownik do not change existing
			// rows. regal_rem is written as an empty string, and :stanminus fills
			// stan_stwierdzony.
			PgSqlCommand Komenda1 = new PgSqlCommand("insert into remanent_snapshot (mig_id, art_id, nr_magazynu, stan_calkowity,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tstan_wz, uzyt_id, filia_id, stan_stwierdzony, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\troznica, art_id_reg, czy_roznica, zerowanie, prefiks_rem, indeks_rem, nazwa_rem, strefa_rem, regal_rem, prefiks_indeks_rem, login_rem ) values\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t(:migid, :aid, :nrmag, :stancalk, :stan_wz, :uzyt_id, :filia_id, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t :stanminus, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t :roznica, :aidreg, :czyroz, :zerowanie,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select prefiks from artykul where art_id=:aid),\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select indeks from artykul where art_id=:aid),\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select nazwa from artykul where art_id=:aid),\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select coalesce(lokalizacja, '') from magazyn where art_id=:aid and nr_magazynu=:nrmag),\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t'',\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select prefiks_indeks from artykul where art_id=:aid),\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t(select login from uzytkownik where uzyt_id=:uzyt_id))", conn);

			// The per-article parameters are declared once with their types and refilled on each
			// loop pass; warehouse, user and branch stay fixed for the batch.
			Komenda1.Parameters.Add("aid", PgSqlType.Int);
			Komenda1.Parameters.Add("migid", PgSqlType.Int);
			Komenda1.Parameters.AddWithValue("nrmag", nr_magazynu);
			Komenda1.Parameters.Add("stancalk", PgSqlType.Double);
			Komenda1.Parameters.Add("stan_wz", PgSqlType.Double);
			Komenda1.Parameters.Add("stanminus", PgSqlType.Double);
			Komenda1.Parameters.Add("roznica", PgSqlType.Double);
			Komenda1.Parameters.Add("aidreg", PgSqlType.Int);
			Komenda1.Parameters.AddWithValue("uzyt_id", uzyt_id);
			Komenda1.Parameters.AddWithValue("filia_id", filia_id);
			Komenda1.Parameters.Add("czyroz", PgSqlType.VarChar);
			if (zerowanie)
				Komenda1.Parameters.Add("zerowanie", 'T');
			else
				Komenda1.Parameters.Add("zerowanie", 'N');

			// Clears the ostatni flag on the article's existing rows in this warehouse before the
			// new row is inserted.
			PgSqlCommand KomendaUpdate = new PgSqlCommand("update remanent_snapshot set ostatni='N' where art_id=:aid and nr_magazynu=:nrmag", conn);
			KomendaUpdate.Parameters.Add("aid", PgSqlType.Int);
			KomendaUpdate.Parameters.AddWithValue("nrmag", nr_magazynu);

			// Adds :ile to the reservation. It is only called with negative differences, so it
			// lowers stan_rezerwacji: roznica -3 on a reservation of 5 leaves 2.
			PgSqlCommand KomendaRezerwacji = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji + :ile where nr_magazynu=:nrm and art_id=:aid", conn);
			KomendaRezerwacji.Parameters.AddWithValue("nrm", nr_magazynu);
			KomendaRezerwacji.Parameters.Add("aid", PgSqlType.Int);
			KomendaRezerwacji.Parameters.Add("ile", PgSqlType.Double);

			PgSqlCommand KomendaRoznicy = new PgSqlCommand("select roznica from remanent_snapshot where nr_magazynu=:nrmag and art_id=:aid and ostatni='T'", conn);
			KomendaRoznicy.Parameters.AddWithValue("nrmag", nr_magazynu);
			KomendaRoznicy.Parameters.Add("aid", PgSqlType.Int);

			try
			{
				int i = 0;
				foreach (string linia in lista)
				{
					i++;
					string[] pola = linia.Split('|');
					int art_id = int.Parse(pola[0]);
					decimal stan_calkowity = PBExtensions.ToDecimal(pola[1]);
					decimal stan_wz = PBExtensions.ToDecimal(pola[2]);
					decimal stan_minus = PBExtensions.ToDecimal(pola[3]);
					decimal roznica = PBExtensions.ToDecimal(pola[4]);
					int art_id_reg = PBExtensions.ToInt(pola[5]);
					int mig_id = PBExtensions.ToInt(pola[6]);
					string czy_roznica = pola[7];
					// When zeroing, the counted quantity is stored as 0, whatever field 3 held.
					if (zerowanie) stan_minus = 0;


					// When re-snapshotting, the reservation held by the current row's negative
					// difference is released first, and then that row is demoted. If no current
					// row exists, ExecuteScalar gives null, ToString throws and the whole batch
					// returns false.
					if (roznice_jeszcze_raz)
					{
						KomendaRoznicy.Parameters["aid"].Value = art_id;
						decimal roznica_m = decimal.Parse(KomendaRoznicy.ExecuteScalar().ToString());
						if (roznica_m < 0)
						{
							KomendaRezerwacji.Parameters["aid"].Value = art_id;
							KomendaRezerwacji.Parameters["ile"].Value = roznica_m;
							KomendaRezerwacji.ExecuteNonQuery();
							// The regeneration article gets the same release, because ile still
							// holds roznica_m.
							if (art_id_reg > 0)
							{
								KomendaRezerwacji.Parameters["aid"].Value = art_id_reg;
								KomendaRezerwacji.ExecuteNonQuery();
							}
						}
						KomendaUpdate.Parameters["aid"].Value = art_id;
						KomendaUpdate.ExecuteNonQuery();
					}

					Komenda1.Parameters["aid"].Value = art_id;
					Komenda1.Parameters["stancalk"].Value = stan_calkowity;
					Komenda1.Parameters["stan_wz"].Value = stan_wz;
					Komenda1.Parameters["stanminus"].Value = stan_minus;
					Komenda1.Parameters["roznica"].Value = roznica;
					Komenda1.Parameters["aidreg"].Value = art_id_reg;
					Komenda1.Parameters["migid"].Value = mig_id;
					Komenda1.Parameters["czyroz"].Value = czy_roznica;
					Komenda1.ExecuteNonQuery();

					// Runs on the same connection as the insert, so it counts the new row as 0
					// with empty remarks inside the caller's transaction. With zerowanie true,
					// data_zmiany becomes DateTime.MinValue and roznica becomes -(stan_calkowity -
					// stan_wz).
					if (zerowanie)
						AktualizujArtykulRemanentRyn(art_id, nr_magazynu, 0, "", uzyt_id, true, conn);
				}

				return true;
			}
			catch (Exception e)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("ZapiszSnapshot", "", e);
				return false;
			}
		}

		/// <summary>
		/// Deletes the current snapshot rows that match, along with their scans, restores the
		/// previous row for each article and releases reservations. filtr is added as raw SQL after
		/// "and", so it must be a complete condition. data equal to DateTime.MinValue turns off the
		/// date filter. tylko_niepoliczone keeps only rows whose data_zmiany is still
		/// DateTime.MinValue, meaning rows not yet counted or only zeroed.
		/// </summary>
		public bool UsunSnapshotRyn(int nr_magazynu, DateTime data, string filtr, bool tylko_niepoliczone)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand KomendaRezerwacji = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji + :ile where nr_magazynu=:nrm and art_id=:aid", conn);
				KomendaRezerwacji.Parameters.AddWithValue("nrm", nr_magazynu);
				KomendaRezerwacji.Parameters.Add("aid", PgSqlType.Int);
				KomendaRezerwacji.Parameters.Add("ile", PgSqlType.Double);

				if (data > DateTime.MinValue)
					filtr += " and date(rs.data_wpisu)=:data ";
				if (tylko_niepoliczone)
					filtr += " and rs.data_zmiany=:datazero ";

				// The join supplies the article's regeneracja_id, and rows with an edycja_id are
				// skipped.
				PgSqlCommand KomendaPodaj = new PgSqlCommand("select rs.art_id, rs.roznica, a.regeneracja_id, rs.rs_id from remanent_snapshot rs, artykul a, magazyn m \r\n\t\t\t\t\t\t\t\t\t\t\twhere rs.art_id=a.art_id and m.art_id=a.art_id and m.nr_magazynu=rs.nr_magazynu and rs.edycja_id is null and\r\n\t\t\t\t\t\t\t\t\t\t\t\t\trs.ostatni='T' and rs.nr_magazynu=:nrm and " + filtr, conn);
				KomendaPodaj.Parameters.AddWithValue("nrm", nr_magazynu);
				if (data > DateTime.MinValue)
					KomendaPodaj.Parameters.AddWithValue("data", ZwrocDatePolnoc(data));
				if (tylko_niepoliczone)
					KomendaPodaj.Parameters.AddWithValue("datazero", DateTime.MinValue);

				PgSqlCommand KomendaDel = new PgSqlCommand("delete from remanent_snapshot where ostatni='T' and nr_magazynu=:nrm and art_id=:aid", conn);
				KomendaDel.Parameters.Add("aid", PgSqlType.Int);
				KomendaDel.Parameters.AddWithValue("nrm", nr_magazynu);

				// Scans are deleted by rs_id before the snapshot row they belong to.
				PgSqlCommand KomendaDelSkan = new PgSqlCommand("delete from remanent_skan where rs_id=:rsid", conn);
				KomendaDelSkan.Parameters.Add("rsid", PgSqlType.Int);

				// After the delete, the remaining row with the highest mig_id for the article
				// becomes current again. If no row remains, nothing is updated.
				PgSqlCommand KomendaUpdate = new PgSqlCommand("update remanent_snapshot set ostatni='T' where nr_magazynu=:nrmag and art_id=:aid and mig_id=\r\n\t\t\t\t\t\t\t\t\t\t\t(select max(mig_id) from remanent_snapshot where nr_magazynu=:nrmag and art_id=:aid)", conn);
				KomendaUpdate.Parameters.AddWithValue("nrmag", nr_magazynu);
				KomendaUpdate.Parameters.Add("aid", PgSqlType.Int);

				PgSqlTransaction trans = conn.BeginTransaction();
				try
				{
					DataSet dane = new DataSet();
					new PgSqlDataAdapter(KomendaPodaj).Fill(dane);
					int i = 0;
					foreach (DataRow dr in dane.Tables[0].Rows)
					{
						i++;
						int art_id = dr[0].ToInt();
						decimal roznica = dr[1].ToDecimal();
						int art_id_reg = 0;
						if (!dr.IsNull(2))
							art_id_reg = dr[2].ToInt();
						int rs_id = dr[3].ToInt();

						KomendaDelSkan.Parameters["rsid"].Value = rs_id;
						KomendaDelSkan.ExecuteNonQuery();

						KomendaDel.Parameters["aid"].Value = art_id;
						KomendaDel.ExecuteNonQuery();
						KomendaUpdate.Parameters["aid"].Value = art_id;
						KomendaUpdate.ExecuteNonQuery();

						// Releases the reservation held by the deleted row. For example, roznica
						// -2 adds -2 to stan_rezerwacji for the article and for its regeneration
						// article.
						if (roznica < 0)
						{
							KomendaRezerwacji.Parameters["aid"].Value = art_id;
							KomendaRezerwacji.Parameters["ile"].Value = roznica;
							KomendaRezerwacji.ExecuteNonQuery();
							if (art_id_reg > 0)
							{
								KomendaRezerwacji.Parameters["aid"].Value = art_id_reg;
								KomendaRezerwacji.ExecuteNonQuery();
							}
						}
						// Commits every 10000 rows and opens a new transaction, so a later failure
						// only rolls back rows after the last commit. A failure at row 25000 keeps
						// the first 20000 deletions.
						if (i % 10000 == 0)
						{
							trans.Commit();
							trans = conn.BeginTransaction();
						}
					}

					trans.Commit();
					return true;
				}
				catch (Exception e)
				{
					trans.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("UsunSnapshot", "", e);
					return false;
				}
			}
		}

		/// <summary>
		/// Commits only when the inner call returns 1. A result of 0 (no current row) and -1
		/// (error) both roll back.
		/// </summary>
		public bool AktualizujArtykulRemanentRyn(int art_id, int nr_magazynu, decimal stan, string uwagi, int uzyt_id, bool zerowanie)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction trans = conn.BeginTransaction();
				if (AktualizujArtykulRemanentRyn(art_id, nr_magazynu, stan, uwagi, uzyt_id, zerowanie, conn) == 1)
				{
					trans.Commit();
					return true;
				}
				else
				{
					trans.Rollback();
					return false;
				}
			}
		}

		/// <summary>
		/// Returns 0 when the article has no current row, -1 on any exception and 1 on success. The
		/// difference is counted minus (stan_calkowity - stan_wz). For example, total 10, wz 2 and
		/// counted 7 give an expected 8, roznica -1 and czy_roznica 'T'.
		/// </summary>
		internal int AktualizujArtykulRemanentRyn(int art_id, int nr_magazynu, decimal stan, string uwagi, int uzyt_id, bool zerowanie, PgSqlConnection conn)
		{
			//pobieramy aktualny rekord
			PgSqlCommand KomendaP = new PgSqlCommand("select * from remanent_snapshot rs where nr_magazynu=:nrm and art_id=:aid and ostatni='T'", conn);
			KomendaP.Parameters.AddWithValue("aid", art_id);
			KomendaP.Parameters.AddWithValue("nrm", nr_magazynu);
			DataSet dane = new DataSet();
			new PgSqlDataAdapter(KomendaP).Fill(dane);
			if (dane.Tables[0].Rows.Count == 0) return 0;
			DataRow dr = dane.Tables[0].Rows[0];
			// dr keeps the row's values from before the update; the history entries below compare
			// against them.
			decimal stan_minus = dr["stan_calkowity"].ToDecimal() - dr["stan_wz"].ToDecimal();
			decimal roznica = stan - stan_minus;
			PgSqlCommand KomendaZapisu = new PgSqlCommand("update remanent_snapshot set stan_stwierdzony=:st, uwagi=:uwagi, uzyt_id=:uzid,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tdata_zmiany=:datazm, roznica=:roz, czy_roznica=:czyroz, login_rem=(select login from uzytkownik where uzyt_id=:uzid)\r\n\t\t\t\t\t\t\t\t\t\t\t\t\twhere nr_magazynu=:nrm and art_id=:aid and ostatni='T'", conn);
			KomendaZapisu.Parameters.AddWithValue("aid", art_id);
			KomendaZapisu.Parameters.AddWithValue("nrm", nr_magazynu);
			KomendaZapisu.Parameters.AddWithValue("st", stan);
			KomendaZapisu.Parameters.AddWithValue("roz", roznica);
			KomendaZapisu.Parameters.AddWithValue("uwagi", uwagi);
			KomendaZapisu.Parameters.AddWithValue("uzid", uzyt_id);
			// Zeroing writes DateTime.MinValue as the change date, so the row still matches
			// tylko_niepoliczone in UsunSnapshotRyn and the DateTime.MinValue stamping step in
			// UtworzDokumentyRemanentRyn.
			if (!zerowanie)
				KomendaZapisu.Parameters.AddWithValue("datazm", DateTime.Now);
			else
				KomendaZapisu.Parameters.AddWithValue("datazm", DateTime.MinValue);
			if (roznica == 0)
				KomendaZapisu.Parameters.AddWithValue("czyroz", "N");
			else
				KomendaZapisu.Parameters.AddWithValue("czyroz", "T");

			// Subtracts the new difference. It runs only when that difference is negative, so it
			// raises the reservation by its size: roznica -1 adds 1.
			PgSqlCommand KomendaPoprawa = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji-:ile where nr_magazynu=:nrm and art_id=:aid", conn);
			KomendaPoprawa.Parameters.AddWithValue("ile", roznica);
			KomendaPoprawa.Parameters.AddWithValue("nrm", nr_magazynu);
			KomendaPoprawa.Parameters.AddWithValue("aid", art_id);

			try
			{
				// Must run before KomendaZapisu overwrites roznica, because it releases the
				// reservation from the difference still stored in the row. The exists clause skips
				// the update when that difference is not negative, since the subselect would then
				// be null.
				PgSqlCommand KomendaZeruj = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji+(select coalesce(roznica,0) from remanent_snapshot where nr_magazynu=:nrm and art_id=:aid and ostatni='T' and roznica < 0)\r\n\t\t\t\t\t\t\t\t\t\t\twhere nr_magazynu=:nrm and art_id=:aid and exists (select * from remanent_snapshot where nr_magazynu=:nrm and art_id=:aid and ostatni='T' and roznica < 0)", conn);
				KomendaZeruj.Parameters.AddWithValue("nrm", nr_magazynu);
				KomendaZeruj.Parameters.AddWithValue("aid", art_id);
				KomendaZeruj.ExecuteNonQuery();

				// art_id_reg is compared as text with "0". When it is set, the regeneration
				// article gets the same release, based on the base article's row.
				if (dr["art_id_reg"].ToString() != "0")
				{
					PgSqlCommand KomendaZerujRegen = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji+(select coalesce(roznica,0) from remanent_snapshot where nr_magazynu=:nrm and art_id=:aid and ostatni='T' and roznica < 0)\r\n\t\t\t\t\t\t\t\t\t\t\twhere nr_magazynu=:nrm and art_id=:aidreg and exists (select * from remanent_snapshot where nr_magazynu=:nrm and art_id=:aid and ostatni='T' and roznica < 0)", conn);
					KomendaZerujRegen.Parameters.AddWithValue("nrm", nr_magazynu);
					KomendaZerujRegen.Parameters.AddWithValue("aid", art_id);
					KomendaZerujRegen.Parameters.AddWithValue("aidreg", dr["art_id_reg"]);
					KomendaZerujRegen.ExecuteNonQuery();
				}

				// Writes the new count first, then reserves the new negative difference for the
				// article and its regeneration article, mirroring the release above.
				KomendaZapisu.ExecuteNonQuery();
				if (roznica < 0)
				{
					KomendaPoprawa.ExecuteNonQuery();
					if (dr["art_id_reg"].ToString() != "0")
					{
						KomendaPoprawa.Parameters["aid"].Value = dr["art_id_reg"];
						KomendaPoprawa.ExecuteNonQuery();
					}
				}

				// Each change is logged as "column=new|old", for example "stan_stwierdzony=7|0".
				// Unchanged fields are left out, and an empty list is still passed on.
				List<String> zmiany = new List<String>();
				decimal stan_stwierdzony_p = decimal.Parse(dr["stan_stwierdzony"].ToString());
				decimal roznica_p = decimal.Parse(dr["roznica"].ToString());
				string uwagi_p = dr["uwagi"].ToString();
				if (stan != stan_stwierdzony_p)
					zmiany.Add("stan_stwierdzony=" + stan.ToString() + "|" + stan_stwierdzony_p.ToString());
				if (roznica != roznica_p)
					zmiany.Add("roznica=" + roznica.ToString() + "|" + roznica_p.ToString());
				if (uwagi != uwagi_p)
					zmiany.Add("uwagi=" + uwagi + "|" + uwagi_p);

				SVHistoria historia = new SVHistoria();
				historia.ZapiszWHistorii(uzyt_id, "REMANENT_SNAPSHOT", int.Parse(dr["rs_id"].ToString()), zmiany, conn);

				return 1;
			}
			catch (Exception e)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("AktualizujArtykulRemanent", "art_id=" + art_id.ToString() + " nr_magazynu=" + nr_magazynu.ToString(), e);
				return -1;
			}

		}

		//tworzy dokumenty w EOD
		public bool UtworzDokumentyRemanentRyn(int nr_waluty, int sposob_podsumowania, int filia_id, int uzyt_id)
		{
			// Negative differences become positions on one warehouse document 'Y', with quantity
			// -roznica at the FIFO purchase price. Positive differences become positions on one
			// sales document 'N' at the last purchase price. So roznica -4 gives quantity 4 on
			// 'Y', and +2 gives quantity 2 on 'N'. After both documents are summarized and
			// committed, all of the branch's scan and snapshot rows are deleted.
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction trans = conn.BeginTransaction();
				try
				{
					int nr_dok_sp = 0;
					int nr_dok_mag = 0;
					SVDokument dokument = new SVDokument();
					SVPozycje pozycja = new SVPozycje();
					SVSprzedaz sprzedaz = new SVSprzedaz();
					SVCeny cena = new SVCeny();

					string[] kursy = cena.ZwrocKursyNBPDlaWaluty(DateTime.Now);
					Dictionary<int, decimal> kursy_do_walut = new Dictionary<int, decimal>();
					foreach (string wal in kursy)
					{
						string[] wb = wal.Split('|');
						kursy_do_walut[Convert.ToInt32(wb[0])] = Convert.ToDecimal(wb[1]);
					}

					//jeszcze raz do tych, co maja zerowy czas - bedzie albo true albo false
					PgSqlCommand KomendaSmieci = new PgSqlCommand("update remanent_snapshot set data_zmiany=current_timestamp where data_zmiany=:datazero and roznica<>0 and filia_id=:filia", conn);
					KomendaSmieci.Parameters.AddWithValue("datazero", DateTime.MinValue);
					KomendaSmieci.Parameters.AddWithValue("filia", filia_id);
					KomendaSmieci.ExecuteNonQuery();

					// Reads current rows of the branch with a non-zero difference across all its
					// warehouses; filia_id is added to the SQL text.
					PgSqlCommand Komenda1 = new PgSqlCommand("select rs.art_id, rs.nr_magazynu, rs.stan_stwierdzony, m.cena_zakupu_fifo, m.cena_zakupu_ostatnia, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\ta.nr_stawki_vat, a.nazwa,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\trs.roznica, a.cena_bazowa, a.nr_waluty_bazowej\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tfrom remanent_snapshot rs, magazyn m, artykul a \r\n\t\t\t\t\t\t\t\t\t\t\t\t\twhere m.nr_magazynu=rs.nr_magazynu and m.art_id=a.art_id and rs.ostatni='T' and\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tm.art_id=rs.art_id and rs.roznica<>0 and rs.data_zmiany is not null\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tand rs.filia_id=" + filia_id.ToString(), conn);

					DataSet dane = new DataSet();
					new PgSqlDataAdapter(Komenda1).Fill(dane);
					foreach (DataRow dr in dane.Tables[0].Rows)
					{
						int art_id = dr["art_id"].ToInt();
						int nr_magazynu = dr["nr_magazynu"].ToInt();
						int stawka_vat = dr["nr_stawki_vat"].ToInt();
						string nazwa = dr["nazwa"].ToString();
						decimal cena_zakupu_fifo = dr["cena_zakupu_fifo"].ToDecimal();
						decimal cena_zakupu_ostatnia = dr["cena_zakupu_ostatnia"].ToDecimal();
						decimal CenaBaz = dr["cena_bazowa"].ToDecimal();
						int waluta_bazowa = dr["nr_waluty_bazowej"].ToInt();
						decimal roznica = dr["roznica"].ToDecimal();
						if (roznica < 0)
						{ //dokument magazynowy
							// Each document is created only when its first matching row appears,
							// so a sign with no rows produces no document. The 'Y' header takes
							// the warehouse of the first negative row.
							if (nr_dok_mag == 0)
							{
								nr_dok_mag = dokument.UtworzNowyDokumentMag('Y', 'Z', PobierzNumer('Y', filia_id, conn), "", 'T', uzyt_id, 1, 0, 0, 0, nr_waluty, nr_magazynu, "", 0, "", 'N', 'N', 0, filia_id, "", ZnacznikDokMag.BRAK, 'N', conn);
							}
							pozycja.UtworzNowaPozycje(nr_dok_mag, art_id, -1, -roznica, 0, cena_zakupu_fifo, stawka_vat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id, -1, 'O', 'N', nazwa, 'W', nr_magazynu, 0, conn);
						}
						else if (roznica > 0)
						{ //dodatni oznacza faktura sprzedaze
							if (nr_dok_sp == 0)
							{
								nr_dok_sp = dokument.UtworzNowyDokumentSp(0, PobierzNumer('N', filia_id, conn), 'N', -1, DateTime.Now, nr_waluty, 1, 0, 0, 0, 0, DateTime.Now,
									 'N', "", 'T', uzyt_id, 0, 'Z', "", 0, -1, 0, "", filia_id, false, true, 'K', conn);
							}
							decimal cena_netto = cena_zakupu_ostatnia;
							pozycja.UtworzNowaPozycje(-1, art_id, -1, roznica, 0, cena_netto, stawka_vat, 0, 'N', 0, DateTime.MinValue, -1, uzyt_id, nr_dok_sp, 'O', 'N', nazwa, 'F', nr_magazynu, 0, conn);

						}
					}
					// Summarizes both documents after all positions are added; the flag is true
					// for the warehouse document and false for the sales one.
					sprzedaz.PodsumujDokument(nr_dok_mag, true, sposob_podsumowania, uzyt_id, conn);
					sprzedaz.PodsumujDokument(nr_dok_sp, false, sposob_podsumowania, uzyt_id, conn);

					// The documents are committed before cleanup starts, so a failed delete does
					// not undo them.
					trans.Commit();

					//do skutku usuwamy snapshoty
					int ile = 1;
					while (ile > 0)
					{
						trans = conn.BeginTransaction();
						// Each pass deletes the scans of up to 1000 branch snapshot rows that
						// still have scans, in its own transaction. The loop stops when a pass
						// deletes nothing, and scans go first because they reference snapshot
						// rows.
						PgSqlCommand KomendaDelSkan = new PgSqlCommand("delete from remanent_skan rsk where rs_id = \r\n\t\t\t\t\t\t\t\t\t\t\t\tany(array(select rs.rs_id from remanent_snapshot rs where rs.filia_id=" + filia_id.ToString() + " and exists (select 1 from remanent_skan s where s.rs_id=rs.rs_id) limit 1000))", conn);
						ile = KomendaDelSkan.ExecuteNonQuery();

						trans.Commit();

					};
					ile = 1;
					while (ile > 0)
					{
						trans = conn.BeginTransaction();
						// Deletes every branch snapshot row, current or not, 1000 at a time until
						// none remain.
						PgSqlCommand KomendaDel = new PgSqlCommand("delete from remanent_snapshot where rs_id=\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tany(array(select rs_id from remanent_snapshot where filia_id=" + filia_id.ToString() + " limit 1000))", conn);
						ile = KomendaDel.ExecuteNonQuery();
						trans.Commit();
					};
					return true;
				}
				catch (Exception e)
				{
					trans.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("UtworzDokumentyRemanent", "", e);
					return false;
				}
			}
		}

		/// <summary>
		/// Commits without checking the result; a 0 from the inner call means no document was
		/// created.
		/// </summary>
		public int UtworzPustyDokRemRyn(string rodzaj, int nr_waluty, int nr_magazynu, int filia_id, int uzyt_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction trans = conn.BeginTransaction();
				int nr = UtworzPustyDokRemRyn(rodzaj, nr_waluty, nr_magazynu, filia_id, uzyt_id, conn);
				trans.Commit();
				return nr;
			}
		}

		/// <summary>
		/// rodzaj "N" creates a sales document and "Y" a warehouse document; any other value
		/// returns 0 and creates nothing. A warehouse number of 0 is replaced by the branch's main
		/// warehouse, which only the 'Y' document uses. Exceptions are logged and give 0.
		/// </summary>
		internal int UtworzPustyDokRemRyn(string rodzaj, int nr_waluty, int nr_magazynu, int filia_id, int uzyt_id, PgSqlConnection conn)
		{
			try
			{
				int nr = 0;
				SVDokument dokument = new SVDokument();
				SVMagazyn magazyn = new SVMagazyn();
				if (nr_magazynu == 0)
					nr_magazynu = magazyn.ZwrocGlownyMagazynFilii(filia_id, conn);

				if (rodzaj == "N")
				{
					nr = dokument.UtworzNowyDokumentSp(0, PobierzNumer('N', filia_id, conn), 'N', -1, System.DateTime.Now, nr_waluty, 1, 0, 0, 0, 0, DateTime.MinValue,
						 'N', "", 'T', uzyt_id, 0, 'Z', "", 0, -1, 0, "", filia_id, false, true, 'K', conn);
				}
				else if (rodzaj == "Y")
				{
					nr = dokument.UtworzNowyDokumentMag('Y', 'Z', PobierzNumer('Y', filia_id, conn), "", 'T', uzyt_id, 1, 0, 0, 0, nr_waluty, nr_magazynu, "", 0, "",
						'N', 'N', 0, filia_id, "", ZnacznikDokMag.BRAK, 'N', conn);

				}
				return nr;
			}
			catch (Exception e)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("UtworzPustyDokRem", "", e);
				return 0;
			}

		}
	}
}
