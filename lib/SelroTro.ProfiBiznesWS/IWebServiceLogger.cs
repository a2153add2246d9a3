/*
 * Contract for logging web-service traffic: a request given as order lines or as raw text, the
 * reply for order lines, paired request and reply lists, and errors with their exception.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.Cls;

namespace SelroTro.ProfiBiznesWS
{
    /// <summary>Logs web-service requests, replies and errors (ws_log).</summary>
    public interface IWebServiceLogger
    {
        void ZapiszPytanieWsLog(List<CLZamowienie> lista_zam, int kontr_id, string metoda, string nr_przekierowanego, string guid, string zrodlo, string userHost);
        /// <summary>
        /// Overload without the userHost argument.
        /// </summary>
        void ZapiszPytanieWsLog(List<CLZamowienie> lista_zam, int kontr_id, string metoda, string nr_przekierowanego, string guid, string zrodlo);
        void ZapiszPytanieWsLog(string pytanie, string odpowiedz, int kontr_id, string metoda, string nr_przekierowanego, string guid);
        void ZapiszOdpowiedzWsLog(List<CLZamowienie> lista_zam);
        /// <summary>
        /// Requests and replies arrive as two separate string lists.
        /// </summary>
        void ZapiszPytOdpWsLog(List<string> pytanie, List<string> odpowiedz, int kontr_id, string metoda, string nr_przekierowanego, string guid);
        void ZapiszWLoguBlad(string funkcja, string opis, Exception ex);
    }
}
