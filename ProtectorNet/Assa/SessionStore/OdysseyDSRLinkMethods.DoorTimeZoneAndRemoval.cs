/*
 * Synchronises one door with its lock controller server through the access-control service client,
 * and mirrors each server object in the OdysseyDSRLink table. A row in that table ties a local
 * source id and source type on a panel to the server's DSRDestId. AddDoorTimeZoneToAccessPoint
 * makes sure the door's holiday group and schedules exist on the server. For each mode type it
 * picks the schedule whose holiday groups match the door's, registers an access point mode bound
 * to it and records that mode as a DoorWorkMode link. RemoveDoorFromDSRAuthorization detaches the
 * door's access point from every server authorization linked to an access point group. Both
 * methods open a tenant database through _databaseLocator and a connection through
 * GetDSRConnection, and both turn any exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {
        /// <summary>
        /// Returns true only after all four mode types have been processed. Returns false on a
        /// missing door, controller, connection or client, on a schedule set that cannot be
        /// created, or on any exception. When isDTZChanged is set, the door's existing DoorWorkMode
        /// links are first cleared from both the server and the table.
        /// </summary>
        public async Task<bool> AddDoorTimeZoneToAccessPoint(Guid tenantId, int doorId, bool isDTZChanged = false)
        {
            try
            {

                // The database context is disposed when this block ends, so every change below is
                // saved inside it.
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {

                var accessPoint = await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.Id == doorId)
                     .FirstOrDefaultAsync();

                if (accessPoint == null)
                    return false;
                // The controller record is found through the door's ParentPanelId; its Id is the
                // PanelId that scopes most of the link queries below.
                var dsr = await db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId)
                    .FirstOrDefaultAsync();
                if (dsr == null)
                    return false;
                // A null from either the connection lookup or the client factory ends the sync
                // with false before any server call is made.
                var dsrClientWS = GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null)
                    return false;
                var accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                if (accessControlInterface == null)
                    return false;

                    // These are the server ids of the door's holiday group. An empty list means
                    // the group is not yet on the server, so the helper adds it and the list is
                    // read again; later schedule matching then compares against the fresh ids.
                    var dayExceptionGroups = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.DoorHolidayGroup 
                                                                           && e.SourceId == accessPoint.HolidayTimeZoneGroupId 
                                                                           && e.PanelId == accessPoint.ParentDSRID)
                                                                    .Select(e => e.DSRDestId).ToListAsync();
                //IF the holiday group is not in the panel. Then Add it
                if (dayExceptionGroups.Count == 0)
                {
                    await _dSRSchedulerHelper.AddDoorHolidayGroups(db, accessControlInterface, dsr.Id, accessPoint.HolidayTimeZoneGroupId, false);

                    //Update SessionStore
                    dayExceptionGroups = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.DoorHolidayGroup
                                                                           && e.SourceId == accessPoint.HolidayTimeZoneGroupId 
                                                                           )
                                                                    .Select(e => e.DSRDestId).ToListAsync();
                }


                //Remove the Access point association to schedule and clean the database
                if (isDTZChanged)
                    {
                        // Each existing DoorWorkMode link is removed from the server only if the
                        // server still reports it, but it is deleted from the table in every case,
                        // so rows whose server object is already gone are cleaned too. The single
                        // save after this block commits these deletions.
                        var accessPointModes = await db.OdysseyDSRLink.Where(e => e.SourceId == doorId
                                                                            && e.SourceType == DSRSourceType.AccessPointMode
                                                                            && e.PanelId == dsr.Id).ToListAsync();

                        foreach (var accessPointMode in accessPointModes)
                        {
                            //Check in the DSR if the access point mode exists
                            var isAccessPointModeInDSR = await accessControlInterface.findAccessPointModesAsync(new string[] { accessPointMode.DSRDestId });
                            //If the access points exists in the destination DSR. Then the access point has to be removed from the schedule
                            if (isAccessPointModeInDSR.accessPointModes.Length != 0)
                            {
                                await accessControlInterface.removeAccessPointModeAsync(accessPointMode.DSRDestId,
                                    new DsrUUID()
                                    {
                                        requestId = Guid.NewGuid().ToString()
                                    });
                            }
                            //Now remove it from the database
                            db.OdysseyDSRLink.Remove(accessPointMode);
                        }

                    }

                    //Finally Save the changes
                    await db.SaveChangesAsync();


                //First Get the Day Exceptions and order them in same order. Alphabetically
                string[] sortedDayExceptionArray = dayExceptionGroups.ToArray();
                // This array and each server schedule's holiday list are both sorted before
                // SequenceEqual, which makes the comparison independent of order: local [b, a] and
                // server [a, b] both become [a, b] and match.
                Array.Sort(sortedDayExceptionArray);

                //The first search will be to get the access point start and end schedules
                var typeArray = new List<DSRSourceType>()
                {
                    DSRSourceType.DoorTimeZoneCardDay,
                    DSRSourceType.DoorTimeZoneUnlock,
                    DSRSourceType.DoorTimeZoneFCI,
                    DSRSourceType.DoorTimeZoneCardAndPIN
                };

                // This query collects the schedule links of all four types for the door's time
                // zone on this panel. If the server knows none of them, the helper creates the
                // default schedule set and the links are re-read; if there are still none, the
                // method returns false.
                var linkSchedules = await db.OdysseyDSRLink.Where(e => typeArray.Contains(e.SourceType)
                                                                                                && e.SourceId == accessPoint.DoorTimeZoneId
                                                                                                && e.PanelId == dsr.Id).ToListAsync();
                //THen schedules to get the schemma/main schedule mode. 
                var dsrScheduleIds = await accessControlInterface.findSchedulesAsync(linkSchedules.Select(e => e.DSRDestId).ToArray());
                //COn schedule enabled the initial settings has to be done. 
                if (dsrScheduleIds.schedules.Length == 0)
                {
                    //Add the Default 24/7 schedule and all the 4 modes
                    await _dSRSchedulerHelper.AddDoorTimeZoneSchedule(db, accessControlInterface, dsr.Id,
                        accessPoint.DoorTimeZoneId, false);
                    //Now that this is on a connected mode we have to get the values again
                    //The first search will be to get the access point start and end schedules
                    linkSchedules = await db.OdysseyDSRLink.Where(e => typeArray.Contains(e.SourceType)
                                                                                                && e.SourceId == accessPoint.DoorTimeZoneId
                                                                                                && e.PanelId == dsr.Id).ToListAsync();
                    if (linkSchedules.Count == 0)
                        return false;

                }

                // Each pass handles one mode type: find its schedules on the server, choose the
                // one whose holiday groups match the door's, create one if none matches, then add
                // an access point mode bound to it and record that mode.
                foreach (var type in typeArray)
                {
                    var linkScheduleIds = linkSchedules.Where(e => e.SourceType == type && e.PanelId == dsr.Id)
                        .Select(e => e.DSRDestId).ToList();
                    var dsrSchedules = await accessControlInterface.findSchedulesAsync(linkScheduleIds.ToArray());
                    var mainScheduleId = "";
                    // The first schedule whose holiday ids equal the door's is chosen. A null
                    // holiday list counts as empty, so it matches only a door whose holiday list
                    // is also empty.
                    foreach (var item in dsrSchedules.schedules)
                    {
                        var dsrHolidays = item.dayExceptionGroupIds?? Array.Empty<string>();
                        Array.Sort(dsrHolidays);
                        var isEqual = sortedDayExceptionArray.SequenceEqual(dsrHolidays);
                        if (isEqual)
                        {
                            mainScheduleId = item.id;
                            break;
                        }
                    }

                    //The call below has the purpose to get the holidays in case the holidays change, for example when a holiday has been deleted
                    var dayExcpetionGroupIds = await accessControlInterface.findDayExceptionGroupsAsync(sortedDayExceptionArray);
                    // A schedule is created only when the server returns the door's holiday groups
                    // and no existing schedule matched. Otherwise mainScheduleId can stay empty,
                    // and the mode is then added with an empty schedule id.
                    if ((dayExcpetionGroupIds.dayExceptionGroups != null && dayExcpetionGroupIds.dayExceptionGroups.Length != 0))
                    {
                        if (mainScheduleId == "")
                        {
                            await _dSRSchedulerHelper.AddDoorTimeZoneSchedule(db, accessControlInterface, dsr.Id,
                                accessPoint.DoorTimeZoneId, false, type);
                            // After the helper adds a schedule of this type, the link with the
                            // highest Id is the one patched. If there is no link at all, this type
                            // is skipped entirely and no mode is added for it.
                            var tempSchedules = await db.OdysseyDSRLink.Where(e => e.SourceType == type
                                                                                  && e.SourceId == accessPoint.DoorTimeZoneId
                                                                                  && e.PanelId == dsr.Id).ToListAsync();
                            if (tempSchedules.Count() == 0)
                            {
                                continue;
                            }
                            var tempSchedule = tempSchedules.MaxBy(e => e.Id);
                            var getSchedule = await accessControlInterface.findSchedulesAsync(new string[] { tempSchedule.DSRDestId });

                            // If the server returns no schedule, this indexing throws and the
                            // outer catch turns that into false. The fetched schedule is given the
                            // door's holiday group ids before it is sent back, so it becomes this
                            // door's match for the type.
                            var sendSchedule = getSchedule.schedules[0];
                            sendSchedule.dayExceptionGroupIds = dayExceptionGroups.ToArray();


                            var dsrSchduleResponse = await accessControlInterface.modifyScheduleAsync(sendSchedule,
                                new DsrUUID()
                                {
                                    requestId = Guid.NewGuid().ToString()
                                });
                            mainScheduleId = sendSchedule.id;
                        }
                    }
                    //this is going to define if the access point mode is regular, first person, etc.
                    var modeType = type == DSRSourceType.DoorTimeZoneUnlock ? AccessPointModeType.UNLOCK :
                        type == DSRSourceType.DoorTimeZoneFCI ? AccessPointModeType.DISABLED :
                        type == DSRSourceType.DoorTimeZoneCardAndPIN ? AccessPointModeType.REGULAR :
                        AccessPointModeType.FIRST_PERSON;
                    // The mode type follows the source type: DoorTimeZoneUnlock maps to UNLOCK,
                    // DoorTimeZoneFCI to DISABLED and DoorTimeZoneCardAndPIN to REGULAR, while
                    // DoorTimeZoneCardDay falls through to FIRST_PERSON.
                    var modelObject = new AccessPointMode()
                    {
                        accessPointIds = new string[] { accessPoint.AccesPointId },
                        accessPointModeType = modeType,
                        scheduleId = mainScheduleId

                    };
                    // The server returns the new mode's id in @return. It is stored as a
                    // DoorWorkMode link keyed by the door's local Id, so a later call with
                    // isDTZChanged set can find and remove it.
                    var response = await accessControlInterface.addAccessPointModeAsync(modelObject, new DsrUUID()
                    {
                        requestId = Guid.NewGuid().ToString()
                    });
                    var odysseyDSRLink = new OdysseyDSRLink
                    {
                        DSRDestId = response.@return,
                        PanelId = dsr.Id,
                        SourceId = accessPoint.Id,
                        SourceType = DSRSourceType.AccessPointMode
                    };
                    db.OdysseyDSRLink.Add(odysseyDSRLink);

                    // Saving inside the loop commits each link as soon as its mode exists on the
                    // server, so a failure on a later type keeps the links already created.
                    await db.SaveChangesAsync();
                }

                return true;
            }
            }
            catch (Exception e)
            {
                // Any failure, from a server fault or from the database, is reported only as
                // false; the exception is neither logged nor rethrown.
                return false;
            }
        }

        /// <summary>
        /// Detaches the access point whose inside reader is readerId from every server
        /// authorization linked to access point group apgId on controller dsrId. Returns true once
        /// all three link groups are processed and false on any exception.
        /// </summary>
        public async Task<bool> RemoveDoorFromDSRAuthorization(Guid tenantId,int apgId, int dsrId, int readerId)
        {
            try {
                using (var db = await _databaseLocator.LocateDatabase(tenantId)) {
                    // The access point is found by its inside reader, not by its id; its
                    // AccesPointId is the value removed from each authorization.
                    var accessPoint = await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.InsideReaderId == readerId)
                        .FirstOrDefaultAsync();
                    //GET AUthorization inside Holidays
                   var authorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.APG
                                                                     && e.SourceId == apgId
                                                                     && e.PanelId == dsrId).ToListAsync();
                    //GET AUthorization outside Holidays
                    var superAuthorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.SupervisorUserAPG
                                                                       && e.SourceId == apgId
                                                                       && e.PanelId == dsrId).ToListAsync();

                    //GET UAPM AUthorization
                    var uapmAuthorization = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.UAPMUserAPG
                                                                              && e.SourceId == apgId
                                                                              && e.PanelId == dsrId).ToListAsync();

                    //Get the DSR address
                    var dsrAddress = db.AssaDSR.FilterSoftDeleted().FirstOrDefault(e => e.Id == dsrId).DSRAddress;
                    //Obtain the resources
                    var dsrClientWS = GetDSRConnection(tenantId, dsrAddress);
                    var accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();

                    if (authorization != null && authorization.Count > 0)
                    {
                        // Only authorizations the server still reports are processed, so link rows
                        // whose server objects are gone are skipped without error. The link rows
                        // themselves stay in the table.
                        var dsrAuthorizationResponse = await accessControlInterface.findAuthorizationsAsync(authorization.Select(e => e.DSRDestId).ToArray());
                        var dsrAuthorizations = dsrAuthorizationResponse.authorizations.ToList();
                        foreach (var item in dsrAuthorizations)
                        {
                            //Remove the access point from the holiday authorization in the DSR
                            var response = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(
                                new string[] { accessPoint.AccesPointId }, item.id, new DsrUUID()
                                {
                                    requestId = Guid.NewGuid().ToString()
                                });
                        }

                    }
                    // These are the same steps as above, applied to the authorizations linked as
                    // DSRAuthorizationSuper.
                    if (superAuthorization != null && superAuthorization.Count > 0)
                    {
                        //Now get the authorizations from the DSR
                        var dsrSuperAuthorizationResponse = await accessControlInterface.findAuthorizationsAsync(superAuthorization.Select(e => e.DSRDestId).ToArray());
                        var dsrSuperAuthorizations = dsrSuperAuthorizationResponse.authorizations.ToList();
                        foreach (var dsrSuperAuthorization in dsrSuperAuthorizations)
                        {
                            //Remove the access point from the super authorization in the DSR
                            var superResponse = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(
                                new string[] { accessPoint.AccesPointId }, dsrSuperAuthorization.id, new DsrUUID()
                                {
                                    requestId = Guid.NewGuid().ToString()
                                });
                        }

                    }

                    // These are the same steps again, applied to the authorizations linked as
                    // UAPMAuthorization.
                    if (uapmAuthorization != null && uapmAuthorization.Count > 0)
                    {
                        //Now get the authorizations from the DSR
                        var dsrUAPMAuthResponse = await accessControlInterface.findAuthorizationsAsync(uapmAuthorization.Select(e => e.DSRDestId).ToArray());
                        var dsrUAPMAuths = dsrUAPMAuthResponse.authorizations.ToList();
                        foreach (var dsrUAPM in dsrUAPMAuths)
                        {
                            //Remove the access point from the UAPM authorization in the DSR
                            var superResponse = await accessControlInterface.removeAccessPointsFromAuthorizationAsync(
                                new string[] { accessPoint.AccesPointId }, dsrUAPM.id, new DsrUUID()
                                {
                                    requestId = Guid.NewGuid().ToString()
                                });
                        }

                    }
                    // The three groups are handled independently, and a group with no links makes
                    // no server calls.
                    return true;
                }

            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
