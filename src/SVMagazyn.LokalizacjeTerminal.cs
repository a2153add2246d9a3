/*
 * Gives a warehouse terminal access to storage locations and to outgoing WZ documents over
 * PostgreSQL. Most public methods open a connection with GetConnectionPostG and dispose it before
 * returning. The overloads that take a PgSqlConnection leave it open so that several steps can
 * share one connection. Assigning an article to a location runs inside one transaction through a
 * factory-built object. Location queries turn "T" flags into booleans on ClLokalizacja, and WZ
 * queries keep only positions with unscanned quantity and marker bit 2048 clear. Locking and
 * releasing documents is handed to SVDokument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Terminal;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Permissions;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;
using ProfiBiznesRynkowy.Depot.Definitions.Dto;
using ProfiBiznesRynkowy.Depot.Factories;
using DalraRo.Depot.Definitions.Dto;

namespace SelroTro.MotoDB
{
    public partial class SVMagazyn : SVDBManager
    {
        /// <summary>
        /// Umieszcza towar na wskazanej lokalizacji
        /// </summary>
        public decimal AssignArticleLocation(int locationId, int articleDepotId, decimal quantity, int userId)
        {
            // Any failure is logged with the article-depot and location ids and then rethrown with
            // a bare throw, so the caller still gets the original exception and stack trace.
            try
            {
                using (var dbConnection = GetConnectionPostG())
                {
                    // Commit is reached only after the assignment returns. If it throws, the
                    // transaction is disposed uncommitted and its changes are not kept.
                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        // The public entry point always enforces the location quantity limit,
                        // because this wrapper passes skip = false.
                        var result = AssignArticleLocationWithLocationQuantityLimitCheck(locationId, articleDepotId, quantity, userId, dbConnection);
                        transaction.Commit();
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                SVLog logger = new SVLog();
                logger.ZapiszBlad("AssignArticleLocation", $"articleDepotId = {articleDepotId}, locationId = {locationId}", ex);
                throw;
            }
        }

        /// <summary>
        /// Passes no source location, so the shared overload receives null for sourceLocationId.
        /// </summary>
        private decimal AssignArticleLocationWithLocationQuantityLimitCheck(int locationId, int articleDepotId, decimal quantity, int userId, PgSqlConnection dbConnection)
        {
            return AssignArticleLocation(locationId, articleDepotId, quantity, userId, dbConnection, false);
        }

        /// <summary>
        /// Turns the quantity limit check off and passes an explicit source location, which ends up
        /// in AssignLocation.
        /// </summary>
        private decimal AssignArticleLocationWithoutLocationQuantityLimitCheck(int locationId, int articleDepotId, decimal quantity, int userId, PgSqlConnection dbConnection, int sourceLocationId)
        {
            return AssignArticleLocation(locationId, articleDepotId, quantity, userId, dbConnection, true, sourceLocationId);
        }

        /// <summary>
        /// All repositories below are built on the connection passed in, so their statements run on
        /// the same connection as the caller's transaction.
        /// </summary>
        private decimal AssignArticleLocation(int locationId, int articleDepotId, decimal quantity, int userId, PgSqlConnection dbConnection, bool skipLocationQuantityLimitCheck, int? sourceLocationId = null)
        {
            var articleLocationRepo = new ArticleLocationsRepository(dbConnection);
            var depotLocationRepository = new DepotLocationRepository(dbConnection);
            var articleDepotRepository = new ArticleDepotRepository(dbConnection);
            // The same AvailableStocksRepository instance is passed to the factory twice, as its
            // second and fifth arguments.
            var commissionStocksRepository = new AvailableStocksRepository(dbConnection);
            // Permission checks made by the created object are evaluated for userId, not for any
            // session user.
            var permissionCheckerFactory = new PermissionCheckerFactory(new SimpleCurrentUserProvider(userId), dbConnection);

            // The skip flag is given to the factory here, so the limit rule is fixed when the
            // object is created and not per call.
            var articleDepotLocation = new ArticleLocationFactory(articleLocationRepo, commissionStocksRepository, permissionCheckerFactory, articleDepotRepository, commissionStocksRepository)
                .Create(articleDepotId, skipLocationQuantityLimitCheck);

            // The destination is loaded by id first; the returned decimal comes straight from
            // AssignLocation.
            var destinationLocation = depotLocationRepository.Query(locationId);
            return articleDepotLocation.AssignLocation(destinationLocation, quantity, userId, sourceLocationId);
        }

        /// <summary>
        /// Returns the locations recorded for one article-depot entry. The array is built before
        /// the connection is disposed.
        /// </summary>
        public ArticleDepotLocationDto[] QueryArticleDepotLocations(int articleDepotId)
        {
            using (var dbConnection = GetConnectionPostG())
            {
                var queryArticleLocationQuery = new ArticleLocationsRepository(dbConnection);
                return queryArticleLocationQuery.Query(articleDepotId);
            }
        }

        /// <summary>
        /// Zwraca id lokaliacji na podstawie kodu kreskowego
        /// </summary>
        /// <param name="kodKreskowyLokalizacji"></param>
        /// <param name="nrMagazynu"></param>
        public int ZwrocLokalizacjaIdNaPodstawieKodu(string kodKreskowyLokalizacji, int nrMagazynu)
        {
            using (var dbConnection = GetConnectionPostG())
            {
                // Looks a location up by its barcode within one warehouse number; both values are
                // bound as parameters.
                using (var command = new PgSqlCommand("select lokalizacja_id from s_lokalizacja where kod_kreskowy = :kodKreskowy and nr_magazynu = :nrMagazynu ", dbConnection))
                {
                    command.Parameters.Add("kodKreskowy", kodKreskowyLokalizacji);
                    command.Parameters.Add("nrMagazynu", nrMagazynu);

                    using (var dr = command.ExecuteReader())
                    {
                        // Returns -1 when no location matches. When several rows match, only the
                        // first row read is used.
                        if (!dr.Read()) return -1;
                        return dr.GetInt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Zwraca lokalizacje dla danego magazynu
        /// </summary>
        /// <param name="magId"></param>
        public ClLokalizacja[] ZwrocLokalizacjeArtykuluTerminal(int magId)
        {
            // Lists every location linked to magId, with the stock held there taken from
            // mag_lokalizacja.
            List<ClLokalizacja> lokalizacje = new List<ClLokalizacja>();
            using (var dbConnection = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(@"select 
				    ml.lokalizacja_id, ml.stan_calkowity, sl.nazwa, sl.opis, sl.kolejnosc, sl.lada, ml.domyslna, sl.komis				
				from 
					mag_lokalizacja ml join s_lokalizacja sl on 
						sl.lokalizacja_id = ml.lokalizacja_id
				where ml.mag_id = :magId", dbConnection))
                {
                    cmd.Parameters.Add(":magId", magId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Each flag column becomes true only for the exact string "T"; any
                            // other value, such as "N", gives false.
                            lokalizacje.Add(new ClLokalizacja()
                            {
                                LokalizacjaId = dr.GetInt(0),
                                StanCalkowity = dr.GetDecimal(1),
                                Nazwa = dr.GetString(2),
                                Opis = dr.GetString(3),
                                Kolejnosc = dr.GetInt(4),
                                Lada = dr.GetString(5) == "T" ? true : false,
                                Domyslna = dr.GetString(6) == "T" ? true : false,
                                Komis = dr.GetString(7)== "T" ? true : false
                            });
                        }
                    }
                }
            }
            return lokalizacje.ToArray();
        }

        /// <summary>
        /// Convenience overload that opens its own connection and disposes it after the shared
        /// overload returns.
        /// </summary>
        public ClLokalizacja ZwrocDaneLokalizacjiArtykuluTerminal(int magId, int lokalizacjaId)
        {
            using (var dbConnection = GetConnectionPostG())
            {
                return ZwrocDaneLokalizacjiArtykuluTerminal(dbConnection, magId, lokalizacjaId);
            }
        }

        /// <summary>
        /// The caller owns polaczenie, and it is not disposed here. Returns null when the location
        /// is not linked to magId.
        /// </summary>
        public ClLokalizacja ZwrocDaneLokalizacjiArtykuluTerminal(PgSqlConnection polaczenie, int magId, int lokalizacjaId)
        {
                using (var cmd = new PgSqlCommand(@"select 
				    ml.lokalizacja_id, ml.stan_calkowity, sl.nazwa, sl.opis, sl.kolejnosc, sl.lada, ml.domyslna, sl.komis				
				from 
					mag_lokalizacja ml join s_lokalizacja sl on 
						sl.lokalizacja_id = ml.lokalizacja_id
				where ml.mag_id = :magId and sl.lokalizacja_id = :lokalizacjaId", polaczenie))
                {
                    cmd.Parameters.Add(":magId", magId);
                    cmd.Parameters.Add(":lokalizacjaId", lokalizacjaId);
                    using (var dr = cmd.ExecuteReader())
                    {
                       // Only the first row is mapped; the mapping rules match the list version
                       // above.
                       if(!dr.Read()) return null;
                            
                                return new ClLokalizacja()
                                {
                                    LokalizacjaId = dr.GetInt(0),
                                    StanCalkowity = dr.GetDecimal(1),
                                    Nazwa = dr.GetString(2),
                                    Opis = dr.GetString(3),
                                    Kolejnosc = dr.GetInt(4),
                                    Lada = dr.GetString(5) == "T" ? true : false,
                                    Domyslna = dr.GetString(6) == "T" ? true : false,
                                    Komis = dr.GetString(7) == "T" ? true : false
                                };
                            
                        
                    }
                }
           
        }

        /// <summary>
        /// Opens and disposes its own connection around the shared overload.
        /// </summary>
        public ClLokalizacja ZwrocLokalizacjeDocelowaArtykuluTerminal(int magId, ClLokalizacja lokalizacjaZrodlowa)
        {
            using (var dbConnection = GetConnectionPostG())
            {
                return ZwrocLokalizacjeDocelowaArtykuluTerminal(dbConnection, magId, lokalizacjaZrodlowa);
            }
        }

        /// <summary>
        /// Chooses one destination location in magId for goods leaving lokalizacjaZrodlowa. Only
        /// locations whose komis_temp and zwroty columns equal "N" are candidates. StanCalkowity
        /// and Kolejnosc are not read, so they keep their default values.
        /// </summary>
        public ClLokalizacja ZwrocLokalizacjeDocelowaArtykuluTerminal(PgSqlConnection polaczenie, int magId, ClLokalizacja lokalizacjaZrodlowa)
        {
            List<ClLokalizacja> lokalizacje = new List<ClLokalizacja>();
            using (var cmd = new PgSqlCommand(@"select  sl.lokalizacja_id, sl.nazwa ,sl.opis, sl.lada , ml.domyslna, sl.komis , sl.komis_temp , sl.zwroty  
                                                    from mbiz.mag_lokalizacja ml 
                                                    join mbiz.s_lokalizacja sl on ml.lokalizacja_id = sl.lokalizacja_id
                                                        and ml.mag_id = :magId
                                                        and sl.komis_temp = :komis_temp
                                                        and sl.zwroty = :zwroty", polaczenie))
            {
                cmd.Parameters.Add(":magId", magId);
                // Both filter values are bound as "N", so locations flagged as temporary
                // consignment or as returns are left out in SQL before any filtering in memory.
                cmd.Parameters.Add(":komis_temp", "N");
                cmd.Parameters.Add(":zwroty", "N");
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {

                        lokalizacje.Add(new ClLokalizacja()
                        {
                            LokalizacjaId = dr.GetInt(0),
                            Nazwa = dr.GetString(1),
                            Opis = dr.GetString(2),
                            Lada = dr.GetString(3) == "T" ? true : false,
                            Domyslna = dr.GetString(4) == "T" ? true : false,
                            Komis = dr.GetString(5) == "T" ? true : false,
                            KomisTemp = dr.GetString(6) == "T" ? true : false
                        });
                    }
                }
            }
            // A consignment source only allows consignment destinations. Otherwise non-consignment
            // ones are kept and default ones preferred. Example: source Komis=false with
            // candidates A(Komis=false, Domyslna=false), B(Komis=false, Domyslna=true) and
            // C(Komis=true) narrows to A and B, then to B, so B is returned.
            if (lokalizacjaZrodlowa.Komis == true)
                lokalizacje = lokalizacje.Where(x => x.Komis == true).ToList();
            else
            {
                lokalizacje = lokalizacje.Where(x => x.Komis == false).ToList();
                // If no non-consignment location is marked default, the whole non-consignment list
                // is kept and its first row wins. The query has no ORDER BY, so that row is
                // whichever the database returns first.
                if (lokalizacje.Any())
                {
                    var domyslne = lokalizacje.Where(x => x.Domyslna == true);
                    if (domyslne.Any())
                    {
                        lokalizacje = domyslne.ToList();
                    }

                }
            }
            // Returns null rather than throwing when no candidate is left.
            if (!lokalizacje.Any())
                return null;
            return lokalizacje[0];
        }

        /// <summary>
        /// Zwraca lokalizacje w,ktorych dany artykul nie wystepuje
        /// </summary>
        public ClLokalizacja[] ZwrocLokalizacjeBezTegoTowaru(int magId)
        {
            // Lists the locations of the warehouse number behind magId that are not yet linked to
            // magId, so the terminal can offer places that hold none of this stock.
            List<ClLokalizacja> lokalizacje = new List<ClLokalizacja>();
            using (var dbConnection = GetConnectionPostG())
            {
                // If magId does not exist, the subquery yields NULL and the equality matches
                // nothing, giving an empty array.
                using (var cmd = new PgSqlCommand(@"select 
				lokalizacja_id, nazwa, kolejnosc, lada, opis 
			from 
				s_lokalizacja sl 
			where 
				nr_magazynu = (select nr_magazynu from magazyn where mag_id = :magId) and
				lokalizacja_id not in (select lokalizacja_id from mag_lokalizacja where mag_id = :magId)", dbConnection))
                {
                    // One bound parameter feeds both uses of :magId in the query.
                    cmd.Parameters.Add("magId", magId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lokalizacje.Add(new ClLokalizacja()
                            {
                                LokalizacjaId = dr.GetInt(0),
                                Nazwa = dr.GetString(1),
                                Kolejnosc = dr.GetInt(2),
                                Domyslna = false,
                                Lada = dr.GetString(3) == "T" ? true : false,
                                StanCalkowity = 0,
                                Opis = dr.GetString(4),
                                Komis = false
                            });
                        }
                    }
                }
            }
            return lokalizacje.ToArray();
        }

        /// <summary>
        /// Zwarca dokumenty WZ do zebrania
        /// </summary>
        /// <param name="filiaId"></param>
        /// <param name="nrMagazynu"></param>
        public ClDokumentyWzNaglowek[] ZwrocDokumentyWzDdoZebrania(int filiaId, int nrMagazynu, int uzytId, int filtr)
        {
            // Template with a {0} slot for the extra filter. It selects document headers that
            // still have lines of type W or V with unscanned quantity, line status 'O' and marker
            // bit 2048 clear, in documents not in status 'S'. A document is shown when the lock
            // row belongs to uzytId or is not marked serviced, and when nobody else holds it for
            // editing. Priority order puts null kolejnosc first.
            string sql = @"select 
					distinct d.dokmag_id, d.numer, sp.kolejnosc, k.skrot, k.trasa_kod,wzb.uzyt_id, wzb.obsluzono
				from 
					mbiz.dokument_mag d join mbiz.pozycja p on 
						p.dokmag_id = d.dokmag_id and 
						rodzaj in ('W', 'V') and 
						d.status <> 'S' and 
						filia_id = :filiaId and 
						p.ilosc - p.ilosc_zeskanowana > 0 
						and p.status = 'O' and 
						d.nr_magazynu = :nrMagazynu and 
						p.znacznik & " + 2048 + @" = 0
					join mbiz.artykul a on 
						a.art_id = p.art_id and 
						a.rodzaj in	('T', 'R') 			
				left outer join mbiz.wydanie_wz_blokada wzb on wzb.dokmag_id = d.dokmag_id
				LEFT OUTER join mbiz.s_priorytet_wz sp on 
						sp.priorytet_id = d.priorytet_id 
				LEFT outer JOIN mbiz.kontrahent k on k.kontr_id = d.kontr_id
							where 
							(wzb.uzyt_id = :uzytId or coalesce(wzb.obsluzono,'N') != 'T') and  
					--d.dokmag_id not in (select dokmag_id from mbiz.wydanie_wz_blokada where uzyt_id <> :uzytId or obsluzono = 'T') and 
					(d.edycja_id is null or d.edycja_id = :uzytId)					
					{0}
				order by 
					sp.kolejnosc nulls first";

            List<ClDokumentyWzNaglowek> wz = new List<ClDokumentyWzNaglowek>();
            using (var connection = GetConnectionPostG())
            {
                string filterSql = "";
                // filtr 0 adds nothing. filtr 1 keeps documents with bit 512 clear and a non-empty
                // trasa_odbior. Any other value keeps only documents with bit 512 set.
                switch (filtr)
                {
                    case 0:
                        break;
                    case 1:
                        filterSql = " and d.znacznik_mag & 512<>512 and d.trasa_odbior <> ''  ";
                        break;
                    default:
                        filterSql = " and d.znacznik_mag & 512=512 ";
                        break;

                }
                // The SQL passes through string.Format, so any literal brace added to the template
                // must be doubled. Only fixed filter text is inserted; user values stay bound
                // parameters.
                using (var command = new PgSqlCommand(string.Format(sql,filterSql), connection))
                {
                    command.Parameters.Add("filiaId", filiaId);
                    command.Parameters.Add("uzytId", uzytId);
                    command.Parameters.Add("nrMagazynu", nrMagazynu);

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The columns selected but not read here still take part in DISTINCT,
                            // so rows that differ only in them are returned separately.
                            int dokmagId = dr.GetInt(0);
                            string numer = dr.GetString(1);
                            // A missing contractor short name becomes "Brak". A route that is null
                            // or only whitespace also becomes "Brak".
                            string skrot = dr.IsDBNull(3) ? "Brak" : dr.GetString(3);
                            string trasa = (dr.IsDBNull(4) || String.IsNullOrWhiteSpace(dr.GetString(4))) ? "Brak" : dr.GetString(4);

                            wz.Add(new ClDokumentyWzNaglowek()
                            {
                                DokmagId = dokmagId,
                                Numer = numer,
                                Skrot = skrot,
                                Trasa = trasa
                            });
                        }
                    }
                }
            }
            return wz.ToArray();
        }

        /// <summary>
        /// Pobiera pozycje w doukmencie WZ
        /// </summary>
        /// <param name="dokmagId"></param>
        public ClDokumentWzPozycja[] ZwrocPozycjeWzDDoZebrania(int dokmagId, int lokalizacjaId, bool komis)
        {
            // Only the comparison operator is put into the SQL text. With komis true, the source
            // receipt must be of type Son; with false, of any other type.
            string czyKomis = komis ? @"=" : @"<>";
            // Three branches find positions by source: through pozycja_zrodlo, through poz_id_pz,
            // and positions with no source at all. Evaluation runs as (A UNION ALL B) UNION C, and
            // the final UNION removes duplicates from the whole result. The third branch has no
            // document type filter, so it appears whatever komis is. Column aliases match the
            // ClDokumentWzPozycja properties that Dapper fills.
            string query = $@"select
						distinct p.art_id ArtId, a.prefiks Prefiks, a.indeks Indeks, a.Nazwa, p.ilosc IloscNaWz, p.ilosc_zeskanowana IloscZeskanowana, (p.ilosc - p.ilosc_zeskanowana) IloscDoZebrania, m.mag_id MagId, p.poz_id PozId, ml.stan_calkowity StanNaLokalizacji
					from
						dokument_mag dm join pozycja p on
							p.dokmag_id = dm.dokmag_id and
							p.ilosc - p.ilosc_zeskanowana > 0 and dm.dokmag_id = :DokMagId
							and p.znacznik & :Marker = 0
						join artykul a on a.art_id = p.art_id
						join magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
						join pozycja_zrodlo pzr on pzr.poz_id = p.poz_id
						join pozycja pz on pzr.pz_id = pz.poz_id
						join dokument_mag dmpz on pz.dokmag_id = dmpz.dokmag_id
						join mag_lokalizacja ml on ml.mag_id = m.mag_id and ml.lokalizacja_id = :LocationId and ml.stan_calkowity > 0
					where
						a.rodzaj in ('T','R') and p.status <> 'S' and dmpz.rodzaj {czyKomis} :DocumentType
					union all
					select
						p.art_id ArtId, a.prefiks Prefiks, a.indeks Indeks, a.Nazwa, p.ilosc IloscNaWz, p.ilosc_zeskanowana IloscZeskanowana, p.ilosc - p.ilosc_zeskanowana IloscDoZebrania, m.mag_id MagId, p.poz_id PozId, ml.stan_calkowity StanNaLokalizacji
					from
						dokument_mag dm join pozycja p on
							p.dokmag_id = dm.dokmag_id and
							p.ilosc - p.ilosc_zeskanowana > 0 and dm.dokmag_id = :DokMagId
							and p.znacznik & :Marker = 0
						join artykul a on a.art_id = p.art_id
						join magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
						join pozycja pz on pz.poz_id = p.poz_id_pz
						join dokument_mag dmpz on pz.dokmag_id = dmpz.dokmag_id
						join mag_lokalizacja ml on ml.mag_id = m.mag_id and ml.lokalizacja_id = :LocationId and ml.stan_calkowity > 0
					where
						a.rodzaj in ('T','R') and p.doksp_id is null and p.status <> 'S' and dmpz.rodzaj {czyKomis} :DocumentType
					UNION
					select
						p.art_id ArtId, a.prefiks Prefiks, a.indeks Indeks, a.Nazwa, p.ilosc IloscNaWz, p.ilosc_zeskanowana IloscZeskanowana, (p.ilosc - p.ilosc_zeskanowana) IloscDoZebrania, m.mag_id MagId, p.poz_id PozId,  ml.stan_calkowity StanNaLokalizacji
					from
						dokument_mag dm join pozycja p on
							p.dokmag_id = dm.dokmag_id and
							p.ilosc - p.ilosc_zeskanowana > 0 and dm.dokmag_id = :DokMagId
							and p.znacznik & :Marker = 0
						join artykul a on a.art_id = p.art_id
						join magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
						join mag_lokalizacja ml on ml.mag_id = m.mag_id and ml.lokalizacja_id = :LocationId
					where
						p.poz_id_pz is null and a.rodzaj in ('T','R')  and p.status <> 'S' and ml.stan_calkowity > 0 and NOT EXISTS( SELECT 1 from pozycja_zrodlo where poz_id = p.poz_id)";

            using (var connection = GetConnectionPostG())
            {
                try
                {
                    // Marker 2048 is the same line bit that the header query excludes, so these
                    // lists stay consistent with ZwrocDokumentyWzDdoZebrania.
                    return connection.Query<ClDokumentWzPozycja>(query,
    new
    {
        DokMagId = dokmagId,
        LocationId = lokalizacjaId,
        Marker = 2048,
        DocumentType = DocumentType.Son.ToDbString()
    }).ToArray();
                }
                catch (Exception e)
                {
                    // Unlike ZwrocPozycjeWzDoZebrania, a failure here is logged and turned into a
                    // null result, so callers must check for null.
                    var logger = new SVLog();
                    logger.ZapiszBlad("ZwrocPozycjeWzDDoZebrania", $"{nameof(dokmagId)} = {dokmagId}",e);
                    return null;

                }
            }
        }

        /// <summary>
        /// Hands the lookup of collectable entries for one document and location to
        /// DepotReleaseRepository, which receives this instance. The user provider is created
        /// without a user id.
        /// </summary>
        public ClDokumentWzPozycja[] ZwrocPozycjeWzDoZebrania(int dokmagId, int lokalizacjaId)
        {
            try
            {
                using (var dbConnection = GetConnectionPostG())
                {
                    var currentUserProvider = new SimpleCurrentUserProvider();
                    var articleDepotRepo = new DepotReleaseRepository(dbConnection, currentUserProvider, this);
                    return articleDepotRepo.QueryAvailableEntriesForDocumentAndLocation(dokmagId, lokalizacjaId);
                }
            }
            catch (Exception e)
            {
                // Logs with both ids and rethrows, so the terminal receives the error.
                var logger = new SVLog();
                logger.ZapiszBlad(nameof(ZwrocPozycjeWzDoZebrania), $"DocumentId = {dokmagId}, LokalizacjaId = {lokalizacjaId}", e);
                throw;

            }
        }

        /// <summary>
        /// Metoda blokuje dokument WZ, WM
        /// </summary>
        /// <param name="dokmagId"></param>
        public string ZablokujDokumentDoEdycji(int dokmagId, string rodzaj, int uzytId)
        {
            // Delegates to a new SVDokument and returns its string result unchanged.
            return new SVDokument().ZablokujDokumentDoEdycji(dokmagId, rodzaj, uzytId);
        }

        public void ZwolnijDokumentDoEdycji(int dok_id, string rodzaj, int uzyt_id)
        {
            var _d = new SVDokument();
            // The third argument is passed as a literal false; the other arguments are forwarded
            // as given.
            _d.ZwolnijDokumentDoEdycji(dok_id, rodzaj, false, uzyt_id);
        }
    }
}
