using Dapper;
using SelroTro.MotoDB.WSAPI.Models;

namespace SelroTro.MotoDB.WSAPI.Repositories
{
    /// <summary>
    /// wartości wejścowe bazy danch (propert status)
    /// </summary>
    public enum DownloadStatus
    { 
        /// <summary>
        /// Each value is the character code of the letter stored in the status column. Keep the
        /// numbers equal to those codes.
        /// </summary>
        NONE = 78,      // N bez informacji
        INPROGRESS = 90,    // Z w trakcie
        DONE = 87       // W zakończono
    }

    public interface IDownloadLogRepository
    {
        /// <summary>
        /// Returns false when the lock for this download cannot be taken.
        /// </summary>
        bool LockToDownload(int Id, string IP, int ContractorId, DownloadStatus status);
        void RemoveDownloadInfo(int Id);
        /// <summary>
        /// Reads the current status of a download.
        /// </summary>
        DownloadStatusLog GetDownloadStatusInfo(int Id);
    }
}
