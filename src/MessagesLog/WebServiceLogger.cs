/*
 * Passes web-service log entries on to SVLog, filling unused text fields with empty strings and
 * adding the client address resolved by the injected IInternetProtocolProvider. Methods that read
 * the address take it from HttpContext.Current, so they need a current HTTP request. Only the
 * first overload can avoid this, and only when it is given a userHost.
 */
using SelroTro.MotoDB.Cls;
using System;
using System.Collections.Generic;
using System.Web;
using SelroTro.MotoDB.Online;

namespace SelroTro.MotoDB.MessagesLog
{
    public class WebServiceLogger : ProfiBiznesWS.IWebServiceLogger
    {
        private readonly IInternetProtocolProvider _protocolProvider;
        private readonly SVLog _svLog;

        public WebServiceLogger(IInternetProtocolProvider protocolProvider)
        {
            _protocolProvider = protocolProvider;
            _svLog = new SVLog();
        }

        /// <summary>
        /// A non-empty userHost is logged as given, without passing through the protocol provider.
        /// A null or empty userHost falls back to the request's address.
        /// </summary>
        public void ZapiszPytanieWsLog(List<CLZamowienie> lista_zam, int kontr_id, string metoda, string nr_przekierowanego, string guid, string zrodlo, string userHost)
        {
            string address = "";

            if (string.IsNullOrEmpty(userHost))
            {
                address = _protocolProvider.GetAddress(HttpContext.Current.Request.UserHostAddress);
            }
            else
            {
                address = userHost;
            }

            _svLog.ZapiszPytanieWsLog(lista_zam, "", "", metoda, kontr_id, address, nr_przekierowanego, guid, "", zrodlo);
        }

        /// <summary>
        /// Behaves like the overload above with userHost empty, so the address always comes from
        /// the request.
        /// </summary>
        public void ZapiszPytanieWsLog(List<CLZamowienie> lista_zam, int kontr_id, string metoda, string nr_przekierowanego, string guid, string zrodlo)
        {
            string address = _protocolProvider.GetAddress(HttpContext.Current.Request.UserHostAddress);

            _svLog.ZapiszPytanieWsLog(lista_zam, "", "", metoda, kontr_id, address, nr_przekierowanego, guid, "", zrodlo);
        }

        /// <summary>
        /// Logs raw question and answer text instead of orders, and passes no zrodlo argument.
        /// </summary>
        public void ZapiszPytanieWsLog(string pytanie, string odpowiedz, int kontr_id, string metoda, string nr_przekierowanego, string guid)
        {
            string address = _protocolProvider.GetAddress(HttpContext.Current.Request.UserHostAddress);

            _svLog.ZapiszPytanieWsLog(null, pytanie, odpowiedz, metoda, kontr_id, address, nr_przekierowanego, guid, "");
        }

        /// <summary>
        /// Reads no address, so it also works outside an HTTP request.
        /// </summary>
        public void ZapiszOdpowiedzWsLog(List<CLZamowienie> lista_zam)
        {
            _svLog.ZapiszOdpowiedzWsLog(lista_zam);
        }

        public void ZapiszPytOdpWsLog(List<string> pytanie, List<string> odpowiedz, int kontr_id, string metoda, string nr_przekierowanego, string guid)
        {
            string address = _protocolProvider.GetAddress(HttpContext.Current.Request.UserHostAddress);

            _svLog.ZapiszPytOdpWsLog(pytanie, odpowiedz, metoda, kontr_id, address, nr_przekierowanego, guid, "");
        }

        /// <summary>
        /// Passes errors straight to SVLog.ZapiszBlad.
        /// </summary>
        public void ZapiszWLoguBlad(string funkcja, string opis, Exception ex)
        {
            _svLog.ZapiszBlad(funkcja, opis, ex);
        }
    }
}
