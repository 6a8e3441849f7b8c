/*
 * Handles an HTTP DELETE for a partition the admin may delete. Inside one database transaction it
 * finds the partition and marks it as deleted. It then loads each kind of record tied to the
 * partition id and either marks it as deleted or removes it outright. Along the way it clears
 * linked caches, scheduled timers, notification rules and uploaded map images. All tracked changes
 * are written by a single SaveChangesAsync and then committed. Only after the commit are pending
 * panel changes for the partition cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Health.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.NCE;
using ProtectorNet.ACE;
using ProtectorNet.CacheTools;

namespace ProtectorNet.WebServices.PartitionsService
{
    public partial class PartitionsController : SydeRo
    {
        /// <summary>
        /// Delete a partition by Id
        /// </summary>
        /// <returns>
        /// 200 OK w/ Id or 404 Not Found w/ Id
        /// </returns>
        [RequiresAccessToAnyPartition(Permissions.Delete_Partitions)]
        [HttpDelete("/api/Partitions/{id:int}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteById(int id)
        {
            // The context and admin session come first because every query below uses them, and
            // session.TenantId keys caches, uploads and task names.
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The transaction opens before the lookup, so all deletions below become visible
            // together at the commit; the NotFound path returns before any change is made.
            await db.Database.BeginTransactionAsync();

            // The permission filter and the soft-delete filter both apply, so a partition that is
            // already deleted or outside the admin's reach gives 404, just like an unknown id.
            Partition dbPartition =
                await db.Partitions
                        .FilterPartitionByPermission(session, Permissions.Delete_Partitions)
                        .FilterSoftDeleted()
                        .Where(a => a.Id == id).FirstOrDefaultAsync();
            if (dbPartition == null)
                return NotFound(id);
            // DoSoftDelete changes the tracked entity only; nothing reaches the database until
            // SaveChangesAsync near the end.
            dbPartition.DoSoftDelete();
            // Integrators in the partition are removed outright, with their cameras and camera
            // associations; Include loads Cameras so the loop can read them without further
            // queries.
            List<CameraIntegrator> dbIntegrators = await db.CameraIntegrators.Include(a => a.Cameras).Where(e => e.PartitionId == id).ToListAsync();
            foreach (var integrator in dbIntegrators)
            {
                var cameraIds = integrator.Cameras.Select(a => a.Id).ToList();
                // Associations are matched by the list of camera ids and removed in the same save
                // as those cameras, so none is left pointing at a removed camera.
                var cameraAssociations = await db.CameraAssociations.Where(a => cameraIds.Contains(a.CameraId)).ToListAsync();
                foreach (CameraAssociation association in cameraAssociations)
                    db.CameraAssociations.Remove(association);

                // The collection is copied with ToList first, because removing tracked cameras can
                // change the navigation collection while it is being enumerated.
                var cameras = integrator.Cameras.ToList();
                foreach (var camera in cameras)
                    db.AllCameras.Remove(camera);

                db.CameraIntegrators.Remove(integrator);
            }
            // Each Engage site is first deleted through _engageLink with the admin session and
            // then marked deleted locally; the remote call happens before the local save.
            var dbSites = await db.SchlageEngageSites.Include(e => e.Devices).FilterSoftDeleted().Where(e => e.PartitionId == id).ToListAsync();
            foreach (var site in dbSites)
            {
                await _engageLink.DeleteEngageSite(site, session);
                site.DoSoftDelete();
            }

            // Each block from here to the alarm records loads one entity type by PartitionId alone
            // and marks every row deleted; without a DeletedOn check, rows that are already
            // deleted are loaded and marked again.
            List<AccessPrivilegeGroup> dbApGroup = 
                await db.AccessPrivilegeGroups
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();

            foreach (AccessPrivilegeGroup group in dbApGroup)
                group.DoSoftDelete();

            List<HolidayDoorGroup> dbHolidayDoorGroups =
                await db.HolidayDoorGroups
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();

            foreach (HolidayDoorGroup group in dbHolidayDoorGroups)
                group.DoSoftDelete();

            List<HolidayFloorGroup> dbHolidayFloorGroups =
                await db.HolidayFloorGroups
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();

            foreach (HolidayFloorGroup group in dbHolidayFloorGroups)
                group.DoSoftDelete();

            List<FloorTimeZone> dbFloorTimeZones =
                await db.FloorTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (FloorTimeZone group in dbFloorTimeZones)
                group.DoSoftDelete();

            List<HolidayFloorGroupTimeZone> dbHolidayFloorGroupTimeZones =
                await db.HolidayFloorGroupTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayFloorGroupTimeZone group in dbHolidayFloorGroupTimeZones)
                group.DoSoftDelete();

            List<DoorTimeZone> dbDoorTimeZones =
                 await db.DoorTimeZones
                         .Where(e => e.PartitionId == id)
                         .ToListAsync();
            foreach (DoorTimeZone group in dbDoorTimeZones)
                group.DoSoftDelete();

            List<HolidayDoorGroupTimeZone> dbHolidayDoorGroupTimeZones =
                await db.HolidayDoorGroupTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayDoorGroupTimeZone group in dbHolidayDoorGroupTimeZones)
                group.DoSoftDelete();

            List<Holiday> dbHolidays =
                await db.Holidays
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (Holiday group in dbHolidays)
                group.DoSoftDelete();

            List<HolidayUserGroupTimeZone> dbHolidayUserGroupTimeZones =
                await db.HolidayUserGroupTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayUserGroupTimeZone group in dbHolidayUserGroupTimeZones)
                group.DoSoftDelete();

            List<HolidayUserGroup> dbHolidayUserGroups =
                await db.HolidayUserGroups
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayUserGroup group in dbHolidayUserGroups)
                group.DoSoftDelete();

            List<UserTimeZone> dbUserTimeZones =
                await db.UserTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (UserTimeZone group in dbUserTimeZones)
                group.DoSoftDelete();

            List<InputTimeZone> dbInputTimeZones =
                await db.InputTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (InputTimeZone group in dbInputTimeZones)
                group.DoSoftDelete();

            List<OutputTimeZone> dbOutputTimeZones =
                await db.OutputTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (OutputTimeZone group in dbOutputTimeZones)
                group.DoSoftDelete();

            List<HolidayIOGroup> dbHolidayGroups =
                await db.HolidayDeviceGroups
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayIOGroup group in dbHolidayGroups)
                group.DoSoftDelete();

            List<HolidayInputGroupTimeZone> dbHolidayInputGroupTimeZones =
                await db.HolidayInputGroupTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayInputGroupTimeZone group in dbHolidayInputGroupTimeZones)
                group.DoSoftDelete();

            List<HolidayOutputGroupTimeZone> dbHolidayOutputGroupTimeZones =
                await db.HolidayOutputGroupTimeZones
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (HolidayOutputGroupTimeZone group in dbHolidayOutputGroupTimeZones)
                group.DoSoftDelete();

            // ACE variables are removed outright rather than soft deleted.
            List<AceVariable> dbAceVariables =
                await db.AceVariables
                        .Where(e => e.PartitionId == id)
                        .ToListAsync();
            foreach (AceVariable group in dbAceVariables)
                db.AceVariables.Remove(group);

            // Alarm zones, alarm partitions and alarm panels have no partition column of their
            // own, so they are reached through their panel's Site.PartitionId; DeletedOn == null
            // limits them to rows that are not yet deleted.
            List<AlarmZone> alarmZones =
                await db.AlarmZones
                        .Where(e => e.DeletedOn == null && e.AlarmPanel.Site.PartitionId == id)
                        .ToListAsync();
            foreach (AlarmZone alarmZone in alarmZones)
                alarmZone.DoSoftDelete();

            var alarmPartitions =
                await db.AlarmPartitions
                        .Where(e => e.DeletedOn == null && e.AlarmPanel.Site.PartitionId == id)
                        .ToListAsync();
            foreach (var alarmPartition in alarmPartitions)
                alarmPartition.DoSoftDelete();

            var alarmPanels =
                await db.AlarmPanels
                        .Where(e => e.DeletedOn == null && e.Site.PartitionId == id)
                        .ToListAsync();
            foreach (var alarmPanel in alarmPanels)
                alarmPanel.DoSoftDelete();

            var schlageEngageSites = await db.SchlageEngageSites.Where(e => e.DeletedOn == null && e.PartitionId == id).ToListAsync();
            foreach (var schlageEngageSite in schlageEngageSites)
                schlageEngageSite.DoSoftDelete();

            var photoBadgeTemplates = await db.PhotoBadgeTemplates.Where(e => e.DeletedOn == null && e.PartitionId == id).ToListAsync();
            foreach (var photoBadgeTemplate in photoBadgeTemplates)
                photoBadgeTemplate.DoSoftDelete();

            // Each map's image and thumbnail are deleted from uploads by names built from the map
            // id, e.g. map 7 gives "7.png" and "7-thumb.png". These files are removed at once,
            // before the commit.
            List<Map> deletedMaps = await db.Maps.Where(e => e.PartitionId == id).ToListAsync();
            foreach (Map map in deletedMaps)
            {
                map.DoSoftDelete();
                UploadHelper.DeleteUpload(
                    session.TenantId, _pathLocator, String.Format("{0}.png", map.Id), UploadType.Map);

                UploadHelper.DeleteUpload(
                    session.TenantId, _pathLocator, String.Format("{0}{1}.png", map.Id, "-thumb"), UploadType.Map);
            }

            List<PhotoBadgeTemplate> PhotoBadgeTemplates = await db.PhotoBadgeTemplates.Where(e => e.PartitionId == id).ToListAsync();
            foreach (PhotoBadgeTemplate photoBadgeTemplate in PhotoBadgeTemplates)
                photoBadgeTemplate.DoSoftDelete();

            List<PhotoBadgeImage> PhotoBadgeImages = await db.PhotoBadgeImages.Where(e => e.PartitionId == id).ToListAsync();
            foreach (PhotoBadgeImage photoBadgeImage in PhotoBadgeImages)
                photoBadgeImage.DoSoftDelete();

            // Privileges are removed outright.
            List<Privilege> dbPrivileges = await db.Privileges.Where(e => e.PartitionId == id).ToListAsync();
            foreach (Privilege privilege in dbPrivileges)
                db.Privileges.Remove(privilege);

            // Include loads each site's Panels so they can be split by runtime type into IOPanel,
            // ElevatorPanel and DoorPanel. A panel of another type is touched only by the reader
            // loop at the end.
            List<Site> sites = await db.Sites.Include(a => a.Panels).Where(e => e.PartitionId == id).ToListAsync();
            foreach (Site site in sites)
            {
                site.DoSoftDelete();
                var ioPanels = site.Panels.Where((t) => t is IOPanel).Select(a => (IOPanel)a);
                foreach (IOPanel ioPanel in ioPanels)
                {
                    ioPanel.DoSoftDelete();
                    // CleanupDeletedPanel is given the session and the panel after the panel has
                    // been marked deleted.
                    CleanupDeletedPanel(session, ioPanel);
                }

                var elevatorPanels = site.Panels.Where((t) => t is ElevatorPanel).Select(a => (ElevatorPanel)a);
                foreach (ElevatorPanel panel in elevatorPanels)
                {
                    panel.DoSoftDelete();
                    // Elevators are found by ParentPanelId and load their Floors and each floor's
                    // one-time-run time zones, so the nested loops below run on tracked data
                    // without further queries.
                    List<Elevator> elevators = await db.Elevators.Include(a => a.Floors).ThenInclude(a => a.OTRTimeZones)
                       .Where(a => a.ParentPanelId == panel.Id).ToListAsync();

                    foreach (Elevator elevator in elevators)
                    {
                        // The integrators of this partition were removed earlier in this method,
                        // so the elevator's link to an integrator is cleared before the elevator
                        // is marked deleted.
                        elevator.CameraIntegratorId = null;
                        elevator.DoSoftDelete();
                        foreach (Floor floor in elevator.Floors)
                        {
                            floor.DoSoftDelete();
                            // A floor's one-time-run time zones are removed outright, while the
                            // floor itself is only soft deleted.
                            List<FloorOneTimeRunTimeZone> floorOneTimeRunTimeZone 
                                = floor.OTRTimeZones.ToList();
                            foreach (var oneTimeRunTimeZone in floorOneTimeRunTimeZone)
                                db.FloorOneTimeRunTimeZones.Remove(oneTimeRunTimeZone);
                        }
                    }
                    // Cleanup runs for the elevator panel only after all its elevators and floors
                    // have been handled.
                    CleanupDeletedPanel(session, panel);
                }

                var doorPanels = site.Panels.Where((t) => t is DoorPanel);
                foreach (HardwarePanel panel in doorPanels)
                {
                    panel.DoSoftDelete();
                    // Doors come from AllDoors narrowed to type Door and to this panel, with their
                    // one-time-run time zones included by the string name "OTRTimeZones".
                    List<Door> doors = await db.AllDoors
                        .Include("OTRTimeZones").Where(e => e is Door).Select(e => (Door)e).Where(a => a.ParentPanelId == panel.Id).ToListAsync();
                    foreach (Door door in doors)
                    {
                        // As with elevators, the door's link to an integrator is cleared and its
                        // one-time-run time zones are removed outright, while the door itself is
                        // soft deleted.
                        door.CameraIntegratorId = null;
                        door.DoSoftDelete();
                        List<DoorOneTimeRunTimeZone> doorOneTimeRunTimeZone;
                        doorOneTimeRunTimeZone = door.OTRTimeZones.ToList();
                        foreach (DoorOneTimeRunTimeZone oneTimeRunTimeZone in doorOneTimeRunTimeZone)
                            db.DoorOneTimeRunTimeZones.Remove(oneTimeRunTimeZone);
                    }


                    CleanupDeletedPanel(session, panel);
                }

                // Readers of every panel on the site, of any panel type, are soft deleted. The
                // readers query is enumerated by this foreach, not awaited.
                foreach (var panel in site.Panels)
                {
                    var readers = db.Readers.FilterSoftDeleted().Where(a => a.ParentPanelId == panel.Id);
                    foreach (var reader in readers)
                    {
                        reader.DoSoftDelete();
                    }
                }
            }

            // A user linked to this partition is soft deleted only if they belong to no other
            // partition that is still live. For example, a user in partitions 3 and 5 survives the
            // deletion of 3 unless 5 is already deleted. Cards are loaded through ThenInclude, so
            // each deleted user's cards are marked too.
            var users = await db.Partitions.Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards)
                    .Where(a => a.Id == id).SelectMany(a => a.Users).Select(a => a.User)
                    .Where(u => !u.Partitions.Any(a => a.Partition.DeletedOn == null && a.Partition.Id != id)).ToListAsync();
            foreach (var user in users)
            {
                user.DoSoftDelete();
                foreach (var card in user.Cards)
                {
                    card.DoSoftDelete();
                }
            }

            var dbActionPlans = await db.ActionPlans
                                        .Where(a => a.PartitionId == id)
                                        .ToListAsync();
            // Each action plan's cache entry is cleared by tenant, customer and plan id, and
            // DeletedOn is then set from _timeProvider directly instead of through DoSoftDelete.
            foreach (ActionPlan actionPlan in dbActionPlans)
            {
                _linkingCachedDataManager.ActionPlans.ClearById(session.TenantId, dbPartition.CustomerId, actionPlan.Id);
                actionPlan.DeletedOn = _timeProvider.UtcNow();
            }

            var dbActionPlanTriggers = await db.ActionPlanTriggers
                                               .Where(a => a.PartitionId == id)
                                               .ToListAsync();
            // Triggers are removed outright. The cache clear chosen by TriggerType empties that
            // trigger kind for the whole tenant, not just this trigger. A trigger type with no
            // case here gets no cache or task work.
            foreach (ActionPlanTrigger actionPlanTrigger in dbActionPlanTriggers)
            {
                db.ActionPlanTriggers.Remove(actionPlanTrigger);
                switch (actionPlanTrigger.TriggerType)
                {
                    case ACETriggerType.Door:
                        _linkingCachedDataManager.Triggers.ClearAllDoor(session.TenantId);
                        break;
                    case ACETriggerType.Floor:
                        _linkingCachedDataManager.Triggers.ClearAllFloor(session.TenantId);
                        break;
                    case ACETriggerType.Input:
                        _linkingCachedDataManager.Triggers.ClearAllInput(session.TenantId);
                        break;
                    case ACETriggerType.Output:
                        _linkingCachedDataManager.Triggers.ClearAllOutput(session.TenantId);
                        break;
                    case ACETriggerType.Panel:
                        _linkingCachedDataManager.Triggers.ClearAllPanel(session.TenantId);
                        break;
                    case ACETriggerType.Reader:
                        _linkingCachedDataManager.Triggers.ClearAllReader(session.TenantId);
                        break;
                    case ACETriggerType.Timer:
                        // Timer triggers have no cache to clear; instead their scheduled task is
                        // cancelled by name, e.g. tenant "t1" and trigger 42 give "t1::42".
                        _taskManager.Cancel(session.TenantId + "::" + actionPlanTrigger.Id);
                        break;
                    case ACETriggerType.UserDb:
                        _linkingCachedDataManager.Triggers.ClearAllUserDb(session.TenantId);
                        break;
                }
            }

            var dbNotificationRules = await db.NotificationRules
                                              .Where(e => e.PartitionId == id)
                                              .ToListAsync();
            foreach (NotificationRule notificationRule in dbNotificationRules)
            {
                // Each rule is dropped from _ruleManager by its id as a string before its row is
                // removed; styles below follow the same pattern with _ruleMetadataManager.
                _ruleManager.RemoveRule(session.TenantId, notificationRule.Id.ToString());
                db.NotificationRules.Remove(notificationRule);
            }
            var dbNotificationStyles = await db.NotificationStyles
                                               .Where(e => e.PartitionId == id)
                                               .ToListAsync();
            foreach (NotificationStyle notificationStyle in dbNotificationStyles)
            {
                _ruleMetadataManager.RemoveRule(session.TenantId, notificationStyle.Id.ToString());
                db.NotificationStyles.Remove(notificationStyle);
            }

            // The activity factory receives the same context before SaveChangesAsync, so anything
            // it adds to that context is saved with the deletions.
            _adminActivityFactory.Create<Partition>(db, dbPartition, ActivityType.Deleted);
            // This single save writes every soft delete and removal made above, and the commit
            // follows it.
            await db.SaveChangesAsync();

            db.Database.CommitTransaction();

            // Pending panel changes are cleared only after the commit, keyed by tenant, customer
            // and partition id.
            await _panelChangeTracker.ClearChanges(session.TenantId, dbPartition.CustomerId, dbPartition.Id);

            // The response carries the id of the partition that was deleted.
            return new OkObjectResult(new GenericDeleteResponse(dbPartition.Id));
        }
    }
}
