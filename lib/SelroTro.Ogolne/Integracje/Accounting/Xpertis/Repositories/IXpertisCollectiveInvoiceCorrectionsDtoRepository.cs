/*
 * Declares queries for a day's correction invoices, single and collective. Each header query
 * returns the headers for a date, and the matching entry query takes one header's id and returns
 * that document's aggregated lines.
 */
using System;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Invoice corrections, single and collective, of one day.</summary>
    public interface IXpertisCollectiveInvoiceCorrectionsDtoRepository
    {
        XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId);
        XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId);
    }
}
