/*
 * Builds the order entity that a cancellation produces, either as a reordered order or as a
 * cancelled one.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Orders.Entities;
using SelroTro.MotoDB.Orders.Factories;
using static SelroTro.MotoDB.Orders.Models.Order;
using SelroTro.MotoDB.Sprzedaz;

namespace SelroTro.MotoDB.Orders.Services
{
    public class OrderService
    {
        public static OrderEntity CreateCancellationOrder(OrderInfo orderInfo, int userId, bool canReorder, PgSqlConnection connection)
        {
            // With canReorder, the new order takes a fresh number from PobierzNumer using 'E' and
            // the buyer's branch. Otherwise the source number gets the cancelled suffix, and that
            // step throws if the source number is null or empty.
            var orderEntity = canReorder 
                ? OrderFactory.NewOrder(userId, orderInfo, new SVZamowienie().PobierzNumer('E', orderInfo.Buyer.BranchId, connection))
                : OrderFactory.CancelledOrder(userId, orderInfo, Models.CancelledOrderRefNo.Create(orderInfo.RefNo).RefNo);

            // The send date is always copied from the source info, as the factories also do.
            orderEntity.SendData = orderInfo.SendDate;

            return orderEntity;
        }
    }
}
