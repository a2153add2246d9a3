/*
 * Extends the purchase command with an indexed order-line list, a guid passed in directly, and two
 * lists filled while processing: int-tagged positions and ReqOrder positions. CopyImportantLists
 * makes this command share those two list instances with another, so later changes or
 * ClearLinkedList on either show in both.
 */
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Online
{
    public class PurchaseProductOnlineCommandExtension : PurchaseProductsOnlineCommand
    {
        public PurchaseProductOnlineCommandExtension(string fiks, string nr_kontrahenta_cyvedor, List<string> lista_nr_cyvedor_ilosc, bool odpowiedz_mp, string zrodlo, string uwagi_mco, bool odbior_osobisty, string userHost, List<ReqOrder> lista_nr_cyvedor_ilosc_ext, string guid)
            : base(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, odpowiedz_mp, zrodlo, uwagi_mco, odbior_osobisty, userHost, null)
        {
            ListaNrCyvedorIloscExt = lista_nr_cyvedor_ilosc_ext;
            // Runs after the base constructor's list-based SetGuid, so this value replaces any
            // GUID entry found there, even when guid is null.
            SetGuid(guid);
        }

        public List<ReqOrder> ListaNrCyvedorIloscExt { get; private set; }
        public List<Tuple<int, string>> ProcessedPositionsWithIndex { get; set; } = new List<Tuple<int, string>>();
        public List<ReqOrder> MixedStockLackPositions { get; set; } = new List<ReqOrder>();

        internal new void SetNewOrderList(List<string> result)
        {
            base.SetNewOrderList(result);
        }    

        internal void ClearLinkedList()
        {
            ProcessedPositionsWithIndex.Clear();
        }

        internal void CopyImportantLists(PurchaseProductOnlineCommandExtension ppo)
        {
            ProcessedPositionsWithIndex = ppo.ProcessedPositionsWithIndex;
            MixedStockLackPositions = ppo.MixedStockLackPositions;
        }
    }
}
