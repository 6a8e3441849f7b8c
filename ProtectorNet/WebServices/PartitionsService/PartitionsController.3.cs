/*
 * Deletes a partition and the records that depend on it, all inside one database transaction. The
 * partition is looked up within the caller's system; many child tables keep their rows but have
 * their PartitionID moved to a per-table default value. Cameras, badge templates, maps, badge
 * images and privileges are removed. Each site in the partition is then taken apart: users and
 * their cards, action plans, notification rules and styles, elevators, floors, doors, readers and
 * panels, and finally the site itself. Every change is staged in the one context's change tracker
 * and written by a single save just before commit; a concurrency failure on save becomes a 404 or
 * 500 response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PartitionsService
{
    /// <summary>
    /// API controller for Partition records
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ProtectorNet.ServiceDescriptionAttribute("Partitions Service", "Manage partitions within your system")]
    public partial class PartitionsController : SydeRo
    {
        #region Delete Methods
        /// <summary>
        /// Deletes the specified Partition record.
        /// <para>
        /// The application supports recovery of deleted records.
        /// </para>
        /// </summary>
        /// <param name="id">ID of the existing Partition to be deleted.</param>
        [HttpDelete(@"/api/Partitions/{id}")]
        [ProducesResponseType(typeof(GenericDeleteResponse), 200)]
        [ProducesResponseType(typeof(GenericDeleteError), 401)]
        [ProducesResponseType(typeof(GenericDeleteError), 404)]
        [ProducesResponseType(typeof(GenericDeleteError), 422)]
        [ProducesResponseType(typeof(GenericDeleteError), 500)]
        public async Task<ActionResult<GenericDeleteResponse>> Delete(int id)
        {
            // Both the context and the session are disposed when this block ends, so every query
            // and change below must finish inside it. The session supplies the SystemID and SiteID
            // used further down.
            using (ProtectorNet.Db.MainDatabaseContext dbContext = await DbContextHelper.GetDbContextAsync())
            using (HCCustomSession HCCustomSession = await HCCustomSessionMethods.GetHCCustomSession(true))
            {
                // IgnoreQueryFilters lets the lookup find a partition that global filters would
                // hide. The SystemID condition limits deletion to the caller's system, so an id
                // from another system gets the same 404 as an id that does not exist.
                Partition? dbRecord = await dbContext.Partitions
                    .IgnoreQueryFilters()
                    .FirstOrDefaultAsync(x => x.PartitionID == id
                     && x.SystemID == HCCustomSession.SystemID);

                // Nothing has been changed or opened yet at this point, so returning early needs
                // no rollback.
                if (dbRecord == null)
                {
                    return NotFound(new GenericDeleteError()
                    {
                        Code = ((int)HttpStatusCodes.NotFound).ToString(),
                        Message = "Partition record not found."
                    });
                }

                // Only DbUpdateConcurrencyException is caught below; any other exception leaves
                // the method after the transaction is disposed.
                try
                {
                    // Disposing an EF Core transaction that was never committed rolls it back, so
                    // if any step below throws before Commit, none of the staged writes remain.
                    using var transaction = await dbContext.Database.BeginTransactionAsync();

                    #region Delete Camera Integrator Associations
                    // This query is tracked (no AsNoTracking), so the PartitionID change made on
                    // the next line is detected and written by SaveChangesAsync. The same pattern
                    // repeats for the reassignment blocks that follow, and an empty list simply
                    // makes ForEach do nothing.
                    List<CameraIntegrator>? cameraIntegrators = await dbContext.CameraIntegrators
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    // Rows are reassigned, not deleted. For example, three integrators with
                    // PartitionID equal to id each end up holding cameraIntegratorDefaultID after
                    // the save.
                    cameraIntegrators.ForEach(x => x.PartitionID = cameraIntegratorDefaultID);
                    #endregion

                    #region Delete Camera Associations
                    List<CameraAssociation>? cameraAssociations = await dbContext.CameraAssociations
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    cameraAssociations.ForEach(x => x.PartitionID = cameraAssociationDefaultID);
                    #endregion

                    #region Delete Cameras
                    // Motion zones are loaded with each camera so that they can be marked for
                    // removal before the camera itself. Passing an untracked entity to Remove
                    // attaches it in the Deleted state.
                    List<Camera>? cameras = await dbContext.Cameras
                        .Include(x => x.CameraMotionZones)
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    // For each camera, its motion zones are removed first and then the camera.
                    foreach (var camera in cameras)
                    {
                        // Iterating a copy keeps the loop valid if attaching the zone during
                        // Remove alters the navigation collection through fixup.
                        foreach (var cz in camera.CameraMotionZones.ToList())
                        {
                            dbContext.CameraMotionZones.Remove(cz);
                        }
                        dbContext.Cameras.Remove(camera);
                    }

                    cameras.ForEach(x => x.PartitionID = cameraDefaultID);
                    #endregion

                    #region Delete Schlage Engage Sites

                    // Tracked, so the PartitionID assignment below is saved for every row found.
                    var schlageEngageSites = await dbContext.SchlageEngageSites
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    schlageEngageSites.ForEach(x => x.PartitionID = schlageEngageSiteDefaultID);

                    #endregion

                    #region Delete Access Privilege Groups
                    // From here to the alarm-variable block, each table is handled the same way:
                    // rows in the partition are loaded with tracking and keep existing under that
                    // table's own default partition value.
                    var privilegeGroups = await dbContext.AccessPrivilegeGroups
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    privilegeGroups.ForEach(x => x.PartitionID = privilegeGroupDefaultID);
                    #endregion

                    #region Delete HolidayDoorGroups
                    var holidayDoorGroups = await dbContext.HolidayDoorGroups
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayDoorGroups.ForEach(x => x.PartitionID = holidayDoorGroupDefaultID);
                    #endregion

                    #region Delete Holiday Floor Groups
                    var holidayFloorGroups = await dbContext.HolidayFloorGroups
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayFloorGroups.ForEach(x => x.PartitionID = holidayFloorGroupDefaultID);
                    #endregion

                    #region Delete FloorTimeZones
                    var floorTimeZones = await dbContext.FloorTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    floorTimeZones.ForEach(x => x.PartitionID = floorTimeZoneDefaultID);
                    #endregion

                    #region Delete HolidayFloorGroupTimeZones
                    var holidayFloorGroupTimeZones = await dbContext.HolidayFloorGroupTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayFloorGroupTimeZones.ForEach(x => x.PartitionID = holidayFloorGroupTimeZoneDefaultID);
                    #endregion

                    #region Delete DoorTimeZones
                    var doorTimeZones = await dbContext.DoorTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    doorTimeZones.ForEach(x => x.PartitionID = doorTimeZoneDefaultID);
                    #endregion

                    #region Delete HolidayDoorGroupTimeZones
                    var holidayDoorGroupTimeZones = await dbContext.HolidayDoorGroupTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayDoorGroupTimeZones.ForEach(x => x.PartitionID = holidayDoorGroupTimeZoneDefaultID);
                    #endregion

                    #region Delete Holidays
                    var holidays = await dbContext.Holidays
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidays.ForEach(x => x.PartitionID = holidayDefaultID);
                    #endregion

                    #region Delete HolidayUserGroupTimeZones
                    var holidayUserGroupTimeZones = await dbContext.HolidayUserGroupTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayUserGroupTimeZones.ForEach(x => x.PartitionID = holidayUserGroupTimeZoneDefaultID);
                    #endregion

                    #region Delete HolidayUserGroups
                    var holidayUserGroups = await dbContext.HolidayUserGroups
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayUserGroups.ForEach(x => x.PartitionID = holidayUserGroupDefaultID);
                    #endregion

                    #region Delete UserTimeZones
                    var userTimeZones = await dbContext.UserTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    userTimeZones.ForEach(x => x.PartitionID = userTimeZoneDefaultID);
                    #endregion

                    #region Delete Input TimeZones
                    var inputTimeZones = await dbContext.InputTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    inputTimeZones.ForEach(x => x.PartitionID = inputTimeZoneDefaultID);
                    #endregion

                    #region Delete Output TimeZones
                    var outputTimeZones = await dbContext.OutputTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    outputTimeZones.ForEach(x => x.PartitionID = outputTimeZoneDefaultID);
                    #endregion

                    #region Delete Holiday Input and Output Groups

                    var holidayInputAndOutputGroups = await dbContext.HolidayIOGroup
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayInputAndOutputGroups.ForEach(x => x.PartitionID = holidayIOGroupDefaultID);
                    #endregion

                    #region Delete HolidayInputGroupTimeZones

                    var holidayInputGroupTimeZones = await dbContext.HolidayInputGroupTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayInputGroupTimeZones.ForEach(x => x.PartitionID = holidayInputGroupTimeZoneDefaultID);

                    #endregion

                    #region Delete HolidayOutputGroupTimeZones

                    var holidayOutputGroupTimeZones = await dbContext.HolidayOutputGroupTimeZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    holidayOutputGroupTimeZones.ForEach(x => x.PartitionID = holidayOutputGroupTimeZoneDefaultID);

                    #endregion

                    #region Delete Alarm Variables

                    // Only variables of the Alarm type are selected, so other variable types in
                    // this partition keep their PartitionID. IgnoreQueryFilters applies to the
                    // whole query wherever it appears in the chain.
                    var alarmVariables = await dbContext.AceVariables
                        .Where(v => v.VariableType == AceVariableType.Alarm)
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    alarmVariables.ForEach(x => x.PartitionID = aceVariableDefaultId);

                    #endregion

                    #region Delete Alarm Zones

                    // Zones and, next, alarm partitions are reassigned on their own PartitionID
                    // before the panels, so they are moved even if their panel lies in another
                    // partition.
                    var alarmZones = await dbContext.AlarmZones
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    alarmZones.ForEach(x => x.PartitionID = alarmZoneDefaultId);

                    #endregion

                    #region Delete Alarm Partitions

                    var alarmPartitions = await dbContext.AlarmPartitions
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    alarmPartitions.ForEach(x => x.PartitionID = alarmPartitionDefaultId);

                    #endregion

                    #region Delete Alarm Panels

                    // The zones and partitions of each panel are loaded with it, but only the
                    // panels' own PartitionID is changed here.
                    var alarmPanels = await dbContext.AlarmPanels
                        .IgnoreQueryFilters()
                        .Include(x => x.AlarmZones)
                        .Include(x => x.AlarmPartitions)
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    alarmPanels.ForEach(x => x.PartitionID = alarmPanelDefaultId);

                    #endregion

                    #region Delete Schlage Engage Sites

                    var _dbEngageSites = await dbContext.SchlageEngageSites
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    _dbEngageSites.ForEach(x => x.PartitionID = defaultPartitionID);

                    #endregion

                    #region Delete Photo Badge Templates

                    // Templates have no PartitionID filter of their own; they are matched through
                    // the partition of the site they belong to.
                    var photoBadgesTempaltes = await dbContext.PhotoBadgeTemplates
                        .Where(x => x.Site.Partition.PartitionID == id)
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .ToListAsync();

                    // Both item collections are cleared before the template is marked for removal,
                    // so the links to those items are dropped along with it.
                    photoBadgesTempaltes.ForEach(x => { 
                        x.PhotoBadgeTemplateLayerItems.Clear();
                        x.PhotoBadgeTemplateAdditionalItems.Clear();
                        dbContext.PhotoBadgeTemplates.Remove(x);
                    });

                    #endregion

                    #region Remove Maps

                    // dbRecord.PartitionID equals id because of the earlier lookup; maps are
                    // matched through their site's partition, and their graphic files are loaded
                    // so that the links can be cleared.
                    var maps = await dbContext.Maps
                        .Include(x => x.MapGraphicFiles)
                        .Where(x => x.Site.PartitionID == dbRecord.PartitionID)
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .ToListAsync();

                    maps.ForEach(x => { 
                        x.MapGraphicFiles.Clear();
                        dbContext.Maps.Remove(x);
                    });

                    #endregion

                    #region Delete Photo Badge Images

                    // Badge images are matched through the partition of the site their OtherSite
                    // navigation points to.
                    var photoBadgeImages = await dbContext.PhotoBadgeImages
                        .Where(x=>x.OtherSite.Partition.PartitionID==id)
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .ToListAsync();

                    // The OtherSite reference is set to null before removal, so the image no
                    // longer points at a site that is being deleted.
                    photoBadgeImages.ForEach(x=>{ 
                        x.OtherSite = null;
                        dbContext.PhotoBadgeImages.Remove(x);
                    });
                    #endregion

                    #region Delete Privileges

                    // All six link collections are loaded so that clearing them below marks each
                    // link to alarms, doors, elevators, groups, users and CSV users for removal.
                    var privileges = await dbContext.Privileges
                        .Include(x => x.Alarms)
                        .Include(x => x.Doors)
                        .Include(x => x.Elevators)
                        .Include(x => x.Groups)
                        .Include(x => x.Users)
                        .Include(x => x.CSVUsers)
                        .Where(x => x.Site.PartitionID == id)
                        .AsNoTracking()
                        .IgnoreQueryFilters()
                        .ToListAsync();

                    // Every link collection is emptied first, and then the privilege itself is
                    // marked deleted.
                    foreach (var privilege in privileges)
                    {
                        privilege.Alarms.Clear();
                        privilege.Doors.Clear();
                        privilege.Elevators.Clear();
                        privilege.Groups.Clear();
                        privilege.Users.Clear();
                        privilege.CSVUsers.Clear();

                        dbContext.Privileges.Remove(privilege);
                    }
                    #endregion

                    #region Delete Sites

                    // Sites are tracked, with elevator panels and their floors, hardware panels
                    // and IO panels loaded. The per-site loop below uses those loaded collections
                    // directly instead of querying for them again.
                    var sites = await dbContext.Sites
                        .Include(x => x.ElevatorPanels).ThenInclude(x => x.Floors)
                        .Include(x => x.HardwarePanels)
                        .Include(x => x.IOPanels)
                        .IgnoreQueryFilters()
                        .Where(x => x.PartitionID == id)
                        .ToListAsync();

                    // Each site is processed in a fixed order: users and cards, action plans,
                    // notification rules and styles, integrators, audit rows, elevators, floors,
                    // doors, readers, floor panels, door panels, IO panels and, last of all, the
                    // site.
                    foreach (var site in sites)
                    {
                        #region Delete Users

                        // A user matches if any one of SiteID, HomeSiteID or CurrentSiteID equals
                        // this site. The null checks make sure that a column with no value never
                        // causes a match.
                        var users = await dbContext.Users
                            .Include(x => x.ClassicPIN)
                            .Include(x => x.CSVInfo)
                            .Include(x => x.PlusPinInfo)
                            .Include(x => x.SignInReport)
                            .Include(x => x.ThreeDigitPIN)
                            .Include(x => x.FourDigitPIN)
                            .AsNoTracking()
                            .IgnoreQueryFilters()
                            .Where(x => (x.SiteID != null && x.SiteID == site.SiteID) ||
                             (x.HomeSiteID != null && x.HomeSiteID == site.SiteID) ||
                             (x.CurrentSiteID != null && x.CurrentSiteID == site.SiteID))
                            .ToListAsync();

                        // Door and elevator links are cleared and the user's cards are removed
                        // before the user is marked deleted.
                        foreach (var user in users)
                        {
                            user.Doors.Clear();
                            user.Elevators.Clear();

                            #region Delete Cards

                            // One query runs per user. Doors are loaded so that clearing them
                            // drops the card-to-door links before the card is removed.
                            var cards = await dbContext.Cards
                                .IgnoreQueryFilters()
                                .AsNoTracking()
                                .Include(x => x.Doors)
                                .Where(x => x.UserID == user.UserID).ToListAsync();

                            foreach (var card in cards)
                            {
                                card.Doors.Clear();
                                dbContext.Cards.Remove(card);
                            }

                            #endregion

                            dbContext.Users.Remove(user);
                        }

                        #endregion

                        #region Delete Action Plans

                        // Triggers are loaded with each plan so that their type can be changed
                        // before the plan is removed.
                        var actionPlans = await dbContext.ActionPlans
                            .Include(x => x.Triggers)
                            .IgnoreQueryFilters()
                            .AsNoTracking()
                            .Where(x => x.SiteID == site.SiteID)
                            .ToListAsync();

                        foreach (var actionPlan in actionPlans)
                        {
                            foreach (var trigger in actionPlan.Triggers.ToList())
                            {
                                // Only FACILITY_STATE triggers are changed to PROJECT; triggers of
                                // any other type keep their type.
                                if (trigger.TriggerType == ACETriggerType.FACILITY_STATE)
                                {
                                    trigger.TriggerType = ACETriggerType.PROJECT;
                                }
                            }

                            dbContext.ActionPlans.Remove(actionPlan);
                        }

                        #endregion

                        #region Delete Notification Rules

                        // Zones, email addresses and devices are all cleared before each rule is
                        // marked for removal; only the zones are loaded by this query.
                        var notificationRules = await dbContext.NotificationRules
                            .Include(x=>x.NotificationZones)
                            .IgnoreQueryFilters()
                            .AsNoTracking()
                            .Where(x => x.SiteID == site.SiteID)
                            .ToListAsync();

                        foreach (var notificationRule in notificationRules)
                        {
                            notificationRule.NotificationZones.Clear();
                            notificationRule.NotificationEmailAddresses.Clear();
                            notificationRule.NotificationDevices.Clear();
                            dbContext.NotificationRules.Remove(notificationRule);
                        }

                        #endregion

                        #region Delete Notification Styles

                        // Styles are removed directly; none of their related data is loaded or
                        // cleared.
                        var notificationStyles = await dbContext.NotificationStyles
                            .IgnoreQueryFilters()
                            .AsNoTracking()
                            .Where(x => x.SiteID == site.SiteID)
                            .ToListAsync();

                        notificationStyles.ForEach(x =>
                        {
                            dbContext.NotificationStyles.Remove(x);
                        });

                        #endregion                
                        #region Delete Integrator

                        // Integrators are tracked and kept, but their SiteID is moved to
                        // integratorDefaultID so that they no longer point at this site.
                        var integrators = await dbContext.Integrators
                            .IgnoreQueryFilters()
                            .Where(x => x.SiteID == site.SiteID)
                            .ToListAsync();

                        integrators.ForEach(x => x.SiteID = integratorDefaultID);
                        #endregion

                        //if other record points to this site in the IntegratorModificationAudit table, set that other SiteID to the Home Site
                        var integratorModificationAudit = await dbContext.IntegratorModificationAudits
                            .IgnoreQueryFilters()
                            .Where(x => x.IntegratorSiteID == site.SiteID)
                            .ToListAsync();

                        // Example: an audit row with IntegratorSiteID 12 and a session whose
                        // SiteID is 1 ends up holding 1 after the save.
                        integratorModificationAudit.ForEach(x => x.IntegratorSiteID = HCCustomSession.SiteID);

                        #region Delete Elevators

                        // The query is only built here and runs when ToListAsync is called in the
                        // loop below. Elevators are matched through the site of their zone's
                        // port's panel.
                        IQueryable<Elevator>? dbElevators = dbContext.Elevators
                            .AsNoTracking()
                            .IgnoreQueryFilters()
                            .Include(x => x.ElevatorCameraBiometricReader)
                            .Include(x => x.ElevatorGUIReader)
                            .Include(x => x.ElevatorIOSchedules)
                            .Include(x => x.ElevatorOneTimeRunTimeZones)
                            .Include(x => x.ElevatorReader)
                            .Include(x => x.ElevatorTimedAccess)
                            .Where(x => x.Zone.Port.Panel.SiteID == site.SiteID);

                        foreach (var elevator in await dbElevators.ToListAsync())
                        {
                            dbContext.Elevators.Remove(elevator);
                        }

                        #endregion

                        #region Remove Floors

                        // Floors come from the elevator panels and floors loaded with the site, so
                        // no extra query is needed to find them.
                        foreach (var panel in site.ElevatorPanels)
                        {
                            foreach (var floor in panel.Floors)
                            {
                                // The one-time run time zones of each floor are removed before the
                                // floor itself; this query is enumerated synchronously by the
                                // foreach below.
                                IQueryable<FloorOneTimeRunTimeZone>? dbFloorOneTimeRunTimeZone = FloorOneTimeRunTimeZone.GetManyByFloor(floor);

                                foreach (FloorOneTimeRunTimeZone record in dbFloorOneTimeRunTimeZone)
                                {
                                    dbContext.FloorOneTimeRunTimeZones.Remove(record);
                                }

                                dbContext.Floors.Remove(floor);
                            }
                        }

                        #endregion

                        #region Remove Doors

                        // Doors are matched by the site of their zone's port's panel, not by the
                        // panel the loop is currently on.
                        foreach (var panel in site.HardwarePanels)
                        {
                            IQueryable<Door>? dbDoors = dbContext.Doors
                                .IgnoreQueryFilters()
                                .Include(x => x.DoorCameraBiometricReader)
                                .Include(x => x.DoorGUIReader)
                                .Include(x => x.DoorIOSchedules)
                                .Include(x => x.DoorOneTimeRunTimeZones)
                                .Include(x => x.Readers)
                                .Include(x => x.DoorTimedAccess)
                                .Where(x => x.Zone.Port.Panel.SiteID == site.SiteID);

                            // Each door's one-time run time zones are removed before the door
                            // itself; the ToList copy keeps the inner loop valid while records are
                            // removed.
                            foreach (Door door in await dbDoors.ToListAsync())
                            {
                                foreach (DoorOneTimeRunTimeZone record in door.DoorOneTimeRunTimeZones.ToList())
                                {
                                    dbContext.DoorOneTimeRunTimeZones.Remove(record);
                                }

                                dbContext.Doors.Remove(door);
                            }
                        }

                        #endregion

                        #region Remove Readers

                        // Readers are matched by the site of their port's panel. Exit doors and
                        // linked readers are loaded so that the links can be cleared.
                        foreach (var panel in site.HardwarePanels)
                        {
                            IQueryable<Reader>? dbReaders = dbContext.Readers
                                .IgnoreQueryFilters()
                                .Include(x => x.ExitDoors)
                                .Include(x => x.LinkedReaders)
                                .Where(x => x.Port.Panel.SiteID == site.SiteID);

                            foreach (var reader in await dbReaders.ToListAsync())
                            {
                                // Linked readers form a reader-to-reader relation. Clearing each
                                // partner's own LinkedReaders and then this reader's drops the
                                // link in both directions before removal.
                                reader.LinkedReaders.ToList().ForEach(x => x.LinkedReaders.Clear());
                                reader.ExitDoors.Clear();
                                reader.LinkedReaders.Clear();
                                dbContext.Readers.Remove(reader);
                            }
                        }

                        #endregion

                        #region Delete Floor Panels

                        // For each elevator panel loaded with the site, the floor-panel row with
                        // the same PanelID is looked up and passed to Remove.
                        foreach (var panel in site.ElevatorPanels)
                        {
                            FloorControlPanel? dbPanel = await dbContext.FloorPanels.FirstOrDefaultAsync(x => x.PanelID == panel.PanelID);
                            dbContext.FloorPanels.Remove(dbPanel);
                        }

                        #endregion

                        #region Delete Door Panels

                        // Door panels are handled the same way, keyed by the PanelID of each
                        // hardware panel loaded with the site.
                        foreach (var panel in site.HardwarePanels)
                        {
                            DoorControlPanel dbPanel = await dbContext.DoorPanels.FirstOrDefaultAsync(x => x.PanelID == panel.PanelID);
                            dbContext.DoorPanels.Remove(dbPanel);
                        }

                        #endregion

                        #region Delete IO Panels

                        // IO panels were loaded and tracked with the site, so they are removed
                        // without a further query.
                        foreach (IOPanel panel in site.IOPanels)
                        {
                            dbContext.IOPanels.Remove(panel);
                        }

                        #endregion

                        #region Delete Site.

                        // The site is marked deleted only after everything that references it
                        // above has been staged.
                        dbContext.Sites.Remove(site);
                        #endregion
                    }

                    #endregion

                    // The partition is marked deleted last, after all of its dependents have been
                    // reassigned or staged for removal.
                    dbContext.Partitions.Remove(dbRecord);
                    // This single save writes every staged update and delete from the steps above.
                    // If it throws, Commit is skipped and disposing the transaction rolls
                    // everything back.
                    await dbContext.SaveChangesAsync();
                    // The changes become permanent only here; the response then echoes the deleted
                    // id.
                    transaction.Commit();
                    return new GenericDeleteResponse() { ID = id };
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A concurrency exception is raised when a staged update or delete affects no
                    // rows. Exists decides whether the partition has meanwhile gone, which yields
                    // a 404, or whether the save failed for another reason.
                    if (!Exists(id))
                    {
                        return NotFound(new GenericDeleteError()
                        {
                            Code = ((int)HttpStatusCodes.NotFound).ToString(),
                            Message = "Partition record not found."
                        });
                    }
                    else
                    {
                        // The message includes the id, so a failed delete of partition 7 reports
                        // "…Partition record with ID 7."
                        return StatusCode(500, new GenericDeleteError()
                        {
                            Code = "500",
                            Message = $"An exception occured when attempting to delete the Partition record with ID {id}."
                        });
                    }
                }
            }
        }
        #endregion
    }
}
