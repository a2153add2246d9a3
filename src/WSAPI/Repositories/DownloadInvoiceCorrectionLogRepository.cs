/*
 * Adds nothing, so corrections are logged exactly like invoices, in the same table.
 */
namespace SelroTro.MotoDB
{
    namespace WSAPI.Repositories
    {
        class DownloadInvoiceCorrectionLogRepository : DownloadInvioceLogRepository
        {
        }
    }
}
