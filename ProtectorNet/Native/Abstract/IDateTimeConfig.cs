/*
 * Declares the contract for reading and changing the system clock, the time zone and network time
 * synchronization.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Native.Abstract;

public interface IDateTimeConfig
{
    bool NTPSupport { get; }

    Task<bool> IsNTPEnabled();
    Task SetNTP(bool ntpEnabled);
    Task SyncNTP();
    Task UpdateDateTime(DateTime newTime);
    Task UpdateTimezone(TimeZoneInfo newTimezone);
}
