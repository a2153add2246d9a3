/*
 * Keeps download log rows for sales documents in dokument_sp_pobrane, keyed by doksp_id, with
 * time, client address, contractor and a one-char status. LockToDownload inserts the row for
 * INPROGRESS and updates its status for DONE, ignoring other statuses. GetDownloadStatusInfo reads
 * the row and RemoveDownloadInfo deletes it. The correction log repository inherits all of this,
 * so invoices and corrections share this table and the status of one id. Each method uses its own
 * connection from OpenConnection.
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
        class DownloadInvioceLogRepository : SVDBManager, IDownloadLogRepository
        {            
            /// <summary>
            /// Returns true in every case; errors come only as exceptions. Call with INPROGRESS
            /// before DONE, because DONE updates the row that INPROGRESS creates.
            /// </summary>
            public bool LockToDownload(int invioceId, string IP, int ContractorId, DownloadStatus status)
            {
                if (status == DownloadStatus.INPROGRESS)
                {
                    LogDownloadInProgress(invioceId, IP, ContractorId);
                }

                if (status == DownloadStatus.DONE)
                {
                    LogDownloadDone(invioceId);
                }

                return true;
            }

            public void RemoveDownloadInfo(int invoiceId)
            {
                var query = @"delete from mbiz.dokument_sp_pobrane where doksp_id = :dokId";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new { dokId = invoiceId });
                }
            }

            protected void LogDownloadDone(int invioceId)
            {
                // With no existing row, this update changes nothing and raises no error.
                var query = @"update dokument_sp_pobrane set status_pob = :status where doksp_id = :dokID";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new
                    {
                        dokID = invioceId,
                        status = Convert.ToChar(DownloadStatus.DONE)
                    });
                }
            }

            protected void LogDownloadInProgress(int invioceId, string IP, int ContractorId)
            {
                // current_timestamp is evaluated by the database at insert time.
                var query = @"insert into dokument_sp_pobrane(doksp_id, data_pobrania, ip_pobrania, kontr_id, status_pob)
                                                 values
                                        (:id, current_timestamp, :ip, :idKontr, :status)";

                using (IDbConnection con = OpenConnection())
                {
                    con.Execute(query, new
                    {
                        id = invioceId,
                        ip = IP,
                        idKontr = ContractorId,
                        status = Convert.ToChar(DownloadStatus.INPROGRESS)
                    });
                }
            }

            public DownloadStatusLog GetDownloadStatusInfo(int invoiceId)
            {
                var query = @"select data_pobrania as Date,
                                  ip_pobrania as IP,
                                  status_pob  as cStatus
                        from dokument_sp_pobrane where doksp_id = :dokid";

                using (IDbConnection con = OpenConnection())
                {
                    // Throws if the document has more than one log row. No row yields null, which
                    // is handled below.
                    var result = con.QuerySingleOrDefault<DownloadStatusLog>(query, new { dokid = invoiceId });

                    // No row means the document was never logged, so it is reported as NONE.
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
