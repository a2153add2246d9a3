using SelroTro.MotoDB.WSAPI.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Services
{
    /// <summary>
    /// Invoice service for a contractor and IP.
    /// </summary>
    interface IInvoiceWSAPIService
    {
        /// <summary>
        /// podaj ID - numer kontrahetna
        /// </summary>
        IList<Invioce> GetInvoice(int ContractorId, string IP);
    }
}
