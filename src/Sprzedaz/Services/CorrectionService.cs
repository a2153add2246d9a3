/*
 * Creates correction entries for sales documents, either lowering an entry's quantity or changing
 * its unit price. Both paths first read the entry's price and quantity as they stand after earlier
 * corrections, then call SVPozycje to create the correction entry and parse its text result into
 * entry ids. The current price has the document's skonto applied only while the entry has no
 * correction yet. Both paths return null when there is nothing to correct.
 */
using System;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Dto.Sprzedaz;
using SelroTro.Ogolne.Pozycje;

namespace SelroTro.MotoDB.Sprzedaz.Services
{
    /// <summary>
    /// Serwis korekty dokumentów sprzedażowych.
    /// </summary>
    public class CorrectionService : ICorrectionService
    {
        private readonly SVDokument _svDokument;
        private readonly ICurrentUserProvider _currentUserProvider;
        private readonly SVPozycje _svPozycje;
        private readonly PgSqlConnection _dbConnection;

        public CorrectionService( SVDokument svDokument, ICurrentUserProvider currentUserProvider,
            SVPozycje svPozycje, PgSqlConnection dbConnection )
        {
            _svDokument = svDokument;
            _currentUserProvider = currentUserProvider;
            _svPozycje = svPozycje;
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// quantity is the new quantity after correction, not the amount returned. Example: a
        /// current 10 and quantity 7 pass 7 as the new quantity and 3 as the difference; quantity
        /// 12 throws, while quantity 10 or a current 0 returns null. The current net unit price is
        /// passed as both the new and the old price.
        /// </summary>
        public EntryCorrectionDto CorrectEntryQuantity( int correctionDocumentId, int correctedDocumentId,
            int correctedEntryId, decimal quantity, bool recalculateExchangeRate = true, bool sumDocument = true )
        {

            var priceAndQuantity = QueryPriceAndQuantityAfterCorrections( correctedEntryId, correctedDocumentId );

            if ( priceAndQuantity.Quantity < quantity ) 
                throw new InvalidOperationException(
                    $"Korekta ilościowa może polegać tylko na zwrocie towaru, nie można zwrócić więcej towaru" +
                    $" niż się zakupiło. Aktualna ilość na dokumencie [doksp_id = {correctedDocumentId}]" +
                    $" dla pozycji [{correctedEntryId}] to [{priceAndQuantity.Quantity}], próba zmiany ilości" +
                    $" na [{quantity}]. " );

            if ( priceAndQuantity.Quantity == decimal.Zero || priceAndQuantity.Quantity == quantity ) return null;

            return ParseResult( _svPozycje.UtworzPozycjeKorekty( correctionDocumentId , correctedDocumentId , correctedEntryId , quantity , priceAndQuantity.NetUnitPrice , priceAndQuantity.Quantity - quantity , _currentUserProvider.CurrentUserId , priceAndQuantity.NetUnitPrice , priceAndQuantity.Quantity , sumDocument , recalculateExchangeRate , _dbConnection) );
        }

        /// <summary>
        /// Keeps the current quantity and passes the new unit price with a zero quantity
        /// difference, together with the old price and quantity. An entry already at quantity 0
        /// returns null. No check is made on the new price.
        /// </summary>
        public EntryCorrectionDto CorrectEntryPrice( int correctionInvoiceId, int correctedInvoiceId,
            int correctedEntryId, decimal unitPrice, bool recalculateExchangeRate = true, bool sumDocument = true )
        {
            var priceAndQuantity = QueryPriceAndQuantityAfterCorrections( correctedEntryId, correctedInvoiceId );
            if ( priceAndQuantity.Quantity == decimal.Zero ) return null;

            return ParseResult( _svPozycje.UtworzPozycjeKorekty( correctionInvoiceId , correctedInvoiceId , correctedEntryId , priceAndQuantity.Quantity , unitPrice , decimal.Zero , _currentUserProvider.CurrentUserId , priceAndQuantity.NetUnitPrice , priceAndQuantity.Quantity , sumDocument , recalculateExchangeRate , _dbConnection) );
        }

        /// <summary>
        /// entryId is the corrected entry; correctedInvoiceId only selects the document whose
        /// skonto is read. The skonto is applied only when CzyJestKorekta reports no correction for
        /// the entry.
        /// </summary>
        public EntryPriceAndQuantityDto QueryPriceAndQuantityAfterCorrections( int entryId, int correctedInvoiceId )
        {
            _svPozycje.ZwrocCeneIloscPoKorektach( entryId, 0, out var priceAfterCorrection,
                out var quantityAfterCorrection, true, _dbConnection );

            if ( _svPozycje.CzyJestKorekta( entryId, _dbConnection ) == false )
            {
                var skonto = _svDokument.OdczytajSkontoZDokumentu( correctedInvoiceId );
                priceAfterCorrection = EntryCalculatorHelpers.ApplySkonto( priceAfterCorrection, skonto );
            }

            return new EntryPriceAndQuantityDto { NetUnitPrice = priceAfterCorrection, Quantity = quantityAfterCorrection };
        }

        /// <summary>
        /// Accepts "id" or "id|regenerationId", and any parts after the second are ignored. Any
        /// failure, including a null or non-numeric result, is rethrown as
        /// InvalidOperationException carrying the raw text.
        /// </summary>
        private static EntryCorrectionDto ParseResult( string result )
        {
            try
            {
                var values = result.Split( '|' );
                return new EntryCorrectionDto
                {
                    EntryId = int.Parse( values[0] ),
                    RegenerationEntryId = values.Length > 1 ? (int?)int.Parse( values[1] ) : null
                };
            }
            catch ( Exception ex )
            {
                throw new InvalidOperationException( "Failed to parse result, expected [int(|int)] got [" + result +
                                                     "]", ex );
            }
        }
    }
}
