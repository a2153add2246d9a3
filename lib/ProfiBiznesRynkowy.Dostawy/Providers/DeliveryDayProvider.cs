using System;
using ProfiBiznesRynkowy.Dostawy.Enums;

namespace ProfiBiznesRynkowy.Dostawy.Providers
{
    /// <summary>Finds the first date on or after a day that falls on a delivery's weekday.</summary>
    public class DeliveryDayProvider
    {
        public DayOfWeek ToDayOfWeek(DeliveryDayEnum day)
        {
            return day == DeliveryDayEnum.Sunday ? DayOfWeek.Sunday : (DayOfWeek)(int)day;
        }

        public DateTime NextDate(DateTime from, DeliveryDayEnum day)
        {
            int ahead = ((int)ToDayOfWeek(day) - (int)from.DayOfWeek + 7) % 7;
            return from.Date.AddDays(ahead);
        }
    }
}
