/*
 * Declares day queries for receipts and receipt corrections, each pairing a header query with an
 * entry query.
 */
using System;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Receipts and receipt corrections of one day.</summary>
    public interface IXpertisReceiptsDtoRepository
    {
        XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime);
        /// <summary>
        /// This takes the date rather than a receipt id, so its lines come per day, not per
        /// receipt.
        /// </summary>
        XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime);
        XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime);
    }
}
