/*
 * Returns one table of every document line for an article that feeds a stock rotation view. The
 * rows are built with a single UNION ALL query over sales documents, their corrections and
 * warehouse documents, plus optional stocktake rows. ParametryListy turns the comma lists of
 * document kinds into bound IN parameters on the same command. After the fill, rows of kinds F, K,
 * G and T get a purchase price through SVRaport on the same connection. When deleted lines are
 * requested, their quantity is then replaced by the returned quantity from pozycja_wz_zwrot.
 */
using Devart.Data.PostgreSql;
using System;
using System.Data;
using System.Data.Common;
using System.Xml.Linq;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        public DataTable ZwrocDokumentyAnalizaRotacji(int idArt, string rodzajMag, string rodzajSp, string rodzajKor, int nrMag, int filia_id, DateTime dataOd, DateTime dataDo, string status, int nr_obslugi, bool skasowane_poz, bool cena_zakupu)
        {
            // Shared column template for the three document branches: {0} is the quantity
            // expression, {1} the price, {2} the document number, {3} the header alias (ds or dm)
            // and {4} the linked document number. The column order must match the hand-written
            // remanent branches below, because UNION ALL pairs columns by position.
            string select =
                                @"								  
							{0},
							{1},
							poz.ilosc_na_stanie,
							poz.nr_stawki_vat,
							poz.koryg_id,
							{2},						
							{3}.rodzaj,
							{3}.data_wystawienia,
							{3}.status,
							{3}.kurs,
							{3}.nr_waluty,
							{4},
							{3}.nr_fakt_dostawcy,
							kon.skrot,
							poz.art_id,
							poz.data_modyfikacji,
							poz.status as status_poz,
							poz.poz_id, 
							0::decimal as cena_zakupu ";

            string select_p_dsp = "";
            string select_p_dmag = "";
            string where_nr_obslugi = "";           

            select_p_dsp = "ds.doksp_id ";
            select_p_dmag = "dm.dokmag_id ";

            // The clause keeps its {0} placeholder so each branch can format it with its own
            // header alias; the matching :nro parameter is added only under the same condition.
            if (nr_obslugi != 0)
                where_nr_obslugi = " and {0}.kontr_id in (select kontr_id from kontrahent where nr_obslugi = :nro) ";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                // All three lists add parameters to this one command, so the distinct prefixes
                // keep their names apart, e.g. rsp0 and rkor0.
                string in_rodzajSp = ParametryListy(cmd, "rsp", rodzajSp);
                string in_rodzajKor = ParametryListy(cmd, "rkor", rodzajKor);
                string in_rodzajMag = ParametryListy(cmd, "rmag", rodzajMag);
                // Sales branch: open lines of issued sales documents in the branch office, for the
                // article itself or any zest_id listed for it in artykul_zestaw. For kinds F and G
                // the linked number is taken from the warehouse document.
                string query = @"(select " + select_p_dsp + @" as dok_id," + string.Format(select, "poz.ilosc", "poz.cena", "ds.numer", "ds", " case ds.rodzaj when 'F' then dm.numer when 'G' then dm.numer else ds.nr_dok_powiazanego end nr_dok_powiazanego ") +
                                @" from pozycja poz left outer join dokument_mag dm on poz.dokmag_id = dm.dokmag_id, 
										dokument_sp ds left outer join kontrahent kon on ds.kontr_id = kon.kontr_id
									where poz.doksp_id = ds.doksp_id
										and ds.status <> 'S'
										and poz.status = 'O'
										and ds.rodzaj in (" + in_rodzajSp + @")
										and ds.status = 'W'	
										and ds.filia_id = :nrf " + string.Format(where_nr_obslugi, "ds") +
                                @"and poz.art_id in (select zest_id from artykul_zestaw where art_id = :aid 
														union select " + idArt + " )";

                // Looks for 'M' anywhere in the raw list, and then limits every line of this
                // branch to zrodlo 'W', not only lines of kind M.
                if (rodzajSp.LastIndexOf('M') != -1)
                    query += " and poz.zrodlo = 'W' ";

                // DateTime.MinValue and MaxValue mean no bound; the same checks decide below
                // whether :dataOd and :dataDo are bound.
                if (dataOd != DateTime.MinValue)
                    query += " and ds.data_wystawienia >= :dataOd ";

                if (dataDo != DateTime.MaxValue)
                    query += " and ds.data_wystawienia <= :dataDo ";

                // Correction branch: the quantity is the change made by the correction, e.g. ilosc
                // 3 after ilosc_przed 5 gives -2, priced at the old price. The number comes from
                // korekta_zbiorcza when the document belongs to a collective correction.
                query += @"
					union all
					select " + select_p_dsp + @" as dok_id," + string.Format(select, "poz.ilosc - poz.ilosc_przed as ilosc", "poz.cena_przed", " case coalesce(ds.ZBIORCZA_ID,0) WHEN  0  THEN ds.numer else KZ.NUMER end numer", "ds", "ds.nr_dok_powiazanego") +
                                @"from pozycja poz,
									dokument_sp ds left outer join kontrahent kon on ds.kontr_id = kon.kontr_id
																					left outer join korekta_zbiorcza kz on ds.zbiorcza_id = kz.zbiorcza_id
						where poz.doksp_id = ds.doksp_id
							and ds.status <> 'S'
							and ds.filia_id = :nrf" + string.Format(where_nr_obslugi, "ds") + @"
							and poz.status = 'K'
							and ds.rodzaj in (" + in_rodzajKor + @")
							and poz.art_id in (select zest_id from artykul_zestaw where art_id = :aid 
														union select " + idArt + " )";

                if (dataOd != DateTime.MinValue)
                    query += " and ds.data_wystawienia >= :dataOd ";

                if (dataDo != DateTime.MaxValue)
                    query += " and ds.data_wystawienia <= :dataDo ";

                // pokazanie skasowanych pozycji 
                string status_skasowane = " = 'O' ";
                if (skasowane_poz)
                    status_skasowane = " in ('O','S') ";

                // Warehouse branch: filtered by warehouse number rather than branch office, and it
                // includes deleted lines (status S) only when skasowane_poz is set.
                query += @" 
					union all
					select " + select_p_dmag + @" as dok_id," + string.Format(select, "poz.ilosc", "poz.cena", "dm.numer", "dm", "ds.numer as nr_dok_powiazanego") +
                               @"
					 from pozycja poz left outer join dokument_sp ds on poz.doksp_id = ds.doksp_id,
									dokument_mag dm left outer join kontrahent kon on dm.kontr_id = kon.kontr_id
						where poz.dokmag_id = dm.dokmag_id
												and poz.status " + status_skasowane + @"and dm.nr_magazynu = :nrm" + string.Format(where_nr_obslugi, "dm") + @"
							and dm.rodzaj in (" + in_rodzajMag + @")
							and poz.art_id in (select zest_id from artykul_zestaw where art_id = :aid 
														union select " + idArt + " )";

                // With 'Z' in the status filter, only warehouse lines without a sales document, or
                // whose sales document has status Z, are kept.
                if (status.IndexOf('Z') != -1)
                    query += " and (poz.doksp_id is null or DS.STATUS in ('Z')) ";

                if (dataOd != DateTime.MinValue)
                    query += " and dm.data_wystawienia >= :dataOd ";

                if (dataDo != DateTime.MaxValue)
                    query += " and dm.data_wystawienia <= :dataDo ";

                if (rodzajMag.IndexOf('X') != -1) // dodaj rozchody na remanent z dokumertów X i Remanent z remanent_snapshot
                {
                    // Stocktake shortfalls: roznica is negative here and is negated, so a
                    // difference of -3 becomes a quantity of 3 of kind X. Dates are compared on
                    // data_zmiany, not on the entry date.
                    query += @"
					union all
					select rs_id as dok_id,
								-rs.roznica, 
								0 as cena,						
								0 as ilosc_na_stanie,
								1 as nr_stawki_vat,
								null as koryg_id,
								'Remanent' as numer,
							'X' as rodzaj,
							rs.data_wpisu as data_wystawienia,
							'O' as status,
							1 as kurs,
							0 as nr_waluty,
							'' as nr_dok_powiazanego,
							'' as nr_fakt_dostawcy,
							'' as skrot,
							rs.art_id,
							rs.data_zmiany as data_modyfikacji,
							'O' as status_poz,
							0 as poz_id, 
							0 as cena_zakupu 
					 from remanent_snapshot rs
						where rs.ostatni='T'
						and rs.roznica<0
						and rs.nr_magazynu = :nrm
						and rs.art_id in (select zest_id from artykul_zestaw where art_id = :aid 
														union select " + idArt + " )";
                    if (dataOd != DateTime.MinValue)
                        query += " and rs.data_zmiany >= :dataOd ";

                    if (dataDo != DateTime.MaxValue)
                        query += " and rs.data_zmiany <= :dataDo ";

                    // dodaj przychody do remanentuX i Y
                    query += @"union all
					select dm.dokmag_id as dok_id,poz.ilosc, poz.cena, 0, poz.nr_stawki_vat, null as koryg_id, dm.numer, 'X' as rodzaj, dm.data_wystawienia,
							'O' as status,
							1 as kurs,
							0 as nr_waluty,
							'' as nr_dok_powiazanego,
							'' as nr_fakt_dostawcy,
							'' as skrot,
							poz.art_id,
							poz.data_modyfikacji,
							'O' as status_poz,
							poz.poz_id, 
							0 as cena_zakupu 

					 from pozycja poz,dokument_mag dm
						where poz.dokmag_id = dm.dokmag_id
							and dm.status <> 'S'
							and poz.status = 'O'
							and dm.rodzaj='Y'
							and dm.status = 'Z'	
							and dm.filia_id = :nrf 
							and poz.art_id in (select zest_id from artykul_zestaw where art_id = :aid 
														union select " + idArt + " )";

                    if (dataOd != DateTime.MinValue)
                        query += " and dm.data_wystawienia >= :dataOd ";

                    if (dataDo != DateTime.MaxValue)
                        query += " and dm.data_wystawienia <= :dataDo ";
                }

                // Ids from different tables share dok_id, so this order mixes document types by id
                // value alone.
                query += ") order by dok_id desc ";

                cmd.CommandText = query;
                cmd.Connection = conn;
                // Parameters are named without the colon used in the SQL text.
                cmd.Parameters.AddWithValue("aid", idArt);
                cmd.Parameters.AddWithValue("nrm", nrMag);
                cmd.Parameters.AddWithValue("nrf", filia_id);

                if (dataOd != DateTime.MinValue)
                    cmd.Parameters.AddWithValue("dataOd", dataOd);

                if (dataDo != DateTime.MaxValue)
                    cmd.Parameters.AddWithValue("dataDo", dataDo);

                if (nr_obslugi != 0)
                    cmd.Parameters.AddWithValue("nro", nr_obslugi);


                // cena_zakupu comes out of SQL as 0 for every row and is filled in below.
                DataSet ds = new DataSet();
                (new PgSqlDataAdapter(cmd)).Fill(ds);

                SVRaport rap = new SVRaport();
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    // The kind is matched by character, so any rodzaj containing F, K, G or T gets
                    // one extra query per row through GetPurchasePriceFor.
                    if (r["rodzaj"].ToString().IndexOfAny(new char[] { 'F', 'K', 'G', 'T' }) != -1)
                        r["cena_zakupu"] = rap.GetPurchasePriceFor(int.Parse(r["poz_id"].ToString()), true, conn);
                }

                // pobierz iloci dla skasowanych pozycji
                if (skasowane_poz)
                {
                    // Runs once per deleted row, reusing one prepared parameter and changing only
                    // its value.
                    query = @"select ilosc_zwracana from pozycja_wz_zwrot where poz_id=:pid";
                    cmd = new PgSqlCommand(query, conn);
                    cmd.Parameters.Add("pid", PgSqlType.Int);

                    foreach (DataRow r in ds.Tables[0].Rows)
                    {
                        if (r["status_poz"].ToString() == "S")
                        {
                            cmd.Parameters["pid"].Value = r["poz_id"];

                            object v = cmd.ExecuteScalar();

                            // A null result means no return record. A database NULL converts to an
                            // empty string, so in both cases the original quantity stays.
                            if (v != null && v.ToString() != "")
                                r["ilosc"] = v;
                        }
                    }
                    // Marks the edited quantities, and the purchase prices set above, as the rows'
                    // original values, so the table shows no pending changes.
                    ds.Tables[0].AcceptChanges();
                }

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Builds the placeholder list for an IN clause and binds each value, e.g. "'F', 'G'" with
        /// prefix rsp binds rsp0=F and rsp1=G and returns ":rsp0,:rsp1".
        /// </summary>
        private static string ParametryListy(PgSqlCommand cmd, string prefiks, string lista)
        {
            // An empty list still yields one parameter holding an empty string, so the IN clause
            // is never empty.
            string[] elementy = lista.Split(',');
            string[] nazwy = new string[elementy.Length];
            for (int i = 0; i < elementy.Length; i++)
            {
                string wartosc = elementy[i].Trim();
                // Values written as SQL literals are unquoted and doubled quotes are reduced to
                // one, because the value is now bound as a parameter instead of inlined.
                if (wartosc.Length >= 2 && wartosc[0] == '\'' && wartosc[wartosc.Length - 1] == '\'')
                    wartosc = wartosc.Substring(1, wartosc.Length - 2).Replace("''", "'");
                nazwy[i] = ":" + prefiks + i;
                cmd.Parameters.AddWithValue(prefiks + i, wartosc);
            }
            return string.Join(",", nazwy);
        }
    }
}
