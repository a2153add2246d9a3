/*
 * Holds SQL text for purchase summaries, regeneration stock checks and an order report, and
 * creates two report generators tied to this manager. The templates use three kinds of holes.
 * Colon names such as :dataOd, :dataDo and :mag_id are bind parameters. The @ markers and the
 * {0}/{1} composite-format slots stand for SQL text that must be put in before the query can run.
 * Several regeneration queries repeat the same subquery, which picks articles whose regeneration
 * article has more free stock than the article itself.
 */
using SelroTro.MotoDB.Reports;

namespace SelroTro.MotoDB
{
    public partial class SVRaport : SVDBManager
    {
        /// <summary>
        /// Each generator receives this instance, so both work through the same manager object that
        /// owns these templates.
        /// </summary>
        public SVRaport()
        {
            GeneratorRaportuWartosciDokumentow = new GeneratorRaportuWartosciDokumentow(this);
            DailySalesWorthGenerator = new DailySalesWorthGenerator(this);
        }

		#region Szablony zapytan

        private const string def_SQL_Zestawienie_Zakupow_DataTransakcji = @"SELECT * FROM (
								select 
								  art.art_id,
								  art.prefiks,
								  art.indeks, 
								  poz.ilosc, 
								  poz.cena, 
								  Ds.KURS, 
								  sw.symbol, 
								  ds.rodzaj, 
								  art.nazwa,
								  ds.skonto,
								  ds.kontr_skrot,
                                  ds.data_transakcji,
                                  k.nr_waluty
								@nrFaDostPZ,
                                poz.ilosc_na_stanie
								FROM 
								  dokument_sp ds left outer join s_waluta sw on ds.nr_waluty = sw.nr_waluty,
								  pozycja poz left outer join dokument_mag dm on poz.dokmag_id = dm.dokmag_id,
                  kontrahent k, 
									artykul art                                  								  
								WHERE 
								  (dm.rodzaj is null or dm.rodzaj <> '(') and
								  ds.doksp_id = poz.doksp_id
								  and poz.art_id = art.art_id
								  and ds.rodzaj = 'D'
								  and ds.status <> 'S'	
								  and date(DS.DATA_TRANSAKCJI) >= :dataOd
								  and date(DS.DATA_TRANSAKCJI) <= :dataDo 								  
                  and k.kontr_id = ds.kontr_id
								  @kontr_ID @prefiks @manager @TypTowaru
								UNION ALL 
								SELECT 
								  art.art_id,
								  art.prefiks,
								  art.indeks,
								  (-1)*poz.ilosc, 
								  poz.cena, 
								  Ds.KURS, 
								  sw.symbol, 
								  ds.rodzaj, 
								  art.nazwa,
								  ds.skonto,
								  ds.kontr_skrot,								
                                 ds.data_transakcji,
                                 k.nr_waluty
								@nrFaDostZD,
                                poz.ilosc_na_stanie
								FROM 
								  dokument_sp ds left outer join s_waluta sw on ds.nr_waluty = sw.nr_waluty,
								  pozycja poz left outer join dokument_mag dm on poz.dokmag_id = dm.dokmag_id,
                  kontrahent k,
									artykul art
								WHERE 
								  (dm.rodzaj is null or dm.rodzaj <> '(') and
								  ds.doksp_id = poz.doksp_id
								  and poz.art_id = art.art_id
								  and ds.rodzaj = 'Z'
								  and ds.status <> 'S'
								  and date(DS.DATA_TRANSAKCJI) >= :dataOd
								  and date(DS.DATA_TRANSAKCJI) <= :dataDo							  
                                  and k.kontr_id = ds.kontr_id
								  @kontr_ID @prefiks @manager @TypTowaru) aaa ";

        /// <summary>
        /// Purchase lines filtered by issue date, with both branches negating 'Z' quantities as
        /// above. Here dokument_mag is an inner comma join on poz.dokmag_id, so a line without a
        /// warehouse document never appears. The first branch takes both 'D' and 'Q' documents and
        /// compares DM.data_wystawienia with the date range. Wrapping the UNION ALL as bbb makes
        /// any clause appended after the constant apply to the combined rows.
        /// </summary>
        private const string def_SQL_Zestawienie_Zakupow_DataWystawieniaPZ = @"SELECT * FROM (
								select 
								  art.art_id,
								  art.prefiks,
								  art.indeks, 
								  poz.ilosc, 
								  poz.cena, 
								  Ds.KURS, 
								  sw.symbol, 
								  ds.rodzaj, 
								  art.nazwa,
								  ds.skonto,
								  ds.kontr_skrot,								  
                                  ds.data_transakcji,
                                  k.nr_waluty                                  
									@nrFaDostPZ,
                                poz.ilosc_na_stanie
								FROM 
								  dokument_sp ds left outer join s_waluta sw on ds.nr_waluty = sw.nr_waluty,
								  pozycja poz,
								  artykul art, 
								  dokument_mag dm,
                  kontrahent k                                  									  
								WHERE 
								dm.rodzaj <> '(' and
								  ds.doksp_id = poz.doksp_id
								  and poz.art_id = art.art_id
								  and poz.dokmag_id = dm.dokmag_id
								  and ds.rodzaj IN ('D', 'Q')
								  and ds.status <> 'S'	
								  
								  and date(DM.data_wystawienia) >= :dataOd
								  and date(DM.data_wystawienia) <= :dataDo								  
                  and k.kontr_id = ds.kontr_id
                  @kontr_ID @prefiks @manager @TypTowaru
								UNION ALL 
								SELECT 
								  art.art_id,
								  art.prefiks,
								  art.indeks,
								  (-1)*poz.ilosc, 
								  poz.cena, 
								  Ds.KURS, 
								  sw.symbol, 
								  ds.rodzaj, 
								  art.nazwa,
								  ds.skonto,
								ds.kontr_skrot,								  
                                  ds.data_transakcji,
                                  k.nr_waluty                                  
									@nrFaDostZD,
                                  poz.ilosc_na_stanie
								FROM 
								  dokument_sp ds left outer join s_waluta sw on ds.nr_waluty = sw.nr_waluty,
								  pozycja poz,
								  artykul art, 
								  dokument_mag dm,
                  kontrahent k                                  									  
								WHERE 
								   	dm.rodzaj <> '(' and
								  ds.doksp_id = poz.doksp_id
								  and poz.art_id = art.art_id
								  and poz.dokmag_id = dm.dokmag_id
								  and ds.rodzaj = 'Z'
								  and ds.status <> 'S'
								  and date(Ds.data_wystawienia) >= :dataOd
								  and date(Ds.data_wystawienia) <= :dataDo								  
                  and k.kontr_id = ds.kontr_id								  
								  @kontr_ID @prefiks @manager @TypTowaru) bbb ";

        /// <summary>
        /// The inner subquery works per article that has a regeneration article, with free stock =
        /// stan_calkowity - stan_rezerwacji - stan_wz in warehouse :mag_id. Example: the article
        /// has 10-2-1 = 7 free and its regeneration article has 12-0-2 = 10 free, so 7 &lt; 10
        /// keeps it with nadmiar = 3; equal stock drops it. One fixed article id is left out. The
        /// subquery returns the regeneration article's id. Positions of that article on 'B'/'P'
        /// documents with status 'W' are listed, and MINUS removes any position that some other
        /// pozycja points to through reg_id. {0} appears twice and extends the ON condition of the
        /// stan join, so string.Format fills both places with the same text.
        /// </summary>
        private const string def_SQL_NieoddaneRegeneracje_Towary = @"SELECT
			    DISTINCT b.poz_id , b.art_id, nadmiar
			  FROM
				dokument_mag a JOIN pozycja b ON a.dokmag_id = b.dokmag_id
			  JOIN (				(
				SELECT
				  d.art_Id, (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz) - (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) AS nadmiar 
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id {0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id
				WHERE
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))) c ON 
            b.art_id = c.art_id 
            WHERE
				  rodzaj in ('B','P') AND a.nr_magazynu = :mag_id AND a.status = 'W'      		
            MINUS
            SELECT
			    DISTINCT b.poz_id , b.art_id, nadmiar
			  FROM
				dokument_mag a JOIN pozycja b ON a.dokmag_id = b.dokmag_id
			  JOIN (				(
				SELECT
				  d.art_Id, (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz) - (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) AS nadmiar 
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id	{0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id
					WHERE
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))) c ON 
					b.art_id = c.art_id JOIN pozycja d ON d.reg_id = b.poz_id
			   WHERE
				  rodzaj in ('B','P') AND a.nr_magazynu = :mag_id AND a.status = 'W'";

        /// <summary>
        /// Lists correction document positions ('K' document, status 'W', position status 'K') that
        /// already have a warehouse document and whose article is in the regeneration set described
        /// above. {0} again extends the stan join condition.
        /// </summary>
        private const string def_SQL_NieoddaneRegeneracje_Korekty = @"SELECT
				  DISTINCT b.doksp_id, b.poz_id, b.art_id, a.Numer, c.Prefiks, c.Indeks, b.ilosc 
				  FROM
					dokument_sp a JOIN pozycja b ON a.doksp_id = b.doksp_id JOIN artykul c ON b.art_id = c.art_id
				  WHERE
					a.rodzaj = 'K' AND a.status = 'W' AND b.status = 'K' AND b.dokmag_id IS NOT NULL AND b.art_id IN
					(
					SELECT
					  d.art_Id
					FROM
					  artykul a JOIN magazyn stan ON
						  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id {0}
						JOIN magazyn streg ON
						  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
						JOIN artykul d ON a.regeneracja_id = d.art_id
					WHERE
						a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))";

        /// <summary>
        /// Returns koryg_id with the article and document for the same correction positions. It has
        /// no dokmag_id IS NOT NULL test, so positions without a warehouse document are included
        /// too.
        /// </summary>
        private const string def_SQL_NieoddaneRegeneracje_Korekty_Powiazanie = @" SELECT
				  koryg_id, Art_id, a.doksp_id
			  FROM
				dokument_sp a JOIN pozycja b ON a.doksp_id = b.doksp_id
			  WHERE
				a.rodzaj = 'K' AND a.status = 'W' AND b.status = 'K' AND b.art_id IN
				(
				SELECT
				  d.art_Id
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id	{0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id
				WHERE
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))";

        /// <summary>
        /// Receipt positions that still have stock (ilosc_na_stanie &gt; 0) for regeneration-set
        /// articles. The 'P' branch finds the contractor through the document's kontr_id and the
        /// 'B' branch through the position's. {1} extends that kontrahent join condition. The
        /// result has two cena columns: first the price converted with the document rate and
        /// rounded, for example 12.345 * 4.3 = 53.0835 giving 53.08, then the raw price. The left
        /// outer join on id_powiazanego keeps receipts with no linked sales document, and for those
        /// data_transakcji is null.
        /// </summary>
        private const string def_SQL_NieoddaneRegeneracje_PZ = @"SELECT
				DISTINCT b.dokmag_id, b.poz_id, b.art_id, a.Numer, c.Prefiks, c.Indeks, b.ilosc_na_stanie, k.skrot, ROUND(b.cena * a.kurs,2) AS cena, b.cena , W.SYMBOL , a.nr_fakt_dostawcy, sp.data_transakcji,  a.rodzaj
			  FROM
				dokument_mag a JOIN pozycja b ON 
          a.dokmag_id = b.dokmag_id 
        JOIN artykul c ON 
          c.art_id = b.art_id 
        JOIN kontrahent k ON 
          k.kontr_id = a.kontr_id {1}
        JOIN S_WALUTA w ON 
          w.NR_WALUTY = a.NR_WALUTY
		LEFT OUTER JOIN dokument_sp sp ON 
          sp.id_powiazanego = a.dokmag_id 
		WHERE
				b.ilosc_na_stanie > 0 AND a.rodzaj = 'P' AND a.nr_magazynu = :mag_id AND a.status = 'W'  AND b.art_id IN
				(
				SELECT
				  d.art_Id
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id	{0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id
				WHERE
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))
			UNION ALL
			  SELECT
				DISTINCT b.dokmag_id, b.poz_id, b.art_id, a.Numer, c.Prefiks, c.Indeks, b.ilosc_na_stanie, k.skrot, ROUND(b.cena * a.kurs,2) AS cena, b.cena , W.SYMBOL, a.nr_fakt_dostawcy, sp.data_transakcji, a.rodzaj
			  FROM
				dokument_mag a JOIN pozycja b ON 
          a.dokmag_id = b.dokmag_id 
        JOIN artykul c ON 
          c.art_id = b.art_id  
        JOIN kontrahent k ON 
          k.kontr_id = b.kontr_id {1}
        JOIN S_WALUTA w ON 
          w.NR_WALUTY = a.NR_WALUTY
		LEFT OUTER JOIN dokument_sp sp ON 
          sp.id_powiazanego = a.dokmag_id
		WHERE
				b.ilosc_na_stanie > 0 and a.rodzaj = 'B' AND a.nr_magazynu = :mag_id AND a.status = 'W'  AND b.art_id IN
				(
				SELECT
				  d.art_Id
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id	{0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id
				WHERE
					-- (a.NR_Dok_powiazanego IS NULL OR b.doksp_id IS NULL ) AND 
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz))";

        /// <summary>
        /// Returns the pozycja_zrodlo links whose pz_id is a 'B'/'P' position of a regeneration-set
        /// article in warehouse :mag_id. Unlike the goods query, these positions are not reduced by
        /// the reg_id MINUS.
        /// </summary>
        private const string def_SQL_NieoddaneRegeneracje_Zrodlo = @"SELECT
				poz_id, pz_id
			  FROM
				pozycja_zrodlo
			  WHERE
				pz_id IN (
			  SELECT
			  DISTINCT b.poz_id
			  FROM
				dokument_mag a JOIN pozycja b ON a.dokmag_id = b.dokmag_id
			  WHERE
				rodzaj in ('B','P') AND a.nr_magazynu = :mag_id AND a.status = 'W' AND b.art_id IN
				(
				SELECT
				  d.art_Id
				FROM
				  artykul a JOIN magazyn stan ON
					  a.art_id = stan.art_id AND stan.nr_magazynu = :mag_id	 {0}
					JOIN magazyn streg ON
					  a.regeneracja_id = streg.art_id AND streg.nr_magazynu = :mag_id
					JOIN artykul d ON a.regeneracja_id = d.art_id 
				WHERE
					a.art_Id <> 73287 and (stan.stan_calkowity - stan.stan_rezerwacji - stan.stan_wz) < (streg.stan_calkowity - streg.stan_rezerwacji - streg.stan_wz)))";

        /// <summary>
        /// ZR takes open ('O') invoice positions for articles of rodzaj 'K'. MINUS then removes
        /// those whose poz_id equals the koryg_id of a zero-quantity correction, so a correction to
        /// 0 takes the position out of the report. The left joins then follow the position back to
        /// its source position, that position's warehouse and sales documents, the contractors and
        /// the currency. When nonzero corrections exist, kor supplies the smallest corrected
        /// quantity: corrections of 3 and 2 on an invoice of 5 show 2. Without corrections the
        /// invoice quantity is shown. {0} is appended to the join condition in both MINUS halves.
        /// </summary>
        private const string def_SQL_Zalegajaca_Regeneracje = @"SELECT 
				  a.prefiks, 
				  a.indeks, 
				  FA.Data_wystawienia AS DataFaktury, 
				  FA.Numer AS NumerFaktury, 
				  kPZD.skrot AS dostawca , 
				  dm.data_wystawienia AS DataPZ, 
				  dm.numer AS NumerPZ,
				  kFA.skrot AS kontr,
				  coalesce(kor.ilosc, FAP.ilosc) AS ilosc,
				  pzpoz.cena,
				  ROUND(pzpoz.cena * dm.kurs,2) AS cenaPLN ,
				  w.symbol,
				  FAP.zmieniona_nazwa AS nazwa,
			      FA.doksp_id,
				  dm.dokmag_id
				FROM  (
					SELECT
								  poz_id, Art_id
							  FROM
								dokument_sp a JOIN pozycja b ON a.doksp_id = b.doksp_id	{0}
							  WHERE
								a.rodzaj = 'F' AND a.status = 'W' AND b.status = 'O' AND b.art_id IN
								(
								SELECT
								  a.art_Id
								FROM
								  artykul a WHERE a.rodzaj = 'K' 
						)
					MINUS
					SELECT
								  koryg_id, art_id
							  FROM
								dokument_sp a JOIN pozycja b ON a.doksp_id = b.doksp_id	{0}
							  WHERE
								a.rodzaj = 'K' AND a.status = 'W' AND b.status = 'K' AND b.art_id IN
								(
								SELECT
								  a.art_Id
								FROM
								  artykul a WHERE a.rodzaj = 'K' and b.ilosc = 0
						)
				) ZR
				LEFT OUTER JOIN pozycja FAP ON FAP.poz_id = ZR.poz_id 
				LEFT OUTER JOIN dokument_sp FA ON FA.doksp_id = FAP.doksp_id  
				LEFT OUTER JOIN pozycja_zrodlo pz ON pz.poz_id = ZR.poz_id
				LEFT OUTER JOIN pozycja pzpoz ON pz.pz_id = pzpoz.poz_id 
				LEFT OUTER JOIN dokument_mag dm ON dm.dokmag_id = pzpoz.dokmag_id -- pz
				LEFT OUTER JOIN dokument_sp pzd ON pzd.doksp_id = pzpoz.doksp_id   -- pzd
				LEFT OUTER JOIN artykul a ON a.art_id = ZR.art_id
				LEFT OUTER JOIN kontrahent kPZD ON kPZD.kontr_id = pzd.kontr_id
				LEFT OUTER JOIN kontrahent kFA ON kFA.kontr_id = FA.kontr_id 
				LEFT OUTER JOIN S_WALUTA w ON w.NR_WALUTY = dm.NR_WALUTY
				LEFT OUTER JOIN (SELECT
								  koryg_id, art_id, Min (ilosc) AS ilosc  
							  FROM
								  dokument_sp a JOIN pozycja b ON a.doksp_id = b.doksp_id
							  WHERE
								  a.rodzaj = 'K' AND a.status = 'W' AND b.status = 'K' AND b.art_id IN
								(
								  SELECT
								    a.art_Id
								  FROM
								    artykul a WHERE a.rodzaj = 'K' and b.ilosc <> 0)
                GROUP BY koryg_id, art_id
                )  kor ON FAP.poz_id = kor.koryg_Id";


        #endregion

        #region RAPORT ZAMOWIEN

        /// <summary>
        /// Order lines for orders with status 1, 2 or 3 created in the half-open range [dataOd,
        /// dataDo). Example: 10 ordered, 4 received, purchase price 2.50 gives roznica 6 and
        /// wartosc_BO 15.00. An order without a supplier still appears, with skrot ' '. An order
        /// whose uzyt_id has no user row is dropped by the inner join. The text ends inside the
        /// WHERE clause, so the fragments below can be appended.
        /// </summary>
        private const string DefRaportZamowien = @"select 
	            z.numer, 
	            a.prefiks, 
	            a.indeks, 
	            p.ilosc_zamowiona, 
	            p.ilosc_zrealizowana, 
	            p.ilosc_zamowiona - p.ilosc_zrealizowana roznica, 
	            p.cena_zakupu, 
	            p.cena_zakupu * (p.ilosc_zamowiona - p.ilosc_zrealizowana) wartosc_BO,
	            coalesce(k.skrot, ' ') skrot,
	            z.data_wyslania as data_godzina_wyslania,
	            u.nazwisko_imie as utworzyl
            FROM
	            pozycja_zamowienia p, 
	            artykul a,
	            zamowienie z
                LEFT OUTER JOIN kontrahent k on k.kontr_id = z.kontr_id
	            INNER JOIN uzytkownik u on z.uzyt_id = u.uzyt_id
            where 
	            z.zam_id = p.zam_id
	            AND a.art_id = p.art_id			  
	            AND z.status_zamowienia in (1,2,3)
			    AND z.data_utworzenia >= :dataOd 
			    AND z.data_utworzenia < :dataDo			  
			";

        /// <summary>
        /// Each optional fragment starts with a space and AND so it can be appended straight after
        /// the last condition. Fragments that use a bind parameter need a matching value.
        /// </summary>
        private const string DefRaportZamowienPrefiks = " AND a.prefiks = :prefiks";
        private const string DefRaportZamowienIndeks = " AND a.indeks = :indeks";
        private const string DefRaportZamowienDostawca = " AND z.kontr_id = :kontr_id";
        private const string DefRaportZamowienTworzacy = " AND z.uzyt_id = :uzytId";
        /// <summary>
        /// This fragment and the next exclude each other, so appending both returns no rows. A line
        /// with more received than ordered, such as 12 of 10, fails the equality test and counts as
        /// not realized, with roznica -2.
        /// </summary>
        private const string DefRaportZamowienZamowieniaZrealizowane = " and p.ilosc_zamowiona = p.ilosc_zrealizowana ";
        private const string DefRaportZamowienZamowieniaNieZrealizowane = " and p.ilosc_zamowiona - p.ilosc_zrealizowana <> 0 ";

		/// <summary>
		/// Get-only and set once in the constructor, so each generator lives as long as its
		/// SVRaport instance.
		/// </summary>
		public GeneratorRaportuWartosciDokumentow GeneratorRaportuWartosciDokumentow { get; } 
        public DailySalesWorthGenerator DailySalesWorthGenerator { get; } 

        #endregion
    }
}
