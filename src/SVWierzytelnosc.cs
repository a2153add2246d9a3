/*
 * Keeps a receivables register. Table wierzytelnosc holds one row per sales document, collective
 * correction, deposit note or contractor overpayment, and wierzytelnosc_splata holds the payments
 * made against each row. A new document enters through StworzDokumentRozliczenia, which reads the
 * source row with ZwrocDaneDlaWierzytelnosci, inserts it with ZapiszRozliczenie_new and, for cash
 * payment methods, settles it at once through ZapiszSplate. Each payment write or removal also
 * changes splacona, splacona_kwota and splacona_kwota_pln on the parent row, so the two tables
 * must change together. Public wrappers take their own connection and often a transaction, while
 * overloads that receive a PgSqlConnection run inside the caller's work. Read methods return
 * pipe-joined pages, payment lists, open items per contractor and a filtered debt report, and a
 * last section writes payments supplied from outside.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Devart.Data.PostgreSql;
using System.Data.Common;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Models;
using SelroTro.MotoDB.Import;
using SelroTro.MotoDB.RODO;
using Dapper;
using SelroTro.Raporty.Models;
using PBR.Enova.Repository.Models;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Connections come from the inherited GetConnectionPostG. Methods that receive a
    /// PgSqlConnection leave transactions and closing to their caller.
    /// </summary>
    public class SVWierzytelnosc : SVDBManager 
    {
        #region Privates

        /// <summary>
		/// Zbuduj wiersz dla listy rozliczen
		/// </summary>
		private string ZbudujWierszWierz(DataRow dr)
		{
			// Joins every column of the row into one string separated by '|'. Any '|' inside a
			// value becomes a space first, so the number of separators stays fixed. Example: the
			// values "A|B", 5 and DBNull give "A B|5|".
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < dr.ItemArray.Length; i ++ )
			{
				sb.Append(dr[i].ToString().Replace("|"," "));
				sb.Append("|");
			}
			// Drops the separator added after the last column. A row with no columns would remove
			// at index -1 and throw.
			sb.Remove(sb.Length - 1,1);
			return sb.ToString();
		}
        /// <summary>
        /// Reads the source row for a new register entry: a dokument_sp row by default, or a
        /// korekta_zbiorcza row when kor_zbiorcze is true. Both queries yield the same column names
        /// so ZapiszRozliczenie_new can read either. The collective query fills rodzaj with '@',
        /// znacznik with 0 and empty text for columns that table lacks. When conn_source is null a
        /// connection is taken here and closed at the end.
        /// </summary>
        private DataTable ZwrocDaneDlaWierzytelnosci(int dok_id, bool kor_zbiorcze, PgSqlConnection conn_source)
        {
            PgSqlConnection conn = conn_source;
            if (conn == null)
                conn = GetConnectionPostG();
            DataSet ds = new DataSet();
            string query = "";
            if (kor_zbiorcze)
            {
                query = @"select kz.numer,kz.kontr_id,kz.data_wystawienia,kz.uwagi,kz.netto + kz.vat wartosc,kz.netto_pln + kz.vat_pln wartoscPLN, kz.nr_sposobu_platnosci,
							kon.skrot,kon.fiks,kon.nip,kon.region,kon.nr_obslugi,kz.termin_platnosci,kz.status,'@' as rodzaj , 0 as znacznik, kz.uwagi ,'' as NR_FAKT_DOSTAWCY,'' as NR_DOK_POWIAZANEGO	, kz.FILIA_ID, '' as numer_przewozowy,
                            kz.netto as netto, kz.vat as wartosc_vat 
                            from korekta_zbiorcza kz left outer join kontrahent kon on  kz.kontr_id = kon.kontr_id
                            where kz.zbiorcza_id = :did";


            }
            else query = @"SELECT DS.NUMER,DS.KONTR_ID,DS.DATA_WYSTAWIENIA,DS.UWAGI,DS.NETTO + DS.VAT WARTOSC, round((DS.NETTO + DS.VAT)*kurs,2) wartoscPLN,  DS.NR_SPOSOBU_PLATNOSCI,
						KON.SKROT,KON.FIKS,KON.NIP,KON.REGION,KON.NR_OBSLUGI,DS.TERMIN_PLATNOSCI,DS.STATUS,DS.RODZAJ,DS.ZNACZNIK , DS.UWAGI, DS.NR_FAKT_DOSTAWCY, DS.NR_DOK_POWIAZANEGO	, DS.FILIA_ID,
							DS.numer_przewozowy, ds.netto as netto, ds.vat as wartosc_vat
                            FROM DOKUMENT_SP DS LEFT OUTER JOIN KONTRAHENT KON ON DS.KONTR_ID = KON.KONTR_ID
							WHERE DS.DOKSP_ID = :did";

            PgSqlCommand cmd = new PgSqlCommand(query, conn);

            cmd.Parameters.AddWithValue("did", dok_id);
            new PgSqlDataAdapter(cmd).Fill(ds);

            // Row 0 must exist. An unknown id leaves the table empty and this indexing throws.
            // znacznik is parsed as int, so a null value fails here.
            string doc_rodzaj = ds.Tables[0].Rows[0]["rodzaj"].ToString();
            int doc_znacznik = int.Parse(ds.Tables[0].Rows[0]["znacznik"].ToString());


            // Bit test on znacznik: 3 & 2 = 2 takes the branch, 4 & 2 = 0 does not. Only kind 'F'
            // with that bit gets wartosc replaced by the gross value of the document linked
            // through id_powiazanego. wartoscPLN keeps the value first read.
            if (doc_rodzaj == "F" && (doc_znacznik & 2) == 2)
            {
                // Serwis - ponownie sprawdzamy jaka jest wartosc fv - sumujac fv i fv poprawke
                query = @"SELECT ds.netto + ds.vat	as		wartosc
							FROM dokument_sp ds 
							WHERE DS.ID_POWIAZANEGO = :did";

                cmd = new PgSqlCommand(query, conn);

                cmd.Parameters.AddWithValue("did", dok_id);
                // ExecuteScalar takes the first linked row. With no linked row it returns null and
                // the ToString call throws.
                decimal wartosc_fv_pop = decimal.Parse(cmd.ExecuteScalar().ToString());
                ds.Tables[0].Rows[0]["wartosc"] = wartosc_fv_pop;
                // Marks the overwritten value as the row's original value, so the table no longer
                // reports a pending change.
                ds.Tables[0].AcceptChanges();
            }

            // Only a connection taken here is closed. A connection supplied by the caller stays
            // open for its further commands.
            if (conn_source == null)
                conn.Close();

            return ds.Tables[0];
        }
        /// <summary>
		/// Zwraca wiec_id numeru dokumentu jak na wejściu jest nota upominawcza albo KO to szuka wierz_id notyupominawczej/ koonta
		/// </summary>
		public int ZwrocWierzIdDlaDokumentu(string dokument)
		{
			// Looks the row up by document number. Returns 0 when nothing matches or the id is
			// null; if several rows share the number, only the first one read is used.
			using (PgSqlConnection conn = GetConnectionPostG())		
			{
				PgSqlCommand cmd = new PgSqlCommand("select wierz_id from wierzytelnosc where numer = :numer",conn);
				cmd.Parameters.AddWithValue("numer", dokument);

				int rVal = 0;

				PgSqlDataReader dr = cmd.ExecuteReader();

				if( dr.Read() && dr.IsDBNull(0) == false)
				{
					rVal = dr.GetInt32(0);
				}
				dr.Close();

				return rVal;
			}
		}
		/// <summary>
		/// Wstawia rozliczenie do rejestru wierzytelnosci 
		/// </summary>
		private int ZapiszRozliczenie_new(int doksp_id, bool zbiorcza, int Kontr_id, char Typ, decimal wartosc, decimal wartoscPLN, decimal wplacono, 
                                        DataRow dr, PgSqlConnection conn)
		{
			// Inserts a full register row that copies the document's snapshot (dates, number,
			// notes, amounts, contractor data) and returns the new wierz_id through RETURNING. The
			// caller supplies the already signed amounts and the settlement type. splacona and
			// splacona_kwota are not set by this insert.
			PgSqlCommand cmd = new PgSqlCommand(@"INSERT INTO WIERZYTELNOSC (
														DATA_WYSTAWIENIA, 
														DOKSP_ID, 
														KONTR_FIKS, 
														KONTR_ID, 
														KONTR_NIP,
													    KONTR_SKROT, 
														NUMER, 
														TERMIN_PLATNOSCI, 
														TYP, 
														UWAGI, 
													    WARTOSC, 
														WARTOSCPLN, 
														ZBIORCZA_ID,
														RODZAJ,
														NR_FAKT_DOSTAWCY,
														FILIA_ID, 
														nr_sposobu_platnosci,
                                                        numer_przewozowy,
														netto,
                                                        wartosc_vat) 
													VALUES (
														:data_wyst, 
														:did, 
														:fiks, 
														:kid, 
														:nip,
													    :skrot, 
														:numer, 
														:termin, 
														:typ, 
														:uwagi, 
													    :wart, 
														:wartpln, 
														:zbid,
														:rodz,
														:fakt,
														:fiid,
														:sposobplat,
														:numer_przewozowy, 
														:netto, 
														:wartoscVat)  
													returning wierz_id ",conn);

			// Exactly one of doksp_id and zbiorcza_id receives the id and the other is NULL,
			// depending on whether the source was a collective correction.
			if(zbiorcza)
			{
				cmd.Parameters.AddWithValue("zbid",doksp_id);
				cmd.Parameters.AddWithValue("did",DBNull.Value);
			}
			else
			{
				cmd.Parameters.AddWithValue("did",doksp_id);
				cmd.Parameters.AddWithValue("zbid",DBNull.Value);
			}

			// rodzaj must be exactly one character; char.Parse throws on an empty or longer value.
			char typ_dok = char.Parse(dr["rodzaj"].ToString());

			cmd.Parameters.AddWithValue("data_wyst", DateTime.Parse(dr["data_wystawienia"].ToString()));
			string numer_doku = dr["numer"].ToString();
			// For kind 'D' the stored number is the related document's number
			// (NR_DOK_POWIAZANEGO), not the row's own numer.
			if(typ_dok == 'D')
				numer_doku = dr["NR_DOK_POWIAZANEGO"].ToString();
			cmd.Parameters.AddWithValue("numer",numer_doku);
			cmd.Parameters.AddWithValue("uwagi",dr["uwagi"].ToString());
			cmd.Parameters.AddWithValue("termin", DateTime.Parse(dr["termin_platnosci"].ToString()));
			cmd.Parameters.AddWithValue("numer_przewozowy", dr["numer_przewozowy"].ToString());
			cmd.Parameters.AddWithValue("wart", wartosc);
			cmd.Parameters.AddWithValue("wartpln", wartoscPLN);
			cmd.Parameters.AddWithValue("rodz", typ_dok);
			cmd.Parameters.AddWithValue("fakt", dr["nr_fakt_dostawcy"].ToString());
			// filia_id, nr_sposobu_platnosci, netto and wartosc_vat are parsed from text. A null
			// in any of them makes the parse throw, and no row is inserted.
			cmd.Parameters.AddWithValue("fiid",int.Parse(dr["filia_id"].ToString()));
			cmd.Parameters.AddWithValue("sposobplat", int.Parse(dr["nr_sposobu_platnosci"].ToString()));
			cmd.Parameters.AddWithValue("netto", decimal.Parse(dr["netto"].ToString()));
			cmd.Parameters.AddWithValue("wartoscVat", decimal.Parse(dr["wartosc_vat"].ToString()));


			// A zero Kontr_id stores NULL and blank contractor snapshot fields instead of the
			// joined contractor data, which can be absent for corrections.
			if(Kontr_id != 0)
			{
				cmd.Parameters.AddWithValue("kid",Kontr_id);
				cmd.Parameters.AddWithValue("fiks",dr["fiks"].ToString());
				cmd.Parameters.AddWithValue("nip",dr["nip"].ToString());
				cmd.Parameters.AddWithValue("skrot",dr["skrot"].ToString());
			}
			else
			{
				cmd.Parameters.AddWithValue("kid",DBNull.Value);
				cmd.Parameters.AddWithValue("fiks","");
				cmd.Parameters.AddWithValue("nip","");
				cmd.Parameters.AddWithValue("skrot","");
			}
			cmd.Parameters.AddWithValue("typ",Typ);

			return cmd.ExecuteScalar().ToInt();
		}
		/// <summary>
		/// Wstawia rozliczenie do rejestru wierzytelnosci 
		/// </summary>
		private int ZapiszRozliczenie(int DokSp_id, int Nota_id, int Kontr_id, char Typ, decimal wplacono, PgSqlConnection conn)
		{
			// Inserts a short register row, used here for overpayments and deposit notes, and
			// stores the paid amount directly in splacona_kwota. Returns the new wierz_id.
			PgSqlCommand cmd = new PgSqlCommand(@"insert into wierzytelnosc (
														  doksp_id,
														  kontr_id,
														  typ,
														  splacona_kwota,
														  nota_id)
													values	(
														  :did,
														  :kid,
														  :typ,
														  :wplacono,
														  :nid)

													returning wierz_id ",conn);
			// Zero ids become NULL, so 0 is never written as a document, note or contractor id.
			if(DokSp_id != 0)
				cmd.Parameters.AddWithValue("did",DokSp_id);
			else
				cmd.Parameters.AddWithValue("did",DBNull.Value);

			if(Nota_id != 0)
				cmd.Parameters.AddWithValue("nid",Nota_id);
			else
				cmd.Parameters.AddWithValue("nid",DBNull.Value);

			if(Kontr_id != 0)
				cmd.Parameters.AddWithValue("kid",Kontr_id);
			else
				cmd.Parameters.AddWithValue("kid",DBNull.Value);

			cmd.Parameters.AddWithValue("typ",Typ);
			cmd.Parameters.AddWithValue("wplacono", wplacono);

			return cmd.ExecuteScalar().ToInt();
		}
		#endregion

		/// <summary>
        /// Zwraca dane na liste splat przy podanym wierz_id
		/// </summary>
		public DataTable ZwrocListeSplatWierzytelnosci(int wierz_id)
		{
			DataSet ds = new DataSet();

			using (PgSqlConnection conn = GetConnectionPostG())
			{	

				// Returns the payments of one register row in entry order (splata_id). Rows with
				// status 'S' have been soft-deleted by UsunSplate and are left out, so the list
				// matches what splacona_kwota still counts.
				PgSqlCommand cmd = new PgSqlCommand(@"select splata_id,data_splaty,wartosc, wartosc_pln,import, uzyt_id, status,nr_sposobu_platnosci 
							from WIERZYTELNOSC_SPLATA ws 
								where WS.WIERZ_ID = :wierz_id 
								  and ws.status <> 'S'
								order by splata_id",conn);

				cmd.Parameters.AddWithValue("wierz_id",wierz_id);

				new PgSqlDataAdapter(cmd).Fill(ds);
				return ds.Tables[0];

			}
		}
		/// <summary>
		/// Zwraca dane na liste splat przy podanym wierz_id
		/// </summary>
		public DataTable ZwrocListeSplatWierzytelnosciCala(int[] listaWierzId)
		{
			// An empty id list returns null, not an empty table, so callers must check for null.
			if(listaWierzId.Length == 0)
                return null;

			DataSet ds = new DataSet();

			// Builds the SQL IN list from the ids. Example: {5, 9} gives "(5,9," and the last
			// comma is then replaced by ")" to give "(5,9)".
			string where = "(";
			foreach(int wierz_id in listaWierzId)
                where += wierz_id.ToString()+",";

			where = where.Substring(0,where.Length - 1) + ")";

			using (PgSqlConnection conn = GetConnectionPostG())
			{	
				// Same status filter as the single-row list, but unordered. wierz_id is added so
				// rows can be grouped per register row, and wartosc_pln is not selected.
				PgSqlCommand cmd = new PgSqlCommand(@"select wierz_id,splata_id,data_splaty,wartosc,import, uzyt_id, status,nr_sposobu_platnosci 
							from WIERZYTELNOSC_SPLATA ws 
								where WS.WIERZ_ID in " + where + @" 
								  and ws.status <> 'S'",conn);

				

				new PgSqlDataAdapter(cmd).Fill(ds);
				return ds.Tables[0];
			}
			
		}
		/// <summary>
		/// Zwraca wszystkie wierzytelnosci
		/// </summary>
		public string[] ZwrocWierzytelnosciStrona(int wierz_id, string poleSort, string wart_sort, bool dol_gora, char typ, int ile, 
                                                  int kontr_id, char splacona, bool przeterminowane, int[] listafilia_id, bool splacone_czesciowe, 
                                                  int sposob_plat, bool ostatnia, string filtr, string dataOd, string dataDo)
		{
			// Returns one page of register rows as pipe-joined strings, using keyset paging. The
			// page starts after the row identified by the sort value wart_sort and the id
			// wierz_id, and holds at most ile rows. Filters are appended as SQL fragments; only
			// typ, filtr, warunek and the date range are bound as parameters.
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                PgSqlCommand command = new PgSqlCommand();
                command.Connection = conn;
				string s_plat = "";
				// A payment method of 0 means no filter on nr_sposobu_platnosci.
				if (sposob_plat != 0)
					s_plat = " and w.nr_sposobu_platnosci="+sposob_plat.ToString();

				// preferowana data splaty, 
				string s_spl = "";
				// Status filter on splacona. 'T' alone selects settled rows, and 'T' with
				// splacone_czesciowe also adds partly paid 'C' rows. Any other value selects
				// unpaid 'N' and partly paid 'C' rows.
				if(splacona == 'T')
				{
					s_spl = "'T'";
					if(splacone_czesciowe)
						s_spl = "'T','C'";
				}
				else
                    s_spl = "'N','C'";

				string s_spl_q = " and w.splacona in  ("+ s_spl +") ";

				// wycinek filii
				string tmpq = "";
				// listafilia_id must not be empty. With no ids, LastIndexOf returns -1 and Remove
				// throws.
				foreach(int filia_id in listafilia_id)
					tmpq += filia_id.ToString() + ",";
				tmpq = tmpq.Remove(tmpq.LastIndexOf(','));
				string s_filii = " and w.filia_id in ("+ tmpq +") ";

				// wybrany kontrahent
				string s_kontr = "";
				if(kontr_id != 0)
					s_kontr = " and w.kontr_id = "+kontr_id.ToString();

				// przeterminowane
				string s_prete = "";
				// A row is overdue when the day of its payment date is before today; the time of
				// day is ignored.
				if(przeterminowane)
                    s_prete = " and date(w.termin_platnosci) < current_date ";

				// warunek na wierz_id i typ sortowania
				if (poleSort != null)
					poleSort = new string(poleSort.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
				// The sort field keeps only letters, digits and underscores before it goes into
				// the SQL text. The three date columns are wrapped in date(), and the cursor value
				// is then bound as a DateTime.
				bool data = false;
				string isort = "w."+poleSort;
				if(isort == "w.termin_platnosci" || isort =="w.data_wystawienia"|| isort=="w.data_splaty")
				{
					data = true;
					isort = "date(w."+ poleSort +")";
				}
                // Paging direction. With dol_gora, rows after the cursor are read in ascending
                // order with '>', or with '>=' when a text filter is set so the cursor row itself
                // stays in the page. Otherwise rows before the cursor are read in descending order
                // with '<'.
                string czy_gora = "<";
                if (dol_gora)
                {
                    czy_gora = ">";
                    if (filtr != "")
                        czy_gora = ">=";
                }
                else
                    czy_gora = "<";



                // The row-value comparison on (sort value, wierz_id) breaks ties by id. Example:
                // ascending by numer after ('A10', 120) returns rows whose numer is greater, or
                // equal with a wierz_id above 120.
                string tmp = " and ("+ isort +", wierz_id) "+ czy_gora+ " (:warunek, "+ wierz_id.ToString() +") ";
                string oby2 = " order by " + isort + ", wierz_id ";

                if (!dol_gora)
                {
                    tmp = " and (" + isort + ", wierz_id) " + czy_gora + " (:warunek, " + wierz_id.ToString() + ") ";
                    oby2 = " order by " + isort + " desc, wierz_id desc ";
                }
                // ostatnia removes the cursor condition, so the page is the first ile rows in the
                // chosen order. In descending order these are the last rows of the list.
                if (ostatnia)
                    tmp = "";

				// filtorwanie
				string filt = "";
				// The text filter is a lower bound on the sort column. Together with the first-row
				// check below, it places the page at the first value not below filtr.
				if(filtr != "")
					filt = " and "+ isort +" >= :filtr ";

				// filtrowanie po datach
				if (dataOd != "" && dataDo != "")
				{
                    filt = filt + " and w.data_wystawienia >= :dataOd and w.data_wystawienia <= :dataDo ";
				}



				// k.nip comes from the contractor source named by RodoDataSources.Contractors.
				// numerpowiazanego is the number of the document linked through id_powiazanego, or
				// a single space when there is none.
				string q = "	select 	 \r\n"+
                                    @"						w.wierz_id,
                                        w.doksp_id,
										w.numer,
                                        w.termin_platnosci,
                                        w.splacona,
                                        w.import,
                                        w.typ,
                                        w.data_splaty,
                                        w.data_wystawienia,
                                        '' as numer_sp,
                                        w.uwagi,
                                        wartoscpln,
                                        wartosc,
                                        w.KONTR_skrot,
                                        w.kontr_fiks,
                                        k.nip,
                                        w.splacona_kwota,
                                        w.kontr_id,
										w.nr_fakt_dostawcy,
										w.rodzaj,
										w.filia_id,
										w.zbiorcza_id,
										w.splacona_kwota_PLN,
										w.numer_przewozowy,
										w.nr_sposobu_platnosci,
										coalesce(dp.numer,' ') as numerpowiazanego,
                                        sp.netto,
                                        sp.vat
                                    from  wierzytelnosc w 
										LEFT OUTER JOIN  " + RodoDataSources.Contractors + @" k on w.kontr_id = k.kontr_id
										LEFT OUTER JOIN dokument_sp sp on sp.doksp_id = w.doksp_id LEFT JOIN dokument_sp dp on sp.id_powiazanego = dp.doksp_id
                                    where w.typ  = :typ "+ s_filii + s_spl_q + s_kontr + s_plat + s_prete + filt + tmp + oby2 + " limit "+ile.ToString()+"";

                command.CommandText = q;
                command.Parameters.AddWithValue("typ", typ);
				if(filtr != "")
					command.Parameters.AddWithValue("filtr",filtr);

				// For a date sort, wart_sort carries DateTime ticks. Blank or "0" starts from
				// DateTime.MinValue; any other value is read as a tick count.
				if(data)
				{
					if(tmp != "")
						if(wart_sort.Trim() == "" || wart_sort.Trim() == "0")
							command.Parameters.AddWithValue("warunek",DateTime.MinValue);
						else
							command.Parameters.AddWithValue("warunek",new DateTime((long)wart_sort.ToDecimal()));

					if (dataOd != "" && dataDo != "")
                    {
                        command.Parameters.AddWithValue("dataOd", dataOd.ToDateTime());
                        command.Parameters.AddWithValue("dataDo", dataDo.ToDateTime());
                    }
				}
				else
				{
					if(tmp != "")
						command.Parameters.AddWithValue("warunek", wart_sort);

					if (dataOd != "" && dataDo != "")
                    {
						command.Parameters.AddWithValue("dataOd", dataOd);
						command.Parameters.AddWithValue("dataDo", dataDo);
					}
				}

				List<string> rVal = new List<string>();
				try
				{
					// Prepared once and reused for each row: it reads the date of the row's latest
					// payment, taken from the highest splata_id.
					PgSqlCommand cmd_splaty = new PgSqlCommand("select data_splaty from wierzytelnosc_splata where wierz_id=:wierzid order by splata_id desc",conn);
					cmd_splaty.Parameters.Add("wierzid",PgSqlType.Int);

                    DataSet ds = new DataSet();
					new PgSqlDataAdapter(command).Fill(ds);

					bool pierwsze = true;
					foreach(DataRow dr in ds.Tables[0].Rows)
					{
						// For a non-date sort with a text filter, the page comes back empty unless
						// the first returned row's sort value contains filtr. This stops a
						// lower-bound match from being shown as a hit.
						if (data == false && filtr != "")
						{
							if (pierwsze == true)
							{
								if ((dr[poleSort]).ToString().Contains(filtr) == false)
								{
									return rVal.ToArray();
								}
							}
						}
						pierwsze = false;

						DateTime dat = DateTime.MinValue;
						// Partly paid rows hold DateTime.MinValue in data_splaty, as written by
						// ZapiszSplate. The shown date is replaced by the most recent payment's
						// date, or MinValue when none is found.
						if(dr["splacona"].ToString() == "C")
						{
							cmd_splaty.Parameters["wierzid"].Value = dr["wierz_id"];
							object ss = cmd_splaty.ExecuteScalar();
							if(ss != null)
								dat = Convert.ToDateTime(ss);
							dr["data_splaty"] = dat;
						}
					}
					// Commits the in-memory date replacements. Each row is then serialized by
					// ZbudujWierszWierz in the column order of the select list.
					ds.AcceptChanges();
					foreach(DataRow dr in ds.Tables[0].Rows)
					{
						rVal.Add(ZbudujWierszWierz(dr));
					}
				}
				catch(Exception ex)
				{
					// On any failure the SQL text is logged and the exception is rethrown to the
					// caller.
					SVLog _log = new SVLog();
					_log.ZapiszBlad("ZwrocWierzytelnosciStrona", command.CommandText,ex);
					throw;
				}
				return rVal.ToArray();
			}
		}
        /// <summary>
        /// Edytuje dane rozliczenia - kontrahent, jego dane oraz dokspid
        /// </summary>
        public void EdytujDaneRozliczenia(int kontr_id, int doksp_id, int zbiorcza_id, PgSqlConnection conn)
        {
            // Refreshes register rows after a contractor or document edit, on the caller's
            // connection. There are three cases. With a contractor only, the snapshot is refreshed
            // on every row of that contractor. With a document and a contractor, the document's
            // rows are reassigned to the contractor. With a document and no contractor, dates,
            // amounts and texts are reloaded from the source document.
            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = conn;
            string sq = "";
            if (kontr_id != 0 && doksp_id == 0)
            {
                SVKontrahent kontr = new SVKontrahent();
                DataTable dtKontr = kontr.ZaladujKontrahenta(kontr_id, "", "", conn);
                // If the contractor cannot be loaded, nothing is updated and the method returns.
                if (dtKontr == null || dtKontr.Rows.Count == 0) return;
                cmd.CommandText = "UPDATE WIERZYTELNOSC SET KONTR_SKROT = :skrot ,KONTR_FIKS = :fiks,KONTR_NIP = :nip where kontr_id = :kid";
                cmd.Parameters.AddWithValue("skrot", dtKontr.Rows[0]["skrot"].ToString());
                cmd.Parameters.AddWithValue("fiks", dtKontr.Rows[0]["fiks"].ToString());
                cmd.Parameters.AddWithValue("nip", dtKontr.Rows[0]["nip"].ToString());
                cmd.Parameters.AddWithValue("kid", kontr_id);

                cmd.ExecuteNonQuery();
            }

            if (doksp_id != 0 || zbiorcza_id != 0)
            {

                if (kontr_id != 0)
                {
                    // jezeli ktontrahent istnieje to trzeba zaktualizowac tabele wierzytelnosc
                    SVKontrahent kontr = new SVKontrahent();
                    DataTable dtKontr = kontr.ZaladujKontrahenta(kontr_id, "", "", conn);

                    int tmp_dokspid = 0;

                    // Same rule here: a missing contractor returns before the document refresh
                    // further down can run.
                    if (dtKontr == null || dtKontr.Rows.Count == 0)
                        return;

                    cmd.CommandText = @"UPDATE WIERZYTELNOSC SET KONTR_SKROT = :skrot ,
                                        KONTR_FIKS = :fiks,KONTR_NIP = :nip, kontr_id = :kid ";

                    // The :did parameter holds whichever of doksp_id or zbiorcza_id was given.
                    if (doksp_id != 0)
                    {
                        cmd.CommandText += " where doksp_id = :did";
                        tmp_dokspid = doksp_id;
                    }
                    if (zbiorcza_id != 0)
                    {
                        cmd.CommandText += " where zbiorcza_id = :did";
                        tmp_dokspid = zbiorcza_id;
                    }
                    cmd.Parameters.AddWithValue("skrot", dtKontr.Rows[0]["skrot"].ToString());
                    cmd.Parameters.AddWithValue("fiks", dtKontr.Rows[0]["fiks"].ToString());
                    cmd.Parameters.AddWithValue("nip", dtKontr.Rows[0]["nip"].ToString());
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                    cmd.Parameters.AddWithValue("did", tmp_dokspid);
                    cmd.ExecuteNonQuery();


                }
            }


            // jezeli niema id kontrahenta to trzeba zaktualizowac tabele wierzytelnosci - wportalu wyswietlana jest wierzytelnosc wraz z tym skrotem
            if (doksp_id != 0 || zbiorcza_id != 0)
            {
                if (kontr_id == 0)
                {
                    SVDokument svDok = new SVDokument();

                    DataTable dtDok = null;
                    // The source row comes from dokument_sp, or from korekta_zbiorcza when
                    // doksp_id is 0. The collective query supplies rodzaj '@' and an empty
                    // nr_fakt_dostawcy, so the same column reads below work for both.
                    sq = "select d.*, '' as nr_korygowanej from dokument_sp d where doksp_id=" + doksp_id.ToString();
                    if (doksp_id == 0)
                    {
                        sq = "select d.*, '' as nr_korygowanej, '@' rodzaj, '' as nr_fakt_dostawcy from korekta_zbiorcza d where zbiorcza_id=" + zbiorcza_id.ToString();
                    }

                    PgSqlDataAdapter da = new PgSqlDataAdapter(sq, conn);

                    DataSet ds = new DataSet();

                    da.Fill(ds);

                    dtDok = ds.Tables[0];
                    if (dtDok == null || dtDok.Rows.Count == 0)
                        return;

                    string rodzaj_dok = dtDok.Rows[0]["rodzaj"].ToString();

                    // Only the kinds F, K, D, G, Z and @ are mirrored into the register. Other kinds
                    // are left unchanged.
                    if (!rodzaj_dok.ContainsAny("F|K|D|G|Z|@"))
                        return;

                    cmd.CommandText = "UPDATE WIERZYTELNOSC SET TERMIN_PLATNOSCI = :termin,WARTOSC = :wart,WARTOSCPLN = :wartPLN, UWAGI = :uwagi, NR_FAKT_DOSTAWCY = :fadost";

                    if (doksp_id != 0)
                        cmd.CommandText += " where doksp_id = :did";
                    if (zbiorcza_id != 0)
                        cmd.CommandText += " where zbiorcza_id = :zbid";

                    cmd.Parameters.AddWithValue("termin", DateTime.Parse(dtDok.Rows[0]["termin_platnosci"].ToString()));
                    // Gross value is netto + vat. For a sales document the PLN value is gross ×
                    // kurs rounded to two places away from zero: 100.00 × 4.32155 = 432.155 gives
                    // 432.16. A collective correction uses its stored netto_PLN + vat_PLN instead.
                    decimal c = decimal.Parse(dtDok.Rows[0]["netto"].ToString()) + decimal.Parse(dtDok.Rows[0]["vat"].ToString());

                    decimal cPLN = 0;
                    if(doksp_id!=0)
                        cPLN = Math.Round(c * decimal.Parse(dtDok.Rows[0]["kurs"].ToString()), 2,MidpointRounding.AwayFromZero);

                    if(zbiorcza_id!=0)
                        cPLN = decimal.Parse(dtDok.Rows[0]["netto_PLN"].ToString()) + decimal.Parse(dtDok.Rows[0]["vat_PLN"].ToString());



                    // Kind 'Z' is stored with negative amounts, the same sign rule
                    // StworzDokumentRozliczenia applies on insert, so a refresh keeps the sign.
                    if (rodzaj_dok == "Z")
                    {
                        c = -c;
                        cPLN = -cPLN;
                    }
                    
                    cmd.Parameters.AddWithValue("wart", c);
                    cmd.Parameters.AddWithValue("wartPLN", cPLN);

                    if (doksp_id != 0)
                        cmd.Parameters.AddWithValue("did", doksp_id);
                    if (zbiorcza_id != 0)
                        cmd.Parameters.AddWithValue("zbid", zbiorcza_id);

                    cmd.Parameters.AddWithValue("fadost", dtDok.Rows[0]["nr_fakt_dostawcy"].ToString());
                    cmd.Parameters.AddWithValue("uwagi", dtDok.Rows[0]["uwagi"].ToString());

                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
		/// Zapisuje splate dla wierzytelnosci
		/// </summary>
		public bool ZapiszSplate(int wierz_id, decimal wartosc, decimal wartoscPLN, DateTime dataSplaty,bool splata_calkowita, 
								char import, int uzyt_id, int nrSposobuPlatnosci)
		{
			// Records one payment in its own transaction on a new connection. Any error rolls
			// back, is logged and yields false rather than an exception.
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				PgSqlTransaction trns = conn.BeginTransaction();
				try 
				{
					ZapiszSplate(wierz_id,wartosc,wartoscPLN,dataSplaty,splata_calkowita,
						import,uzyt_id,nrSposobuPlatnosci, conn);

					trns.Commit();
					return true;		
				}
				catch(Exception ex)
				{
					trns.Rollback();
					SVLog _log = new SVLog();
					_log.ZapiszBlad("ZapiszSplate", "wierz_id" + wierz_id.ToString(),ex);
					return false;
				}
			}
		}
        /// <summary>
        /// Zapisuje splate dla wierzytelnosci importu ewa
        /// </summary>
        public char ZapiszSplateImport(int wierz_id, decimal wartosc, decimal wartoscPLN, DateTime dataSplaty, bool splata_calkowita,
                                char import, int uzyt_id)
        {
            // Import variant that returns a status character. 'o' means the payment was saved. 's'
            // means the row is already fully settled ('T') and nothing was written. 'b' means an
            // error, after rollback and logging. The payment method is not stored; it is passed on
            // as 0.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trns = conn.BeginTransaction();
                try
                {
                    // ExecuteScalar on an unknown wierz_id returns null, so ToString throws and
                    // the result is 'b'.
                    PgSqlCommand cmdEx = new PgSqlCommand("select splacona from wierzytelnosc where wierz_id=" + wierz_id.ToString(), conn);
                    string ex_spl = cmdEx.ExecuteScalar().ToString();
                    if (ex_spl != "T")
                    {
                        ZapiszSplate(wierz_id, wartosc, wartoscPLN, dataSplaty, splata_calkowita,
                                import, uzyt_id, conn);

                        trns.Commit();
                        return 'o';
                    }
                    else return 's';
                }

                catch (Exception ex)
                {
                    trns.Rollback();
                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("ZapiszSplate", "wierz_id" + wierz_id.ToString(), ex);
                    return 'b';
                }
            }
        }
		/// <summary>
		/// Zapisuje splatę dla wierzytelności
		/// </summary>
		/// <param name="wierz_id"></param>
		/// <param name="wartosc"></param>
		/// <param name="dataSplaty"></param>
		/// <param name="splata_calkowita"></param>
		private void ZapiszSplate(int wierz_id, decimal wartosc, decimal wartoscPLN, DateTime dataSplaty, bool splata_calkowita, 
								char import, int uzyt_id, PgSqlConnection conn)
		{
			// Passes 0 as the payment method, which leaves nr_sposobu_platnosci out of the insert.
			ZapiszSplate(wierz_id,wartosc, wartoscPLN, dataSplaty, splata_calkowita,import,uzyt_id,0,conn);
		}
        /// <summary>
        /// Zapisuje splatę dla wierzytelności
        /// </summary>
        /// <param name="wierz_id"></param>
        /// <param name="wartosc"></param>
        /// <param name="dataSplaty"></param>
        /// <param name="splata_calkowita"></param>
        public void ZapiszSplate(int wierz_id, decimal wartosc, decimal wartoscPLN, DateTime dataSplaty, bool splata_calkowita,
                                char import, int uzyt_id, int nrSposobuPlatnosci, PgSqlConnection conn)
        {
            // Inserts the payment row, then updates the parent register row on the caller's
            // connection. The caller provides the transaction, because both statements must
            // succeed to keep splacona_kwota equal to the sum of active payments.
            string query = @"insert into wierzytelnosc_splata 
										({0}) 
									values 
										({1})";

            // string.Format fills in the column list and the value list; nr_sposobu_platnosci is
            // included only for positive ids.
            if (nrSposobuPlatnosci > 0)
                query = string.Format(query, @"wierz_id,data_splaty,wartosc,wartosc_pln,import, uzyt_id, nr_sposobu_platnosci",
                    @":wid,:data,:wart,:wartpln,:import, :uzid, :nr_sposobu_platnosci");
            else
                query = string.Format(query, @"wierz_id,data_splaty,wartosc,wartosc_pln,import, uzyt_id",
                    @":wid,:data,:wart,:wartpln,:import, :uzid");

            // Amounts are added to the running totals, not replaced. Example: splacona_kwota 50
            // plus a payment of 30 becomes 80.
            string update_q = @"update wierzytelnosc set splacona = :spl,data_splaty = :data,splacona_kwota = splacona_kwota + :wart,
									splacona_kwota_pln = splacona_kwota_pln + :wartPLN where wierz_id = :wid";

            PgSqlCommand cmd = new PgSqlCommand(query, conn);

            cmd.Parameters.AddWithValue("wid", wierz_id);
            cmd.Parameters.AddWithValue("data", dataSplaty);
            cmd.Parameters.AddWithValue("wart", wartosc);
            cmd.Parameters.AddWithValue("wartpln", wartoscPLN);
            cmd.Parameters.AddWithValue("import", import);
            cmd.Parameters.AddWithValue("uzid", uzyt_id);

            if (nrSposobuPlatnosci > 0)
                cmd.Parameters.AddWithValue("nr_sposobu_platnosci", nrSposobuPlatnosci);

            cmd.ExecuteNonQuery();

            // A full payment marks the row 'T' and stores the payment date. A partial one marks it
            // 'C' and stores DateTime.MinValue, which ZwrocWierzytelnosciStrona later replaces
            // with the latest payment's date.
            if (splata_calkowita)
            {
                cmd.CommandText = update_q;

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("spl", 'T');
                cmd.Parameters.AddWithValue("data", dataSplaty);
                cmd.Parameters.AddWithValue("wid", wierz_id);
                cmd.Parameters.AddWithValue("wart", wartosc);
                cmd.Parameters.AddWithValue("wartPLN", wartoscPLN);

                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = update_q;

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("spl", 'C');
                cmd.Parameters.AddWithValue("data", DateTime.MinValue);
                cmd.Parameters.AddWithValue("wid", wierz_id);
                cmd.Parameters.AddWithValue("wart", wartosc);
                cmd.Parameters.AddWithValue("wartPLN", wartoscPLN);

                cmd.ExecuteNonQuery();
            }
        }
		/// <summary>
		/// Usuwa wszytskie splaty dla wierzytelności podanej jako parametr metody
		/// </summary>
		/// <param name="wierz_id"></param>
		/// <returns></returns>
		public bool UsunSplatyWierzytelnosci(int wierz_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Hard-deletes every payment of the row and resets it to unpaid ('N') with zero
				// totals. Both statements run in one transaction, so the row and its payments
				// never disagree.
				string query = " delete from wierzytelnosc_splata where wierz_id = :wid";

				string update_q = @"update wierzytelnosc set splacona = 'N',splacona_kwota = 0, splacona_kwota_pln = 0 
                                        where wierz_id = :wid";
				PgSqlTransaction trans = conn.BeginTransaction();
				try 
				{					
					PgSqlCommand cmd = new PgSqlCommand(query,conn);
					cmd.Parameters.AddWithValue("wid", wierz_id);
					cmd.ExecuteNonQuery();

                    cmd.CommandText = update_q;
					cmd.Parameters.Clear();

					cmd.Parameters.AddWithValue("wid", wierz_id);
					cmd.ExecuteNonQuery();

					trans.Commit();
					return true;
				}
				catch(Exception ex)
				{
					trans.Rollback();
					SVLog _log = new SVLog();
					_log.ZapiszBlad("UsunSplatyWierzytelnosci","Wierz_id = "+wierz_id,ex);
					return false;
				}
			}
		}
        /// <summary>
        /// Usuwa wszytskie splaty wierzytelności dokumentu podanego jako parametr metody
        /// </summary>
        /// <param name="doksp_id"></param>
        /// <returns></returns>
        internal bool UsunSplatyDokumentu(int doksp_id, PgSqlConnection conn)
        {
            // Payments are deleted only for the document's rows of type 'W', while the reset below
            // applies to all its rows. Runs on the caller's connection without its own
            // transaction; errors are logged and returned as false.
            string query = @" delete from wierzytelnosc_splata w where wierz_id in (select wierz_id from wierzytelnosc where doksp_id=" + doksp_id.ToString() + " and typ='W')";

            string update_q = @"update wierzytelnosc set splacona = 'N',splacona_kwota = 0, splacona_kwota_pln = 0 
                                        where doksp_id = :dokspid";
            try
            {
                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                cmd.ExecuteNonQuery();

                cmd.CommandText = update_q;
                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("dokspid", doksp_id);
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                SVLog _log = new SVLog();
                _log.ZapiszBlad("UsunSplatyDokumentu", "doksp_id = " + doksp_id, ex);
                return false;
            }
            
        }
		/// <summary>
		/// Usuwa wszytskie splaty dla wierzytelności podanej jako parametr metody
		/// </summary>
		/// <param name="wierz_id"></param>
		/// <returns></returns>
		public bool UsunSplatyWierzytelnosciNew(int wierz_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Unlike UsunSplatyWierzytelnosci, both statements skip a row already marked 'T',
				// so a fully settled row keeps its payments and totals. The delete checks this
				// through the NOT EXISTS subquery.
				string query = " delete from wierzytelnosc_splata where wierz_id = :wid and not exists (select * from wierzytelnosc where wierz_id=:wid and splacona='T')";

				string update_q = @"update wierzytelnosc set splacona = 'N',splacona_kwota = 0, splacona_kwota_pln = 0 
                                        where wierz_id = :wid and splacona<>'T'";
				PgSqlTransaction trans = conn.BeginTransaction();
				try 
				{					
					PgSqlCommand cmd = new PgSqlCommand(query,conn);
					cmd.Parameters.AddWithValue("wid", wierz_id);
					cmd.ExecuteNonQuery();

					cmd.CommandText = update_q;
					cmd.Parameters.Clear();

					cmd.Parameters.AddWithValue("wid", wierz_id);
					cmd.ExecuteNonQuery();

					trans.Commit();
					return true;
				}
				catch(Exception ex)
				{
					trans.Rollback();
					SVLog _log = new SVLog();
					_log.ZapiszBlad("UsunSplatyWierzytelnosci","Wierz_id = "+wierz_id,ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Usuwa splate z tabeli wierzytelnosc_splata
		/// </summary>
		public bool UsunSplate(int splata_id, int wierz_id, char splacona_wierz, int uzyt_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				return UsunSplate(splata_id,wierz_id,splacona_wierz,uzyt_id,conn);
			}
		}
		/// <summary>
		/// Usuwa splate z tabeli wierzytelnosc_splata
		/// </summary>
		public bool UsunSplate(int splata_id, int wierz_id, char splacona_wierz, int uzyt_id, PgSqlConnection conn)
		{
			// odczytujemy dane splaty
			string sq_dSplata = "select * from wierzytelnosc_splata where splata_id="+ splata_id.ToString();
			// The payment row is read before the transaction starts. An unknown splata_id yields
			// no row, and indexing Rows[0] throws outside the try block.
			DataSet ds = new DataSet();
			new PgSqlDataAdapter(sq_dSplata, conn).Fill(ds);
			DataRow dr = ds.Tables[0].Rows[0];


			// Soft delete: the payment stays in the table with status 'S', the deleting user and a
			// timestamp, and the list queries skip it.
			string query = " update wierzytelnosc_splata set status = 'S',uzyt_id_skasowal= :uz_id, data_skasowania=current_timestamp " +
							" where splata_id = :spl_id";

			// The payment's own wartosc and wartosc_pln are subtracted from the totals. The new
			// splacona status is not computed here; it comes from splacona_wierz supplied by the
			// caller.
			string update_q = @"update wierzytelnosc set splacona = :spl,splacona_kwota = splacona_kwota - :wart, splacona_kwota_pln = splacona_kwota_pln - :wartpln
                                    where wierz_id = :wid";
			PgSqlTransaction trans = conn.BeginTransaction();
			try 
			{					
				PgSqlCommand cmd = new PgSqlCommand(query,conn);
				cmd.Parameters.AddWithValue("spl_id", splata_id);
				cmd.Parameters.AddWithValue("uz_id", uzyt_id);
				cmd.ExecuteNonQuery();

				cmd.CommandText = update_q;
				cmd.Parameters.Clear();

				cmd.Parameters.AddWithValue("spl",splacona_wierz);
				cmd.Parameters.AddWithValue("wid", wierz_id);
				cmd.Parameters.AddWithValue("wart", dr["wartosc"]);
				cmd.Parameters.AddWithValue("wartpln", dr["wartosc_pln"]);
				cmd.ExecuteNonQuery();

				trans.Commit();
				return true;
			}
			catch(Exception ex)
			{
				trans.Rollback();
				SVLog _log = new SVLog();
				_log.ZapiszBlad("UsunSplate","wierz_id"+wierz_id.ToString()+"splata_id"+splata_id.ToString(),ex);
				return false;
			}
		}
		/// <summary>
		/// Zwraca informacje o nadplacie kontrahenta
		/// </summary>
		public decimal ZwrocNadplateKontrahenta(int KontrId)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// A contractor's overpayment is an open register row of type 'N' whose
				// splacona_kwota holds the amount. Returns 0 when there is none; with several open
				// rows, only the first one read is used.
				PgSqlCommand cmd = new PgSqlCommand(@"select splacona_kwota from wierzytelnosc 
										where kontr_id = :kid and typ = 'N' and splacona = 'N'",conn);

				cmd.Parameters.AddWithValue("kid", KontrId);

				decimal rVal = 0;

				PgSqlDataReader dr = cmd.ExecuteReader();

				if(dr.Read() && dr.IsDBNull(0) == false)
				{
					rVal = dr.GetDecimal(0);
				}
				dr.Close();

				return rVal;
			}
		}
		/// <summary>
		/// Zapisuje nadplate kontrahenta.
		/// </summary>
		/// <param name="KontrId"></param>
		/// <param name="Wplacono"></param>
		public void ZapiszNadplateKontrahenta(int KontrId, decimal Wplacono, PgSqlConnection conn)
		{
			// Kasujemy poprzednia nadplate kontrahentaa
			string q_del = "update wierzytelnosc set splacona = 'T' where typ = 'N' and kontr_id = :kid ";

			// Marks every existing overpayment row of the contractor as 'T' before inserting the
			// new one, so the newly inserted row is the only one this call leaves open.
			PgSqlCommand cmd = new PgSqlCommand();
			cmd.Connection = conn;

			cmd.CommandText = q_del;
			cmd.Parameters.AddWithValue("kid", KontrId);

			cmd.ExecuteNonQuery();

			// The new 'N' row has no document or note; Wplacono goes into splacona_kwota.
			ZapiszRozliczenie(0, 0, KontrId, 'N', Wplacono,  conn);
		}
		/// <summary>
		/// Zapisuje nadplate kontrahenta.
		/// </summary>
		/// <param name="KontrId"></param>
		/// <param name="Wplacono"></param>
		public void ZapiszNadplateKontrahenta(int KontrId, decimal Wplacono)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				ZapiszNadplateKontrahenta(KontrId,Wplacono, conn);
			}
		}
		/// <summary>
		/// Aktualizuje nadplate
		/// </summary>
		/// <param name="KontrId"></param>
		/// <param name="nadplata"></param>
		/// <param name="splacona"></param>
		public void AktualizujNadplateKontrahenta(int KontrId, decimal nadplata, char splacona)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Changes the amount and status of the open overpayment. Passing 'T' closes it,
				// and ZwrocNadplateKontrahenta then returns 0.
				PgSqlCommand cmd = new PgSqlCommand(@"update wierzytelnosc set splacona_kwota = :wart, splacona = :spl
													where typ = 'N' and splacona = 'N' and kontr_id = :kid",conn);

				cmd.Parameters.AddWithValue("wart", nadplata);
				cmd.Parameters.AddWithValue("kid", KontrId);
				cmd.Parameters.AddWithValue("spl",splacona);
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Zwraca rodzaj platnosci jako tablica charów gotówka/rozliczenia
		/// </summary>
		internal char[] ZwrocRodzajPlatnosci(int nr_plat, PgSqlConnection conn)
		{
			// Returns [gotowka, rozliczenia] for the payment method. The row must exist, because
			// the result of Read is not checked, and each flag must be exactly one character for
			// char.Parse.
			PgSqlDataReader dr = new PgSqlCommand(@"select gotowka, rozliczenia from s_sposob_platnosci 
										where nr_sposobu_platnosci = "+ nr_plat.ToString(),conn).ExecuteReader();
			dr.Read();

			char[] rVal = new char[2]{
				char.Parse(dr.GetValue(dr.GetOrdinal("gotowka")).ToString()),
				char.Parse(dr.GetValue(dr.GetOrdinal("rozliczenia")).ToString())};

			dr.Close();
			return rVal;
		}

		/// <summary>
		/// Aktualizuje sposob płatności
		/// </summary>
		/// <returns></returns>
		internal int AktualizujSposobPlatnosci(int doksp_id, string rodzaj, int nr_sposobu_plat, PgSqlConnection conn)
		{
			char obl_typ = ' ';
	
			// Sets the register type from the method's rozliczenia flag. Only the value 'D' is
			// remapped by document kind: F, K, T or G give 'W', and D or Z give 'Z'. When both
			// tests match, the second wins, so kind "FZ" gives 'Z'. Any other kind keeps 'D'.
			// Returns the number of rows updated.
			char[] rodz_platnosci = ZwrocRodzajPlatnosci(nr_sposobu_plat, conn);

			PgSqlCommand cmd = new PgSqlCommand("update wierzytelnosc set typ = :typ, nr_sposobu_platnosci=:sposobplat where doksp_id = :dokspid",
				conn);

			cmd.Parameters.AddWithValue("dokspid",doksp_id);
			cmd.Parameters.AddWithValue("sposobplat",nr_sposobu_plat);

			obl_typ = rodz_platnosci[1];

			if(obl_typ == 'D')
			{
				// wystawiamy znacznik jako wierzytelnosc przy fv zwykłej i fv od dostawcy korekcie sprzedaży
				if(rodzaj.IndexOfAny(new char[]{ 'F','K','T','G'}) != -1)
					obl_typ = 'W';
				// wystawiamy rozliczenie jako nadplate w korekcie zakupu
				if(rodzaj.IndexOfAny(new char[]{ 'D','Z'}) != -1)
					obl_typ = 'Z';
			}


			cmd.Parameters.AddWithValue("typ",obl_typ);


			return cmd.ExecuteNonQuery();
		}
		/// <summary>
		/// Tworzy dokument rozliczenia na podstawie podanych danych
		/// </summary>
		internal void StworzDokumentRozliczenia(int dokSp_id, string rodzaj_Dok, int uzyt_id, PgSqlConnection conn)
		{
			// Creates the register row for a new document and, for cash payment methods, settles
			// it at once. Errors are logged with the document id and rethrown, so the caller's
			// surrounding work also fails.
			try
			{
                // ustaw typ wg ktorego potem sie dokonuje saldowania na faktttce (w/z)
                char obl_typ = ' ';
                // Default type from the kind: F, K, @ or G give 'W', and D, Z or '{' give 'Z'.
                // With no match it stays a space. The payment method can override it further down.
                if (rodzaj_Dok.IndexOfAny(new char[] { 'F', 'K', '@', 'G' }) != -1)
                    obl_typ = 'W';
                // wystawiamy rozliczenie jako nadplate w korekcie zakupu
                if (rodzaj_Dok.IndexOfAny(new char[] { 'D', 'Z', '{' }) != -1)
                    obl_typ = 'Z';

                // pobierz informacje na temat dokumentu
                DataTable dt = ZwrocDaneDlaWierzytelnosci(dokSp_id, rodzaj_Dok == "@", conn);
                

                DataRow drDok = dt.Rows[0];

                // pobierz informacje pod sposobie platnosci
                if (!rodzaj_Dok.Contains('D') && !(drDok["status"].ToString() == "W"))
                    return;

                char[] rodzaj_platnosci = ZwrocRodzajPlatnosci(int.Parse(drDok["nr_sposobu_platnosci"].ToString()), conn);

                decimal wartosc = decimal.Parse(drDok["wartosc"].ToString());
                decimal wartoscPLN = decimal.Parse(drDok["wartoscPLN"].ToString());
                // zapisz rozliczenie
				int Kontr_id = 0;
				
				// może być puste dla korekty
				if(drDok.IsNull("kontr_id") == false)
					Kontr_id = int.Parse(drDok["kontr_id"].ToString());
				
                // Kinds containing 'Z' are stored negative in both currencies, so 123.45 becomes
                // -123.45.
                if (rodzaj_Dok.IndexOf('Z') != -1)
                {
                    wartosc = -wartosc;
                    wartoscPLN = -wartoscPLN;
                }
                


                // A rozliczenia flag other than 'D' replaces the type derived from the kind.
                if (rodzaj_platnosci[1] != 'D')
                {
                    obl_typ = rodzaj_platnosci[1];
                }
				int Wierz_new = ZapiszRozliczenie_new(dokSp_id, rodzaj_Dok == "@", Kontr_id, obl_typ, wartosc, wartoscPLN, 0, dt.Rows[0], conn);
				

                // Kinds containing F or G stop here and stay open. Other kinds paid by a cash
                // method (gotowka 'T') get a full payment of their whole value, dated now.
                if (rodzaj_Dok.IndexOfAny(new char[] { 'F', 'G' }) != -1)
                    return;

                if (rodzaj_platnosci[0] == 'T')
                {
                    ZapiszSplate(Wierz_new, wartosc, wartoscPLN, DateTime.Now, true, 'N', uzyt_id, conn);
                }
			}
			catch(Exception ex)
			{
				SVLog _log = new SVLog();
				_log.ZapiszBlad("StworzDokumentRozliczenia","doksp_id"+dokSp_id, ex);
				throw;
			}
        }

		/// <summary>
		/// Zwraca wierzytelności kontrahentów dostarczonych w argumencie
		/// </summary>
		public DataTable ZwrocWierzytelnosciKontrahenta(int[] kontr_id, int obsluga_id, int sposob_plat)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				return ZwrocWierzytelnosciKontrahenta(kontr_id, obsluga_id, sposob_plat, conn);
			}
		}
		/// <summary>
		/// Zwraca wierzytelności kontrahentów dostarczonych w argumencie
		/// </summary>
		private DataTable ZwrocWierzytelnosciKontrahenta(int[] kontr_id, int obsluga_id, int sposob_plat, PgSqlConnection conn)
		{
			// Lists open items: register rows not marked 'T', with remaining amounts wartosc -
			// splacona_kwota in both currencies. The first part covers sales documents whose
			// payment method has zadluzajacy 'T' and whose type is not Z or K. The second part
			// covers collective corrections of type 'W', always reported with blokujacy 'T'.
			DataSet ds = new DataSet();

			string s_plat ="";
			if(sposob_plat > 0)
				s_plat = " and w.nr_sposobu_platnosci="+ sposob_plat.ToString();

			string contratori = " (";
            // A non-zero obsluga_id selects contractors by nr_obslugi through a subquery and
            // ignores kontr_id. Otherwise the ids form a literal list, e.g. {3, 7} gives " (3,7)",
            // and at least one id is needed.
            if (obsluga_id != 0)
                contratori += "select kontr_id from kontrahent where nr_obslugi = " + obsluga_id.ToString();
            else
            {
                foreach (int k in kontr_id)
                {
                    contratori += ((decimal)k).ToString() + ",";
                }
                contratori = contratori.Remove(contratori.Length - 1);
            }
			
            contratori += ")";

            // to var tak jest - wazna jest sortowanie!!!! dlatego trzeba ilość i sortowanie !!!!
			new PgSqlDataAdapter(@"select w.typ, 
									w.doksp_id,
									w.data_wystawienia,  
									date(w.TERMIN_PLATNOSCI)- date(w.daTA_wystawienia) as TERMIN,
									date(w.TERMIN_PLATNOSCI) DATA_PLATNOSCI,
									w.numer,
									wartosc - splacona_KWOTA as wartosc,
									wartoscPLN - splacona_KWOTA_PLN as wartosc_pln,
									w.kontr_skrot,
									w.uwagi, 
									ds.nr_sposobu_platnosci, 
									wierz_id,
									w.numer_przewozowy,
                                    ds.blokujacy
								from wierzytelnosc w, 
									 dokument_sp ds,
									s_sposob_platnosci sp
							   where splacona <> 'T'
									and sp.nr_sposobu_platnosci = ds.nr_sposobu_platnosci	 
								 and w.typ not in ('Z','K')	
									and sp.zadluzajacy='T'
								 and W.DOKSP_ID = ds.doksp_id 
								 and w.KONTR_id in "+ contratori + s_plat + @"
								union all	
								select w.typ, 
									   w.doksp_id,
									   w.data_wystawienia,  
									   date(w.TERMIN_PLATNOSCI)- date(w.daTA_wystawienia) as TERMIN,
									   date(w.TERMIN_PLATNOSCI) DATA_PLATNOSCI,
									   w.numer,
									   wartosc - splacona_KWOTA as wartosc,
									   wartoscPLN - splacona_KWOTA_PLN as wartosc_pln,
									   w.kontr_skrot,
									   w.uwagi, 
									   zk.NR_SPOSOBU_PLATNOSCI,
									   wierz_id,
									   w.numer_przewozowy, 
                                        'T' as blokujacy
								from wierzytelnosc w, 
									 korekta_zbiorcza  zk
								where splacona <> 'T' 
								  and w.typ = 'W'	
								  and W.ZBIORCZA_ID = zk.zbiorcza_id 
								  and w.KONTR_id in " + contratori + s_plat +
               " order by wierz_id  desc", conn).Fill(ds);
										

			return ds.Tables[0];
		}
		/// <summary>
		/// Zwraca informacje na temat rozliczenia
		/// </summary>
		
		public string ZwrocInformacjeRozliczenie(int doksp_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Reads only the document's own row (nota_id null). The result joins
				// termin_platnosci, data_splaty, splacona, wartosc and splacona_kwota with '|' in
				// that order, in default text form, and is empty when no row exists.
				PgSqlCommand cmd	= new PgSqlCommand("select termin_platnosci, data_splaty, splacona, wartosc, splacona_kwota from WIERZYTELNOSC where nota_id is null and doksp_id = :did",conn);
				cmd.Parameters.AddWithValue("did", doksp_id);

				string rVal = "";
				PgSqlDataReader dr = cmd.ExecuteReader();
				if(dr.Read())
				{
					rVal = dr.GetValue(dr.GetOrdinal("termin_platnosci")) + "|" + 
						dr.GetValue(dr.GetOrdinal("data_splaty")) + "|" + 
						dr.GetValue(dr.GetOrdinal("splacona")) + "|" + 
						dr.GetValue(dr.GetOrdinal("wartosc")) + "|" +
                        dr.GetValue(dr.GetOrdinal("splacona_kwota"));
				}

				return rVal;
			}
		}
        #region nota kaucyjna

        /// <summary>
        /// Tworzy dokument rozliczenia na podstawie not kaucyjnych
        /// </summary>
        internal void StworzDokumentRozliczeniaKaucji(int nota_id, bool kompensuj, string rodzaj, int uzyt_id, PgSqlConnection conn)
        {
                // Reads the deposit note's contractor, document and payment method flags. A method
                // with kasa 'T' leads to a cash document through SVKasa. Otherwise a register row
                // is created, with type 'P' when polcard is 'T' and 'K' in any other case. An
                // unknown nota_id sets neither flag, and nothing is written.
                string q_dok_id = @"select ds.kontr_id,nk.nr_sposobu_platnosci, sp.kasa, sp.polcard, nk.wartosc, ds.doksp_id 
								from nota_kaucyjna nk, dokument_sp ds, s_sposob_platnosci sp
								where nk.doksp_id = ds.doksp_id 
								and nk.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
								and nota_id = :nkid";
                PgSqlCommand cmd_doc_id = new PgSqlCommand(q_dok_id, conn);
                cmd_doc_id.Parameters.AddWithValue("nkid", nota_id);

                int kontr_id = 0;
                int doc_id = 0;
                bool t_wierz = false;
                bool t_kasa = false;
                decimal wartosc = 0;
                char dod = 'K';



                PgSqlDataReader dr = cmd_doc_id.ExecuteReader();
                if (dr.Read())
                {
                    // The contractor may be null; 0 is then passed on and ZapiszRozliczenie stores
                    // NULL.
                    if (dr.IsDBNull(dr.GetOrdinal("kontr_id")) == false)
                        kontr_id = int.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());

                    doc_id = int.Parse(dr.GetValue(dr.GetOrdinal("doksp_id")).ToString());
                    if (dr.GetValue(dr.GetOrdinal("kasa")).ToString() == "T")
                        t_kasa = true;
                    else
                        if (dr.GetValue(dr.GetOrdinal("polcard")).ToString() == "T")
                        {
                            t_wierz = true;
                            dod = 'P';
                        }
                        else
                            t_wierz = true;
                    wartosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("wartosc")).ToString());
                }
                dr.Close();


                if (t_wierz)
                {
                    // The new row for the note starts with nothing paid.
                    int nWierz = ZapiszRozliczenie(doc_id, nota_id, kontr_id, dod, 0, conn);

                    // Compensation for kind '$'. The note's value is booked as a negative full
                    // payment on its own new row, and as a positive payment on the register row of
                    // the linked note found through nota_pozycja.
                    if (kompensuj && (rodzaj == "$"))
                    {
                        string q_ver_id = @"select distinct wierz_id, nko.wartosc from  nota_POZYCJA np, NOTA_KAUCYJNA nko, WIERZYTELNOSC w
										where NP.NOTA_O_ID = NKO.NOTA_ID
										and  NKO.NOTA_ID= w.nota_id
										and nota_u_id = :nkid";

                        PgSqlCommand cmd_ver_id = new PgSqlCommand(q_ver_id, conn);
                        cmd_ver_id.Parameters.AddWithValue("nkid", nota_id);
                        decimal paid = 0;

                        int verificationW = 0;
                        dr = cmd_ver_id.ExecuteReader();

                        if (dr.Read())
                        {
                            verificationW = int.Parse(dr.GetValue(dr.GetOrdinal("wierz_id")).ToString());
                            paid = decimal.Parse(dr.GetValue(dr.GetOrdinal("wartosc")).ToString());
                        }
                        dr.Close();


                        ZapiszSplate(nWierz, -wartosc,0, DateTime.Now, true, 'N', uzyt_id, conn);
                        // The linked row counts as settled when its note value minus this amount
                        // is zero or less. With 100 and 40 it becomes partly paid ('C'); with 100
                        // and 100 it becomes settled ('T').
                        ZapiszSplate(verificationW, wartosc,0, DateTime.Now, (paid - wartosc <= 0 ? true : false), 'N', uzyt_id, conn);
                    }

                }
                if (t_kasa)
                {
                    SVKasa kasa = new SVKasa();
                    kasa.StworzDokumentKasowyDlaKaucji(nota_id, uzyt_id, conn);
                }
        }
        #endregion

		/// <summary>
		/// metoda do kasowania wierzytelnosci - jeżeli nie posiada splat to po prostu kasuje
		/// </summary>
		/// <param name="dokid"></param>
		internal void UsunWierzytelnosc(int doksp_id, int zbiorcza_id, PgSqlConnection conn)
		{
			// Deletes the register row of a document or collective correction together with all
			// its payments. If both ids are 0, or no row is found, it returns without deleting.
			int dok_id = 0;
			string sq_dek_id = "select wierz_id from wierzytelnosc where ";
			if(doksp_id != 0)
			{
				sq_dek_id += " doksp_id  = :dokid";
				dok_id = doksp_id;
			}
			if(zbiorcza_id != 0)
			{
				sq_dek_id += " zbiorcza_id = :dokid";
				dok_id = zbiorcza_id;
			}
			if(dok_id == 0)
				return;

			int wierz_id = 0;
			PgSqlCommand cmd_dek_id = new PgSqlCommand(sq_dek_id, conn);
			cmd_dek_id.Parameters.AddWithValue("dokid",dok_id);

			Object ret = cmd_dek_id.ExecuteScalar();

            if (ret != null && ret.ToString() != "")
            {
                int.TryParse(ret.ToString(), out wierz_id);
            }

			if(wierz_id == 0)
				return;

			// najpierw kas
			PgSqlCommand cmd_wierz = new PgSqlCommand("delete from wierzytelnosc_splata where wierz_id in (" + sq_dek_id + ")", conn);
			cmd_wierz.Parameters.AddWithValue("dokid",dok_id);
			cmd_wierz.ExecuteNonQuery();

			// teraz polcua
			cmd_wierz = new PgSqlCommand("delete from wierzytelnosc where wierz_id in (" + sq_dek_id + ")", conn);
			cmd_wierz.Parameters.AddWithValue("dokid",dok_id);
			cmd_wierz.ExecuteNonQuery();
		}

		/// <summary>
		/// Zapisuje w wierzytelności podany numer przewozowy
		/// </summary>
		/// <param name="lista_wierz"></param>
		/// <param name="numer"></param>
		/// <returns></returns>
		public bool ZapiszNumerPrzewozowy(int[] lista_wierz, string numer)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Sets one transport number on all listed rows through a literal IN list. The list
				// must not be empty, since Remove(-1) would throw before the try block.
				string q_nup = "update wierzytelnosc set numer_przewozowy=:numer where wierz_id in (";
				
				foreach(int w_id in lista_wierz)
					q_nup += w_id.ToString()+",";
				q_nup = q_nup.Remove(q_nup.LastIndexOf(","));
				q_nup += ")";

				PgSqlTransaction trans = conn.BeginTransaction();
				try
				{
					PgSqlCommand command = new PgSqlCommand(q_nup,conn);
					command.Parameters.AddWithValue("numer",numer);
					command.ExecuteNonQuery();
					trans.Commit();
					return true;
	
				}
				catch(Exception ex)
				{
					trans.Rollback();
					SVLog _log = new SVLog();
					_log.ZapiszBlad("ZapiszNumerPrzewozowy","",ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Zwraca numer przewozowy dla wybranego dokumentu
		/// </summary>
		public String ZaladujNumerPrzewozowy(int doksp_id, out int wierz_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Reads the number from the document's register row. If there is no such row it
				// falls back to dokument_sp, and wierz_id stays 0. A null number gives an empty
				// string.
				PgSqlCommand command = new PgSqlCommand(@"select numer_przewozowy, wierz_id from wierzytelnosc where doksp_id="
					+doksp_id.ToString(),conn);

				PgSqlDataReader dr = command.ExecuteReader();
				string rVale ="";
				wierz_id = 0;
				if(dr.HasRows)
				{
					dr.Read();
					if(dr.IsDBNull(0) == false)
						rVale = dr.GetString(0);
					// The second column is read as a decimal and cast to int.
					wierz_id = (int)dr.GetDecimal(1);
				}
				else
				{
					PgSqlCommand c = new PgSqlCommand("select numer_przewozowy from dokument_sp where doksp_id="+ doksp_id.ToString(),conn);
					dr = c.ExecuteReader();
					if(dr.HasRows)
					{
						dr.Read();
						if(dr.IsDBNull(0) == false)
							rVale = dr.GetString(0);
					}
				}
		
				return rVale;
			}
		}

		/// <summary>
		/// metoda sprawdzająca czy dokument o numerze "Zamówienie, faktura" 
		/// itp jest opłacony
		/// </summary>
		/// <param name="nr_dok"></param>
		/// <returns>Typ faktury N/T/C</returns>
		public string SprawdzCzySplacone(String nr_dok)
		{
			using (PgSqlConnection conn = GetConnectionPostG())	
			{
				// Returns splacona of the first row with that number. Returns "N" when IsNotEmpty
				// rejects the result, for example when no row was found.
				PgSqlCommand command = new PgSqlCommand(@"select splacona from wierzytelnosc where numer=:numer",
					conn);
				command.Parameters.AddWithValue("numer", nr_dok);

				object ob_spl = command.ExecuteScalar();

				if(ob_spl.IsNotEmpty())
					return ob_spl.ToString();
				
				return "N";
			}			
		}   
        #region Payment Controller
        /// <summary>
        /// Method build a query to {get debt} for a specific payment
        /// </summary>
        /// <param name="isnr_sposobu_platnosci"> check: Is PaymentMethodID exists? </param>
        /// <returns> Return the debt query </returns>
        private string QueryForDebt(Boolean isnr_sposobu_platnosci)
        {
            // Base report query that joins register rows to their payments. It keeps partly or
            // fully paid rows whose payment date lies between dateFrom and dateTo, optionally for
            // one payment method. It ends with "w.typ in ", so the caller must append a list in
            // parentheses. nr_sposobu_platnosci here comes from the payment, not the register row.
            string query = @"select w.wierz_id, w.doksp_id, w.numer,
            w.termin_platnosci, w.splacona,
            w.import,w.typ, w.data_splaty,
            w.data_wystawienia,'' as numer_sp,
            w.uwagi,wartoscpln,w.wartosc,
            w.KONTR_skrot,w.kontr_fiks,
            k.nip,w.splacona_kwota,w.kontr_id,
		    w.nr_fakt_dostawcy,w.rodzaj,w.filia_id,
			w.zbiorcza_id,w.splacona_kwota_PLN,
			w.numer_przewozowy,ws.nr_sposobu_platnosci,
            coalesce(dp.numer, ' ') as numerpowiazanego,
            sp.netto,sp.vat
            from wierzytelnosc w
            LEFT OUTER JOIN anonimized_contractors k on w.kontr_id = k.kontr_id
            LEFT OUTER JOIN dokument_sp sp on sp.doksp_id = w.doksp_id 
            LEFT JOIN dokument_sp dp on sp.id_powiazanego = dp.doksp_id
            left join wierzytelnosc_splata ws on w.wierz_id = ws.wierz_id ";

            if (isnr_sposobu_platnosci)

                query += @" where ws.nr_sposobu_platnosci = :paymentMethodID and w.splacona in ('C', 'T') and
                            date(ws.data_splaty) >= :dateFrom
                            and date(ws.data_splaty) <= :dateTo
                            and w.typ in ";

            else
                query += @" where w.splacona in ('C', 'T') and
                            date(ws.data_splaty) >= :dateFrom
                            and date(ws.data_splaty) <= :dateTo
                            and w.typ in ";

            return query;
        }
        /// <summary>
        /// Build a query for int parameter type
        /// </summary>
        /// <param name="prop">Property Type</param>
        /// <param name="whereQuery">Property Type</param>
        private void BuilQueryForIntValue(System.Reflection.PropertyInfo prop, ref string whereQuery)
        {
            // Maps a non-zero int property to its filter clause by property name; names not listed
            // add nothing. RaportDebt binds the matching parameter for each clause.
            switch (prop.Name)
            {
                case "BranchOffice":
                    {
                        whereQuery += " and w.filia_id = :filiaID ";
                        break;
                    }
                case "GuardianContr":
                    {
                        whereQuery += "AND k.nr_obslugi = :nrobslugi";
                        break;
                    }
                case "ContID":
                    {
                        whereQuery += " and w.kontr_id = :kontID ";
                        break;
                    }
            }
        }
        /// <summary>
        /// Build a query for boolean parameter type
        /// </summary>
        /// <param name="prop">Property Type</param>
        /// <param name="whereQuery">Property Type</param>
        private void BuildQueryForBoolValue(System.Reflection.PropertyInfo prop, ref string whereQuery)
        {
            // ContractorActive adds a fixed test. BOContractor compares fiks with the ContBOID
            // value that RaportDebt binds.
            switch (prop.Name)
            {
                case "ContractorActive":
                    {
                        whereQuery += " and k.aktywny = 'T' ";
                        break;
                    }
                case "BOContractor":
                    {
                        whereQuery += " and fiks = :fiks ";
                        break;
                    }
            }
        }

        /// <summary>
        /// Build a query part dynamically based on passed data in reportsCriteria
        /// </summary>
        /// <param name="raportDebtDetalis">data model for report</param>
        /// <returns>Returns a query part</returns>
        private string CreateQuery(RaportDebtDetalis raportDebtDetalis)
        {
            // Walks every public property by reflection, treating nullable types as their
            // underlying type. Clauses are added only for non-zero ints and true booleans, so
            // default values mean no filter.
            string whereQuery = "";
            // iterate throw RaportDebtDetalis properties to find these which are no default values
            foreach (var p in raportDebtDetalis.GetType().GetProperties())
            {
                
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // check property type - Int32
                if (type == typeof(Int32))
                {
                    // Build query for int value if property has a value
                    if ((Int32)GetValueFromPropertyInfo(raportDebtDetalis, p) != 0)
                        BuilQueryForIntValue(p, ref whereQuery);
                }
                // check property type - Boolean
                else if (type == typeof(Boolean))
                {
                    // Build query for boolean value if property has a value
                    if ((Boolean)GetValueFromPropertyInfo(raportDebtDetalis, p) == true)
                        BuildQueryForBoolValue(p, ref whereQuery);
                }
            }
            return whereQuery;
        }

        private Object GetValueFromPropertyInfo(RaportDebtDetalis raportDebtDetalis, System.Reflection.PropertyInfo prop)
        {
            // Ordinary properties have an empty index parameter list, so this reads the plain
            // property value.
            return prop.GetValue(raportDebtDetalis, prop.GetIndexParameters());
        }

        /// <summary>
        /// Binds each report type from the list as a parameter and returns the parameter list
        /// </summary>
        private string BindRaportTypes(string raportType, PgSqlCommand command)
        {
            // Splits a comma list, trims spaces and single quotes, and binds each value as its own
            // parameter; empty parts are skipped. Example: "'W', 'Z'" binds raportTyp0 = W and
            // raportTyp1 = Z and returns ":raportTyp0,:raportTyp1".
            List<string> names = new List<string>();
            foreach (string part in (raportType ?? "").Split(','))
            {
                string value = part.Trim().Trim('\'');
                if (value == "")
                    continue;
                string name = "raportTyp" + names.Count.ToString();
                command.Parameters.AddWithValue(name, value);
                names.Add(":" + name);
            }
            return string.Join(",", names.ToArray());
        }
        /// <summary>
        /// Method build a query to {get debt} for a specific payment
        /// </summary>
        /// <param name="raportDebtDetalis"> Class of data which include search criteria </param>
        /// <returns> Return the list of debt </returns>
        public List<RaportDebt> RaportDebt(RaportDebtDetalis raportDebtDetalis)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand command = new PgSqlCommand();
                command.Connection = conn;

                // Order of assembly: the base query ending in "w.typ in", then the bound type list
                // in parentheses, then the optional clauses. The grouping collapses rows repeated
                // by the payment join, so several payments of one row with the same method give
                // one result row.
                string query = QueryForDebt(raportDebtDetalis.PaymentMethodID > 0) + "(" + BindRaportTypes(Convert.ToString(raportDebtDetalis.RaportType), command) + ")" + CreateQuery(raportDebtDetalis) + " group by w.wierz_id, k.nip, ws.nr_sposobu_platnosci, dp.numer, sp.netto, sp.vat ;";

                command.CommandText = query;

                if (raportDebtDetalis.PaymentMethodID != -1)
                    command.Parameters.Add("paymentMethodID", raportDebtDetalis.PaymentMethodID);

                // The date bounds are always bound; the other parameters only when their clause
                // was added.
                command.Parameters.Add("dateFrom", raportDebtDetalis.DateFrom);
                command.Parameters.Add("dateTo", raportDebtDetalis.DateTo);

                if (raportDebtDetalis.ContID != 0)
                    command.Parameters.Add("kontID", raportDebtDetalis.ContID);

                if (raportDebtDetalis.BranchOffice != 0)
                    command.Parameters.Add("filiaID", raportDebtDetalis.BranchOffice);

                if (raportDebtDetalis.GuardianContr != 0)
                    command.Parameters.Add("nrobslugi", raportDebtDetalis.GuardianContr);

                if (raportDebtDetalis.BOContractor)
                    command.Parameters.Add("fiks", raportDebtDetalis.ContBOID);

                PgSqlDataReader reader = command.ExecuteReader();

                List<RaportDebt> debt = new List<RaportDebt>();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Repaid is true only for 'T', so partly paid 'C' rows are reported as not
                        // repaid.
                        debt.Add(new RaportDebt()
                        {
                            DebtID = reader["wierz_id"].ToInt(),
                            DocSpID = reader["doksp_id"].ToInt(),
                            DebtNumber = reader["numer"].ToString(),
                            DeadlineDate = reader["termin_platnosci"].ToString(),
                            Repaid = reader["splacona"].ToString() == "T" ? true : false,
                            Import = reader["import"].ToString(),
                            TypeW = reader["typ"].ToString(),
                            RepaidDate = reader["data_splaty"].ToString(),
                            CreateDate = reader["data_wystawienia"].ToString(),
                            NumberSP = reader["numer_sp"].ToString(),
                            Comments = reader["uwagi"].ToString(),
                            PLNValue = reader["wartoscpln"].ToDecimal(),
                            KontShot = reader["KONTR_skrot"].ToString(),
                            Value = reader["wartosc"].ToDecimal(),
                            KontFiks = reader["kontr_fiks"].ToString(),
                            KontNip = reader["nip"].ToString(),
                            RepaidValue = reader["splacona_kwota"].ToDecimal(),
                            KontID = reader["kontr_id"].ToInt(),
                            SupplierFvNr = reader["nr_fakt_dostawcy"].ToString(),
                            IDCumulative = reader["zbiorcza_id"].ToInt(),
                            RepaidValuePLN = reader["splacona_kwota_PLN"].ToDecimal(),
                            ShippingNumber = reader["numer_przewozowy"].ToString(),
                            NrPaymentMethod = reader["nr_sposobu_platnosci"].ToInt(),
                            Netto = reader["netto"].ToDecimal(),
                            Vat = reader["vat"].ToDecimal(),
                            Type = reader["rodzaj"].ToString(),
                            FiliaID = reader["filia_id"].ToInt()
                        });
                    }
                }
                return debt;
            }
        }

        /// <summary>
        /// Handles each payment on its own over one shared connection. Returned errors and caught
        /// exceptions are collected, and one failure does not stop the remaining payments. Errors
        /// is always set, and is empty when every payment succeeded.
        /// </summary>
        public ImportPaymentsResponse ImportPayments(Payment[] payments)
        {
            ImportPaymentsResponse result = new ImportPaymentsResponse();

            List<ImportPaymentsResponse.PostPaymentError> errors = new List<ImportPaymentsResponse.PostPaymentError>();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                foreach (var payment in payments)
                {
                    try
                    {
                        ImportPaymentsResponse.PostPaymentError error = PaymentFactory.GetDetailedPayment(payment).ImportPayment(conn);

                        if (error != null) errors.Add(error);
                    }
                    catch (Exception ex)
                    {
                        SVLog log = new SVLog();
                        // The exception message and stack trace are logged, and the reply names
                        // the payment's BillingId.
                        log.ZapiszLog("ImportPayments", "", ex.Message, ex.StackTrace, conn);
                        errors.Add(new ImportPaymentsResponse.PostPaymentError() { Message = string.Format("Payment with gidId = {0} was not saved. Check PBR logs.", payment.BillingId) });
                    }
                }
            }

            result.Errors = errors.ToArray();

            return result;
        }
        /// <summary>
        /// Gets debt by document id
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="documentId">Document Id</param>
        /// <returns>DB Debt object</returns>	
        public Debt GetDebtByDocumentId(PgSqlConnection conn, int documentId)
        {
            // Column aliases match the Debt property names so Dapper can map them. Returns null
            // when the document has no row, and the first row if there are several.
            string query = @"select w.wierz_id as Id, w.splacona_kwota as AmountOfMoneyPayed, w.wartosc as DebtValue 
											from wierzytelnosc w 
											where w.doksp_id = :documentId";

            return conn.Query<Debt>(query, new { documentId }).FirstOrDefault();
        }
        /// <summary>
        /// Gets debt payment
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="debt">DB Debt object</param>
        /// <param name="valueOfMoneyToRemove">Value of money to remove</param>
        /// <returns>DB DebtPayment object</returns>
        public DebtPayment GetDebtPayment(PgSqlConnection conn, Debt debt, decimal valueOfMoneyToRemove)
        {
            // Matches the payment by exact amount and returns the first of several equal ones.
            // Status is not filtered, so rows marked 'S' can match too.
            string query = @"select w_s.splata_id as Id 
										from wierzytelnosc_splata w_s  
										where w_s.wierz_id = :debtId and w_s.wartosc = :valueOfMoneyToRemove";

            return conn.Query<DebtPayment>(query, new {debtId = debt.Id, valueOfMoneyToRemove }).FirstOrDefault();
        }

		/// <summary>
		/// Updates payment in PBR (Enova)
		/// </summary>
		/// <param name="payment">Enova payment object</param>
		public void UpdatePaymentEnova(EnovaPayment payment)
		{
			try
			{
				// Overwrites the paid amounts by document number instead of adding to them, and
				// sets import to 'T'. splacona becomes 'T' only when Remaining is exactly 0,
				// otherwise 'N'. Errors are logged and not rethrown.
				string updateQuery = @"UPDATE wierzytelnosc SET
											import = 'T',
											data_splaty = :paymentDate,
											splacona_kwota = :paymentAmount,
											splacona_kwota_pln = :paymentAmountPLN,
											splacona = :isPaid
										WHERE numer = :docNumber";
					
				string isPaid = payment.Remaining == 0 ? "T" : "N";

				using (PgSqlConnection conn = GetConnectionPostG())
				{
					PgSqlCommand cmd = new PgSqlCommand(updateQuery, conn);
					cmd.Parameters.AddWithValue("paymentDate", payment.ExportDate);
					cmd.Parameters.AddWithValue("paymentAmount", payment.PaymentAmount);
					cmd.Parameters.AddWithValue("paymentAmountPLN", payment.PaymentAmountPLN);
					cmd.Parameters.AddWithValue("isPaid", isPaid);
					cmd.Parameters.AddWithValue("docNumber", payment.DocumentSymbol);
					cmd.ExecuteNonQuery();
				}

				// The payment rows are rewritten only for a positive amount.
				if(payment.PaymentAmount > 0)
					UpdateDebtPaymentsEnova(payment);
			}
			catch(Exception ex)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("UpdatePaymentEnova", "Wystąpił błąd podczas aktualizacji wierzytelności dla dokumentu " + payment.DocumentSymbol, ex);
			}
		}
		/// <summary>
		/// Updates debt in PBR (Enova)
		/// </summary>
		/// <param name="payment">Enova payment object</param>
		public void UpdateDebtPaymentsEnova(EnovaPayment payment)
		{
			try
			{
				// Replaces the document's payments with a single row holding the imported totals,
				// import 'T' and uzyt_id 0. The delete and the insert use separate connections, so
				// the delete is already done when the insert runs.
				string deleteQuery = "DELETE FROM wierzytelnosc_splata WHERE wierz_id = (SELECT wierz_id FROM wierzytelnosc WHERE numer = :docSymbol)";

				string insertQeury = @"INSERT INTO wierzytelnosc_splata (wierz_id, data_splaty, wartosc, import, uzyt_id, wartosc_pln)
											VALUES (
												(SELECT wierz_id FROM wierzytelnosc WHERE numer = :docSymbol), 
												:date, 
												:paymentAmount, 
												'T',
												0,
												:paymentAmountPLN
											)";

				using (PgSqlConnection conn = GetConnectionPostG())
				{
					PgSqlCommand deleteCMD = new PgSqlCommand(deleteQuery, conn);
					deleteCMD.Parameters.AddWithValue("docSymbol", payment.DocumentSymbol);
					deleteCMD.ExecuteNonQuery();

				}

				using (PgSqlConnection conn = GetConnectionPostG())
				{
					PgSqlCommand insertCMD = new PgSqlCommand(insertQeury, conn);
					insertCMD.Parameters.AddWithValue("docSymbol", payment.DocumentSymbol);
					insertCMD.Parameters.AddWithValue("date", payment.ExportDate);
					insertCMD.Parameters.AddWithValue("paymentAmount", payment.PaymentAmount);
					insertCMD.Parameters.AddWithValue("paymentAmountPLN", payment.PaymentAmountPLN);
					insertCMD.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("UpdateDebtPaymentsEnova", "Wystąpił błąd podczas dodawania spłat dla dokumentu " + payment.DocumentSymbol, ex);
			}
		}

        #endregion
    }
}
