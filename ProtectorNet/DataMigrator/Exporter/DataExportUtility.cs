/*
 * Exports one tenant's configuration from its database as a single serialised text, allowing one
 * export per tenant at a time within the process. ExportConfig claims a slot in a static
 * dictionary keyed by tenant and opens the tenant database. It then fills one ContainerExportModel
 * in stages: customer and version stamp, global data, per-partition sections chosen by the option
 * flags, users of the selected partitions, and finally action plans. Each private Load method runs
 * no-tracking EF Core queries and passes the rows to ProjectInto with a factory and a
 * PopulateFromModel callback that receives the shared container. The container is serialised at
 * the end, and the slot is released in a finally block.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.ObjectTree;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using SharpYaml.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.DataMigrator.Exporter
{
    /// <summary>
    /// Builds the export tree for one tenant. Every PopulateFromModel call gets the same container,
    /// logger and service provider, so what an export model can read from the container depends on
    /// which stages have already run.
    /// </summary>
    public class DataExportUtility : DataToolCommonBase
    {
        /// <summary>
        /// Resolves the tenant's MainDatabaseContext from its id; the context it returns is used
        /// for every query in one export run.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<DataExportUtility> _log;
        private readonly ITimeProvider _timeProvider;
        private readonly IPanelModelManager _panelModelManager;
        /// <summary>
        /// Passed through to every PopulateFromModel call.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public DataExportUtility(ILogger<DataExportUtility> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider, IPanelModelManager panelModelManager, IServiceProvider serviceProvider)
        {
            _dbLocator = dbLocator;
            _log = log;
            _timeProvider = timeProvider;
            _panelModelManager = panelModelManager;
            _serviceProvider = serviceProvider;
        }        

        /// <summary>
        /// Process-wide registry of running exports, keyed by tenant id. Because it is static, it
        /// is shared by every instance of this class. An entry exists from the TryAdd in
        /// ExportConfig until the finally block removes it.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ContainerExportModel> instances = new ConcurrentDictionary<Guid, ContainerExportModel>();
        /// <summary>
        /// Returns the serialised export text. An empty partitionIds array still loads the customer
        /// and global data but exports no partitions, users or action plans. A toExport of 0
        /// exports every section. The two "already in progress" exceptions are thrown before the
        /// try block, so they reach the caller; any later failure is only logged.
        /// </summary>
        public async Task<string> ExportConfig(Guid tenantId, DataMigratorOptions toExport, params int[] partitionIds)
        {
            _log.LogInformation("Starting Data Export. ToExport: {0} Partitions: {1}", toExport, partitionIds.Length);

            // Early check that rejects a second export for a tenant before any work starts. The
            // TryAdd below is the actual guard, because another call can add the tenant between
            // these two steps.
            if (instances.TryGetValue(tenantId, out _))
            {
                _log.LogError("Export already in progress for tenant");
                throw new Exception("Export already in progress for tenant");
            }

            StringBuilder output = new StringBuilder();

            ContainerExportModel container = new ContainerExportModel();
            // TryAdd is atomic, so only one of two concurrent calls for the same tenant succeeds;
            // the other throws here without touching the database.
            if (!instances.TryAdd(tenantId, container))
            {
                _log.LogError("Export already in progress for tenant");
                throw new Exception("Export already in progress for tenant");
            }
            try
            {
                // Change tracking is not needed for a read-only export. With lazy loading off, a
                // navigation is filled only when a query Includes it. Any new field an export
                // model reads from a navigation therefore needs a matching Include in the Load
                // method that fetches it.
                MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId, dbOptions =>
                {
                    dbOptions.ChangeTracker.AutoDetectChangesEnabled = false;
                    dbOptions.ChangeTracker.LazyLoadingEnabled = false;
                });
                // 6 * 100 gives a 600-second command timeout, which applies to every query run on
                // this context, including the large Include graphs below.
                db.Database.SetCommandTimeout(TimeSpan.FromSeconds(6 * 100));

                // The writer wraps output, so whatever the serializer writes ends up in the string
                // returned after the finally block.
                using (TextWriter writer = new StringWriter(output))
                {
                    // Takes the first Customer row with no ordering or filter. The export cannot
                    // proceed without one, so a missing customer throws, and the catch below turns
                    // that into a logged error.
                    var customer = await db.Customers                        
                        .FirstOrDefaultAsync();

                    if (customer == null)
                    {
                        _log.LogError("No customer found in database, cannot proceed with export");
                        throw new InvalidOperationException("Customer does not exist");
                    }

                    // Stamps the container with the running program's entry assembly version and
                    // the current UTC time, so the export records which build produced it.
                    container.SoftwareVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                    container.DateGenerated = DateTime.UtcNow;
                    // The customer is populated before every other section, so it is already on
                    // the container when later PopulateFromModel calls run.
                    container.Customer = new CustomerExportModel().PopulateFromModel(container, customer, _log, _serviceProvider);

                    _log.LogInformation("Data Export container initialized, Version: {1}. ToExport: {2} Partitions: {3}", container.SoftwareVersion, toExport, partitionIds.Length);
                    // Copied to a List so the EF queries below can translate partIdList.Contains
                    // into an SQL IN filter.
                    List<int> partIdList = partitionIds.ToList();

                    _log.LogInformation("Exporting Global Data");
                    // Must run before the loop, because the loop finds each partition's section in
                    // container.Partitions, which this call fills. An id that matches no
                    // partition, or only a soft-deleted one, gets no entry and is skipped below
                    // with a warning.
                    await LoadGlobalData(container, db, partIdList);
                    _log.LogInformation("Global Data Export Compelete");

                    foreach (int partId in partIdList)
                    {
                        // Looks up the section by Id; if ids repeat in partitionIds, the same
                        // partition section is filled once per repeat.
                        PartitionExportModel partitionContainer = container.Partitions.Where(a => a.Id == partId).FirstOrDefault();
                        if (partitionContainer == null)
                        {
                            _log.LogWarning("No Partition with id {0} found. Skipping", partId);
                            continue;
                        }

                        _log.LogInformation("Starting Export of Partition {0}", partitionContainer.Name);

                        // Each section runs when no flags are set or when its flag is present. For
                        // example, toExport = Cameras | OTRS runs only the camera and OTR loads
                        // for each partition.
                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.Cameras))
                        {
                            _log.LogInformation("Starting Export of Cameras");
                            await LoadPartitionCameras(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of Cameras");
                        }

                        // Time zones and the holiday group lists they fill are exported under
                        // DevicesAndScheduling.
                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.DevicesAndScheduling))
                        {
                            _log.LogInformation("Starting Export of TimeZones");
                            await LoadPartitionTimeZoneData(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of TimeZones");
                        }

                        // Holidays run under either DevicesAndScheduling or Holidays. With
                        // toExport = Holidays alone, holidays are exported but time zones, panels
                        // and devices are not.
                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.DevicesAndScheduling) || toExport.HasFlag(DataMigratorOptions.Holidays))
                        {
                            _log.LogInformation("Starting Export of Holidays");
                            await LoadPartitionHolidayData(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of Holidays");
                        }

                        // Panels and their doors, readers, elevators and I/O items are exported
                        // under the same DevicesAndScheduling flag as time zones.
                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.DevicesAndScheduling))
                        {
                            _log.LogInformation("Starting Export of Panels and Devices");
                            await LoadPartitionPanels(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of Panels and Devices");
                        }

                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.OTRS))
                        {
                            _log.LogInformation("Starting Export of OTRs");
                            await LoadPartitionOTRData(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of OTRs");
                        }

                        // Access groups are exported after panels for the same partition, so any
                        // panel data they look up on the container is already present.
                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.AccessGroups))
                        {
                            _log.LogInformation("Starting Export of Access Groups");
                            await LoadAccessGroups(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of Access Groups");
                        }

                        _log.LogInformation("Finished Export of Partition {0}", partitionContainer.Name);
                    }

                    _log.LogInformation("Starting Export of Users");
                    // Reaches users through the selected partitions' membership links, so only
                    // users in at least one selected partition are exported. A user in several
                    // selected partitions appears once per partition after SelectMany. Distinct
                    // runs in memory on the materialised list, after ToListAsync. Each Include
                    // chain loads one relation that the user export model reads: partitions,
                    // cards, access groups, custom field values and panel actions.
                    var users = (await db.Partitions.AsNoTracking()
                        .FilterSoftDeleted()
                        .Where(a => partIdList.Contains(a.Id))
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.Partitions)
                        .ThenInclude(a => a.Partition)
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.Cards)
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.AccessPrivillegeGroups)
                        .ThenInclude(e => e.AccessPrivilegeGroup)
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.CustomFieldValues)
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.Partitions)
                        .Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.PanelActions)
                        .ThenInclude(a => a.PanelAction)
                        .SelectMany(a => a.Users)
                        .Select(a => a.User)
                        .FilterSoftDeleted()
                        .ToListAsync()).Distinct();
                    // Users go to the container's top-level Users list, not to a partition
                    // section. This runs after every partition section has been filled, and
                    // regardless of the option flags.
                    users.ProjectInto<User, UserExportModel, UserExportModel>(container.Users, _log, m => new UserExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
                    _log.LogInformation("Finished Export of Users");

                    // This second pass runs after users are on the container, so action plan
                    // models populated here can see both users and every partition section.
                    foreach (int partId in partIdList)
                    {
                        PartitionExportModel partitionContainer = container.Partitions.Where(a => a.Id == partId).FirstOrDefault();
                        if (partitionContainer == null)
                        {
                            _log.LogWarning("No Partition with id {0} found. Skipping", partId);
                            continue;
                        }

                        if (toExport == 0 || toExport.HasFlag(DataMigratorOptions.ActionPlans))
                        {
                            _log.LogInformation("Starting Export of Action Plans");
                            await LoadPartitionActionPlanData(container, db, partId, partitionContainer);
                            _log.LogInformation("Finished Export of Action Plans");
                        }
                    }

                    _log.LogInformation("Converting Export Results to String");
                    // The serializer comes from GetSerializer in the base class. The whole
                    // container, including every partition and user, is written to the
                    // StringWriter in one call.
                    var serializer = GetSerializer();
                    serializer.Serialize(writer, container, typeof(ContainerExportModel));
                    _log.LogInformation("Finished Converting Export Results to String");
                }                                               
            }
            catch (Exception e)
            {
                // Any exception raised after the slot is claimed stops here and is not rethrown.
                // The caller then receives whatever text the writer already holds, which is empty
                // if the failure came before serialisation.
                _log.LogError(e, "Failed to Export data: " + e.Message);
            }
            finally
            {
                _log.LogInformation("Tearing down export container");
                // Runs on success and on failure, so the tenant can start a new export after this
                // one ends either way.
                instances.TryRemove(tenantId, out _);
            }

            return output.ToString();
        }

        /// <summary>
        /// Loads the partition's non-deleted access privilege groups with their floor and reader
        /// assignments, which their export models read without lazy loading.
        /// </summary>
        private async Task LoadAccessGroups(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            (await db.AccessPrivilegeGroups.AsNoTracking()
                .FilterSoftDeleted()
                .Where(a => a.PartitionId == partId)
                .Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.Floor)
                .Include(a => a.ReadersAssigned)
                .ThenInclude(a => a.Reader)
                .ToListAsync()).ProjectInto<AccessPrivilegeGroup, AccessPrivilegeGroupExportModel, AccessPrivilegeGroupExportModel>(partitionContainer.AccessGroups, _log, m => new AccessPrivilegeGroupExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Loads camera integrators of the partition together with their cameras; this query does
        /// not call FilterSoftDeleted.
        /// </summary>
        private async Task LoadPartitionCameras(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            (await db.CameraIntegrators.AsNoTracking().Where(a => a.PartitionId == partId).Include(a => a.Cameras).ToListAsync()).ProjectInto<CameraIntegrator, CameraIntegratorExportModel, CameraIntegratorExportModel>(partitionContainer.CameraIntegrators, _log, m => new CameraIntegratorExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));  
        }

        /// <summary>
        /// Runs six queries, one for each pairing of panel kind (door, I/O, elevator) with the Is()
        /// or IsNot() choice before PRS(). Each query narrows the Panels set to one derived type
        /// with a type test and cast, then projects the rows into a different export model. Every
        /// result is added to the single partitionContainer.Panels list through its base type,
        /// PanelExportModelBase.
        /// </summary>
        private async Task LoadPartitionPanels(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            // Door panels need both door readers and panel readers with every reader action slot
            // loaded, plus camera links on doors and input and relay items. The Is() branch is
            // exported as PRSDoorPanelExportModel.
            var doorPanelsPRS = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => a.Doors).ThenInclude(a => a.InsideReader).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Doors).ThenInclude(a => a.OutsideReader).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Doors).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Doors).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction0)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction1)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction2)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction3)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction4)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OffAction)
                .Include(a => a.RelayConfigurationItems)
                .Where(t => t is DoorPanel).Select(t => (DoorPanel)t)
                .Is()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            // The third type argument is the list's element type, which lets a derived export
            // model be stored in the shared Panels collection.
            doorPanelsPRS.ProjectInto<DoorPanel, PRSDoorPanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new PRSDoorPanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));


            // Same Include graph as the query above; only IsNot() replaces Is(). These rows are
            // exported as ODMDoorPanelExportModel.
            var doorPanelsODM = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => a.Doors).ThenInclude(a => a.InsideReader).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Doors).ThenInclude(a => a.OutsideReader).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Doors).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Doors).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction0)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction1)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction2)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction3)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction4)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OffAction)
                .Include(a => a.RelayConfigurationItems)
                .Where(t => t is DoorPanel).Select(t => (DoorPanel)t)
                .IsNot()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            doorPanelsODM.ProjectInto<DoorPanel, ODMDoorPanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new ODMDoorPanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));

            // I/O panels load readers without their actions, and load doors only for camera links.
            var IOPanelsPRS = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => a.Doors).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Doors).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Readers)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OffAction)
                .Include(a => a.RelayConfigurationItems)
                .Where(t => t is IOPanel).Select(t => (IOPanel)t)
                .Is()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            IOPanelsPRS.ProjectInto<IOPanel, PRSIOPanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new PRSIOPanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));

            // IsNot() counterpart of the I/O query; the rows become plain IOPanelExportModel.
            var IOPanelsODM = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => a.Doors).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Doors).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)                
                .Include(a => a.Readers)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OffAction)
                .Include(a => a.RelayConfigurationItems)
                .Where(t => t is IOPanel).Select(t => (IOPanel)t)
                .IsNot()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            IOPanelsODM.ProjectInto<IOPanel, IOPanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new IOPanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));

            // Elevators exist only on ElevatorPanel, so the Include casts to the derived type to
            // reach Elevators, their floors and their camera associations.
            var EL8PanelsPRS = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => ((ElevatorPanel)a).Elevators).ThenInclude(a => a.Floors)
                .Include(a => ((ElevatorPanel)a).Elevators).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Readers)
                .Where(t => t is ElevatorPanel).Select(t => (ElevatorPanel)t)
                .IsNot()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            EL8PanelsPRS.ProjectInto<ElevatorPanel, ELE8PanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new ELE8PanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));

            // This elevator query adds input On actions, relays and every reader action slot, and
            // uses Is() instead of IsNot(). Its rows are projected into PRSElevPanelExportModel.
            var EL8PanelsODM = await db.Panels.AsNoTracking().FilterSoftDeleted()
                .Include(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                .Include(a => a.RelayConfigurationItems)
                .Include(a => ((ElevatorPanel)a).Elevators).ThenInclude(a => a.Floors)
                .Include(a => ((ElevatorPanel)a).Elevators).ThenInclude(a => a.Associations).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderAction)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction0)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction1)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction2)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction3)
                .Include(a => a.Readers).ThenInclude(a => a.ReaderTSAction4)
                .Where(t => t is ElevatorPanel).Select(t => (ElevatorPanel)t)
                .Is()
                .PRS()
                .Where(a => a.PartitionId == partId)
                .ToListAsync();
            EL8PanelsODM.ProjectInto<ElevatorPanel, PRSElevPanelExportModel, PanelExportModelBase>(partitionContainer.Panels, _log, a => new PRSElevPanelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Loads holidays with their door, floor, I/O and user group links and each linked group.
        /// The query is composed first, and the soft-delete filter is added just before it is
        /// executed.
        /// </summary>
        private async Task LoadPartitionHolidayData(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            var dbSite = db.Holidays.AsNoTracking()
                    .Include(a => a.HolidayDoorGroups).Include(a => a.HolidayDoorGroups).ThenInclude(a => a.DoorGroup)
                    .Include(a => a.HolidayFloorGroups).Include(a => a.HolidayFloorGroups).ThenInclude(a => a.FloorGroup)
                    .Include(a => a.HolidayIOGroups).Include(a => a.HolidayIOGroups).ThenInclude(a => a.DeviceGroup)
                    .Include(a => a.HolidayUserGroups).Include(a => a.HolidayUserGroups).ThenInclude(a => a.UserGroup)
                    .Where(a => a.PartitionId == partId);
            (await dbSite.FilterSoftDeleted().AsNoTracking().ToListAsync()).ProjectInto<Holiday, HolidayExportModel, HolidayExportModel>(partitionContainer.Holidays, _log, m => new HolidayExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Group lists are loaded first, then every door, user, floor, input and output time zone
        /// and its holiday-group counterpart. Each time zone includes its TimeSpans, which hold its
        /// schedule entries. Each query writes to its own list on the partition section.
        /// </summary>
        private async Task LoadPartitionTimeZoneData(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            (await db.HolidayUserGroups.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<HolidayUserGroup, HolidayUserGroupExportModel, HolidayUserGroupExportModel>(partitionContainer.UserGroups, _log, m => new HolidayUserGroupExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayDoorGroups.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<HolidayDoorGroup, HolidayDoorGroupExportModel, HolidayDoorGroupExportModel>(partitionContainer.DoorGroups, _log, m => new HolidayDoorGroupExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayFloorGroups.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<HolidayFloorGroup, HolidayFloorGroupExportModel, HolidayFloorGroupExportModel>(partitionContainer.FloorGroups, _log, m => new HolidayFloorGroupExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayDeviceGroups.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<HolidayIOGroup, HolidayIOGroupExportModel, HolidayIOGroupExportModel>(partitionContainer.IOGroups, _log, m => new HolidayIOGroupExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));


            (await db.DoorTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<DoorTimeZone, DoorTimeZoneExportModel, DoorTimeZoneExportModel>(partitionContainer.DoorTimeZones, _log, m => new DoorTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));            
            (await db.HolidayDoorGroupTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel, HolidayDoorGroupTimeZoneExportModel>(partitionContainer.DoorHolidayTimeZones, _log, m => new HolidayDoorGroupTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.UserTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<UserTimeZone, UserTimeZoneExportModel, UserTimeZoneExportModel>(partitionContainer.UserTimeZones, _log, m => new UserTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayUserGroupTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<HolidayUserGroupTimeZone, HolidayUserTimeZoneExportModel, HolidayUserTimeZoneExportModel>(partitionContainer.UserHolidayTimeZones, _log, m => new HolidayUserTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.FloorTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<FloorTimeZone, FloorTimeZoneExportModel, FloorTimeZoneExportModel>(partitionContainer.FloorTimeZones, _log, m => new FloorTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayFloorGroupTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel, HolidayFloorTimeZoneExportModel>(partitionContainer.FloorHolidayTimeZones, _log, m => new HolidayFloorTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.InputTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<InputTimeZone, InputTimeZoneExportModel, InputTimeZoneExportModel>(partitionContainer.InputTimeZones, _log, m => new InputTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayInputGroupTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<HolidayInputGroupTimeZone, HolidayInputTimeZoneExportModel, HolidayInputTimeZoneExportModel>(partitionContainer.InputHolidayTimeZones, _log, m => new HolidayInputTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.OutputTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<OutputTimeZone, OutputTimeZoneExportModel, OutputTimeZoneExportModel>(partitionContainer.OutputTimeZones, _log, m => new OutputTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.HolidayOutputGroupTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).Include(a => a.TimeSpans).ToListAsync()).ProjectInto<HolidayOutputGroupTimeZone, HolidayOutputTimeZoneExportModel, HolidayOutputTimeZoneExportModel>(partitionContainer.OutputHolidayTimeZones, _log, m => new HolidayOutputTimeZoneExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Exports the partition's non-deleted door and floor one-time-run time zones into separate
        /// lists.
        /// </summary>
        private async Task LoadPartitionOTRData(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            (await db.DoorOneTimeRunTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<DoorOneTimeRunTimeZone, DoorOTRExportModel, DoorOTRExportModel>(partitionContainer.DoorOTRS, _log, m => new DoorOTRExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.FloorOneTimeRunTimeZones.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<FloorOneTimeRunTimeZone, FloorOTRExportModel, FloorOTRExportModel>(partitionContainer.FloorOTRS, _log, m => new FloorOTRExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Action plans include their Customer. Triggers skip the Timer type and keep only those
        /// whose plan has no DeletedOn value, so no trigger is exported for a soft-deleted plan.
        /// </summary>
        private async Task LoadPartitionActionPlanData(ContainerExportModel container, MainDatabaseContext db, int partId, PartitionExportModel partitionContainer)
        {
            (await db.ActionPlans.AsNoTracking().Include(e => e.Customer).FilterSoftDeleted().Where(a => a.PartitionId == partId).ToListAsync()).ProjectInto<ActionPlan, ActionPlanExportModel, ActionPlanExportModel>(partitionContainer.ActionPlans, _log, m => new ActionPlanExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.ActionPlanTriggers.AsNoTracking().Where(a => a.PartitionId == partId && a.TriggerType != ACE.Abstract.ACETriggerType.Timer && a.ActionPlan.DeletedOn == null).ToListAsync()).ProjectInto<ActionPlanTrigger, ActionPlanTriggerExportModel, ActionPlanTriggerExportModel>(partitionContainer.ActionPlanTriggers, _log, m => new ActionPlanTriggerExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }

        /// <summary>
        /// Fills data not owned by a single partition: the selected partitions with their sites and
        /// areas (the string Include loads Areas under Sites), every non-deleted custom user field
        /// with its options, and every enabled security level, exported as a crisis level.
        /// </summary>
        private async Task LoadGlobalData(ContainerExportModel container, MainDatabaseContext db, List<int> partIdList)
        {
            (await db.Partitions.FilterSoftDeleted().AsNoTracking().Where(a => partIdList.Contains(a.Id)).Include(a => a.Sites).Include("Sites.Areas").ToListAsync()).ProjectInto<Partition, PartitionExportModel, PartitionExportModel>(container.Partitions, _log, m => new PartitionExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.UserDescriptionFields.AsNoTracking().FilterSoftDeleted().Include(a => a.FieldOptions).ToListAsync()).ProjectInto<UserDescriptionField, CustomFieldExportModel, CustomFieldExportModel>(container.CustomFields, _log, m => new CustomFieldExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
            (await db.SecurityLevels.AsNoTracking().Where(a => a.Disabled == false).ToListAsync()).ProjectInto<SecurityLevel, CrisisLevelExportModel, CrisisLevelExportModel>(container.CrisisLevels, _log, m => new CrisisLevelExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, _serviceProvider));
        }
    }
}
