/*
 * Computes planned shipping dates for documents from a contractor's weekly delivery slots. A
 * slot's date is the number of days from today to its weekday, moved to the second slot when
 * today's slot time has passed, then joined with the time taken from MyTimeout.
 * ReplanedShipmentForDocument applies this to every document without a final date, and
 * ShouldDocBeenAdded picks which ones get the new date. Several steps pass through current-culture
 * date strings, so the parse formats depend on that culture's date layout.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelroTro.MotoDB.LogisticMinimum.Helpers
{
    public static class DateModifications
    {
        /// <summary>
        /// First throws if no slot has the given DeliveryId. Days are counted from this requested
        /// slot even if GenerateNewDate then switches slots; a switched id stays local here.
        /// </summary>
        public static DateTime SetFinalRouteDate(DateTime currentDateAndHour, MLContractor contractor, int currentDeliverId = 0)
        {
            var x = CountDayDifference(contractor.Shipments.First(f => f.DeliveryId == currentDeliverId), currentDateAndHour);

            return GenerateNewDate(currentDateAndHour, contractor.Shipments, ref currentDeliverId, x);
        }

        /// <summary>
        /// Like the overload above, but the final delivery id reaches the caller; the id is copied
        /// to del because a ref parameter cannot be captured in a lambda.
        /// </summary>
        public static DateTime SetFinalRouteDate(DateTime currentDateAndHour, MLContractor contractor, ref int currentDeliverId)
        {
            var del = currentDeliverId;
            var x = CountDayDifference(contractor.Shipments.First(f => f.DeliveryId == del), currentDateAndHour);

            return GenerateNewDate(currentDateAndHour, contractor.Shipments, ref currentDeliverId, x);
        }

        public static DateTime GenerateNewDate(DateTime currentDateAndHour, List<DeliveryDTO> shipments, ref int currentDeliveryId, int addDays)
        {
            var wantedDelivery = ChoseClosesShipmentIfMissedDate(currentDateAndHour, shipments, ref currentDeliveryId);

            return DateTime.Parse(GenerateNewDateString(currentDateAndHour, wantedDelivery, addDays));
        }

        public static DateTime GenerateNewDate(DateTime currentDateAndHour, DeliveryDTO shipments, int addDays)
        {
            var newDate = GenerateNewDateString(currentDateAndHour, shipments, addDays);

            // A dash means a yyyy-MM-dd date text, otherwise dd.MM.yyyy is expected; any other
            // layout makes ParseExact throw.
            if (newDate.Contains("-"))
            {
                return DateTime.ParseExact(newDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                return DateTime.ParseExact(newDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        private static DeliveryDTO ChoseClosesShipmentIfMissedDate(DateTime currentDateAndHour, List<DeliveryDTO> shipments, ref int currentDeliveryId)
        {
            var currentDel = currentDeliveryId;
            DeliveryDTO wantedDelivery = shipments.First(f => f.DeliveryId == currentDel);

            // The slot changes only when it falls on today's weekday and its time has passed; the
            // replacement is always the second list entry, and the ref id follows it. A single
            // slot is kept as is.
            if ((DeliveryDTODayIndexAdapter(wantedDelivery.DeliveryDay) == (int)currentDateAndHour.DayOfWeek) && (wantedDelivery.DeliveryTime < currentDateAndHour.TimeOfDay))
            {
                if(shipments.Count == 1)
                {
                    return shipments[0];
                }
                else
                {
                    currentDeliveryId = shipments[1].DeliveryId;
                    return shipments[1];
                }
            }
            else
            {
                return wantedDelivery;
            }
        }

        private static string GenerateNewDateString(DateTime currentDateAndHour, DeliveryDTO shipments, int addDays)
        {
            var dateDay = string.Empty;
            var timeHourStamp = string.Empty;

            // Zero or negative addDays leave the date unchanged.
            if (addDays > 0)
            {
                dateDay = currentDateAndHour.AddDays(addDays).ToString();
            }
            else
            {
                dateDay = currentDateAndHour.ToString();
            }

            // The time is the text after the first dot, e.g. 1.14:30:00 gives 14:30:00; with no
            // dot IndexOf returns -1 and the whole text is used.
            timeHourStamp = shipments.MyTimeout.Substring(shipments.MyTimeout.IndexOf(".") + 1);

            // Relies on the culture text putting the date before the time with a space between.
            return dateDay.Substring(0, dateDay.IndexOf(' ')) + " " + timeHourStamp;
        }

        public static int CountDayDifference(DeliveryDTO closestShipment, DateTime currentDateAndHour)
        {
            // Both sides use DayOfWeek numbering. Slot Monday (1) on a Friday (5) gives -4,
            // wrapped to 3; a slot on today's weekday gives 0, not 7.
            int dayDiff = DeliveryDTODayIndexAdapter(closestShipment.DeliveryDay) - (int)currentDateAndHour.DayOfWeek;

            if (dayDiff < 0)
            {
                dayDiff = 7 + dayDiff;
            }

            return dayDiff;
        }

        private static int DeliveryDTODayIndexAdapter(DeliveryDayEnum source)
        {
            // Unlisted values map to 0, the same as DayOfWeek.Sunday.
            int result = 0;

            switch (source)
            {
                case DeliveryDayEnum.Monday:
                    result = 1;
                    break;
                case DeliveryDayEnum.Tuesday:
                    result = 2;
                    break;
                case DeliveryDayEnum.Wednesday:
                    result = 3;
                    break;
                case DeliveryDayEnum.Thursday:
                    result = 4;
                    break;
                case DeliveryDayEnum.Friday:
                    result = 5;
                    break;
                case DeliveryDayEnum.Saturday:
                    result = 6;
                    break;
                default:
                    break;
            }

            return result;
        }

        public static void UpdateDocumentsDate(ref List<MLDocument> docs)
        {
            if(docs.Count < 2)
            {
                return;
            }

            // The second-to-last document is the template; a list of fewer than two returns before
            // this.
            var forChosing = docs[docs.Count - 2];

            foreach (var d in docs)
            {
                if (!d.FinalDate.HasValue)
                {
                    if (!d.FinalRouteId.HasValue)
                    {
                        // The whole calendar date is compared, not only the day of month.
                        if (d.CreatedDate.Date >= DateTime.Now.Date)
                        {
                            // A document takes the template's values only without final date and
                            // route, created today or later, and with the template's route and
                            // delivery ids.
                            if (d.CurrentRouteId == forChosing.CurrentRouteId && d.CurrentDeliveryId == forChosing.CurrentDeliveryId)
                            {
                                d.FinalDate = forChosing.FinalDate;
                                d.FinalRouteId = forChosing.FinalRouteId;
                            }
                        }
                    }
                }
            }
        }

        public static void ReplanedShipmentForDocument(List<MLDocument> source, MinLogicInput input, MLContractor contractor)
        {
            // The filter is materialized first, so the documents to replan are fixed at the start.
            foreach (var doc in source.Where(w => !w.FinalDate.HasValue).ToList())
            {
                int currentDeliveryId = doc.CurrentDeliveryId;
                // The ref call may move the delivery id to another slot; it is stored only if the
                // document is accepted below.
                var expectedSh = SetFinalRouteDate(input.CurrentDate, contractor, ref currentDeliveryId);

                if(ShouldDocBeenAdded(doc, contractor, input, expectedSh))
                {
                    doc.ExpectedShippingDate = expectedSh;
                    doc.ShouldBeUpdated = true;
                    doc.CurrentDeliveryId = currentDeliveryId;
                }
            }
        }

        public static DateTime GenerateClosesShippingDateAndHour(DateTime currentDate, TimeSpan shippingDate)
        {
            // A dashed year-first short date is rewritten with dots to fit yyyy.MM.dd; other text
            // must already be dd.MM.yyyy. The TimeSpan must be under one day without fractions to
            // match HH:mm:ss.
            string format = "dd.MM.yyyy HH:mm:ss";
            var finalDateString = currentDate.ToShortDateString() + " " + shippingDate.ToString();

            if (finalDateString.Contains("-"))
            {
                finalDateString = finalDateString.Replace("-", ".");
                format = "yyyy.MM.dd HH:mm:ss";
            }

            return DateTime.ParseExact(finalDateString, format, CultureInfo.InvariantCulture);
            
        }

        /// <summary>
        /// Branches are tried in order. A document is taken when its stored date is before the new
        /// one, when it uses a slot other than the first and its stored date has passed, when it
        /// was created before today, when it has no stored date, or when the stored date equals the
        /// new one and has passed.
        /// </summary>
        private static bool ShouldDocBeenAdded(MLDocument doc, MLContractor contractor, MinLogicInput input, DateTime expectedSh)
        {
            bool result = false;

            if(doc.ExpectedShippingDate < expectedSh && !doc.FinalDate.HasValue)
            {
                result = true;
            }
            else if (doc.CurrentDeliveryId != contractor.Shipments[0].DeliveryId && (!doc.FinalDate.HasValue && doc.ExpectedShippingDate < input.CurrentDate))
            {
                result = true;
            }
            else if (!doc.FinalDate.HasValue && doc.CreatedDate.Date < input.CurrentDate.Date)
            {
                result = true;
            }
            else if(doc.ExpectedShippingDate == null)
            {
                result = true;
            }
            else if (!doc.ShouldBeUpdated && !doc.FinalDate.HasValue && (doc.ExpectedShippingDate == expectedSh && (input.CurrentDate > doc.ExpectedShippingDate)))
            {
                result = true;
            }
            else if (!doc.FinalDate.HasValue && (doc.ExpectedShippingDate == expectedSh && (input.CurrentDate > doc.ExpectedShippingDate)))
            {
                result = true;
            }

            return result;
        }
    }
}
