/*
 * Marks a document's download as finished from any starting point and does nothing if it is
 * already past INPROGRESS. It always uses the goods issue log table, whatever the document type.
 */
using SelroTro.MotoDB.WSAPI.Repositories;

namespace SelroTro.MotoDB.WSAPI.Services
{
    public class DownloadLogService
    {
        public void SetDownloadStatusDone(int docId, string IP, int contractorId)
        {
            DownloadGoodsIssueLogRepository repo = new DownloadGoodsIssueLogRepository();            
            DownloadStatus status = repo.GetDownloadStatusInfo(docId).Status;

            // Both calls are needed here, because DONE only updates the row that INPROGRESS
            // inserts.
            if (status == DownloadStatus.NONE)
            {
                repo.LockToDownload(docId, IP, contractorId, DownloadStatus.INPROGRESS);
                repo.LockToDownload(docId, IP, contractorId, DownloadStatus.DONE);
            }

            if (status == DownloadStatus.INPROGRESS)
            {
                repo.LockToDownload(docId, IP, contractorId, DownloadStatus.DONE);
            }
        }
    }
}
