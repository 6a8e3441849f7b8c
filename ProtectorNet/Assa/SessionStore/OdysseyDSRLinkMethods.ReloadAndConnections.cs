/*
 * Re-registers a wireless lock gateway's doors from the tenant database, then clears the gateway
 * and sends every door's settings back to it. ReloadDSR finds the gateway's open connection in the
 * tenant's session and adds and confirms each stored door on it. Doors that need it are recreated
 * locally with a reader, within the lockset licence, and the gateway's access-point ids are kept
 * in step. It then disables all doors, clears the gateway, drops the stored link rows and calls
 * UpdateDSRLocks. After that it resends each door's timings, schedules and group authorisations
 * before enabling it again. GetDSRConnection and GetAllConnectedDSRs answer connection lookups
 * from the same session store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Controllers.DSRAccessPointService.DTO;
using ProtectorNet.WebServices;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {
        /// <summary>
        /// Returns a status message rather than throwing: a fixed text on success or a missing
        /// prerequisite, or the exception message from the outer catch. Database changes are saved
        /// in several steps, so a failure part-way leaves the earlier saves in place.
        /// </summary>
        public async Task<string> ReloadDSR(Guid tenantId, int dsrId, Customer customer, HCCustomSession session)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    // Soft-deleted gateways are ignored, so a deleted gateway gives "DSR Not
                    // Found".
                    var dsr = await db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == dsrId).FirstOrDefaultAsync();
                    if (dsr == null) return "DSR Not Found";
                    var accessPoints = db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.ParentDSRID == dsrId).ToList();
                    // Only the tenant's first session is searched, and the gateway's connection
                    // must match its stored address exactly.
                    var dsrSession = _dSRSessionStore.GetSessionsByTenant(tenantId).FirstOrDefault();
                    if (dsrSession == null) return "Session not found";
                    var connection = dsrSession.Connections.Where(e => e.ServerAddress == dsr.DSRAddress).FirstOrDefault();
                    if (connection == null) return "Failed to establish connection to DSR";
                    var clientWS = connection.ClientWS;
                    var clientInterface = clientWS.CreateConfiguredAccessControlClient();
                    var managementInterface = clientWS.CreateConfiguredManagementInterfaceClient();
                    // Only the access-control client is checked for a faulted channel; the
                    // management client is used as created.
                    if (clientInterface == null || clientInterface.InnerChannel.State == System.ServiceModel.CommunicationState.Faulted) return "Failed to establish connection channel to DSR";
                    var dsrResults = managementInterface.listAllAccessPoints();
                    // This query is lazy, so each lookup against it at the door loop below re-runs
                    // the projection over the gateway's list. Name takes the DESCRIPTION attribute
                    // when one exists and falls back to the serial number. Only access points
                    // whose serial matches a stored door are kept.
                    var dsrAccessPoints = dsrResults.Select(x => new DSRAccessPointListResponse
                    {
                        AccessPointId = x.id,
                        Confirmed = x.confirmed,
                        Online = x.online,
                        Name = x.accessPointAttributes.Length == 0 ? x.serialNumber : x.accessPointAttributes.Where(add => add.name.ToString() == "DESCRIPTION").FirstOrDefault() == null ? x.serialNumber : x.accessPointAttributes.Where(add => add.name.ToString() == "DESCRIPTION").FirstOrDefault().Value,
                        SerialNumber = x.serialNumber,
                        SyncStatus = x.syncStatus.ToString(),
                        LastSeen = x.lastSeen,
                        AccessPointAttributes = x.accessPointAttributes,
                        AccessPointType = x.accessPointType.id,
                        PartitionId = dsr.PartitionId,
                        SiteId = dsr.SiteId,
                        DSRId = dsr != null ? dsr.Id : 0,
                        IsAccessPointAssignedToDoor = accessPoints.Where(e => e.SerialNumber == x.serialNumber).FirstOrDefault() != null,
                        Id = accessPoints.Where(e => e.SerialNumber == x.serialNumber).Select(e => e.Id).FirstOrDefault()
                    }).Where(e => e.IsAccessPointAssignedToDoor);
                    foreach (var dsrAP in accessPoints)
                    {
                        // True when the gateway already reports an access point with this door's
                        // serial number.
                        var isAccessPointAddedToOdyssey = dsrAccessPoints.Where(e => e.SerialNumber == dsrAP.SerialNumber).FirstOrDefault() != null;
                        String accessPointType = "";
                        // Only the exact type text "SxPx External Powered" maps to the powered
                        // type; any other value, null included, is sent as battery powered.
                        accessPointType = dsrAP.AccessPointType == "SxPx External Powered" ? "SxPx_Powered" : "SxPx_Batteries";
                        // Every stored door is added and confirmed on the gateway whichever branch
                        // follows, and the response carries the gateway's id for it.
                        var confirmed = await managementInterface.addAndConfirmAccessPointAsync(accessPointType, dsrAP.SerialNumber);
                        if (!dsrAP.Confirmed || isAccessPointAddedToOdyssey)
                        {
                            int currentDoorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
                            int currentLocksetCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);
                            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
                            // When the lockset count has reached the licensed number, this door is
                            // skipped. Its stored record is left unchanged and no reader is
                            // created for it.
                            if (currentLocksetCount >= license.NumberOfLocksets)
                            {
                                continue;
                            }
                            // Area number 0 of the gateway's site is used as both the inside and
                            // outside area; it can be null if the site has no such area.
                            var defaultArea = db.Areas.Where(a => a.SiteId == dsr.SiteId && a.AreaNumber == 0).FirstOrDefault();
                            var accessPointTobeDeleted = db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.SerialNumber == dsrAP.SerialNumber && e.ParentDSRID == dsrId).FirstOrDefault();
                            if (accessPointTobeDeleted != null)
                            {
                                // The existing record with this serial on this gateway is
                                // soft-deleted and replaced by the new door built below, so only
                                // one live record per serial remains.
                                accessPointTobeDeleted.DoSoftDelete();
                            }
                            var newDoor = new DSRAccessPoint
                            {
                                Customer = customer,
                                AccesPointId = confirmed.@return,
                                SerialNumber = dsrAP.SerialNumber,
                                ParentPanel = dsr,
                                ParentPanelId = dsr.Id,
                                ParentDSR = dsr,
                                ParentDSRID = dsr.Id,
                                AccessPointType = dsrAP.AccessPointType,
                                Name = dsrAP.Name,
                                AccessPointDescription = dsrAP.Name,
                                SyncStatus = dsrAP.SyncStatus,
                                IndexOnPanel = dsr.AccessPoints != null ? dsr.AccessPoints.Count() : 0,
                                InsideArea = defaultArea,
                                OutsideArea = defaultArea,
                                ShowEvents = true
                            };
                            if (dsr.AccessPoints == null)
                            {
                                var dAccessPoints = new List<DSRAccessPoint> { newDoor };
                                dsr.AccessPoints = dAccessPoints;
                            }
                            else dsr.AccessPoints.Add(newDoor);
                            // New doors get fixed timing, door time zone and holiday group values
                            // instead of copying them from the replaced record.
                            newDoor.HandicapUnlockDelay = 100;
                            newDoor.HandicapUnlockTime = 5000;
                            newDoor.UnlockTime = 7000;
                            newDoor.DoorTimeZoneId = 3;
                            newDoor.HolidayTimeZoneGroupId = 2;
                            _adminActivityFactory.Create(db, dsr, ActivityType.Updated);
                            // Save failures are logged and swallowed, so the loop goes on to
                            // create the reader and the next door.
                            try
                            {
                                var changeCount = await db.SaveChangesAsync();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex.Message, ex);
                            }

                            // The reader takes its customer and panel ids from the door after the
                            // first save.
                            var reader = new Reader { CustomerId = newDoor.CustomerId, ParentPanelId = newDoor.ParentPanelId, Name = newDoor.Name };
                            db.Readers.Add(reader);
                            _adminActivityFactory.Create(db, reader, ActivityType.Added);
                            newDoor.InsideReader = reader;

                            try
                            {
                                var changeCount = await db.SaveChangesAsync();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex.Message, ex);
                            }
                        }
                        else
                        {
                            // Confirmed doors only have their stored access-point id updated when
                            // the gateway returned a different one.
                            if (dsrAP.AccesPointId != confirmed.@return)
                            {
                                var accessPoint = accessPoints.Where(e => e.SerialNumber == dsrAP.SerialNumber && e.ParentDSRID == dsr.Id).FirstOrDefault();
                                accessPoint.AccesPointId = confirmed.@return;
                            }
                        }
                    }
                    // Saves the id updates and new doors so that the query below sees the current
                    // set of live doors.
                    await db.SaveChangesAsync();
                    // This list includes the doors recreated above and excludes the soft-deleted
                    // ones; it drives both the disable pass and the resend pass.
                    var disableAccessPoints = db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.ParentDSRID == dsrId).ToList();
                    foreach (var item in disableAccessPoints)
                    {
                        var disabled = await managementInterface.disableAccessPointAsync(item.AccesPointId);
                    }
                    // The gateway is cleared only after every door is disabled, and before any
                    // settings are sent back.
                    await clientInterface.clearAllAsync(new DsrUUID { requestId = Guid.NewGuid().ToString() });
                    var linkItems = await db.OdysseyDSRLink.Where(e => e.PanelId == dsrId).ToListAsync();
                    // Removing the stored link rows for this gateway keeps them in line with the
                    // gateway that was just cleared.
                    db.OdysseyDSRLink.RemoveRange(linkItems);
                    await db.SaveChangesAsync();
                    await UpdateDSRLocks(tenantId, dsrId);
                    // For each door, the gateway slot is cleared and orphaned entities are removed
                    // before any settings are sent. The door is enabled only after all of its
                    // settings are back in place.
                    foreach (var accessPoint in disableAccessPoints)
                    {
                        // The authorisations to resend come from the access-privilege-group
                        // assignments of the door's inside reader.
                        var apgReaderAssignments = db.APGReaderAssignments.Where(e => e.ReaderId == accessPoint.InsideReaderId).ToList();
                        var response = await managementInterface.clearAccessPointAsync(accessPoint.AccesPointId);
                        var responseDeleteOrphan = await clientInterface.deleteAllOrphanEntitiesAsync(new DsrUUID { requestId = Guid.NewGuid().ToString() });
                        // A door without a name is described by its serial number; null unlock,
                        // held-open and REX times are sent as 0.
                        var addDescription = _commonLinkers.ChangeAccessPointDescription(tenantId, dsr, accessPoint.AccesPointId, accessPoint.Name == null ? accessPoint.SerialNumber : accessPoint.Name, clientInterface);
                        var addUnlockTime = _commonLinkers.SetUnlockTime(tenantId, dsr, accessPoint.AccesPointId, accessPoint.UnlockTime == null ? 0 : (int)accessPoint.UnlockTime, clientInterface);
                        var addExtenedUnlockTime = _commonLinkers.SetExtendedUnlockTime(tenantId, dsr, accessPoint.AccesPointId, accessPoint.ExtendedUnlockTime, clientInterface);
                        var addHeldOpenTime = _commonLinkers.SetDoorAjarTime(tenantId, dsr, accessPoint.AccesPointId, accessPoint.AllowedHeldOpenTime == null ? 0 : (int)accessPoint.AllowedHeldOpenTime, clientInterface);
                        var addRexHeldTime = _commonLinkers.SetRexHeldTime(tenantId, dsr, accessPoint.AccesPointId, accessPoint.RexTimeout == null ? 0 : (int)accessPoint.RexTimeout, clientInterface);
                        await _dSRSchedulerHelper.AddDoorTimeZoneSchedule(db, clientInterface, dsrId, accessPoint.DoorTimeZoneId, false);
                        var responseDTZ = await AddDoorTimeZoneToAccessPoint(tenantId, accessPoint.Id, false);
                        foreach (var item in apgReaderAssignments)
                        {
                            // Each assignment is resent with its own group and user time zone, so
                            // a reader in three groups produces three calls.
                            await AddDoorToDSRAuthorization(tenantId, item.AccessPrivilegeGroupId, dsr.Id, item.UserTimeZoneId, item.ReaderId);
                        }
                        var enabled = await managementInterface.enableAccessPointAsync(accessPoint.AccesPointId);
                    }
                    return "DSR Reloaded Successfully";
                }
            }
            catch (Exception ex)
            {

                // Any exception, including one from a gateway call, ends the reload and returns
                // its message.
                return ex.Message;
            }
        }

	    /// <summary>
	    /// Returns null when the tenant has no session or when none of the first session's
	    /// connections has exactly this server address.
	    /// </summary>
	    public IDSRClientWS GetDSRConnection(Guid tenantId, string DSRAddress)
        {
            var dsrSession = _dSRSessionStore.GetSessionsByTenant(tenantId).FirstOrDefault();
            if (dsrSession != null)
            {
                var connection = dsrSession.Connections.Where(e => e.ServerAddress == DSRAddress).FirstOrDefault();
                if (connection == null)
                {
                    return null;
                }
                return connection.ClientWS;
            }
            return null;
        }

        /// <summary>
        /// A null or empty partition list means every gateway that is not soft-deleted is checked.
        /// </summary>
        public async Task<List<string>> GetAllConnectedDSRs(Guid tenantId, IEnumerable<int> partitionIds = null)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                var dsrs = await db.AssaDSR.FilterSoftDeleted()
                    .Where(a => partitionIds == null || partitionIds.Count() == 0 || partitionIds.Contains(a.PartitionId))
                    .ToListAsync();
                var result = new List<string>();
                foreach (var dsr in dsrs)
                {
                    // A gateway counts as connected when the tenant's session holds a connection
                    // for its address; the channel state is not checked here.
                    var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                    if (connection != null) result.Add(dsr.DSRAddress);
                }
                return result;
            }
        }
    }
}
