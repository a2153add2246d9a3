/*
 * Reads and writes orders (zamowienie) and their lines (pozycja_zamowienia) through Dapper on a
 * connection the caller supplies. Dapper binds the colon-prefixed parameters from anonymous
 * objects, and the column aliases let rows map by name onto Order, OrderLine and OrderWorthResult.
 * Lines with status -1 are left out of the worth sums and the cancel check. No method opens or
 * closes the connection or wraps a transaction around it.
 */
using Dapper;
using SelroTro.MotoDB.Orders.Entities;
using SelroTro.MotoDB.Orders.Models;
using SelroTro.MotoDB.Orders.Repositories.Queries;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Orders.Repositories
{
    public class OrderRepository
    {
        /// <summary>
        /// Every query shares this connection; its open state and its lifetime stay with the
        /// caller.
        /// </summary>
        private readonly IDbConnection _connection;

        public OrderRepository(IDbConnection connection)
        {
            _connection = connection;
        }

        public Order LoadOrder(int orderId)
        {
            const string query = @"
				SELECT kontr_id, numer, filia_id, kontr_id_zam, data_wyslania, status_zamowienia
				FROM zamowienie
				WHERE zam_id = :orderId";

            // QuerySingle throws when no order matches the id, or when more than one does.
            return _connection.QuerySingle<Order>(query, new {orderId});
        }

        public System.Collections.Generic.List<OrderLine> LoadLines(int orderId)
        {
            const string query = @"
				SELECT id AS OrderLineId, zam_id AS OrderId, art_id AS ArticleId, ilosc_zamowiona AS OrderedQuantity, cena AS ArticlePrice, ilosc_zrealizowana AS AccomplishedQuantity, status AS Status, ilosc AS TargetedQuantity
				FROM pozycja_zamowienia
				WHERE zam_id = :orderId";

            // An order with no lines gives an empty list.
            return _connection.Query<OrderLine>(query, new {orderId}).ToList();
        }

        public OrderWorthResult LoadOrderWorth(int orderId)
        {
            // The worth sums the targeted quantity times the price, and the cost sums the ordered
            // quantity times the purchase price; lines with status -1 are skipped.
            const string query = @"
				SELECT SUM (ilosc * cena) AS TotalWorth, SUM (ilosc_zamowiona * cena_zakupu) AS TotalCost
				FROM pozycja_zamowienia
				WHERE status <> '-1' AND zam_id = :orderId";

            return _connection.QuerySingle<OrderWorthResult>(query, new {orderId});
        }

        public bool CanCancelOrder(int orderId)
        {
            const string query = @"SELECT 1 FROM pozycja_zamowienia WHERE status <> '-1' AND zam_id = :orderId";

            // The query yields 1 when a line other than status -1 remains, and the default 0 when
            // none does; 0 converts to false and the negation turns it to true. An order with no
            // lines can therefore be cancelled.
            return !Convert.ToBoolean(_connection.QueryFirstOrDefault<int>(query, new {orderId}));
        }

        public int InsertOrder(OrderEntity order)
        {
            const string query = @"
				INSERT INTO zamowienie (kontr_id, numer, data_utworzenia, uzyt_id, guid, status_zamowienia, status_realizacji, filia_id, kontr_id_zam, data_wyslania)
				VALUES (:kontr_id, :numer, current_date, :uzyt_id, :guid, :status_zamowienia, :status_realizacji, :filia_id, :kontr_id_zam, :data_wyslania)
				RETURNING zam_id ";

            // RETURNING makes the new zam_id the scalar result; the database sets data_utworzenia
            // to current_date.
            return _connection.ExecuteScalar<int>(query,
                new
                {
                    kontr_id = order.SupplierId,
                    numer = order.RefNo,
                    uzyt_id = order.UserId,
                    guid = order.Guid,
                    status_zamowienia = order.OrderStatus,
                    status_realizacji = order.OrderExecutionStatus,
                    filia_id = order.BranchId,
                    kontr_id_zam = order.SupplierOrderId,
                    data_wyslania = order.SendData
                });
        }

        public int InsertLine(OrderLineEntity orderLine)
        {
            const string query = @"
				INSERT INTO pozycja_zamowienia (art_id, zam_id, ilosc, cena, status)
				VALUES(:art_id, :zam_id, :ilosc, :cena, :status)";

            // Writes TargetedQuantity into ilosc; this insert leaves out ilosc_zamowiona.
            return _connection.ExecuteScalar<int>(query,
                new
                {
                    art_id = orderLine.ArticleId,
                    zam_id = orderLine.OrderId,
                    ilosc = orderLine.TargetedQuantity,
                    cena = orderLine.ArticlePrice,
                    status = orderLine.OrderLineStatus
                });
        }

        public void UpdateLine(OrderLineEntity orderLine)
        {
            const string query = @"
				UPDATE pozycja_zamowienia
				SET ilosc = :ilosc, ilosc_zamowiona = :ilosc_zamowiona , zam_id = :zam_id, status = :status
				WHERE id = :id";

            // The update also rewrites zam_id, so passing a different OrderId moves the line to
            // that order.
            _connection.Execute(query,
                new
                {
                    ilosc = orderLine.TargetedQuantity,
                    ilosc_zamowiona = orderLine.OrderedQuantity,
                    zam_id = orderLine.OrderId,
                    status = orderLine.OrderLineStatus,
                    id = orderLine.OrderLineId
                });
        }

        public void UpdateOrderWorth(OrderWorthEntity order)
        {
            const string query = @"
				UPDATE zamowienie
				SET netto = :netto, wartosc = :wartosc
				WHERE zam_id = :zam_id";

            // TotalCost is stored in netto and TotalWorth in wartosc.
            _connection.Execute(query,
                new
                {
                    zam_id = order.OrderId,
                    wartosc = order.TotalWorth,
                    netto = order.TotalCost
                });
        }

        public void DeleteOrder(int orderId)
        {
            // Deletes only the zamowienie row; this method issues no delete on pozycja_zamowienia.
            _connection.Execute("DELETE FROM zamowienie WHERE zam_id = :orderId", new {orderId});
        }
    }
}
