/*
 * Reads archived turnover figures and per-article sales positions from PostgreSQL through Devart
 * connections and returns them as pipe-delimited text lines. Each of the three archive methods
 * takes a connection from GetConnectionPostG, fills a DataTable from one fixed query and formats
 * every row's ItemArray. ZwrocObrotyArtykulu keeps one connection across several queries: it reads
 * invoice positions, then corrections, then looks up the original of each correction whose
 * position was not among the invoice rows. It merges all of these into three dictionaries keyed by
 * position id. Line order in that output follows dictionary enumeration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Data;
using System.Data.Odbc;
using Devart.Data.PostgreSql;
using Devart.Data;

namespace SelroTro.MotoDB
{
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Returns one line per row of the yearly archive. Year and days are written as they come,
        /// and the seven amounts use "### ### ##0.00", so 1234567.891 becomes "1 234 567.89" with
        /// the current culture's decimal separator.
        /// </summary>
        public string[] ZwrocObrotyArchiwalne_Rok()
        {
            string polecenie = @"SELECT
							  rok, dni, obrot_netto, obrot_brutto, 
							  marza_netto, marza_procent, zakup_netto, 
							  mag_netto_koniec_roku, wsz_mag_netto_koniec_roku 
							FROM 
							  OBROTY_ARCHIWALNE_ROK";

            DataTable tabelka = new DataTable();
            using (PgSqlConnection sc = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = sc;
                cmd.CommandText = polecenie;
                PgSqlDataAdapter ad = new PgSqlDataAdapter(cmd);
                ad.Fill(tabelka);
            }

            List<string> obrotyRokami = new List<string>();

            for (int i = 0; i < tabelka.Rows.Count; i++)
            {
                DataRow row = tabelka.Rows[i];
                // ItemArray is passed as the params object array, so placeholder index i takes the
                // i-th selected column. Changing the SELECT column order or count shifts or breaks
                // the formatting.
                obrotyRokami.Add(string.Format("{0}|{1}|{2:### ### ##0.00}|{3:### ### ##0.00}|{4:### ### ##0.00}|{5:### ### ##0.00}|{6:### ### ##0.00}|{7:### ### ##0.00}|{8:### ### ##0.00}",row.ItemArray));
            }

            return obrotyRokami.ToArray();   
        }

        /// <summary>
        /// Builds a single summary line of the earliest year and the column sums. The margin
        /// percentage is recomputed from the summed margin over the summed turnover, so 25 000 over
        /// 100 000 gives 25.00. When the turnover sum is 0, the CASE divides by 1 instead.
        /// </summary>
        public string ZwrocObrotyArchiwalne_OgolnaSuma()
        {
            string polecenie = @"SELECT
							  Min(ROK) MinRok, SUM(obrot_netto) obrot_netto, SUM(obrot_brutto) obrot_brutto, 
							  SUM(marza_netto) marza_netto, ROUND(100 * SUM(marza_netto)/ (CASE WHEN SUM(obrot_netto) = 0 THEN 1 ELSE SUM(obrot_netto) END) ,2)  marza_procent, SUM(zakup_netto) zakup_netto, 
							  SUM(mag_netto_koniec_roku) mag_netto_koniec_roku, SUM(wsz_mag_netto_koniec_roku ) wsz_mag_netto_koniec_roku
							FROM 
							  OBROTY_ARCHIWALNE_ROK";

            DataTable tabelka = new DataTable();
            using (PgSqlConnection sc = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = sc;
                cmd.CommandText = polecenie;
                PgSqlDataAdapter ad = new PgSqlDataAdapter(cmd);
                ad.Fill(tabelka);
            }

            // An aggregate without GROUP BY yields exactly one row even for an empty table, so
            // Rows[0] exists. This format has eight placeholders because the summary has no days
            // column.
            return string.Format("{0}|{1:### ### ##0.00}|{2:### ### ##0.00}|{3:### ### ##0.00}|{4:### ### ##0.00}|{5:### ### ##0.00}|{6:### ### ##0.00}|{7:### ### ##0.00}", tabelka.Rows[0].ItemArray);  
        }

        /// <summary>
        /// Same pattern as the yearly list, but with ten columns; year, month and days are left
        /// unformatted.
        /// </summary>
        public string[] ZwrocObrotyArchiwalne_Miesiac()
        {
            string polecenie = @"SELECT
								rok, miesiac, dni, obrot_netto, obrot_brutto, 
								marza_netto, marza_procent, zakup_netto, 
								mag_netto_koniec_roku, wsz_mag_netto_koniec_roku 
							FROM 
								OBROTY_ARCHIWALNE_MIESIAC";

            DataTable tabelka = new DataTable();
            using (PgSqlConnection sc = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = sc;
                cmd.CommandText = polecenie;
                PgSqlDataAdapter ad = new PgSqlDataAdapter(cmd);
                ad.Fill(tabelka);
            }

            List<string> obrotyMiesiac = new List<string>();

            for (int i = 0; i < tabelka.Rows.Count; i++)
            {
                DataRow row = tabelka.Rows[i];
                obrotyMiesiac.Add(string.Format("{0}|{1}|{2}|{3:### ### ##0.00}|{4:### ### ##0.00}|{5:### ### ##0.00}|{6:### ### ##0.00}|{7:### ### ##0.00}|{8:### ### ##0.00}|{9:### ### ##0.00}",row.ItemArray));
            }

            return obrotyMiesiac.ToArray(); 
        }

        /// <summary>
        /// Returns "net|quantity|purchase net" per sales position of article art_Id issued on or
        /// after dataPocz. A value of 0 for kontr_Id, filia_id or nr_magazynu leaves that filter
        /// out.
        /// </summary>
        public string[] ZwrocObrotyArtykulu(DateTime dataPocz, int art_Id, int kontr_Id, int filia_id = 0, int nr_magazynu = 0)
        {
            PgSqlConnection sc = GetConnectionPostG();

            List<string> listaLinii = new List<string>();

            // The three dictionaries share the same position-id keys and are always written
            // together, so each key has all three values.
            Dictionary<int, decimal> fakSprzCenaNetto = new Dictionary<int, decimal>(); //numer pozycji, netto
            Dictionary<int, decimal> fakSprzCenaIlosc = new Dictionary<int, decimal>(); //numer pozycji, ilosc
            Dictionary<int, decimal> fakSprzCenaZakupNetto = new Dictionary<int, decimal>(); //numer pozycji, netto

            // Holds corrections, keyed by the corrected position id, whose original position was
            // not read by the first query. Net and purchase values are rounded to 2 decimals.
            Dictionary<int, decimal> korektyOrgNetto = new Dictionary<int, decimal>();
            Dictionary<int, decimal> korektyOrgIlosc = new Dictionary<int, decimal>();
            Dictionary<int, decimal> korektyOrgZakupNetto = new Dictionary<int, decimal>();


            // Net value is price × quantity × rate × (1 − discount/100), e.g. 100 × 2 × 1 × (1 −
            // 3/100) = 194. Only positions with status 'O' on documents of kind F or G are read.
            string polecenie = @"select poz_id,(POZ.CENA * POZ.ILOSC * DS.KURS * (1 - ds.SKONTO / 100)), poz.ilosc, POZ.SREDNIA_CENA_ZAKUPU * POZ.ILOSC as zakupnetto
                            from POZYCJA poz , DOKUMENT_SP ds
							where POZ.DOKSP_ID = DS.DOKSP_ID
							and date(DS.DATA_WYSTAWIENIA) >= :data
							and POZ.STATUS = 'O'
							and DS.RODZAJ in ('F','G')
							and POZ.ART_ID = :aid";

            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = sc;
            cmd.Parameters.AddWithValue("data", dataPocz.Date);
            cmd.Parameters.AddWithValue("aid", art_Id);

            // Filters and their parameters go onto the same command, which the corrections query
            // reuses with its parameters intact.
            if (kontr_Id != 0)
            {
                polecenie += " and DS.kontr_id = :kid";
                cmd.Parameters.AddWithValue("kid", kontr_Id);
            }
            if (filia_id != 0)
            {
                polecenie += " and DS.filia_id = :fid";
                cmd.Parameters.AddWithValue("fid", filia_id);
            }
            if (nr_magazynu != 0)
            {
                polecenie += " and POZ.nr_magazynu_poz = :nrMagazynu";
                cmd.Parameters.AddWithValue("nrMagazynu", nr_magazynu);
            }
            cmd.CommandText = polecenie;

            PgSqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                // A repeated poz_id overwrites the earlier values instead of adding to them.
                fakSprzCenaNetto[int.Parse(rdr[0].ToString())] = rdr.GetDecimal(1);
                fakSprzCenaIlosc[int.Parse(rdr[0].ToString())] = rdr.GetDecimal(2);
                fakSprzCenaZakupNetto[int.Parse(rdr[0].ToString())] = rdr.GetDecimal(3);
            }
            rdr.Close();

            // Reuses cmd. Each clause is appended under the same condition as before, so every
            // placeholder here has a parameter already added. koryg_id identifies the position
            // being corrected.
            polecenie = @"select koryg_id, (POZ.CENA * POZ.ILOSC * DS.KURS * (1 - ds.SKONTO / 100)), poz.ilosc, poz.srednia_cena_zakupu * poz.ilosc  
                    from POZYCJA poz , DOKUMENT_SP ds
					where POZ.DOKSP_ID = DS.DOKSP_ID
					and date(DS.DATA_WYSTAWIENIA) >= :data
					and POZ.STATUS = 'K'
					and DS.RODZAJ in ('K','T')
					and POZ.ART_ID = :aid";

            if (kontr_Id != 0)
            {
                polecenie += " and DS.kontr_id = :kid";
            }
            if (filia_id != 0)
            {
                polecenie += " and DS.filia_id = :fid";
            }
            if (nr_magazynu != 0)
            {
                polecenie += " and POZ.nr_magazynu_poz = :nrMagazynu";
            }
            cmd.CommandText = polecenie;

            rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                decimal dummy;
                dummy = 0;

                int idKor = int.Parse(rdr[0].ToString());

                // If the corrected position was read above, the correction's values replace the
                // invoice values, so the line shows the state after correction.
                if (fakSprzCenaNetto.TryGetValue(idKor, out dummy))
                {
                    //korekta do faktury sprzedaży w tym okresie
                    fakSprzCenaNetto[idKor] = rdr.GetDecimal(1);
                    fakSprzCenaIlosc[idKor] = rdr.GetDecimal(2);
                    fakSprzCenaZakupNetto[idKor] = rdr.GetDecimal(3);
                }
                else
                {
                    //korekta do faktury sprzedaży w wcześniejszym okresie
                    korektyOrgNetto[idKor] = Math.Round(rdr.GetDecimal(1),2);
                    korektyOrgIlosc[idKor] = rdr.GetDecimal(2);
                    korektyOrgZakupNetto[idKor] = Math.Round(rdr.GetDecimal(3),2);
                }
            }
            rdr.Close();

            // Runs only when some correction points to a position outside the first result.
            if (korektyOrgNetto.Count > 0)
            {
                polecenie = @"select poz_id,(POZ.CENA * POZ.ILOSC * DS.KURS * (1 - ds.SKONTO / 100)), poz.ilosc as netto, poz.SREDNIA_CENA_ZAKUPU * poz.ilosc as zakupnetto
                        from POZYCJA poz, DOKUMENT_SP ds
						where POZ.DOKSP_ID = DS.DOKSP_ID
						and POZ.POZ_ID = :idpoz";
                // A fresh command drops the data, aid and fid parameters. This lookup goes by
                // position id, with only the optional customer and warehouse filters.
                cmd = new PgSqlCommand();
                cmd.Connection = sc;
                if (kontr_Id != 0)
                {
                    polecenie += " and DS.kontr_id = :kid";
                    cmd.Parameters.AddWithValue("kid", kontr_Id);
                }
                if (nr_magazynu != 0)
                {
                    polecenie += " and POZ.nr_magazynu_poz = :nrMagazynu";
                    cmd.Parameters.AddWithValue("nrMagazynu", nr_magazynu);
                }
                cmd.CommandText = polecenie;
                // idpoz is added once, and its value is reset for each key in the loop below.
                cmd.Parameters.Add("idpoz", PgSqlType.Int);

                foreach (int poz in korektyOrgNetto.Keys)
                {
                    cmd.Parameters["idpoz"].Value = poz;
                    rdr = cmd.ExecuteReader();
                    // If the original position fails the customer or warehouse filter, the
                    // correction is left out of the output.
                    if (!rdr.Read())
                    {
                        rdr.Close();
                        continue;
                    }
                    decimal netto = Math.Round(rdr.GetDecimal(1),2);
                    decimal ilosc = rdr.GetDecimal(2);
                    decimal zakupNetto = rdr.GetDecimal(3);

                    // Stores the change the correction makes: a corrected 80.00 against an
                    // original 100.00 gives -20.00. These keys were not in the dictionaries
                    // before, so no invoice line is overwritten.
                    fakSprzCenaNetto[poz] = korektyOrgNetto[poz] - netto;
                    fakSprzCenaIlosc[poz] = korektyOrgIlosc[poz] - ilosc;
                    fakSprzCenaZakupNetto[poz] = korektyOrgZakupNetto[poz] - zakupNetto;

                    rdr.Close();
                }

            }

            foreach (int item in fakSprzCenaNetto.Keys)
            {
                // Decimals are written with ToString in the current culture. In-period rows are
                // unrounded, unlike corrections of earlier positions.
                listaLinii.Add(fakSprzCenaNetto[item].ToString() + "|" + fakSprzCenaIlosc[item].ToString() + "|" + fakSprzCenaZakupNetto[item].ToString());
            }
            sc.Close();
            return listaLinii.ToArray();
        }

        public string[] ZwrocObrotyArtykulPrefiks(DateTime dataOd, DateTime dataDo, string[] lista_prefiks, int[] lista_kontrahent)
        {
            // Delegates to the fuller overload with both trailing flags set to false.
            return ZwrocObrotyArtykulPrefiks(dataOd, dataDo, lista_prefiks, lista_kontrahent, false, false);
        }
    }
}
