/*
 * Computes licensing figures for one tenant by querying that tenant's database: yes/no feature
 * checks, counts of licensed items, and the smallest package whose limits cover those counts. Each
 * public method first resolves the tenant's database through the injected locator, then runs the
 * queries chosen by a switch on the requested kind. GetMinimumPackage calls the other two methods
 * six times and compares the results with the limits declared on FeatureSelection members through
 * PackageOptionsAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Licensing.Deployed;

public class DeployedLicenseCalculator : ILicenseCalculator
{
    private readonly ITenantDatabaseLocator _databaseLocator;

    public DeployedLicenseCalculator(ITenantDatabaseLocator databaseLocator)
    {
        _databaseLocator = databaseLocator;
    }

    /// <summary>
    /// Any feature value without a case throws NotImplementedException rather than returning false.
    /// </summary>
    public async Task<bool> CheckLicenseFeature(Guid tenantId, LicenseFeatureType feature)
    {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        switch (feature)
        {
            case LicenseFeatureType.Monitored:
                // A door counts only if its parent panel is also not soft-deleted; unmanaged doors
                // are queried only when no monitored door was found.
                var hasMonitoredDoor = await db.MonitoredDoors
                    .FilterSoftDeleted()
                    .AnyAsync(e => e.ParentPanel.DeletedOn == null);
                if (!hasMonitoredDoor)
                    hasMonitoredDoor = await db.UnmanagedDoors
                        .FilterSoftDeleted()
                        .AnyAsync(e => e.ParentPanel.DeletedOn == null);

                return hasMonitoredDoor;
            case LicenseFeatureType.LDAPIntegration:
                // SingleOrDefaultAsync gives null when there is no customer row, which yields
                // false here, and throws if more than one row exists.
                var customer = await db.Customers.SingleOrDefaultAsync();
                return !string.IsNullOrEmpty(customer?.LDAPFQDN);
            case LicenseFeatureType.IO8Compatible:
                return await db.Panels
                    .FilterSoftDeleted()
                    .OfType<IOPanel>()
                    .AnyAsync();
            default:
                throw new NotImplementedException($"LicenseFeatureType {feature} is not implemented in DeployedLicenseCalculator.CheckLicenseFeature");
        }
    }

    /// <summary>
    /// Returns the current count for the requested item type; unlisted types throw
    /// NotImplementedException.
    /// </summary>
    public async Task<int> GetLicenseValue(Guid tenantId, LicenseValueType type)
    {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        switch (type)
        {
            case LicenseValueType.DoorCount:
                // The two queries split live panels by whether they have IO8 expanders, and the
                // sum adds both groups, so 5 panels without expanders and 3 with them give 8.
                var io8Panels = await db.Panels
                        .FilterSoftDeleted()
                        .Where(e => e.NumberOfIO8Expanders == 0)
                        .CountAsync();

                var io8DoorCount = await db.Panels
                        .FilterSoftDeleted()
                        .Where(e => e.NumberOfIO8Expanders > 0)
                        .CountAsync();

                return io8Panels + io8DoorCount;
            case LicenseValueType.CameraCount:
                // Only enabled cameras count, and no soft-delete filter is applied here.
                return await db.Cameras
                    .Where(e => e.Enable)
                    .CountAsync();
            case LicenseValueType.ProtectedDoorCount:
                return await db.AllDoors
                    .FilterSoftDeleted()
                    .Where(e => e.ParentPanel.DeletedOn == null)
                    .CountAsync();
            case LicenseValueType.PartitionCount:
                return await db.Partitions
                    .FilterSoftDeleted()
                    .CountAsync();
            case LicenseValueType.ElevatorCount:
                return await db.Elevators
                    .FilterSoftDeleted()
                    .Where(e => e.ParentPanel.DeletedOn == null)
                    .CountAsync();
            case LicenseValueType.InputCount:
                // Inputs on a live panel count unless their usage is user-defined or one of the
                // two unknown usages; the stored usage is an int, so each enum value is cast for
                // the comparison.
                return await db.InputConfigurationItems
                    .Where(e => e.ParentPanel.DeletedOn == null &&
                        e.InputUsageVal != (int)InputUsage.UserDefined &&
                        e.InputUsageVal != (int)InputUsage.UnknownHardware &&
                        e.InputUsageVal != (int)InputUsage.UnknownInput)
                    .CountAsync();
            case LicenseValueType.RelayCount:
                // Relays follow the same rule as inputs, with their own three excluded usages.
                return await db.RelayConfigurationItems
                    .Where(e => e.ParentPanel.DeletedOn == null &&
                        e.RelayUsageVal != (int)RelayUsage.UserDefined &&
                        e.RelayUsageVal != (int)RelayUsage.UnknownHardware &&
                        e.RelayUsageVal != (int)RelayUsage.UnknownRelay)
                    .CountAsync();
            case LicenseValueType.MapCount:
                return await db.Maps
                    .FilterSoftDeleted()
                    .CountAsync();
            case LicenseValueType.OperatorCount:
                return await db.Users
                    .FilterSoftDeleted()
                    .CountAsync();
            case LicenseValueType.SchlageLockCount:
                // Only doors of the SchlageLock type count, under the same live-panel condition as
                // protected doors.
                return await db.AllDoors
                    .FilterSoftDeleted()
                    .Where(e => e is SchlageLock &&
                        e.ParentPanel.DeletedOn == null)
                    .CountAsync();
            default:
                throw new NotImplementedException($"LicenseValueType {type} is not implemented in DeployedLicenseCalculator.CheckLicenseValue");
        }
    }

    /// <summary>
    /// Get the minimum package allowable for the tenant.
    /// </summary>
    public async Task<FeatureSelection> GetMinimumPackage(Guid tenantId)
    {
        // The protected door count, not the panel-based DoorCount, is what gets compared with each
        // package's TotalControllers.
        var doorCount = await GetLicenseValue(tenantId, LicenseValueType.ProtectedDoorCount);
        var cameraCount = await GetLicenseValue(tenantId, LicenseValueType.CameraCount);
        var elevators = await GetLicenseValue(tenantId, LicenseValueType.ElevatorCount);
        var partitionCount = await GetLicenseValue(tenantId, LicenseValueType.PartitionCount);
        var ldap = await CheckLicenseFeature(tenantId, LicenseFeatureType.LDAPIntegration);
        var monitored = await CheckLicenseFeature(tenantId, LicenseFeatureType.Monitored);

        Dictionary<FeatureSelection, PackageOptionsAttribute> dict = new Dictionary<FeatureSelection, PackageOptionsAttribute>();
        // Only FeatureSelection members carrying PackageOptionsAttribute are collected; members
        // without it can never be chosen.
        foreach (var package in Enum.GetValues(typeof(FeatureSelection)))
        {
            var record = typeof(FeatureSelection)
            .GetMember(package.ToString())
            .FirstOrDefault();
            PackageOptionsAttribute packageOpts = record.GetCustomAttribute<PackageOptionsAttribute>();
            if (packageOpts == null)
                continue;

            dict.Add((FeatureSelection)package, packageOpts);
        }


        // Packages are tried from fewest controllers upward and the first meeting every limit
        // wins: with 12 protected doors, a package of 8 controllers is passed over and one of 16
        // is returned if its other limits also fit. LDAP and monitored-door support only narrow
        // the choice when the tenant uses them.
        foreach (var packageOpts in dict.OrderBy(e => e.Value.TotalControllers))
        {
            if (packageOpts.Value.TotalControllers >= doorCount
                && packageOpts.Value.CamerasSupported >= cameraCount
                && packageOpts.Value.NumberOfPartitions >= partitionCount
                && packageOpts.Value.ElevatorsSupported >= elevators
                && (!ldap || packageOpts.Value.SupportsLDAP)
                && (!monitored || packageOpts.Value.SupportsMonitoredDoors)
            )
                return packageOpts.Key;
        }

        // Reached when no attributed package covers the tenant's counts.
        return FeatureSelection.XLITE;
    }
}
