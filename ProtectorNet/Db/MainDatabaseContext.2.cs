/*
 * Entity Framework Core context for the panel, door, user and alarm model that, before each async
 * save, works out which partitions hold installed panels touched by the pending changes and
 * reports those partitions to an injected panel change tracker. A save first validates added and
 * modified entities. Then, unless UseChangeTracker is off, it reads a per-customer snapshot of
 * live partitions and their installed panel ids, adds panels that exist only in memory, and builds
 * a customer-to-partition map of false flags. PerformChangeTracking walks the tracked entries and
 * flips flags through TrackChanges, and every flagged partition is then passed to MarkAsChanged
 * with the tenant id. All of this runs before the base save, while original values are still held;
 * the rest of the file maps entity sets and configures keys, relationships and discriminators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Holds the state the save path needs: the tenant whose id accompanies every flagged
    /// partition, and the tracker that receives those partitions.
    /// </summary>
    public class MainDatabaseContext : DbContext
    {

        /// <summary>
        /// When false, both SaveChangesAsync overloads still validate entities but flag no
        /// partitions; it defaults to true and can be switched per context instance.
        /// </summary>
        public bool UseChangeTracker { get; set; } = true;

        private const int COMMAND_TIMEOUT_DEFAULT = 180;
        
        private readonly ILogger<MainDatabaseContext> _log;
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Null when the context is built with the options-only constructor; its Id is passed with
        /// every partition marked as changed.
        /// </summary>
        private readonly TenantConfig _tenant;
        /// <summary>
        /// Receives each partition flagged during a save; when it is null,
        /// TrackChangesInContextAsync logs a warning and returns false instead of tracking.
        /// </summary>
        private readonly IPanelChangeTracker _panelChangeTracker;
        

        /// <summary>
        /// Used when the full save path is wanted: the tracker and tenant set here are what
        /// TrackChangesInContextAsync and TriggerChangeTracker rely on, and the logger factory is
        /// handed to EF in OnConfiguring.
        /// </summary>
        public MainDatabaseContext(DbContextOptions<MainDatabaseContext> dbOptions, TenantConfig tenant, IPanelChangeTracker panelChangeTracker, ILogger<MainDatabaseContext> log, ILoggerFactory loggerFactory)
            : base(dbOptions)
        {
            _panelChangeTracker = panelChangeTracker;
            _log = log;
            _loggerFactory = loggerFactory;
            _tenant = tenant;
        }

        /// <summary>
        /// Constructor that leaves the tenant, tracker and loggers null. Contexts built this way
        /// save without flagging partitions, because no tracker is present.
        /// </summary>
        public MainDatabaseContext(DbContextOptions dbOptions)
            : base(dbOptions)
        {

        }
        #region Tables

        /// <summary>
        /// Entities that implement IAffectPanelChanges together with one of the partition
        /// interfaces are the ones whose changes PerformChangeTracking can turn into flagged
        /// partitions.
        /// </summary>
        public virtual DbSet<StatusDevice> StatusDevices { get; set; }
        public virtual DbSet<AceVariable> AceVariables { get; set; }
        public virtual DbSet<UserReaderPanelAction> UserReaderPanelActions { get; set; }
        public virtual DbSet<LDAPCredentialConfigurationItem> LDAPCredentialConfigurationItems { get; set; }
        public virtual DbSet<AccessPrivilegeGroup> AccessPrivilegeGroups { get; set; }
        public virtual DbSet<AdministrativeActivity> AdministrativeActivity { get; set; }
        public virtual DbSet<AdministratorPartitionPrivilege> AdministratorPartitionPrivileges { get; set; }
        public virtual DbSet<Administrator> Administrators { get; set; }
        public virtual DbSet<AdministratorAuthenticator> AdministratorAuthenticators { get; set; }
        public virtual DbSet<APGReaderAssignment> APGReaderAssignments { get; set; }
        public virtual DbSet<APGFloorAssignment> APGFloorAssignments { get; set; }
        public virtual DbSet<APGEngageLockAssignment> APGEngageLockAssignments { get; set; }
        public virtual DbSet<Card> Cards { get; set; }
        public virtual DbSet<Credential> Credentials { get; set; }
        public virtual DbSet<Customer> Customers { get; set; }
        /// <summary>
        /// Holds every door row; the concrete type of each row comes from the Discriminator values
        /// set in OnModelCreating, and the three door queries below filter this set.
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
        /// Not a DbSet: EF translates the type test into a filter on the Discriminator column, so
        /// this returns only rows stored as Door, and the cast only narrows the element type. Being
        /// IQueryable it offers no Add, so new doors go through AllDoors.
        /// </summary>
        public virtual IQueryable<Door> Doors => AllDoors.Where(t => t is Door).Select(a => (Door)a);
        public virtual IQueryable<MonitoredDoor> MonitoredDoors => AllDoors.Where(t => t is MonitoredDoor).Select(a => (MonitoredDoor)a);
        public virtual IQueryable<UnmanagedDoor> UnmanagedDoors => AllDoors.Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a);
        public virtual DbSet<Elevator> Elevators { get; set; }
        public virtual DbSet<Floor> Floors { get; set; }
        /// <summary>
        /// HardwarePanel rows are split into three subclasses by discriminator; MarkAffectedPanels
        /// also reads Panels.Local to find panels not yet in the database.
        /// </summary>
        public virtual DbSet<HardwarePanel> Panels { get; set; }
        public virtual DbSet<Area> Areas { get; set; }
        public virtual DbSet<CameraIntegrator> CameraIntegrators { get; set; }
        public virtual DbSet<Camera> Cameras { get; set; }
        public virtual DbSet<CameraAssociation> CameraAssociations { get; set; }
        public virtual DbSet<DoorTimeSpan> DoorTimeSpans { get; set; }
        public virtual DbSet<DoorTimeZone> DoorTimeZones { get; set; }
        public virtual DbSet<FloorTimeSpan> FloorTimeSpans { get; set; }
        public virtual DbSet<FloorTimeZone> FloorTimeZones { get; set; }
        public virtual DbSet<InputTimeSpan> InputTimeSpans { get; set; }
        public virtual DbSet<InputTimeZone> InputTimeZones { get; set; }
        public virtual DbSet<OutputTimeSpan> OutputTimeSpans { get; set; }
        public virtual DbSet<OutputTimeZone> OutputTimeZones { get; set; }
        public virtual DbSet<EmailConfiguration> EmailConfiguration { get; set; }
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
        public virtual DbSet<PanelInputConfiguration> InputConfigurationItems { get; set; }
        public virtual DbSet<ODMInputConfiguration> ODMInputConfigurationItems { get; set; }
        public virtual DbSet<IOInputConfiguration> IOInputConfigurationItems { get; set; }
        public virtual DbSet<PRSInputConfiguration> PRSInputConfigurationItems { get; set; }
        public virtual DbSet<DoorOneTimeRunTimeZone> DoorOneTimeRunTimeZones { get; set; }
        public virtual DbSet<FloorOneTimeRunTimeZone> FloorOneTimeRunTimeZones { get; set; }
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
        
        // Photo Badge
        public virtual DbSet<PhotoBadgeTemplate> PhotoBadgeTemplates { get; set; }
        public virtual DbSet<PhotoBadgeTemplateImage> PhotoBadgeTemplateImages { get; set; }
        public virtual DbSet<PhotoBadgeImage> PhotoBadgeImages { get; set; }

        // Alarm
        public virtual DbSet<Alarm.AlarmPanel> AlarmPanels { get; set; }
        public virtual DbSet<Alarm.RENBELIXAlarmPanel> RENBELIXAlarmPanels { get; set; }
        public virtual DbSet<Alarm.AlarmPartition> AlarmPartitions { get; set; }
        public virtual DbSet<Alarm.AlarmZone> AlarmZones { get; set; }
        public virtual DbSet<Alarm.AlarmAccessCode> AlarmAccessCodes { get; set; }
        public virtual DbSet<SchlageEngageSite> SchlageEngageSites { get; set; }
        public virtual DbSet<SchlageDevice> SchlageDevices { get; set; }
        public virtual DbSet<SchlageLock> SchlageLocks { get; set; }
        public virtual DbSet<SchlageGateway> SchlageGateways { get; set; }
        public virtual DbSet<SchlageLockCredential> SchlageLockCredentials { get; set; }

        // Dashboard
        public virtual DbSet<DashboardLayout> DashboardLayouts { get; set; }
        public virtual DbSet<DashboardWidget> DashboardWidgets { get; set; }

        // Health
        public virtual DbSet<HealthIssue> HealthIssues { get; set; }
        public virtual DbSet<HealthSettings> HealthSettings { get; set; }

        #endregion
        /// <summary>
        /// Adds to whatever options were injected: detailed errors make EF report more about value
        /// conversion failures, and EF's own logging goes through the logger factory the
        /// application supplied.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.EnableDetailedErrors(true);
            optionsBuilder.UseLoggerFactory(_loggerFactory);
        }

        #region PanelChangeTracker


        /// <summary>
        /// Order matters here: validation throws before anything is flagged or written, and
        /// tracking runs before the base save because it compares original and current values,
        /// which the base save resets once changes are accepted.
        /// </summary>
        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = new CancellationToken())
        {
            ValidateLocal();
            if (UseChangeTracker)
                await TrackChangesInContextAsync();
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Same three steps as the overload above, for callers that pass only a cancellation token.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            ValidateLocal();
            if (UseChangeTracker)
                await TrackChangesInContextAsync();
            return await base.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Throws for the parameterless synchronous call, directing callers to the async overloads
        /// that run validation and tracking.
        /// </summary>
        public override int SaveChanges()
        {
            throw new InvalidOperationException("PLEASE USE SaveChangesAsync instead");
        }

       

        /// <summary>
        /// Returns false without doing anything when no tracker was injected, otherwise true after
        /// marking. Each partition is marked at most once per call, however many changed entities
        /// point at it, because flags are collected in the map first and read only afterwards.
        /// </summary>
        public async Task<bool> TrackChangesInContextAsync()
        {
            IPanelChangeTracker panelChangeTracker = _panelChangeTracker;
            if (panelChangeTracker == null)
            {
                _log?.LogWarning("Change Tracker not loaded, changes will not be processed");
                return false;
            }
            // Reads committed state, so panels being added in this context are absent until
            // MarkAffectedPanels adds them from Panels.Local.
            List<PartitionsInfo> partInfo = await GetPartitionInfoAsync();
            _log.LogDebug("Found {0} partitions to track", partInfo.Count);
            MarkAffectedPanels(partInfo);
            // Every live partition starts out false; only partitions present in this map can be
            // flagged later, because TrackChanges ignores any other pair.
            Dictionary<int, Dictionary<int, bool>> panelChanges = BuildChangeTrackerByPartitions(partInfo);

            
            await PerformChangeTracking(partInfo, panelChanges);

            
            // Read without tracking, so the Partition objects handed to the tracker are not
            // attached to this context and are not written by the save that follows.
            List<Partition> parts = await Partitions.Where(a => a.DeletedOn == null).AsNoTracking().ToListAsync();

            foreach (var customer in panelChanges.Keys)
            {
                foreach (var part in panelChanges[customer].Keys)
                {
                    if (panelChanges[customer][part])
                    {
                        // Each flagged id came from the live partitions read at the start, so this
                        // lookup expects a match; First throws if no live partition has that id.
                        Partition partition = parts.Where(a => a.Id == part).First();
                        _log.LogDebug("Marking Partition {0} as changes pending", partition.Name);
                        // Marks are awaited one partition at a time, in the order the dictionaries
                        // enumerate.
                        await panelChangeTracker.MarkAsChanged(_tenant.Id, partition);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same steps as TrackChangesInContextAsync, but the partition snapshot and the partition
        /// list are read with blocking calls; the change walk itself is still awaited. Returns
        /// false when no tracker was injected.
        /// </summary>
        public async Task<bool> TrackChangesInContext()
        {
            _log.LogDebug("Attempting to track changes in database context. Sync Mode");
            IPanelChangeTracker panelChangeTracker = _panelChangeTracker;
            if (panelChangeTracker == null)
            {
                _log.LogWarning("Change Tracker not loaded, changes will not be processed");
                return false;
            }
            // GetPartitionInfo only builds a query; ToList runs it once here so MarkAffectedPanels
            // appends to lists that stay in memory rather than to a query that would be re-run on
            // each enumeration.
            List<PartitionsInfo> partInfo = GetPartitionInfo().ToList();
            _log.LogDebug("Found {0} partitions to track", partInfo.Count);
            MarkAffectedPanels(partInfo);
            Dictionary<int, Dictionary<int, bool>> panelChanges = BuildChangeTrackerByPartitions(partInfo);

           

            await PerformChangeTracking(partInfo, panelChanges);


            List<Partition> parts = Partitions.Where(a => a.DeletedOn == null).AsNoTracking().ToList();

            foreach (var customer in panelChanges.Keys)
            {
                foreach (var part in panelChanges[customer].Keys)
                {
                    if (panelChanges[customer][part])
                    {
                        Partition partition = parts.Where(a => a.Id == part).First();
                        _log.LogDebug("Marking Partition {0}:{1} as changes pending", partition.Name, partition.Id);
                        await panelChangeTracker.MarkAsChanged(_tenant.Id, partition);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Marks a partition directly, skipping the diff and the snapshot entirely; it relies on
        /// the tracker and tenant from the full constructor.
        /// </summary>
        public void TriggerChangeTracker(Partition partition)
        {
            _panelChangeTracker.MarkAsChanged(_tenant.Id, partition);
        }

        public void TriggerChangeTracker(int partitionId)
        {
            // Loads the partition by id with a tracked query; First throws when no partition has
            // that id, and deleted partitions are not filtered out here, unlike in the save path.
            _panelChangeTracker.MarkAsChanged(_tenant.Id, Partitions.Where(a => a.Id == partitionId).First());
        }

        /// <summary>
        /// Checks only entities being added or modified; deleted ones are not validated.
        /// Validator.ValidateObject throws ValidationException on the first entity that fails,
        /// which aborts the save before tracking or writing. This two-argument overload evaluates
        /// Required attributes on properties, plus type-level attributes and IValidatableObject,
        /// rather than every property attribute.
        /// </summary>
        private void ValidateLocal()
        {
            var entitiesToValidate = ChangeTracker.Entries().Where(e => e.State == EntityState.Added || e.State == EntityState.Modified).Select(e => e.Entity);
            foreach (var entityToCreate in entitiesToValidate)
            {
                ValidationContext validationcontext = new ValidationContext(entityToCreate);
                Validator.ValidateObject(entityToCreate, validationcontext);

            }
        }
        /// <summary>
        /// Flags partitions in panelChanges through TrackChanges in two passes over the tracked
        /// entries. Each entity's partition comes from one of three interfaces: resolved indirectly
        /// through GetPartitionId, read directly from PartitionId, or listed by GetPartitionIds. A
        /// partition is passed on only when a customer in the snapshot owns it and the snapshot
        /// lists at least one installed panel for it.
        /// </summary>
        private async Task PerformChangeTracking(List<PartitionsInfo> partInfo, Dictionary<int, Dictionary<int, bool>> panelChanges)
        {
            
            // Forces EF to compare snapshots now, so the entry states read below reflect edits
            // made to tracked objects since the last detection.
            ChangeTracker.DetectChanges();
            // First pass: Added or Deleted entries without an entity object, pairing the first two
            // items of their property list, taken from the current set for additions and the
            // original set for deletions; each item is tested against the partition interfaces and
            // reaches TrackChanges with a null entry, which flags without checking the operation
            // type.
            var relationshipChanges = ChangeTracker.Entries().Where(x => (x.State == EntityState.Added || x.State == EntityState.Deleted) && x.Entity == null).Select( e =>
                Tuple.Create(e.State == EntityState.Added ? e.CurrentValues.Properties[0] : e.OriginalValues.Properties[0],
                e.State == EntityState.Added ? e.CurrentValues.Properties[1] : e.OriginalValues.Properties[1])
            );
            foreach (var change in relationshipChanges)
            {
                var propertiesToTest = new[] { change.Item1, change.Item2 };
                foreach (var itemToTest in propertiesToTest)
                {
                    if (itemToTest is IAffectPanelChanges)
                    {
                        
                        if (itemToTest is IBelongToAPartitionIndirectly)
                        {
                            IBelongToAPartitionIndirectly partEntity = itemToTest as IBelongToAPartitionIndirectly;
                            int partitionId = await partEntity.GetPartitionId(this);
                            // Zero or a negative id means no partition was resolved, so this item
                            // is passed over.
                            if (partitionId <= 0)
                                continue;

                            var partDetails = partInfo.SelectMany( a => a.Partitions).FirstOrDefault(a => a.Id == partitionId);
                            // FirstOrDefault yields 0 when no customer in the snapshot owns the
                            // partition, for example a deleted one, since the snapshot holds only
                            // live partitions; that case is skipped.
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId)).Select(c => c.CustomerId).FirstOrDefault();
                            if (customer == 0)
                                continue;
                            // Partitions with no installed panel in the snapshot are never
                            // flagged; one whose only panel is being added still passes, because
                            // MarkAffectedPanels listed it.
                            if (partDetails != null && partDetails.PanelIds.Count > 0)
                                TrackChanges(panelChanges, null, partitionId, customer, partEntity);
                        }
                        else if (itemToTest is IBelongToAPartition)
                        {
                            IBelongToAPartition partEntity = itemToTest as IBelongToAPartition;
                            var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partEntity.PartitionId).FirstOrDefault();
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId)).Select(c => c.CustomerId).FirstOrDefault();
                            if (customer == 0)
                                continue;
                            if (partDetails != null && partDetails.PanelIds.Count > 0)
                                TrackChanges(panelChanges, null, partEntity.PartitionId, customer, partEntity);
                        }
                        else if (itemToTest is IBelongToManyPartitions)
                        {
                            IBelongToManyPartitions partEntity = itemToTest as IBelongToManyPartitions;
                            var partitionIds = partEntity.GetPartitionIds(this);
                            if (!partitionIds.Any())
                                continue;
                            int firstPartId = partitionIds.First();
                            // The customer is taken from the first partition only and not checked
                            // for 0; TrackChanges then ignores any partition id not under that
                            // customer in the map, so partitions of another customer stay
                            // unflagged.
                            var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId)).Select(c => c.CustomerId).FirstOrDefault();

                            foreach (int partId in partitionIds)
                            {
                                var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partId).FirstOrDefault();
                                if (partDetails != null && partDetails.PanelIds.Count > 0)
                                    TrackChanges(panelChanges, null, partId, customer, partEntity);
                            }
                        }
                    }
                }
            }
            // Second pass: every Added, Modified or Deleted entity, with its entry passed along so
            // TrackChanges can check the operation type and, for modifications, compare property
            // values.
            var changes = ChangeTracker.Entries();
            foreach (EntityEntry change in changes.Where(a => !(a.State == EntityState.Unchanged)))
            {
                // Partition entities themselves never flag anything in this pass, even when they
                // are edited.
                if (change.Entity is Partition)
                {
                }
                else if (change.Entity is IAffectPanelChanges)
                {
                    if (change.Entity is IBelongToAPartitionIndirectly)
                    {
                        IBelongToAPartitionIndirectly partEntity = change.Entity as IBelongToAPartitionIndirectly;

                        int partitionId = await partEntity.GetPartitionId(this);
                        if (partitionId <= 0)
                            continue;
                        var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partitionId).FirstOrDefault();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId)).Select(c => c.CustomerId).FirstOrDefault();
                        if (customer == 0)
                            continue;
                        if (partDetails != null && partDetails.PanelIds.Count > 0)
                            TrackChanges(panelChanges, change, partitionId, customer, partEntity);
                    }
                    else if (change.Entity is IBelongToAPartition)
                    {
                        IBelongToAPartition partEntity = change.Entity as IBelongToAPartition;
                        var partDetails = partInfo.SelectMany(a => a.Partitions).Where(a => a.Id == partEntity.PartitionId).FirstOrDefault();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId)).Select(c => c.CustomerId).FirstOrDefault();
                        if (customer == 0)
                            continue;
                        if (partDetails != null && partDetails.PanelIds.Count > 0)
                            TrackChanges(panelChanges, change, partEntity.PartitionId, customer, partEntity);
                    }
                    else if (change.Entity is IBelongToManyPartitions)
                    {
                        IBelongToManyPartitions partEntity = change.Entity as IBelongToManyPartitions;
                        var partitionIds = partEntity.GetPartitionIds(this);
                        if (!partitionIds.Any())
                            continue;
                        int firstPartId = partitionIds.First();
                        var customer = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId)).Select(c => c.CustomerId).FirstOrDefault();

                        // One entity can flag several partitions; each is checked on its own
                        // against the snapshot's panel list.
                        foreach (int partId in partitionIds)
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
        /// Builds, without running it, a query giving one PartitionsInfo per customer with its live
        /// partitions and, for each, the ids of panels that are installed and not deleted in live
        /// sites. Example: partition 10 whose live site holds installed panel 5 and uninstalled
        /// panel 6 gets PanelIds [5]. Customers with no live partitions still appear, with an empty
        /// list.
        /// </summary>
        private IQueryable<PartitionsInfo> GetPartitionInfo()
        {
            
            return this.Customers.AsNoTracking().Select(a => new PartitionsInfo
            {
                CustomerId = a.Id,
                Partitions = a.Partitions.Where(b => b.DeletedOn == null).Select(b => new PartitionsInfo.PartitionInfo
                {
                    Id = b.Id,
                    PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels).Where(c => c.DeletedOn == null && c.Installed).Select(c => c.Id).ToList()
                }).ToList()
            });
        }

        /// <summary>
        /// Same projection as GetPartitionInfo, run at once; AsSplitQuery makes EF load the nested
        /// partition and panel collections in separate SQL queries instead of one joined query. The
        /// projected types are not entities, so nothing read here is tracked.
        /// </summary>
        private async Task<List<PartitionsInfo>> GetPartitionInfoAsync()
        {
            
            return await this.Customers.AsSplitQuery().Select(a => new PartitionsInfo
            {
                CustomerId = a.Id,
                Partitions = a.Partitions.Where(b => b.DeletedOn == null).Select(b => new PartitionsInfo.PartitionInfo
                {
                    Id = b.Id,
                    PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels).Where(c => c.DeletedOn == null && c.Installed).Select(c => c.Id).ToList()
                }).ToList()
            }).ToListAsync();
        }

        /// <summary>
        /// Turns the snapshot into customer id to partition id to flag, all false. Example:
        /// customer 1 with partitions 10 and 11 and customer 2 with partition 20 gives {1: {10:
        /// false, 11: false}, 2: {20: false}}. A repeated customer or partition keeps its first
        /// entry instead of throwing, and a customer with no partitions gets an empty inner map.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> BuildChangeTrackerByPartitions(IEnumerable<PartitionsInfo> partInfo)
        {
            Dictionary<int, Dictionary<int, bool>> value = new Dictionary<int, Dictionary<int, bool>>();
            foreach (PartitionsInfo partition in partInfo)
            {
                if(!value.Keys.Contains(partition.CustomerId))
                    value[partition.CustomerId] = new Dictionary<int, bool>();
                foreach (int part in partition.Partitions.Select(a => a.Id))
                    if (!value[partition.CustomerId].Keys.Contains(part))
                        value[partition.CustomerId][part] = false;
            }
            return value;
        }

        /// <summary>
        /// Panels.Local holds every panel this context tracks, including unchanged ones; panels
        /// already listed are skipped, and the rest are appended to their partition's PanelIds so
        /// that partition passes the installed-panel check. Matching uses either the foreign key
        /// values or the navigation objects, since a new panel may have only one set. Example:
        /// panel 7 with CustomerId 1 and PartitionId 10, absent from the snapshot, is added to
        /// customer 1's partition 10. Returns the same instance it was given.
        /// </summary>
        private T MarkAffectedPanels<T>(T partInfo) where T : IEnumerable<PartitionsInfo>
        {
            // Mark any panels that don't exist (they have been added) as affected
            foreach (var localPanel in Panels.Local)
            {
                if (!partInfo.Where(a => a.Partitions.Any(b => b.PanelIds.Contains(localPanel.Id))).Any())
                {
                    foreach (var customer in partInfo)
                        if (customer.CustomerId == localPanel.CustomerId || (localPanel.Customer != null && localPanel.Customer.Id == customer.CustomerId))
                            foreach(var part in customer.Partitions)
                                if(part.Id == localPanel.PartitionId || (localPanel.Partition != null && localPanel.Partition.Id == part.Id))
                                {
                                    part.PanelIds.Add(localPanel.Id);
                                    // Stops at the first matching partition of this customer; the
                                    // loop over customers keeps going.
                                    break;
                                }
                    
                }

            }

            return partInfo;
        }
        /// <summary>
        /// Sets panelChanges[customer][partitionId] to true when the change affects panels, and
        /// does nothing when that pair is not in the map. A null change, from the relationship
        /// pass, flags unconditionally. Otherwise the entity's AffectsChanges flags decide: a
        /// deletion needs HARD_DELETE, an addition ADD, a modification MODIFY. Example:
        /// AffectsChanges of ADD and MODIFY flags an addition or an edit but not a deletion. A flag
        /// once set is never cleared here.
        /// </summary>
        private void TrackChanges<T>(Dictionary<int, Dictionary<int, bool>> panelChanges, EntityEntry change, int partitionId, int customer, T partEntity)
        {
            if(panelChanges.Keys.Contains(customer) && panelChanges[customer].Keys.Contains(partitionId))
            {
                // Panel Data is on this server
                if (change == null)
                {
                    panelChanges[customer][partitionId] = true;
                }
                else if ((change.State == EntityState.Deleted && (((IAffectPanelChanges)partEntity).AffectsChanges & PanelAffectingOperation.HARD_DELETE) == PanelAffectingOperation.HARD_DELETE) ||
                   (change.State == EntityState.Added && (((IAffectPanelChanges)partEntity).AffectsChanges & PanelAffectingOperation.ADD) == PanelAffectingOperation.ADD)
                   )
                {
                    _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to object type {2} being added or deleted", customer, partitionId, partEntity.GetType());
                    panelChanges[customer][partitionId] = true;
                }                
                else if (change.State == EntityState.Modified && (((IAffectPanelChanges)partEntity).AffectsChanges & PanelAffectingOperation.MODIFY) == PanelAffectingOperation.MODIFY)
                {
                    // Walks every mapped property, not only the modified ones; unchanged values
                    // compare equal and are passed over, and the first real difference flags the
                    // partition and ends the walk.
                    foreach (var prop in change.OriginalValues.Properties.Select(a => a.Name))
                    {
                        // Reflection finds only public CLR properties, so shadow properties and
                        // properties marked IgnorePanelChange, searched with inherit set to true,
                        // are logged as ignored and never flag the partition.
                        bool propExists = partEntity.GetType().GetProperties().Where(a => a.Name == prop && !a.GetCustomAttributes(typeof(IgnorePanelChangeAttribute), true).Any()).Any();
                        if (propExists)
                        {
                            object newValue = change.CurrentValues[prop];
                            object oldValue = change.OriginalValues[prop];

                            if(newValue == null && oldValue == null)
                            {
                                // Spurious change from database
                                continue;
                            }
                            else if (newValue == null && oldValue != null)
                            {
                                _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}", customer, partitionId, prop, newValue, partEntity.GetType());
                                panelChanges[customer][partitionId] = true;
                                break;
                            }
                            else if (!newValue.Equals(oldValue))
                            {
                                _log.LogDebug("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}", customer, partitionId, prop, newValue, partEntity.GetType());
                                panelChanges[customer][partitionId] = true;
                                break;
                            }

                        }
                        else
                        {
                            _log.LogDebug("Ignoring change of property {2} on object type {3} for customer {0} and partition {1}", customer, partitionId, prop, partEntity.GetType());
                        }
                    }
                }
            }
        }
        #endregion

        #region Database Settings
        /// <summary>
        /// Configures keys, relationships and discriminators for the model, which shape both the
        /// schema used by migrations and the SQL of queries.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Every foreign key already in the model at this point is set to Restrict, so deleting
            // a row that others still reference fails at the database instead of cascading.
            foreach (var relationship in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetForeignKeys()))
                relationship.DeleteBehavior = DeleteBehavior.Restrict;

            // Mapped to a view, so migrations create no table for it; the key is the pair, so the
            // same Id may appear once per Category.
            modelBuilder.Entity<StatusDevice>().ToView("StatusDevices").HasKey(new[] { "Category", "Id" });

            //Allows for index on date time
            modelBuilder.Entity<StoredNotification>().HasIndex(b => b.UtcDate);
            // A second single-column index, separate from the date index rather than combined with
            // it.
            modelBuilder.Entity<StoredNotification>().HasIndex(b => b.StateType);
            

            // One-to-one: each administrator has at most one authenticator and each authenticator
            // at most one administrator.
            modelBuilder.Entity<Administrator>().HasOne(e => e.Authenticator).WithOne(e => e.Administrator);
            

            // Join entity: the composite key stops the same user being added twice to one group,
            // and the two relationships below name its foreign keys explicitly.
            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasKey(bc => new { bc.UserId, bc.AccessPrivilegeGroupId });
            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasOne(bc => bc.User).WithMany(b => b.AccessPrivillegeGroups).HasForeignKey(bc => bc.UserId);
            modelBuilder.Entity<AccessPrivilegeGroupUsers>().HasOne(bc => bc.AccessPrivilegeGroup).WithMany(c => c.Users).HasForeignKey(bc => bc.AccessPrivilegeGroupId);


           
            // At most one acknowledgement per administrator for each alert notification.
            modelBuilder.Entity<AlertAcknowledgement>().HasKey(bc => new { bc.AlertNotificationId, bc.AdministratorId });
            

            // A variable Key is unique only within a partition, so the same key may exist once in
            // each partition.
            modelBuilder.Entity<AceVariable>().HasKey(e => new { e.Key, e.PartitionId });
           
            // Same join pattern as group membership: a user is listed at most once per partition.
            modelBuilder.Entity<UserPartitions>().HasKey(bc => new { bc.UserId, bc.PartitionId });
            modelBuilder.Entity<UserPartitions>().HasOne(bc => bc.User).WithMany(b => b.Partitions).HasForeignKey(bc => bc.UserId);
            modelBuilder.Entity<UserPartitions>().HasOne(bc => bc.Partition).WithMany(c => c.Users).HasForeignKey(bc => bc.PartitionId);


            // At most one row per administrator per rule group.
            modelBuilder.Entity<RuleGroupAdministrator>().HasKey(bc => new { bc.AdministratorId, bc.RuleGroupId });
            // The Administrator side of this relationship uses AdministratorId as its foreign key,
            // and the RuleGroup side uses RuleGroupId.
            modelBuilder.Entity<RuleGroupAdministrator>().HasOne(bc => bc.Administrator).WithMany(b => b.RuleGroups).HasForeignKey(bc => bc.AdministratorId);
            modelBuilder.Entity<RuleGroupAdministrator>().HasOne(bc => bc.RuleGroup).WithMany(c => c.Administrators).HasForeignKey(bc => bc.RuleGroupId);

            // Same pattern for security group membership: one row per administrator per security
            // group.
            modelBuilder.Entity<SecurityGroupAdministrator>().HasKey(bc => new { bc.AdministratorId, bc.SecurityGroupId });
            modelBuilder.Entity<SecurityGroupAdministrator>().HasOne(bc => bc.Administrator).WithMany(b => b.SecurityGroups).HasForeignKey(bc => bc.AdministratorId);
            modelBuilder.Entity<SecurityGroupAdministrator>().HasOne(bc => bc.SecurityGroup).WithMany(c => c.Administrators).HasForeignKey(bc => bc.SecurityGroupId);

            // A zone may belong to several alarm partitions and each pair appears once; access
            // codes below follow the same scheme.
            modelBuilder.Entity<Alarm.PartitionZone>().HasKey(bc => new { bc.AlarmPartitionId, bc.AlarmZoneId });
            modelBuilder.Entity<Alarm.PartitionZone>().HasOne(bc => bc.AlarmPartition).WithMany(bc => bc.PartitionZones).HasForeignKey(bc => bc.AlarmPartitionId);
            modelBuilder.Entity<Alarm.PartitionZone>().HasOne(bc => bc.AlarmZone).WithMany(bc => bc.PartitionZones).HasForeignKey(bc => bc.AlarmZoneId);

            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasKey(bc => new { bc.AlarmPartitionId, bc.AlarmAccessCodeId });
            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasOne(bc => bc.AlarmPartition).WithMany(bc => bc.PartitionAccessCodes).HasForeignKey(bc => bc.AlarmPartitionId);
            modelBuilder.Entity<Alarm.PartitionAccessCode>().HasOne(bc => bc.AlarmAccessCode).WithMany(bc => bc.PartitionAccessCodes).HasForeignKey(bc => bc.AlarmAccessCodeId);

            // At most one row per user per site.
            modelBuilder.Entity<APBUserPosition>().HasKey(b => new { b.UserId, b.SiteId });
            // Assignments are unique on the combination of time zone, group and floor; reader
            // assignments below work the same way with readers.
            modelBuilder.Entity<APGFloorAssignment>().HasKey(b => new { b.UserTimeZoneId, b.AccessPrivilegeGroupId, b.FloorId });
            modelBuilder.Entity<APGReaderAssignment>().HasKey(b => new { b.UserTimeZoneId, b.AccessPrivilegeGroupId, b.ReaderId });
            // Permission is part of the key, so an administrator holds one row per permission in
            // each partition.
            modelBuilder.Entity<AdministratorPartitionPrivilege>().HasKey(b => new { b.PartitionId, b.AdministratorId, b.Permission });


            // One value per description field per user.
            modelBuilder.Entity<UserDescriptionFieldValue>().HasKey(b => new { b.DescriptionFieldId, b.UserId });

            // Six separate self references, each a one-way relationship with its own foreign key,
            // linking a map to another map per direction.
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.NorthMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.SouthMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.AboveMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.BelowMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.EastMap);
            modelBuilder.Entity<Map>().HasOne<Map>(a => a.WestMap);

            modelBuilder.Entity<User>().HasMany(a => a.AccessPrivillegeGroups);

            modelBuilder.Entity<User>().HasMany(a => a.Partitions);
           
            // Named by string, so the property must keep this name; the column is made nullable.
            modelBuilder.Entity<Site>().Property("APBTimeOut").IsRequired(false);

            // The string column Discriminator stores which panel subclass a row is; changing a
            // value here breaks reading of rows stored with the old value.
            modelBuilder.Entity<HardwarePanel>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<ElevatorPanel>("ElevatorPanel")
                .HasValue<DoorPanel>("DoorPanel")
                .HasValue<IOPanel>("IOPanel");


            // The same column name is used for doors, and the Doors, MonitoredDoors and
            // UnmanagedDoors queries depend on these values.
            modelBuilder.Entity<DoorBase>()
                .HasDiscriminator<string>("Discriminator")
                .HasValue<Door>("Door")
                .HasValue<MonitoredDoor>("MonitoredDoor")
                .HasValue<UnmanagedDoor>("UnmanagedDoor");


            // Dashboard
            modelBuilder.Entity<DashboardAdminAssignment>().HasKey(e => new { e.DashboardId, e.AdministratorId });
            // One row per dashboard per security group, as for administrators above.
            modelBuilder.Entity<DashboardSecurityGroupAssignment>().HasKey(e => new { e.DashboardId, e.SecurityGroupId });

        }

        /// <summary>
        /// Plain snapshot used only during change tracking: one per customer, holding its live
        /// partitions and their installed panel ids. PanelIds is a mutable list because
        /// MarkAffectedPanels appends to it.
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
        #endregion
    }
}
