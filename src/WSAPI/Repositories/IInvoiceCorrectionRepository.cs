/*
 * Returns invoice correction headers for a contractor id, and the entries of one correction by its
 * id.
 */
using SelroTro.MotoDB.WSAPI.Models;
using SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection;

namespace SelroTro.MotoDB.WSAPI.Repositories
{
    interface IInvoiceCorrectionRepository
    {
        InvoiceCorrectionHeaderDto[] GetInvoiceCorrection(int ContractorId);
        InvoiceCorrectionEntryDto[] GetInvoiceCorrectionEntries(int invoiceCorrectionId);
    }
}
