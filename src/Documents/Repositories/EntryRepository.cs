/*
 * Reads and updates single entry rows (pozycja) by id. It writes margin and markup, loads the
 * inputs for a sale price, including the exchange rates and discount of the linked documents, and
 * finds the entry's warehouse document.
 */
using System.Data;
using Dapper;

using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Abstractions.Dokumenty;
using SelroTro.MotoDB.Documents.Exceptions;


namespace SelroTro.MotoDB.Documents.Repositories
{
    public class EntryRepository : IEntryRepository
    {
        private readonly IDbConnection _connection;

        public EntryRepository(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// A null margin or markUp is written as NULL; an unknown entryId updates no row and raises
        /// no error.
        /// </summary>
        public void UpdateMarginAndMarkUp(int entryId, decimal?  margin, decimal?  markUp)
        {
            var query = @"UPDATE pozycja
                    SET  marza_wz=:margin, narzut_wz=:markUp
                    WHERE poz_id=:entryId";

            _connection.Execute(query, new { entryId, margin, markUp });
        }

        public SalePriceParamsDto QuerySalePriceParameters(int entryId)
        {
            var query = @"SELECT p.cena as Price,
                    dm.kurs as ExchangeRateFromWarehouseDocument ,
                    ds.skonto as Discount,
                    ds.kurs as ExchengeRateFromSalesDoc,
                    ds.status as SalesDocumentStatus
                    FROM pozycja p
                    JOIN dokument_mag dm
                        ON dm.dokmag_id = p.dokmag_id
                    LEFT JOIN dokument_sp ds 
                        on p.doksp_id = ds.doksp_id
                    WHERE poz_id=:entryId";

            // QuerySingle throws unless exactly one row comes back; because the join to
            // dokument_mag is an inner join, an entry without a warehouse document also throws.
            var salesInfo = _connection.QuerySingle<SalePriceParamsDto>(query, new { entryId });
            // An entry with no sales document, or one in ROBOCZY status, skips validation. Any
            // other status requires both Discount and the sales-document exchange rate; otherwise
            // InvalidSalePriceDataException is thrown.
            if (!string.IsNullOrEmpty(salesInfo.SalesDocumentStatus))
            {
                if (salesInfo.SalesDocumentStatus != DocumentStatus.ROBOCZY.ToDbString())
                {
                    if (!salesInfo.Discount.HasValue ||
                        !salesInfo.ExchengeRateFromSalesDoc.HasValue)
                    {
                        throw new InvalidSalePriceDataException();
                    }
                }
            }
            return salesInfo; 
        }

        public WarehouseDocumentDto GetDocumentDtoByEntryId(int entryId)
        {
            var query = @"SELECT dm.dokmag_id as DocumentId
                    ,dm.rodzaj as DocumentType
                    FROM pozycja p
                    left JOIN dokument_mag dm
                        ON dm.dokmag_id = p.dokmag_id
                    WHERE p.poz_id=:entryId";

            // The left join still returns a row for an entry with no warehouse document, with null
            // DocumentId and DocumentType; only a missing entry makes QuerySingle throw.
            return _connection.QuerySingle<WarehouseDocumentDto>(query, new { entryId });
        }
    }
}
