/*
 * Serves as the Entity Framework Core context for the tenant's access-control data, and runs two
 * steps before each asynchronous save writes to the database. First, each added or modified entity
 * is checked with data-annotation validation. Then, unless switched off, the context loads each
 * customer's live partitions with their installed panels and adds panels that exist only in
 * memory. It builds a customer-to-partition map of flags, and pending entries that can affect
 * panels set those flags through their partition. Each flagged partition is then passed, with the
 * tenant id, to the panel change tracker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Cameras.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm;
using ProtectorNet.MultiTenant;
using LinqKit;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Db.EntraID;
using ProtectorNet.Db.VMS;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Db
{

    public class MainDatabaseContext : DbContext
    {

        /// <summary>
        /// When false, an asynchronous save still validates entities but skips partition flagging
        /// entirely, so no partition is marked for that save. Set it before calling
        /// SaveChangesAsync.
        /// </summary>
        public bool UseChangeTracker { get; set; } = true;

        private const int COMMAND_TIMEOUT_DEFAULT = 180;
        private readonly ILogger<MainDatabaseContext> _log;
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Supplies the Id passed as the first argument to every MarkAsChanged call, so flags
        /// raised here are scoped to this tenant.
        /// </summary>
        private readonly TenantConfig _tenant;
        /// <summary>
        /// May be null. Both tracking methods test it, log a warning and return false instead of
        /// flagging, and the surrounding save still goes ahead.
        /// </summary>
        private readonly IPanelChangeTracker _panelChangeTracker;

        /// <summary>
        /// Stores the four dependencies as given with no null checks. Of them, only the panel
        /// change tracker is null-tested later.
        /// </summary>
        public MainDatabaseContext(DbContextOptions<MainDatabaseContext> dbOptions,
            TenantConfig tenant,
            IPanelChangeTracker panelChangeTracker,
            ILogger<MainDatabaseContext> log,
            ILoggerFactory loggerFactory) : base(dbOptions)
        {
            _panelChangeTracker = panelChangeTracker;
            _log = log;
            _loggerFactory = loggerFactory;
            _tenant = tenant;
        }

        /// <summary>
        /// USED ONLY for migrations
        /// </summary>
        /// <param name="dbOptions"></param>
        public MainDatabaseContext(DbContextOptions dbOptions) : base(dbOptions)
        {
        }

        public virtual DbSet<Tag> Tags { get; set; }
        public virtual DbSet<StatusDevice> StatusDevices { get; set; }
        public virtual DbSet<PanelFeatureView> PanelFeaturesView { get; set; }
        public virtual DbSet<DoorFeatureView> DoorFeatureView { get; set; }
        public virtual DbSet<AceVariable> AceVariables { get; set; }
        public virtual DbSet<UserReaderPanelAction> UserReaderPanelActions { get; set; }
        public virtual DbSet<LDAPCredentialConfigurationItem> LDAPCredentialConfigurationItems { get; set; }
        public virtual DbSet<LDAPDomainConfiguration> LDAPDomainConfigurations { get; set; }


        public virtual DbSet<AccessPrivilegeGroup> AccessPrivilegeGroups { get; set; }
        public virtual DbSet<AdministrativeActivity> AdministrativeActivity { get; set; }
        public virtual DbSet<AdministratorPartitionPrivilege> AdministratorPartitionPrivileges { get; set; }
        public virtual DbSet<Administrator> Administrators { get; set; }
        public virtual DbSet<AdministratorAuthenticator> AdministratorAuthenticators { get; set; }
        public virtual DbSet<APGReaderAssignment> APGReaderAssignments { get; set; }
        public virtual DbSet<APGFloorAssignment> APGFloorAssignments { get; set; }
        public virtual DbSet<APGEngageLockAssignment> APGEngageLockAssignments { get; set; }
        public virtual DbSet<APGDSRLockAssignment> APGDSRLockAssignments { get; set; }
        public virtual DbSet<Card> Cards { get; set; }
        public virtual DbSet<Credential> Credentials { get; set; }
        public virtual DbSet<Customer> Customers { get; set; }
        /// <summary>
        /// Base set for the whole door hierarchy. Doors, MonitoredDoors and UnmanagedDoors below
        /// are filtered queries over it, so doors of any of those kinds are added and removed
        /// through this set.
        /// </summary>
        public virtual DbSet<DoorBase> AllDoors { get; set; }
        public virtual DbSet<ReportTemplateSettings> ReportTemplateSettings { get; set; }

        public virtual DbSet<PanelAction> PanelActions { get; set; }
        public virtual DbSet<StoredNotification> StoredNotifications { get; set; }
        public virtual DbSet<ActionPlanNotification> ActionPlanNotifications { get; set; }
        public virtual DbSet<AlertNotification> AlertNotifications { get; set; }
        public virtual DbSet<AlertAcknowledgement> AlertAcknowledgements { get; set; }
        public virtual DbSet<AlertRequirement> AlertRequirements { get; set; }
        public virtual DbSet<AlertRule> AlertRules { get; set; }
        public virtual DbSet<AlertRuleRequirement> AlertRuleRequirements { get; set; }
        public virtual DbSet<RuleGroup> RuleGroups { get; set; }
        public virtual DbSet<AreaNotification> AreaNotifications { get; set; }
        public virtual DbSet<CameraNotificationAssociation> CameraNotificationAssociations { get; set; }
        public virtual DbSet<CardNotification> CardNotifications { get; set; }
        public virtual DbSet<DoorNotification> DoorNotifications { get; set; }
        public virtual DbSet<ElevatorNotification> ElevatorNotifications { get; set; }
        public virtual DbSet<FloorNotification> FloorNotifications { get; set; }
        public virtual DbSet<InputNotification> InputNotifications { get; set; }
        public virtual DbSet<MessageNotification> MessageNotifications { get; set; }
        public virtual DbSet<OutputNotification> OutputNotifications { get; set; }
        public virtual DbSet<PanelNotification> PanelNotifications { get; set; }
        public virtual DbSet<ReaderNotification> ReaderNotifications { get; set; }
        public virtual DbSet<UserNotification> UserNotifications { get; set; }
        public virtual DbSet<AlarmPanelNotification> AlarmPanelNotifications { get; set; }
        public virtual DbSet<AlarmPartitionNotification> AlarmPartitionNotifications { get; set; }
        public virtual DbSet<AlarmZoneNotification> AlarmZoneNotifications { get; set; }
        public virtual DbSet<NotificationRule> NotificationRules { get; set; }
        public virtual DbSet<NotificationStyle> NotificationStyles { get; set; }
        public virtual DbSet<LiveCameraRule> LiveCameraRules { get; set; }
        /// <summary>
        /// Filters AllDoors by runtime type and casts each item, giving a composable IQueryable
        /// rather than a DbSet, so it has no Add or Remove. MonitoredDoors and UnmanagedDoors work
        /// the same way.
        /// </summary>
        public virtual IQueryable<Door> Doors { get => AllDoors.Where(t => t is Door).Select(a => (Door)a); }
        public virtual IQueryable<MonitoredDoor> MonitoredDoors { get => AllDoors.Where(t => t is MonitoredDoor).Select(a => (MonitoredDoor)a); }
        public virtual IQueryable<UnmanagedDoor> UnmanagedDoors { get => AllDoors.Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a); }
        public virtual DbSet<Elevator> Elevators { get; set; }
        public virtual DbSet<Floor> Floors { get; set; }
        public virtual DbSet<HardwarePanel> Panels { get; set; }
        public virtual DbSet<Area> Areas { get; set; }
        public virtual DbSet<DoorTimeSpan> DoorTimeSpans { get; set; }
        public virtual DbSet<DoorTimeZone> DoorTimeZones { get; set; }
        public virtual DbSet<FloorTimeSpan> FloorTimeSpans { get; set; }
        public virtual DbSet<FloorTimeZone> FloorTimeZones { get; set; }
        public virtual DbSet<InputTimeSpan> InputTimeSpans { get; set; }
        public virtual DbSet<InputTimeZone> InputTimeZones { get; set; }
        public virtual DbSet<OutputTimeSpan> OutputTimeSpans { get; set; }
        public virtual DbSet<OutputTimeZone> OutputTimeZones { get; set; }
        public virtual DbSet<EmailConfiguration> EmailConfiguration { get; set; }
        public virtual DbSet<EmailTemplate> EmailTemplates { get; set; }
        public virtual DbSet<Holiday> Holidays { get; set; }
        public virtual DbSet<HolidayFloorGroup> HolidayFloorGroups { get; set; }
        public virtual DbSet<HolidayFloorGroupAssignment> HolidayFloorGroupAssignments { get; set; }
        public virtual DbSet<HolidayFloorGroupTimeSpan> HolidayFloorGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayFloorGroupTimeZone> HolidayFloorGroupTimeZones { get; set; }
        public virtual DbSet<HolidayDoorGroup> HolidayDoorGroups { get; set; }
        public virtual DbSet<HolidayDoorGroupAssignment> HolidayDoorGroupAssignments { get; set; }
        public virtual DbSet<HolidayDoorGroupTimeSpan> HolidayDoorGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayDoorGroupTimeZone> HolidayDoorGroupTimeZones { get; set; }
        public virtual DbSet<HolidayIOGroupAssignment> HolidayIOGroupAssignments { get; set; }
        public virtual DbSet<HolidayInputGroupTimeSpan> HolidayInputGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayInputGroupTimeZone> HolidayInputGroupTimeZones { get; set; }
        public virtual DbSet<HolidayIOGroup> HolidayDeviceGroups { get; set; }
        public virtual DbSet<HolidayOutputGroupTimeSpan> HolidayOutputGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayOutputGroupTimeZone> HolidayOutputGroupTimeZones { get; set; }
        public virtual DbSet<HolidayUserGroup> HolidayUserGroups { get; set; }
        public virtual DbSet<HolidayUserGroupAssignment> HolidayUserGroupAssignments { get; set; }
        public virtual DbSet<HolidayUserGroupTimeSpan> HolidayUserGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayUserGroupTimeZone> HolidayUserGroupTimeZones { get; set; }
        public virtual DbSet<HolidayTemplate> HolidayTemplates { get; set; }
        public virtual DbSet<PanelInputConfiguration> InputConfigurationItems { get; set; }
        public virtual DbSet<ODMInputConfiguration> ODMInputConfigurationItems { get; set; }
        public virtual DbSet<IOInputConfiguration> IOInputConfigurationItems { get; set; }
        public virtual DbSet<PRSInputConfiguration> PRSInputConfigurationItems { get; set; }
        public virtual DbSet<DoorOneTimeRunTimeZone> DoorOneTimeRunTimeZones { get; set; }
        public virtual DbSet<FloorOneTimeRunTimeZone> FloorOneTimeRunTimeZones { get; set; }
        public virtual DbSet<OTRTemplate> OTRTemplates { get; set; }
        public virtual DbSet<Partition> Partitions { get; set; }
        public virtual DbSet<PasswordResetRequest> PasswordResetRequests { get; set; }
        public virtual DbSet<Reader> Readers { get; set; }
        public virtual DbSet<PanelRelayConfiguration> RelayConfigurationItems { get; set; }
        public virtual DbSet<IORelayConfiguration> IORelayConfigurationItems { get; set; }
        public virtual DbSet<ODMRelayConfiguration> ODMRelayConfigurationItems { get; set; }
        public virtual DbSet<SecurityLevel> SecurityLevels { get; set; }
        public virtual DbSet<Site> Sites { get; set; }

        public virtual DbSet<UserDescriptionField> UserDescriptionFields { get; set; }
        public virtual DbSet<UserDescriptionFieldValue> UserDescriptionFieldValues { get; set; }
        public virtual DbSet<UserDescriptionFieldOption> UserDescriptionFieldOptions { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserTimeSpan> UserTimeSpans { get; set; }
        public virtual DbSet<UserTimeZone> UserTimeZones { get; set; }
        public virtual DbSet<UserTemplate> UserTemplates { get; set; }
        public virtual DbSet<LDAPConflict> LDAPConflicts { get; set; }
        public virtual DbSet<APBUserPosition> APBUserPosition { get; set; }
        public virtual DbSet<ActionPlan> ActionPlans { get; set; }
        public virtual DbSet<ActionPlanTrigger> ActionPlanTriggers { get; set; }
        public virtual DbSet<Map> Maps { get; set; }
        public virtual DbSet<MapObject> MapObjects { get; set; }
        public virtual DbSet<AdministratorPushSubscription> PushSubscriptions { get; set; }
        public virtual DbSet<ServiceAccountRequest> ServiceAccountRequests { get; set; }
        public virtual DbSet<MobileCredential> MobileCredentials { get; set; }
        public virtual DbSet<VisitorAccessLink> VisitorAccessLink { get; set; }

        public virtual DbSet<Privilege> Privileges { get; set; }
        public virtual DbSet<SecurityGroup> SecurityGroups { get; set; }

        public virtual DbSet<PhotoBadgeTemplate> PhotoBadgeTemplates { get; set; }
        public virtual DbSet<PhotoBadgeTemplateImage> PhotoBadgeTemplateImages { get; set; }
        public virtual DbSet<PhotoBadgeImage> PhotoBadgeImages { get; set; }


        #region Alarm Integrator

        public virtual DbSet<Db.Alarm.AlarmServer> AlarmServers { get; set; }
        public virtual DbSet<Db.Alarm.UnknownAlarmServer> UnknownAlarmServers { get; set; }
        public virtual DbSet<Db.Alarm.RENBELIXAlarmServer> RENBELIXAlarmServers { get; set; }
        public virtual DbSet<Db.Alarm.AlarmPanel> AlarmPanels { get; set; }
        public virtual DbSet<Db.Alarm.RENBELIXAlarmPanel> RENBELIXAlarmPanels { get; set; }
        public virtual DbSet<Db.Alarm.AlarmPartition> AlarmPartitions { get; set; }
        public virtual DbSet<Db.Alarm.AlarmZone> AlarmZones { get; set; }
        public virtual DbSet<Db.Alarm.AlarmAccessCode> AlarmAccessCodes { get; set; }
        #endregion

        #region Schlage Integrator

        public virtual DbSet<SchlageEngageSite> SchlageEngageSites { get; set; }
        public virtual DbSet<SchlageDevice> SchlageDevices { get; set; }
        public virtual DbSet<SchlageLock> SchlageLocks { get; set; }
        public virtual DbSet<SchlageGateway> SchlageGateways { get; set; }
        public virtual DbSet<SchlageLockCredential> SchlageLockCredentials { get; set; }
        public virtual DbSet<SchlageLockDbUpdate> SchlageLockDbUpdates { get; set; }
        #endregion

        #region Dashboard
        public virtual DbSet<DashboardLayout> DashboardLayouts { get; set; }
        public virtual DbSet<DashboardWidget> DashboardWidgets { get; set; }
        #endregion

        #region HealthIssue

        public virtual DbSet<HealthIssue> HealthIssues { get; set; }
        public virtual DbSet<HealthSettings> HealthSettings { get; set; }
        #endregion

        public virtual DbSet<PrivilegeTemplate> PrivilegeTemplates { get; set; }
        public virtual DbSet<ReportEmailSetting> ReportEmailSettings { get; set; }

        #region Entra ID Integration

        public virtual DbSet<EntraIDConfig> EntraIDConfigs { get; set; }
        public virtual DbSet<EntraIDCredentialConfiguration> EntraIDCredentialConfigurations { get; set; }

        #endregion

        #region Lockset Integrator

        public virtual DbSet<LocksetIntegrationConfig> LocksetIntegrationConfigs { get; set; }
        public virtual DbSet<LocksetIntegrationDevice> LocksetIntegrationDevices { get; set; }
        public virtual DbSet<LocksetIntegrationDeviceLink> LocksetIntegrationDeviceLinks { get; set; }
        public virtual DbSet<LocksetIntegrationGateway> LocksetIntegrationGateways { get; set; }
        public virtual DbSet<LocksetIntegrationDoor> LocksetIntegrationDoors { get; set; }

        public DbSet<LocksetIntegrationJob> LocksetIntegrationJobs { get; set; }
        public DbSet<LocksetIntegrationJobItem> LocksetIntegrationJobItems { get; set; }
        public DbSet<LocksetIntegrationSnapshot> LocksetIntegrationSnapshots { get; set; }
        public virtual DbSet<LocksetIntegrationPendingConfigure> LocksetIntegrationPendingConfigures { get; set; }

        #endregion

        #region Camera Integrations

        public virtual DbSet<CameraIntegrator> CameraIntegrators { get; set; }
        public virtual DbSet<RecordingServer> RecordingServers { get; set; }
        public virtual DbSet<UnknownRecordingServer> UnknownRecordingServers { get; set; }
        public virtual DbSet<ThirdPartyCameraIntegrator> ThirdPartyCameraIntegrators { get; set; }

        public virtual DbSet<Camera> AllCameras { get; set; }

        public virtual DbSet<LocalCamera> LocalCameras { get; set; }
        public virtual DbSet<ThirdPartyCamera> ThirdPartyCameras { get; set; }


        public virtual DbSet<CameraAssociation> CameraAssociations { get; set; }

        public virtual DbSet<RecordingSchedule> RecordingSchedules { get; set; }
        public virtual DbSet<RecordingTimeSpan> RecordingTimeSpans { get; set; }

        public virtual DbSet<RecordingStorage> RecordingStorage { get; set; }
        public virtual DbSet<CameraProfile> CameraProfiles { get; set; }
        public virtual DbSet<ServerMotionRule> ServerMotionRules { get; set; }
        public virtual DbSet<CameraSnapshot> CameraSnapshots { get; set; }
        public virtual DbSet<CameraSnapshotMetadata> CameraSnapshotMetadata { get; set; }
        public virtual DbSet<AnalyticsEngine> AnalyticsEngines { get; set; }
        public virtual DbSet<CameraMatrixTemplate> CameraMatrixTemplates { get; set; }

        #endregion

        #region Intercom

        public virtual DbSet<IntercomIntegration> IntercomIntegrations { get; set; }
        public virtual DbSet<Intercom> Intercoms { get; set; }
        public virtual DbSet<Apartment> Apartments { get; set; }
        public virtual DbSet<ForwardList> ForwardLists { get; set; }
        public virtual DbSet<CallLog> CallLogs { get; set; }

        #endregion

        #region DSR

        public virtual DbSet<DSRAccessPoint> DSRAccessPoint { get; set; }
        public virtual DbSet<OdysseyDSRLink> OdysseyDSRLink { get; set; }
        public virtual DbSet<AssaDSR> AssaDSR { get; set; }

        #endregion

        #region Visitor Management System

        public virtual DbSet<Visit> Visits { get; set; }
        public virtual DbSet<VisitAPG> VisitAPGs { get; set; }
        public virtual DbSet<VisitHost> VisitHosts { get; set; }
        public virtual DbSet<VisitAttendee> VisitAttendees { get; set; }
        public virtual DbSet<VisitEnrollmentFlow> VisitEnrollmentFlows { get; set; }
        public virtual DbSet<VisitEnrollmentFlowBranch> VisitEnrollmentFlowBranches { get; set; }
        public virtual DbSet<VisitEnrollmentNode> VisitEnrollmentNodes { get; set; }
        public virtual DbSet<VisitEnrollmentNodeField> VisitEnrollmentNodeFields { get; set; }
        public virtual DbSet<Room> Rooms { get; set; }
        public virtual DbSet<RoomAPG> RoomAPGs { get; set; }
        public virtual DbSet<Reservation> Reservations { get; set; }

        public virtual DbSet<TempAPGUserRecord> TempAPGUsers { get; set; } 
        #endregion

        public virtual DbSet<EvoSaffireLockset> EvoSaffireLocksets { get; set; }
        public virtual DbSet<EvoSaffireReaderAssignment> EvoSaffireReaderAssignments { get; set; }


        public virtual DbSet<TornetraLockset> TornetraLocksets { get; set; }
        public virtual DbSet<TorneTraConfig> TorneTraConfigs { get; set; }


        #region Biometrics
        public virtual DbSet<BiometricIntegrator> BiometricIntegrators { get; set; }
        public virtual DbSet<BiometricDevice> BiometricDevices { get; set; }
        public virtual DbSet<SupremaCredential> SupremaCredentials { get; set; }
        #endregion

        public virtual DbSet<ReportEntry> Report { get; set; }
        public virtual DbSet<ReportEntryDeleted> ReportDeleted { get; set; }

        /// <summary>
        /// Left empty, so the provider, connection and other settings come only from the options
        /// passed to the constructor.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
        }

        #region Validated and Change Tracked (Customer Partition) Save Changes

        /// <summary>
        /// Saves all context changes asynchronously with change tracking
        /// </summary>
        /// <param name="acceptAllChangesOnSuccess"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // Validation runs first and throws on the first invalid entity, so a rejected save
            // neither flags partitions nor writes. Tracking must run before the base save, because
            // a successful save accepts all changes and resets the entry states and original
            // values that PerformChangeTracking reads.
            ValidateLocal();
            if (UseChangeTracker)
                await TrackChangesInContextAsync();
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Saves all context changes asynchronously with change tracking
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            // Same order as the overload above: validate, flag partitions while entry states and
            // original values still show the pending changes, then write.
            ValidateLocal();
            if (UseChangeTracker)
                await TrackChangesInContextAsync();
            return await base.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Saves all context changes synchronously with change tracking
        /// </summary>
        /// <returns>Can not be used, must async instead</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public override int SaveChanges()
        {
            // Throwing here makes any caller of the parameterless synchronous save fail at once,
            // rather than writing without validation or partition flagging.
            throw new InvalidOperationException("PLEASE USE SaveChangesAsync instead");
        }

        /// <summary>
        /// Analyzes the database context for changes and submits them to the tracking
        /// processing pipeline
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TrackChangesInContextAsync()
        {
            // Returning false tells the caller that no partitions were examined or flagged. It
            // does not stop the save that called this method.
            if (_panelChangeTracker == null)
            {
                _log.LogWarning("Change Tracker not loaded, changes will not be processed");
                return false;
            }

            // Partition info is loaded from the database first, then MarkAffectedPanels changes
            // that same list in place. This lets the map built next, and the lookups in
            // PerformChangeTracking, see panels that exist only in this context. Example: customer
            // 3 with partition 10 holding panels [5] and partition 11 holding none gives the map
            // {3: {10: false, 11: false}}.
            var partInfo = (await GetPartitionInfoAsync());
            MarkAffectedPanels(partInfo);
            var panelChanges = BuildChangeTrackerByPartitions(partInfo);
            // Continuing the example: a modified entity in partition 10 whose changed property
            // lacks IgnorePanelChange turns 10 to true. A change in partition 11 is skipped
            // because that partition has no panels, so only partition 10 is marked in the loop
            // below.
            await PerformChangeTracking(partInfo, panelChanges);
            // Loaded without tracking, so these partition copies add no entries to this context,
            // which is about to be saved. Like the map, the list excludes soft-deleted partitions.
            var parts = await Partitions.AsNoTracking().Where(a => a.DeletedOn == null).ToListAsync();
            foreach (var customer in panelChanges.Keys)
            {
                foreach (var partitionId in panelChanges[customer].Keys)
                {
                    if (panelChanges[customer][partitionId])
                    {
                        // First throws if the id is absent. Every map key comes from a non-deleted
                        // partition, the same filter used for parts, so a flagged id is found
                        // unless that partition was deleted between the two queries.
                        var partition = parts.Where(a => a.Id == partitionId).First();
                        _log.LogDebug("Marking Partition {0} as changes pending", partition.Name);
                        // Each flagged partition is marked in turn, awaiting one call before the
                        // next, always with this context's tenant id.
                        await _panelChangeTracker.MarkAsChanged(_tenant.Id, partition);
                    }
                }
            }
            // True means tracking ran, even when no partition ended up flagged.
            return true;
        }

        /// <summary>
        /// Analyzes the database context for changes and submits them to the tracking
        /// processing pipeline, loading the partition data synchronously
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TrackChangesInContext()
        {
            // Mirrors TrackChangesInContextAsync but runs the two partition queries as blocking
            // calls. The per-entity partition lookups and the MarkAsChanged calls are still
            // awaited.
            _log.LogDebug("Attempting to track changes in database context. Sync Mode");
            if (_panelChangeTracker == null)
            {
                _log.LogWarning("Change Tracker not loaded, changes will not be processed");
                return false;
            }

            // ToList is needed because GetPartitionInfo returns a deferred query. Without it, each
            // enumeration would query the database again, and the panel ids that
            // MarkAffectedPanels appends would be lost before the map and lookups use them.
            var partInfo = GetPartitionInfo().ToList();
            _log.LogDebug("Found {0} partitions to track", partInfo.Count);
            MarkAffectedPanels(partInfo);
            var panelChanges = BuildChangeTrackerByPartitions(partInfo);
            await PerformChangeTracking(partInfo, panelChanges);
            // Untracked and filtered to non-deleted partitions, matching the keys of the map built
            // above.
            var parts = Partitions.Where(a => a.DeletedOn == null).AsNoTracking().ToList();
            foreach (var customer in panelChanges.Keys)
            {
                foreach (var partitionId in panelChanges[customer].Keys)
                {
                    if (panelChanges[customer][partitionId])
                    {
                        var partition = parts.Where(a => a.Id == partitionId).First();
                        _log.LogDebug("Marking Partition {0}:{1} as changes pending", partition.Name, partition.Id);
                        await _panelChangeTracker.MarkAsChanged(_tenant.Id, partition);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Trigger the panel tracker for a single partition
        /// </summary>
        /// <param name="partition"></param>
        /// <returns></returns>
        public void TriggerChangeTracker(Partition partition)
        {
            // Marks the given partition for the current tenant directly, without looking at
            // pending changes or whether the partition has panels.
            _panelChangeTracker.MarkAsChanged(_tenant.Id, partition).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Trigger the panel tracker for a single partition
        /// </summary>
        /// <param name="partitionId"></param>
        /// <returns></returns>
        public void TriggerChangeTracker(int partitionId)
        {
            // Loads the partition by id with First, which throws if no partition has that id.
            // Unlike the save path, this query does not exclude soft-deleted partitions.
            _panelChangeTracker.MarkAsChanged(_tenant.Id, Partitions.Where(a => a.Id == partitionId).First()).GetAwaiter().GetResult();
        }

        #endregion

        #region Model
        /// <summary>
        /// Every foreign key is set to DeleteBehavior.Restrict, so deleting a principal that still
        /// has dependents fails instead of cascading. This runs before the explicit relationships
        /// below, so keys those add keep the default behaviour unless they set their own.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // SQL Server has no hstore: there the intercom and apartment settings are stored as JSON text.
            if (!Database.IsNpgsql())
            {
                var config = new Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<Dictionary<string, string>, string>(
                    v => System.Text.Json.JsonSerializer.Serialize(v, (System.Text.Json.JsonSerializerOptions)null),
                    v => System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(v, (System.Text.Json.JsonSerializerOptions)null));
                modelBuilder.Entity<Intercoms.Intercom>().Property(e => e.Config).HasConversion(config);
                modelBuilder.Entity<Intercoms.Apartment>().Property(e => e.Config).HasConversion(config);
            }

            foreach (var relationship in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetForeignKeys()))
                relationship.DeleteBehavior = DeleteBehavior.Restrict;

            // Mapped to a database view rather than a table. Rows are keyed by the pair Category
            // and Id, so the same Id may appear under different categories.
            modelBuilder.Entity<StatusDevice>().ToView("StatusDevices").HasKey(new[] { "Category", "Id" });

            // The activity reports read these views over the stored notifications and their actors (Report: partition
            // and actors not deleted; ReportDeleted: all), which is why UtcDate has no public setter.
            modelBuilder.Entity<ReportEntry>().ToView("Report");
            modelBuilder.Entity<ReportEntryDeleted>().ToView("ReportDeleted");

            // The detector's grid geometry is stored in the detector's own row.
            modelBuilder.Entity<CameraCellMotionDetector>().OwnsOne(e => e.Info);
            modelBuilder.Entity<CameraVideoSource>().OwnsOne(e => e.Exposure);
            modelBuilder.Entity<CameraVideoSource>().OwnsOne(e => e.Focus);

            // A local camera points at two of its own profiles besides the list of all of them.
            modelBuilder.Entity<LocalCamera>().HasOne(a => a.PrimaryProfile).WithMany().HasForeignKey(a => a.PrimaryProfileId);
            modelBuilder.Entity<LocalCamera>().HasOne(a => a.SecondaryProfile).WithMany().HasForeignKey(a => a.SecondaryProfileId);

            //Allows for index on date time
            modelBuilder.Entity<StoredNotification>().HasIndex(b => b.UtcDate);
            modelBuilder.Entity<StoredNotification>().HasIndex(b => b.StateType);
            

            modelBuilder.Entity<Administrator>().HasOne(e => e.Authenticator).WithOne(e => e.Administrator);
            

            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasKey(bc => new { bc.UserId, bc.AccessPrivilegeGroupId });
            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasOne(bc => bc.User).WithMany(b => b.AccessPrivillegeGroups).HasForeignKey(bc => bc.UserId);
            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasOne(bc => bc.AccessPrivilegeGroup).WithMany(c => c.Users).HasForeignKey(bc => bc.AccessPrivilegeGroupId);


           
            modelBuilder.Entity<AlertAcknowledgement>().HasKey(bc => new { bc.AlertNotificationId, bc.AdministratorId });
            

            modelBuilder.Entity<AceVariable>().HasKey(e => new { e.Key, e.PartitionId });
           
            modelBuilder.Entity<UserPartitions>().HasKey(bc => new { bc.UserId, bc.PartitionId });
            modelBuilder.Entity<UserPartitions>().HasOne(bc => bc.User).WithMany(b => b.Partitions).HasForeignKey(bc => bc.UserId);
            modelBuilder.Entity<UserPartitions>().HasOne(bc => bc.Partition).WithMany(c => c.Users).HasForeignKey(bc => bc.PartitionId);


            modelBuilder.Entity<RuleGroupAdministrator>().HasKey(bc => new { bc.AdministratorId, bc.RuleGroupId });
            modelBuilder.Entity<RuleGroupAdministrator>().HasOne(bc => bc.Administrator).WithMany(b => b.RuleGroups).HasForeignKey(bc => bc.AdministratorId);
            modelBuilder.Entity<RuleGroupAdministrator>().HasOne(bc => bc.RuleGroup).WithMany(c => c.Administrators).HasForeignKey(bc => bc.RuleGroupId);

            modelBuilder.Entity<SecurityGroupAdministrator>().HasKey(bc => new { bc.AdministratorId, bc.SecurityGroupId });
            modelBuilder.Entity<SecurityGroupAdministrator>().HasOne(bc => bc.Administrator).WithMany(b => b.SecurityGroups).HasForeignKey(bc => bc.AdministratorId);
            modelBuilder.Entity<SecurityGroupAdministrator>().HasOne(bc => bc.SecurityGroup).WithMany(c => c.Administrators).HasForeignKey(bc => bc.SecurityGroupId);

            modelBuilder.Entity<Alarm.PartitionZone>().HasKey(bc => new { bc.AlarmPartitionId, bc.AlarmZoneId });
            modelBuilder.Entity<Alarm.PartitionZone>().HasOne(bc => bc.AlarmPartition).WithMany(bc => bc.PartitionZones).HasForeignKey(bc => bc.AlarmPartitionId);
            modelBuilder.Entity<Alarm.PartitionZone>().HasOne(bc => bc.AlarmZone).WithMany(bc => bc.PartitionZones).HasForeignKey(bc => bc.AlarmZoneId);

            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasKey(bc => new { bc.AlarmPartitionId, bc.AlarmAccessCodeId });
            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasOne(bc => bc.AlarmPartition).WithMany(bc => bc.PartitionAccessCodes).HasForeignKey(bc => bc.AlarmPartitionId);
            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasOne(bc => bc.AlarmAccessCode).WithMany(bc => bc.PartitionAccessCodes).HasForeignKey(bc => bc.AlarmAccessCodeId);

            modelBuilder.Entity<APBUserPosition>().HasKey(b => new { b.UserId, b.SiteId });
            modelBuilder.Entity<APGFloorAssignment>().HasKey(b => new { b.UserTimeZoneId, b.AccessPrivilegeGroupId, b.FloorId });
            modelBuilder.Entity<APGReaderAssignment>().HasKey(b => new { b.UserTimeZoneId, b.AccessPrivilegeGroupId, b.ReaderId });
            // Permission is part of the key, so one administrator can hold several permissions on
            // one partition, but never the same permission twice.
            modelBuilder.Entity<AdministratorPartitionPrivilege>().HasKey(b => new { b.PartitionId, b.AdministratorId, b.Permission });


            modelBuilder.Entity<UserDescriptionFieldValue>().HasKey(b => new { b.DescriptionFieldId, b.UserId });

            // Six self-references on Map. Each gets its own foreign key by convention, so links in
            // different directions do not share a column.
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.NorthMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.SouthMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.AboveMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.BelowMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.EastMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.WestMap);

            modelBuilder.Entity<User>().HasMany(a => a.AccessPrivillegeGroups);

            modelBuilder.Entity<User>().HasMany(a => a.Partitions);
           
            // APBTimeOut is set as optional here regardless of how the property is declared, so
            // null is stored when no timeout is set.
            modelBuilder.Entity<Site>().Property("APBTimeOut").IsRequired(false);

            // The strings stored in Discriminator decide which subclass a row loads as. Renaming a
            // value leaves existing rows unreadable as that type.
            modelBuilder.Entity<HardwarePanel>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<ElevatorPanel>("ElevatorPanel")
                .HasValue<DoorPanel>("DoorPanel")
                .HasValue<IOPanel>("IOPanel");


            modelBuilder.Entity<DoorBase>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<Door>("Door")
                .HasValue<MonitoredDoor>("MonitoredDoor")
                .HasValue<UnmanagedDoor>("UnmanagedDoor");


            // Dashboard
            modelBuilder.Entity<DashboardAdminAssignment>().HasKey(e => new { e.DashboardId, e.AdministratorId });
            modelBuilder.Entity<DashboardSecurityGroupAssignment>().HasKey(e => new { e.DashboardId, e.SecurityGroupId });

            // Visitors
            modelBuilder.Entity<VisitAPG>().HasKey(e => new { e.VisitId, e.AccessPrivilegeGroupId });
            modelBuilder.Entity<VisitAttendee>().HasKey(e => new { e.VisitId, e.UserId });
            // A visit's UTC start, end and auto check-out are stored through their backing fields.
            modelBuilder.Entity<Visit>().Property(e => e.UtcStartTime);
            modelBuilder.Entity<Visit>().Property(e => e.UtcEndTime);
            modelBuilder.Entity<Visit>().Property(e => e.UtcAutoCheckOutTime);
            // A host taken off a visit is deleted with the link (the hosts' cascade of the visit migrations).
            modelBuilder.Entity<VisitHost>().HasOne(e => e.Visit).WithMany(e => e.Hosts).HasForeignKey(e => e.VisitId).OnDelete(DeleteBehavior.Cascade);
            // A branch leads from its node, which lists it, to the next node.
            modelBuilder.Entity<VisitEnrollmentFlowBranch>().HasKey(e => new { e.NodeId, e.NextNodeId });
            modelBuilder.Entity<VisitEnrollmentFlowBranch>().HasOne(e => e.Node).WithMany(e => e.Branches).HasForeignKey(e => e.NodeId);
            modelBuilder.Entity<VisitEnrollmentFlowBranch>().HasOne(e => e.NextNode).WithMany().HasForeignKey(e => e.NextNodeId);
            modelBuilder.Entity<RoomAPG>().HasKey(e => new { e.RoomId, e.AccessPrivilegeId });
            modelBuilder.Entity<TempAPGUserRecord>().HasKey(e => new { e.APGId, e.UserId, e.VisitId });
            // The slot mask is stored as its two private 64-bit halves.
            modelBuilder.Entity<Reservation>().HasKey(e => new { e.RoomId, e.Date });
            modelBuilder.Entity<Reservation>().Property<ulong>("_upper");
            modelBuilder.Entity<Reservation>().Property<ulong>("_lower");
            modelBuilder.Entity<VisitReservation>().HasKey(e => new { e.VisitId, e.Date });
            modelBuilder.Entity<VisitReservation>().Property<ulong>("_upper");
            modelBuilder.Entity<VisitReservation>().Property<ulong>("_lower");

            // Join rows keyed by the pair they join; the notification links by their notification.
            modelBuilder.Entity<ApartmentAssignment>().HasKey(e => new { e.ApartmentId, e.IntercomId });
            modelBuilder.Entity<ApartmentUser>().HasKey(e => new { e.ApartmentId, e.UserId });
            modelBuilder.Entity<IntercomDoorAssociation>().HasKey(e => new { e.IntercomId, e.DoorId });
            modelBuilder.Entity<IntercomElevatorAssociation>().HasKey(e => new { e.IntercomId, e.ElevatorId });
            modelBuilder.Entity<Db.Alarm.PartitionAccessCode>().HasKey(e => new { e.AlarmPartitionId, e.AlarmAccessCodeId });
            modelBuilder.Entity<Db.Alarm.PartitionZone>().HasKey(e => new { e.AlarmPartitionId, e.AlarmZoneId });
            modelBuilder.Entity<DoorDSRAccessPoints>().HasKey(e => new { e.DSRId, e.AccessPointId });
            modelBuilder.Entity<AdministratorNotification>().HasKey(e => e.NotificationId);
            modelBuilder.Entity<ApartmentNotification>().HasKey(e => e.NotificationId);
            modelBuilder.Entity<IntercomNotification>().HasKey(e => e.NotificationId);
            // A recording server's SIP service takes its key from the server.
            modelBuilder.Entity<SIPService>().HasKey(e => e.RecordingServerId);
            modelBuilder.Entity<SIPService>().HasOne(e => e.RecordingServer).WithOne(e => e.SIPService).HasForeignKey<SIPService>(e => e.RecordingServerId);

        }
        #endregion

        #region Change Tracker

        #region Private Routines

        private void ValidateLocal()
        {
            // Only added and modified entries are checked, so deleted entities are never
            // validated.
            var entities = ChangeTracker
                .Entries()
                .Where(e => e.State == EntityState.Added || e.State == EntityState.Modified)
                .Select(e => e.Entity);
            foreach (var entity in entities)
            {
                var validationContext = new ValidationContext(entity);
                // This two-argument overload checks required-property attributes, then type-level
                // validation attributes and IValidatableObject. It throws ValidationException on
                // the first failure, which ends the loop and the save.
                Validator.ValidateObject(entity, validationContext);
            }
        }

        /// <summary>
        /// Runs two passes that set flags in panelChanges: one over relationship entries with no
        /// entity object, and one over every pending entity entry. A candidate counts only if it
        /// implements IAffectPanelChanges and resolves to a known customer and to a partition in
        /// partInfo with at least one panel. Anything else is skipped, so partitions without
        /// installed panels are never flagged. Flags only ever move from false to true.
        /// </summary>
        private async Task PerformChangeTracking(List<PartitionsInfo> partInfo,
            Dictionary<int, Dictionary<int, bool>> panelChanges)
        {
            // Check for deleted items that do not have an entity any more 
            ChangeTracker.DetectChanges();
            // Selects added or deleted entries that have no entity object and pairs the first two
            // items of their property list. Added entries take these from current values and
            // deleted ones from original values. The query is deferred and runs in the foreach
            // below.
            var relationshipChanges =
                   (from e in ChangeTracker.Entries()
                    where
                        (e.State == EntityState.Deleted || e.State == EntityState.Added) &&
                        (e.Entity == null)
                    select
                        Tuple.Create(e.State==EntityState.Added ? e.CurrentValues.Properties[0] : e.OriginalValues.Properties[0],
                            e.State==EntityState.Added ? e.CurrentValues.Properties[1] : e.OriginalValues.Properties[1]));

            foreach (var change in relationshipChanges)
            {
                // Both sides of the pair are tested on their own, so each one that qualifies sets
                // its own partition's flag.
                var toTest = new[] { change.Item1, change.Item2 };
                foreach(var itemToTest in toTest)
                {
                    if(itemToTest is IAffectPanelChanges)
                    {
                        // Interfaces are tried in a fixed order: an indirect lookup through the
                        // context, then a direct PartitionId, then a list of partitions. An object
                        // implementing more than one is handled only by the first match.
                        if(itemToTest is IBelongToAPartitionIndirectly)
                        {
                            var partEntity = (itemToTest as IBelongToAPartitionIndirectly);
                            // GetPartitionId is given this context to resolve the partition. A
                            // result of zero or less means none was found, and the item is
                            // skipped.
                            var partitionId = await partEntity.GetPartitionId(this);
                            if(partitionId <= 0)
                            {
                                continue;
                            }
                            
                            var partDetails = partInfo.SelectMany(a => a.Partitions).FirstOrDefault(a => a.Id == partitionId);
                            // The customer is whichever one's partition list contains the id.
                            // FirstOrDefault yields 0 when none does, for example for a
                            // soft-deleted partition, and the item is then skipped.
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId)).Select(c => c.CustomerId).FirstOrDefault();
                            if (customer == 0)
                            {
                                continue;
                            }
                            // Passing null as the entry makes TrackChanges set the flag outright,
                            // since there are no entry states or values to compare.
                            if (partDetails != null && partDetails.PanelIds.Count > 0)
                                TrackChanges(panelChanges, null, partitionId, customer, partEntity);
                        }
                        else if(itemToTest is IBelongToAPartition)
                        {
                            var partEntity = (itemToTest as IBelongToAPartition);
                            // The direct partition id is read straight from the entity with no
                            // query. The customer lookup and the panel-count check match the
                            // indirect branch.
                            var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partEntity.PartitionId).FirstOrDefault();
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId)).Select(c => c.CustomerId).FirstOrDefault();
                            if (customer == 0)
                            {
                                continue;
                            }
                            if (partDetails != null && partDetails.PanelIds.Count > 0)
                                TrackChanges(panelChanges, null, partEntity.PartitionId, customer, partEntity);
                        }
                        else if (itemToTest is IBelongToManyPartitions)
                        {
                            var partEntity = (itemToTest as IBelongToManyPartitions);
                            // An empty list skips the item. Otherwise the customer is taken from
                            // the first partition only and reused for every id. An id belonging to
                            // another customer is then not a key under that customer, and
                            // TrackChanges ignores it.
                            var partitionIds = partEntity.GetPartitionIds(this);
                            if (!partitionIds.Any())
                            {
                                continue;
                            }
                            var firstPartId = partitionIds.First();
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId)).Select(c => c.CustomerId).FirstOrDefault();
                            foreach(var partId in partitionIds)
                            {
                                var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partId).FirstOrDefault();
                                
                                if (partDetails != null && partDetails.PanelIds.Count > 0)
                                    TrackChanges(panelChanges, null, partId, customer, partEntity);
                            }
                        }
                    }
                }
            }
            // Second pass over every entry that is not Unchanged, so added, modified and deleted
            // entities are all considered.
            var changes = ChangeTracker.Entries();
            foreach(var change in changes.Where(a => a.State != EntityState.Unchanged))
            {
                // Partition entries are skipped, so editing a partition record itself never flags
                // it. Only entities assigned to a partition can.
                if(change.Entity is Partition)
                {
                    // Disregard
                    continue;
                }
                else if(change.Entity is IAffectPanelChanges)
                {
                    if (change.Entity is IBelongToAPartitionIndirectly)
                    {
                        var partEntity = change.Entity as IBelongToAPartitionIndirectly;
                        // Resolved the same way as in the first pass, but the real entry is passed
                        // on. TrackChanges can then check the entity's AffectsChanges scope and,
                        // for modifications, compare property values.
                        var partitionId = await partEntity.GetPartitionId(this);
                        if (partitionId <= 0)
                        {
                            continue;
                        }

                        var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partitionId).FirstOrDefault();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId)).Select(c => c.CustomerId).FirstOrDefault();
                        if(customer == 0)
                        {
                            continue;
                        }
                        if (partDetails != null && partDetails.PanelIds.Count > 0)
                            TrackChanges(panelChanges, change, partitionId, customer, partEntity);
                    }
                    else if (change.Entity is IBelongToAPartition)
                    {
                        var partEntity = change.Entity as IBelongToAPartition;
                        var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partEntity.PartitionId).FirstOrDefault();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId)).Select(c => c.CustomerId).FirstOrDefault();
                        if (customer == 0)
                        {
                            continue;
                        }
                        if (partDetails != null && partDetails.PanelIds.Count > 0)
                            TrackChanges(panelChanges, change, partEntity.PartitionId, customer, partEntity);
                    }
                    else if (change.Entity is IBelongToManyPartitions)
                    {
                        var partEntity = change.Entity as IBelongToManyPartitions;
                        // Every listed partition that has panels is passed on, so one entity can
                        // flag several partitions of the same customer in a single save.
                        var partitionIds = partEntity.GetPartitionIds(this);
                        if (!partitionIds.Any())
                        {
                            continue;
                        }
                        var firstPartId = partitionIds.First();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId)).Select(c => c.CustomerId).FirstOrDefault();
                        foreach (var partId in partitionIds)
                        {
                            var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partId).FirstOrDefault();
                            if (partDetails != null && partDetails.PanelIds.Count > 0)
                                TrackChanges(panelChanges, change, partId, customer, partEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds, for each customer, the non-deleted partitions and, for each partition, the ids
        /// of installed, non-deleted panels on non-deleted sites. It returns a query that runs
        /// without tracking, and only when enumerated.
        /// </summary>
        private IQueryable<PartitionsInfo> GetPartitionInfo()
        {
            return
            Customers.AsNoTracking()
                .Select(a => new PartitionsInfo()
                {
                    CustomerId = a.Id,
                    Partitions = a.Partitions.Where(b => b.DeletedOn == null)
                    .Select(b => new PartitionsInfo.PartitionInfo()
                    {
                        Id = b.Id,
                        PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels)
                        .Where(c => c.DeletedOn == null && c.Installed)
                        .Select(c => c.Id).ToList()
                    }).ToList()
                });
        }

        /// <summary>
        /// Creates a customer-to-partition map with every flag false, with one entry per partition
        /// even when it has no panels. The Contains checks leave an existing key untouched if a
        /// customer or partition appears twice.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> BuildChangeTrackerByPartitions(IEnumerable<PartitionsInfo> partInfo)
        {
            Dictionary<int, Dictionary<int, bool>> panelChanges = new Dictionary<int, Dictionary<int, bool>>();
            foreach (var item in partInfo)
            {
                if (!panelChanges.Keys.Contains(item.CustomerId))
                    panelChanges[item.CustomerId] = new Dictionary<int, bool>();
                foreach (var partInner in item.Partitions.Select(a => a.Id))
                {
                    if (!panelChanges[item.CustomerId].Keys.Contains(partInner))
                        panelChanges[item.CustomerId][partInner] = false;
                }
            }

            return panelChanges;
        }

        /// <summary>
        /// Same projection as GetPartitionInfo, but executed at once. AsSplitQuery makes EF Core
        /// load the nested partition and panel collections with separate SQL queries instead of one
        /// large join.
        /// </summary>
        private async Task<List<PartitionsInfo>> GetPartitionInfoAsync()
        {
            return await
            Customers.AsSplitQuery()
                .Select(a => new PartitionsInfo()
                {
                    CustomerId = a.Id,
                    Partitions = a.Partitions.Where(b => b.DeletedOn == null)
                    .Select(b => new PartitionsInfo.PartitionInfo()
                    {
                        Id = b.Id,
                        PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels)
                        .Where(c => c.DeletedOn == null && c.Installed)
                        .Select(c => c.Id).ToList()
                    }).ToList()
                }).ToListAsync();
        }

        /// <summary>
        /// Adds, in place, every panel in this context's local view whose id no partition lists
        /// yet. That covers a panel added here and not yet saved, and a tracked panel the query
        /// left out for being uninstalled or soft-deleted. Returns the same instance it was given.
        /// </summary>
        private T MarkAffectedPanels<T>(T partInfo) where T:IEnumerable<PartitionsInfo>
        {
            foreach(var localPanel in Panels.Local)
            {
                // Skipping panels already listed keeps an id from being added twice.
                if (!partInfo.Where(a => a.Partitions.Any(b => b.PanelIds.Contains(localPanel.Id))).Any())
                {
                    foreach (var info in partInfo)
                    {
                        // Both the foreign key value and the navigation object are checked, so a
                        // panel linked to its customer or partition by either one is matched.
                        if(info.CustomerId == localPanel.CustomerId || (localPanel.Customer!=null && localPanel.Customer.Id == info.CustomerId))
                        {
                            foreach(var part in info.Partitions)
                            {
                                if(part.Id == localPanel.PartitionId ||
                                  (localPanel.Partition != null && localPanel.Partition.Id == part.Id))
                                {
                                    // The id goes to the first matching partition only. The break
                                    // stops scanning that customer's partitions, but later
                                    // customers in partInfo are still checked.
                                    part.PanelIds.Add(localPanel.Id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return partInfo;
        }

        /// <summary>
        /// Mutable result shape shared by the partition queries, MarkAffectedPanels and the lookups
        /// in PerformChangeTracking. PanelIds is a list so that local panels can be appended after
        /// loading.
        /// </summary>
        internal class PartitionsInfo
        {
            internal int CustomerId { get; set; }

            internal List<PartitionInfo> Partitions { get; set; }

            internal class PartitionInfo
            {
                internal int Id { get; set; }
                internal List<int> PanelIds { get; set; }
            }
        }

        /// <summary>
        /// Sets the flag for one customer and partition, and returns early when either key is
        /// missing from the map. With a null entry the flag is set outright. Otherwise the entity's
        /// AffectsChanges flags decide: an addition needs AffectsAdd, a deletion AffectsDelete, and
        /// a modification AffectsUpdate plus at least one relevant property whose value changed.
        /// Flags are never reset.
        /// </summary>
        private void TrackChanges<T>(Dictionary<int, Dictionary<int, bool>> panelChanges,
                            EntityEntry change, int partitionId, int customer, T partEntity)
        {
            if (!panelChanges.Keys.Contains(customer))
                return;

            if (!panelChanges[customer].Keys.Contains(partitionId))
                return;

            if(change==null)
            {
                panelChanges[customer][partitionId] = true;
                return;
            }

            // Bitwise tests let an entity opt into any mix of scopes. An entity declaring
            // AffectsAdd | AffectsDelete flags its partition when created or removed, but its
            // edits fail the AffectsUpdate test below and change nothing.
            if ((change.State == EntityState.Added && 
                (((partEntity as IAffectPanelChanges).AffectsChanges & PanelChangeAffectsMethod.Add) == PanelChangeAffectsMethod.Add)) ||
                (change.State == EntityState.Deleted && 
                (((partEntity as IAffectPanelChanges).AffectsChanges & PanelChangeAffectsMethod.Delete) == PanelChangeAffectsMethod.Delete)))
            {
                _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to object type {2} being added or deleted",
                    customer, partitionId, partEntity.GetType());
                panelChanges[customer][partitionId] = true;
            }
            else if(change.State == EntityState.Modified &&
                (((partEntity as IAffectPanelChanges).AffectsChanges & PanelChangeAffectsMethod.Modify) == PanelChangeAffectsMethod.Modify))
            {
                // Walks the entity's mapped property names in order and stops at the first one
                // that counts as changed, since the flag is then already set.
                foreach (var prop in change.OriginalValues.Properties.Select(a => a.Name))
                {
                    // A property counts only if the entity's runtime type has a public CLR
                    // property of that name without IgnorePanelChangeAttribute, inherited
                    // attributes included. Shadow properties have no CLR property and are
                    // therefore ignored.
                    var isProperty = partEntity.GetType().GetProperties()
                        .Where(a => a.Name == prop && 
                            !a.GetCustomAttributes(typeof (IgnorePanelChangeAttribute), true).Any()).Any();
                    if (isProperty)
                    {
                        var newValue = change.CurrentValues[prop];
                        var oldValue = change.OriginalValues[prop];
                        // Values come back as objects, so comparison uses null checks and Equals
                        // rather than reference equality. Example: Name changed from "A" to "B"
                        // makes Equals false and sets the flag, while two nulls are skipped as
                        // unchanged.
                        if (newValue == null && oldValue == null)
                            continue;

                        // Going from a value to null counts as a change. The opposite case, null
                        // to a value, reaches Equals below with a null argument. That returns
                        // false for ordinary value and string types, so it is flagged too.
                        if (newValue == null && oldValue != null)
                        {
                            _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}",
                            customer, partitionId, prop, newValue, partEntity.GetType());
                            panelChanges[customer][partitionId] = true;
                            break;
                        }

                        if (!newValue.Equals(oldValue))
                        {
                            _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}",
                            customer, partitionId, prop, newValue, partEntity.GetType());
                            panelChanges[customer][partitionId] = true;
                            break;
                        }
                    }
                    else
                    {
                        // An edit limited to ignored or shadow properties only logs this line and
                        // leaves the flag as it was.
                        _log.LogDebug("Ignoring change of property {2} on object type {3} for customer {0} and partition {1}", customer, partitionId, prop, partEntity.GetType());
                    }
                }
            }
        }

        #endregion

        #endregion

    }
}
