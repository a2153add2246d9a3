using SelroTro.MotoDB.WSAPI.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Services
{
    /// <summary>
    /// usługa wydań
    /// </summary>
    interface IGoodsIssueWSAPIService<T>
    {
        /// <summary>
        /// podaj ID - numer kontrahetna
        /// </summary>
        IList<T> GetGoodsIssue(int ContractorId, string IP, bool downloadLocker);
    }
    

}
