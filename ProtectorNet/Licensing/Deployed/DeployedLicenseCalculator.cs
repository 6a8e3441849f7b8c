/*
 * Works out a tenant site's licensing needs by querying that tenant's database for feature usage
 * and counts of licensed items. CheckLicenseFeature and GetLicenseValue each open their own tenant
 * database context and answer one question apiece. GetMinimumPackage calls them one after another
 * and checks the results against the PackageOptionsAttribute on each FeatureSelection member. It
 * returns the package with the fewest controllers that covers every requirement.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet;
using System.Collections.Generic;
using System;
using ProtectorNet.Licensing.Abstract;
using System.Reflection;

namespace ProtectorNet.Licensing.Deployed;

public class DeployedLicenseCalculator : ILicenseCalculator
{
    /// <summary>
    /// Resolves the tenant's database, so each public method opens its own MainDatabaseContext and
    /// disposes it when it returns, and no context is shared between calls.
    /// </summary>
    private readonly ITenantDatabaseLocator _databaseLocator;

    public DeployedLicenseCalculator(ITenantDatabaseLocator databaseLocator)
    {
        _databaseLocator = databaseLocator;
    }

    /// <summary>
    /// Returns true if the current system has the given license feature. False otherwise.
    /// </summary>
    /// <param name="feature">The license feature to check.</param>
    /// <returns>True if the current system has the given license feature. False otherwise.</returns>
    public async Task<bool> CheckLicenseFeature(Guid tenantId, LicenseFeatureType feature)
    {
        using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        // MonitoredDoors is true when any non-deleted monitored door or unmanaged door sits on a
        // non-deleted parent panel, and the unmanaged query runs only when the monitored query
        // finds nothing. LDAP reads the first Customers row and is true when its LDAPFQDN is
        // non-empty. IO is true when any non-deleted panel is an IOPanel. Any other feature
        // throws NotImplementedException.
        return feature switch
        {
            LicenseFeatureType.LDAP => !string.IsNullOrEmpty((await db.Customers.FirstOrDefaultAsync()).LDAPFQDN),
            LicenseFeatureType.MonitoredDoors => (await db.MonitoredDoors.FilterSoftDeleted().AnyAsync(e => e.ParentPanel.DeletedOn == null)) || (await db.UnmanagedDoors.FilterSoftDeleted().AnyAsync(e => e.ParentPanel.DeletedOn == null)),
            LicenseFeatureType.IO => await db.Panels.FilterSoftDeleted().OfType<IOPanel>().AnyAsync(),
            _ => throw new NotImplementedException($"LicenseFeatureType {feature} is not implemented in DeployedLicenseCalculator.CheckLicenseFeature"),
        };
    }

    /// <summary>
    /// Checks for the minimum sufficient feature option based on the current system.
    /// </summary>
    /// <returns>The minimum sufficient feature option based on the current system.</returns>
    public async Task<FeatureSelection> GetMinimumPackage(Guid tenantId)
    {
        // Each of these six awaits runs in turn, and each opens a separate database context
        // through the locator.
        int doorCount = await GetLicenseValue(tenantId, LicenseValueType.Panels);
        int cameraCount = await GetLicenseValue(tenantId, LicenseValueType.Cameras);
        int elevators = await GetLicenseValue(tenantId, LicenseValueType.Elevators);
        int partitionCount = await GetLicenseValue(tenantId, LicenseValueType.Partitions);
        bool ldap = await CheckLicenseFeature(tenantId, LicenseFeatureType.LDAP);
        bool monitored = await CheckLicenseFeature(tenantId, LicenseFeatureType.MonitoredDoors);

        // Create a dictionary mapping the packages to their package options
        Dictionary<FeatureSelection, PackageOptionsAttribute> dict = new Dictionary<FeatureSelection, PackageOptionsAttribute>();
        // Add all of the package option attributes to the dictionary
        foreach (object package in Enum.GetValues(typeof(FeatureSelection)))
        {
            // The enum value's name is used to find its member, so the attribute can be read from
            // the enum field.
            MemberInfo memberInfo = typeof(FeatureSelection).GetMember(package.ToString()).FirstOrDefault();

            // GetCustomAttribute returns null when the member has no PackageOptionsAttribute. Such
            // members are left out of the dictionary and are never chosen by the loop below.
            PackageOptionsAttribute packageOpts = memberInfo.GetCustomAttribute<PackageOptionsAttribute>();
            if (packageOpts is not null)
            {
                dict.Add((FeatureSelection)package, packageOpts);
            }
        }

        // Return the first package that satisfies the door and camera count requirements in ascending order by number of controllers
        foreach (KeyValuePair<FeatureSelection, PackageOptionsAttribute> packageOpts in dict.OrderBy(e => e.Value.TotalControllers))
        {
            // Door count is checked against TotalControllers. For example, with 5 doors and 2
            // cameras, and packages offering 4, 8 and 16 controllers, the 4 package fails. The 8
            // package is returned if it also allows at least 2 cameras and meets the partition,
            // elevator, LDAP and monitored-door checks. LDAP and monitored-door support are only
            // required when those features are in use.
            if (packageOpts.Value.TotalControllers >= doorCount &&
                packageOpts.Value.CamerasSupported >= cameraCount &&
                packageOpts.Value.NumberOfPartitions >= partitionCount &&
                packageOpts.Value.ElevatorsSupported >= elevators &&
                (!ldap || packageOpts.Value.SupportsLDAP) &&
                (!monitored || packageOpts.Value.SupportsMonitoredDoors))
            {
                // OrderBy is stable, so packages with the same TotalControllers are tried in the
                // order Enum.GetValues gave them.
                return packageOpts.Key;
            }
        }

        // In theory there will always be at least one option that works
        // Fail safe is to return the lowest package option
        return FeatureSelection.NoFeatures;
    }

    /// <summary>
    /// Gets counts that are restricted by license agreements
    /// </summary>
    /// <param name="type">Restricted item license we are interested in</param>
    /// <returns>A count of all of the license restricted items in the database.</returns>
    public async Task<int> GetLicenseValue(Guid tenantId, LicenseValueType type)
    {
        using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        // Every count skips soft-deleted rows. Most also skip items whose parent panel has
        // DeletedOn set. Inputs and relays are not soft-delete filtered themselves and rely only
        // on the parent-panel check. Panels adds panels with zero IO8 expanders to panels with
        // more than zero. Doors leaves out EvoSaffireLockset doors.
        // Locksets counts only the four listed door types.
        // MonitoredDoorsWithDSR counts every door on a live panel. Any type not listed throws
        // NotImplementedException.
        return type switch
        {
            LicenseValueType.Panels =>
                           // Count the number of FPI8-2s in the database
                           await db.Panels.FilterSoftDeleted().Where(e => e.NumberOfIO8Expanders == 0).CountAsync() +
                           // Count the number of FPI8-3s in the database
                           await db.Panels.FilterSoftDeleted().Where(e => e.NumberOfIO8Expanders > 0).CountAsync(),
            LicenseValueType.Cameras =>
                           // Count the number of cameras in the database
                           await db.AllCameras.FilterSoftDeleted().Where(e => e.Enable).CountAsync(),
            LicenseValueType.Doors =>
                           // Count the number of doors in the database.
                           await db.AllDoors.FilterSoftDeleted().Where(e => !(e is EvoSaffireLockset) && e.ParentPanel.DeletedOn == null).CountAsync(),
            LicenseValueType.Locksets =>
                           // Count the number of monitored entities in the database.
                           await db.AllDoors.FilterSoftDeleted().Where(e => (e is SchlageLock || e is DSRAccessPoint || e is LocksetIntegrationDoor || e is EvoSaffireLockset)
                               && e.ParentPanel.DeletedOn == null).CountAsync(),
            LicenseValueType.Partitions =>
                           // Count the number of partitions supported by the system in the database
                           await db.Partitions.FilterSoftDeleted().CountAsync(),
            LicenseValueType.Elevators =>
                           // Count the number of elevator cabs in the database
                           await db.Elevators.FilterSoftDeleted().Where(e => e.ParentPanel.DeletedOn == null).CountAsync(),
            LicenseValueType.Inputs =>
                           // Count the number of inputs in the database.
                           await db.InputConfigurationItems.Where(e => e.ParentPanel.DeletedOn == null && e.InputUsageVal != 254 && e.InputUsageVal != 255).CountAsync(),
            LicenseValueType.Outputs =>
                           // Count the number of relays in the database.
                           await db.RelayConfigurationItems.Where(e => e.ParentPanel.DeletedOn == null && e.RelayUsageVal != 254 && e.RelayUsageVal != 255).CountAsync(),
            LicenseValueType.Maps =>
                           // Count the number of maps in the database.
                           await db.Maps.FilterSoftDeleted().CountAsync(),
            LicenseValueType.Users =>
                           // Count the number of users in the datbase
                           await db.Users.FilterSoftDeleted().CountAsync(),
            LicenseValueType.MonitoredDoorsWithDSR =>
                           // Count the number of doors in the database for DSR license checks.
                           await db.AllDoors.FilterSoftDeleted().Where(e => e.ParentPanel.DeletedOn == null).CountAsync(),
            _ => throw new NotImplementedException($"LicenseValueType {type} is not implemented in DeployedLicenseCalculator.CheckLicenseValue"),
        };
    }
}
