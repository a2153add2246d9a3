/*
 * Returns a contractor's new invoices with their lines, marking each one in the download log first
 * as INPROGRESS and then as DONE. Header and line queries run on one connection opened per call,
 * while the log repository opens its own. A failure on any invoice ends the whole call with a
 * generic exception.
 */
using SelroTro.MotoDB.WSAPI.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB.WSAPI.Models;

namespace SelroTro.MotoDB.WSAPI.Services
{
    public class InvoiceWSAPIService : SVDBManager, IInvoiceWSAPIService
    {
        private IInvoiceRepository _repo;
        private IDownloadLogRepository _log;

        public IList<Invioce> GetInvoice(int ContractorId, string IP)
        {
            using (IDbConnection con = OpenConnection())
            {
                _repo = new InvoiceRepository(con);
                _log = new DownloadInvioceLogRepository();

                List<Invioce> result = new List<Invioce>();

                foreach (InvioceHeaderDto item in _repo.GetInvoice(ContractorId).ToList())
                {
                    Invioce iw = new Invioce(item);

                    try
                    {
                        // Only an invoice with no log row is fetched and returned; one that another
                        // request has logged in between is left to it. The INPROGRESS row is
                        // written before the fetch, so a failed fetch is undone in the catch.
                        if (_log.GetDownloadStatusInfo(item.ID).Status == DownloadStatus.NONE)
                        {
                            _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.INPROGRESS);
                            // For an invoice linked to another document, these are the linked
                            // document's lines, matching the amounts the header query took from
                            // it.
                            InvoiceEntryDto[] invoiceEntries = _repo.GetInvoiceEntries(item.ID);
                            iw.AddRange(invoiceEntries);

                            result.Add(iw);
                            _log.LockToDownload(item.ID, IP, ContractorId, DownloadStatus.DONE);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Invoices handled earlier in the loop keep their DONE rows, even though
                        // the result list is dropped.
                        _log.RemoveDownloadInfo(item.ID);
                        SVLog log = new SVLog();
                        log.ZapiszBlad("API.GetInvoice", String.Format("kontrId = {0}", ContractorId), ex);
                        // Only this message reaches the caller; ZapiszBlad stores the original
                        // error with the contractor id.
                        throw new Exception("Wstapił błąd pobierania faktur. skontaktuj się z Administratorem");
                    }
                }
                return result;
            }
        }
    }
}
