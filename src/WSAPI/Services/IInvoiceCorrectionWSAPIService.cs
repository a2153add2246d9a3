/*
 * Returns a contractor's InvoiceCorrection list; the caller's IP string is passed in alongside the
 * contractor id.
 */
using SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Services
{
    interface IInvoiceCorrectionWSAPIService
    {
        /// <summary>
        /// podaj ID - numer kontrahetna
        /// </summary>
        IList<InvoiceCorrection> GetInvoiceCorrection(int ContractorId, string IP);
    }
}
