/*
 * Reads the document history of one article from PostgreSQL, plus a few lookups about documents.
 * The main method builds one UNION ALL query from several branches: sales documents, two kinds of
 * corrections and warehouse documents, and, when kind X is requested, inventory documents,
 * inventory snapshots and closed Y documents. A shared column template keeps the branches aligned.
 * Kind lists arrive as comma-separated strings and become numbered bind parameters before the SQL
 * is built. After loading, purchase prices and margins are filled in row by row on the same
 * connection, and returned quantities can replace those of deleted positions.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.Services;
using System.Transactions;
using Devart.Data.PostgreSql;


using SelroTro.Ogolne;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Dto;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Abstractions.Sprzedaz;


namespace SelroTro.MotoDB
{
	#region Metody dotycz鉍e dokument闚
	public partial class SVDokument : SVDBManager
	{
        /// <summary>
        /// Returns one row per document position for the article and for every set listed for it in
        /// artykul_zestaw, newest document id first. Passing DateTime.MinValue or DateTime.MaxValue
        /// drops that date bound, and nr_obslugi 0 drops the service-number filter. rodzajSp,
        /// rodzajKor and rodzajMag hold comma-separated kind lists, and the letters M, X and Y in
        /// them switch extra branches and filters on.
        /// </summary>
        public DataTable ZwrocDokumentyArt(int idArt, string rodzajMag, string rodzajSp, string rodzajKor, int nrMag, int filia_id, DateTime dataOd, DateTime dataDo, string status, int nr_obslugi, bool skasowane_poz, bool cena_zakupu)
        {
            // Column template shared by the branches. {0} is quantity, {1} price, {2} document
            // number, {3} header alias, {4} the linked-number expression and {5} a marker
            // expression ending in "as", which the trailing text names znacznik_dok. UNION ALL
            // matches columns by position, so the hand-written snapshot and Y branches must keep
            // this exact order. cena_zakupu, marzaWartosc and marzaProcent start as placeholders
            // that the row loop later overwrites for some rows.
            string select =
                @"																  						
						{0},
						{1},
						poz.ilosc_na_stanie,
						poz.ilosc_na_stanie_blokada,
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
						0::decimal as cena_zakupu,
						'N' as wz_komisowa,
						0::decimal marzaWartosc,
						-100000::decimal marzaProcent,
						{3}.skonto skonto,
						{5} znacznik_dok,
                        uz.nazwisko_imie";

            string dokSp_table = "";
            string dokMag_table = "";
            string obslugaChck = "";
            dokSp_table = "ds.doksp_id ";
            dokMag_table = "dm.dokmag_id ";
            // The {0} in this filter is left for string.Format to fill with each branch's header
            // alias. When nr_obslugi is 0 the text stays empty, Format returns empty, and :nro is
            // never bound.
            if (nr_obslugi != 0)
            {
                obslugaChck = " and {0}.kontr_id in (select kontr_id from kontrahent where nr_obslugi = :nro) ";
            }

            // One dictionary collects the bind values of all three lists. The distinct prefixes
            // keep names such as rsp0 and rkor0 apart.
            var parametryRodzaj = new System.Collections.Generic.Dictionary<string, string>();
            string listaSp = ParametryListyRodzajow(rodzajSp, "rsp", parametryRodzaj);
            string listaKor = ParametryListyRodzajow(rodzajKor, "rkor", parametryRodzaj);
            string listaMag = ParametryListyRodzajow(rodzajMag, "rmag", parametryRodzaj);

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The first branch opens with "(" and is closed at the final order by, so the
                // ordering applies to the whole union. It takes open positions of issued sales
                // documents. The linked number is the warehouse document number for kinds F and G,
                // the supplier invoice number for Z, and otherwise the stored linked number. idArt
                // and nrMag are integers placed directly into the text, while :aid is bound.
                string sqlDokSp =
                    $@"(select {dokSp_table} as dok_id, 
                        {string.Format(select, "poz.ilosc", "poz.cena", "ds.numer", "ds", 
                            @"case ds.rodzaj 
                                when 'F' then dm.numer 
                                when 'G' then dm.numer 
                                when 'Z' then ds.nr_fakt_dostawcy 
                                else ds.nr_dok_powiazanego 
                            end nr_dok_powiazanego ", "ds.znacznik as")}
			        from 
                        pozycja poz 
                    left outer join dokument_mag dm 
                        on poz.dokmag_id = dm.dokmag_id
                    left outer join uzytkownik as uz on dm.uzyt_id = uz.uzyt_id,
					    dokument_sp ds 
                    left outer join kontrahent kon 
                        on ds.kontr_id = kon.kontr_id
					where 
                        poz.doksp_id = ds.doksp_id 
                        and ds.status <> 'S' 
                        and poz.status = 'O' 
                        and poz.nr_magazynu_poz={nrMag} 
                        and ds.rodzaj in ({listaSp}) 
                        and ds.status = 'W' 
                        and ds.filia_id = :nrf 
                        {string.Format(obslugaChck, (object)"ds")}
                        and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid 
								union 
                                select {idArt.ToString()}
                            )   
                        )";
                // When M is among the sales kinds, only positions with zrodlo W are kept, and
                // status Z is also accepted. The Replace works because, at this point, "ds.status
                // = 'W'" occurs only once, in the first branch.
                if (rodzajSp.LastIndexOf('M') != -1)
                {
                    sqlDokSp += " and poz.zrodlo = 'W' ";
                    sqlDokSp = sqlDokSp.Replace("ds.status = 'W'", "ds.status in ('W','Z')");
                }
                // Date bounds are appended right after each branch, so they land in that branch's
                // WHERE clause before the next "union all" starts.
                if (dataOd != DateTime.MinValue)
                {
                    sqlDokSp += " and ds.data_wystawienia >= :dataOd ";
                }
                if (dataDo != DateTime.MaxValue)
                {
                    sqlDokSp += " and ds.data_wystawienia <= :dataDo ";
                }

                // Corrections whose title is 1 or null report the quantity change and the
                // pre-correction price, e.g. ilosc 3 and ilosc_przed 5 give -2. The number comes
                // from korekta_zbiorcza when zbiorcza_id is set and nonzero.
                sqlDokSp +=
                    $@"
					union all
					select {dokSp_table} as dok_id,
                        {string.Format(select, "poz.ilosc - poz.ilosc_przed as ilosc", "poz.cena_przed", @"case coalesce(ds.ZBIORCZA_ID,0) 
                                WHEN  0  THEN ds.numer 
                                else KZ.NUMER 
                            end numer", "ds", "ds.nr_dok_powiazanego", "0 as")}
                    from pozycja poz,
					dokument_sp ds 
                    left outer join kontrahent kon 
                        on ds.kontr_id = kon.kontr_id
					left outer join korekta_zbiorcza kz 
                        on ds.zbiorcza_id = kz.zbiorcza_id
                    inner join uzytkownik as uz on ds.uzyt_id = uz.uzyt_id
					where poz.doksp_id = ds.doksp_id
					    and (ds.tytul_korekty_id=1 or ds.tytul_korekty_id is null)
					    and ds.status <> 'S'
					    and poz.nr_magazynu_poz={nrMag}
					    and ds.filia_id = :nrf
                        {string.Format(obslugaChck, (object)"ds")}
						and poz.status = 'K'
						and ds.rodzaj in ({listaKor})
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
								union select {idArt.ToString()}
                            )
                        )";

                if (dataOd != DateTime.MinValue)
                {
                    sqlDokSp += " and ds.data_wystawienia >= :dataOd ";
                }
                if (dataDo != DateTime.MaxValue)
                {
                    sqlDokSp += " and ds.data_wystawienia <= :dataDo ";
                }

                // Corrections with title 2 change only the price. Quantity is 0 and price is the
                // difference, e.g. cena 8 and cena_przed 10 give -2.
                sqlDokSp +=
                    $@"
					union all
					select {dokSp_table} as dok_id,
                        {string.Format(select, "0 as ilosc", "poz.cena - poz.cena_przed", @" case coalesce(ds.ZBIORCZA_ID,0) 
                                WHEN  0  THEN ds.numer 
                                else KZ.NUMER 
                            end numer", "ds", "ds.nr_dok_powiazanego", "0 as")}
                    from pozycja poz,
                        dokument_sp ds 
                    left outer join kontrahent kon on ds.kontr_id = kon.kontr_id
					left outer join korekta_zbiorcza kz on ds.zbiorcza_id = kz.zbiorcza_id
                    inner join uzytkownik as uz on ds.uzyt_id = uz.uzyt_id
					where poz.doksp_id = ds.doksp_id
					    and ds.tytul_korekty_id=2
						and ds.status <> 'S'
						and ds.filia_id = :nrf
                         {string.Format(obslugaChck, (object)"ds")}
						and poz.status = 'K'
						and poz.nr_magazynu_poz={nrMag}
						and ds.rodzaj in ({listaKor})
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
								union select {idArt.ToString()}
                            )
                        )";
                if (dataOd != DateTime.MinValue)
                {
                    sqlDokSp += " and ds.data_wystawienia >= :dataOd ";
                }
                if (dataDo != DateTime.MaxValue)
                {
                    sqlDokSp += " and ds.data_wystawienia <= :dataDo ";
                }

                //bedzie wykorzystana jakies pomyslowo, chyba na potrzeby okreslenia ilosci wykorzystan danego asortymentu na zwrot
                string stat_poz = " = 'O' ";
                // Including status S brings deleted positions into the warehouse branches. The
                // quantity pass after loading relies on these rows.
                if (skasowane_poz)
                {
                    stat_poz = " in ('O','S') ";
                }

                string chckmag = "";
                // Kind Y among the warehouse kinds drops the warehouse-number filter.
                if (rodzajMag.IndexOf('Y') == -1)
                {
                    chckmag = " and dm.nr_magazynu = :nrm";
                }
                // The warehouse-document branch shows the number of any sales document on the same
                // position as the linked number, and znacznik_mag as the marker. Position status
                // follows stat_poz, and the warehouse-number filter follows chckmag.
                sqlDokSp +=
                    $@"
					union all
					select {dokMag_table} as dok_id, 
                        {string.Format(select, "poz.ilosc", "poz.cena", "dm.numer", "dm", "ds.numer as nr_dok_powiazanego", "dm.znacznik_mag as")}
                    from pozycja poz 
                    left outer join dokument_sp ds 
                        on poz.doksp_id = ds.doksp_id,
                    dokument_mag dm 
                    left outer join kontrahent kon 
                        on dm.kontr_id = kon.kontr_id
					inner join uzytkownik as uz on dm.uzyt_id = uz.uzyt_id
                    where poz.dokmag_id = dm.dokmag_id
					    and poz.nr_magazynu_poz={nrMag}
					    and poz.status {stat_poz} 
                        {chckmag}
                        {string.Format(obslugaChck, (object)$"dm")}
                        and dm.rodzaj in ({listaMag})
                        and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
								union select {idArt.ToString()}
                            )
                        )";
                // Z in status keeps only warehouse positions that have no sales document, or whose
                // sales document has status Z. This uses the left-joined ds alias.
                if (status.IndexOf('Z') != -1)
                {
                    sqlDokSp += " and (poz.doksp_id is null or DS.STATUS in ('Z')) ";
                }
                if (dataOd != DateTime.MinValue)
                {
                    sqlDokSp += " and dm.data_wystawienia >= :dataOd ";
                }
                if (dataDo != DateTime.MaxValue)
                {
                    sqlDokSp += " and dm.data_wystawienia <= :dataDo ";
                }

                // Inventory documents (dm.rodzaj O) are always filtered by warehouse number. Their
                // date bounds apply to the position's modification date, not the issue date.
                if (rodzajMag.IndexOf('X') != -1) // remanenty
                {
                    sqlDokSp +=
                        $@"
					union all
					select {dokMag_table} as dok_id,
                        {string.Format(select, "poz.ilosc", "poz.cena", "dm.numer", "dm", "ds.numer as nr_dok_powiazanego", "0 as")}
					from pozycja poz 
                    left outer join dokument_sp ds 
                        on poz.doksp_id = ds.doksp_id,
	    				dokument_mag dm 
                    left outer join kontrahent kon 
                        on dm.kontr_id = kon.kontr_id
					inner join uzytkownik as uz on dm.uzyt_id = uz.uzyt_id
					where poz.dokmag_id = dm.dokmag_id
						and poz.nr_magazynu_poz={nrMag}
						and poz.status {stat_poz}
                        and dm.nr_magazynu = :nrm
                        {string.Format(obslugaChck, (object)"dm")}
                        and dm.rodzaj ='O'
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
								union select {idArt.ToString()}
                            )
                        )";
                    if (dataOd != DateTime.MinValue)
                    {
                        sqlDokSp += " and poz.data_modyfikacji >= :dataOd ";
                    }
                    if (dataDo != DateTime.MaxValue)
                    {
                        sqlDokSp += " and poz.data_modyfikacji <= :dataDo ";
                    }
                }
                // Snapshot rows with ostatni T and a negative difference are reported as kind X
                // with positive quantity, e.g. roznica -4 gives 4. All other columns are fixed
                // literals, and no date bound applies here.
                if (rodzajMag.IndexOf('X') != -1)
                {
                    sqlDokSp +=
                        @"
					union all
					select rs_id as dok_id,
						-rs.roznica, 
						0 as cena,						
						0 as ilosc_na_stanie,
						0 as ilosc_na_stanie_blokada,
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
						0 as cena_zakupu,
						'N' as wz_komisowa,
						0::decimal marzaWartosc,
						-100000::decimal marzaProcent,
						0::decimal skonto,
						0 as znacznik_dok,
						uz.nazwisko_imie
					from 
                        remanent_snapshot rs
                    inner join uzytkownik as uz on rs.uzyt_id = uz.uzyt_id
                    where rs.ostatni='T'
						and rs.roznica<0
						and rs.nr_magazynu = :nrm
						and rs.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
								union select " + idArt.ToString() + "))";

                    // Y documents with status Z in this branch are reported under kind X with
                    // fixed header columns.
                    sqlDokSp +=
                        $@"
                    union all
					select dm.dokmag_id as dok_id,
                        poz.ilosc, 
                        poz.cena, 
                        0, 
                        0, 
                        poz.nr_stawki_vat, 
                        null as koryg_id, 
                        dm.numer, 
                        'X' as rodzaj, 
                        dm.data_wystawienia,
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
						0 as cena_zakupu,
						'N' as wz_komisowa,
						0::decimal marzaWartosc,
						-100000::decimal marzaProcent,
						0::decimal skonto,
						0 as znacznik_dok,
						uz.nazwisko_imie
                    from pozycja poz,dokument_mag dm
                        inner join uzytkownik as uz on dm.uzyt_id = uz.uzyt_id
					where poz.dokmag_id = dm.dokmag_id
						and dm.status <> 'S'
						and poz.status = 'O'
						and poz.nr_magazynu_poz={nrMag}
						and dm.rodzaj='Y'
						and dm.status = 'Z'	
						and dm.filia_id = :nrf 
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :aid
                                union select {idArt.ToString()}
                            )
                        )";
                    if (dataOd != DateTime.MinValue)
                    {
                        sqlDokSp += " and dm.data_wystawienia >= :dataOd ";
                    }
                    if (dataDo != DateTime.MaxValue)
                    {
                        sqlDokSp += " and dm.data_wystawienia <= :dataDo ";
                    }

                }
                // Rows are sorted by document id, then position id, both descending.
                sqlDokSp += ") order by dok_id desc, poz_id desc ";

                PgSqlCommand cmdSelDokSp = new PgSqlCommand(sqlDokSp, conn);
                cmdSelDokSp.Parameters.AddWithValue("aid", idArt);
                foreach (var parametr in parametryRodzaj)
                {
                    cmdSelDokSp.Parameters.AddWithValue(parametr.Key, parametr.Value);
                }
                // :nrm is bound exactly when some branch uses it: the warehouse branch when Y is
                // absent, or the X branches when X is present.
                if (rodzajMag.IndexOf('Y') == -1 || rodzajMag.IndexOf('X') != -1)
                {
                    cmdSelDokSp.Parameters.AddWithValue("nrm", nrMag);
                }
                cmdSelDokSp.Parameters.AddWithValue("nrf", filia_id);
                if (dataOd != DateTime.MinValue)
                {
                    cmdSelDokSp.Parameters.AddWithValue("dataOd", dataOd);
                }
                if (dataDo != DateTime.MaxValue)
                {
                    cmdSelDokSp.Parameters.AddWithValue("dataDo", dataDo);
                }
                if (nr_obslugi != 0)
                {
                    cmdSelDokSp.Parameters.AddWithValue("nro", nr_obslugi);
                }
                DataSet ds = new DataSet();
                PgSqlDataAdapter adp = new PgSqlDataAdapter(cmdSelDokSp);
                adp.Fill(ds);

                SVRaport raportowanie_service = new SVRaport();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Only rows whose kind contains F, K, G, T or J get a purchase price. Snapshot
                    // and other kinds keep cena_zakupu 0.
                    if (dr["rodzaj"].ToString().IndexOfAny("FKGTJ".ToCharArray()) != -1)
                    {
                        var dataWystawienia = dr["data_wystawienia"].ToDateTime();
                        int pozycjaId = (int)dr["poz_id"];
                        var isFakturowany = dr["rodzaj"].ToString().IndexOfAny("FG".ToCharArray()) != -1;
                        // isAfterPz is true only for F or G rows dated on or after
                        // CLOgolne.DataNowePrzeliczeniaPz. Its negation is passed on, so K, T and
                        // J rows and earlier invoices all pass true.
                        var isAfterPz = isFakturowany &&
                            dataWystawienia >= CLOgolne.DataNowePrzeliczeniaPz;

                        decimal cena_zak = raportowanie_service.GetPurchasePriceFor(pozycjaId, !isAfterPz, conn);
                        decimal cena = 0;
                        dr["cena_zakupu"] = cena_zak;

                        if (isFakturowany)
                        {
                            cena = (decimal)dr["cena"];

                            if (cena > 0)
                            {
                                decimal skonto = (decimal)dr["skonto"];
                                decimal kurs = (decimal)dr["kurs"];
                                // Example: cena 100, skonto 10 and kurs 1 give 90. With purchase
                                // price 60 and ilosc 2, the margin is 60 and the percent is
                                // 33.33…, each rounded by RoundAmount.
                                decimal cena_z_rabatem = (cena * (1 - (skonto / 100)) * kurs).RoundAmount();
                                decimal marza = (decimal)dr["ilosc"] * (cena_z_rabatem - cena_zak);

                                decimal? procent = null;
                                // A zero discounted price leaves the percent null, which is stored
                                // as DBNull. Rows skipped by the price check keep marzaWartosc 0
                                // and marzaProcent -100000.
                                if (cena_z_rabatem != 0)
                                {
                                    procent = ((cena_z_rabatem - cena_zak) / cena_z_rabatem * 100).RoundAmount();
                                }

                                dr["marzaWartosc"] = marza;
                                dr["marzaProcent"] = procent.HasValue ? (object)procent : DBNull.Value;
                            }
                        }
                    }
                }
                // Ustalanie, według ilości kopii korekty cofającej jaka ilość jest wciąż zwracana.
                if (skasowane_poz)
                {
                    // The pid parameter is declared once as Int and only its value changes per
                    // row.
                    sqlDokSp = "select ilosc_zwracana from pozycja_wz_zwrot where poz_id=:pid";
                    cmdSelDokSp = new PgSqlCommand(sqlDokSp, conn);
                    cmdSelDokSp.Parameters.Add("pid", PgSqlType.Int);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (dr["status_poz"].ToString() == "S")
                        {
                            cmdSelDokSp.Parameters["pid"].Value = dr["poz_id"];
                            object ilosc_zw = cmdSelDokSp.ExecuteScalar();
                            // DBNull.ToString() is empty, so both a missing row and a null
                            // ilosc_zwracana leave the original quantity in place.
                            if (ilosc_zw != null && ilosc_zw.ToString() != "")
                            {
                                dr["ilosc"] = ilosc_zw;
                            }
                        }
                    }
                    // AcceptChanges marks the edited rows as unchanged, so the table leaves with
                    // no pending edits.
                    ds.Tables[0].AcceptChanges();
                }
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Opens a connection and gives it to both the turnover repository and the purchase-price
        /// repository it uses. The repository takes the arguments in a different order: article,
        /// depot, branch, dates.
        /// </summary>
        public DocumentTurnoverInfoDto[] GeDocumentTurnoverInfos(
            DateTime fromDate, DateTime toDate, int branchId, int depotId, int articleId)
        {
            using (var conn = OpenConnection())
            {
                IDocumentTurnoverRepository docRepo =
                    new DocumentTurnoverRepository(conn, new PurchasePriceRepository(conn));
                return docRepo.GetArticleTurnoverInfos(articleId, depotId, branchId, fromDate, toDate);
            }
        }

        /// <summary>
        /// Turns a comma-separated kind list into bind placeholders and stores their values in
        /// parametry. For example, "'F','G'" with prefix rsp returns ":rsp0,:rsp1" with rsp0=F and
        /// rsp1=G. A null or blank list returns an empty string.
        /// </summary>
        private static string ParametryListyRodzajow(string lista, string prefiks, System.Collections.Generic.Dictionary<string, string> parametry)
        {
            var nazwy = new System.Collections.Generic.List<string>();
            foreach (string element in (lista ?? "").Split(','))
            {
                string wartosc = element.Trim();
                if (wartosc.Length == 0)
                {
                    continue;
                }
                // Surrounding single quotes are removed and doubled quotes are undone, e.g. 'O''K'
                // becomes O'K.
                if (wartosc.Length >= 2 && wartosc[0] == '\'' && wartosc[wartosc.Length - 1] == '\'')
                {
                    wartosc = wartosc.Substring(1, wartosc.Length - 2).Replace("''", "'");
                }
                // Numbering follows nazwy.Count, so skipped empty entries leave no gaps.
                string nazwa = prefiks + nazwy.Count.ToString();
                nazwy.Add(":" + nazwa);
                parametry[nazwa] = wartosc;
            }
            return string.Join(",", nazwy);
        }

        /// <summary>
        /// Reads a position's quantity and returns it truncated toward zero through the int cast,
        /// e.g. 2.7 gives 2 and -2.7 gives -2.
        /// </summary>
        private void skorygujStanCene(string idKoryg, PgSqlConnection conn, out decimal ilosc)
        {
            string cmd = "select ilosc from pozycja where poz_id = :idKoryg";
            PgSqlCommand pgCmd = new PgSqlCommand(cmd, conn);
            pgCmd.Parameters.AddWithValue("idKoryg", idKoryg);
            decimal licz = decimal.Parse(pgCmd.ExecuteScalar().ToString());
            ilosc = (decimal)((int)licz);
        }

        /// <summary>
        /// Returns the number of the given sales document, or an empty string when there is no row.
        /// A null number also gives empty, since DBNull.ToString() is empty.
        /// </summary>
        private string ZwrocNrKsiegowy(string id_dok, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = conn;
            string sqlsel = "select numer from dokument_sp where doksp_id = :idd";
            cmd.CommandText = sqlsel;
            cmd.Parameters.AddWithValue("idd", id_dok);
            object ret = cmd.ExecuteScalar();
            if (ret != null)
            {
                return ret.ToString();
            }
            return "";
        }

        public bool SprawdzPrzypisanieDoDokSp(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // ExecuteScalar returns null only when no row exists. The result is true if at
                // least one position of the warehouse document also has a sales document.
                PgSqlCommand cmd = new PgSqlCommand("select * from pozycja where doksp_id is not null and dokmag_id=" + dokmag_id.ToString(), conn);
                object obj = cmd.ExecuteScalar();
                if (obj == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Opens a connection for KlienciZakupyTowary and returns its result. The connection is
        /// disposed when the call returns.
        /// </summary>
        public string RaportZakupyZwroty(int kontr_id, DateTime data_od, DateTime data_do, bool regeneracje)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return KlienciZakupyTowary(kontr_id, data_od, data_do, conn, regeneracje);
            }
        }
    }
	#endregion
}
