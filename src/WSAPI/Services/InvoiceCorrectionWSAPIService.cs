/*
 * Returns a contractor's new invoice corrections with their changed lines. Each one is logged as
 * INPROGRESS before its lines are read and as DONE once it is in the result. Header and line
 * queries share one connection per call, while the log repository uses its own. Corrections are
 * logged in the same table that the header query checks to exclude them.
 */
using SelroTro.MotoDB.WSAPI.Models;
using SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB.WSAPI.Repositories;
using Dapper;


namespace SelroTro.MotoDB.WSAPI.Services
{
    public class InvoiceCorrectionWSAPIService : SVDBManager, IInvoiceCorrectionWSAPIService
    {
        private IInvoiceCorrectionRepository _repo;
        private IDownloadLogRepository _log;


        public IList<InvoiceCorrection> GetInvoiceCorrection(int ContractorId, string IP)
        {
            using (IDbConnection con = OpenConnection())
            {
                _repo = new InvoiceCorrectionRepository(con);
                _log = new DownloadInvoiceCorrectionLogRepository();

                List<InvoiceCorrection> result = new List<InvoiceCorrection>();

                foreach (InvoiceCorrectionHeaderDto item in _repo.GetInvoiceCorrection(ContractorId).ToList())
                {
                    InvoiceCorrection corrections = new InvoiceCorrection(item);

                    try
                    {
                        // Only a correction with no log row is loaded and returned; one that another
                        // request has logged in between is left to it.
                        if (_log.GetDownloadStatusInfo(item.ID).Status == DownloadStatus.NONE)
                        {
                            _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.INPROGRESS);
                            // Lines are read with the shared connection opened above.
                            InvoiceCorrectionEntryDto[] korektaEntries = _repo.GetInvoiceCorrectionEntries(item.ID);
                            corrections.AddRange(korektaEntries);

                            result.Add(corrections);
                            _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.DONE);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Deleting the log row lets the correction be fetched again. The first
                        // failure ends the loop; corrections already marked DONE stay so, yet are
                        // not returned.
                        _log.RemoveDownloadInfo(item.ID);
                        SVLog log = new SVLog();
                        log.ZapiszBlad("API.GetInvoice", String.Format("kontrId = {0}", ContractorId), ex);
                        // The caller gets only this generic message; the original exception is
                        // kept in the error log with the contractor id.
                        throw new Exception("Wstapił błąd pobierania korekt. skontaktuj się z Administratorem");                        
                    }
                }
                return result;
            }
        }
    }
}
