/*
 * Supports scanner-driven release of goods from depot documents. It lists the locations that still
 * hold stock for a document's entries, lists the entries to pick at one location, and reports how
 * much of an entry is left to release from regular or commission locations. It also passes each
 * scanned release to SVMagazyn with the current user's id. The listing and quantity queries all
 * use fn_entries_left_to_release_from_location_type matched on the location's commission flag, so
 * regular and commission stock are counted apart.
 */
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Terminal;
using SelroTro.MotoDB.Extensions;
using SelroTro.Ogolne.Abstractions.Depot;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Extensions;
using ArticleType = SelroTro.Ogolne.Consts.ArticleKind;
using EntryStatus = SelroTro.Ogolne.Consts.EntryStatus;

namespace SelroTro.MotoDB.Magazyn
{
    public class DepotReleaseRepository: IDepotReleaseRepository
    {
        private readonly PgSqlConnection _dbConnection;
        private readonly ICurrentUserProvider _currentUserProvider;
        private readonly SVMagazyn _svMagazyn;

        public DepotReleaseRepository(PgSqlConnection dbConnection, ICurrentUserProvider currentUserProvider, SVMagazyn svMagazyn) {
            _dbConnection = dbConnection;
            _currentUserProvider = currentUserProvider;
            _svMagazyn = svMagazyn;
        }

        /// <summary>
        /// Runs no checks of its own. The user id is read from the provider at call time, so each
        /// release is booked to whoever is current when it runs.
        /// </summary>
        public void ReleaseUsingScanner(int entryId, decimal quantityToRelease, 
            int articleDepotId, int locationId) {
            
            _svMagazyn.PerformDepotReleaseUsingScanner(entryId, quantityToRelease, articleDepotId, 
                locationId, _currentUserProvider.CurrentUserId, _dbConnection);
        }

        /// <summary>
        /// Follows the entry's poz_id_pz link to its source entry and returns the type of the
        /// document holding that source. Returns null when the entry or its link is missing.
        /// </summary>
        public string QuerySelectedDeliveryDocumentType(int entryId) {
            var sql = @"
SELECT rodzaj
FROM dokument_mag d
JOIN pozycja ppz on d.dokmag_id = ppz.dokmag_id 
JOIN pozycja p ON ppz.poz_id = p.poz_id_pz
WHERE p.poz_id = :pozId";

            return _dbConnection.QuerySingleOrDefault<string>(sql, new {pozId = entryId});
        }

        /// <summary>
        /// True when at least one pozycja_zrodlo row points at the entry.
        /// </summary>
        public bool HasAssociatedSourceOfSale(int entryId) {

            var sql = "SELECT COUNT(*) > 0 FROM pozycja_zrodlo where poz_id = :pozId";

            return _dbConnection.ExecuteScalar<bool>(sql, new {pozId = entryId});
        }

        public decimal QueryAvailableRegularQuantityToRelease(int entryId) {
            return  QueryAvailableQuantityToRelease(entryId, false);
        }

        public decimal QueryAvailableCommissionQuantityToRelease(int entryId) {
            return QueryAvailableQuantityToRelease(entryId, true);
        }

        /// <summary>
        /// Calls the function with the id of the entry's own document, then picks this entry's row
        /// for the requested location type. When there is no such row, Dapper returns 0. The flag
        /// is converted with ToDbBool before it is compared with the komis column.
        /// </summary>
        private decimal QueryAvailableQuantityToRelease(int entryId, bool isCommission) {
            var sql =
                    @"SELECT quantity_left from fn_entries_left_to_release_from_location_type((select dokmag_id from pozycja where poz_id =:pozId)) where poz_id = :pozId and komis = :isCommission";

            return _dbConnection.ExecuteScalar<decimal>(sql, new {pozId = entryId, isCommission = isCommission.ToDbBool()});
        }
        /// <summary>
        /// Lists the distinct locations that still hold positive stock of an article on the
        /// document, taking goods and services only. It skips cancelled entries, entries with the
        /// LADA marker, and entries already fully scanned; for example, ilosc 10 with
        /// ilosc_zeskanowana 7 leaves 3, so that entry counts. IloscDoZebrania here is the
        /// location's whole stock, not the quantity the document still needs.
        /// </summary>
        public ClLokalizacjaZagregowanaWz[] QueryAvailableDepotLocationsForDocument(int depotDocumentId) {
            var sql = @"
select distinct 
	ml.lokalizacja_id as LokalizacjaId
	,sl.nazwa as Nazwa
	,sl.opis as Opis
	,sl.lada = 'T' as Lada
	,sl.kolejnosc as Kolejnosc
	,sl.komis = 'T' as Komis
	,ml.stan_calkowity as IloscDoZebrania
from
	dokument_mag dm 
	join pozycja p on p.dokmag_id = dm.dokmag_id 
    join artykul a on p.art_id = a.art_id
	join magazyn m on m.art_id = p.art_id and m.nr_magazynu = dm.nr_magazynu
	join mag_lokalizacja ml on ml.mag_id = m.mag_id 
	join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id
    join fn_entries_left_to_release_from_location_type(:depotDocumentId) left_to_release on p.poz_id = left_to_release.poz_id and sl.komis = left_to_release.komis
where   
	a.rodzaj in :articleTypes
	and p.status <> :cancelledEntryStatus
	and " + ZnacznikPozycja.LADA.IsNotSetIn("p.znacznik") + @"
	and ml.stan_calkowity > 0
	and dm.dokmag_id = :depotDocumentId
	and p.ilosc - p.ilosc_zeskanowana > 0 
    and left_to_release.quantity_left > 0
    ";

            return _dbConnection.Query<ClLokalizacjaZagregowanaWz>(sql,
                new {depotDocumentId, articleTypes = new [] {ArticleType.TOWAR.ToDbString(), ArticleType.USLUGA.ToDbString()}, cancelledEntryStatus = EntryStatus.STORNO.ToDbString()}).ToArray();
        }

        /// <summary>
        /// Applies the same filters as the location list, narrowed to one location. Each row is one
        /// entry, where IloscDoZebrania is the quantity the function says is left and
        /// StanNaLokalizacji is the location's stock, so the picker sees both.
        /// </summary>
        public ClDokumentWzPozycja[] QueryAvailableEntriesForDocumentAndLocation(int depotDocumentId, int depotLocationId) {
            var sql = @"
select 
 p.art_id as ArtId
, a.prefiks as Prefiks
, a.indeks as Indeks
, a.Nazwa as Nazwa
, p.ilosc as IloscNaWz
, p.ilosc_zeskanowana as IloscZeskanowana
, left_to_release.quantity_left as IloscDoZebrania
, m.mag_id as MagId
, p.poz_id as PozId
, ml.stan_calkowity as StanNaLokalizacji
from
    pozycja p
    join dokument_mag dm on p.dokmag_id = dm.dokmag_id
    join artykul a on a.art_id = p.art_id
    join magazyn m on m.art_id = p.art_id and m.nr_magazynu = dm.nr_magazynu
	join mag_lokalizacja ml on ml.mag_id = m.mag_id 
	join s_lokalizacja sl on sl.lokalizacja_id = ml.lokalizacja_id
    join fn_entries_left_to_release_from_location_type(:depotDocumentId) left_to_release on p.poz_id = left_to_release.poz_id and sl.komis = left_to_release.komis
WHERE
    p.dokmag_id = :depotDocumentId  
    and " + ZnacznikPozycja.LADA.IsNotSetIn("p.znacznik") + @"
    and p.ilosc - p.ilosc_zeskanowana > 0
    and ml.lokalizacja_id = :depotLocationId
    and ml.stan_calkowity > 0
    and left_to_release.quantity_left > 0
    and a.rodzaj in :articleTypes
	and p.status <> :cancelledEntryStatus";

            return _dbConnection.Query<ClDokumentWzPozycja>(sql, new { depotDocumentId, depotLocationId,
                articleTypes = new [] {ArticleType.TOWAR.ToDbString(), ArticleType.USLUGA.ToDbString()}, cancelledEntryStatus = EntryStatus.STORNO.ToDbString()}).ToArray();
        }
    }
}
