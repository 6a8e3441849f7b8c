using System;

namespace ProtectorNet.DataMigrator
{
    /// <summary>
    /// The parts of a tenant's configuration an export writes and an import reads.
    /// </summary>
    [Flags]
    public enum DataMigratorOptions
    {
        None = 0,
        Cameras = 1,
        DevicesAndScheduling = 2,
        Holidays = 4,
        OTRS = 8,
        AccessGroups = 16,
        ActionPlans = 32,
        CrisisLevels = 64,
        SitesAndAreas = 128,
        Users = 256
    }
}
