/*
 * Returns invoice headers for a contractor id, and the entries of one invoice by its id.
 */
using SelroTro.MotoDB.WSAPI.Models;
using System.Data.Common;

namespace SelroTro.MotoDB.WSAPI.Repositories
{
    interface IInvoiceRepository
    {
        InvioceHeaderDto[] GetInvoice(int ContractorId);
        InvoiceEntryDto[] GetInvoiceEntries(int invoiceId);
    }
}
