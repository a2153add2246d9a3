/*
 * Runs the stock count of consignment locations (s_lokalizacja.komis = 'T') in one warehouse
 * against PostgreSQL, using remanent_komis as the shared snapshot state. Taking a snapshot first
 * checks for reservations and open issue items and takes a location lock. One transaction then
 * copies on-hand quantities into remanent_komis, adds them to stan_rezerwacji, zeroes the location
 * stock and records entry lock events. Each scan adds to the snapshot's stan_stwierdzony, logs a
 * remanent_komis_skan row and adds back to the location stock. Finishing turns each shortfall into
 * a line on a new 'Y' document and deletes the snapshot, so the snapshot must precede scans and
 * finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using System.Data;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using Dapper;
using ProfiBiznesRynkowy.Sprzedaz.Consts;

namespace SelroTro.MotoDB
{
    public partial class SVRemanentRynek : SVDBManager
    {

        /// <summary>
        /// Adds ilosc, which may be negative, to the location total of the magazyn row picked by
        /// article and warehouse number. The subquery must yield at most one mag_id, or PostgreSQL
        /// raises an error. When it yields none, the comparison with NULL matches nothing and no
        /// row changes.
        /// </summary>
        private void AktualizujStanLokalizacji(PgSqlConnection polaczenie, int artId, int nrMagazynu, int lokalizacjaId, decimal ilosc)
        {
            using (var cmd = new PgSqlCommand("update mag_lokalizacja set stan_calkowity = stan_calkowity + :ile where mag_id = (select mag_id from magazyn where art_id= :artId and nr_magazynu = :nrMagazynu) and lokalizacja_id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("artId", artId);
                cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.Parameters.Add("ile", ilosc);             
                cmd.ExecuteNonQuery();
            }

        }
        /// <summary>
        /// The checks run in a fixed order: reservations, then unscanned issue items, then the
        /// location lock. Only when all three pass is a snapshot written. blokada carries the lock
        /// text back to the caller. It is cleared again when the lock belongs to the same user, so
        /// that user just resumes counting.
        /// </summary>
        public EWynikTworzeniaMigawkiKomisu ZapiszMigawkeStanuLokalizacjiKomisowej(int lokalizacjaId, int nrMagazynu, int uzytId, out string blokada)
        {
            blokada = null;
            using (var polaczenie = GetConnectionPostG())
            {

                // sprawdzenie czy są rezerwacje
                if(SprawdzCzySaRezerwacje(polaczenie, lokalizacjaId, nrMagazynu))
                {
                    return EWynikTworzeniaMigawkiKomisu.eSaRezerwacje;
                }

                // sprawdzenie czy nie stworzopno wyadnia które nie zeskanowano
                if(SprawdzCzySaWztkiKomisoweNiewydane(polaczenie, lokalizacjaId, nrMagazynu))
                {
                    return EWynikTworzeniaMigawkiKomisu.eSaWzNiezeskanowane;
                }

                int refUzytId;
                bool czyPoliczona;
                // Non-empty text means the location is already locked, and the two out values
                // describe that existing lock. A finished count (czyPoliczona) wins over the owner
                // comparison.
                blokada = ZablokujLokalizacje(polaczenie, nrMagazynu, lokalizacjaId, uzytId, out refUzytId, out czyPoliczona);
                if(!string.IsNullOrEmpty(blokada))
                {
                    if (czyPoliczona)
                    {
                        return EWynikTworzeniaMigawkiKomisu.eLokalizacjaPoliczona;
                    }
                    // Example: refUzytId 5 and uzytId 5 gives eStworzono without a new snapshot.
                    // The snapshot insert skips articles already in remanent_komis anyway.
                    if (refUzytId == uzytId)
                    {
                        blokada = null;
                        return EWynikTworzeniaMigawkiKomisu.eStworzono;
                    }
                    return EWynikTworzeniaMigawkiKomisu.eLokalizacjaLiczona;
                }

                // The four steps run in this order because steps two and three read the
                // remanent_komis rows that step one inserts. Without the snapshot, no reservation
                // or zeroing would happen.
                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {

                    MigawkaStanuLokalizacjiKomisowejDoRemanentu(polaczenie, lokalizacjaId, nrMagazynu);
                    ZablokujStanKomisowy(polaczenie, lokalizacjaId, nrMagazynu);
                    ZerujStanLokalizacjiKomisowej(polaczenie, lokalizacjaId);
                    ZablokujPozycjeKomisuDoSprzedazy(polaczenie, lokalizacjaId, nrMagazynu, uzytId);
                    
                    transaction.Commit();
                    return EWynikTworzeniaMigawkiKomisu.eStworzono;                    

                }
                catch(Exception ex)
                {
                    // Commit is not reached on this path; the error is logged with the location
                    // and warehouse number, and eBlad is returned.
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszMigawkeStanuLokalizacjiKomisowej", string.Format("LokalizacjaId {0}, nr magazynu {1}", lokalizacjaId, nrMagazynu), ex);
                    return EWynikTworzeniaMigawkiKomisu.eBlad;
                }
            }
        }
        private void MigawkaStanuLokalizacjiKomisowejDoRemanentu(PgSqlConnection polaczenie, int lokalizacjaId, int nrMag)
        {

            // Builds one row per article from receipt positions (rodzaj '(') in this warehouse
            // that still have stock. Each row holds the summed stock minus the quantity of open
            // issue items ('W', status 'O') tied to those positions through poz_id_pz, counted
            // only when the item has no sales document or that document has status 'Z'. Example:
            // positions with 5 and 3 on stock and an open issue of 2 against the first give
            // stan_calkowity 6. Articles already in remanent_komis for any location are skipped.
            using (var cmd = new PgSqlCommand(@"insert into remanent_komis(art_id, mag_id, nr_magazynu, stan_calkowity, lokalizacja_id, artreg_id)
					select 
						a.art_id, m.mag_id, m.nr_magazynu, sum(p.ilosc_na_stanie) - sum(coalesce(wzStan.iloscWz,0)) ilosc_na_stanie, ml.lokalizacja_id, a.regeneracja_id
					from 
						dokument_mag d join pozycja p on d.dokmag_id=p.dokmag_id and d.rodzaj='(' and d.nr_magazynu = :nrMag and p.ilosc_na_stanie > 0
						join artykul a on p.art_id=a.art_id 
						join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu 
						join mag_lokalizacja ml on ml.mag_id = m.mag_id 
						join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T' 
						left outer join (
							select
								p.poz_id_pz, sum(p.ilosc) iloscWz
							from 
								pozycja p 
                                join dokument_mag d on p.dokmag_id = d.dokmag_id and p.status = 'O' and d.rodzaj = 'W'  								
                                left outer join dokument_sp ds ON p.doksp_id = ds.doksp_id 
							where 
								(p.doksp_id is null OR ds.status = 'Z')
                                AND d.nr_magazynu = :nrMag
                                and p.poz_id_pz is not null	
                            GROUP BY p.poz_id_pz
						) wzStan on wzStan.poz_id_pz = p.poz_id
					where 
						ml.lokalizacja_id = :lokalizacjaId
						and not exists(select 1 from remanent_komis where art_id = a.art_id )						
					group by a.art_id, m.nr_magazynu, m.mag_id , ml.lokalizacja_id
					", polaczenie))
            {
                cmd.Parameters.Add("nrMag", nrMag);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when any magazyn row for this location's consignment articles that are not yet in
        /// remanent_komis has a positive stan_rezerwacji. ExecuteScalar returns null when no row
        /// matches.
        /// </summary>
        private bool SprawdzCzySaRezerwacje(PgSqlConnection polaczenie, int lokalizacjaId, int nrMagazynu)
        {
            using (var cmd = new PgSqlCommand(@"select 1 from magazyn where (stan_rezerwacji > 0) and mag_id in (
				select 
					m.mag_id
				from 
					dokument_mag d join pozycja p on d.dokmag_id=p.dokmag_id and d.rodzaj='(' and d.nr_magazynu = :nrMag and p.ilosc_na_stanie > 0
					join artykul a on p.art_id=a.art_id 
					join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu 
					join mag_lokalizacja ml on ml.mag_id = m.mag_id 
					join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T' 
				where 
					ml.lokalizacja_id = :lokalizacjaId
					and not exists(select 1 from remanent_komis where art_id = a.art_id ))", polaczenie))
            {
                cmd.Parameters.Add("nrMag", nrMagazynu);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                return cmd.ExecuteScalar() != null;                
            }
        }

        private bool SprawdzCzySaWztkiKomisoweNiewydane(PgSqlConnection polaczenie, int lokalizacjaId, int nrMagazynu)
        {
            // Any open issue item with no sales document whose issue is unhandled or has no
            // issue-lock row blocks the snapshot, for the articles of this consignment location.
            using (var cmd = new PgSqlCommand(@"select 
					d.dokmag_id 
				from 
					pozycja p join dokument_mag d on 
						p.dokmag_id = d.dokmag_id and 
						p.doksp_id is null and 
						p.status = 'O' and 
						d.nr_magazynu = :nrMag and
						d.rodzaj = 'W'  	
					Left outer join wydanie_wz_blokada wz on 
						wz.dokmag_id = d.dokmag_id
				where 	
					(wz.dokmag_id is null or wz.obsluzono = 'N') AND  
					 p.art_id in (
				select 
					m.art_id
				from 
					dokument_mag d join pozycja p on d.dokmag_id=p.dokmag_id and d.rodzaj='(' and d.nr_magazynu = :nrMag and p.ilosc_na_stanie > 0
					join artykul a on p.art_id=a.art_id 
					join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu 
					join mag_lokalizacja ml on ml.mag_id = m.mag_id 
					join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T' 
					where 
					ml.lokalizacja_id = :lokalizacjaId)", polaczenie))
            {
                cmd.Parameters.Add("nrMag", nrMagazynu);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                // Only whether a row exists matters; the returned dokmag_id is not used.
                return cmd.ExecuteScalar() != null;
            }
        }


        /// <summary>
        /// Adds each snapshot quantity of this location to stan_rezerwacji twice over: once on the
        /// article's own magazyn row, and once on the magazyn row of its artreg_id article in the
        /// same warehouse. Example: article 10 with 6 in the snapshot and artreg_id 20 raises both
        /// rows' reservations by 6. UNION drops identical (mag_id, quantity) pairs from the two
        /// branches.
        /// </summary>
        private void ZablokujStanKomisowy(PgSqlConnection polaczenie, int lokalizacjaId, int nrMagazynu)
        {
            using (var cmd = new PgSqlCommand(@"update 
					magazyn m   
				set 
					stan_rezerwacji = m.stan_rezerwacji + stan.stan_calkowity
				from 
					(select 
						mag_id, stan_calkowity 
					 from 	
	 				remanent_komis  
	 				 where  
						nr_magazynu = :nrMagazynu and lokalizacja_id = :lokalizacjaId					
					 UNION
					 select 
						m.mag_id, rk.stan_calkowity 
					 from 	
	 				remanent_komis rk join magazyn m on rk.artreg_id = m.art_id and rk.nr_magazynu = m.nr_magazynu and m.nr_magazynu = :nrMagazynu  and rk.lokalizacja_id = :lokalizacjaId
					) stan
				where 
					m.mag_id = stan.mag_id", polaczenie))
            {
                cmd.Parameters.Add("nrMagazynu", nrMagazynu);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the location total to 0 for every mag_id in this location's snapshot. Later scans
        /// add back what is physically found, through AktualizujStanLokalizacjiKomisowej.
        /// </summary>
        private void ZerujStanLokalizacjiKomisowej(PgSqlConnection polaczenie, int lokalizacjaId)
        {
            using (var cmd = new PgSqlCommand(@"update mag_lokalizacja ml set stan_calkowity = 0 from (
				select mag_id, lokalizacja_id from remanent_komis where lokalizacja_id = :lokalizacjaId 
				) m where m.mag_id = ml.mag_id and m.lokalizacja_id = ml.lokalizacja_id", polaczenie))
            {
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Selects receipt positions at the location, plus the positions their reg_id points to.
        /// For each one, the not-yet-blocked part (ilosc_na_stanie minus ilosc_na_stanie_blokada)
        /// is stored as a StockTakingCommission lock event, with the entry as both the locked and
        /// the source entry. Example: 8 on stock and 3 blocked gives LockedQuantityDiff 5. A row
        /// with nothing unblocked still yields an event with 0.
        /// </summary>
        private void ZablokujPozycjeKomisuDoSprzedazy(IDbConnection dbConnection, int articleDepotLocationId, int depotId, int userId)
        {
            var sql = @"SELECT 
p.poz_id as EntryId
,p.ilosc_na_stanie - p.ilosc_na_stanie_blokada  as QuantityToLock
from pozycja p
				, (
				select 
					p.poz_id
				from 
					dokument_mag d join pozycja p on d.dokmag_id=p.dokmag_id and d.rodzaj='(' and d.nr_magazynu = :depotId and p.ilosc_na_stanie > 0
					join artykul a on p.art_id=a.art_id 
					join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu 
					join mag_lokalizacja ml on ml.mag_id = m.mag_id 
					join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T' 
				where 
					ml.lokalizacja_id = :articleDepotLocationId	
				union 
				select 
					p.reg_id as poz_id
				from 
					dokument_mag d join pozycja p on d.dokmag_id=p.dokmag_id and d.rodzaj='(' and d.nr_magazynu = :depotId and p.ilosc_na_stanie > 0
					join artykul a on p.art_id=a.art_id 
					join magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu 
					join mag_lokalizacja ml on ml.mag_id = m.mag_id 
					join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id and sl.komis = 'T' 
				where 
					ml.lokalizacja_id = :articleDepotLocationId and p.reg_id is not null
					) k where k.poz_id = p.poz_id
				";
            var goodReceiptentryLocksRepository = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId), dbConnection);

            // Dapper matches the anonymous object's property names to the :depotId and
            // :articleDepotLocationId placeholders.
            foreach (var row in dbConnection.Query<StockTakingQuantityToLock>(sql, new
            {
                articleDepotLocationId,
                depotId,
            }))
            {
                goodReceiptentryLocksRepository.Add(new GoodReceiptEntryLockEventDto()
                {
                    EventType = GoodReceiptEntryLockEventType.StockTakingCommission,
                    LockedGoodReceiptEntryId = row.EntryId,
                    LockSourceEntryId = row.EntryId,
                    LockedQuantityDiff = row.QuantityToLock,
                });
            }

        }

        /// <summary>
        /// Caps the accepted quantity at what the snapshot still expects, which is stan_calkowity
        /// minus stan_stwierdzony. Example: 4 remaining and 6 scanned gives iloscPrawidlowa 4.
        /// stan_stwierdzony then rises by 4, the scan row records 6, the location stock rises by 6,
        /// and the result is eIloscZKomisuNiewystarczajaca.
        /// </summary>
        public WynikSkanowaniaKomisu ZapiszSkanRemKomisu(int art_id, int magId, decimal ilosc,
            int nr_magazynu, int uzyt_id, int lokalizacjaId, out decimal iloscPrawidlowa, out string tekstblokada)
        {
            iloscPrawidlowa = 0;
            tekstblokada = null;
            using (var polaczenie = GetConnectionPostG())
            {
                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    int rkId = 0;
                    decimal stanNaLokalizacji = SprawdzIleTowaruzKomisu(polaczenie, magId, lokalizacjaId, out rkId);
                    // A zero here covers two cases: no snapshot row, or an article already fully
                    // counted. The return happens before Commit, so nothing is recorded.
                    if (stanNaLokalizacji == 0) {
                        return WynikSkanowaniaKomisu.eTowarNieZKomisu;
                    }
                    bool czyMniej = false;
                    if (stanNaLokalizacji >= ilosc)
                    {                            
                        iloscPrawidlowa = ilosc;
                    }
                    else 
                    {                       
                        iloscPrawidlowa = stanNaLokalizacji;
                        czyMniej = true;
                    }
                    
                    AktualizujMigawkeRemanentuKomisowego(polaczenie, magId, lokalizacjaId, iloscPrawidlowa);                    
                    ZapiszSkanRemanentuKomisu(polaczenie,  rkId, uzyt_id, ilosc);
                    AktualizujStanLokalizacjiKomisowej(polaczenie, magId, lokalizacjaId, ilosc);
                    transaction.Commit();
                    return czyMniej ? WynikSkanowaniaKomisu.eIloscZKomisuNiewystarczajaca : WynikSkanowaniaKomisu.eSukces;
                }
                catch (Exception ex)
                {
                    // Rolls back all three writes together and logs the article, user and
                    // warehouse.
                    transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszSkanRemKomisu", "art_id="+ art_id.ToString() +", uzyt_id="+ uzyt_id.ToString()+", nr_magazynu="+ nr_magazynu.ToString(), ex);
                    return WynikSkanowaniaKomisu.eBladZapisu;
                }
            }
        }
        /// <summary>
        /// Accumulates counted quantity on the snapshot row. Repeated scans of the same article add
        /// up.
        /// </summary>
        private void AktualizujMigawkeRemanentuKomisowego(PgSqlConnection polaczenie, int magId, int lokalizacjaId, decimal ilosc)
        {
            //remanent_komis 
            using (var cmd = new PgSqlCommand(@"update remanent_komis set stan_stwierdzony = stan_stwierdzony + :ilosc
				where mag_id = :magid and lokalizacja_Id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("magid", magId);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.Parameters.Add("ilosc", ilosc);
                cmd.ExecuteNonQuery();
            }            

        }
        /// <summary>
        /// Resets the counted quantity of one snapshot row to 0 without touching stan_calkowity.
        /// </summary>
        private void ZerujMigawkeArtRemanentuKomisowego(PgSqlConnection polaczenie, int magId, int lokalizacjaId)
        {
            //remanent_komis 
            using (var cmd = new PgSqlCommand(@"update remanent_komis set stan_stwierdzony = 0
				where mag_id = :magid and lokalizacja_Id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("magid", magId);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }

        }
        /// <summary>
        /// Returns what the snapshot still expects, floored at 0. Example: stan_calkowity 10 and
        /// stan_stwierdzony 12 give -2, so 0 is returned. With no row, both the result and rkId
        /// stay 0. Only the first row read is used.
        /// </summary>
        private decimal SprawdzIleTowaruzKomisu(PgSqlConnection polaczenie, int magId, int lokalizacjaId, out int rkId)
        {
            rkId = 0;
            using (var cmd = new PgSqlCommand(@"select rk_id, stan_calkowity, stan_stwierdzony  from remanent_komis where mag_id = :magId and lokalizacja_id = :lokalizacjaId ", polaczenie))
            {
                cmd.Parameters.Add("magId", magId);
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                using (var dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return 0;
                    }
                    rkId = dr.GetInt(0);
                    
                    decimal iloscStan = dr.GetDecimal(1);
                    decimal iloscSkan = dr.GetDecimal(2);
                    decimal iloscZKomisu = iloscStan - iloscSkan;
                    return iloscZKomisu < 0 ? 0 : iloscZKomisu;
                }

            }

        }
        /// <summary>
        /// Records each scan with its rk_id, user and the local time from DateTime.Now.
        /// </summary>
        private void ZapiszSkanRemanentuKomisu(PgSqlConnection polaczenie, int rkId,  int uzytId, decimal ilosc)
        {
            using (var cmd = new PgSqlCommand(@"insert into remanent_komis_skan (rk_id, ilosc, uzyt_id, data) 
										   values(:rkId, :ilosc, :uzytId, :data)", polaczenie))
            {
                cmd.Parameters.Add("rkId", rkId);
                cmd.Parameters.Add("ilosc", ilosc);
                cmd.Parameters.Add("uzytId", uzytId);
                cmd.Parameters.Add("data", DateTime.Now);
                
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Unlike AktualizujStanLokalizacji, this addresses the location row directly by mag_id,
        /// with no article lookup.
        /// </summary>
        private void AktualizujStanLokalizacjiKomisowej(PgSqlConnection polaczenie, int magId, int lokalizacjaId, decimal ilosc)
        {
            using (var cmd = new PgSqlCommand(@"update mag_lokalizacja set stan_calkowity = stan_calkowity + :ilosc where mag_id = :magId and lokalizacja_id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("magId", magId);
                cmd.Parameters.Add("ilosc", ilosc);                
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Zeroes a single mag_id/location pair; the overload above zeroes every snapshot row of a
        /// location.
        /// </summary>
        private void ZerujStanLokalizacjiKomisowej(PgSqlConnection polaczenie, int magId, int lokalizacjaId)
        {
            using (var cmd = new PgSqlCommand(@"update mag_lokalizacja set stan_calkowity = 0 where mag_id = :magId and lokalizacja_id = :lokalizacjaId", polaczenie))
            {
                cmd.Parameters.Add("magId", magId);                
                cmd.Parameters.Add("lokalizacjaId", lokalizacjaId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Closes the count in one transaction. It reads the shortfalls, then calls
        /// OdblokujPozycjeKomisuDoSprzedazy. Each shortfall gets a document line and a Commission
        /// lock. The document is summarised, OdblokujIloscNaStanieRezerwacji is called, the
        /// snapshot rows are deleted and the location is marked. Returns false after a rollback
        /// when any step throws.
        /// </summary>
        public bool ZakonczLiczenieLokalizacjiKomisowej(int filiaId, int lokalizcjaId, string uwagi, int uzytId, int nrMagazynu)
        {
            using (var polaczenie = GetConnectionPostG())
            {
                SVKursyWalut kursy = new SVKursyWalut();
                
                int walId = kursy.ZwrocWaluteDomyslna(polaczenie);

                // The configured summarisation mode is passed as an int to PodsumujDokument.
                var datesSummarizationType = (int)CLOgolne.SposobPodsumowania;

                // The lock repository and entry repository are built on the same connection before
                // the transaction starts. The service then uses both for every shortfall line.
                var goodReceiptEntryLockEventRepository = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(uzytId), polaczenie);
                var goodReceiptEntryRepositoryManager = new GoodReceiptEntriesRepository(nrMagazynu, GoodReceiptDocumentTypes.CommissionOnly, polaczenie);

                var lockAcquireService = new LockAcquireService(goodReceiptEntryLockEventRepository, goodReceiptEntryRepositoryManager);

                PgSqlTransaction transaction = polaczenie.BeginTransaction();
                try
                {
                    int dokId = 0;
                    SVDokument doc = new SVDokument();
                    SVPozycje pozCls = new SVPozycje();
                    SVSprzedaz slsCls = new SVSprzedaz();
                    SVCeny cenyCls = new SVCeny();
                    string[] kursyWits = cenyCls.ZwrocKursyNBPDlaWaluty(DateTime.Now);

                    Dictionary<int, decimal> kursyDict = new Dictionary<int, decimal>();
                    // Each entry is split on '|' into an int key and a decimal value. A later
                    // duplicate key overwrites the earlier one.
                    foreach (string kursyst in kursyWits)
                    {
                        string[] kurs = kursyst.Split('|');
                        kursyDict[Convert.ToInt32(kurs[0])] = Convert.ToDecimal(kurs[1]);
                    }

                    // Only rows where the counted quantity is below the expected one are read, so
                    // surpluses produce no document line. roznica is negative. Example: expected 6
                    // and counted 4 give -2.
                    string select = @"select rk.art_id, rk.nr_magazynu, rk.stan_stwierdzony, m.cena_zakupu_fifo, m.cena_zakupu_ostatnia, 
							a.nr_stawki_vat, a.nazwa,
							rk.stan_stwierdzony - rk.stan_calkowity roznica, a.cena_bazowa, a.nr_waluty_bazowej
						from remanent_komis rk join  magazyn m on m.mag_id = rk.mag_id join  artykul a on a.art_id = m.art_id
						where rk.stan_stwierdzony - rk.stan_calkowity < 0 and lokalizacja_id = :lokalizacjaId
							";
                    DataSet ds = new DataSet();
                    using (var cmdFrom = new PgSqlCommand(select, polaczenie))
                    {
                        cmdFrom.Parameters.Add("lokalizacjaId", lokalizcjaId);
                        // The shortfalls are loaded into memory before the unlocking and the
                        // delete below change the tables.
                        new Devart.Data.PostgreSql.PgSqlDataAdapter(cmdFrom).Fill(ds);
                    }

                    OdblokujPozycjeKomisuDoSprzedazy(polaczenie, lokalizcjaId, nrMagazynu, uzytId);

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int artId = dr["art_id"].ToInt();
                        int nrMag = dr["nr_magazynu"].ToInt();
                        int stawkaVat = dr["nr_stawki_vat"].ToInt();
                        string artKod = dr["nazwa"].ToString();
                        decimal cena = dr["cena_zakupu_fifo"].ToDecimal();                        
                        decimal ile = dr["roznica"].ToDecimal();
                        // The document is created only on the first shortfall row and takes that
                        // row's warehouse number. A count with no shortfall therefore creates no
                        // document.
                        if (dokId == 0)
                        {
                            dokId = doc.UtworzNowyDokumentMag('Y', 'Z', PobierzNumer('Y', filiaId, polaczenie), uwagi, 'T', uzytId, 1, 0, 0, 0, walId, nrMag, "", 0, "", 'N', 'N', 0, filiaId, "", ZnacznikDokMag.BRAK, 'N', polaczenie);
                        }

                        // -ile turns the negative difference into a positive line quantity, priced
                        // at the FIFO purchase price. Example: roznica -2 gives quantity 2.
                        var pozId = pozCls.UtworzNowaPozycje(dokId, artId, -1, -ile, 0, cena, stawkaVat, 0, 'N', 0, DateTime.MinValue, -1, uzytId, -1, 'O', 'N', artKod, 'W', nrMag, 0, polaczenie);
                        lockAcquireService.AcquireLock(new LockSourceEntryDto() { ArticleId = artId, 
                            EntryId = pozId, 
                            Quantity = -ile,
                        
                        }, GoodReceiptEntryLockEventType.Commission);
                    }
                    // PodsumujDokument runs after the loop, so it sees every line added to the
                    // document.
                    slsCls.PodsumujDokument(dokId, true, datesSummarizationType, uzytId, polaczenie);

                    OdblokujIloscNaStanieRezerwacji(polaczenie, lokalizcjaId, nrMagazynu);
                    // Removing the snapshot rows matters for later counts: the snapshot insert and
                    // the reservation check skip any article still present in remanent_komis.
                    using (var cmdDelete = new PgSqlCommand("delete from remanent_komis where lokalizacja_id = :lokalizacjaId", polaczenie))
                    {
                        cmdDelete.Parameters.Add("lokalizacjaId", lokalizcjaId);
                        cmdDelete.ExecuteNonQuery();
                    }

                    OznaczLokalizacjeZeskanowana(polaczenie, lokalizcjaId);

                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rolls back the document, locks, unlocking and delete together, logs the
                    // location and reports failure with false.
                    transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZakonczLiczenieLokalizacjiKomisowej", String.Format("LokalizacjaId = {0}", lokalizcjaId), ex);
                    return false;
                }            
            }
        }

        /// <summary>
        /// Lists the names of locations whose lock rows have zakonczono = 'N'. A location appears
        /// once for each such lock row, and the array is empty when none exist.
        /// </summary>
        public string[] ZwrocListeNiezaokoczonychLokKomisowych()
        {
            List<string> lista = new List<string>();
            using (var polaczenie = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(@"select 
					sl.nazwa
				from 
					remanent_komis_uzyt_blokada rkb join s_lokalizacja sl on 
						sl.lokalizacja_id = rkb.lokalizacja_id
				where
					rkb.zakonczono = 'N'", polaczenie))
                {
                    using (var dr = cmd.ExecuteReader())
                    {   
                        while(dr.Read())
                        {                            
                            lista.Add(dr.GetString(0));                            
                        }                        
                    }
                }
            }
            return lista.ToArray();
        }

    }
}
