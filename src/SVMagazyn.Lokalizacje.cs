/*
 * Manages storage locations and delivery put-away lists in PostgreSQL. It links location rows
 * (s_lokalizacja) to stock rows (magazyn, keyed by mag_id) through mag_lokalizacja, keeps one link
 * per stock row flagged as default, and copies that default location's name into
 * magazyn.lokalizacja. It also checks whether a warehouse number already has a counter or returns
 * location, and lists delivery documents and their open lines waiting to be put away. Every public
 * method obtains its own connection from GetConnectionPostG and disposes it. Private helpers take
 * an already open connection so several statements share it. Some methods log errors through SVLog
 * and return false or null; the others let exceptions reach the caller.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Terminal;
using ProfiBiznesRynkowy.Depot.Definitions.Dto;
using ProfiBiznesRynkowy.Depot.Extensions;
using SelroTro.MotoDB.Magazyn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SelroTro.MotoDB
{
    
    public partial class SVMagazyn : SVDBManager
    {
        /// <summary>
        /// Deletes the location definition itself, not its links to stock rows. The affected row
        /// count is not checked, so an id that matches nothing still returns true. Any exception is
        /// logged with the id and turned into false.
        /// </summary>
        public bool UsunLokalizacje(int lokalizacjaId)
        {
            using (var conn = GetConnectionPostG())
            {
                try
                {
                    using (var cmd = new PgSqlCommand("DELETE FROM s_lokalizacja where lokalizacja_id = :lokalizacjaId", conn))
                    {
                        cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception x)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunLokalizacje", string.Format("lokalizacja {0}", lokalizacjaId), x);
                    return false;
                }
            }
        }

        /// <summary>
        /// Public entry point that only supplies a fresh connection. The internal overload below
        /// lets callers that already hold a connection run the same steps on it.
        /// </summary>
        public bool DodajLokalizacjaDoArtykulu(int artId, int lokalizacjaId, int magId, decimal stanLokalizacji, int uzytkownikId)
        {
            using (var conn = GetConnectionPostG())
            {
                return DodajLokalizacjaDoArtykulu(artId, lokalizacjaId, magId, stanLokalizacji, conn, uzytkownikId);
            }
        }

        /// <summary>
        /// Runs these steps in order: a duplicate check, the insert (flagged default when the stock
        /// row had no links yet), a history entry, and, for a new default, copying the location
        /// name into magazyn. No transaction wraps them, so statements that already ran stay in
        /// place if a later step throws.
        /// </summary>
        internal bool DodajLokalizacjaDoArtykulu(int artId, int lokalizacjaId, int magId, decimal stanLokalizacji, PgSqlConnection conn, int uzytkownikId)
        {
            try
            {
                // The check matches on mag_id and lokalizacja_id only. If that pair is already
                // linked, the method reports success and does not touch stan_calkowity, so a
                // second call with a different quantity changes nothing.
                if (SprawdzCzyLokalizacjaJuzJest(conn, magId, lokalizacjaId))
                {
                    return true;
                }

                using (var cmd = new PgSqlCommand(
                @"insert into mag_lokalizacja(lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna)
				values (:lokalizacjaId, :magId, :artId, :stan, :domyslna)", conn))
                {
                    string domyslna = "N";

                    // The count runs before the insert, so the first link of a stock row becomes
                    // its default. For example, if mag_id 7 has no links the count is 0 and the
                    // flag is 'T'; adding a second location finds a count of 1 and gives 'N'. The
                    // count joins s_lokalizacja, so links whose location row is gone are not
                    // counted.
                    if (IleLokalizacjiArtykulu(conn, magId) == 0)
                        domyslna = "T";

                    cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                    cmd.Parameters.Add("artId", artId);
                    cmd.Parameters.Add("magId", magId);
                    cmd.Parameters.Add("domyslna", domyslna);
                    cmd.Parameters.Add("stan", stanLokalizacji);
                    cmd.ExecuteNonQuery();

                    // For a non-default insert the current default is looked up by art_id on a
                    // separate connection. That lookup returns -1 when it finds no 'T' row or its
                    // query fails, and that -1 is what the history call then receives.
                    int aktualnaDefaultowaLokalizacja = domyslna == "T" ? lokalizacjaId : ZwrocDomyslnaLokalizacjeArtykulu(artId);

                    hl.SaveHistoryOfArticlesLocalizationOnly(conn, artId, magId, uzytkownikId, lokalizacjaId, lokalizacjaId, aktualnaDefaultowaLokalizacja, DateTime.Now);

                    // magazyn.lokalizacja is rewritten only when the new link became the default.
                    // Adding further non-default locations leaves the copied name unchanged.
                    if (domyslna == "T")
                    {
                        AktualizujLokalizacje(lokalizacjaId, magId, conn);
                    }
                    return true;
                }
            }
            catch (Exception x)
            {
                // Failures from the check, insert, history or name update all end here. The log
                // entry carries the article, location and stock ids, and the method returns false.
                SVLog log = new SVLog();
                log.ZapiszBlad("DodajLokalizacjaDoArtykulu", string.Format("art_id = {0}, lokalizacja_id = {1}, mag_id = {2}", artId, lokalizacjaId, magId), x);
                return false;
            }
        }

        /// <summary>
        /// Looks for the default flag across every mag_lokalizacja row of the article, whatever its
        /// stock row. Only the first matching row is read, so licznik is either 0 or 1.
        /// </summary>
        int ZwrocDomyslnaLokalizacjeArtykulu(int artId)
        {
            var licznik = 0;
            var lokalizacjaId = 0;
            try
            {
                using (var con = GetConnectionPostG())
                {
                    var cmd = new PgSqlCommand("SELECT l.lokalizacja_id FROM mag_lokalizacja l WHERE l.art_id = :artId and l.domyslna = 'T'", con);
                    cmd.Parameters.AddWithValue("artId", artId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        // With no default row, nothing is read, licznik stays 0 and the result
                        // becomes -1.
                        if (dr != null && dr.Read())
                        {
                            licznik++;
                            lokalizacjaId = Convert.ToInt32(dr["lokalizacja_id"]); 
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Errors are logged and not rethrown, so a failed query is indistinguishable from
                // "no default" for the caller.
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocDomyslnaLokalizacjeArtykulu", string.Format("artId = {0} ", artId), x);
                
            }
            // -1 is the "not found" result. Any positive id comes from the single row that was
            // read.
            return licznik == 1 ? lokalizacjaId : -1;
        }

        /// <summary>
        /// Runs on the caller's connection and has no try block, so database errors propagate to
        /// whoever called it. If lokalizacjaId has no s_lokalizacja row, the subquery yields NULL
        /// and magazyn.lokalizacja is set to NULL.
        /// </summary>
        void AktualizujLokalizacje(int lokalizacjaId, int magId, PgSqlConnection polaczenie)
        {
            var cmd = new PgSqlCommand("update magazyn set lokalizacja=(select nazwa from s_lokalizacja where lokalizacja_id=:lokid) where mag_id=:magid", polaczenie);
            cmd.Parameters.Add("lokid", lokalizacjaId);
            cmd.Parameters.Add("magid", magId);
            cmd.ExecuteNonQuery();

            // Second update: the CTE takes the regeneracja_id of the article on stock row magid,
            // together with that row's nr_magazynu. The same location name is then written to
            // magazyn rows in that warehouse number whose article is the one regeneracja_id points
            // to. When regeneracja_id is NULL, no rows match and only the first update has effect.
            cmd = new PgSqlCommand(@"with magreg as (select regeneracja_id, m.nr_magazynu from magazyn m, artykul a where m.art_id=a.art_id and m.mag_id=:magid)
									update magazyn m set lokalizacja=(select nazwa from s_lokalizacja where lokalizacja_id=:lokid) 
										from magreg,
												magazyn mm, 
												artykul aa 
										where mm.art_id=aa.art_id and 
													mm.nr_magazynu=m.nr_magazynu and 
													aa.art_id=magreg.regeneracja_id and 
													m.mag_id=mm.mag_id and 
													m.nr_magazynu=magreg.nr_magazynu", polaczenie);
            cmd.Parameters.Add("lokid", lokalizacjaId);
            cmd.Parameters.Add("magid", magId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns true when at least one link exists for this stock row and location. The result
        /// is read before the reader and command are disposed.
        /// </summary>
        bool SprawdzCzyLokalizacjaJuzJest(PgSqlConnection polaczenie, int magId, int lokalizacjaId)
        {
            using (var cmd = new PgSqlCommand(
                "select 1 from mag_lokalizacja where mag_id = :magId and lokalizacja_id = :lokalizacjaId"
                , polaczenie))
            {
                cmd.Parameters.Add("magId", magId);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                using (var dr = cmd.ExecuteReader())
                {
                    return dr.Read();
                }
            }
        }

        /// <summary>
        /// True when any location linked to the given stock row is commission-only, as decided by
        /// IsCommissionOnly on the repository results. An empty result gives false.
        /// </summary>
        public bool SprawdzCzyArtykulMaLokalizacjeKomisowa(int articleDepotId)
        {
            using (var conn = GetConnectionPostG())
            {
                ArticleLocationsRepository articleLocation = new ArticleLocationsRepository(conn);

                return articleLocation.Query(articleDepotId).Any(x => x.DepotLocation.IsCommissionOnly());
            }
        }

        /// <summary>
        /// Returns each link of the stock row as one pipe-separated string, in the order
        /// lokalizacja_id|nazwa|opis|kolejnosc|stan_calkowity|komis|domyslna. Row order is whatever
        /// the database returns, because the query has no ORDER BY.
        /// </summary>
        public string[] ZwrocLokalizacjeArtykulu(int magId)
        {
            List<string> lokalizacje = new List<string>();
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(
                @"select  
					ml.lokalizacja_id, sl.nazwa, sl.opis, sl.kolejnosc, ml.stan_calkowity, sl.komis, ml.domyslna, sl.lada
 
				from 
					mag_lokalizacja ml join s_lokalizacja sl on 
					ml.lokalizacja_id = sl.lokalizacja_id and ml.mag_id = :magId"
                , conn))
                {
                    cmd.Parameters.Add("magId", magId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The array holds seven slots while the query selects eight columns.
                            // GetValues fills only the first seven, so lada is not part of the
                            // string.
                            object[] wartosci = new object[7];
                            dr.GetValues(wartosci);
                            // DBNull values format as empty text, so a location without a
                            // description gives two adjacent separators, for example
                            // "12|A-01||3|5|N|T".
                            lokalizacje.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", wartosci[0], wartosci[1], wartosci[2], wartosci[3], wartosci[4], wartosci[5], wartosci[6]));
                        }
                    }
                }
            }
            return lokalizacje.ToArray();
        }

        /// <summary>
        /// Counts links of one stock row that still have a matching s_lokalizacja row. COUNT always
        /// returns exactly one row, so a single Read is enough and an unlinked row gives 0.
        /// </summary>
        int IleLokalizacjiArtykulu(PgSqlConnection polaczenie, int magId)
        {
            using (var cmd = new PgSqlCommand(
                @"select  
					count(1)
				from 
					mag_lokalizacja ml join s_lokalizacja sl on 
					ml.lokalizacja_id = sl.lokalizacja_id and ml.mag_id = :magId"
                , polaczenie))
            {
                cmd.Parameters.Add("magId", magId);
                using (var dr = cmd.ExecuteReader())
                {
                    dr.Read();
                    return dr.GetInt(0);
                }
            }
        }

        /// <summary>
        /// Clears the copied location name if the link being removed is the default, then deletes
        /// the link. This order is required: once the link row is deleted, the update's join can no
        /// longer see its 'T' flag. No other link is promoted to default afterwards.
        /// </summary>
        public bool UsunPowiazanieZLokalizacja(int magId, int lokalizacjaId)
        {
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand("delete from mag_lokalizacja where mag_id = :magId and lokalizacja_id = :lokalizacjaId"
                , conn))
                {
                    try
                    {
                        // Sets magazyn.lokalizacja to an empty string, not NULL, and only when the
                        // removed link carried domyslna 'T'. Removing a non-default link leaves
                        // the name unchanged.
                        var updateDomyslna = new PgSqlCommand("update magazyn m set lokalizacja='' from mag_lokalizacja ml where ml.mag_id=m.mag_id and ml.domyslna='T' and ml.lokalizacja_id=:lokid and m.mag_id=:magid", conn);
                        updateDomyslna.Parameters.Add("magid", magId);
                        updateDomyslna.Parameters.Add("lokid", lokalizacjaId);
                        updateDomyslna.ExecuteNonQuery();

                        cmd.Parameters.Add("magId", magId);
                        cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                        cmd.ExecuteNonQuery();

                        return true;
                    }
                    catch (Exception x)
                    {
                        SVLog log = new SVLog();
                        log.ZapiszBlad("UsunPowiazanieZLokalizacja", string.Format("magId = {0}, lokalizacjaId = {1}", magId, lokalizacjaId), x);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 12-digit, zero-padded code from the id and appends the value returned by
        /// ZwrocSumeKontrolna. For example, id 42 becomes "000000000042" followed by that value. An
        /// int has at most 10 digits, so the padded part is always exactly 12 characters long.
        /// </summary>
        void GenerujKodKreskowyLokalizacji(PgSqlConnection polaczenie, int lokalizacjaId)
        {
            string kodLokalizacji = lokalizacjaId.ToString().PadLeft(12, '0');
            string kodLokalizacjiPlusSuma = string.Format("{0}{1}", kodLokalizacji, ZwrocSumeKontrolna(kodLokalizacji));

            using (var cmd = new PgSqlCommand("UPDATE s_lokalizacja set kod_kreskowy = :kodKreskowy where lokalizacja_id = :lokalizacjaId"
                , polaczenie))
            {
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.Parameters.Add("kodKreskowy", kodLokalizacjiPlusSuma);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves the default flag. First every link of the stock row is reset to 'N', then only the
        /// chosen pair is set to 'T', so at most one default remains. If the pair is not linked,
        /// all links end with 'N', yet the history entry and name copy still run. There is no try
        /// block, so errors propagate.
        /// </summary>
        public void UstawLokalizacjeJakoDomyslna(int magId, int lokalizacjaId, int userId)
        {
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(
                    @"UPDATE mag_lokalizacja set domyslna = 'N' where  mag_id = :magId"
                    , conn))
                {
                    cmd.Parameters.Add("magId", magId);
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = new PgSqlCommand(
                    @"UPDATE mag_lokalizacja set domyslna = 'T' where mag_id = :magId and lokalizacja_id = :lokalizacjaId"
                    , conn))
                {
                    cmd.Parameters.Add("magId", magId);
                    cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                    cmd.ExecuteNonQuery();
                    // Writes the history entry on the same connection right after the flag update,
                    // with the acting user's id.
                    HistoriaLokalizacji lokalizacja = new HistoriaLokalizacji();
                    lokalizacja.SaveNewDefaultLocalizationInHistory(conn, lokalizacjaId, magId, userId);
                }
                // Copies the new default's name into magazyn and into the regenerated article's
                // stock row, so the displayed location follows the flag.
                AktualizujLokalizacje(lokalizacjaId, magId, conn);
            }
        }

        /// <summary>
        /// Reports whether another location in the same warehouse number is already flagged as a
        /// counter (lada 'T'). The location being edited is excluded by its id, so re-saving the
        /// current counter location does not count itself. An id that matches no row checks all
        /// locations of the warehouse.
        /// </summary>
        public bool SprawdzCzyZdefiniowanoJuzLade(int nrMagazynu, int lokalizacjaId)
        {
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(
                @"select Count(1) from s_lokalizacja where 
				  nr_magazynu = :nrMagazynu and lada = 'T' and lokalizacja_id <> :lokalizacjaId", conn))
                {
                    cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                    cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        dr.Read();
                        return dr.GetInt(0) > 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same check as the counter one, applied to the returns flag (zwroty 'T'). The current
        /// location is excluded in the same way.
        /// </summary>
        public bool SprawdzCzyZdefiniowanoJuzZwroty(int nrMagazynu, int lokalizacjaId)
        {
            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(
                @"select Count(1) from s_lokalizacja where 
				nr_magazynu = :nrMagazynu and zwroty = 'T' and lokalizacja_id <> :lokalizacjaId	", conn))
                {
                    cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                    cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        dr.Read();
                        return dr.GetInt(0) > 0;
                    }
                }
            }
        }

        /// <summary>
        /// Header list for putting away deliveries by branch. A row without a contractor gets an
        /// empty Skrot and KontrId 0.
        /// </summary>
        public ClDokumentyPzdNaglowek[] ZwrocDokumentyPzDdoRozlozenia(int filiaId)
        {
            // UNION of two document groups for the branch. The first covers rodzaj 'D' or '*' with
            // status 'P' or 'C', and counts only lines not yet tied to a warehouse document
            // (dokmag_id null). The second covers rodzaj 'Q' with status 'P', 'C' or 'W', with no
            // dokmag_id condition. Both require open lines ('O') with quantity still outstanding,
            // articles of rodzaj 'T' or 'R', and documents absent from dostawa_sprawdzona. UNION
            // drops duplicate header rows.
            const string sql = @"
            (select 
	            distinct ds.doksp_id, ds.numer, k.skrot, ds.znacznik, k.kontr_id, ds.nr_fakt_dostawcy, ds.data_wystawienia
            from 
	            dokument_sp ds join pozycja p on
	            p.doksp_id = ds.doksp_id and p.dokmag_id is null 
                and ds.rodzaj in ('D', '*')  and ds.status in ('P','C') and ds.filia_id = :filiaId
	            and p.ilosc - p.ilosc_w_dostawie > 0 and p.status = 'O' 
	            join artykul a on a.art_id = p.art_id and a.rodzaj in ('T', 'R') 
	            left join kontrahent k on k.kontr_id = ds.kontr_id
            where 
	            ds.doksp_id not in (select doksp_id from dostawa_sprawdzona))
            UNION
            select distinct ds.doksp_id, ds.numer, k.skrot, ds.znacznik, k.kontr_id, ds.nr_fakt_dostawcy, ds.data_wystawienia
            from 
	            dokument_sp ds join pozycja p on
	            p.doksp_id = ds.doksp_id and ds.rodzaj = 'Q' and ds.status in ('P','C','W') and ds.filia_id = :filiaId
	            and p.ilosc - p.ilosc_w_dostawie > 0 and p.status = 'O' 
	            join artykul a on a.art_id = p.art_id and a.rodzaj in ('T', 'R') 
	            left join kontrahent k on k.kontr_id = ds.kontr_id
            where 
	            ds.doksp_id not in (select doksp_id from dostawa_sprawdzona)";

            List<ClDokumentyPzdNaglowek> pzd = new List<ClDokumentyPzdNaglowek>();
            using (var cn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(sql, cn))
                {
                    cmd.Parameters.Add("filiaId", filiaId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            int dokspId = dr.GetInt(0);
                            string numer = dr.GetString(1);
                            // The contractor is left-joined, so its shortcut and id may be NULL
                            // and are mapped to empty and 0. The other columns are read without
                            // null checks.
                            string skrot = dr.IsDBNull(2) ? string.Empty : dr.GetString(2);
                            int znacznik = dr.GetInt(3);
                            int kontrId = dr.IsDBNull(4) ? 0 : dr.GetInt(4);
                            // Bit value 256 of znacznik sets Komis. For example, 258 includes that
                            // bit and gives true, while 2 gives false.
                            bool komis = (znacznik & 256) == 256;
                            string nrFakturyDostawcy = dr.GetString(5);
                            DateTime dataWystawienia = dr.GetDateTime(6);

                            pzd.Add(new ClDokumentyPzdNaglowek { 
                                DokspId = dokspId, 
                                Numer = numer, 
                                Skrot = skrot, 
                                Komis = komis, 
                                KontrId = kontrId, 
                                FiliaId = filiaId, 
                                NrFakturyDostawcy = nrFakturyDostawcy, 
                                DataWystawienia = dataWystawienia });
                        }
                    }
                }
            }
            return pzd.ToArray();
        }

        /// <summary>
        /// Collective-mode header list. It takes only rodzaj 'D' documents with status 'P' or 'C'
        /// that have a zbiorcze_skanowanie_dostaw entry with czyzeskanowana 'N'. The contractor
        /// join is an inner join, so documents without a contractor are left out, and the reads
        /// below have no DBNull handling.
        /// </summary>
        public ClDokumentyPzdNaglowek[] ZwrocDokumentyPzDdoRozlozeniaTrybZbiorczy(int filiaId)
        {
            const string sql =
@"select 
					distinct ds.doksp_id, ds.numer, k.skrot, ds.znacznik, k.kontr_id, ds.nr_fakt_dostawcy, ds.data_wystawienia
				from 
					dokument_sp ds join pozycja p on
					p.doksp_id = ds.doksp_id and p.dokmag_id is null 
                    and ds.rodzaj = 'D' and ds.status in ('P','C') and ds.filia_id = :filiaId 
					and p.ilosc - p.ilosc_w_dostawie > 0 and p.status = 'O' 
                    join zbiorcze_skanowanie_dostaw zd on zd.dostid = ds.doksp_id and czyzeskanowana = 'N' 
					join artykul a on a.art_id = p.art_id and a.rodzaj in ('T', 'R') 
					join kontrahent k on k.kontr_id = ds.kontr_id
				where 
					ds.doksp_id not in (select doksp_id from dostawa_sprawdzona)";

            List<ClDokumentyPzdNaglowek> pzd = new List<ClDokumentyPzdNaglowek>();
            using (var cn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(sql, cn))
                {
                    cmd.Parameters.Add("filiaId", filiaId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            int dokspId = dr.GetInt(0);
                            string numer = dr.GetString(1);
                            string skrot = dr.GetString(2);
                            int znacznik = dr.GetInt(3);
                            int kontrId = dr.GetInt(4);
                            bool komis = (znacznik & 256) == 256;
                            string nrFakturyDostawcy = dr.GetString(5);
                            DateTime dataWystawienia = dr.GetDateTime(6);

                            pzd.Add(new ClDokumentyPzdNaglowek { 
                                DokspId = dokspId, 
                                Numer = numer, 
                                Skrot = skrot, 
                                Komis = komis, 
                                KontrId = kontrId, 
                                FiliaId = filiaId, 
                                NrFakturyDostawcy = nrFakturyDostawcy, 
                                DataWystawienia = dataWystawienia });
                        }
                    }
                }

            }
            return pzd.ToArray();
        }

        /// <summary>
        /// Returns one document's outstanding lines, summed per article and stock row in the given
        /// warehouse number. An article with no magazyn row in that warehouse is omitted by the
        /// join. For example, two lines of one article with ilosc 10 and 5 and ilosc_w_dostawie 4
        /// and 0 give 15 delivered, 4 scanned and 11 still to collect. Lines whose outstanding
        /// quantity is 0 are excluded before summing.
        /// </summary>
        public ClDokumentPzDPozycja[] ZwrocPozycjePzDdoRozlozenia(int dokspId, int nrMagazynu)
        {
            
            using (var conn = GetConnectionPostG())
            {
                var dorozlozenia = new List<ClDokumentPzDPozycja>();
                
                try
                {
                    using (var cmd = new PgSqlCommand(@"
            select 
                p.art_id, a.prefiks, a.indeks, sum(p.ilosc) ilosc, sum(p.ilosc_w_dostawie) ilosc_w_dostawie , sum(p.ilosc - p.ilosc_w_dostawie) ilosc_do_zebrania, m.mag_id, ds.doksp_id
            from 
                dokument_sp ds join pozycja p on
                    p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj in ('D','*') and ds.status in ('P','C') and p.ilosc - p.ilosc_w_dostawie > 0
                    and p.status = 'O'
                    and ds.doksp_id = :dokspId
                    join artykul a on a.art_id = p.art_id
                    join magazyn m on m.art_id = a.art_id and m.nr_magazynu = :nrMagazynu
            where 
                a.rodzaj in ('T','R') and ds.doksp_id not in  (select doksp_id from dostawa_sprawdzona)
            group by 
                p.art_id, a.prefiks, a.indeks, m.mag_id, ds.doksp_id
            union
            select 
                p.art_id, a.prefiks, a.indeks, sum(p.ilosc) ilosc, sum(p.ilosc_w_dostawie) ilosc_w_dostawie , sum(p.ilosc - p.ilosc_w_dostawie) ilosc_do_zebrania, m.mag_id, ds.doksp_id
            from 
                dokument_sp ds join pozycja p on
                    p.doksp_id = ds.doksp_id and ds.rodzaj = 'Q' and ds.status in ('P','C','W') and p.ilosc - p.ilosc_w_dostawie > 0
                    and p.status = 'O'
                    and ds.doksp_id = :dokspId
                    join artykul a on a.art_id = p.art_id
                    join magazyn m on m.art_id = a.art_id and m.nr_magazynu = :nrMagazynu
            where 
                a.rodzaj in ('T','R') and ds.doksp_id not in  (select doksp_id from dostawa_sprawdzona)
            group by 
                p.art_id, a.prefiks, a.indeks, m.mag_id, ds.doksp_id", conn))
                    {
                        cmd.Parameters.Add("dokspId", dokspId);
                        cmd.Parameters.Add("nrMagazynu", nrMagazynu);

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var artId = dr.GetInt(0);
                                string prefiks = dr.GetString(1);
                                string indeks = dr.GetString(2);
                                decimal ilosc = dr.GetDecimal(3);
                                decimal ilosc_w_dostawie = dr.GetDecimal(4);
                                decimal ilosc_do_zebrania = dr.GetDecimal(5);
                                var magId = dr.GetInt(6);
                                var docspId = dr.GetInt(7);

                                dorozlozenia.Add(new ClDokumentPzDPozycja
                                {
                                    ArtId = artId,
                                    MagId = magId,
                                    Prefiks = prefiks,
                                    Indeks = indeks,
                                    IloscDoZebrania = ilosc_do_zebrania,
                                    IloscDostawy = ilosc,
                                    IloscZeskanowana = ilosc_w_dostawie,
                                    DokspId = docspId
                                });
                            }
                        }
                    }

                   
                    return dorozlozenia.ToArray();
                }
                catch (Exception x)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocPozycjePzDdoRozlozenia", string.Format("dokspId ={0}", dokspId), x);
                    // On failure the caller gets null, not an empty array, so callers must tell
                    // "error" apart from "nothing left".
                    return null;
                }
            }
        }

        /// <summary>
        /// Collective-mode lines, summed per article across every pending collective delivery.
        /// There is no branch or document filter, and MagId and DokspId are left at their defaults.
        /// The statement runs inside a transaction that is committed only after every row has been
        /// read.
        /// </summary>
        public ClDokumentPzDPozycja[] ZwrocPozycjePzDdoRozlozeniaTrybZbiorczy(int nrMagazynu)
        {
            using (var conn = GetConnectionPostG())
            {
                var dorozlozenia = new List<ClDokumentPzDPozycja>();
                PgSqlTransaction transaction = conn.BeginTransaction();
              
                try
                {
                    using (var cmd = new PgSqlCommand(@"select distinct(p.art_id), a.prefiks, a.indeks, sum(p.ilosc) ilosc, sum(p.ilosc_w_dostawie) ilosc_w_dostawie , 
sum(p.ilosc - p.ilosc_w_dostawie) ilosc_do_zebrania 
from dokument_sp ds join pozycja p on p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj = 'D' 
and ds.status in ('P','C') and p.ilosc - p.ilosc_w_dostawie > 0 
and p.status = 'O'
join zbiorcze_skanowanie_dostaw zd on zd.dostid = ds.doksp_id and czyzeskanowana = 'N' 
join artykul a on a.art_id = p.art_id 
join magazyn m on m.art_id = a.art_id and m.nr_magazynu = :nrMagazynu 
where a.rodzaj in ('T','R') and ds.doksp_id not in (select doksp_id from dostawa_sprawdzona) 
group by p.art_id, a.prefiks, a.indeks", conn))
                    {
                        cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var artId = dr.GetInt(0);
                                string prefiks = dr.GetString(1);
                                string indeks = dr.GetString(2);
                                decimal ilosc = dr.GetDecimal(3);
                                decimal ilosc_w_dostawie = dr.GetDecimal(4);
                                decimal ilosc_do_zebrania = dr.GetDecimal(5);

                                dorozlozenia.Add(new ClDokumentPzDPozycja
                                {
                                    ArtId = artId,
                                    Prefiks = prefiks,
                                    Indeks = indeks,
                                    IloscDoZebrania = ilosc_do_zebrania,
                                    IloscDostawy = ilosc,
                                    IloscZeskanowana = ilosc_w_dostawie
                                });
                            }
                        }
                    }

                    transaction.Commit();
                    return dorozlozenia.ToArray();
                }
                catch (Exception x)
                {
                    // Errors are logged without parameters and the method returns null. The
                    // transaction is committed only on the success path.
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocPozycjePzDdoRozlozeniaTrybZbiorczy", "", x);
                    return null;
                }
            }
        }

    }
}
