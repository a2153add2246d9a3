/*
 * Provides PostgreSQL-backed helpers for sales and warehouse documents. One helper starts from a
 * 'P' warehouse document and follows position-source links, recursively and depth-first, to the
 * sales documents its positions ended up on, then loads those of kind 'Z'. Another sums an
 * article's inflows, outflows, reservations and stock in one warehouse into a pipe-separated
 * string. The rest read and replace a document's extra payment method, and read, update and add WZ
 * priorities. Most methods open and dispose their own connection through GetConnectionPostG.
 * UstawDokumentJakoNieBokujacy and the two private helpers work on a connection passed in by the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using System.Data;

using SelroTro.Ogolne;
using System.Data.Common;

using System.Linq;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        /// <summary>
        /// Returns the strings built by ZaladujDokumentSpMag for each distinct 'Z' sales document
        /// reached from the positions of warehouse document dokmag_id. The chain is collected first
        /// as pipe-separated entries, then filtered. If the document is not of kind 'P' or has no
        /// linked positions, an empty array is returned.
        /// </summary>
        public String[] ZwrocDokumentyDoceloweDlaPZ(int dokmag_id)
        {
            using (var conn = GetConnectionPostG())
            {
                DataTable tbl = new DataTable();
                // Each row pairs a position p of the 'P' document with a position pfa that lists p
                // as its source (POZYCJA_ZRODLO.PZ_ID). The row carries pfa's target code DOCELOWO
                // and the kind, number and id of the sales document holding pfa. ds.numer and
                // dm.numer share a column name.
                PgSqlCommand cmd = new PgSqlCommand(@"select p.poz_id pozpz_id, p.ilosc poz_pz_ilosc, pzr.poz_id, PFA.DOCELOWO, ds.rodzaj, p.art_id, ds.numer, dm.numer , ds.doksp_id 
							from dokument_mag dm , POZYCJA p, POZYCJA_ZRODLO pzr, POZYCJA pfa, dokument_sp ds
							where dm.dokmag_id = p.dokmag_id 
							and dm.rodzaj = 'P'
							and p.poz_id = PZR.PZ_ID
							and PZR.POZ_ID = pfa.poz_id 
							and ds.doksp_id = pfa.doksp_id
							and dm.dokmag_id = :dmid",
                                                        conn);

                cmd.Parameters.AddWithValue("dmid", dokmag_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(tbl);
                List<String> lista = new List<string>();
                foreach (DataRow row in tbl.Rows)
                {
                    // poz_id here is the linked target position pfa, while pozpz_id is the receipt
                    // position p. The recursive walk gets p's id only as a nonzero start flag.
                    int poz_id = int.Parse(row["poz_id"].ToString());
                    String docelowo = row["docelowo"].ToString();
                    int pozzr_id = int.Parse(row["pozpz_id"].ToString());
                    String rodzaj_dok = row["rodzaj"].ToString();
                    int art_id = int.Parse(row["art_id"].ToString());
                    // When the data adapter fills the table, it renames the second duplicate
                    // "numer" column (dm.numer, the warehouse number) to "numer1". So numer1 is
                    // the warehouse number and numer is the sales document number.
                    String numer1 = row["numer1"].ToString();
                    String numer = row["numer"].ToString();
                    int doksp_id = int.Parse(row["doksp_id"].ToString());
                    // Entry layout shared with the recursive helper:
                    // poz_id|docelowo|kind|warehouse number|sales number|doksp_id. The second loop
                    // below reads fields 2 and 5 by index, so the order must stay the same.
                    lista.Add(poz_id + "|" + docelowo + "|" + rodzaj_dok + "|" + numer1 + "|" + numer + "|" + doksp_id);
                    // Appends the rest of this position's chain to lista on the same open
                    // connection, right after the entry just added. The result is depth-first
                    // order.
                    ZwrocDokumentyDoceloweDlaPoz(poz_id, docelowo, pozzr_id, rodzaj_dok, art_id, ref lista, conn);
                }

                String[] result;
                List<String> listadok = new List<string>();
                List<int> listadokspint = new List<int>();

                foreach (String s in lista)
                {
                    // Field 5 is doksp_id. Only ids of documents already loaded are remembered, so
                    // each 'Z' document is loaded once even if several chain entries point to it.
                    if (!listadokspint.Contains(int.Parse(s.Split('|')[5])))
                    {
                        String[] tabl = s.Split('|');
                        // Only entries whose kind field is "Z" are turned into results. Entries of
                        // other kinds only served to reach deeper links.
                        if (tabl[2] == "Z")
                        {

                            // The kind is passed already wrapped in SQL quotes as "'Z'". The other
                            // arguments are the fixed values this caller always uses.
                            listadok.Add(ZaladujDokumentSpMag(int.Parse(tabl[5]), "'Z'", "", 0, 0, "", 0, false));
                            listadokspint.Add(int.Parse(tabl[5]));

                        }
                    }
                }
                result = listadok.ToArray();
                return result;
            }
        }

        /// <summary>
        /// Walks one link of the chain. The target code picks the bridge query: 'A', 'F'/'G',
        /// '?'/'N'. The codes 'Z', 'R' and 'Y', and any code without a bridge query (e.g. an empty
        /// one), end the walk. The method returns only after pozzr_id is 0, so it always returns 0.
        /// That means the while body runs at most once per call, and deeper links are followed by
        /// recursion. If pozzr_id is 0 on entry, nothing is added.
        /// </summary>
        private int ZwrocDokumentyDoceloweDlaPoz(int poz_id, String docelowo, int pozzr_id, String rodzaj_dok, int art_id, ref List<String> lista, PgSqlConnection conn)
        {
            String bridge = "";
            var cmd = new PgSqlCommand();
            cmd.Connection = conn;
            cmd.Parameters.AddWithValue("art_id", PgSqlType.Int);
            cmd.Parameters.Add("cena", PgSqlType.Double);
            cmd.Parameters.Add("poz_id", PgSqlType.Int);
            PgSqlDataReader cr = null;
            cmd.Parameters["poz_id"].Value = poz_id;
            cmd.Parameters["art_id"].Value = art_id;
            // Runs while a nonzero source id signals that there is a link to follow. Each pass
            // overwrites bridge, so only the branch matching the current docelowo applies.
            while (pozzr_id != 0)
            {
                // Target 'A': looks for the positions on the same sales document as poz_id that
                // have zrodlo 'F' and the same article. The result kind is the literal 'A'.
                if (docelowo == "A")
                {
                    bridge =
                        @"select POZ_ID, 'A' rodzaj, ds.numer NUMER_sp,dm.numer numer_mag,  art_id, ds.doksp_id  from POZYCJA pmm, dokument_sp ds, dokument_mag dm
                                        where pmm.doksp_id =  (select doksp_id from pozycja where poz_id = " + poz_id + @")
                                            and ds.doksp_id = pmm.doksp_id 
                                            and dm.dokmag_id = pmm.dokmag_id  
                                            and zrodlo = 'F'
                                            and art_id = " + art_id;
                }
                // Targets 'F' and 'G': finds the document holding a position whose koryg_id is
                // poz_id. It returns every position of that document together with the kind and
                // number of its warehouse document.
                if (docelowo == "F" || docelowo == "G")
                {
                    bridge =
                        @"select PFK.POZ_ID, DM.RODZAJ , DM.NUMER numer_mag, pfk.art_id, ds.numer  numer_sp, ds.doksp_id
											from pozycja pfa , dokument_sp ds, pozycja pfk, dokument_mag dm
												where pfa.doksp_id =  DS.DOKSP_ID
												and DS.DOKSP_ID = PFK.DOKSP_ID
												and PFK.DOKMAG_ID =  DM.DOKMAG_ID
												and pfa.koryg_id = " + poz_id;
                }
                // Targets '?' and 'N': looks for positions of the same article with zrodlo 'P' on
                // poz_id's own sales document. The kind is the literal 'B', and both number
                // columns are empty strings.
                if (docelowo == "?" || docelowo == "N")
                {
                    bridge =
                        @"select POZ_ID, 'B' rodzaj, '' numer_mag, '' numer_sp, art_id,doksp_id from POZYCJA where doksp_id  =(Select doksp_id from POZYCJA where poz_id  = " + poz_id + @")
								and zrodlo = 'P' and art_id = " + art_id;
                }
                // For example, docelowo "Z" ends here without a query. So does "X", because no
                // branch above set bridge for it.
                if (docelowo == "Z" || docelowo == "R" || docelowo == "Y" || bridge == "")
                {
                    pozzr_id = 0;
                }
                else
                {
                    // Cleared before the query so that the loop ends when the bridge returns no
                    // row or the found position has no source links.
                    pozzr_id = 0;

                    cmd.CommandText = bridge;
                    cr = cmd.ExecuteReader();
                    // Only the first row of the bridge result is followed. Any further rows are
                    // ignored.
                    if (cr.Read())
                    {

                        // Finds the positions that name the bridge position as their source. This
                        // is the same link used by the starting query, but with no restriction on
                        // the kind of warehouse document.
                        PgSqlCommand scmd = new PgSqlCommand(
                            @"select p.poz_id pozpz_id, p.ilosc poz_pz_ilosc, pzr.poz_id, PFA.DOCELOWO, ds.rodzaj, p.art_id  , ds.numer numer_sp, dm.numer numer_mag  , ds.doksp_id
											from dokument_mag dm , POZYCJA p, POZYCJA_ZRODLO pzr, POZYCJA pfa, dokument_sp ds
										  where dm.dokmag_id = p.dokmag_id 
											and p.poz_id = PZR.PZ_ID
											and PZR.POZ_ID = pfa.poz_id 
											and ds.doksp_id = pfa.doksp_id
											and p.poz_id = " + int.Parse(cr.GetValue(cr.GetOrdinal("poz_id")).ToString()), conn);



                        // The target code is unknown at this step, so field 1 is left empty
                        // ("||"). That keeps the six-field layout the caller splits on.
                        lista.Add(cr.GetValue(cr.GetOrdinal("poz_id")).ToString() + "||" + cr.GetValue(cr.GetOrdinal("rodzaj")).ToString() + "|" + cr.GetValue(cr.GetOrdinal("numer_mag")).ToString() + "|" + cr.GetValue(cr.GetOrdinal("numer_sp")).ToString() + "|" + cr.GetValue(cr.GetOrdinal("doksp_id")).ToString());
                        PgSqlDataReader cr1 = scmd.ExecuteReader();
                        // Each source-link row is recorded and then expanded recursively before
                        // the next row is read. This makes the walk depth-first, with branches
                        // followed one after another.
                        while (cr1.Read())
                        {
                            // Replaced right after by the recursive call's result, which is always
                            // 0. It only makes that call start its loop.
                            pozzr_id = int.Parse(cr1.GetValue(cr1.GetOrdinal("pozpz_id")).ToString());
                            poz_id = int.Parse(cr1.GetValue(cr1.GetOrdinal("poz_id")).ToString());
                            docelowo = cr1.GetValue(cr1.GetOrdinal("docelowo")).ToString();
                            rodzaj_dok = cr1.GetValue(cr1.GetOrdinal("rodzaj")).ToString();
                            art_id = int.Parse(cr1.GetValue(cr1.GetOrdinal("art_id")).ToString());
                            String numer1 = cr1.GetValue(cr1.GetOrdinal("numer_mag")).ToString();
                            String numer = cr1.GetValue(cr1.GetOrdinal("numer_sp")).ToString();
                            int doksp_id = int.Parse(cr1.GetValue(cr1.GetOrdinal("doksp_id")).ToString());
                            lista.Add(poz_id + "|" + docelowo + "|" + rodzaj_dok + "|" + numer1 + "|" + numer + "|" + doksp_id);

                            pozzr_id = ZwrocDokumentyDoceloweDlaPoz(poz_id, docelowo, pozzr_id, rodzaj_dok, art_id, ref lista, conn);
                        }
                        cr1.Close();
                    }
                    cr.Close();
                }
            }
            return pozzr_id;
        }

        /// <summary>
        /// Returns ten decimals joined with '|', in this order: inflows (cmd2), outflows (cmd, negated), WZ
        /// in progress, reservations, remaining on receipts, the 'V' total, the 'C' total, then
        /// stan_calkowity, stan_wz and stan_rezerwacji from the magazyn table. Any group whose flag
        /// is false stays 0 in its slot.
        /// </summary>
        public String ObliczPrzychodyRozchody(int art_id, int nr_magazynu, bool licz_przych_rozch, bool licz_wz, bool licz_rz, bool licz_pozostalo, bool licz_wzd_braki)
        {
            using (var conn = GetConnectionPostG())
            {
                // Sums outflows across four groups of positions that are not status 'S' on
                // documents with status 'W'. The groups are sales kinds F, G, Z, R and 5;
                // corrections K, T, J and '{' with status 'K', counting only ilosc minus
                // ilosc_przed; M and '?' positions with zrodlo 'W'; and warehouse documents of
                // kind 'Y'. The outer minus makes the total negative, for example 12 issued
                // becomes -12.
                PgSqlCommand cmd = new PgSqlCommand(
                    @"select -sum(rozch) rozchody from
								(
									select sum(ilosc) rozch from dokument_sp ds, pozycja p where p.doksp_id=ds.doksp_id and ds.rodzaj in ('F','G','Z','R','5') and p.status<>'S'
									and art_id=:aid and p.nr_magazynu_poz=:nrm and ds.status='W'
									union all
									select sum(ilosc-ilosc_przed) rozch from dokument_sp ds, pozycja p where p.doksp_id=ds.doksp_id and ds.rodzaj in ('K','T','J', '{') and p.status='K'
									and art_id=:aid and p.nr_magazynu_poz=:nrm and ds.status='W'
									union all
									select sum(ilosc) rozch from dokument_sp ds, pozycja p where p.doksp_id=ds.doksp_id and ds.rodzaj in ('M','?') and p.status<>'S' and p.zrodlo='W'
									and art_id=:aid and p.nr_magazynu_poz=:nrm and ds.status='W'
									union all
									select sum(ilosc) rozch from dokument_mag dm, pozycja p where p.dokmag_id=dm.dokmag_id and dm.rodzaj='Y' and p.status<>'S'
									and art_id=:aid and p.nr_magazynu_poz=:nrm and dm.status='W'
									) g", conn);
                cmd.Parameters.AddWithValue(":aid", art_id);
                cmd.Parameters.AddWithValue(":nrm", nr_magazynu);
                // Sums inflows from receipt documents of kinds P, A and 4. It adds 'B' documents
                // whose positions either come from non-correction sales documents or have no sales
                // document. A fourth branch adds every position of one document matched by its
                // literal number.
                PgSqlCommand cmd2 = new PgSqlCommand(
                    @"select sum(przych) from
								(
									select sum(ilosc) przych from dokument_mag d, pozycja p where p.dokmag_id=d.dokmag_id and d.rodzaj in ('P','A','4') and p.status<>'S'
									and art_id=:aid and d.nr_magazynu=:nrm
									union all
									select sum(ilosc) przych from dokument_mag d, pozycja p, dokument_sp ds where p.dokmag_id=d.dokmag_id and d.rodzaj='B' and p.status<>'S'
									and ds.doksp_id=p.doksp_id and ds.rodzaj not in ('K','T','J','{')
									and art_id=:aid and d.nr_magazynu=:nrm
									union all
									select sum(ilosc) przych from dokument_mag d, pozycja p where p.dokmag_id=d.dokmag_id and d.rodzaj='B' and p.status<>'S'
									and p.doksp_id is null
									and art_id=:aid and d.nr_magazynu=:nrm
									union all
									select sum(ilosc) przych from dokument_mag d, pozycja p where p.dokmag_id=d.dokmag_id and d.numer='PzK 15067/02/2012'
									and art_id=:aid and d.nr_magazynu=:nrm
									) g", conn);
                cmd2.Parameters.AddWithValue(":aid", art_id);
                cmd2.Parameters.AddWithValue(":nrm", nr_magazynu);
                // WZ in progress: open ('O') positions on W or 3 documents that have no sales
                // document or whose sales document has status 'Z'. cmd5 and cmd6 below have the
                // same shape for kinds V and C.
                PgSqlCommand cmd3 = new PgSqlCommand(
                    @"select sum(suma) from
					(select sum(ilosc) as suma from dokument_mag d, pozycja p  where d.rodzaj in ('W','3') and p.doksp_id is null
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid
					union	all
					select sum(ilosc) as suma from dokument_mag d, dokument_sp ds, pozycja p  where d.rodzaj in ('W','3') and p.doksp_id=ds.doksp_id and ds.status='Z'
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid) g", conn);
                cmd3.Parameters.AddWithValue(":aid", art_id);
                cmd3.Parameters.AddWithValue(":nrm", nr_magazynu);
                PgSqlCommand cmd5 = new PgSqlCommand(
                    @"select sum(suma) from
					(select sum(ilosc) as suma from dokument_mag d, pozycja p  where d.rodzaj in ('V') and p.doksp_id is null
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid
					union	all
					select sum(ilosc) as suma from dokument_mag d, dokument_sp ds, pozycja p  where d.rodzaj in ('V') and p.doksp_id=ds.doksp_id and ds.status='Z'
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid) g", conn);
                cmd5.Parameters.AddWithValue(":aid", art_id);
                cmd5.Parameters.AddWithValue(":nrm", nr_magazynu);

                PgSqlCommand cmd6 = new PgSqlCommand(
                    @"select sum(suma) from
					(select sum(ilosc) as suma from dokument_mag d, pozycja p  where d.rodzaj in ('C') and p.doksp_id is null
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid
					union	all
					select sum(ilosc) as suma from dokument_mag d, dokument_sp ds, pozycja p  where d.rodzaj in ('C') and p.doksp_id=ds.doksp_id and ds.status='Z'
						and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid) g", conn);
                cmd6.Parameters.AddWithValue(":aid", art_id);
                cmd6.Parameters.AddWithValue(":nrm", nr_magazynu);
                // Reservations: open X or O positions, plus Y positions on documents with status
                // 'Z'. It also adds the latest stocktake shortage turned positive; for example,
                // roznica -3 adds 3.
                PgSqlCommand cmd7 = new PgSqlCommand(
                    @"select sum(suma) from 
					(select coalesce(sum(ilosc),0) as suma from dokument_mag d, pozycja p  where d.rodzaj in ('X','O') 
					    and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid
					union all
						select coalesce(sum(ilosc),0) as suma from dokument_mag d, pozycja p where d.dokmag_id=p.dokmag_id and d.rodzaj='Y'
							and p.art_id=:aid and d.nr_magazynu=:nrm and p.status<>'S' and d.status='Z'
					union	all
						select coalesce(-roznica,0) as suma from remanent_snapshot rs where nr_magazynu=:nrm and rs.art_id=:aid and ostatni='T' and roznica<0) g", conn);
                cmd7.Parameters.AddWithValue(":aid", art_id);
                cmd7.Parameters.AddWithValue(":nrm", nr_magazynu);
                // Quantity still on stock (ilosc_na_stanie) for open positions on receipt
                // documents of kinds P, B, A and 4.
                PgSqlCommand cmd8 = new PgSqlCommand(
                    @"select sum(ilosc_na_stanie) as suma from dokument_mag d, pozycja p  where d.rodzaj in ('P','B','A','4') 
					    and d.dokmag_id=p.dokmag_id and p.status='O' and d.nr_magazynu=:nrm and p.art_id=:aid", conn);
                cmd8.Parameters.AddWithValue(":aid", art_id);
                cmd8.Parameters.AddWithValue(":nrm", nr_magazynu);

                //stan magazynowy
                PgSqlCommand cmd9 = new PgSqlCommand(
                    @"select stan_calkowity, stan_wz, stan_rezerwacji from magazyn where nr_magazynu=:nrmag and art_id=:aid", conn);
                cmd9.Parameters.AddWithValue(":nrmag", nr_magazynu);
                cmd9.Parameters.AddWithValue(":aid", art_id);

                decimal przychody = 0, rozchody = 0,
                    wz_w_trakcie = 0, rezerwacje = 0,
                    pozostalo = 0, rozchody_zap = 0,
                    rozchody_zap_wel = 0,
                    sm_stan_calkowity = 0,
                    sm_stan_wz = 0,
                    sm_stan_rezerwacji = 0;

                // With no magazyn row for this article and warehouse, the three stock values stay
                // 0. The reader is closed before any scalar query runs on the same connection.
                PgSqlDataReader dr = cmd9.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    sm_stan_calkowity = ((DbDataReader)dr)["stan_calkowity"].ToDecimal();
                    sm_stan_wz = ((DbDataReader)dr)["stan_wz"].ToDecimal();
                    sm_stan_rezerwacji = ((DbDataReader)dr)["stan_rezerwacji"].ToDecimal();
                }
                dr.Close();


                Object s = null;

                if (licz_przych_rozch)
                {
                    s = cmd.ExecuteScalar();
                    // SUM over no rows yields a database null, and its ToString() is empty. The
                    // check therefore keeps the default 0 instead of passing null to
                    // Convert.ToDecimal.
                    if (s != null && s.ToString() != "")
                    {
                        rozchody = Convert.ToDecimal(s);
                    }

                    s = cmd2.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        przychody = Convert.ToDecimal(s);
                    }
                }

                if (licz_wz)
                {
                    s = cmd3.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        wz_w_trakcie = Convert.ToDecimal(s);
                    }
                }
                if (licz_rz)
                {
                    s = cmd7.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        rezerwacje = Convert.ToDecimal(s);
                    }
                }
                if (licz_pozostalo)
                {
                    s = cmd8.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        pozostalo = Convert.ToDecimal(s);
                    }
                }

                if (licz_wzd_braki)
                {
                    s = cmd5.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        rozchody_zap = Convert.ToDecimal(s);
                    }

                    s = cmd6.ExecuteScalar();
                    if (s != null && s.ToString() != "")
                    {
                        rozchody_zap_wel = Convert.ToDecimal(s);
                    }
                }
                // The decimals are formatted with the current culture, so the decimal separator
                // may be a comma. The '|' separator does not clash with it.
                return (przychody.ToString() + "|" + rozchody.ToString() + "|" +
                    wz_w_trakcie.ToString() + "|" + rezerwacje.ToString() + "|" +
                    pozostalo.ToString() + "|" + rozchody_zap.ToString() + "|" +
                    rozchody_zap_wel.ToString() + "|" + sm_stan_calkowity.ToString() + "|" +
                    sm_stan_wz.ToString() + "|" + sm_stan_rezerwacji.ToString());
            }
        }

        /// <summary>
        /// Marks one sales document as not blocking. It uses the caller's connection and neither
        /// opens nor disposes it. A missing doksp_id simply updates no rows.
        /// </summary>
        public void UstawDokumentJakoNieBokujacy(int dokspId, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set blokujacy = 'N' where doksp_id = :did", conn);

            cmd.Parameters.AddWithValue("did", dokspId);
            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Lists correction documents (kind 'K', status 'Z') of one contractor. numer_fa is the
        /// number of the document each one is linked to through id_powiazanego, so corrections
        /// without a linked document are left out.
        /// </summary>
        public DataTable ZaladujKorektyPrzygDlaKontr(int kontr_id)
        {
            using (var conn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(
                    @"select d.doksp_id, d.numer, dkor.numer as numer_fa, d.data_wystawienia, d.netto from dokument_sp d, dokument_sp dkor 
							where d.rodzaj='K' and d.status='Z' and d.id_powiazanego=dkor.doksp_id
									and d.kontr_id=" + kontr_id, conn);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Returns "method number|amount" from the first stored row for the document, or null when
        /// none exists. The amount is formatted with the current culture.
        /// </summary>
        public String ZwrocDodatkowaSposobPlatnosci(int dokspId)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            using (PgSqlCommand cmd = new PgSqlCommand(
                       @"select nr_sposobu_platnosci , wartosc from dokument_sp_dod_sp_platnosci where doksp_id = :dokspId",
                       conn))
            {

                cmd.Parameters.Add("dokspId", dokspId);

                using (PgSqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;

                    Int32 nrSposobuPlatnosci = reader.GetInt(0);
                    Decimal wartosc = reader.GetDecimal(1);
                    String wynik = String.Format("{0}|{1}", nrSposobuPlatnosci, wartosc);
                    return wynik;

                }
            }
        }

        /// <summary>
        /// Removes every extra payment row of the document, so that a later insert leaves at most
        /// the one new row. It runs on the connection passed in.
        /// </summary>
        private void UsunPoprzeniaDodatkowaFormePlatnosci(PgSqlConnection polaczenie, int dokspId)
        {
            using (PgSqlCommand cmd = new PgSqlCommand("DELETE FROM dokument_sp_dod_sp_platnosci WHERE doksp_id = :dokspId",
                                                       polaczenie))
            {
                cmd.Parameters.Add("dokspId", dokspId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces the document's extra payment method. The old rows are always deleted first. A
        /// zero amount therefore just clears the setting, while any other amount inserts one new
        /// row.
        /// </summary>
        public void ZapiszDodatkowaFormePlatnosci(int dokspId, Int32 nrSposobuPlatnosci, Decimal wartosc)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                UsunPoprzeniaDodatkowaFormePlatnosci(conn, dokspId);

                // The delete has already run at this point, and no transaction joins it to the
                // insert below.
                if (wartosc == 0)
                    return;

                using (PgSqlCommand cmd = new PgSqlCommand(
                    @"insert into dokument_sp_dod_sp_platnosci (doksp_id, nr_sposobu_platnosci , wartosc)
				values(:dokspId, :nrSposobuPlatnosci, :wartosc)",
                    conn))
                {
                    cmd.Parameters.Add("dokspId", dokspId);
                    cmd.Parameters.Add("nrSposobuPlatnosci", nrSposobuPlatnosci);
                    cmd.Parameters.Add("wartosc", wartosc);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds a synthetic entry with id 0, 'Brak' and order 0 to the stored priorities, then
        /// sorts everything by kolejnosc. UNION also drops any stored row identical to that entry.
        /// </summary>
        public MotoCls.PriorytetyWz.DcPriorytetWz[] ZwrocPriorytetyWz()
        {
            var wynik = new List<MotoCls.PriorytetyWz.DcPriorytetWz>();
            
            using (var conn = GetConnectionPostG())
            using (var cmd =
                    new PgSqlCommand("select priorytet_id, nazwa, opis, kolejnosc from s_priorytet_wz " +
                         "union select 0, 'Brak', 'Brak', 0 " + 
                         " order by kolejnosc", conn))
            {
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var priorytetId = dr.GetInt(0);
                        var nazwa = dr.GetString(1);
                        var opis = dr.GetString(2);
                        var kolejnosc = dr.GetInt(3);

                        wynik.Add(new MotoCls.PriorytetyWz.DcPriorytetWz() { PriorytetId = priorytetId, Nazwa = nazwa, Opis = opis, Kolejnosc = kolejnosc });
                    }                
                }
            }

            return wynik.ToArray();
        }

        /// <summary>
        /// Returns true once the update runs, even if no row has that priorityId. On a failure
        /// during the update it logs the id and name and returns false. Failures while opening the
        /// connection happen outside the try and propagate.
        /// </summary>
        public Boolean AktualizujPriorytetWz(int priorytetId, int kolejnosc, string nazwa, string opis)
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    using (var cmd =
                        new PgSqlCommand("UPDATE s_priorytet_wz set kolejnosc = :kolejnosc, nazwa = :nazwa, opis = :opis WHERE priorytet_id = :priorytetId", conn))
                    {
                        cmd.Parameters.Add("priorytetId", priorytetId);
                        cmd.Parameters.Add("kolejnosc", kolejnosc);
                        cmd.Parameters.Add("nazwa", nazwa);
                        cmd.Parameters.Add("opis", opis);
                        cmd.ExecuteNonQuery();

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad(methodName: "AktualizujPriorytetWz", inputs: String.Format("priorytetId = {0}, nazwa = {1}", priorytetId, nazwa), exception: ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts a priority inside a transaction and returns the new priorytet_id from RETURNING.
        /// On failure it rolls back, logs the name and returns 0, the same id the synthetic 'Brak'
        /// entry uses in ZwrocPriorytetyWz.
        /// </summary>
        public int ZapiszPriorytet(int kolejnosc, string nazwa, string opis)
        {
            using (var conn = GetConnectionPostG())
            {
                var t = conn.BeginTransaction();
                try
                {
                    using (
                        var cmd =
                            new PgSqlCommand(
                                "insert into s_priorytet_wz(nazwa, opis, kolejnosc) values(:nazwa, :opis, :kolejnosc) returning priorytet_id",
                                conn))
                    {
                        cmd.Parameters.Add("nazwa", nazwa);
                        cmd.Parameters.Add("opis", opis);
                        cmd.Parameters.Add("kolejnosc", kolejnosc);
                        int id = cmd.ExecuteScalar().ToInt();
                        t.Commit();
                        return id;
                    }
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad(methodName: "ZapiszPriorytet", inputs: "nazwa = " + nazwa, exception: ex);
                    return 0;

                }
            }
        }
    }
}
