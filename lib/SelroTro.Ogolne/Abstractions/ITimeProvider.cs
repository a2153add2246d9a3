using System;

namespace SelroTro.Ogolne.Abstractions
{
    /// <summary>Source of the current time.</summary>
    public interface ITimeProvider
    {
        DateTime Now();
    }
}
