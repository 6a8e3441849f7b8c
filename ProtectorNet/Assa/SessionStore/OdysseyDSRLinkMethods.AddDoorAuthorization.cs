/*
 * Grants the door whose inside reader is given to an access group's users on a door-controller
 * server, filing each authorization under one of three kinds: regular cards, supervisors and
 * mobile cards. It loads the tenant's access point, group, server and the links already stored in
 * OdysseyDSRLink, then opens a web-service client to that server. Next it makes sure the group's
 * user time-zone schedule still exists on the server, recreating it if it is gone, and attaches
 * the group's holiday groups to it. Last, it creates the three authorizations or, when they exist,
 * moves the access point from the old schedule's authorizations to the new schedule's. Every new
 * server id is saved as a link row so later calls can find it.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.SessionStore;

public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
{
    /// <summary>
    /// Returns false when a needed record, connection or schedule link is missing, or when any step
    /// throws. Returns true once every step has run, even if some server calls returned no id.
    /// </summary>
    public async Task<bool> AddDoorToDSRAuthorization(Guid tenantId, int apgId, int dsrId, int userTimeZoneId, int readerId, int? oldUserTimeZoneId = null)
    {
        // Any exception below ends in the catch and returns false, but link rows already saved by
        // earlier SaveChangesAsync calls stay in the database, and changes already made on the
        // server stay too.
        try
        {
            // One database context per tenant, disposed when the method exits; every query and
            // save below goes through it.
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            // The door is matched by its inside reader only, and soft-deleted access points are
            // skipped.
            var accessPoint = await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.InsideReaderId == readerId).FirstOrDefaultAsync();
            if (accessPoint is null)
                return false;

            // Users, their user records and their cards are loaded eagerly because the three user
            // lists below are built in memory from these navigation properties.
            var apg = await db.AccessPrivilegeGroups
                              .FilterSoftDeleted()
                              .Include(e => e.Users)
                              .ThenInclude(e => e.User)
                              .ThenInclude(e => e.Cards)
                              .Where(e => e.Id == apgId)
                              .FirstOrDefaultAsync();
            if (apg is null)
                return false;

            var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == dsrId).FirstOrDefault();
            if (dsr is null)
                return false;

            // Both the connection and the client it configures must exist before any server call
            // is made.
            var dsrClientWS = GetDSRConnection(tenantId, dsr.DSRAddress);
            if (dsrClientWS is null)
                return false;

            var accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
            if (accessControlInterface is null)
                return false;

            // Supervisors are collected by user id, while mobile and regular users are collected
            // by card id. A supervisor's normal cards therefore also land in the regular list, and
            // a user with both card kinds appears in both card lists.
            var superUsers = apg.Users.Where(e => e.User.IsSupervisor).Select(e => e.UserId).ToArray();
            var UAPMUsers = apg.Users.SelectMany(e => e.User.Cards).Where(e => e.CredentialAction == CredentialAction.PASSAGEMODE && e.DeletedOn is null).Select(e => e.Id).ToList();
            var regularUsers = apg.Users.SelectMany(e => e.User.Cards).Where(e => e.CredentialAction == CredentialAction.NONE && e.DeletedOn is null).Select(e => e.Id).ToList();

            var authorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.APG && e.SourceId == apgId && e.PanelId == dsrId).ToListAsync();
            var superAuthorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.SupervisorUserAPG && e.SourceId == apgId && e.PanelId == dsrId).ToListAsync();
            var uapmAuthorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UAPMUserAPG && e.SourceId == apgId && e.PanelId == dsrId).ToListAsync();
            // Server user ids come from USERS link rows for this server. Regular and mobile
            // lookups match the row's CardId against card ids, while the supervisor lookup matches
            // SourceId against user ids. Cards or users without a stored link are left out of the
            // authorizations.
            var dsrUserIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.PanelId == dsrId && regularUsers.Contains((int)e.CardId)).Select(e => e.DSRDestId).ToListAsync();
            var dsrSuperIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.PanelId == dsrId && superUsers.Contains(e.SourceId)).Select(e => e.DSRDestId).ToListAsync();
            var dsrUAPMIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.PanelId == dsrId && UAPMUsers.Contains((int)e.CardId)).Select(e => e.DSRDestId).ToListAsync();

            // The stored link between the requested user time zone and its schedule on this
            // server, which all authorizations below use as scheduleId.
            var linkSchedule = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UserTimeZone && e.PanelId == dsrId && e.SourceId == userTimeZoneId).FirstOrDefaultAsync();
            // Asks the server for that schedule; an empty result means the stored link points at a
            // schedule the server no longer has.
            var scheduleInDSR = await accessControlInterface.findSchedulesAsync(new[] { linkSchedule.DSRDestId });
            if (scheduleInDSR.schedules.Length == 0)
            {
                // The stale link is only marked for removal here. It reaches the database at the
                // next SaveChangesAsync on this context, whichever call makes it.
                db.OdysseyDSRLink.Remove(linkSchedule);
                await _dSRSchedulerHelper.AddUserTimeZoneSchedule(db, accessControlInterface, dsrId, userTimeZoneId, false, false);
                // Reloads the link so the recreated schedule's id is used; if none is found, the
                // method stops with false.
                linkSchedule = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UserTimeZone && e.PanelId == dsrId && e.SourceId == userTimeZoneId).FirstOrDefaultAsync();
                if (linkSchedule is null)
                    return false;
            }

            // Server ids of the group's holiday group for this server. The two branches below
            // differ in effect: one id is added to whatever groups the schedule already has, while
            // two or more replace the schedule's whole list.
            var dayExceptionGroups = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UserHolidayGroup && e.SourceId == apg.HolidayTimeZoneGroupId && e.PanelId == dsrId).Select(e => e.DSRDestId).ToListAsync();
            if (dayExceptionGroups != null && dayExceptionGroups.Count == 1)
            {
                var dsrSchedule = await accessControlInterface.addDayExceptionGroupToScheduleAsync(linkSchedule.DSRDestId, dayExceptionGroups[0], new DsrUUID() { requestId = Guid.NewGuid().ToString() });
            }
            else if (dayExceptionGroups != null && dayExceptionGroups.Count > 1)
            {
                // For example, three holiday ids fetch the schedule, set dayExceptionGroupIds to
                // exactly those three, and send the modified schedule back. No holiday id leaves
                // the schedule unchanged.
                var dsrSchedules = await accessControlInterface.findSchedulesAsync(new[] { linkSchedule.DSRDestId });
                var dsrSchedule = dsrSchedules.schedules[0];
                dsrSchedule.dayExceptionGroupIds = dayExceptionGroups.ToArray();
                var dsrSchduleResponse = await accessControlInterface.modifyScheduleAsync(dsrSchedule, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
            }

            // If any one of the three kinds has no stored link, all three authorizations are
            // created as new ones, even for kinds that already have links.
            if (authorization is null || authorization.Count == 0 || superAuthorization is null || superAuthorization.Count == 0 || uapmAuthorization is null || uapmAuthorization.Count == 0)
            {
                var dsrAuthorization = new Authorization
                {
                    accessPointId = new[] { accessPoint.AccesPointId },
                    authorizationType = new AuthorizationType[] { AuthorizationType.SCHEDULE_WEEK },
                    scheduleId = linkSchedule.DSRDestId,
                    userId = dsrUserIds.ToArray()
                };

                // A link row is written only when the server returns an id. With no id, this kind
                // still has no link, so the next call takes this creation branch again.
                var response = await accessControlInterface.addAuthorizationAsync(dsrAuthorization, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                if (response.@return != null)
                {
                    var odysseyDSR = new OdysseyDSRLink { DSRDestId = response.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.APG };
                    db.OdysseyDSRLink.Add(odysseyDSR);
                    await db.SaveChangesAsync();
                }

                // Same steps as above for supervisors, with the supervisor type and supervisor
                // user ids.
                var superDSRAuthorization = new Authorization
                {
                    accessPointId = new[] { accessPoint.AccesPointId },
                    authorizationType = new AuthorizationType[] { AuthorizationType.SUPERVISOR_SCHEDULE_WEEK },
                    scheduleId = linkSchedule.DSRDestId,
                    userId = dsrSuperIds.ToArray()
                };

                var superResponse = await accessControlInterface.addAuthorizationAsync(superDSRAuthorization, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                if (superResponse.@return != null)
                {
                    var odysseyDSR = new OdysseyDSRLink { DSRDestId = superResponse.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.SupervisorUserAPG };
                    db.OdysseyDSRLink.Add(odysseyDSR);
                    await db.SaveChangesAsync();
                }

                // Same steps for mobile-card users, with their type and user ids.
                var uapmAuth = new Authorization
                {
                    accessPointId = new[] { accessPoint.AccesPointId },
                    authorizationType = new AuthorizationType[] { AuthorizationType.UAPM_SCHEDULE_WEEK },
                    scheduleId = linkSchedule.DSRDestId,
                    userId = dsrUAPMIds.ToArray()
                };

                var uapmResponse = await accessControlInterface.addAuthorizationAsync(uapmAuth, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                if (uapmResponse.@return != null)
                {
                    var odysseyDSR = new OdysseyDSRLink { DSRDestId = uapmResponse.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.UAPMUserAPG };
                    db.OdysseyDSRLink.Add(odysseyDSR);
                    await db.SaveChangesAsync();
                }
            }
            else
            {
                // Existing authorizations are fetched from the server by the ids kept in the link
                // rows, one lookup per kind, so the scheduleId of each can be compared below.
                var dsrAuthorizations = await accessControlInterface.findAuthorizationsAsync(authorization.Select(e => e.DSRDestId).ToArray());
                var dsrSuperAuthorizations = await accessControlInterface.findAuthorizationsAsync(superAuthorization.Select(e => e.DSRDestId).ToArray());
                var dsrUAPMAuthorizations = await accessControlInterface.findAuthorizationsAsync(uapmAuthorization.Select(e => e.DSRDestId).ToArray());
                // When the caller names the previous time zone, the door is taken off every
                // authorization of each kind that still uses that zone's schedule. The
                // authorizations themselves stay on the server for their other access points.
                if (oldUserTimeZoneId != null)
                {
                    var oldSchedule = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UserTimeZone && e.SourceId == oldUserTimeZoneId && e.PanelId == dsrId).FirstOrDefaultAsync();
                    if (oldSchedule is not null)
                    {
                        var oldAuthorizations = dsrAuthorizations.authorizations.ToList()
                                                                                .Where(e => e.scheduleId == oldSchedule.DSRDestId)
                                                                                .ToList();
                        foreach (var oldAuthorization in oldAuthorizations)
                        {
                            var delResponse = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(new[] { accessPoint.AccesPointId }, oldAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                        }

                        var oldSuperAuthorizations = dsrSuperAuthorizations.authorizations.ToList()
                                                                                .Where(e => e.scheduleId == oldSchedule.DSRDestId)
                                                                                .ToList();
                        foreach (var oldSuperAuthorization in oldSuperAuthorizations)
                        {
                            var delSuperResponse = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(new[] { accessPoint.AccesPointId }, oldSuperAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                        }

                        var oldUAPMAuthorizations = dsrUAPMAuthorizations.authorizations.ToList()
                                                                                .Where(e => e.scheduleId == oldSchedule.DSRDestId)
                                                                                .ToList();
                        foreach (var oldUAPMAuthorization in oldUAPMAuthorizations)
                        {
                            var delUAPMResponse = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(new[] { accessPoint.AccesPointId }, oldUAPMAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                        }
                    }
                }

                // Only the first regular authorization that already uses the current schedule gets
                // this access point added. Without one, a new authorization is created with the
                // current regular user ids and recorded as a SCHEDULE_WEEK link for this group and
                // server.
                var dsrAuthorization = dsrAuthorizations.authorizations.ToList().Where(e => e.scheduleId == linkSchedule.DSRDestId).FirstOrDefault();
                if (dsrAuthorization is not null)
                {
                    var response = await accessControlInterface.addAccessPointsToAuthorizationAsync(new[] { accessPoint.AccesPointId }, dsrAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                }
                else
                {
                    var newAuthorization = new Authorization
                    {
                        accessPointId = new[] { accessPoint.AccesPointId },
                        authorizationType = new AuthorizationType[] { AuthorizationType.SCHEDULE_WEEK },
                        scheduleId = linkSchedule.DSRDestId,
                        userId = dsrUserIds.ToArray()
                    };

                    var response = await accessControlInterface.addAuthorizationAsync(newAuthorization, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                    if (response.@return is not null)
                    {
                        var odysseyDSR = new OdysseyDSRLink { DSRDestId = response.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.APG };
                        db.OdysseyDSRLink.Add(odysseyDSR);
                        await db.SaveChangesAsync();
                    }
                }

                // Supervisor authorizations follow the same choice: add the access point to the
                // first match on the current schedule, or create and record a new one.
                var dsrSuperAuthorization = dsrSuperAuthorizations.authorizations.ToList().Where(e => e.scheduleId == linkSchedule.DSRDestId).FirstOrDefault();
                if (dsrSuperAuthorization is not null)
                {
                    var response = await accessControlInterface.addAccessPointsToAuthorizationAsync(new[] { accessPoint.AccesPointId }, dsrSuperAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                }
                else
                {
                    var newSuperAuthorization = new Authorization
                    {
                        accessPointId = new[] { accessPoint.AccesPointId },
                        authorizationType = new AuthorizationType[] { AuthorizationType.SUPERVISOR_SCHEDULE_WEEK },
                        scheduleId = linkSchedule.DSRDestId,
                        userId = dsrSuperIds.ToArray()
                    };

                    var superResponse = await accessControlInterface.addAuthorizationAsync(newSuperAuthorization, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                    if (superResponse.@return is not null)
                    {
                        var odysseyDSR = new OdysseyDSRLink { DSRDestId = superResponse.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.SupervisorUserAPG };
                        db.OdysseyDSRLink.Add(odysseyDSR);
                        await db.SaveChangesAsync();
                    }
                }

                // Mobile-card authorizations follow the same choice, and a new one is recorded as
                // a UAPM_SCHEDULE_WEEK link.
                var dsrUAPMAuthorization = dsrUAPMAuthorizations.authorizations.ToList().Where(e => e.scheduleId == linkSchedule.DSRDestId).FirstOrDefault();
                if (dsrUAPMAuthorization is not null)
                {
                    var response = await accessControlInterface.addAccessPointsToAuthorizationAsync(new[] { accessPoint.AccesPointId }, dsrUAPMAuthorization.id, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                }
                else
                {
                    var newUAPMAuth = new Authorization
                    {
                        accessPointId = new[] { accessPoint.AccesPointId },
                        authorizationType = new AuthorizationType[] { AuthorizationType.UAPM_SCHEDULE_WEEK },
                        scheduleId = linkSchedule.DSRDestId,
                        userId = dsrUAPMIds.ToArray()
                    };

                    var commResponse = await accessControlInterface.addAuthorizationAsync(newUAPMAuth, new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                    if (commResponse.@return is not null)
                    {
                        var odysseyDSR = new OdysseyDSRLink { DSRDestId = commResponse.@return, PanelId = dsrId, SourceId = apgId, SourceType = DSRSourceType.UAPMUserAPG };
                        db.OdysseyDSRLink.Add(odysseyDSR);
                        await db.SaveChangesAsync();
                    }
                }
            }

            return true;
        }
        catch (Exception)
        {
            // Every exception is turned into false and nothing is rethrown, so callers only learn
            // that the whole operation failed.
            return false;
        }
    }
}
