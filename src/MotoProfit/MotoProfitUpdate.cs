/*
 * Pulls contract data from a REST contracts API and stores it keyed by SerwisNIP. The constructor
 * prepares the client and loads the fiks value from the database. UpdateMotoProfit then fetches
 * the contracts for that fiks and saves each one through SVKontrahent. Failures, including a
 * missing fiks or a failed fetch, are logged with SVLog and not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using SelroTro.Ogolne;
using RestSharp;
using Newtonsoft.Json;

namespace SelroTro.MotoDB.MotoProfit
{
    public class MotoProfitUpdate
    {
        private RestClient _client;
        // The contracts API address: setting "MotoProfitBaseURL", by default the production address.
        private static readonly string BASEURL = System.Configuration.ConfigurationManager.AppSettings["MotoProfitBaseURL"] ?? "https://contracts-api.example:86/";
        /// <summary>
        /// This path is relative to BASEURL, so the request becomes GET
        /// MotoProfit/GetContracts?fiks=&lt;fiks&gt;.
        /// </summary>
        private const string URL = "MotoProfit/GetContracts";
        private string _fiks;
        private SVLog _sv = new SVLog();

        public MotoProfitUpdate()
        {
            _sv.ZapiszLogOper("Tworzenia kontruktora dla MotoProfitUpdate", RodzajLogOp.INFORMACJA);
            _client = new RestClient(BASEURL);
            // This sets the protocols for the whole process through the static
            // ServicePointManager, not just for this client, before any request is sent.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls12;
            LoadFiksFromDataBase();
            _sv.ZapiszLogOper("Zakończenie pobierania numeru fiks", RodzajLogOp.INFORMACJA);
        }
        private void LoadFiksFromDataBase()
        {
            _fiks = new SVKontrahent().LoadFiksForMotoProfit();
        }

        /// <summary>
        /// Returns null when there is no fiks or the call reports an error. The error is logged
        /// here, so callers see only the null.
        /// </summary>
        private List<MotoProfitContract> GetMotoProfitContracts()
        {
            if (_fiks == null) { return null; }

            var request = new RestRequest(URL,Method.GET).AddQueryParameter("fiks", _fiks);
            var response = _client.Get<List<MotoProfitContract>>(request);
            if (response.ErrorMessage != null)
            {
                _sv.ZapiszBlad("GetMotoProfitContracts", "Błąd przy nawiązaniu połączenia z API MotoProfit", response.ErrorException);
                return null;
            }
            if (response == null) { return null; }
            return response.Data;
        }

        /// <summary>
        /// Any exception, whether from the fiks check, the fetch or a save, lands in the catch and
        /// is logged, and nothing reaches the caller. An empty list passes the null check and saves
        /// nothing.
        /// </summary>
        public void UpdateMotoProfit()
        {
            try
            {
           
                if (_fiks == null)
                {
                    throw new Exception("Fiks jest niepoprawny.");
                }
            
                SVKontrahent sve = new SVKontrahent();

                var contracts = GetMotoProfitContracts();
                if (contracts == null)
                {
                    throw new Exception("Pobrano pustą listę kontrahentów z API");
                }
                _sv.ZapiszLogOper("Sprawdzanie kontrahentów i ich aktualizacja", RodzajLogOp.INFORMACJA);
                foreach (var contract in contracts)
                {
                    // Each contract is stamped with the current local time. A failing save ends
                    // the loop, so later contracts are not saved in this run.
                    sve.SaveMotoProfit(contract.SerwisNIP, DateTime.Now, contract.Segment, contract.Przelicznik);
                }
                _sv.ZapiszLogOper("Zakończenie kontrahentów i ich aktualizacji", RodzajLogOp.INFORMACJA);
            }
            catch (Exception e)
            {

                _sv.ZapiszBlad("UpdateMotoProfit", "Błąd z API MotoProfit",e);
            }

          
        }
    }
}
