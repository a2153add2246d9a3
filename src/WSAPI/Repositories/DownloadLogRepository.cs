/*
 * Picks a log repository by document type once, in the constructor, and forwards each call to it
 * unchanged. For a type the factory does not know, _repo is null and every method then throws
 * NullReferenceException.
 */
using SelroTro.MotoDB.WSAPI.Models;

namespace SelroTro.MotoDB
{
    namespace WSAPI.Repositories
    {
        public class DownloadLogRepository : IDownloadLogRepository
        {
            private IDownloadLogRepository _repo;

            public DownloadLogRepository(string dokType)
            {
                _repo = new DownloadLogRepositoryFactory(dokType).Get();               
            }

            public DownloadStatusLog GetDownloadStatusInfo(int Id)
            {
                return _repo.GetDownloadStatusInfo(Id);
            }

            public bool LockToDownload(int id, string IP, int contractorId, DownloadStatus status)
            {
                return _repo.LockToDownload(id, IP, contractorId, status);
            }

            public void RemoveDownloadInfo(int Id)
            {
                _repo.RemoveDownloadInfo(Id);
            }
        }
    }
}
