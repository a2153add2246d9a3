/*
 * Returns a contractor's new goods issue documents with their lines and records each one as
 * downloaded. Headers and lines come through one connection opened per call, while the log
 * repository opens its own. With downoadLocker false no log rows are written, so the same
 * documents stay eligible on later calls. Any failure aborts the whole call, but documents
 * finished earlier in the loop keep their DONE rows.
 */
using SelroTro.MotoDB.WSAPI.Models;
using SelroTro.MotoDB.WSAPI.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.WSAPI.Services
{
    public class GoodsIssueWSAPIService : SVDBManager, IGoodsIssueWSAPIService<GoodsIssue>
    {
        private IGoodsIssueRepository _repo;
        private IDownloadLogRepository _log;
        
        public IList<GoodsIssue> GetGoodsIssue(int ContractorId, string IP, bool downoadLocker = true)
        {            
            using (IDbConnection con = OpenConnection())
            {
                // _repo and _log are replaced at the start of every call and used only inside it.
                _repo = new GoodsIssueRepository(con);
                _log = new DownloadGoodsIssueLogRepository();

                List<GoodsIssue> result = new List<GoodsIssue>();

                foreach (GoodsIssueHeaderDto item in _repo.GetGoodsIssue(ContractorId).ToList())
                {
                    GoodsIssue gi = new GoodsIssue(item);
                    bool heldByOther = false;

                    try
                    {
                        // The header query already skips documents with any log row, so a status
                        // other than NONE here means another request logged the document after
                        // that query ran.
                        DownloadStatus status = _log.GetDownloadStatusInfo(item.ID).Status;

                        if (status == DownloadStatus.INPROGRESS)
                        {
                            // This is thrown inside the try; the catch below keeps the log row
                            // of the document that is being downloaded.
                            heldByOther = true;
                            throw new Exception("Dokument jest aktualnie pobierany.");
                        }

                        if (status == DownloadStatus.NONE)
                        {
                            if (downoadLocker)
                            {
                                _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.INPROGRESS);
                            }
                            gi.AddEntries(_repo.GetGoodsIssueEntries(item.ID));
                        }

                        result.Add(gi);

                        if (downoadLocker)
                        {
                            _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.DONE);
                        }
                    }
                    catch(Exception ex)
                    {
                        if (downoadLocker && !heldByOther)
                        {
                            // Deleting the document's log row makes it eligible again; this is
                            // skipped when another request holds it.
                            _log.RemoveDownloadInfo(item.ID);
                        }
                        SVLog log = new SVLog();
                        // The original exception is recorded here with the contractor id; callers
                        // see only the generic message thrown next.
                        log.ZapiszBlad("API.GetGoodsIssue", String.Format("kontrId = {0}", ContractorId), ex);
                        throw new Exception("Wstapił błąd pobierania dokumentow magazynowych. skontaktuj się z Administratorem");
                    }
                }
                return result;
            }
        }
    }
}
