/*
 * Records a download log row for each goods issue document in dokument_mag_pobrane, holding time,
 * client address, contractor and a one-char status. LockToDownload is the write entry point:
 * INPROGRESS inserts the row, DONE updates its status, and any other status writes nothing.
 * GetDownloadStatusInfo reads the row back and RemoveDownloadInfo deletes it. Every method opens
 * and disposes its own connection through the inherited OpenConnection, so these writes are not
 * part of a caller's connection.
 */
using Dapper;
using SelroTro.MotoDB.WSAPI.Models;
using System;
using System.Data;
using System.Linq;
namespace SelroTro.MotoDB
{
    namespace WSAPI.Repositories
    {
        class DownloadGoodsIssueLogRepository : SVDBManager, IDownloadLogRepository
        {
            /// <summary>
            /// Always returns true; failures surface only as exceptions from the database call.
            /// DONE must follow an earlier INPROGRESS call, because the DONE step only updates an
            /// existing row.
            /// </summary>
            public bool LockToDownload(int goodsIssueId, string IP, int ContractorId, DownloadStatus status)
            {
                if(status == DownloadStatus.INPROGRESS)
                {
                    LogDownloadInProgress(goodsIssueId, IP, ContractorId);
                }

                if(status == DownloadStatus.DONE)
                {
                    LogDownloadDone(goodsIssueId);
                }

                return true;
            }

            public void RemoveDownloadInfo(int goodsIssueId)
            {
                var query = @"delete from mbiz.dokument_mag_pobrane where dokmag_id = :dokId";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new { dokId = goodsIssueId });
                }
            }

            private void LogDownloadDone(int goodsIssueId)
            {
                // When the document has no row, this update matches nothing and the ignored row
                // count is zero, so the call succeeds silently.
                var query = @"update dokument_mag_pobrane set status_pob = :status where dokmag_id = :dokID";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new
                    {
                        dokID = goodsIssueId,
                        status = Convert.ToChar(DownloadStatus.DONE)
                    });
                }
            }

            private void LogDownloadInProgress(int goodsIssueId, string IP, int ContractorId)
            {
                // The timestamp comes from the database at insert time, not from the web server.
                var query = @"insert into dokument_mag_pobrane(dokmag_id, data_pobrania, ip_pobrania, kontr_id, status_pob)
                                                 values
                                        (:id, current_timestamp, :ip, :idKontr, :status)";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new
                    {
                        id = goodsIssueId,
                        ip = IP,
                        idKontr = ContractorId,
                        status = Convert.ToChar(DownloadStatus.INPROGRESS)
                    });
                }
            }

            public DownloadStatusLog GetDownloadStatusInfo(int goodsIssueId)
            {
                var query = @"select data_pobrania as Date,
                                  ip_pobrania as IP,
                                  status_pob  as cStatus
                        from dokument_mag_pobrane where dokmag_id = :dokid";

                using (IDbConnection con = OpenConnection())
                {
                    // Dapper's QuerySingleOrDefault throws if more than one row matches the
                    // document id; no row gives null.
                    var result = con.QuerySingleOrDefault<DownloadStatusLog>(query, new { dokid = goodsIssueId });

                    // A document with no log row is reported as NONE, with a default Date and a
                    // null IP.
                    if (result == null)
                    {
                        result = new DownloadStatusLog();
                        result.Status = DownloadStatus.NONE;
                    }
                    return result;
                }
            }
        }
    }
}
