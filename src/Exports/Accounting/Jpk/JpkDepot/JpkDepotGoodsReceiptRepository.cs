/*
 * Reads goods-receipt warehouse documents and their positions for one depot and date range, for a
 * JPK export, through Dapper on an injected IDbConnection. The two interface methods run parallel
 * SQL with the same filters and the same parameter values. One returns a header row per document,
 * the other returns a row per position, and the document number and type link the two result sets.
 * Each query builds its rows in a CTE and aliases the columns to DTO property names through
 * nameof, so renaming a DTO property keeps the mapping in step.
 */
using Dapper;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Exports.Accounting.Jpk.JpkDepot
{
    public class JpkDepotGoodsReceiptRepository : IJpkDepotGoodsReceiptRepository
    {
        /// <summary>
        /// The class never disposes this connection. Its lifetime belongs to whoever constructs the
        /// repository.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public JpkDepotGoodsReceiptRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// This is an explicit interface implementation, so the method can be called only through
        /// an IJpkDepotGoodsReceiptRepository reference.
        /// </summary>
        IEnumerable<DepotDocumentDto> IJpkDepotGoodsReceiptRepository.QueryDocuments(ExportJpkMagQuery query)
        {
            // For rodzaj A and B, the number shown comes from the linked ds document, not from dm.
            // When the contractor name is missing, it falls back to the central branch name, or to
            // 'DETAL' for a B document whose linked rodzaj is T. The s_filia join has no condition
            // tying it to the other tables, so each document is repeated once per branch row with
            // centrala = 'T'. Wrapping both sides of the range test in DATE() compares whole days,
            // so a document issued late on the dateTo day is still included.
            var queryString = $@"with goodReceiptDocuments AS (
select 
     case 
    	when dm.rodzaj IN ( 'A', 'B') then ds.numer
    	else dm.numer
     end as numer
    ,dm.rodzaj
    ,dm.data_wystawienia
    ,case 
        when dm.rodzaj = 'A' then COALESCE(k.nazwa, sf.nazwa)
        when dm.rodzaj = 'B' and ds.rodzaj = 'T' then COALESCE(k.nazwa, 'DETAL') 
        when dm.rodzaj = 'B' and ds.rodzaj = 'N' then COALESCE(k.nazwa, sf.nazwa)
    	else k.nazwa
    end as nazwa   
    ,case 
    	when dm.rodzaj = 'P' then dm.nr_fakt_dostawcy
    	else NULL
     end as nr_fakt_dostawcy
    ,ds.data_transakcji
    ,dm.netto
    ,ds.kurs
from dokument_mag dm 
    join dokument_sp ds on dm.nr_dok_powiazanego = ds.numer
    left outer join kontrahent k on dm.kontr_id = k.kontr_id
    join s_filia sf on sf.centrala = 'T' --only one exists
where dm.rodzaj in :goodReceiptDocumentTypes
    and dm.status =  :documentStatus
    and ds.rodzaj <> :cancelledDocumentType
    and dm.nr_magazynu = :depotId
    and DATE(dm.data_wystawienia) >= DATE(:dateFrom)
    and DATE(dm.data_wystawienia) <= DATE(:dateTo)
) 
SELECT 
  numer as {nameof(DepotDocumentDto.Number)}
 ,rodzaj as {nameof(DepotDocumentDto.DocumentType)}
 ,data_wystawienia as {nameof(DepotDocumentDto.IssueDate)}
 ,nazwa as {nameof(DepotDocumentDto.Contractor)}
 ,nr_fakt_dostawcy as {nameof(DepotDocumentDto.InvoiceNumber)}
 ,data_transakcji as {nameof(DepotDocumentDto.InvoiceDate)}
 ,netto as {nameof(DepotDocumentDto.NetWorth)}
 ,kurs as {nameof(DepotDocumentDto.ExchangeRate)}
from goodReceiptDocuments
order by data_wystawienia";

            // The enum values are turned into their database codes with ToDbString before binding.
            // Only Priced documents of the three goods-receipt types are returned, and only when
            // the linked document is not a cancellation.
            return _dbConnection.Query<DepotDocumentDto>(queryString, new
            {
                DateFrom = query.DateFrom,
                DateTo = query.DateTo,
                DepotId = query.DepotId,
                DocumentStatus = DocumentStatus.Priced.ToDbString(),
                CancelledDocumentType = DocumentType.RelatedDocumentCancelation.ToDbString(),
                GoodReceiptDocumentTypes = new[] { DocumentType.GoodsReceiptSale, DocumentType.GoodsReceiptCorrection, DocumentType.GoodsReceiptTransfer }.Select(x => x.ToDbString()),
            });
        }

        /// <summary>
        /// A document without positions produces no rows here. A position appears only if its
        /// article and that article's unit of measure both have matching rows.
        /// </summary>
        IEnumerable<DepotDocumentEntryDto> IJpkDepotGoodsReceiptRepository.QueryDocumentEntries(ExportJpkMagQuery query)
        {
            // The entry title prefers the position's changed name over the article name. The rate
            // here comes from dm.kurs, whereas QueryDocuments reads ds.kurs.
            var queryString = $@"with goodReceiptDocumentEntries AS (
select
    case 
    	when dm.rodzaj IN ( 'A', 'B') then ds.numer
    	else dm.numer
     end as numer
    ,dm.rodzaj
    ,COALESCE(p.zmieniona_nazwa, a.nazwa) as title
    ,s_mu.oznaczenie 
    ,p.ilosc 
    ,p.cena
    ,dm.kurs
from dokument_mag dm
    join dokument_sp ds on dm.nr_dok_powiazanego = ds.numer
    join pozycja p on dm.dokmag_id = p.dokmag_id
    join artykul a on p.art_id = a.art_id
    join s_jednostka_miary s_mu on a.nr_jednostki_miary = s_mu.nr_jednostki_miary
where dm.rodzaj IN :goodReceiptDocumentTypes
    and dm.status = :documentStatus
    and ds.rodzaj <> :cancelledDocumentType
    and dm.nr_magazynu = :depotId    
    and DATE(dm.data_wystawienia) >= DATE(:dateFrom)
    and DATE(dm.data_wystawienia) <= DATE(:dateTo)
    order by dm.data_wystawienia
) 
SELECT 
 numer  as {nameof(DepotDocumentEntryDto.DocumentNumber)}
,rodzaj as {nameof(DepotDocumentEntryDto.DocumentType)}
,title  as {nameof(DepotDocumentEntryDto.EntryTitle)}
,oznaczenie  as {nameof(DepotDocumentEntryDto.Unit)} 
,ilosc  as {nameof(DepotDocumentEntryDto.Quantity)} 
,cena  as {nameof(DepotDocumentEntryDto.NetUnitPrice)}
,kurs as {nameof(DepotDocumentEntryDto.ExchangeRate)}
from goodReceiptDocumentEntries";

            return _dbConnection.Query<DepotDocumentEntryDto>(queryString, new
            {
                DateFrom = query.DateFrom,
                DateTo = query.DateTo,
                DepotId = query.DepotId,
                DocumentStatus = DocumentStatus.Priced.ToDbString(),
                CancelledDocumentType = DocumentType.RelatedDocumentCancelation.ToDbString(),
                GoodReceiptDocumentTypes = new[] { DocumentType.GoodsReceiptSale, DocumentType.GoodsReceiptCorrection, DocumentType.GoodsReceiptTransfer }.Select(x => x.ToDbString()),
            });
        }
    }
}
