/*
 * Carries one inbound document with its user, confirmed flag and the position items to record in
 * history; NewDocNumber, when set, replaces DocumentNumber on update.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace SelroTro.MotoDB.InboundManagement.Models
{
    //Wszystkie dane do obsługi dostawy attr

    public class InboundSupply
    {
        public int Id { get; set; }
        public string DocumentNumber { get; set; }
        public string NewDocNumber { get; set; }
        public List<DraftItemsToSave> ItemsToSaves { get; set; }
        public int UserId { get; set; }
        public bool Confirmed { get; set; }

        /// <summary>
        /// One position entry; PositionId is the key the history queries match on.
        /// </summary>
        public class DraftItemsToSave
        {
            public int PositionId { get; set; }
            public string Prefix { get; set; }
            public string Index { get; set; }
            public double ConfirmedQuantity { get; set; }
            public string Comments { get; set; }
            public DiffAction DiffAction { get; set; }
        }
    }
}
