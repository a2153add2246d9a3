/*
 * Holds one order row as OrderFactory fills it and OrderRepository.InsertOrder writes it; SendData
 * goes to the data_wyslania column and OrderExecutionStatus to status_realizacji.
 */
using System;

namespace SelroTro.MotoDB.Orders.Entities
{
    public class OrderEntity
    {
        public int?                     SupplierId { get; set; }
        public string                   RefNo { get; set; }
        public int                      UserId { get; set; }
        public int                      BranchId { get; set; }
        public int                      SupplierOrderId { get; set; }
        public string                   Guid { get; set; }
        public int                      OrderStatus { get; set; }
        public char                     OrderExecutionStatus { get; set; }
        public DateTime?                SendData { get; set; }
    }
}
