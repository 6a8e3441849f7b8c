/*
 * Reads the machine's current local and UTC clock for ITimeProvider consumers.
 */
using System;

namespace ProtectorNet.DateHelpers;


public class LocalTimeProvider : ITimeProvider
{
    public DateTime Now()
    {
        return DateTime.Now;
    }

    public DateTime UtcNow()
    {
        return DateTime.UtcNow;
    }
}
