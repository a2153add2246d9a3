/*
 * Builds a stock-rotation report for the articles of one prefix in one warehouse, read from
 * PostgreSQL. PobierzRotacje assembles the SQL filters and loads one CLRotacja per matching
 * article, ordered by ART_ID. It then runs three sales queries over consecutive windows of okres
 * days and merges their totals into the list with a forward-only cursor that relies on that shared
 * ordering. Lost sales and the last receipt date are then added per article over the same open
 * connection. After the connection closes, each item recalculates its rotation from the collected
 * figures, and every step changes the same list in place.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Devart.Data.PostgreSql;

using SelroTro.MotoCls;
using System.Text.RegularExpressions;

namespace SelroTro.MotoDB
{
    public class SVRotacja : SVDBManager
    {
        private const string rodzajDokumentySprz = "'F','G'";
        private const string rodzajDokumentyWZ = "'W'";
        private const string rodzajKorekty = "'K','T'";
        /// <summary>
        /// Returns one item per active, non-'K' article of the prefix that has a stock row in
        /// warehouse nrMagazynu, after the optional rotation, name, manager and supplier filters.
        /// idProductManag and idDostawca filter only when greater than 0. wyprzedaz 1 or 2 narrows
        /// only the sales sums, and dostawa and zapas are passed untouched to PrzeliczRotacje. When
        /// no article matches, all detail queries are skipped and an empty array is returned.
        /// </summary>
        public CLRotacja[] PobierzRotacje(string prefiks, int okres, int nrMagazynu, int dostawa, int zapas, string rotacjiOgranicz,
            int idProductManag, int idDostawca, string filtr, int wyprzedaz,bool filtrEmptyRotation)
        {
            List<CLRotacja> listaRotacji = new List<CLRotacja>();
            List<CLPozycjaRotacji> listaPozycji = new List<CLPozycjaRotacji>();

            string strZapyt;
            string rotOgr = string.Empty;
            string rotOgr2 = string.Empty;
            const string rotEmpty = " A.ROTACJA IS NULL OR A.ROTACJA = ''";
            const string rotNotEmpty = " A.ROTACJA IS NOT NULL AND A.ROTACJA != ''";

            // Collects the rotation clause piece by piece; once every part is known it is either
            // closed with ')' or reset to empty.
            string wspolnaCzescWarunkuRotacji = "AND (";


            // A null rotacjiOgranicz throws in PodzielText. An empty one yields a single empty
            // part, which is skipped below, so no rotation condition results.
            List<string> rotacje = PodzielText(rotacjiOgranicz, new char[] { ',' });
            if (rotacje.Count > 0)
            {
                rotOgr = " A.ROTACJA NOT IN (";
                rotOgr2 = string.Empty;

                bool pierwszy = true;
                foreach (string roti in rotacje)
                {
                    // Keeps only letters, digits, '*' and '%', so spaces, quotes and braces never
                    // reach the SQL text. The braces matter because this text later passes through
                    // string.Format as part of the sales template.
                    Regex rx = new Regex("[^a-zA-Z0-9*%]");
                    string rot = rx.Replace(roti, string.Empty);
                    // Only one- or two-character codes are used; longer or empty parts are dropped
                    // without notice. Example: "A, B*, XYZ" gives NOT IN ('A') and NOT LIKE 'B%',
                    // and XYZ is ignored.
                    if (rot.Length > 0 && rot.Length < 3)
                    {
                        if (rot.Contains("*") || rot.Contains("%"))
                        {
                            // '*' is turned into the SQL wildcard '%'. Several patterns are joined
                            // with AND, so a rotation must miss all of them to pass.
                            string rot2 = rot.Replace('*', '%');
                            if (rotOgr2.Equals(string.Empty)) { rotOgr2 += string.Format(" A.ROTACJA NOT LIKE '{0}' ", rot2); }
                            else { rotOgr2 += string.Format("AND A.ROTACJA NOT LIKE '{0}' ", rot2); }
                        }
                        else
                        {
                            if (!pierwszy) { rotOgr += ","; }
                            rotOgr += "'" + rot + "'";
                            pierwszy = false;
                        }
                    }
                }
                rotOgr += ") ";
                // No exact code was added, so the bare " A.ROTACJA NOT IN () " prefix is discarded
                // rather than sent as an empty list.
                if (pierwszy) { rotOgr = string.Empty; }
            }

            // Records whether any rotation condition has been written yet. This decides whether
            // the next piece needs a leading AND, and whether the clause survives at all.
            bool brakWarunkowWRotacji = true;
            if (!rotOgr.Equals(string.Empty))
            {
                wspolnaCzescWarunkuRotacji += rotOgr;
                brakWarunkowWRotacji = false;
            }
            if (!rotOgr2.Equals(string.Empty))
            {
                // When both the NOT IN list and the NOT LIKE patterns exist, they are joined with
                // AND.
                if (brakWarunkowWRotacji) { brakWarunkowWRotacji = false; wspolnaCzescWarunkuRotacji += rotOgr2; }
                else wspolnaCzescWarunkuRotacji += string.Format(" AND {0}", rotOgr2);
            }


            // Pusta rotacja
            if (!filtrEmptyRotation)
            {
                // NULL rotations fail NOT IN and NOT LIKE, so without this OR they would drop out.
                // AND binds tighter than OR, so the result reads (exclusions) OR empty. With no
                // exclusions nothing is added, and the clause ends up empty, showing every
                // rotation.
                if (!brakWarunkowWRotacji) { wspolnaCzescWarunkuRotacji += string.Format(" OR {0}", rotEmpty); }
            }
            else
            {
                // Items with an empty rotation should be hidden. When exclusion conditions exist
                // they already drop NULL rotations, but empty strings still pass them, so an
                // explicit non-empty test is added in every case.
                if (brakWarunkowWRotacji)
                {
                    brakWarunkowWRotacji = false;
                    wspolnaCzescWarunkuRotacji += rotNotEmpty;
                }
                else { wspolnaCzescWarunkuRotacji += string.Format(" AND {0}", rotNotEmpty); }
            }

            // Example: "A" without filtrEmptyRotation gives "AND ( A.ROTACJA NOT IN ('A')  OR
            // A.ROTACJA IS NULL OR A.ROTACJA = '')", which is appended to every query.
            if (brakWarunkowWRotacji) { wspolnaCzescWarunkuRotacji = string.Empty; }
            else { wspolnaCzescWarunkuRotacji += ")"; }

            string sqlManagUslugi = string.Empty;
            // The manager and supplier clauses use named parameters. Each is bound later only on
            // commands whose text contains it.
            if (idProductManag > 0)
                sqlManagUslugi = " AND A.MANAGER_UZYT_ID = :MANAGER_UZYT_ID ";

            string sqlDostawcaWiodacy = string.Empty;
            if (idDostawca > 0)
                sqlDostawcaWiodacy = " AND A.ID_DOSTAWCY_WIODACEGO = :ID_DOSTAWCY_WIODACEGO ";

            /////////////////////////////////          STAN ZE SZCZEGÓŁAMI        /////////////////
            string stanCalkowitySQLElement = " M.STAN_CALKOWITY ";

            // One connection serves the article query, the three sales queries, the lost-sales
            // load and the per-article receipt lookups. It is closed in finally as well as by the
            // using block.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string wyprzedaz_where = "";
                // Sale flag: 1 keeps positions marked 'T', 2 keeps 'N' or unmarked ones, and any
                // other value adds nothing. It refers to alias P, so it is appended only to the
                // sales query, not to the article query.
                if (wyprzedaz == 1)
                    wyprzedaz_where = " and p.wyprzedaz_poz='T' ";
                if (wyprzedaz == 2)
                    wyprzedaz_where = " and (p.wyprzedaz_poz='N' or p.wyprzedaz_poz is null) ";
                try
                {
                    string filtrString = " and a.nazwa like :FILTR ";
                    // A null filtr throws here. The name filter is uppercased and wrapped in %, so
                    // "oil" matches names containing "OIL".
                    if (filtr.Length == 0)
                    {
                        filtrString = "";
                    }
                    string filtrWartosc = "%" + filtr.ToUpper() + "%";

                    // ORDER BY A.ART_ID is required, because PobierzDopiszSzczegoly walks this
                    // list and each sales result in step and only ever moves forward.
                    PgSqlCommand cmRot = new PgSqlCommand(
                        "SELECT DISTINCT A.ART_ID, A.PREFIKS, A.INDEKS, A.NAZWA, A.ROTACJA, A.ILOSC_W_OPAKOWANIU_A, A.ILOSC_Z_PALETY,\r\n                                        M.CENA_ZAKUPU_SREDNIA, " + stanCalkowitySQLElement + " , M.STAN_MINIMALNY,M.STAN_ZAMAWIANY, M.stan_dostawy , 0 as ilosc_bo, a.cena_bazowa, a.nr_waluty_bazowej\r\n                                        FROM  ARTYKUL A, MAGAZYN M\r\n                                        WHERE A.PREFIKS = :PREFIKS\r\n\t\t\t\t\t\t\t\t\t\tAND A.RODZAJ <> 'K'\r\n\t\t\t\t\t\t\t\t\t\tAND A.AKTYWNY = 'T' " + filtrString + "\r\n                                        AND A.ART_ID = M.ART_ID\r\n                                        AND M.NR_MAGAZYNU = :NR_MAGAZYNU " +
                          wspolnaCzescWarunkuRotacji + sqlManagUslugi + sqlDostawcaWiodacy + " ORDER BY A.ART_ID", conn);
                    cmRot.Parameters.AddWithValue("PREFIKS", prefiks);
                    cmRot.Parameters.AddWithValue("NR_MAGAZYNU", nrMagazynu);
                    // FILTR is bound only when its placeholder is in the text; the same guard
                    // repeats for each optional parameter on every command.
                    if (filtrString != string.Empty)
                        cmRot.Parameters.AddWithValue("FILTR", filtrWartosc);
                    if (sqlManagUslugi != string.Empty)
                        cmRot.Parameters.AddWithValue("MANAGER_UZYT_ID", idProductManag);
                    if (sqlDostawcaWiodacy != string.Empty)
                        cmRot.Parameters.AddWithValue("ID_DOSTAWCY_WIODACEGO", idDostawca);
                    PgSqlDataReader dr = cmRot.ExecuteReader();

                    // CzytajRotacje maps one row at a time. The reader is closed before the next
                    // commands use the connection.
                    while (dr.Read())
                    {
                        CLRotacja artRot = CzytajRotacje(dr);
                        listaRotacji.Add(artRot);
                    }
                    dr.Close();

                    // With no articles, the sales windows, lost sales and receipt dates are all
                    // skipped.
                    if (listaRotacji.Count > 0)
                    {
                        //zapytanie dla artykułu sprzedane
                        strZapyt = string.Empty;
                        // Sales template. Per article, ILOSC sums quantities on documents of kinds
                        // F and G with status W that are not excluded from rotation. ILOSC2 sums
                        // the change made by the latest correction of each position, meaning the
                        // highest POZ_ID pointing at it through KORYG_ID. Example: 10 sold, then
                        // corrected to 7, gives ILOSC 10 and ILOSC2 -3, merged later into 7. The
                        // {0} slot takes the date window.
                        strZapyt += "SELECT  A.ART_ID, SUM( P.ILOSC) AS ILOSC,SUM(PK.ILOSC - P.ILOSC) AS ILOSC2\r\n                                    FROM DOKUMENT_SP D, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tPOZYCJA P left outer join POZYCJA PK on PK.KORYG_ID = P.POZ_ID, ARTYKUL A \r\n                                    WHERE D.RODZAJ IN ('F','G')\r\n                                    AND D.STATUS = 'W' \r\n\t\t\t\t\t\t\t\t\tAND D.POMIJANY_ROTACJA = 'N'\r\n                                    AND P.DOKSP_ID = D.DOKSP_ID \r\n                                    AND P.NR_MAGAZYNU_POZ = :NR_MAGAZYNU \r\n                                    AND P.ART_ID = A.ART_ID\r\n\t\t\t\t\t\t\t\t\tAND A.AKTYWNY = 'T'\r\n\t\t\t\t\t\t\t\t\tAND A.RODZAJ <> 'K'\r\n                                    AND A.PREFIKS = :PREFIKS" + filtrString + "\r\n                                    AND ( PK.POZ_ID = (SELECT MAX(PK1.POZ_ID) FROM POZYCJA PK1 WHERE PK1.KORYG_ID = P.POZ_ID)\r\n                                        OR PK.POZ_ID IS NULL) " + wspolnaCzescWarunkuRotacji + sqlManagUslugi + sqlDostawcaWiodacy + wyprzedaz_where + "{0}\r\n\t\t\t\t\t\t\t\t\tgroup by a.art_id";

                        string strOkres = string.Empty;
                        // okres is written into the SQL as a day count. With okres = 30, window 1
                        // takes dates from 30 days back onwards. Window 2 runs from 60 back up to,
                        // but excluding, 30 back, and window 3 from 90 back up to, but excluding,
                        // 60 back, so there are no overlaps or gaps.
                        string bWhere = "  AND D.DATA_WPROWADZENIA >= current_date - {0} ";
                        bWhere = string.Format(bWhere, okres);
                        // ORDER BY ART_ID is appended to each filled template, matching the
                        // article list order that the merge depends on.
                        string zap = string.Format(strZapyt, bWhere);
                        zap = zap + " ORDER BY ART_ID";

                        string bWhere2 = "  AND D.DATA_WPROWADZENIA < current_date - {0}\r\n                            AND D.DATA_WPROWADZENIA >= current_date - 2*{0} ";
                        bWhere2 = string.Format(bWhere2, okres);
                        string zap2 = string.Format(strZapyt, bWhere2);
                        zap2 = zap2 + " ORDER BY ART_ID";

                        string zap3 = strOkres + "  AND D.DATA_WPROWADZENIA < current_date - 2*{0}\r\n                            AND D.DATA_WPROWADZENIA >= current_date - 3*{0}";
                        zap3 = string.Format(zap3, okres);
                        zap3 = string.Format(strZapyt, zap3) + " ORDER BY ART_ID";

                        // The three commands differ only in their window. They carry the same
                        // bindings as the article query because their text repeats its prefix,
                        // name, rotation, manager and supplier conditions.
                        PgSqlCommand cmSzczegoly1 = new PgSqlCommand(zap, conn);
                        cmSzczegoly1.Parameters.AddWithValue("PREFIKS", prefiks);
                        cmSzczegoly1.Parameters.AddWithValue("NR_MAGAZYNU", nrMagazynu);
                        if (filtrString != string.Empty)
                            cmSzczegoly1.Parameters.AddWithValue("FILTR", filtrWartosc);
                        if (sqlManagUslugi != string.Empty)
                            cmSzczegoly1.Parameters.AddWithValue("MANAGER_UZYT_ID", idProductManag);
                        if (sqlDostawcaWiodacy != string.Empty)
                            cmSzczegoly1.Parameters.AddWithValue("ID_DOSTAWCY_WIODACEGO", idDostawca);

                        PgSqlCommand cmSzczegoly2 = new PgSqlCommand(zap2, conn);
                        cmSzczegoly2.Parameters.AddWithValue("PREFIKS", prefiks);
                        cmSzczegoly2.Parameters.AddWithValue("NR_MAGAZYNU", nrMagazynu);
                        if (filtrString != string.Empty)
                            cmSzczegoly2.Parameters.AddWithValue("FILTR", filtrWartosc);
                        if (sqlManagUslugi != string.Empty)
                            cmSzczegoly2.Parameters.AddWithValue("MANAGER_UZYT_ID", idProductManag);
                        if (sqlDostawcaWiodacy != string.Empty)
                            cmSzczegoly2.Parameters.AddWithValue("ID_DOSTAWCY_WIODACEGO", idDostawca);

                        PgSqlCommand cmSzczegoly3 = new PgSqlCommand(zap3, conn);
                        cmSzczegoly3.Parameters.AddWithValue("PREFIKS", prefiks);
                        cmSzczegoly3.Parameters.AddWithValue("NR_MAGAZYNU", nrMagazynu);
                        if (filtrString != string.Empty)
                            cmSzczegoly3.Parameters.AddWithValue("FILTR", filtrWartosc);
                        if (sqlManagUslugi != string.Empty)
                            cmSzczegoly3.Parameters.AddWithValue("MANAGER_UZYT_ID", idProductManag);
                        if (sqlDostawcaWiodacy != string.Empty)
                            cmSzczegoly3.Parameters.AddWithValue("ID_DOSTAWCY_WIODACEGO", idDostawca);

                        // Each reader is fully consumed and closed inside PobierzDopiszSzczegoly
                        // before the next one is opened. The number selects Okres1, Okres2 or
                        // Okres3.
                        PgSqlDataReader drSzczegoly1 = cmSzczegoly1.ExecuteReader();
                        PobierzDopiszSzczegoly(ref listaRotacji, drSzczegoly1, 1);

                        PgSqlDataReader drSzczegoly2 = cmSzczegoly2.ExecuteReader();
                        PobierzDopiszSzczegoly(ref listaRotacji, drSzczegoly2, 2);

                        PgSqlDataReader drSzczegoly3 = cmSzczegoly3.ExecuteReader();
                        PobierzDopiszSzczegoly(ref listaRotacji, drSzczegoly3, 3);

                        // Lost sales cover 3 × okres days. Receipt dates cost one query per
                        // article.
                        DodajSprzedazUtracona(ref listaRotacji, prefiks, okres, conn);
                        DodajDateOstatniejDostawy(ref listaRotacji, conn);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally { conn.Close(); }
            }

            // Recalculation runs after the connection is released and works only on the figures
            // already loaded.
            foreach (CLRotacja artRot in listaRotacji)
            {
                artRot.PrzeliczRotacje(okres, dostawa, zapas);
            }
            return listaRotacji.ToArray();
        }

        /// <summary>
        /// Fills DataOstatniejPZ for every article, issuing one scalar query each on the caller's
        /// open connection.
        /// </summary>
        private void DodajDateOstatniejDostawy(ref List<CLRotacja> listaRotacji, PgSqlConnection conn)
        {
            foreach (CLRotacja artRot in listaRotacji)
            {
                artRot.DataOstatniejPZ = ZwrocDateOstatniejPZDlaRotacji(artRot, conn);
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when no receipt position (stock document of kind 'P') exists
        /// for the article.
        /// </summary>
        private DateTime ZwrocDateOstatniejPZDlaRotacji(CLRotacja artRot, PgSqlConnection conn)
        {
            DateTime data = DateTime.MinValue;
            // With stock on hand: the issue date of the receipt position that still holds quantity
            // and has the earliest DATA_MODYFIKACJI, i.e. the oldest delivery not yet used up.
            string sql = @"select data_wystawienia from (
									select * from pozycja p, dokument_mag dm where p.dokmag_id = dm.dokmag_id
									and dm.rodzaj = 'P' and P.ILOSC_NA_STANIE > 0
									and art_id = :aid 
									order by P.DATA_MODYFIKACJI) g limit 1";

            // With no stock: the newest receipt by issue date, regardless of any remaining
            // quantity.
            string sqlZwroty = @"select data_wystawienia from (
								select * from dokument_mag dm , pozycja p
								where dm.dokmag_id = p.dokmag_id 
								and rodzaj = 'P' 
								and art_id = :aid
								order by DM.DATA_WYSTAWIENIA desc) g limit 1";

            string wybranySql = string.Empty;

            if (artRot.StanMagazynu > 0)//is bigger than zero, so use first query
                wybranySql = sql;
            else
                wybranySql = sqlZwroty;

            using (PgSqlCommand cmd = new PgSqlCommand(wybranySql, conn))
            {
                cmd.Parameters.AddWithValue("aid", artRot.ArtId);
                var wynik = cmd.ExecuteScalar();
                // ExecuteScalar gives null when the query returns no row. Otherwise the value is
                // parsed back from its string form.
                if (wynik != null)
                    data = DateTime.Parse(wynik.ToString());
            }

            return data;
        }

        private void PobierzDopiszOczekujace(ref List<CLRotacja> listaRotacji, PgSqlDataReader drOczekujace1, int numerOkresu)
        {
            int numer = 0;
            CLRotacja artRot;
            artRot = listaRotacji[0];
            while (drOczekujace1.Read())
            {
                Int32 art_idR = 0;
                Object rArt_id = drOczekujace1.GetValue(drOczekujace1.GetOrdinal("ART_ID"));
                if (rArt_id != DBNull.Value) art_idR = Convert.ToInt32(rArt_id);

                decimal iloscO = 0;
                Object iloscOczekujacych = drOczekujace1.GetValue(drOczekujace1.GetOrdinal("ILOSC"));
                if (iloscOczekujacych != DBNull.Value) iloscO = Convert.ToDecimal(iloscOczekujacych);
                if (artRot.ArtId == art_idR)
                {
                    if (numerOkresu == 1)
                        artRot.Okres1 += iloscO;
                    else if (numerOkresu == 2)
                        artRot.Okres2 += iloscO;
                    else if (numerOkresu == 3)
                        artRot.Okres3 += iloscO;
                }
                else
                {
                    bool fuzi = false;
                    while (fuzi == false)
                    {
                        numer++;
                        artRot = listaRotacji[numer];
                        if (artRot.ArtId == art_idR)
                        {
                            fuzi = true;
                            if (numerOkresu == 1)
                                artRot.Okres1 += iloscO;
                            else if (numerOkresu == 2)
                                artRot.Okres2 += iloscO;
                            else if (numerOkresu == 3)
                                artRot.Okres3 += iloscO;
                        }
                    }
                }
            }
            drOczekujace1.Close();
        }

        /// <summary>
        /// Merges one grouped sales result into the list. Both are ordered by ART_ID, so numer only
        /// moves forward: a row whose id differs from the current item advances the cursor until it
        /// matches. Example: list [5, 8, 12] with rows 8 then 12 moves to index 1, then to index 2,
        /// and article 5 is left untouched. Every row id must appear at or after the current
        /// position, or the index runs past the end and throws. The list must be non-empty, which
        /// the caller ensures.
        /// </summary>
        private void PobierzDopiszSzczegoly(ref List<CLRotacja> listaRotacji, PgSqlDataReader drSzczegoly1, int numerOkresu)
        {
            int numer = 0;
            CLRotacja artRot;
            artRot = listaRotacji[0];
            while (drSzczegoly1.Read())
            {
                Int32 art_idR = 0;
                Object rArt_id = drSzczegoly1.GetValue(drSzczegoly1.GetOrdinal("ART_ID"));
                if (rArt_id != DBNull.Value) art_idR = Convert.ToInt32(rArt_id);

                decimal ilosc = 0;
                Object iloscSztuk = drSzczegoly1.GetValue(drSzczegoly1.GetOrdinal("ILOSC"));
                if (iloscSztuk != DBNull.Value) ilosc = Convert.ToDecimal(iloscSztuk);

                decimal ilosc2 = 0;
                Object iloscSztuk2 = drSzczegoly1.GetValue(drSzczegoly1.GetOrdinal("ILOSC2"));
                if (iloscSztuk2 != DBNull.Value) ilosc2 = Convert.ToDecimal(iloscSztuk2);

                // Net quantity after the latest correction; a NULL ILOSC2 (no corrections at all)
                // counts as 0.
                ilosc += ilosc2;

                if (artRot.ArtId == art_idR)
                {
                    // Plain assignment. The query groups by article, so each period is set at most
                    // once per item.
                    if (numerOkresu == 1)
                        artRot.Okres1 = ilosc;
                    else if (numerOkresu == 2)
                        artRot.Okres2 = ilosc;
                    else if (numerOkresu == 3)
                        artRot.Okres3 = ilosc;
                }
                else
                {
                    bool fuzi = false;
                    while (fuzi == false)
                    {
                        numer++;
                        artRot = listaRotacji[numer];
                        if (artRot.ArtId == art_idR)
                        {
                            fuzi = true;
                            if (numerOkresu == 1)
                                artRot.Okres1 = ilosc;
                            else if (numerOkresu == 2)
                                artRot.Okres2 = ilosc;
                            else if (numerOkresu == 3)
                                artRot.Okres3 = ilosc;
                        }
                    }
                }
            }
            drSzczegoly1.Close();
        }

        /// <summary>
        /// Sets SprzedazUtracona on every article, 0 where nothing is recorded. Lost sales are
        /// loaded once for the whole prefix, across all warehouses, and then looked up per article
        /// in memory.
        /// </summary>
        private void DodajSprzedazUtracona(ref List<CLRotacja> listaRotacji, string prefiks, int okres, PgSqlConnection conn)
        {
            decimal ilosc = 0;
            PgSqlCommand comSprzedazUtracona = new PgSqlCommand(@"select sum(SP.ILOSC) ilosc, a.art_id from artykul a, SPRZEDAZ_UTRACONA sp 
													where a.art_id = sp.art_id 
													and SP.DATA_UTRATY >= :dataOd
													and a.prefiks = :pref
													group by a.art_id", conn);

            // The start date comes from the local clock: today minus 3 × okres days. With okres =
            // 30 that is 90 days back, the same span as the three sales windows.
            comSprzedazUtracona.Parameters.AddWithValue("dataOd", DateTime.Now.AddDays(-3 * okres).Date);
            comSprzedazUtracona.Parameters.AddWithValue("pref", prefiks);

            DataTable ds = new DataTable();
            PgSqlDataAdapter da = new PgSqlDataAdapter(comSprzedazUtracona);
            da.Fill(ds);
            DataRow[] wierszSprzedzUtarconej = null;
            foreach (CLRotacja artRot in listaRotacji)
            {
                ilosc = 0;
                // DataTable.Select filters the loaded rows. Grouping by art_id guarantees at most
                // one row per article.
                wierszSprzedzUtarconej = ds.Select(" art_id = " + artRot.ArtId.ToString());
                if (wierszSprzedzUtarconej.Length != 0)
                {
                    // Convert.ToInt32 rounds the summed quantity to a whole number before it is
                    // stored.
                    ilosc = Convert.ToInt32(wierszSprzedzUtarconej[0]["ilosc"]);
                }
                artRot.SprzedazUtracona = ilosc;
            }
        }

        private void PobierzDopiszZwroty(ref List<CLRotacja> listaRotacji, PgSqlDataReader drZwroty1, int numerOkresu)
        {
            int numer = 0;
            CLRotacja artRot;
            artRot = listaRotacji[0];
            while (drZwroty1.Read())
            {
                Int32 art_idR = 0;
                Object rArt_id = drZwroty1.GetValue(drZwroty1.GetOrdinal("ART_ID"));
                if (rArt_id != DBNull.Value) art_idR = Convert.ToInt32(rArt_id);

                decimal ilosc = 0;
                Object iloscSztuk = drZwroty1.GetValue(drZwroty1.GetOrdinal("ILOSC"));
                if (iloscSztuk != DBNull.Value) ilosc = Convert.ToDecimal(iloscSztuk);

                if (artRot.ArtId == art_idR)
                {
                    if (numerOkresu == 1)
                        artRot.Zwroty1 = ilosc;
                    else if (numerOkresu == 2)
                        artRot.Zwroty2 = ilosc;
                    else if (numerOkresu == 3)
                        artRot.Zwroty3 = ilosc;
                }
                else
                {
                    bool fuzi = false;
                    while (fuzi == false)
                    {
                        numer++;
                        artRot = listaRotacji[numer];
                        if (artRot.ArtId == art_idR)
                        {
                            fuzi = true;
                            if (numerOkresu == 1)
                                artRot.Zwroty1 = ilosc;
                            else if (numerOkresu == 2)
                                artRot.Zwroty2 = ilosc;
                            else if (numerOkresu == 3)
                                artRot.Zwroty3 = ilosc;
                        }
                    }
                }
            }
            drZwroty1.Close();
        }

        /// <summary>
        /// Maps one row of the article query into a new CLRotacja. A NULL in the checked columns
        /// leaves that property as CLRotacja sets it. cena_bazowa and nr_waluty_bazowej are read
        /// without a DBNull check, so those columns are expected to hold values. The reader must
        /// expose every column named here.
        /// </summary>
        public CLRotacja CzytajRotacje(PgSqlDataReader dr)
        {
            CLRotacja artRot = new CLRotacja();

            object rArtId = dr.GetValue(dr.GetOrdinal("ART_ID"));
            if (rArtId != DBNull.Value) artRot.ArtId = Convert.ToInt32(rArtId);

            object rPrefiks = dr.GetValue(dr.GetOrdinal("PREFIKS"));
            if (rPrefiks != DBNull.Value) artRot.Prefiks = Convert.ToString(rPrefiks);

            object rIndeks = dr.GetValue(dr.GetOrdinal("INDEKS"));
            if (rIndeks != DBNull.Value) artRot.Indeks = Convert.ToString(rIndeks);

            object rNazwa = dr.GetValue(dr.GetOrdinal("NAZWA"));
            if (rNazwa != DBNull.Value) artRot.Nazwa = Convert.ToString(rNazwa);

            object rRotacja = dr.GetValue(dr.GetOrdinal("ROTACJA"));
            if (rRotacja != DBNull.Value) artRot.Rotacja = rRotacja.ToString();

            object rCena_zakupu_srednia = dr.GetValue(dr.GetOrdinal("CENA_ZAKUPU_SREDNIA"));
            if (rCena_zakupu_srednia != DBNull.Value) artRot.CenaZakupu = Convert.ToDecimal(rCena_zakupu_srednia);

            object rStan_calkowity = dr.GetValue(dr.GetOrdinal("STAN_CALKOWITY"));
            if (rStan_calkowity != DBNull.Value) artRot.StanMagazynu = Convert.ToDecimal(rStan_calkowity);

            object rStan_minimalny = dr.GetValue(dr.GetOrdinal("STAN_MINIMALNY"));
            if (rStan_minimalny != DBNull.Value) artRot.StanMinimalny = Convert.ToDecimal(rStan_minimalny);

            object rStan_zamawiany = dr.GetValue(dr.GetOrdinal("STAN_ZAMAWIANY"));
            if (rStan_zamawiany != DBNull.Value) artRot.StanZamowiony = Convert.ToDecimal(rStan_zamawiany);

            object rIlosc_wopakowaniu = dr.GetValue(dr.GetOrdinal("ILOSC_W_OPAKOWANIU_A"));
            if (rIlosc_wopakowaniu != DBNull.Value) artRot.IloscWOpakowaniu = Convert.ToDecimal(rIlosc_wopakowaniu);

            object rIlo_z_palety = dr.GetValue(dr.GetOrdinal("ILOSC_Z_PALETY"));
            if (rIlo_z_palety != DBNull.Value) artRot.IloscWPalecie = Convert.ToDecimal(rIlo_z_palety);
                        
            // Unlike the columns above, a NULL delivery stock is stored explicitly as 0.
            artRot.StanPzD = 0;
            if (!dr.IsDBNull(dr.GetOrdinal("stan_dostawy")))
                artRot.StanPzD = dr.GetDecimal(dr.GetOrdinal("stan_dostawy"));

            int CenaBazowaInt = dr.GetOrdinal("cena_bazowa");
            artRot.CenaBazowa = dr.GetDecimal(CenaBazowaInt);

            int NrWalutyBazowejInt = dr.GetOrdinal("nr_waluty_bazowej");
            artRot.NrWalutyBazowej = dr.GetInt(NrWalutyBazowejInt);

            return artRot;
        }

        /// <summary>
        /// Trims separators from both ends, then splits on them; inner empty parts and spaces are
        /// kept. Examples: ",A,B," gives [A, B], "A,,B" gives [A, "", B], and "" gives one empty
        /// string. A null text throws.
        /// </summary>
        private List<string> PodzielText(string tekst, char[] znakiOddzielajace)
        {
            List<string> listaCzesci = new List<string>();
            // usuwanie zbędnych znaków
            tekst = tekst.Trim(znakiOddzielajace);

            // podział tekstu
            string[] czesci = tekst.Split(znakiOddzielajace);

            // sformatowanie wynikowej listy
            listaCzesci.AddRange(czesci);

            return listaCzesci;
        }
    }
}
