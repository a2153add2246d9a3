/*
 * Sums the on-hand quantity of an article in one depot, counted over entries on confirmed
 * documents of the chosen types, with cancelled entries left out. The commission and regular
 * methods differ only in the document types they pass to the shared query: one commission type for
 * the first and four regular types for the second.
 */
using System.Data;
using Dapper;
using SelroTro.Ogolne.Extensions;
using DalraRo.Depot.Definitions.Repositories;
using DocumentType = SelroTro.Ogolne.Consts.DocumentType;
using DocumentStatus = SelroTro.Ogolne.Consts.DocumentStatus;

namespace SelroTro.MotoDB.Magazyn
{
    internal class AvailableStocksRepository: ICommissionStocksRepository, IGoodReceiptStocksRepository
    {
        private readonly IDbConnection _dbConnection;

        public AvailableStocksRepository(IDbConnection dbConnection) {
            _dbConnection = dbConnection;
        }
        
        public decimal QueryAvailableCommissionStock(int articleId, int depotId) {
            return  QueryAvailableStock(articleId, depotId, new [] {DocumentType.BOR_KOMISOWY});
        }

        public decimal QueryAvailableRegularStock(int articleId, int depotId) {
            return  QueryAvailableStock(articleId, depotId, new [] {DocumentType.DOSTAWCA_REGULARNA, DocumentType.FAKTURA_REGULARNA, DocumentType.PA_REGULARNA, DocumentType.PARAGON_REGULARNY});
        }
        
        
        /// <summary>
        /// When no entry matches, SUM yields NULL, and Dapper's ExecuteScalar turns that into 0 for
        /// a decimal. For example, an article never delivered to the depot reports 0 rather than
        /// failing.
        /// </summary>
        private decimal QueryAvailableStock(int articleId, int depotId, DocumentType[] documentTypes) {
            var sql = 
                @"SELECT SUM(ilosc_na_stanie) FROM 
pozycja p 
JOIN dokument_mag dm ON p.dokmag_id = dm.dokmag_id
WHERE dm.rodzaj in :commissionDocumentTypes
AND p.art_id = :articleId
AND dm.nr_magazynu = :depotId
AND dm.status = :confirmedDocumentStatus
AND p.status <> :cancelledEntryStatus";

            return _dbConnection.ExecuteScalar<decimal>(
                sql, new
                {
                    articleId,
                    commissionDocumentTypes = documentTypes.ToDbString(),
                    depotId,
                    confirmedDocumentStatus = DocumentStatus.POTWIERDZONY.ToDbString(),
                    cancelledEntryStatus = DocumentStatus.STORNO.ToDbString()
                });
        }
    }
}
