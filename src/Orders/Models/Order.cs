/*
 * Holds an order row as OrderRepository.LoadOrder reads it, and Snapshot copies that row into an
 * OrderInfo. OrderInfo, with its nested supplier and buyer data, is the input that OrderFactory
 * and OrderService consume. The two enums hold the codes stored in the order's status columns.
 */
using System;

namespace SelroTro.MotoDB.Orders.Models
{
    public class Order
    {
        /// <summary>
        /// These property names match the selected column names, so Dapper's mapping in LoadOrder
        /// fills them by name; renaming a property leaves it unfilled.
        /// </summary>
        public DateTime? data_wyslania { get; set; }
        public int? kontr_id { get; set; }
        public string numer { get; set; }
        public int filia_id { get; set; }
        public int kontr_id_zam { get; set; }
        public int status_zamowienia { get; set; }

        /// <summary>
        /// Copies the buyer, the supplier, the number, the send date and the order status.
        /// </summary>
        public OrderInfo Snapshot() =>
            new OrderInfo
            {
                Buyer = new BuyerData { BranchId = filia_id },
                Supplier = new SupplierData
                {
                    SupplierId = kontr_id,
                    SupplierOrderId = kontr_id_zam
                },
                RefNo = numer,
                SendDate = data_wyslania,
                OrderStatus = status_zamowienia
            };

        public class OrderInfo
        {
            public string              RefNo       { get; set; }
            public SupplierData        Supplier    { get; set; }
            public BuyerData           Buyer       { get; set; }
            public DateTime?           SendDate    { get; set; }
            public int                 OrderStatus { get; set; }
        }

        public class SupplierData
        {
            public int?                SupplierId      { get; set; }
            public int                 SupplierOrderId { get; set; }
        }

        public class BuyerData
        {
            public int                 BranchId        { get; set; }
        }

        public enum OrderExecutionStatus
        {
            /// <summary>
            /// OrderFactory casts these values to char before they are stored in status_realizacji.
            /// </summary>
            Cancelled = 83,
            New = 78
        }
        
        public enum OrderStatus
        {
            /// <summary>
            /// OrderFactory keeps only Send; every other value, including Exported and
            /// NotConfirmed, is stored as NotSend.
            /// </summary>
            NotSend = 0,
            Send = 1,
            Exported = 2,
            NotConfirmed = 3
        }
    }
}
