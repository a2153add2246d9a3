/*
 * Recalculates the margin of a single warehouse document by passing the document's id and type,
 * with the stored connection, to the sales service; the class only holds these three inputs until
 * RecalculateAndUpdateMargin is called.
 */
using SelroTro.Ogolne.Dto.Dokument;
using System.Data;
using Devart.Data.PostgreSql;
namespace SelroTro.MotoDB.Sprzedaz {

    public class DocumentMargin
    {
        private readonly SVSprzedaz _svSprzedaz;
        private readonly WarehouseDocumentDto _warehouseDocument;
        private readonly IDbConnection _dbConnection;

        public DocumentMargin(SVSprzedaz svSprzedaz, WarehouseDocumentDto warehouseDocument, IDbConnection dbConnection)
        {
            _svSprzedaz = svSprzedaz;
            _warehouseDocument = warehouseDocument;
            _dbConnection = dbConnection;
        }

        public void RecalculateAndUpdateMargin()
        {
            // The second argument is always 0. The connection is cast with as, so a connection
            // that is not a PgSqlConnection reaches the service as null.
            _svSprzedaz.ObliczMarzeDokumentu( _warehouseDocument.DocumentId, 0,
                _warehouseDocument.DocumentType, _dbConnection as PgSqlConnection );
        }
    }
}
