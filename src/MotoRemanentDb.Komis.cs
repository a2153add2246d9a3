/*
 * Keeps the state of a commission stock-taking in PostgreSQL and answers questions about it. Three
 * kinds of data are involved: the remanent_komis_uzyt_blokada table records which user holds a
 * location and whether it is finished, remanent_komis holds counted quantities, and
 * remanent_snapshot holds snapshot rows. Public methods open their own connection through
 * GetConnectionPostG. Private helpers run on the connection the caller passes in, so they share
 * whatever transaction is open on it. The lock rows written by ZablokujLokalizacje and updated by
 * OznaczLokalizacjeZeskanowana are also what the status, listing and "was scanned" queries read,
 * so deleting them clears all of those views.
 */
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Models.Inventory;
using ProfiBiznesRynkowy.Sprzedaz;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Sprzedaz;

namespace SelroTro.MotoDB
{
    partial class SVRemanentRynek
    {
        /// <summary>
        /// Tryb zapisu skanu na remanent komisu
        /// </summary>
        public enum WynikSkanowaniaKomisu
        {
            /// <summary>
            /// The integer value of each outcome is set explicitly, so code that stores or compares
            /// the number keeps the same meaning if members are reordered.
            /// </summary>
            eSukces = 0,
            eTowarNieZKomisu = 1,
            eBladZapisu = 2,
            eIloscZKomisuNiewystarczajaca = 3
        }

        /// <summary>
        /// Wynik dla tworzenia migawki na potrzeby PdK
        /// </summary>
        public enum EWynikTworzeniaMigawkiKomisu
        {
            /// <summary>
            /// Values are explicit and not contiguous in meaning; value 5 was added after the
            /// failure value 4, so nothing may assume the last member is the error case.
            /// </summary>
            eStworzono = 0,
            eSaRezerwacje = 1,	
            eLokalizacjaLiczona = 2,
            eSaWzNiezeskanowane = 3,
            eBlad = 4,
            eLokalizacjaPoliczona = 5
        }

        /// <summary>
        /// Oznacza na liscie skanu lokalizacje ze jest zeskanowana
        /// </summary>
        private void OznaczLokalizacjeZeskanowana(PgSqlConnection polacznenie, int lokalizacjaId)
        {
            // Sets the finished flag on every lock row of the location, in any depot, using the
            // caller's connection so it commits or rolls back with the caller's work;
            // ZablokujLokalizacje reads this flag back as zakonczono, and the status query returns
            // it as Status.
            string sql = "update remanent_komis_uzyt_blokada set zakonczono = 'T' where lokalizacja_id = :lokId";


            using (PgSqlCommand cmd = new PgSqlCommand(sql, polacznenie))
            {
                cmd.Parameters.Add("lokId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the location's lock rows on a fresh connection, after which
        /// SprawdzCzyLokalizacjaBylaSkanowana returns false and the location shows no user and no
        /// status in GetWarehouseCommissionLocalisationsStatuses.
        /// </summary>
        public void UsunSkanLokalizacji(int lokalizacjaId)
        {
            using (PgSqlConnection polacznenie = GetConnectionPostG())
            {
                string sql = "delete from remanent_komis_uzyt_blokada where lokalizacja_id = :lokId";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polacznenie))
                {
                    cmd.Parameters.Add("lokId", lokalizacjaId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sprawdza czy lokalizacja była wcześniej skanowana w ramach trwającego remanentu
        /// </summary>
        public bool SprawdzCzyLokalizacjaBylaSkanowana(int lokalizacjaId)
        {
            bool by = false;

            using (PgSqlConnection polacznenie = GetConnectionPostG())
            {
                // Any row for the location counts, whether finished or not and in any depot.
                // ExecuteScalar gives null only when there is no row, so even a NULL first column
                // still yields true.
                string sql = "select * from remanent_komis_uzyt_blokada where lokalizacja_id = :lokId";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polacznenie))
                {
                    cmd.Parameters.Add("lokId", lokalizacjaId);
                    by = cmd.ExecuteScalar() != null;
                }
            }

            return by;
        }

        /// <summary>
        /// Deletes lock rows for all depots and locations at once, on the caller's connection,
        /// which resets every location to the not-started state.
        /// </summary>
        internal void UsunBlokadyRemanentuKomisowego(PgSqlConnection polaczenie)
        {
            string sql = "DELETE FROM remanent_komis_uzyt_blokada";
            using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Zwalnia blokady pozycji przyjęć komisowych (i ich pozycji powiązanych) z danej lokalizacji komisowej w danym magazynie,
        /// które mają jeszcze ilość na stanie
        /// </summary>
        private void OdblokujPozycjeKomisuDoSprzedazy(PgSqlConnection dbConnection, int articleDepotLocationId, int depotId, int userId)
        {            
            // The repository acts with the identity of userId and uses the caller's connection;
            // the same repository object is passed as both constructor arguments of the release
            // service.
            Sprzedaz.GoodReceiptEntryLocks.GoodReceiptEntryLocksRepository stockReservationRepo = new Sprzedaz.GoodReceiptEntryLocks.GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId),  dbConnection);
            ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services.LockReleaseService stockReservationService = new ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services.LockReleaseService(stockReservationRepo, stockReservationRepo);

            // Collects entry ids for goods-receipt documents of kind '(' in the depot that still
            // have stock and whose article is placed at the given commission location (komis =
            // 'T'). The second branch adds the entries referenced by reg_id. UNION removes
            // duplicates, so each id is released once even when it appears in both branches.
            string query = @"
				select
			p.poz_id
				from
			dokument_mag d join pozycja p on d.dokmag_id = p.dokmag_id and d.rodzaj = '(' and d.nr_magazynu = :depotId and p.ilosc_na_stanie > 0
			join artykul a on p.art_id = a.art_id
			join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu
			join mag_lokalizacja ml on ml.mag_id = m.mag_id
			join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T'
			where
			ml.lokalizacja_id = :articleDepotLocationId
				union
			select
			p.reg_id
				from
			dokument_mag d join pozycja p on d.dokmag_id = p.dokmag_id and d.rodzaj = '(' and d.nr_magazynu = :depotId and p.ilosc_na_stanie > 0
			join artykul a on p.art_id = a.art_id
			join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu
			join mag_lokalizacja ml on ml.mag_id = m.mag_id
			join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T'
			where
			ml.lokalizacja_id = :articleDepotLocationId and p.reg_id is not null				
			";

            var articlesToReleaseLocksFor = dbConnection.Query<int>(query, new { articleDepotLocationId, depotId }).ToList();
            foreach (var item in articlesToReleaseLocksFor)
            {
                // Each id is released separately with the same pair of event types; an empty
                // result releases nothing.
                stockReservationService.ReleaseLock(item, GoodReceiptEntryLockEventType.SalesDocument, GoodReceiptEntryLockEventType.SalesDocumentCanceled);
            }
        }

        /// <summary>
        /// Zmniejsza stan rezerwacji w magazynie o ilość stwierdzoną na remanencie komisowym dla danej lokalizacji
        /// </summary>
        private void OdblokujIloscNaStanieRezerwacji(PgSqlConnection polaczenie, int lokalizacjaId, int nrMagazynu)
        {
            // Subtracts the counted quantity from the reservation stock of each matching magazyn
            // row. The first branch uses the mag_id stored in remanent_komis. The second maps
            // artreg_id to the magazyn row of that article in the same depot. Example:
            // stan_rezerwacji 10 and stan_stwierdzony 4 gives 6. UNION drops identical (mag_id,
            // quantity) pairs, so one pair is not subtracted twice.
            string sql = @"update 
					magazyn m   
				set 
					stan_rezerwacji = m.stan_rezerwacji - stan.stan_stwierdzony
				from 
					(select 
						mag_id, stan_stwierdzony 
					 from 	
 						remanent_komis  
 					 where  
						nr_magazynu = :nrMagazynu and lokalizacja_id = :lokalizacjaId					
					 UNION
					 select 
						m.mag_id, rk.stan_stwierdzony
					 from 	
 						remanent_komis rk join magazyn m on rk.artreg_id = m.art_id and rk.nr_magazynu = m.nr_magazynu and m.nr_magazynu = :nrMagazynu  and rk.lokalizacja_id = :lokalizacjaId
					) stan
				where 
					m.mag_id = stan.mag_id";

            using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
            {
                cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }
     

        /// <summary>
        /// Zapisuje blokade że dana lokalizacja jest aktualnie sprawdzana na komisie przez dany identyfikator użytkownika. Zakłada się że tworzona rekordu w tabeli blokad jest tworzony
        /// w transakcj na skanowania lokalizacji
        /// </summary>
        /// <returns>Jeżeli jest to null blokada się udała a jak nie to zwracana jest kto jest zablokowany</returns>
        private string ZablokujLokalizacje(PgSqlConnection polaczenie, int nrMagazynu, int lokalizacjaId, int uzytId, out int uzytIdLicz, out bool zakonczono)
        {
            // The out values start as the caller's own id and "not finished", which is what the
            // caller sees when the lock is obtained and null is returned.
            uzytIdLicz = uzytId;
            zakonczono = false;

            bool blad_blokady = false;
            Exception bladWstawienia = null;
            bool punktZapisu = false;
            try
            {
                // The savepoint lets a failed insert be undone without aborting the surrounding
                // transaction. If creating it throws, for example when no transaction is open, the
                // method continues without one and skips the rollback below.
                using (PgSqlCommand cmd = new PgSqlCommand("savepoint zablokuj_lokalizacje", polaczenie))
                    cmd.ExecuteNonQuery();
                punktZapisu = true;
            }
            catch (System.Data.Common.DbException)
            {
            }
            try
            {
                // A successful insert claims the location for uzytId in the given depot; any
                // exception from it is kept so it can be raised again if no holder can be found.
                using (PgSqlCommand cmd = new PgSqlCommand(@"insert into remanent_komis_uzyt_blokada(nr_magazynu, lokalizacja_id, uzyt_id) values(:nrMagazynu, :lokalizacjaId, :uzytId)", polaczenie))
                {
                    cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                    cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                    cmd.Parameters.Add("uzytId", uzytId);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                blad_blokady = true;
                bladWstawienia = ex;
                // In PostgreSQL an error leaves the transaction unusable until it is rolled back.
                // Returning to the savepoint is what allows the following select to run on the
                // same connection.
                if (punktZapisu)
                {
                    using (PgSqlCommand cmd = new PgSqlCommand("rollback to savepoint zablokuj_lokalizacje", polaczenie))
                        cmd.ExecuteNonQuery();
                }
            }

            // Null means the caller now holds the location.
            if (!blad_blokady)
                return null;

            // Finds the current holder by location only, not by depot, and joins uzytkownik to get
            // the holder's display name.
            using (PgSqlCommand cmd = new PgSqlCommand(@"select 
				u.uzyt_id , u.nazwisko_imie, zakonczono 
			from 
				remanent_komis_uzyt_blokada kb join uzytkownik u on u.uzyt_id = kb.uzyt_id 
			where 	
				kb.lokalizacja_id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                using (PgSqlDataReader r = cmd.ExecuteReader())
                {
                    // When no lock row exists for the location, the insert failure is raised
                    // again; otherwise GetInt and GetString read the holder's id, name and
                    // finished flag.
                    if (!r.Read())
                        ExceptionDispatchInfo.Capture(bladWstawienia).Throw();
                    uzytIdLicz = r.GetInt(0);
                    zakonczono = r.GetString(2) == "T";
                    return r.GetString(1);
                }
            }
        }

        /// <summary>
        /// Sprawdza czy w ramach migawki remanentu komisowego jest uruchomiony remanentu komisowy na wskazanym magazynie. Bo w ramach zapisywania danych dzięki blokadzie a po co zapisywać jak nikt inny ich nie będzie mógł sprawdzić
        /// </summary>
        public bool? SprawdzCzyRemanentKomisu(int nrMagazynu)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // True as soon as any lock row exists for the depot, started or finished. Only
                // true or false is ever returned, never null.
                string sql = "select 1 from remanent_komis_uzyt_blokada where nr_magazynu = :nrMag";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
                {
                    cmd.Parameters.Add("nrMag", nrMagazynu);

                    var obj = cmd.ExecuteScalar();
                    return obj != null;
                }
            }
        }

        /// <summary>
        /// Sprawdza czy podany magazyn jest magazynem komisowym
        /// </summary>
        public Boolean SprawdzCzyMagazynKomisowy(int nrMagazyn)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The commission flag is read from the branch (s_filia) that owns the depot, not
                // from the depot itself; only the value "T" counts as a commission depot.
                string sql = "select komis from s_filia sf join s_magazyn sm on sf.filia_id = sm.filia_id where nr_magazynu = :nrMagazynu";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
                {
                    cmd.Parameters.Add("nrMagazynu", nrMagazyn);

                    var obj = cmd.ExecuteScalar();
                    return obj.ToString() == "T";
                }
            }
        }

        /// <summary>
        /// Zwraca ilość zeskanowaną remanentu komisowego per dany artykuł w lokalizacji
        /// </summary>
        public decimal ZwrocIloscJuzZeskanowanaRemanentKomis(int lokalizacjaId, int artId)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Filters by article and location only, across depots; if several rows match,
                // ExecuteScalar returns the first one.
                string sql = @"SELECT 
				  stan_stwierdzony
				FROM 
					remanent_komis 
				where 
					art_id = :artId and 
					lokalizacja_id = :lokalizacjaId
				 ";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
                {
                    cmd.Parameters.AddWithValue("artId", artId);
                    cmd.Parameters.AddWithValue("lokalizacjaId", lokalizacjaId);

                    object wynik = cmd.ExecuteScalar();

                    // A row with NULL stan_stwierdzony gives DBNull and returns 0. No row at all
                    // gives null, which Convert.ToDecimal also turns into 0, so both cases read as
                    // nothing scanned.
                    if (wynik == DBNull.Value)
                        return 0;

                    return Convert.ToDecimal(wynik);
                }
            }
        }

        /// <summary>
        /// Zwraca fakt czy w ramach migawki remanentu komisowego jest uruchomiony remanent komisowy
        /// </summary>
        public bool SprawdzCzyJestOtwartaMigawka(int nrMagazynu)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Only a snapshot row marked ostatni = 'T' for the depot counts as open.
                string sql = "SELECT 1 from remanent_snapshot where nr_magazynu = :nrMagazynu and ostatni = 'T'";

                using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
                {
                    cmd.Parameters.Add("nrMagazynu", nrMagazynu);

                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// Wylicza od nowa komis dla pozycji
        /// </summary>
        public bool LiczOdNowaKomisArt(int magId, int nr_magazynu, int uzyt_id, int lokalizacjaId)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // All four steps run inside one transaction, so a failure in any of them undoes
                // the others.
                PgSqlTransaction transakcja = polaczenie.BeginTransaction();

                try
                {
                    int artId;
                    // This call must come first because it supplies artId, which the scan-saving
                    // step needs.
                    SprawdzIleTowaruzKomisu(polaczenie, magId, lokalizacjaId, out artId);
                    ZerujMigawkeArtRemanentuKomisowego(polaczenie, magId, lokalizacjaId);
                    // Records a scan of quantity 0 for the article after its snapshot entry has
                    // been cleared, and before the location stock is reset.
                    ZapiszSkanRemanentuKomisu(polaczenie, artId, uzyt_id, 0);
                    ZerujStanLokalizacjiKomisowej(polaczenie, magId, lokalizacjaId);

                    transakcja.Commit();
                    
                    return true;
                }
                catch (Exception ex)
                {
                    // After rollback the error is logged with mag_id, uzyt_id and nr_magazynu, and
                    // false is returned instead of the exception.
                    transakcja.Rollback();

                    SVLog log = new SVLog();
                    log.ZapiszBlad("LiczOdNowaKomisArt", "mag_id=" + magId.ToString() + ", uzyt_id=" + uzyt_id.ToString() + ", nr_magazynu=" + nr_magazynu.ToString(), ex);

                    return false;
                }
            }
        }

        /// <summary>
        /// Zwraca wartość mówiącą się czy artykuł o podanym id został zakupiony jako komisowy. Wykorzystuje w tym celu dziennik mag do odczytu stanów na danym magazynie
        /// jak należy mieć na względzie aby przy wywołaniach tej funkcji zakłada się że mamy podany nr magazynu komisowego.
        /// </summary>
        public bool SprawdzCzyArtykulKomisowy(int artId, int nrMagazynu)
        {
            SVArtykul sa = new SVArtykul();

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The article counts as a commission item only when the value read for this depot
                // is greater than zero; zero or a negative value gives false.
                var test = sa.OdczytajStanPzW(nrMagazynu, artId, polaczenie);
                return test > 0;
            }
        }

        public List<CommissionInventoryItem> GetCommissionInventoryItems(int nrMagazynu)
        {            
            // The inner join to the lock table limits the list to locations that some user has
            // claimed, and the depot filter applies to the lock row. Date is the earliest scan
            // time per count row and is null when nothing was scanned. The aliases match
            // CommissionInventoryItem property names so that Dapper can map them.
            string query = @"select sl.nazwa as LocalisationName, 
								a.prefiks as Prefix, 
								a.indeks as Index,
								a.nazwa as ArticleName, 
								rk.stan_calkowity as TotalInventory, 
								rk.stan_stwierdzony as ConfirmedInventory, 
								u.nazwisko_imie as UserName,
								Date
							from remanent_komis rk 
								join artykul a on rk.art_id = a.art_id
								join s_lokalizacja sl on sl.lokalizacja_id = rk.lokalizacja_id
								join remanent_komis_uzyt_blokada rkub on rkub.lokalizacja_id = rk.lokalizacja_id
								join uzytkownik u on u.uzyt_id = rkub.uzyt_id
								left join ( 
										select 
											rks.rk_id, 
											MIN(rks.data) as Date 
										from 
											remanent_komis_skan rks 
											group by rk_id
									) skan on rk.rk_id = skan.rk_id
							where rkub.nr_magazynu = :nrMagazynu";

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                return polaczenie.Query<CommissionInventoryItem>(query, new { nrMagazynu }).ToList();
            }
        }

        /// <summary>
        /// Metoda zwraca statusy wszystkich lokalizacji w danym magazynie w kontekscie remanentu komisowego.
        /// Dzieki zastosowaniu right join wszystkie lokalizacje z komisu są zwracane nawet te nie rozpoczęte (nie ma rekordów w tabeli blokad)
        /// Jeżeli nie zwrócono żadnej lokalizacji to znaczy, ze ta lokalizacja w danym magazynie jest zablokowana.
        /// </summary>
        /// <param name="warehouseId">ID magazynu</param>

        public InventoryLocalisationStatus[] GetWarehouseCommissionLocalisationsStatuses(int warehouseId)
        {
            // The right join keeps every commission location of the warehouse, including ones with
            // no lock row; for those, Status and UserId come back null. A finished location has
            // Status "T".
            string query = @"SELECT lok.lokalizacja_id as LocalisationId
                                    , mag.nr_magazynu as WarehouseId
                                    , lok.nazwa as LocalisationName
                                    , mag.nazwa as WarehouseName
                                    , reg.zakonczono as Status
                                    , reg.uzyt_id as UserId
                            FROM 
                                    s_magazyn as mag,
                                    remanent_komis_uzyt_blokada as reg
                                    RIGHT JOIN s_lokalizacja lok ON lok.lokalizacja_id = reg.lokalizacja_id
                            WHERE 
                                    lok.nr_magazynu = mag.nr_magazynu 
                                    AND mag.nr_magazynu = :warehouseId
                                    AND lok.komis = 'T'";
            try
            {
                using (PgSqlConnection polaczenie = new SVDBManager().GetConnectionPostG())
                {
                    return polaczenie.Query<InventoryLocalisationStatus>(query, new { warehouseId }).ToArray();
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("GetWarehouseCommissionLocalisationsStatuses", "Metoda zwracająca statusy lokalizacji komisowych w danym magazynie w kontekscie remanentu komisowego", ex);
                // Any failure is logged and turned into an empty array, so callers cannot tell an
                // error from a warehouse with no commission locations.
                return new InventoryLocalisationStatus[0];
            }
        }

        /// <summary>
        /// Holds only a select list with fixed aliases; stan_rezerwacji is always the constant 0. A
        /// FROM clause has to be appended for the statement to run.
        /// </summary>
        private string selectSnapshot = @"select 
													art_id,
													strefa_rem,
													prefiks_rem,
													indeks_rem,
													nazwa_rem,
													stan_calkowity as stan_c_rs, 													
													stan_wz as stan_wz_rs,
													0 as stan_rezerwacji,
													stan_stwierdzony,
													uwagi,
													login_rem,
													data_zmiany,
													data_wpisu,
													rs_id,
													mig_id,
													roznica,
													czy_roznica,
													edycja_id,
													regal_rem,
													prefiks_indeks_rem,
													zerowanie ";
        #region Inner Classes

        /// <summary>
        /// Pairs an entry id with the quantity to lock for it; both are plain settable properties
        /// with no checks.
        /// </summary>
        public class StockTakingQuantityToLock
        {
            public int EntryId { get; set; }
            public decimal QuantityToLock { get; set; }
        }
        #endregion
    }
}
