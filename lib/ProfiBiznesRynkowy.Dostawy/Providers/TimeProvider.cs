/*
 * Gives the machine's current local time to code that takes an ITimeProvider.
 */
using System;
using SelroTro.Ogolne.Abstractions;

namespace ProfiBiznesRynkowy.Dostawy.Providers
{
    /// <summary>The machine's clock.</summary>
    public class TimeProvider : ITimeProvider
    {
        public DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
