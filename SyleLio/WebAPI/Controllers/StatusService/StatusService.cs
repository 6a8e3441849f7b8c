/*
 * Returns a paged list of alarm partition statuses for an HTTP request. It builds a zone query
 * and, only when a panel id is given, a device query, both eager-loading the zone-to-device links
 * and siren. The session's multi-tenant loader receives both queries and a callback, and its
 * result is returned unchanged. The callback picks the security group id and runs the paged search
 * in StatusHelper.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Api.StatusService;
using ProtectorNet.WebAPI;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lockset.Common.MultiTenant;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    public partial class StatusService : SydeRo
    {
        // Optional filter parameters:
        //   siteId        – restrict to zones belonging to this site
        //   partitionId   – restrict to one specific alarm zone
        //   panelId       – restrict to zones that contain devices on this panel
        /// <summary>
        /// Returns the current alarm state for alarm partitions/zones, paged.
        /// </summary>
        public async Task<IActionResult> GetAlarmPartitionStatusListPaged(
            int?                               siteId,
            int?                               partitionId,
            int?                               panelId,
            StatusPagedRequest<AlarmPartitionStatusRecord> request,
            System.Threading.CancellationToken ct = default)
        {
            HCCustomSession session = await GetSessionAsync();
            using MainDatabaseContext db = await GetMainDatabaseAsync();

            // The same composed query object goes both to the loader's zone factory and to the
            // paged search as its multi-tenant zone filter.
            IQueryable<AlarmZone> zones = db.AlarmZones
                .Include(x => x.AlarmZoneToPanelDevices)
                .Include(x => x.AlarmZoneToSensorDevices)
                .Include(x => x.AlarmZoneToLockDevices)
                .Include(x => x.AlarmZoneToKeypadDevices)
                .Include(x => x.AlarmZoneSiren);

            // This stays null when no panel id is given. The loader then gets the plain
            // AlarmDevices set, while the paged search receives null.
            IQueryable<AlarmDevice>? filteredDevices = null;
            if (panelId.HasValue)
            {
                filteredDevices = db.AlarmDevices
                    .Include(x => x.AlarmZoneToPanelDevices)
                    .Include(x => x.AlarmZoneToSensorDevices)
                    .Include(x => x.AlarmZoneToLockDevices)
                    .Include(x => x.AlarmZoneToKeypadDevices)
                    .Include(x => x.AlarmZoneSiren);
            }

            // Both factories ignore their DbSet argument and return the queries built above.
            IActionResult result = await session.LoadMultiTenantServerFilteredEntityAsync(
                db,
                (DbSet<AlarmZone> _) => zones,
                (DbSet<AlarmDevice> __) => filteredDevices ?? db.AlarmDevices,
                async () => {
                    // For example, if securityGroupId is 5, the session is multi-tenant, the
                    // filter is subsystem_zone and SubsystemZone is 12, the search uses 12.
                    // Otherwise it stays 5, or null when the request is null.
                    int? effectiveGroupId = request?.securityGroupId;
                    if (session?.IsMultiTenant == true && request?.MultiTenantSettings != null
                        && request.MultiTenantSettings.MultiTenantNonMandatoryFilter == MultiTenantNonMandatoryFilter.subsystem_zone
                        && request.MultiTenantSettings.SubsystemZone.HasValue)
                        effectiveGroupId = request.MultiTenantSettings.SubsystemZone.Value;

                    // This passes the raw filteredDevices, not the fallback set given to the
                    // loader.
                    return await StatusHelper.SearchAlarmPartitionsPagedAsync(
                        db, siteId, partitionId, panelId,
                        effectiveGroupId, request, ct, multiTenantFilterZones: zones, multiTenantFilterDevices: filteredDevices);
                },
                request);

            return result;
        }
    }
}
