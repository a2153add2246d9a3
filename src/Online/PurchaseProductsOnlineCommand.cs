/*
 * Holds the inputs of an online product purchase as read-only properties, apart from the price
 * list and the order lines, which SetNewOrderList can replace. The constructor also takes a guid
 * from the order lines; SetGuid(string) overwrites it and GetGuid reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Cls;

namespace SelroTro.MotoDB.Online
{
    public class PurchaseProductsOnlineCommand
    {
        public PurchaseProductsOnlineCommand(string fiks, string nr_kontrahenta_cyvedor, List<string> lista_nr_cyvedor_ilosc, bool odpowiedz_mp, string zrodlo, string uwagi_mco, bool odbior_osobisty, string userHost, List<Price> prices = null)
        {
            Fiks = fiks;
            NrKontrahentaCyvedor = nr_kontrahenta_cyvedor;
            ListaNrCyvedorIlosc = lista_nr_cyvedor_ilosc;
            OdpowiedzMp = odpowiedz_mp;
            Zrodlo = zrodlo;
            UwagiMco = uwagi_mco;
            OdbiorOsobisty = odbior_osobisty;
            UserHost = userHost;
            PricesList = prices;
            SetGuid(lista_nr_cyvedor_ilosc);
        }

        public string Fiks { get; private set; }
        public string NrKontrahentaCyvedor { get; private set; }
        public List<string> ListaNrCyvedorIlosc { get; private set; }
        public bool OdpowiedzMp { get; private set; }
        public string Zrodlo { get; private set; }
        public string UwagiMco { get; private set; }
        public bool OdbiorOsobisty { get; private set; }
        public string UserHost { get; private set; }

        private string Guid { get; set; }
        public List<Price> PricesList { get; set; }

        internal void SetNewOrderList(List<string> result)
        {
            ListaNrCyvedorIlosc = result;
        }

        public void SetGuid(List<string> s)
        {
            // Only an entry starting with GUID counts; more than one such entry makes
            // SingleOrDefault throw, and none leaves Guid unchanged.
            var guidPositionString = s.SingleOrDefault(w => w.StartsWith("GUID"));
            if (!string.IsNullOrEmpty(guidPositionString))
            { 
                // Takes the text after the first '|', e.g. "GUID|ab|c" gives "ab"; an entry
                // without '|' throws here.
                Guid = guidPositionString.Split('|')[1];
            }
        }

        public void SetGuid(string guid) => Guid = guid;

        public string GetGuid() => Guid;

    }
}
