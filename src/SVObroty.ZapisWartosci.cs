/*
 * Rebuilds PostgreSQL summary rows of warehouse value and daily turnover.
 * ZapiszWartoscMagazynuZDok sums the stock left on positions of kind P, B or A documents with
 * status W. It adds the totals that ZwrocWartoscWZDBraki returns for 'V'/'C' positions, and writes
 * the result into the Magazyn_wartosc row for the date. ZapiszWartoscTabObrotow replaces one day's
 * obroty rows for a branch, warehouse and customer from pipe-delimited strings inside a
 * transaction, keeping prefixes flagged read-only. ZapiszObrotyRegeneracjeUslugi runs
 * ZapiszObrotyUslugi and then ZapiszObrotyRegeneracje on one connection and transaction; each
 * deletes a date's rows and reinserts them from invoices minus corrections. Each public method
 * gets a connection from GetConnectionPostG and turns exceptions inside its try block into a false
 * result.
 */
using System;
using SelroTro.Ogolne;
using System.Data;
using System.Data.SqlClient;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB
{
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Writes the stock value for one branch and warehouse into the Magazyn_wartosc row already
        /// present for data. The statement is an update, so when no row matches the date, branch
        /// and warehouse nothing is written and true is still returned.
        /// </summary>
        public bool ZapiszWartoscMagazynuZDok(DateTime data, int nrFilii, int nrMagazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand command = new PgSqlCommand();
                    command.Connection = conn;
                    // Value per position is the price converted by the document rate and rounded
                    // to 2 places, then multiplied by the quantity still in stock. Example: CENA
                    // 4.125 at KURS 1 gives 4.13, times 10 in stock gives 41.30. Positions with
                    // status S or no remaining stock are left out.
                    command.CommandText = @"select sum(round(POZ.CENA *  DOK.KURS,2) * POZ.ILOSC_NA_STANIE) netto ,sum(POZ.ILOSC_NA_STANIE)ilosc 
                                    from  DOKUMENT_MAG dok,POZYCJA poz 
                                    where POZ.DOKMAG_ID = DOK.DOKMAG_ID and DOK.RODZAJ in ('P','B','A') and DOK.STATUS = 'W' 
                                    and poz.status <> 'S'
                                    and POZ.ILOSC_NA_STANIE > 0 
									and dok.filia_id = :fiid     
                                    and poz.nr_magazynu_poz = :nrm ";
                    command.Parameters.AddWithValue("nrm", nrMagazynu);
                    command.Parameters.AddWithValue("fiid", nrFilii);

                    // Only netto and il are declared with a type here; the key parameters get
                    // their values just below, and netto and il receive values once the totals are
                    // known.
                    PgSqlCommand commandInsert = new PgSqlCommand(@"update Magazyn_wartosc set 
													Netto_dok = :netto, Ilosc_dok = :il
															where data = :data
															and filia_id = :fiid
															and nr_magazynu = :nrm", conn)
                   {
                       Parameters = {
                           {"netto", PgSqlType.Double},
                           {"il", PgSqlType.Double},
                       }
                   };
                    commandInsert.Parameters.AddWithValue("fiid", nrFilii);
                    commandInsert.Parameters.AddWithValue("nrm", nrMagazynu);
                    commandInsert.Parameters.AddWithValue("data", data);

                    PgSqlDataReader rd = command.ExecuteReader();
                    // The aggregate query yields a single row. If no position matches, both sums
                    // are NULL and decimal.Parse cannot read the DBNull text. The exception lands
                    // in the catch and the method returns false without updating.
                    rd.Read();
                    
                        decimal netto = decimal.Parse(rd.GetValue(rd.GetOrdinal("netto")).ToString());
                        decimal ile = decimal.Parse(rd.GetValue(rd.GetOrdinal("ilosc")).ToString());
                        // Index 0 is net value and index 1 is quantity; both are added to the
                        // receipt totals, e.g. 41.30 + 8.70 stores 50.00.
                        decimal[] wartoscWZDBrak = ZwrocWartoscWZDBraki(nrFilii, nrMagazynu, conn);

                        commandInsert.Parameters["netto"].Value = netto + wartoscWZDBrak[0];
                        commandInsert.Parameters["il"].Value =  ile + wartoscWZDBrak[1];
                        commandInsert.Parameters["fiid"].Value = nrFilii;

                        commandInsert.ExecuteNonQuery();

                    rd.Close();

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns {net value, quantity} of positions on 'V' or 'C' documents for the branch and
        /// warehouse. It counts positions with no sales document and positions whose sales document
        /// has status Z. It runs on the caller's connection and leaves it open.
        /// </summary>
        private decimal[] ZwrocWartoscWZDBraki(int filia_id, int nrMagazynu, PgSqlConnection conn)
        {
            // UNION, not UNION ALL, drops a row equal to the other, so if both branches give the
            // same totals they are added once. Unlike the receipt query, net here is price times
            // quantity with no rate and no rounding.
            string sql = @"select sum(POZ.ILOSC) ilosc,sum( POZ.CENA * poz.ilosc) netto
							from POZYCJA poz, DOKUMENT_MAG dm 
							where POZ.DOKMAG_ID = DM.DOKMAG_ID
							and POZ.STATUS <> 'S' 
							and DM.RODZAJ in ('V','C') 
							and poz.doksp_id is null
							and dm.filia_id = :fiid
							and poz.nr_magazynu_poz = :nrm
							
							union

							select sum(POZ.ILOSC),sum( POZ.CENA * poz.ilosc) netto
							from POZYCJA poz, DOKUMENT_MAG dm, DOKUMENT_SP ds 
							where POZ.DOKMAG_ID = DM.DOKMAG_ID
							and POZ.STATUS <> 'S' 
							and DM.RODZAJ in ('V','C')
							and POZ.DOKSP_ID = DS.DOKSP_ID
							and dm.filia_id = :fiid
							and poz.nr_magazynu_poz = :nrm
							and DS.STATUS = 'Z' ";


            PgSqlCommand command = new PgSqlCommand(sql)
            {
                Connection = conn
            };
            command.Parameters.AddWithValue("fiid", filia_id);
            command.Parameters.AddWithValue("nrm", nrMagazynu);

            decimal ilosc = 0;
            decimal netto = 0;
            PgSqlDataReader rd = command.ExecuteReader();
            // Each branch gives one row; a branch with no match gives NULL sums, which TryParse
            // turns into 0. Example: rows (10, 120.50) and (NULL, NULL) give netto 120.50 and
            // ilosc 10.
            while (rd.Read())
            {
                decimal net = 0;
                decimal il = 0;
                decimal.TryParse(rd.GetValue(rd.GetOrdinal("netto")).ToString(), out net);
                netto = netto + net;
                decimal.TryParse(rd.GetValue(rd.GetOrdinal("ilosc")).ToString(), out il);
                ilosc = ilosc + il;
            }

            rd.Close();
            return new decimal[] { netto, ilosc };
        }

        /// <summary>
        /// Replaces the day's obroty rows for one branch, warehouse and customer with the entries
        /// of wart_dzien, all in one transaction. Any exception rolls everything back and returns
        /// false. kontr_id 0 stands for rows whose kontr_id is NULL.
        /// </summary>
        public bool ZapiszWartoscTabObrotow(int kontr_id, int filia_id, int nr_magazynu, DateTime data, string[] wart_dzien)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction pgTrans = conn.BeginTransaction();
                try
                {
                    string an_kontrid = " and kontr_id = :kid ";
                    // For customer 0 the filter becomes IS NULL, so the kid parameter is bound on
                    // command only when a real id is given.
                    if (kontr_id == 0) an_kontrid = " and kontr_id is null ";

                    // czyzatw reads the read-only flag of one prefix. deletePrefix removes that
                    // prefix's rows whatever their flag, but it runs only after czyzatw has shown
                    // the flag is not T.
                    string czyzatw = "select tylkoodczyt from obroty where data = :data and prefiks = :pref and filia_id = :fid and nr_magazynu = :nrm" + an_kontrid;
                    string deleteGlowne = "delete from obroty where data = :data and filia_id = :fid and nr_magazynu = :nrm and coalesce(tylkoodczyt, 'N') <> 'T' " + an_kontrid;
                    string deletePrefix = "delete from obroty where data = :data and prefiks = :pref and filia_id = :fid and nr_magazynu = :nrm " + an_kontrid;

                    string sqlInsert;

                    sqlInsert = @"insert into Obroty (Kontr_id, prefiks, data, 
												netto, brutto, marza, marzap, ilosc,
												netto_pg, brutto_pg, marza_pg, marzap_pg, ilosc_pg,
												Filia_id,nr_magazynu) 
                                            values (:kid, :pref, :data, 
												:netto, :brutto, :marza, :marzap, :ilosc, 
												:netto_pg, :brutto_pg, :marza_pg, :marzap_pg, :ilosc_pg, 
												:fid,:nrm)";

                    PgSqlCommand command = new PgSqlCommand();
                    command.Connection = conn;
                    if (kontr_id != 0)
                    {
                        command.Parameters.AddWithValue("kid", kontr_id);
                    }

                    command.Parameters.AddWithValue("data", data);
                    command.Parameters.AddWithValue("fid", filia_id);
                    command.Parameters.AddWithValue("nrm", nr_magazynu);

                    // Every prefix for this day, branch, warehouse and customer is removed first,
                    // except the read-only rows. A prefix missing from wart_dzien therefore
                    // vanishes from obroty.
                    command.CommandText = deleteGlowne;
                    command.ExecuteNonQuery();

                    // With no entries the day is left holding only its read-only rows.
                    if (wart_dzien.Length == 0)
                    {
                        pgTrans.Commit();
                        return true;
                    }

                    // pref is added after the bulk delete, which has no :pref placeholder. From
                    // here the same command serves the flag check and the per-prefix delete by
                    // swapping CommandText.
                    command.Parameters.Add("pref", PgSqlType.NVarChar);
                    PgSqlCommand insertCommand = new PgSqlCommand(sqlInsert, conn);
                    if (kontr_id != 0)
                    {
                        insertCommand.Parameters.AddWithValue("kid", kontr_id);
                    }
                    else
                    {
                        // With customer 0 the insert stores NULL in kontr_id, matching the IS NULL
                        // filter used when deleting.
                        insertCommand.Parameters.AddWithValue("kid", null);
                    }

                    insertCommand.Parameters.AddWithValue("data", data);
                    insertCommand.Parameters.AddWithValue("fid", filia_id);
                    insertCommand.Parameters.AddWithValue("nrm", nr_magazynu);

                    insertCommand.Parameters.Add("pref", PgSqlType.NVarChar);
                    insertCommand.Parameters.Add("netto", PgSqlType.Double);
                    insertCommand.Parameters.Add("brutto", PgSqlType.Double);
                    insertCommand.Parameters.Add("marza", PgSqlType.Double);
                    insertCommand.Parameters.Add("marzap", PgSqlType.Double);
                    insertCommand.Parameters.Add("ilosc", PgSqlType.Double);

                    insertCommand.Parameters.Add("netto_pg", PgSqlType.Double);
                    insertCommand.Parameters.Add("brutto_pg", PgSqlType.Double);
                    insertCommand.Parameters.Add("marza_pg", PgSqlType.Double);
                    insertCommand.Parameters.Add("marzap_pg", PgSqlType.Double);
                    insertCommand.Parameters.Add("ilosc_pg", PgSqlType.Double);

                    string pref;
                    decimal ilosc = 0, netto = 0, brutto = 0, marza = 0, marzap, nettoPG = 0, bruttoPG = 0, marzaPG = 0, iloscPG = 0;
                    foreach (string s in wart_dzien)
                    {
                        // Each entry is
                        // "pref|ilosc|netto|brutto|marza|iloscPG|nettoPG|bruttoPG|marzaPG". Fewer
                        // than 9 fields throws, and the whole day is rolled back. A line of the
                        // turnover generator ("P$pref|q|n|g|m|litres|q|n|g|m|litres") is read
                        // into the same fields, without its litres.
                        string[] war = s.Split('|');
                        // If the first field has no '$', IndexOf gives -1 and Substring(0) keeps
                        // it whole. Example: 'P$AB|2|100|123|20|5|2|90|110|18|5' becomes pref AB,
                        // ilosc 2, netto 100, brutto 123, marza 20, iloscPG 2, nettoPG 90,
                        // bruttoPG 110, marzaPG 18.
                        if (war.Length == 11) war = new[] { war[0].Substring(war[0].IndexOf('$') + 1), war[1], war[2], war[3], war[4], war[6], war[7], war[8], war[9] };
                        pref = war[0];
                        ilosc = war[1].ToDecimal();
                        netto = war[2].ToDecimal();
                        brutto = war[3].ToDecimal();
                        marza = war[4].ToDecimal();
                        iloscPG = war[5].ToDecimal();
                        nettoPG = war[6].ToDecimal();
                        bruttoPG = war[7].ToDecimal();
                        marzaPG = war[8].ToDecimal();
                        marzap = 0;
                        // Margin percent is margin over net times 100, e.g. marza 20 on netto 100
                        // gives 20. A zero net leaves 0, so there is no division by zero.
                        if (netto != 0)
                        {
                            marzap = marza / netto * 100;
                        }

                        decimal marzapPGglowne;
                        marzapPGglowne = 0;
                        if (nettoPG != 0)
                        {
                            marzapPGglowne = marzaPG / nettoPG * 100;
                        }

                        command.Parameters["pref"].Value = pref;

                        command.CommandText = czyzatw;
                        object res = command.ExecuteScalar();
                        // A prefix flagged T keeps its stored row and its new values are dropped.
                        // When there is no row, ExecuteScalar gives null and the prefix is
                        // written.
                        if (res != null && res.ToString() == "T")
                        {
                            continue;
                        }

                        // Because the prefix is deleted again before each insert, a prefix listed
                        // twice in wart_dzien ends with the values of its last entry only.
                        command.CommandText = deletePrefix;
                        command.ExecuteNonQuery();

                        insertCommand.Parameters["pref"].Value = pref;
                        insertCommand.Parameters["netto"].Value = netto.RoundAmount();
                        insertCommand.Parameters["brutto"].Value = brutto.RoundAmount();
                        insertCommand.Parameters["marza"].Value = marza.RoundAmount();
                        insertCommand.Parameters["marzap"].Value = marzap.RoundAmount();
                        // Quantities are stored as given; only amounts and percents pass through
                        // RoundAmount.
                        insertCommand.Parameters["ilosc"].Value = ilosc;
                        insertCommand.Parameters["netto_pg"].Value = nettoPG.RoundAmount();
                        insertCommand.Parameters["brutto_pg"].Value = bruttoPG.RoundAmount();
                        insertCommand.Parameters["marza_pg"].Value = marzaPG.RoundAmount();
                        insertCommand.Parameters["marzap_pg"].Value = marzapPGglowne.RoundAmount();
                        insertCommand.Parameters["ilosc_pg"].Value = iloscPG;

                        insertCommand.ExecuteNonQuery();
                    }

                    pgTrans.Commit();

                    return true;
                }
                catch
                {
                    pgTrans.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes service and regeneration turnover for one date in one transaction. If either
        /// step throws, both are rolled back and false is returned. The helpers work on conn and
        /// leave the commit or rollback to this method.
        /// </summary>
        public bool ZapiszObrotyRegeneracjeUslugi(DateTime data)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction sqlTrans = conn.BeginTransaction();
                try
                {
                    ZapiszObrotyUslugi(data, conn);

                    ZapiszObrotyRegeneracje(data, conn);

                    sqlTrans.Commit();
                    return true;

                }
                catch
                {
                    sqlTrans.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes every OBROTY_USLUGI row for the date, across all branches and customers. It then
        /// inserts one row per result row of the select for articles of kind U.
        /// </summary>
        private void ZapiszObrotyUslugi(DateTime data, PgSqlConnection conn)
        {
            PgSqlCommand command = new PgSqlCommand("delete from OBROTY_USLUGI where data = :data", conn);
            command.Parameters.AddWithValue("data", data);


            PgSqlCommand insComm = new PgSqlCommand(@"insert into OBROTY_USLUGI (netto, brutto,kontr_id, data,prefiks, filia_id, nr_magazynu) 
									values (:netto, :brutto,:kid, :data,:pref, :fid, :nrm)", conn);
            insComm.Parameters.Add("netto", PgSqlType.Double);
            insComm.Parameters.Add("brutto", PgSqlType.Double);
            insComm.Parameters.Add("kid", PgSqlType.Int);
            insComm.Parameters.Add("pref", PgSqlType.NVarChar);
            insComm.Parameters.Add("fid", PgSqlType.Int);
            insComm.Parameters.Add("nrm", PgSqlType.Int);
            insComm.Parameters.AddWithValue("data", data);


            // Sales rows from F/G documents and correction rows from K/T documents are joined with
            // UNION ALL and not summed together. So one customer, prefix, branch and warehouse may
            // get a positive row and a separate negative one. Line net is rounded to 2 places
            // after rate and discount; gross rounds that net, applies VAT and rounds again.
            // Example: 3 × 10.00, rate 1, skonto 10 gives 27.00, and VAT 23 gives 33.21. A
            // correction from 5 × 10 to 3 × 10 gives kor1 20, stored as netto -20.
            string select = @"select sp1 - kor1 netto ,sp2 - kor2 brutto, kontr_id , data,prefiks, filia_id, nr_magazynu_poz from
										(select sum(round(p.ilosc * p.cena * ds.kurs * (1-skonto/100),2 )) sp1,sum(round(round(p.ilosc * p.cena * ds.kurs*(1-skonto/100)  ,2)*(1+ SV.PROCENT_VAT/100),2)) sp2, 0 as kor1 , 0 as kor2, ds.kontr_id , date(ds.data_wystawienia) as data,a.prefiks,filia_id, nr_magazynu_poz 
										from pozycja p , dokument_sp ds,artykul a, S_STAWKA_VAT sv 
										where a.art_id = p.art_id 
										and p.doksp_id = ds.doksp_id 
										and ds.rodzaj in ('F','G')
										and P.NR_STAWKI_VAT = SV.NR_STAWKI_VAT
										and DS.STATUS = 'W'
										and A.RODZAJ = 'U'
										and date(ds.data_wystawienia) = :data
										group by ds.kontr_id , date(ds.data_wystawienia),a.prefiks,filia_id, nr_magazynu_poz
									union all
									select 0 as sp1, 0 as sp2, sum(round((p.ilosc_przed *cena_przed - p.ilosc * cena) * ds.kurs*(1-skonto/100),2)) kor1,sum(round(round((p.ilosc_przed *cena_przed - p.ilosc * cena) * ds.kurs*(1-skonto/100)  ,2)*(1+ SV.PROCENT_VAT/100),2)) kor2 ,ds.kontr_id , date(ds.data_wystawienia) as data,a.prefiks ,filia_id, nr_magazynu_poz
										from  pozycja p , dokument_sp ds,artykul a, S_STAWKA_VAT sv where
										a.art_id = p.art_id 
										and p.doksp_id = ds.doksp_id 
										and ds.rodzaj in ('K','T')
										and p.status = 'K'
										and P.NR_STAWKI_VAT = SV.NR_STAWKI_VAT
									    and DS.STATUS = 'W'
										and A.RODZAJ = 'U'
										and date(ds.data_wystawienia) = :data
										group by ds.kontr_id , date(ds.data_wystawienia),a.prefiks, filia_id, nr_magazynu_poz) a";

            decimal netto = 0;
            decimal brutto = 0;
            int kontr_id = 0;
            string prefiks = "";
            int filia_id = 0;
            int nr_magazynu = 0;
            // The delete runs before the select is read, so a date computed a second time replaces
            // its rows instead of adding to them.
            command.ExecuteNonQuery();

            PgSqlCommand ins = new PgSqlCommand(select, conn);
            ins.Parameters.AddWithValue("data", data);
            PgSqlDataReader r = ins.ExecuteReader();
            while (r.Read())
            {
                netto = decimal.Parse(r.GetValue(r.GetOrdinal("netto")).ToString());
                brutto = decimal.Parse(r.GetValue(r.GetOrdinal("brutto")).ToString());
                // int.Parse throws on a NULL kontr_id, which ends the loop and makes
                // ZapiszObrotyRegeneracjeUslugi roll back the whole date, services and
                // regeneration alike.
                kontr_id = int.Parse(r.GetValue(r.GetOrdinal("kontr_id")).ToString());
                prefiks = r.GetValue(r.GetOrdinal("prefiks")).ToString();
                filia_id = int.Parse(r.GetValue(r.GetOrdinal("filia_id")).ToString());
                nr_magazynu = int.Parse(r.GetValue(r.GetOrdinal("nr_magazynu_poz")).ToString());

                insComm.Parameters["netto"].Value = netto;
                insComm.Parameters["brutto"].Value = brutto;
                insComm.Parameters["kid"].Value = kontr_id;
                insComm.Parameters["pref"].Value = prefiks;
                insComm.Parameters["fid"].Value = filia_id;
                insComm.Parameters["nrm"].Value = nr_magazynu;
                insComm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The same delete-then-insert pass as ZapiszObrotyUslugi, for OBROTY_REGENERACJE and for
        /// articles of kind K or prefix REG.
        /// </summary>
        private void ZapiszObrotyRegeneracje(DateTime data, PgSqlConnection conn)
        {
            string parstr = " *(1-skonto/100) ";
            // parstr is spliced into the SQL text. For dates up to and including DataSkontaREG it
            // is empty, so no amount is reduced by skonto; later dates apply the discount factor.
            if (data <= DataSkontaREG)
            {
                parstr = "";

            }

            PgSqlCommand command = new PgSqlCommand("delete from OBROTY_REGENERACJE where data = :data", conn);
            command.Parameters.AddWithValue("data", data);



            string insSql = @"insert into obroty_REGENERACJE (netto, brutto,kontr_id, data,prefiks, filia_id, nr_magazynu) 
									values (:netto, :brutto,:kid, :data,:pref, :fid, :nrm)";

            PgSqlCommand insComm = new PgSqlCommand(insSql, conn);
            insComm.Parameters.Add("netto", PgSqlType.Double);
            insComm.Parameters.Add("brutto", PgSqlType.Double);
            insComm.Parameters.Add("kid", PgSqlType.Int);
            insComm.Parameters.Add("pref", PgSqlType.NVarChar);
            insComm.Parameters.Add("fid", PgSqlType.Int);
            insComm.Parameters.Add("nrm", PgSqlType.Int);
            insComm.Parameters.AddWithValue("data", data);

            // Corrections here price the change in quantity at the old price: before 5, after 3,
            // cena_przed 10 and rate 1 give kor1 20. Only a change in quantity is counted.
            string select = @"select sp1 - kor1 netto ,sp2 - kor2 brutto, kontr_id , data,prefiks, filia_id , nr_magazynu_poz 
									from
								(select sum(round(p.ilosc * p.cena * ds.kurs" + parstr + @",2)) sp1,
										sum(round(round(p.ilosc * p.cena * ds.kurs " + parstr + @",2)*(1+ SV.PROCENT_VAT/100),2)) sp2, 0 as kor1 , 0 as kor2, ds.kontr_id , date(ds.data_wystawienia) as data,a.prefiks, ds.filia_id, p.nr_magazynu_poz 
									from pozycja p , dokument_sp ds,artykul a, S_STAWKA_VAT sv 
									where a.art_id = p.art_id 
									and p.doksp_id = ds.doksp_id 
									and ds.rodzaj in ('F','G')
									and ds.status = 'W'
									and P.NR_STAWKI_VAT = SV.NR_STAWKI_VAT
									and (A.RODZAJ = 'K' or a.prefiks = 'REG')
									and date(ds.data_wystawienia) = :data
								group by ds.kontr_id , date(ds.data_wystawienia),a.prefiks,ds.filia_id, p.nr_magazynu_poz
								union all
								select 0 as sp1, 0 as sp2, sum(round((p.ilosc_przed - p.ilosc)  * p.cena_przed * ds.kurs" + parstr + @",2)) kor1,sum(round(round((p.ilosc_przed - p.ilosc)  * p.cena_przed * ds.kurs" + parstr + @"  ,2)*(1+ SV.PROCENT_VAT/100),2)) kor2 ,ds.kontr_id , date(ds.data_wystawienia) as data,a.prefiks, ds.filia_id, p.nr_magazynu_poz 
									from  pozycja p , dokument_sp ds,artykul a, S_STAWKA_VAT sv 
									where a.art_id = p.art_id 
									and p.doksp_id = ds.doksp_id 
									and ds.rodzaj in ('K','T')
									and DS.STATUS = 'W'
									and p.status = 'K'
									and P.NR_STAWKI_VAT = SV.NR_STAWKI_VAT
									and (A.RODZAJ = 'K' or a.prefiks = 'REG')
									and date(ds.data_wystawienia) = :data
								group by ds.kontr_id , date(ds.data_wystawienia),a.prefiks, ds.filia_id ,p.nr_magazynu_poz) a";
            decimal netto = 0;
            decimal brutto = 0;
            int kontr_id = 0;
            string prefiks = "";
            int filia_id = 0;
            int nr_magazynu = 0;
            command.ExecuteNonQuery();
            PgSqlCommand ins = new PgSqlCommand(select, conn);
            ins.Parameters.AddWithValue("data", data);
            // As in the services pass, each union row is inserted on its own, so sales and
            // corrections for the same key stay separate rows.
            PgSqlDataReader r = ins.ExecuteReader();
            while (r.Read())
            {
                netto = decimal.Parse(r.GetValue(r.GetOrdinal("netto")).ToString());
                brutto = decimal.Parse(r.GetValue(r.GetOrdinal("brutto")).ToString());
                kontr_id = int.Parse(r.GetValue(r.GetOrdinal("kontr_id")).ToString());
                prefiks = r.GetValue(r.GetOrdinal("prefiks")).ToString();
                filia_id = int.Parse(r.GetValue(r.GetOrdinal("filia_id")).ToString());
                nr_magazynu = int.Parse(r.GetValue(r.GetOrdinal("nr_magazynu_poz")).ToString());

                insComm.Parameters["netto"].Value = netto;
                insComm.Parameters["brutto"].Value = brutto;
                insComm.Parameters["kid"].Value = kontr_id;
                insComm.Parameters["pref"].Value = prefiks;
                insComm.Parameters["fid"].Value = filia_id;
                insComm.Parameters["nrm"].Value = nr_magazynu;
                insComm.ExecuteNonQuery();
            }
        }
    }
}
