/*
 * Computes, for one filia_id, one nr_magazynu and one calendar day, the net change in stock value
 * and quantity by summing document positions read from PostgreSQL. It returns {value, quantity},
 * or {-1} when that day's magazyn_wartosc row is marked "T". The single method opens one
 * connection and runs a fixed sequence of queries on it, one per document kind, each bound to the
 * same day, filia_id and nr_magazynu. Each query's result is added to or subtracted from two
 * running totals, przyrostwMag (value) and przyrostMag (quantity). Most sections read one
 * aggregate row, while the PZ, KS, OT and MMT sections loop over positions and price each row in
 * C#, choosing the price source by comparing the day with CLOgolne.DataNowePrzeliczeniaPz. The np
 * section builds its own subtotal before applying it.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Klasa obsługująca zapytania tworzące raport obrotu
    /// </summary>
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Zwraca dwuelementową tablicę z przyrostem arytmetycznym wartości magazynu na wskazany dzień. 
        /// </summary>
        /// <param name="data">Dzień dla którego liczony będzie obrót.</param>
        /// <param name="filia_id">Identyfikator filii w która ma być realizowany obrót.</param>
        /// <param name="nr_magazynu">Nr magazynu dla którego ma być realizowany obrót.</param>
        /// <returns>Zwraca tablicę dekombalną gdzie pierwszy element to przyrost wartości a drugi to przyrost ilości.</returns>
        public decimal[] ZwrocPrzyrostWartosciMagazynu(DateTime data, int filia_id,int nr_magazynu)
        {
            // svRaport is used only inside the KS and MMT loops, where GetPurchasePriceFor
            // supplies the price for a koryg_id on days on or after
            // CLOgolne.DataNowePrzeliczeniaPz.
            SVRaport svRaport = new SVRaport();

            // Every query below runs on this one connection; the using block disposes it on every
            // exit, including the early return of the lock check and any exception.
            using (PgSqlConnection pg = GetConnectionPostG())
            {
                // Running totals for the whole method: przyrostwMag holds value and przyrostMag
                // holds quantity, returned in that order; each section applies its own fixed sign
                // to both.
                decimal przyrostwMag = 0;
                decimal przyrostMag = 0;

                PgSqlDataReader dr;
                PgSqlCommand cm;
                //**************************************************
                //*********sprawdzenie czy magazyn nie jest zablokowany 
                //**************************************************
                cm = new PgSqlCommand("select tylkoodczyt from magazyn_wartosc where data = :data and filia_id = :fid and nr_magazynu = :nrm", pg);
                // This binds data.Date, like every later query, so a time part on the argument
                // does not affect this lock lookup.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("fid", filia_id);
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                // ExecuteScalar yields null when no magazyn_wartosc row exists for the day, so a
                // missing row lets the calculation run; only a value whose text is exactly "T"
                // stops it.
                object o = cm.ExecuteScalar();
                if (o != null && o.ToString() == "T")
                {
                    // The locked case returns a one-element array, unlike the normal two-element
                    // result, so callers must check the length before reading index 1.
                    return new decimal[] { -1 };
                }

                // ********************************
                // ********** dokumenty PM
                // ********************************

                cm = new PgSqlCommand(@"select sum(ilosc) as ilosc ,sum(round(round(poz.cena * dm.kurs,2) * poz.ilosc,2))  as netto
                                        from dokument_mag dm,pozycja poz , artykul a
                                        where dm.dokmag_id = poz.dokmag_id
											and poz.art_id = a.art_id
											--and a.prefiks <> 'REG'
											and a.rodzaj <> 'U'
                                            and dm.rodzaj = :rodz
                                            and dm.status = :dstat
                                            and poz.status =  :pstat 
											and dm.filia_id = :fiid 
											and poz.nr_magazynu_poz = :nrm
											and date(dm.data_wystawienia) = :data", pg);


                // Parameters bind by name, so each AddWithValue name must match a :name
                // placeholder in the SQL. The SQL rounds the converted unit price to 2 places
                // before multiplying by quantity and rounding again, e.g. cena 10.005, kurs 1,
                // ilosc 3 gives 10.01 × 3 = 30.03.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'P');
                cm.Parameters.AddWithValue("dstat", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                // An aggregate without GROUP BY returns exactly one row, so the result of Read is
                // not checked; with no matching positions both sums are NULL.
                dr.Read();

                decimal x;
                decimal y;

                // A NULL sum does not parse as a decimal, so TryParse returns false and the total
                // keeps its value; every aggregate section below relies on the same pattern.
                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag + x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag + y;
                }

                // Each reader is closed before the next command is executed on the shared
                // connection pg.
                dr.Close();

                // ********************************
                // ********** dokumenty RW
                // ********************************

                cm = new PgSqlCommand(@"select sum(ilosc) ilosc, sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2)) netto
                                        from dokument_sp d,pozycja poz, artykul a 
                                        where d.doksp_id = poz.doksp_id
											and a.art_id = poz.art_id
											--and a.prefiks <> 'REG'
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat	 
											and poz.nr_magazynu_poz = :nrm	
											and d.filia_id = :fiid
											
											and date(d.data_wystawienia) = :data", pg);


                // This section reads dokument_sp kind 'Z' and subtracts both sums, where the PM
                // section added; unlike PM, its SQL has no condition on a.rodzaj.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'Z');
                cm.Parameters.AddWithValue("dstat", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag - x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag - y;
                }

                dr.Close();

                // ********************************
                // ********** dokumenty WZ
                // ********************************

                cm = new PgSqlCommand(@"select sum(ilosc) ilosc ,sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2))  netto
                                        from dokument_mag d,pozycja poz 
                                        where d.dokmag_id = poz.dokmag_id
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat
											and d.filia_id = :fiid 
											and poz.nr_magazynu_poz = :nrm	
											and date(d.data_wystawienia) = :data", pg);



                // The WZ query reads dokument_mag kind 'A' without joining artykul, so no article
                // condition applies, and its sums are added to both totals.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'A');
                cm.Parameters.AddWithValue("dstat", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag + x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag + y;
                }

                dr.Close();

                // ********************************
                // ********** dokumenty ZW
                // ********************************

                cm = new PgSqlCommand(@"select sum(ilosc) ilosc, sum(round(round(poz.cena * ds.kurs,2) * poz.ilosc,2)) netto 
						from pozycja poz, dokument_sp ds where poz.doksp_id = ds.doksp_id and POZ.zrodlo = 'F' and poz.status = 'O' and poz.doksp_id in ( 
							select poz.doksp_id from dokument_mag d,pozycja poz , dokument_sp ds
                                        where d.dokmag_id = poz.dokmag_id
                                            and d.rodzaj = :rodz
                                            --and d.status = :dstat
											and poz.docelowo = :pdocel
                                            and poz.status =  :pstat 
											and ds.doksp_id = poz.doksp_id
											and d.filia_id = :fiid
											and poz.nr_magazynu_poz = :nrm
											and date(ds.data_wystawienia) = :data)", pg);


                // Only five parameters are bound because the dstat condition is commented out in
                // the SQL; re-enabling it needs a matching dstat binding. The subquery picks
                // dokument_sp ids linked to kind 'W' positions with docelowo 'A' for this
                // filia_id, nr_magazynu and ds.data_wystawienia day; the outer query then sums
                // positions of those documents that have zrodlo 'F' and status 'O', and the result
                // is subtracted.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("pdocel", 'A');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);


                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag - x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag - y;
                }

                dr.Close();



                // ************************************************
                // ****************** dokumenty PZ ****************
                // ************************************************

                cm = new PgSqlCommand(@"select 
											poz.poz_id, coalesce (pzr.ilosc, poz.ilosc) ilosc, d.kurs, poz.srednia_cena_zakupu, coalesce(round(ppz.cena * dpz.kurs,2) ,0)  cenazPZ
										from 
											dokument_sp d join pozycja poz on 
												d.doksp_id = poz.doksp_id 
											join s_stawka_vat sv on 
												poz.nr_stawki_vat = sv.nr_stawki_vat 		
											join artykul a on 
												poz.art_id = a.art_id											
											LEFT OUTER JOIN POZYCJA_ZRODLO pzr on 
												POZ.POZ_ID = PZR.POZ_ID
											left outer join POZYCJA ppz on 
												PZR.PZ_ID = PPZ.POZ_ID 	
											left outer join dokument_mag dpz on												                                            
												ppz.dokmag_id = dpz.dokmag_id
										where 
										d.RODZAJ = :rodz
										and d.status = :dstat
										and POZ.STATUS =  :pstat 
										and d.filia_id = :fiid
										and a.rodzaj <> 'U'
										and (d.znacznik & 32) <> 32 
										and poz.nr_magazynu_poz = :nrm
										and date(d.data_wprowadzenia) = :data", pg);

                // The left joins give one row per pozycja_zrodlo source: coalesce takes the
                // source's quantity when one exists, else the position's own, and cenazPZ is the
                // source price times its document's kurs rounded to 2 places, or 0 without a
                // source. This query filters on data_wprowadzenia, not data_wystawienia, and drops
                // documents with bit 32 of znacznik set, which the np section counts instead.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'F');
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();

                // pzsum is the value and pzilsum the quantity of the PZ rows; after the loop both
                // are subtracted from the totals.
                decimal pzsum = 0;
                decimal pzilsum = 0;

                while (dr.Read())
                {
                    // Parse throws on a NULL column, so a NULL poz_id, ilosc or kurs ends the
                    // whole method with an exception instead of skipping the row.
                    int poz_id = Int32.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
                    decimal ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                    decimal kurs = decimal.Parse(dr.GetValue(dr.GetOrdinal("kurs")).ToString());
                    // The price source depends on the full data argument, time included, compared
                    // with CLOgolne.DataNowePrzeliczeniaPz: on or after it cenazPZ, before it
                    // srednia_cena_zakupu. Each row is rounded to 2 places half away from zero
                    // before summing, e.g. price 0.333 × 3 = 0.999 becomes 1.00, so the total is a
                    // sum of rounded rows.
                    decimal cena = Math.Round((data >= CLOgolne.DataNowePrzeliczeniaPz ? DBExtensions.GetDecimal(dr, "cenazPZ", 0) : DBExtensions.GetDecimal(dr, "srednia_cena_zakupu", 0)) * ilosc, 2, MidpointRounding.AwayFromZero);
                    pzsum = pzsum + cena;
                    pzilsum = pzilsum + ilosc;
                }

                dr.Close();

                przyrostMag = przyrostMag - pzilsum;
                przyrostwMag = przyrostwMag - pzsum;

                SVPozycje sv_poz = new SVPozycje();

                // ********************************
                // ********** korekty KS
                // ********************************

                cm = new PgSqlCommand(@"select 
											poz_id poz_id, poz.koryg_id, poz.ilosc ilosc , poz.ilosc_przed, poz.cena_przed, poz.srednia_cena_zakupu
										from 
											dokument_sp d join pozycja poz on
												D.DOKSP_ID = POZ.DOKSP_ID 										
											join s_stawka_vat sv on 
												poz.nr_stawki_vat = sv.nr_stawki_vat 
											join artykul a on 
												a.art_id = poz.art_id											
										where		
											(d.RODZAJ  = 'K')						
											and d.status = :dstat 
											and poz.status =  'K'
											and d.filia_id = :fiid 
											and a.rodzaj <> 'U'
											and poz.nr_magazynu_poz = :nrm
											and date(d.data_wystawienia) = :data", pg);


                // Document kind 'K' and position status 'K' are fixed in this SQL, so only dstat,
                // nrm and fiid are bound.
                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("nrm", nr_magazynu);
                    cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();

                decimal kczn = 0;
                decimal kczn1 = 0;

                while (dr.Read())
                {
                    // Each of koryg_id, ilosc, cena_przed and ilosc_przed goes through Parse, so a
                    // correction row with any of them NULL throws.
                    int poz_id = Int32.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
                    int koryg_id = Int32.Parse(dr.GetValue(dr.GetOrdinal("koryg_id")).ToString());
                    decimal ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                    decimal cena_przed = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena_przed")).ToString());
                    decimal ilosc_przed = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc_przed")).ToString());

                    // The value change is price × (ilosc_przed − ilosc), rounded per row:
                    // ilosc_przed 5 and ilosc 3 at price 12.50 give 25.00 for value and 2 for
                    // quantity. On or after the switch the price comes from
                    // svRaport.GetPurchasePriceFor for koryg_id, given the same connection while
                    // this reader is still open; before it, from srednia_cena_zakupu.
                    decimal cena_percent = Math.Round((data >= CLOgolne.DataNowePrzeliczeniaPz ? svRaport.GetPurchasePriceFor(koryg_id, false, pg) : DBExtensions.GetDecimal(dr, "srednia_cena_zakupu", 0)) * (ilosc_przed - ilosc), 2, MidpointRounding.AwayFromZero);

                    kczn = kczn + cena_percent;
                    kczn1 = kczn1 + (ilosc_przed - ilosc);
                }

                dr.Close();

                // A correction that lowers the quantity (ilosc_przed greater than ilosc) therefore
                // raises both totals, and one that raises the quantity lowers them.
                przyrostMag = przyrostMag + kczn1;
                przyrostwMag = przyrostwMag + kczn;


                // ********************************
                // ********** dokumenty przyjęcia OT
                // ********************************

                cm = new PgSqlCommand(@"select poz.poz_id, coalesce (pzr.ilosc, poz.ilosc) ilosc 
								,poz.srednia_cena_zakupu,  coalesce(round(ppz.cena * dpz.kurs,2) ,0)  cenazPZ
										from 
											dokument_sp d join pozycja poz on 
												d.doksp_id = poz.doksp_id 
											join s_stawka_vat sv on 
												poz.nr_stawki_vat = sv.nr_stawki_vat 
											join artykul a on 
												poz.art_id = a.art_id
											LEFT OUTER JOIN POZYCJA_ZRODLO pzr on 
												POZ.POZ_ID = PZR.POZ_ID
											left outer join POZYCJA ppz on 
												PZR.PZ_ID = PPZ.POZ_ID 	
											left outer join dokument_mag dpz on
												ppz.dokmag_id = dpz.dokmag_id	
										where  										
										d.RODZAJ = :rodz
										and d.status = :dstat
										and POZ.STATUS =  :pstat 
										and d.filia_id = :fiid	 
										and a.rodzaj <> 'U'
										and (d.znacznik & 32) <> 32 
										and poz.nr_magazynu_poz = :nrm
										and date(d.data_wprowadzenia) = :data", pg);
                // The OT query (kind 'G') mirrors PZ, with the same source joins,
                // data_wprowadzenia filter and bit 32 exclusion, but selects no kurs; its rounded
                // rows are subtracted from both totals.
                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("rodz", 'G');
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("pstat", 'O');
                    cm.Parameters.AddWithValue("nrm", nr_magazynu);
                    cm.Parameters.AddWithValue("fiid", filia_id);

                // suma wartosci
                decimal przyjsuw1 = 0;

                // suma ilosci
                decimal przyjsui1 = 0;

                dr = cm.ExecuteReader();
                while (dr.Read())
                {
                    decimal ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                    // Same price switch as the PZ loop; the product ilosc × cena is rounded to 2
                    // places half away from zero before it is added to przyjsuw1.
                    decimal cena = (data >= CLOgolne.DataNowePrzeliczeniaPz ? dr.GetDecimal("cenazPZ") : DBExtensions.GetDecimal(dr, "srednia_cena_zakupu", 0));
                    decimal sr = Math.Round(ilosc * cena, 2, MidpointRounding.AwayFromZero);
                    przyjsuw1 = przyjsuw1 + sr;
                    przyjsui1 = przyjsui1 + ilosc;
                }

                dr.Close();

                przyrostMag = przyrostMag - przyjsui1;
                przyrostwMag = przyrostwMag - przyjsuw1;

                // ********************************
                // ********** dokumenty przesunięcia MMT
                // ********************************


                cm = new PgSqlCommand(@"select poz.poz_id , poz.koryg_id,poz.ilosc ,poz.ilosc_przed, poz.cena_przed, poz.srednia_cena_zakupu
										from 
											dokument_sp d join pozycja poz on  
												d.doksp_id = poz.doksp_id
											join s_stawka_vat sv on 
												poz.nr_stawki_vat = sv.nr_stawki_vat 
											join artykul a on 
												poz.art_id = a.art_id											
										where   
										(d.RODZAJ = 'T' )
										and d.status = :dstat 
										and poz.status = 'K'
										and d.filia_id = :fiid	
										and a.rodzaj <> 'U'
										and poz.nr_magazynu_poz = :nrm
										and date(d.data_wystawienia) = :data", pg);


                // MMT rows (kind 'T', position status 'K') are handled like KS corrections: the
                // quantity difference ilosc_przed − ilosc and its priced value are added to both
                // totals.
                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("nrm", nr_magazynu);
                    cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();

                // suma ilosci
                decimal prsuiil2 = 0;

                // suma wartosci

                decimal prsuiiw1 = 0;

                while (dr.Read())
                {
                    decimal ilosc = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
                    decimal ilosc_przed = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc_przed")).ToString());
                    // koryg_id is read here through the GetInt reader call, whereas the KS loop
                    // uses Int32.Parse.
                    int koryg_id = dr.GetInt("koryg_id");
                    decimal cena = (data >= CLOgolne.DataNowePrzeliczeniaPz ? svRaport.GetPurchasePriceFor(koryg_id, false, pg) : DBExtensions.GetDecimal(dr, "srednia_cena_zakupu", 0));
                    // Rounded per row half away from zero, e.g. price 3.335 with a difference of 1
                    // gives 3.34.
                    decimal sr = Math.Round(cena * (ilosc_przed - ilosc), 2, MidpointRounding.AwayFromZero);


                    prsuiil2 = prsuiil2 + (ilosc_przed - ilosc);
                    prsuiiw1 = prsuiiw1 + sr;
                }

                dr.Close();

                przyrostMag = przyrostMag + prsuiil2;
                przyrostwMag = przyrostwMag + prsuiiw1;

                // ********************************
                // ********** dokumenty reklamacji
                // ********************************

                cm = new PgSqlCommand(@"select sum(poz.ilosc) ilosc,sum(round(poz.ilosc * poz.cena * d.kurs ,2)) netto
											from dokument_sp d, pozycja poz, artykul a
											where d.doksp_id = poz.doksp_id 
												and a.art_id = poz.art_id
												--and a.prefiks <> 'REG'
												and d.RODZAJ = :rodz
												and d.status = :dstat
												and POZ.STATUS =  :pstat 
												and d.filia_id = :fiid 
												and poz.nr_magazynu_poz = :nrm
												and date(d.data_wystawienia) = :data", pg);


                // This query for kind 'R' multiplies ilosc × cena × kurs and rounds once: cena
                // 10.005, kurs 1, ilosc 3 gives 30.015 → 30.02 here, against 30.03 with the
                // per-unit rounding of the other sections. Both sums are subtracted.
                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("rodz", 'R');
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("pstat", 'O');
                    cm.Parameters.AddWithValue("nrm", nr_magazynu);
                    cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag - x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag - y;
                }

                dr.Close();

                // ********************************
                // ********** dokumenty zwrotów
                // ********************************

                cm = new PgSqlCommand(@"select sum(poz.ilosc) ilosc,sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2)) netto
											from dokument_sp d, pozycja poz, artykul a
											where d.doksp_id = poz.doksp_id 
												and a.art_id = poz.art_id
												--and a.prefiks <> 'REG'
												and d.RODZAJ = :rodz
												and d.status = :dstat
												and POZ.STATUS =  :pstat
												and d.filia_id = :fiid	 
												and poz.nr_magazynu_poz = :nrm
												and date(d.data_wystawienia) = :data", pg);


                // Kind 'N' uses the per-unit double rounding and its sums are added to both
                // totals.
                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("rodz", 'N');
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("pstat", 'O');
                    cm.Parameters.AddWithValue("nrm", nr_magazynu);
                    cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag + x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag + y;
                }

                dr.Close();

                // ********************************
                // ********** dokumenty wypożyczeń
                // ********************************

                cm = new PgSqlCommand(@"select sum(poz.ilosc) ilosc,sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2)) netto
											from dokument_mag d, pozycja poz, artykul a
											where d.dokmag_id = poz.dokmag_id 
												and a.art_id = poz.art_id
												--and a.prefiks <> 'REG'
												and d.RODZAJ = :rodz
												and d.status = :dstat
                                                 and POZ.STATUS =  :pstat
                                                  and d.filia_id = :fiid 
											      and poz.nr_magazynu_poz = :nrm
                                                  and date(d.data_wystawienia) = :data", pg);


                // Kind 'Y' is read from dokument_mag and its sums are subtracted from both totals.
                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("rodz", 'Y');
                cm.Parameters.AddWithValue("dstat", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("nrm", nr_magazynu);
                cm.Parameters.AddWithValue("fiid", filia_id);

                dr = cm.ExecuteReader();
                dr.Read();

                x = 0;
                y = 0;

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    przyrostwMag = przyrostwMag - x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    przyrostMag = przyrostMag - y;
                }

                dr.Close();

                // ********************************
                // ********** dokumenty np
                // ********************************

                string spnp = "select sum(poz.ilosc) ilosc, sum(round(ilosc * POZ.SREDNIA_CENA_ZAKUPU,2))   netto\r\n                                    from dokument_sp d, pozycja poz ,S_STAWKA_VAT sv\r\n                                    where d.doksp_id = poz.doksp_id \r\n\t\t\t\t\t\t\t\t\t\t and POZ.NR_STAWKI_VAT = sv.nr_stawki_vat\r\n                                          and d.RODZAJ in ('F','G')\r\n                                          and d.status = :dstat\r\n                                          and POZ.STATUS =  :pstat \r\n\t\t\t\t\t\t\t\t\t\t  and (d.znacznik & 32) = 32 \r\n\t\t\t\t\t\t\t\t\t\t  and filia_id = :fiid \r\n\t\t\t\t\t\t\t\t\t\t  and nr_magazynu_poz = :nrmag\r\n\t\t\t\t\t\t\t\t\t\tand date(d.data_wystawienia) = :data";
                // Two text variants of the np query: spnp values each position at its own
                // srednia_cena_zakupu, while spnure sums over pozycja_zrodlo sources at the source
                // price times kurs rounded to 2 places, times the source quantity, without
                // rounding that product. Both require bit 32 of znacznik on kinds 'F' and 'G', the
                // documents the PZ and OT sections exclude.
                string spnure = "select sum(pzr.ilosc) ilosc, sum(round(pozpz.cena * pz.kurs,2) * pzr.ilosc) netto \r\n                                    from dokument_sp d, pozycja poz ,S_STAWKA_VAT sv, pozycja_zrodlo pzr, pozycja pozpz, dokument_mag pz\r\n                                    where d.doksp_id = poz.doksp_id \r\n                                        and POZ.NR_STAWKI_VAT = sv.nr_stawki_vat\r\n                                        and poz.poz_id = pzr.poz_id \r\n                                        and pzr.pz_id = pozpz.poz_id \r\n                                        and pozpz.dokmag_id = pz.dokmag_id \r\n                                        and d.RODZAJ in ('F','G')\r\n                                        and d.status = :dstat\r\n                                        and POZ.STATUS =  :pstat \r\n                                        and (d.znacznik & 32) = 32 \r\n                                        and d.filia_id = :fiid \r\n\t\t\t\t\t\t\t\t\t\tand poz.nr_magazynu_poz = :nrmag\r\n                                        and date(d.data_wystawienia) = :data";


                // The variant follows data.Date against the threshold in the condition: spnure on
                // or after it, spnp before; both use the same five placeholders, so the bindings
                // below serve either.
                cm = new PgSqlCommand((data.Date >= new DateTime(2015, 4, 1)) ? spnure : spnp, pg);


                cm.Parameters.AddWithValue("data", data.Date);
                cm.Parameters.AddWithValue("dstat", 'W');
                cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("fiid", filia_id);
                // This section names the warehouse parameter nrmag, not nrm, to match its SQL; the
                // names must stay aligned with the placeholders.
                cm.Parameters.AddWithValue("nrmag", nr_magazynu);


                // npn and npn1 collect the np value and quantity apart from the main totals; the
                // kind 'B' query below is subtracted from them before they are applied.
                decimal npn = 0;
                decimal npn1 = 0;

                dr = cm.ExecuteReader();
                dr.Read();


                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    npn = x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    npn1 = y;
                }

                dr.Close();

                // Takes from the np subtotal the kind 'B' warehouse positions tied to dokument_sp
                // kind 'J', valued after that document's skonto: a line of 100.00 with skonto 2
                // gives round(100.00 × 0.98, 2) = 98.00.
                cm = new PgSqlCommand(@"select sum(poz.ilosc) ilosc,sum(round(round(poz.ilosc * poz.cena * d.kurs ,2) *(1-ds.skonto/100),2)) netto
                                    from dokument_mag d, pozycja poz, dokument_sp ds
                                    where d.dokmag_id = poz.dokmag_id 
                                          and poz.doksp_id = ds.doksp_id  
                                          and d.RODZAJ = :rodz
                                          and d.status = :dstat
                                          and DS.RODZAJ = 'J'
                                          and POZ.STATUS =  :pstat 
				and d.filia_id = :fiid							 
				and nr_magazynu_poz = :nrmag
				and date(d.data_wystawienia) = :data", pg);



                cm.Parameters.AddWithValue("data", data.Date);
                    cm.Parameters.AddWithValue("rodz", 'B');
                    cm.Parameters.AddWithValue("dstat", 'W');
                    cm.Parameters.AddWithValue("pstat", 'O');
                cm.Parameters.AddWithValue("fiid", filia_id);
                    cm.Parameters.AddWithValue("nrmag", nr_magazynu);

                cm.Parameters["rodz"].Value = 'B';
                dr = cm.ExecuteReader();
                dr.Read();

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("netto")).ToString(), out x))
                {
                    npn = npn - x;
                }

                if (decimal.TryParse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString(), out y))
                {
                    npn1 = npn1 - y;
                }

                dr.Close();

                // ********************************
                // ********** raport
                // ********************************

                przyrostMag = przyrostMag - npn1;
                // With the quantity line above, the net np effect is subtracted: np sums 50.00 and
                // 5 with 'B' sums 20.00 and 2 give npn 30.00 and npn1 3, lowering value by 30.00
                // and quantity by 3.
                przyrostwMag = przyrostwMag - npn;

                // This is the only two-element return; the lock check is the only other normal
                // exit, and Parse or database errors leave by exception.
                return new decimal[] { przyrostwMag, przyrostMag };
            }
        }
    }
}
