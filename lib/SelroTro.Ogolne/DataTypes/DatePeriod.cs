using System;

namespace SelroTro.Ogolne.DataTypes
{
    /// <summary>A closed range of dates, From to To.</summary>
    public class DatePeriod
    {
        public DateTime From { get; }
        public DateTime To { get; }

        public DatePeriod(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }
    }
}
