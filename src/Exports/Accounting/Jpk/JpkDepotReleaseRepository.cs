/*
 * Lists the release entries of one depot within a date range, together with goods-receipt price
 * corrections tied to that depot's documents, as one row set. A single UNION ALL query does both,
 * so each branch must return the same twelve columns in the same order. The final ORDER BY
 * IssueDate sorts the combined rows, and duplicates between branches are kept.
 */
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.MotoDB.Extensions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Exports.Accounting.Jpk
{
    public class JpkDepotReleaseRepository: IJpkDepotReleaseRepository
    {
        private readonly IDbConnection _dbConnection;

        public JpkDepotReleaseRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// In the first branch, rows start from entries of depot release, shipment or movement
        /// documents. The sale document is an outer join, so entries without one pass the ds.rodzaj
        /// IS NULL test and report SaleDocumentType '0'. Contractor comes from the sale document,
        /// else from the depot document. ExchangeRate falls back in order, so with no sale document
        /// and a null dm.kurs it becomes 1. A depot release counts unless it is cancelled; the
        /// other types must be confirmed. Cancelled entries are left out.
        /// </summary>
        public IEnumerable<DepotReleaseDocumentEntryDto> QueryDocumentEntries(ExportJpkMagQuery query)
        {
           // The second branch reads entries of goods-receipt price corrections whose
           // nr_dok_powiazanego equals the numer of a confirmed depot document in the depot. It is
           // joined by number, not by id. It takes only entries with the corrected status, uses
           // p.cena_przed as the price, and takes the issue date, contractor and rate from the
           // correction. The date range is therefore applied to the correction's issue date rather
           // than the depot document's.
           var sql = @"select 
     dm.numer as DocumentNumber
    ,dm.data_wystawienia as IssueDate
    ,COALESCE(k.nazwa, k_dm.nazwa) as Contractor
    ,ds.numer as SaleDocumentNumber
    ,ds.data_transakcji as SaleDocumentDate
    ,COALESCE(ds.rodzaj,'0') as SaleDocumentType
    ,COALESCE(p.zmieniona_nazwa, a.nazwa) as EntryTitle
    ,s_mu.oznaczenie as Unit
    ,p.ilosc as Quantity
    ,p.cena as NetUnitPrice
    ,COALESCE(ds.kurs, dm.kurs, 1) as ExchangeRate
    ,dm.rodzaj as DepotDocumentType
from pozycja p
	join dokument_mag dm on p.dokmag_id = dm.dokmag_id    
    join artykul a on p.art_id = a.art_id
    join s_jednostka_miary s_mu on a.nr_jednostki_miary = s_mu.nr_jednostki_miary
    left outer join dokument_sp ds on p.doksp_id = ds.doksp_id
    left outer join kontrahent k on ds.kontr_id = k.kontr_id
    left outer join kontrahent k_dm on dm.kontr_id = k_dm.kontr_id
where dm.rodzaj in :releaseDocumentTypes
	and (ds.rodzaj IS NULL OR ds.rodzaj in :saleDocumentTypes)
    and p.status <> :cancelledEntryStatus
    and ((dm.rodzaj = :depotRelease and dm.status <> :cancelledDocumentStatus)
    or dm.status = :confirmedDocumentStatus)
    and dm.nr_magazynu = :depotId
    and DATE(dm.data_wystawienia) >= DATE(:dateFrom)
    and DATE(dm.data_wystawienia) <= DATE(:dateTo)
   union ALL
select dm.numer as DocumentNumber
	,ds.data_wystawienia as IssueDate
	,k.nazwa   as Contractor
	,ds.numer as SaleDocumentNumber
	,ds.data_transakcji as SaleDocumentDate
	,ds.rodzaj as SaleDocumentType
	,COALESCE(p.zmieniona_nazwa, a.nazwa) as EntryTitle
	,s_mu.oznaczenie as Unit
	,p.ilosc as Quantity
	,p.cena_przed as NetUnitPrice	  
	,ds.kurs as ExchangeRate
    ,dm.rodzaj as DepotDocumentType
    from pozycja p
    join dokument_sp ds on p.doksp_id = ds.doksp_id
    join dokument_mag dm on ds.nr_dok_powiazanego = dm.numer
    join artykul a on p.art_id = a.art_id
join s_jednostka_miary s_mu on a.nr_jednostki_miary = s_mu.nr_jednostki_miary
left outer join kontrahent k on ds.kontr_id = k.kontr_id
where ds.rodzaj = :goodReceiptPriceCorrectionType
    and p.status = :correctionEntryStatus
    and dm.status = :confirmedDocumentStatus
    and dm.nr_magazynu = :depotId
    and DATE(ds.data_wystawienia) >= DATE(:dateFrom)
    and DATE(ds.data_wystawienia) <= DATE(:dateTo)
    order by IssueDate";

            // Dapper expands releaseDocumentTypes and saleDocumentTypes into the values of their
            // in lists. Entry cancellation is tested against the Cancelled document status string,
            // and corrected entries against the Corrected entry status.
            return _dbConnection.Query<DepotReleaseDocumentEntryDto>(sql, new
                {
                    dateFrom = query.DateFrom,
                    dateTo = query.DateTo,
                    depotId = query.DepotId,
                    confirmedDocumentStatus = DocumentStatus.Confirmed.ToDbString(),
                    cancelledDocumentStatus = DocumentStatus.Cancelled.ToDbString(),
                    cancelledEntryStatus = DocumentStatus.Cancelled.ToDbString(),
                    depotRelease = DocumentType.DepotRelease.ToDbString(),
                    releaseDocumentTypes = new[] { DocumentType.DepotRelease, DocumentType.Shipment, DocumentType.DepotMovement }.Select(x=>x.ToDbString()),
                    saleDocumentTypes = new[] {DocumentType.Invoice, DocumentType.WarehouseDispatch, DocumentType.SalesOrder, DocumentType.RetailSale, DocumentType.Destruction}.Select(x=>x.ToDbString()),
                    correctionEntryStatus = EntryStatus.Corrected.ToDbString(),
                    goodReceiptPriceCorrectionType = DocumentType.GoodsReceiptPriceCorrection.ToDbString()
                }
            );
        }
    }
}
