/*
 * Runs PostgreSQL queries and writes through the Devart PgSql provider for sales and warehouse
 * documents. The invoice report and the replacement-article check each obtain a connection from
 * GetConnectionPostG and dispose it when done. The other three methods work on a connection passed
 * in by the caller and leave it open for the caller to manage.
 * ZapiszAdnotacjeDokumentuWzdJakoSkasowana gathers a document's position ids and hands them to
 * ZapiszAdnotacjePozycjiWzdJakoSkasowana, which copies each position's details into
 * poz_skasowane_wzd_zd. WyslijDoWydruku adds a single row to the print queue table
 * kolejka_wydruku.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    public partial class SVSprzedaz
    {
        /// <summary>
        /// Returns per-invoice, per-delivery-month net and VAT totals for invoices in the date
        /// range that have a warehouse-linked position in a different month from the invoice. Once
        /// an invoice qualifies, all of its matching positions are reported, same-month ones
        /// included. A position's net is the discounted unit price rounded to 2 places, times
        /// quantity, rounded again. For example, skonto 10, cena 12.345, ilosc 3 gives 11.11 * 3 =
        /// 33.33, and at 23% VAT that is 7.67. A null skonto means no discount. VAT is rounded per
        /// position before it is summed.
        /// </summary>
        public DataTable ZwrocFakturyZRozbiciemNaWzMiesiac(DateTime dataOd, DateTime dataDo)
        {
            using (var conn = GetConnectionPostG())
            {  
                // The inner select groups by VAT rate so each rate's VAT is computed separately.
                // The outer select merges those rates into one row per invoice and month. The VAT
                // total is the sixth column and has no alias.
                var cmd = new PgSqlCommand(
					@"select doksp_id,
								 numer_fa,
								 data_wystawienia_fa,
								 data_dostawy,
								sum (wartosc_netto) as wartosc_netto,
							  sum(round(wartosc_netto*PROCENT_VAT/100 ,2))
                from
                (
								select ds.doksp_id,
								ds.numer numer_fa,
								ds.data_wystawienia data_wystawienia_fa,
								to_char(dm.data_wystawienia,'MM-YYYY') data_dostawy,
								sum (round
										  (
											round((case when ds.skonto is null then 1 else 1-ds.skonto/100 end) * p.cena,2)
													 * p.ilosc,2)
													) as wartosc_netto,
								 V.PROCENT_VAT
								from
								dokument_sp ds,
								pozycja p,
								dokument_mag dm,
								s_stawka_vat v
								where
								ds.rodzaj = 'F'
								and p.doksp_id= ds.doksp_id
								and p.dokmag_id = dm.dokmag_id
								and dm.rodzaj ='W'
								AND P.NR_STAWKI_VAT=V.NR_STAWKI_VAT
								and p.status='O'
                and p.status <>'S'
								and ds.doksp_id in
								(
								select  distinct  ds.doksp_id
								from dokument_sp ds,pozycja p,dokument_mag dm
								where  date(ds.data_wystawienia) >= date(:data_od) and date(ds.data_wystawienia) <= date(:data_do)
								and ds.rodzaj = 'F'
								and p.doksp_id= ds.doksp_id
								and p.dokmag_id = dm.dokmag_id
								and dm.rodzaj ='W'
								and p.status='O'
                and p.status <>'S'
                and to_char(dm.data_wystawienia,'MM-YYYY')<> to_char(ds.data_wystawienia,'MM-YYYY')
								)
								group by ds.doksp_id, ds.numer,ds.data_wystawienia,to_char(dm.data_wystawienia,'MM-YYYY'),V.PROCENT_VAT
                )	ss
                group by doksp_id, numer_fa,data_wystawienia_fa, data_dostawy
								order by doksp_id", conn);
                // Both bounds drop the time part, and the SQL compares with date(), so the range
                // includes the whole first and last day.
                cmd.Parameters.Add("data_od", PgSqlType.Date).Value = dataOd.Date;
                cmd.Parameters.Add("data_do", PgSqlType.Date).Value = dataDo.Date;
                var da = new PgSqlDataAdapter(cmd);
                var ds = new DataSet();

                // The adapter produces a single result table, which stays usable after the
                // connection is disposed.
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Returns true as soon as one article's nr_cyvedor row has a non-null id_Zastepnika, and
        /// skips the remaining articles. An empty list, or articles with no matching row, give
        /// false.
        /// </summary>
        public bool SprawdzCzyKtorykolwiekArtykulMaZastepnik(List<Cls.CLZamowienie> artykuly)
        {
            using (var conn = GetConnectionPostG())
            {
                // One command is reused for every article. The parameter is declared once and only
                // its value changes on each pass.
                using (var cmdart = new PgSqlCommand("select id_Zastepnika FROM artykul WHERE nr_cyvedor = :nrcyvedor",conn))
                {
                    cmdart.Parameters.Add("nrcyvedor", PgSqlType.VarChar);
                    foreach (var art in artykuly)
                    {
                        cmdart.Parameters["nrcyvedor"].Value = art.NrCyvedor;
                        var wynik = cmdart.ExecuteScalar();
                        // ExecuteScalar returns null when no row matches and DBNull when the
                        // column is empty. Both count as having no replacement.
                        if (wynik != null && wynik != DBNull.Value)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Expects a comma-separated list of position ids. Writes one row to poz_skasowane_wzd_zd
        /// for each row the join returns, with the given user recorded as the one who deleted it.
        /// </summary>
        public void ZapiszAdnotacjePozycjiWzdJakoSkasowana(PgSqlConnection polaczenie, string pozIdInDoZapytania, int uzytId)
        {
            // Keeps only entries that parse as a long once trimmed, so " 12, x,7 ," becomes
            // "12,7".
            var bezpieczneId = string.Join(",", (pozIdInDoZapytania ?? string.Empty)
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => { long n; return long.TryParse(s, out n); }));

            // The filtered list is formatted straight into the IN clause. The sales document is
            // joined only when its rodzaj is 'Z', so other kinds leave numer_zd null. The source
            // warehouse document is reached through pozycja_zrodlo, so a position with several
            // source rows appears once per source.
            using (var selectInCmd = new PgSqlCommand(
                    string.Format(@"SELECT
                    p.poz_id, dm.numer wzd, ds.numer zd, p.art_id, p.ilosc, dmzr.numer numer_pz, dm.kontr_id, dm.uwagi, p.uzyt_id
                FROM
                    pozycja p
                        JOIN dokument_mag dm ON
                            p.dokmag_id = dm.dokmag_id  AND poz_id IN ({0})
                        LEFT OUTER JOIN dokument_sp ds ON
                            p.doksp_id = ds.doksp_id AND ds.rodzaj = 'Z'
                        LEFT OUTER JOIN pozycja_zrodlo pz ON p.poz_id = pz.poz_id
                        LEFT OUTER JOIN pozycja pzr ON pzr.poz_id = pz.pz_id
                        LEFT OUTER JOIN dokument_mag dmzr ON dmzr.dokmag_id = pzr.dokmag_id", bezpieczneId), polaczenie))
            {
                // Parameters are declared once before the loop. Each row read then overwrites
                // their values and runs the insert again.
                using (var insCmd = new PgSqlCommand(@"INSERT INTO poz_skasowane_wzd_zd (poz_id, art_id, ilosc, numer_wzd, numer_zd, data_skasowania, uzyt_id_skasowal, numer_pz, kontr_id, uwagi, uzyt_id)
                  VALUES (:pozId, :art_id, :ilosc, :numer_wzd, :numer_zd, current_timestamp, :uzyt_id_skasowal, :numer_pz, :kontr_id, :uwagi, :uzyt_id)", polaczenie))
                {
                    insCmd.Parameters.Add("pozId", PgSqlType.Int);
                    insCmd.Parameters.Add("art_id", PgSqlType.Int);
                    insCmd.Parameters.Add("ilosc", PgSqlType.Double);
                    insCmd.Parameters.Add("numer_wzd", PgSqlType.VarChar);
                    insCmd.Parameters.Add("numer_zd", PgSqlType.VarChar);
                    insCmd.Parameters.Add("uzyt_id_skasowal", PgSqlType.Int);
                    insCmd.Parameters.Add("numer_pz", PgSqlType.VarChar);
                    insCmd.Parameters.Add("kontr_id", PgSqlType.Double);
                    insCmd.Parameters.Add("uwagi", PgSqlType.VarChar);
                    insCmd.Parameters.Add("uzyt_id", PgSqlType.Int);

                    using (var dr = selectInCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var pozId = dr.GetInt(0);
                            var numerWzd = dr.GetString(1);
                            // Null columns become placeholder values here. The checks below turn
                            // most of them back into DBNull before the insert.
                            var numerZd = dr.IsDBNull(2) ? string.Empty : dr.GetString(2);
                            var artId = dr.GetInt(3);
                            var ilosc = dr.GetDecimal(4);
                            // A missing source document is stored as the literal "Brak" instead of
                            // null.
                            var numerPz = dr.IsDBNull(5) ? "Brak" : dr.GetString(5);
                            var kontrId = dr.IsDBNull(6) ? 0 : dr.GetDecimal(6);
                            var uwagi = dr.IsDBNull(7) ? string.Empty : dr.GetString(7);
                            var kontr_uzyt_id = dr.IsDBNull(8) ? string.Empty : dr.GetString(8);

                            insCmd.Parameters["pozId"].Value = pozId;
                            insCmd.Parameters["art_id"].Value = artId;
                            insCmd.Parameters["ilosc"].Value = ilosc;
                            insCmd.Parameters["numer_wzd"].Value = numerWzd;
                            // An empty note is stored as null, the same as a missing one.
                            if (string.IsNullOrEmpty(uwagi))
                            {
                                insCmd.Parameters["uwagi"].Value = DBNull.Value;
                            }
                            else
                            {
                                insCmd.Parameters["uwagi"].Value = uwagi;
                            }
                            if (string.IsNullOrEmpty(numerZd))
                            {
                                insCmd.Parameters["numer_zd"].Value = DBNull.Value;
                            }
                            else
                            {
                                insCmd.Parameters["numer_zd"].Value = numerZd;
                            }
                            insCmd.Parameters["uzyt_id_skasowal"].Value = uzytId;
                            insCmd.Parameters["numer_pz"].Value = numerPz;
                            // A kontr_id of 0 is stored as null, so a stored 0 and a missing value
                            // end up the same.
                            if (kontrId == 0)
                            {
                                insCmd.Parameters["kontr_id"].Value = DBNull.Value;
                            }
                            else
                            {
                                insCmd.Parameters["kontr_id"].Value = kontrId;
                            }
                            if (string.IsNullOrEmpty(kontr_uzyt_id))
                            {
                                insCmd.Parameters["uzyt_id"].Value = DBNull.Value;
                            }
                            else
                            {
                                insCmd.Parameters["uzyt_id"].Value = kontr_uzyt_id;
                            }

                            // data_skasowania comes from current_timestamp on the server, so every
                            // row gets the database time of its own insert.
                            insCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the sales document's rodzaj is 'Z'. It collects all of that document's
        /// position ids into a comma-separated list and passes them on for annotation.
        /// </summary>
        private void ZapiszAdnotacjeDokumentuWzdJakoSkasowana(PgSqlConnection polaczenie, int dokspId,
            int uzytId)
        {
            using (var selectDokumentCmd = new PgSqlCommand("SELECT rodzaj from dokument_sp where doksp_id = :dokspId", polaczenie))
            {
                selectDokumentCmd.Parameters.AddWithValue("dokspId", dokspId);

                // jeżeli dokument nie jest WZ-ką lub ZDW-ką  to do poz_skasowane_wzd_zd nie wstawiamy żadnej informacji
                if (selectDokumentCmd.ExecuteScalar().ToString() != "Z")
                {
                    return;
                }
            }

            // Builds the list as "id," for each row.
            var positionIdIn = new System.Text.StringBuilder();

            using (var selectPozCmd = new PgSqlCommand("SELECT poz_id from pozycja where doksp_id = :doksp_id", polaczenie))
            {
                selectPozCmd.Parameters.AddWithValue("doksp_id", dokspId);

                using (var dr = selectPozCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        positionIdIn.AppendFormat("{0},", dr.GetInt(0));
                    }
                }
            }

            // A document with no positions returns here, so the next method is never called with
            // an empty id list.
            if (positionIdIn.Length == 0)
            {
                return;
            }

            // Removes the trailing comma, so positions 5 and 9 give "5,9".
            var pozIdInZapytania = positionIdIn.ToString().Substring(0, positionIdIn.Length - 1);

            ZapiszAdnotacjePozycjiWzdJakoSkasowana(polaczenie, pozIdInZapytania, uzytId);
        }
        /// <summary>
        /// Adds one print request to kolejka_wydruku on the caller's connection. DATA_WPROWADZENIA
        /// is set to the server's current_date, which holds the date only.
        /// </summary>
        internal void WyslijDoWydruku( int dok_id, string rodzaj, string stacja, string stan_przed, string stan_po, 
            int uzyt_id,string rodzaj_wydruku,string znacznik, int filia_wydruk,
            PgSqlConnection conn)
        {
			PgSqlCommand cmd = new PgSqlCommand(@"insert into kolejka_wydruku( DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED,
																								STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU,
																								ZNACZNIK, FILIA_ID)
																								values
																								(
																								:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED,
																								:STAN_PO, :UZYT_ID, current_date, :RODZAJ_WYDRUKU,
																								:ZNACZNIK, :FILIA_ID )", conn);
            // Only an exactly empty znacznik becomes a null value. Any other string is passed
            // through unchanged.
            cmd.Parameters.Add("ZNACZNIK", PgSqlType.Char);
            if (znacznik == "")
            {
                cmd.Parameters["ZNACZNIK"].Value = null;
            }
            else
            {
                cmd.Parameters["ZNACZNIK"].Value = znacznik;
            }
            // Parameters bind by name, so the order they are added in does not need to match the
            // column order in the INSERT.
            cmd.Parameters.AddWithValue("DOK_ID", dok_id);
										cmd.Parameters.AddWithValue("RODZAJ_DOKUMENTU", rodzaj);
										cmd.Parameters.AddWithValue("PC_ID", stacja);
										cmd.Parameters.AddWithValue("STAN_PRZED", stan_przed);
										cmd.Parameters.AddWithValue("STAN_PO", stan_po);
            cmd.Parameters.Add("FILIA_ID", PgSqlType.Int);
            // A filia_wydruk of zero or below leaves FILIA_ID null.
            if (filia_wydruk > 0)
            {
                cmd.Parameters["FILIA_ID"].Value = filia_wydruk;
            }
            else
            {
                cmd.Parameters["FILIA_ID"].Value = null;
            }
										cmd.Parameters.AddWithValue("UZYT_ID", uzyt_id);
										cmd.Parameters.AddWithValue("RODZAJ_WYDRUKU", rodzaj_wydruku);
										cmd.ExecuteNonQuery();
		}
    }
}
