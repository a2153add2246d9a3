/*
 * Exercises the logistic-minimum layer both against the database and as pure helpers. The first
 * test seeds two goods-issue documents, only one of which has a delivery row. It then walks that
 * document through listing, saving a final route, reassigning its shipment and looking up its
 * contractor, and the steps must run in this order because each assertion reads the state the
 * previous call left. The second test builds an in-memory contractor with three shipment slots and
 * checks slot selection, day counting, route naming and the merge of documents flagged for update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Enums;
using SelroTro.MotoDB.LogisticMinimum.Helpers;
using SelroTro.MotoDB.LogisticMinimum.Models;
using SelroTro.MotoDB.LogisticMinimum.Service;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Logistic minimum: contractor 96031, goods-issue documents 96031..96032.
    public class LogisticMinimumTests
    {
        [Fact]
        public void DocumentsHandler_ListsUnshippedDocumentsAndSavesRoutes()
        {
            // Delivery rows are deleted before their documents, so every rerun starts from the
            // same state.
            Db.Exec("delete from dokument_mag_dostawy where dokmag_id between 96031 and 96032; delete from dokument_mag where dokmag_id between 96031 and 96032");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, kontr_id, netto, vat, data_wystawienia) values (96031, 'WZ/96031', 'W', 96031, 100, 23, now()), (96032, 'WZ/96032', 'W', 96031, 5, 1, now())");
            Db.Exec("insert into dokument_mag_dostawy (dokmag_id, dost_id, tr_id, spodziewany_wyjazd) values (96031, 5, 7, now() + interval '1 day')");
            var h = new MLDocumentsHandler();

            var doc = Assert.Single(h.GetUnshippedDocuments(96031, DateTime.Now.AddDays(-10))); // 96032 has no delivery row
            Assert.Equal("WZ/96031", doc.DocumentName);
            // Gross value is netto plus vat: 100 + 23 = 123.
            Assert.Equal(123m, doc.GrossValue);
            Assert.Equal(7, doc.CurrentRouteId);
            Assert.Equal(5, doc.CurrentDeliveryId);
            // Before a final route is saved the document does not count as shipped; saving one
            // below flips this to true.
            Assert.False(h.CheckIfDocumentIsAlreadyShipped("WZ/96031"));

            doc.FinalRouteId = 8;
            doc.FinalDate = DateTime.Today.AddDays(1);
            h.SaveFinalDateAndRoute(new List<MLDocument> { doc });
            Assert.True(h.CheckIfDocumentIsAlreadyShipped("WZ/96031"));
            Assert.Equal(8, Db.Scalar<int>("select tr_id_final from dokument_mag_dostawy where dokmag_id = 96031"));

            // The query below shows 6 landing in dost_id, 9 in tr_id and the label in
            // trasa_odbior.
            h.UpdateDocumentShipment(new List<MLDocumentUpdateShipment> { new MLDocumentUpdateShipment(96031, 5, 9, 6, "R9 08:30 Trasa", DateTime.Today.AddDays(2)) });
            // Reassigning the shipment clears the shipped state that saving the final route had
            // set.
            Assert.False(h.CheckIfDocumentIsAlreadyShipped("WZ/96031"));
            Assert.Equal("6|9|R9 08:30 Trasa", Db.Scalar<string>("select d.dost_id || '|' || d.tr_id || '|' || m.trasa_odbior from dokument_mag_dostawy d join dokument_mag m on m.dokmag_id = d.dokmag_id where d.dokmag_id = 96031"));

            var ch = new MLContractorHandler();
            Assert.Equal(96031, ch.GetContractorIdByDocumentName("WZ/96032"));
            // An unknown document name yields -1 rather than an exception.
            Assert.Equal(-1, ch.GetContractorIdByDocumentName("WZ/BRAK-96031"));
        }

        /// <summary>
        /// Two Wednesday slots (08:30 and 14:00) and one Friday slot; the tests below index this
        /// list by position, so its order matters.
        /// </summary>
        static MLContractor Contractor() => new MLContractor
        {
            ContractorID = 96031,
            Shipments = new List<DeliveryDTO>
            {
                new DeliveryDTO { DeliveryId = 1, RouteId = 11, RouteSymbol = "R1", DeliveryName = "Rano", DeliveryDay = DeliveryDayEnum.Wednesday, DeliveryTime = new TimeSpan(8, 30, 0), MyTimeout = "08:30:00" },
                new DeliveryDTO { DeliveryId = 2, RouteId = 12, RouteSymbol = "R2", DeliveryName = "Popoludnie", DeliveryDay = DeliveryDayEnum.Wednesday, DeliveryTime = new TimeSpan(14, 0, 0), MyTimeout = "14:00:00" },
                new DeliveryDTO { DeliveryId = 3, RouteId = 13, RouteSymbol = "R3", DeliveryName = "Piatek", DeliveryDay = DeliveryDayEnum.Friday, DeliveryTime = new TimeSpan(9, 0, 0), MyTimeout = "09:00:00" },
            }
        };

        [Fact]
        public void PlanningHelpers_ChooseNextSlotAndRouteName()
        {
            // 2026-03-11 is a Wednesday, so at 07:00 slot 1 (08:30) is still ahead and slot 3
            // falls two days later on Friday the 13th.
            var wednesday = new DateTime(2026, 3, 11, 7, 0, 0);
            var c = Contractor();
            Assert.Equal(new DateTime(2026, 3, 11, 8, 30, 0), DateModifications.SetFinalRouteDate(wednesday, c, 1));
            Assert.Equal(new DateTime(2026, 3, 13, 9, 0, 0), DateModifications.SetFinalRouteDate(wednesday, c, 3));

            // the morning slot has passed: the second shipment of the list is taken
            int delivery = 1;
            // At 10:00 the 08:30 slot is gone; given delivery 1, the ref overload returns 14:00 on
            // the same day.
            Assert.Equal(new DateTime(2026, 3, 11, 14, 0, 0), DateModifications.SetFinalRouteDate(wednesday.AddHours(3), c, ref delivery));
            Assert.Equal(2, Assert.Single(c.Shipments, s => s.DeliveryId == 2).DeliveryId);

            // Wednesday to the Friday slot is 2 days; from Sunday (wednesday + 4) the count wraps
            // through the week to 5.
            Assert.Equal(2, DateModifications.CountDayDifference(c.Shipments[2], wednesday));
            Assert.Equal(5, DateModifications.CountDayDifference(c.Shipments[2], wednesday.AddDays(4))); // Sunday -> Friday
            // The name joins the route symbol, the time as HH:mm and the delivery name with
            // spaces.
            Assert.Equal("R1 08:30 Rano", CollectionHelper.GetShipmentName(c.Shipments[0]));

            var docs = new List<MLDocument>
            {
                new MLDocument { DocumentId = 1, ExpectedShippingDate = wednesday, ShouldBeUpdated = true },
                new MLDocument { DocumentId = 2, ExpectedShippingDate = wednesday, ShouldBeUpdated = false },
            };
            // Only documents with ShouldBeUpdated survive the merge; the survivor takes its
            // ExpectedShippingDate as FinalDate and route 11, the RouteId of the first shipment.
            var merged = CollectionHelper.MergeListBeforeMLUpdate(docs, ref c);
            var m = Assert.Single(merged);
            Assert.Equal(wednesday, m.FinalDate);
            Assert.Equal(11, m.FinalRouteId);
        }
    }
}
