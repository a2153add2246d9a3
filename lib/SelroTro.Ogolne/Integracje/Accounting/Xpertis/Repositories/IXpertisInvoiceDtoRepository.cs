using System;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Sales invoices of one day and their totals per VAT rate.</summary>
    public interface IXpertisInvoiceDtoRepository
    {
        XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId);
    }
}
