/*
 * Computes a tenant's licence usage from that tenant's own database, which the tenant database
 * locator finds again on each call. CheckLicenseFeature answers whether a feature is in use, and
 * GetLicenseValue counts licensed items of one kind. GetMinimumPackage gathers several of these
 * counts and flags. It then walks the FeatureSelection members that carry a
 * PackageOptionsAttribute, smallest TotalControllers first, and returns the first package that
 * covers current usage. Feature and value types that have no case throw NotImplementedException.
 */
namespace ProtectorNet.Licensing.Cloud;

using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

public class CloudLicenseCalculator : ILicenseCalculator
{
    private readonly ITenantDatabaseLocator _databaseLocator;

    public CloudLicenseCalculator(ITenantDatabaseLocator databaseLocator)
    {
        _databaseLocator = databaseLocator;
    }

    public async Task<bool> CheckLicenseFeature(Guid tenantId, LicenseFeatureType feature)
    {
        var db = await _databaseLocator.LocateDatabase(tenantId);
        switch (feature)
        {
            case LicenseFeatureType.MonitoredDoors:
                // A door counts only when its parent panel has no DeletedOn value, and the
                // unmanaged door query runs only when no monitored door qualifies.
                var monitored = await db.MonitoredDoors.FilterSoftDeleted().AnyAsync(e => e.ParentPanel.DeletedOn == null);
                if (!monitored)
                {
                    monitored = await db.UnmanagedDoors.FilterSoftDeleted().AnyAsync(e => e.ParentPanel.DeletedOn == null);
                }

                return monitored;
            case LicenseFeatureType.LDAP:
                // SingleOrDefaultAsync expects at most one customer row and throws if there are
                // more; LDAP counts as used when that row's LDAPFQDN is non-empty.
                var customer = await db.Customers.SingleOrDefaultAsync();
                return !string.IsNullOrEmpty(customer.LDAPFQDN);
            case LicenseFeatureType.IO:
                // True when any panel that passes FilterSoftDeleted is an IOPanel.
                var usesIo8 = await db.Panels.FilterSoftDeleted().OfType<IOPanel>().AnyAsync();
                return usesIo8;
            default:
                throw new NotImplementedException($"LicenseFeatureType {feature} is not implemented in DeployedLicenseCalculator.CheckLicenseFeature");
        }
    }

    public async Task<int> GetLicenseValue(Guid tenantId, LicenseValueType type)
    {
        var db = await _databaseLocator.LocateDatabase(tenantId);
        switch (type)
        {
            case LicenseValueType.Panels:
                // The two counts split panels by whether NumberOfIO8Expanders is zero or positive,
                // and their sum is returned; for example, 3 panels without expanders plus 2 with
                // them gives 5.
                var panelCount = await db.Panels.FilterSoftDeleted().Where(e => e.NumberOfIO8Expanders == 0).CountAsync();
                var io8Controllers = await db.Panels.FilterSoftDeleted().Where(e => e.NumberOfIO8Expanders > 0).CountAsync();

                return panelCount + io8Controllers;
            case LicenseValueType.Cameras:
                // Cameras are counted by Enable alone, with no soft-delete or parent panel filter.
                return await db.AllCameras.Where(e => e.Enable).CountAsync();

            case LicenseValueType.Doors:
                return await db.AllDoors.FilterSoftDeleted().Where(e => e.ParentPanel.DeletedOn == null).CountAsync();
            case LicenseValueType.Partitions:
                return await db.Partitions.FilterSoftDeleted().CountAsync();

            case LicenseValueType.Elevators:
                return await db.Elevators.FilterSoftDeleted().Where(e => e.ParentPanel.DeletedOn == null).CountAsync();

            case LicenseValueType.Inputs:
                // Items whose usage value is 0x0f, 0xfe or 0xff are left out of the count, as are
                // items on panels with a DeletedOn value; outputs follow the same rule.
                return await db.InputConfigurationItems.Where(e => e.ParentPanel.DeletedOn == null && e.InputUsageVal != 0x0f && e.InputUsageVal != 0xfe && e.InputUsageVal != 0xff).CountAsync();
            case LicenseValueType.Outputs:
                return await db.RelayConfigurationItems.Where(e => e.ParentPanel.DeletedOn == null && e.RelayUsageVal != 0x0f && e.RelayUsageVal != 0xfe && e.RelayUsageVal != 0xff).CountAsync();
            case LicenseValueType.Maps:
                return await db.Maps.FilterSoftDeleted().CountAsync();
            case LicenseValueType.Users:
                return await db.Users.FilterSoftDeleted().CountAsync();
            case LicenseValueType.Locksets:

                // Locksets are the doors whose runtime type is SchlageLock, under the same parent
                // panel rule as Doors.
                return await db.AllDoors.FilterSoftDeleted().Where(e => e is SchlageLock && e.ParentPanel.DeletedOn == null).CountAsync();
            default:
                throw new NotImplementedException($"LicenseValueType {type} is not implemented in DeployedLicenseCalculator.CheckLicenseValue");
        }
    }

    public async Task<FeatureSelection> GetMinimumPackage(Guid tenantId)
    {
        var doorCount = await GetLicenseValue(tenantId, LicenseValueType.Doors);
        var cameraCount = await GetLicenseValue(tenantId, LicenseValueType.Cameras);
        var elevators = await GetLicenseValue(tenantId, LicenseValueType.Elevators);
        var partitionCount = await GetLicenseValue(tenantId, LicenseValueType.Partitions);
        var ldap = await CheckLicenseFeature(tenantId, LicenseFeatureType.LDAP);
        var monitored = await CheckLicenseFeature(tenantId, LicenseFeatureType.MonitoredDoors);

        // Each FeatureSelection value must be distinct, since Dictionary.Add throws on a repeated
        // key; members without PackageOptionsAttribute are skipped.
        var dict = new System.Collections.Generic.Dictionary<FeatureSelection, PackageOptionsAttribute>();

        foreach (var package in Enum.GetValues(typeof(FeatureSelection)))
        {
            var record = typeof(FeatureSelection).GetMember(package.ToString());
            var memInfo = record.FirstOrDefault();

            var packageOpts = memInfo.GetCustomAttribute<PackageOptionsAttribute>();
            if (packageOpts is null)
            {
                continue;
            }

            dict.Add((FeatureSelection)package, packageOpts);
        }

        // Packages are tried in ascending TotalControllers order, and TotalControllers is compared
        // with the door count. For example, with packages of 8 and 32 and with 10 doors, the 8
        // package fails, and the 32 package is returned if its other limits also fit. LDAP or
        // monitored doors rule a package out only when that feature is in use and the package does
        // not support it.
        foreach (var packageOpts in dict.OrderBy(e => e.Value.TotalControllers))
        {
            if (packageOpts.Value.TotalControllers >= doorCount &&
                packageOpts.Value.CamerasSupported >= cameraCount &&
                packageOpts.Value.NumberOfPartitions >= partitionCount && packageOpts.Value.ElevatorsSupported >= elevators
                && (!ldap || packageOpts.Value.SupportsLDAP) &&
                (!monitored || packageOpts.Value.SupportsMonitoredDoors))
            {
                return packageOpts.Key;
            }
        }

        // When no package fits, NoFeatures is returned even though the usage exceeds it.
        return FeatureSelection.NoFeatures;
    }
}
