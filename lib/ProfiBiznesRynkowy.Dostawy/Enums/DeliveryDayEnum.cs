namespace ProfiBiznesRynkowy.Dostawy.Enums
{
    /// <summary>Day of the week a delivery route runs.</summary>
    public enum DeliveryDayEnum
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7
    }
}
