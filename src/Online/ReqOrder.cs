/*
 * Pairs an order line text with an integer index.
 */
using System;

namespace SelroTro.MotoDB.Online
{
    public class ReqOrder
    {
        public int Index { get; set; }
        public string OrderLine { get; set; }
    }
}
