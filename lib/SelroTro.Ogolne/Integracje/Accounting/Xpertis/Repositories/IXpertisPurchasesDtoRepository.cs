/*
 * Declares day queries for purchase invoices and returns to supplier. Each header query takes a
 * date, and the entry query paired with it takes the id of one header and returns that document's
 * aggregated lines.
 */
using System;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Purchase invoices (PZ) and returns to supplier of one day.</summary>
    public interface IXpertisPurchasesDtoRepository
    {
        XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId);
        XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime);
        XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId);
    }
}
