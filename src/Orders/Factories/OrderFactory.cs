/*
 * Builds the OrderEntity that OrderRepository.InsertOrder writes, starting from an order snapshot.
 * Both methods copy the supplier, branch, user, reference number and send date the same way, and
 * they store any order status other than Send as NotSend. They differ only in the Guid and the
 * execution status.
 */
using SelroTro.MotoDB.Orders.Entities;
using SelroTro.MotoDB.Orders.Models;
using static SelroTro.MotoDB.Orders.Models.Order;
using System;

namespace SelroTro.MotoDB.Orders.Factories
{
    public class OrderFactory
    {
        /// <summary>
        /// OrderService calls this when the order cannot be reordered; the refNo it passes is the
        /// source number with the cancelled suffix, and the execution status is the Cancelled code
        /// cast to char.
        /// </summary>
        public static OrderEntity CancelledOrder(int userId, OrderInfo orderInfo, string refNo) 
            => new OrderEntity
            {
                SupplierId          = orderInfo.Supplier.SupplierId,
                OrderStatus         = orderInfo.OrderStatus == (int)Order.OrderStatus.Send ? orderInfo.OrderStatus : (int)Order.OrderStatus.NotSend,
                BranchId            = orderInfo.Buyer.BranchId,
                SupplierOrderId     = orderInfo.Supplier.SupplierOrderId,
                UserId              = userId,
                RefNo               = refNo,
                SendData            = orderInfo.SendDate,
                Guid                = null, //Do zamówień anulowanych nie ma potrzeby przesyłać GUID'a, ponieważ następuje dalszy ich zapis do bazy.
                OrderExecutionStatus = (char)Order.OrderExecutionStatus.Cancelled
            };

        /// <summary>
        /// Gives the order a fresh random GUID string and the New execution status; for example, a
        /// snapshot with OrderStatus 2 (Exported) is stored with 0 (NotSend).
        /// </summary>
        public static OrderEntity NewOrder(int userId, OrderInfo orderInfo, string refNo) 
            => new OrderEntity
            {
                SupplierId          = orderInfo.Supplier.SupplierId,
                OrderStatus         = orderInfo.OrderStatus == (int)Order.OrderStatus.Send ? orderInfo.OrderStatus : (int) Order.OrderStatus.NotSend,
                BranchId            = orderInfo.Buyer.BranchId,
                SupplierOrderId     = orderInfo.Supplier.SupplierOrderId,
                UserId              = userId,
                RefNo               = refNo,
                SendData            = orderInfo.SendDate,
                Guid                = Guid.NewGuid().ToString(),
                OrderExecutionStatus = (char)Order.OrderExecutionStatus.New
            };
    }
}
