/*
 * Lets EF Core store TimeOnly values as TimeSpan and compare them by ticks for change tracking.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;

namespace ProtectorNet.Db
{
    public class TimeOnlyConverter : ValueConverter<TimeOnly, TimeSpan>
    {
        /// <summary>
        /// For example, 13:30 maps to TimeSpan 13:30:00 and back. FromTimeSpan throws for negative
        /// spans or spans of one day or more.
        /// </summary>
        public TimeOnlyConverter() : base(timeOnly => timeOnly.ToTimeSpan(),
                                          timeSpan => TimeOnly.FromTimeSpan(timeSpan))
        { }
    }

    public class TimeOnlyComparer : ValueComparer<TimeOnly>
    {
        public TimeOnlyComparer() : base((t1,t2) => t1.Ticks == t2.Ticks,
                                         t => t.GetHashCode())
        { }
    }

}
