/*
 * Adapts supplier request and response logging to the shared MessageLogger. Each request is
 * recorded under the OnlineSuppliers module with the interface id and method also turned into
 * text. The id it returns is what LogResponse later needs to attach the answer.
 */
using System.Web;

using Dapper;
using Devart.Data.PostgreSql;

using SelroTro.MotoDB.MessagesLog;
using OnlineSuppliers.Structures.Interfaces;
using OnlineSuppliers.Enums;

namespace SelroTro.MotoDB.OnlineSuppliers
{
    public class SupplierMessageLogger : IMessageLogger
    {

        /// <summary>
        /// One MessageLogger per instance, shared by both methods.
        /// </summary>
        MessageLogger messageLogger = new MessageLogger();
        public int LogRequest(int method, int supplierInterfaceId, string request, string guid = "", int pbrId = -1)
        {
            // The method "name" is just the number as text, while the interface name comes from
            // the SupplierInterfaces enum.
            return messageLogger.LogRequest(Modules.OnlineSuppliers, supplierInterfaceId, ((SupplierInterfaces)supplierInterfaceId).ToString(), method, method.ToString(), guid, pbrId, request);
        }

        #region [LogResponse]
        /// <summary>
        /// Zapisuje odpowiedź na żądanie otrzymane od dostawcy online.
        /// </summary>
        /// <param name="requestId">Idenytkator zażądania</param>
        /// <param name="requestResponse">Odpowiedź na żądanie</param>
        public void LogResponse(int requestId, string requestResponse)
        {
            // Only the response text is stored; the status is passed as null.
            messageLogger.LogResponse(requestId, status: null, response: requestResponse);
        }
        #endregion

    }
}
