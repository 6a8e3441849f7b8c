/*
 * Removes a user from the gateway authorizations of a privilege group, and attaches a holiday
 * group to the schedules of that group's authorizations. Both methods open the tenant database and
 * choose the affected gateways from database rows. For each gateway they then open an
 * access-control client and read OdysseyDSRLink rows, which map local ids to that gateway's own
 * ids through PanelId. They look those ids up on the gateway and send one change per authorization
 * found. Any exception is logged and returned as false, and changes already sent to earlier
 * gateways stay in place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using User = ProtectorNet.Db.User;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Assa.SessionStore;

public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
{
    /// <summary>
    /// apgId selects which privilege group's authorizations the user leaves, and the user's flags
    /// decide which of the three kinds are touched. Returns true once every matching gateway has
    /// been processed.
    /// </summary>
    public async Task<bool> DeleteUserFromAuthorization(Guid tenantId, User user, int apgId)
    {
        try
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            // Partition ids come from the user's in-memory Partitions collection. An empty list
            // matches no gateway, so the method returns true without any gateway calls.
            var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
            // All gateways that are not soft-deleted are loaded, then filtered in memory against
            // the partition list.
            var assaDsrs = await db.AssaDSR.FilterSoftDeleted()
                .ToListAsync();
            // The inner join on PartitionId keeps gateways that sit in one of the user's
            // partitions. For example, partitions [3, 5] and gateways in 3, 4 and 5 keep the
            // gateways in 3 and 5. A partition id listed twice yields its gateway twice. The query
            // is deferred and runs when the loop enumerates it.
            var dsrs = assaDsrs
                .Join(partitions, 
                    dsr => dsr.PartitionId,
                    partition => partition,
                    (dsr, partition) => new {dsr, partition})
                .Where(e => e.dsr.PartitionId == e.partition)
                .Select(e => e.dsr);

            foreach (var dsr in dsrs)
            {
                var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                var accessControlClient = connection.CreateConfiguredAccessControlClient();
                // These are the user's ids on this gateway, found through User links whose PanelId
                // is this gateway. The same array is reused for every removal call below.
                var dsrUserIds = await db.OdysseyDSRLink
                    .Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id &&
                                e.PanelId == dsr.Id).Select(e => e.DSRDestId)
                    .ToListAsync();


                // Supervisor authorizations, found through SuperAuthGroup links keyed by the
                // privilege group id, are only changed for supervisors.
                if (user.IsSupervisor)
                {
                    var superAuthorizationIds = await db.OdysseyDSRLink
                        .Where(e => e.SourceType == DSRSourceType.SupervisorUserAPG &&
                                    e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId)
                        .ToListAsync();

                    // The gateway ids from the links are resolved into authorization objects, and
                    // each returned object's id is used for the removal call.
                    var superAuthorizations = await accessControlClient
                        .findAuthorizationsAsync(superAuthorizationIds.ToArray());
                    foreach (var superAuthorization in superAuthorizations.authorizations)
                    {
                        // Responses are not read, so only a thrown exception stops the method.
                        var superResponse = await accessControlClient
                            .removeUsersFromAuthorizationAsync(dsrUserIds.ToArray(), superAuthorization.id,
                                new DsrUUID
                                {
                                    requestId = Guid.Empty.ToString()
                                });
                    }
                }

                // Unlock-mode authorizations from UnlockAccess links are only changed for users
                // who can triple swipe.
                if (user.CanTripleSwipe)
                {
                    var uapmAuthorizationIds = await db.OdysseyDSRLink
                        .Where(e => e.SourceType == DSRSourceType.UAPMUserAPG &&
                                    e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId)
                        .ToListAsync();

                    var uapmAuthorizations = await accessControlClient
                        .findAuthorizationsAsync(uapmAuthorizationIds.ToArray());
                    foreach (var uapmAuthorization in uapmAuthorizations.authorizations)
                    {
                        var superResponse = await accessControlClient
                            .removeUsersFromAuthorizationAsync(dsrUserIds.ToArray(), uapmAuthorization.id,
                                new DsrUUID
                                {
                                    requestId = Guid.Empty.ToString()
                                });
                    }
                }

                // Regular privilege-group authorizations are always processed, whatever the user's
                // flags.
                var authorizationIds = await db.OdysseyDSRLink
                    .Where(e => e.SourceType == DSRSourceType.APG &&
                                e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId)
                    .ToListAsync();

                var dsrAuthorizations = await accessControlClient
                    .findAuthorizationsAsync(authorizationIds.ToArray());
                foreach (var authorization in dsrAuthorizations.authorizations)
                {
                    var response = await accessControlClient
                        .removeUsersFromAuthorizationAsync(dsrUserIds.ToArray(), authorization.id,
                            new DsrUUID
                            {
                                requestId = Guid.Empty.ToString()
                            });
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // The log entry carries the exception message and its full text, while the caller only
            // sees false.
            _logger.LogError(string.Format("Error: {0}", ex.Message + "\r\n\r\n" + ex.ToString()), new object[] { ex });
            return false;
        }
    }

    /// <summary>
    /// Returns false when the privilege group has no lock assignments or when any exception occurs.
    /// Returns true after all affected gateways are updated.
    /// </summary>
    public async Task<bool> ModifyScheduleForAuthorization(Guid tenantId, int apgId, int holidayTimeZoneGroupId)
    {
        try
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            // Lock assignments tie the privilege group to access points by serial number.
            var apgDSRLockAssignments = await db.APGDSRLockAssignments.Where(e => e.AccessPrivilegeGroupId == apgId).ToListAsync();
            if (apgDSRLockAssignments.Count == 0)
                return false;
            // ParentDSR is included so that each access point's gateway id can be read after the
            // join.
            var dsrAccessPoints = await db.DSRAccessPoint
                .FilterSoftDeleted()
                .Include(e => e.ParentDSR)
                .ToListAsync();
            
            // Access points are matched to assignments by serial number, and each match yields its
            // parent gateway id. For example, assignments for serials A and B that are both on
            // gateway 7 give [7, 7]. The duplicates do no harm because the next query only tests
            // membership.
            var panels = dsrAccessPoints.Join(
                    apgDSRLockAssignments, 
                dsr => dsr.SerialNumber,
                accessPoint => accessPoint.DSRAccessPointSerialNumber,
                    (dsr, accessPoint) => new { dsr, accessPoint })
                .Where(e => e.dsr.SerialNumber == e.accessPoint.DSRAccessPointSerialNumber)
                .Select(e => e.dsr.ParentDSR.Id);

            // This selects the gateways whose id is in that list, skipping soft-deleted ones. Each
            // gateway appears once, since the rows come from AssaDSR.
            var dsrs = await db.AssaDSR.FilterSoftDeleted()
                .Where(e => panels.Contains(e.Id))
                .ToListAsync();
            
            foreach (var dsr in dsrs)
            {
                var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                var accessControlClient = connection.CreateConfiguredAccessControlClient();
                
                // All three link kinds are keyed by the privilege group id on this gateway, so
                // every kind of authorization the group has gets the holiday group, whatever any
                // user's flags.
                var authorizationIds = await db.OdysseyDSRLink
                    .Where(e => e.PanelId == dsr.Id && e.SourceType == DSRSourceType.APG && e.SourceId == apgId).Select(e => e.DSRDestId)
                    .ToListAsync();
                var superAuthorizationIds = await db.OdysseyDSRLink
                    .Where(e => e.PanelId == dsr.Id && e.SourceType == DSRSourceType.SupervisorUserAPG && e.SourceId == apgId).Select(e => e.DSRDestId)
                    .ToListAsync();
                var uapmAuthorizationIds = await db.OdysseyDSRLink
                    .Where(e => e.PanelId == dsr.Id && e.SourceType == DSRSourceType.UAPMUserAPG && e.SourceId == apgId).Select(e => e.DSRDestId)
                    .ToListAsync();
                
                
                // This is the gateway's id for the holiday group, taken from the first Schedule
                // link on this gateway keyed by holidayTimeZoneGroupId.
                var schedule = await db.OdysseyDSRLink
                        .Where(e => e.PanelId == dsr.Id && e.SourceType == DSRSourceType.UserHolidayGroup && e.SourceId == holidayTimeZoneGroupId).Select(e => e.DSRDestId)
                        .FirstOrDefaultAsync();
                
                // The day-exception group is looked up once per gateway, and its first entry is
                // attached to every schedule below.
                var dsrDayExceptionGroupIds = await accessControlClient
                    .findDayExceptionGroupsAsync(new[]
                    {
                        schedule
                    });
                // A gateway without a matching day-exception group has nothing to attach, so it is
                // skipped.
                if (dsrDayExceptionGroupIds.dayExceptionGroups?.FirstOrDefault() == null)
                    continue;

                var dsrAuthorizations = await accessControlClient
                    .findAuthorizationsAsync(authorizationIds.ToArray());
                foreach (var item in dsrAuthorizations.authorizations)
                {
                    var dsrDayExceptionGroup = dsrDayExceptionGroupIds.dayExceptionGroups.FirstOrDefault();

                    // Each authorization's own schedule receives the group, so two authorizations
                    // that share a schedule cause two add calls for it.
                    var response = await accessControlClient.addDayExceptionGroupToScheduleAsync(item.scheduleId, dsrDayExceptionGroup.id, new DsrUUID
                    {
                        requestId = Guid.Empty.ToString()
                    });
                }
                
                // Supervisor authorizations get the same day-exception group found above.
                var dsrSuperAuthorizations = await accessControlClient
                    .findAuthorizationsAsync(superAuthorizationIds.ToArray());
                foreach (var superAuth in dsrSuperAuthorizations.authorizations)
                {
                    var dsrDayExceptionGroup = dsrDayExceptionGroupIds.dayExceptionGroups.FirstOrDefault();
                    var response = await accessControlClient.addDayExceptionGroupToScheduleAsync(superAuth.scheduleId, dsrDayExceptionGroup.id, new DsrUUID
                    {
                        requestId = Guid.Empty.ToString()
                    });
                }
                
                // Unlock-mode authorizations are handled last, in the same way.
                var dsrUAPMAuthorizations = await accessControlClient
                    .findAuthorizationsAsync(uapmAuthorizationIds.ToArray());
                foreach (var uapmAuth in dsrUAPMAuthorizations.authorizations)
                {
                    var dsrDayExceptionGroup = dsrDayExceptionGroupIds.dayExceptionGroups.FirstOrDefault();
                    var response = await accessControlClient.addDayExceptionGroupToScheduleAsync(uapmAuth.scheduleId, dsrDayExceptionGroup.id, new DsrUUID
                    {
                        requestId = Guid.Empty.ToString()
                    });
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(string.Format("Error: {0}", ex.Message + "\r\n\r\n" + ex.ToString()), new object[] { ex });
            return false;
        }
    }
}
