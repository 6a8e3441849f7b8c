/*
 * Imports a serialized configuration export into one tenant's database, either in full or filtered
 * by DataMigratorOptions flags. ImportConfig parses the text into a ContainerExportModel and then
 * calls a fixed sequence of per-type import methods. Each method builds entity objects, fills them
 * from their export models, checks them against existing rows for conflicts and saves them through
 * the import container. Every saved or matched record is registered in the container's References
 * under its original export id. Later stages use those references to link to sites, panels, time
 * zones and other records. A static per-tenant map keeps two imports for one tenant from
 * overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.ObjectTree;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.Importer
{

    /// <summary>
    /// Keeps no per-import state of its own. Progress, recorded errors, references and the database
    /// context all live in the import container that each ImportConfig call creates, and the
    /// injected services are only read. The one piece of shared state is the static container map.
    /// Parsing goes through GetSerializer, which this class calls without declaring it and so
    /// reaches through DataToolCommonBase.
    /// </summary>
    public class DataImportUtility : DataToolCommonBase
    {
        /// <summary>
        /// Supplies the licence whose NumberOfUsers value caps how many exported users ImportUsers
        /// processes.
        /// </summary>
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILogger<DataImportUtility> _log;
        private readonly IPanelChangeTracker _panelChangeTracker;
        private readonly IServiceProvider _serviceFactoryProvider;
        /// <summary>
        /// Gives the current UTC time that is stamped as DeletedOn on the slot placeholders for
        /// unused user time zone, holiday user time zone and holiday user group positions.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Resolves a tenant id to the database handle that the import container is constructed
        /// over and writes to.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Supplies the panel models. Each imported panel is matched to one of them by its
        /// classification and the exported firmware type.
        /// </summary>
        private readonly IPanelModelManager _panelModelManager;
        /// <summary>
        /// Its FeatureFlags decide whether elevator, floor, camera association, unmanaged door and
        /// monitored door records are imported. When a flag is off, those records are skipped even
        /// if the export contains them.
        /// </summary>
        private readonly IVendorFeatures _vendorFeatures;
        /// <summary>
        /// Static, so one map is shared by every DataImportUtility instance in the process. A
        /// ConcurrentDictionary lets imports for different tenants add and remove their own entries
        /// at the same time without extra locking.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, TalsaTecImportContainer> instances = new ConcurrentDictionary<Guid, TalsaTecImportContainer>();

        /// <summary>
        /// All dependencies come from the service container. The IServiceProvider is kept so that
        /// each import container can be built through ActivatorUtilities. ActivatorUtilities takes
        /// the explicit arguments passed to it and fills any other constructor parameters from
        /// registered services.
        /// </summary>
        public DataImportUtility(ILogger<DataImportUtility> log, IPanelChangeTracker panelChangeTracker, ILicenseDirector licenseDirector, IServiceProvider serviceFactoryProvider, ITimeProvider timeProvider, ITenantDatabaseLocator dbLocator, IPanelModelManager panelModelManager, IVendorFeatures vendorFeatures)
        {
            _log = log;
            _timeProvider = timeProvider;
            _panelChangeTracker = panelChangeTracker;
            _licenseDirector = licenseDirector;
            _serviceFactoryProvider = serviceFactoryProvider;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;
            _panelModelManager = panelModelManager;
            _vendorFeatures = vendorFeatures;
        }

        /// <summary>
        /// Runs one complete import and returns the container that holds its references and
        /// recorded errors. Only partitions listed in partitionMapping are imported. An empty
        /// mapping imports no partition data, yet the customer update, crisis levels, custom fields
        /// and users still run. toImport and settings are handed to the container, and ImportPanels
        /// later reads ToImport back from it. Any failure propagates as an exception after logging.
        /// </summary>
        public async Task<IImportContainer> ImportConfig(Guid tenantId, string config, DataMigratorOptions toImport, Dictionary<int, string> partitionMapping, Dictionary<string, string> settings)
        {
            _log.LogInformation("Starting data import");
            try
            {
                // The tenant's database is located first because the import container is
                // constructed over it. If this call throws, no container is created for the
                // tenant.
                var db = await _dbLocator.LocateDatabase(tenantId);

                // GetOrAdd keys the container by tenant, so each tenant has at most one container
                // in this static map at a time. The finally block removes the entry when the
                // import ends.
                var importContainer = instances.GetOrAdd(tenantId, ActivatorUtilities.CreateInstance<TalsaTecImportContainer>(_serviceFactoryProvider, db, tenantId, toImport, partitionMapping, settings));

                _log.LogInformation("Initializing Import Container");
                // An existing entry that is still Running rejects a second import for the same
                // tenant. An entry that HasRun is replaced so a finished container is not reused.
                if (instances.Keys.Contains(tenantId))
                {
                    if (instances[tenantId].Running)
                    {
                        _log.LogError("Tenant container indicates import already running");
                        throw new Exception($"Import already running for Tenant {tenantId}");
                    }

                    if (instances[tenantId].HasRun)
                    {
                        _log.LogDebug("Tenant container marked as stopped, reinitializing");
                        instances[tenantId] = ActivatorUtilities.CreateInstance<TalsaTecImportContainer>(_serviceFactoryProvider, db, tenantId, toImport, partitionMapping, settings);
                    }
                }

                ContainerExportModel container;
                try
                {
                    // Logs the selected option flags and the number of mapped partitions before
                    // any parsing, so a failed parse can still be matched to its inputs.
                    _log.LogInformation("Importing configuration of type {0} with {1} partitions selected", toImport, partitionMapping.Count);
                    // An input whose first character is '!' carries a header line. Everything up
                    // to and including the first CRLF is dropped before parsing. A header ending
                    // in a bare LF leaves IndexOf at -1, which gives Substring(1) and drops only
                    // the '!'.
                    if (config.StartsWith("!"))
                        config = config.Substring(config.IndexOf("\r\n") + 2);
                    // Deserializes the YAML text into the export model tree. Any exception thrown
                    // inside this try is caught below and rethrown under one fixed message. The
                    // log line treats a null Partitions or Users list as a count of 0.
                    SerializerContext context;
                    container = GetSerializer().Deserialize<ContainerExportModel>(config, out context);
                    _log.LogInformation("Container Deserialized successfully. Contains {0} partitions and {1} users", container.Partitions?.Count ?? 0, container.Users?.Count ?? 0);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error deserializing Container. File may be corrupted or from an unknown version");
                    // The parse exception is kept as the inner exception, so the specific cause
                    // still reaches the caller. The outer catch of ImportConfig logs the wrapped
                    // exception a second time before it propagates.
                    throw new Exception("Error deserializing Container. File may be corrupted or from an unknown version", ex);
                }

                // Only the first customer row is used; all imported records are attached to it.
                var customer = importContainer.Db.Customers.FirstOrDefault();
                if (customer == null)
                {
                    _log.LogError("No customer found in database, cannot proceed with import");
                    throw new Exception("No Customer Found");
                }

                // Marked as started only after parsing and the customer check succeed, so those
                // failures never leave the container Running.
                importContainer.MarkAsStarted();
                _log.LogDebug("Import container marked as started");

                _log.LogDebug("Populating Customer Container");
                // Writes the exported customer data onto the existing customer row. The customer
                // is passed both as the owner argument and as the object to populate, so no second
                // customer is created.
                container.Customer.PopulateFromExportModel(customer, importContainer, customer);
                _log.LogDebug("Customer container populated");
                // None means "import everything" here and in every check below, not "import
                // nothing".
                if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.CrisisLevels))
                {
                    // Every existing security level is loaded without a partition filter, because
                    // crisis levels are not per partition. ImportCrisisLevels then matches them in
                    // memory against the export, once, before the partition loop starts.
                    var existingSls = await importContainer.Db.SecurityLevels.ToListAsync();
                    _log.LogDebug("Found {0} existing crisis levels", existingSls.Count);
                    await ImportCrisisLevels(container, importContainer, customer, existingSls);
                }
                _log.LogDebug("Found {0} partitions in import mapping", partitionMapping.Count);

                // Each key is an original partition id from the export, and each value is the name
                // to give it in this database. The steps below must keep this order. Schedules and
                // holiday groups come before panels because floors look up FloorTimeZone and
                // HolidayFloorGroup references. Sites come before panels and areas because both
                // look up the Site reference. Panels come before access groups, and action plans
                // and one-time runs come last.
                foreach (var part in partitionMapping)
                {
                    // Each entry pairs the export's partition id with the name the partition takes
                    // in this database. An export partition that has no entry in the mapping is
                    // never imported at all.
                    int partId = part.Key;
                    var newName = part.Value;

                    // The export is searched by Id, and only the first partition with that Id is
                    // used if the export contains duplicates.
                    var importPart = container.Partitions.Where(a => a.Id == partId).FirstOrDefault();
                    if (importPart == null)
                    {
                        _log.LogError("Mapping attempted to map partition {0} to old partition id {1} but this was not found in the import container. Skipping", newName, partId);
                        continue;
                    }

                    // ImportPartition either creates a partition named newName or merges the
                    // export into an existing partition of that name. In both cases it registers
                    // the target under partId before it returns true.
                    var partitionOk = await ImportPartition(importContainer, customer, importPart, newName);
                    // A failed partition save skips everything else for that partition, because no
                    // Partition reference exists for it.
                    if (!partitionOk)
                        continue;
                    // The registered target is looked up once and passed to every stage in this
                    // iteration. All records of this export partition therefore attach to the same
                    // target, whether that partition is new or merged.
                    var newPartition = importContainer.References.FindReferenceByOriginalId<Partition>(partId);
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.DevicesAndScheduling))
                    {
                        // Scheduling records run in this sequence: holiday user time zones, user
                        // time zones, holiday user groups, then door, floor, input and output time
                        // zones with their groups. Each stage registers its records under their
                        // original ids when it finishes, so any later stage that resolves an
                        // earlier one by id can find it.
                        await ImportUserHolidayTimeZones(importContainer, customer, importPart, newPartition);
                        await ImportUserTimeZones(importContainer, customer, importPart, newPartition);
                        await ImportUserHolidayGroups(importContainer, customer, importPart, newPartition);
                        await ImportDoorTimeZones(importContainer, customer, importPart, newPartition);
                        await ImportFloorTimeZones(importContainer, customer, importPart, newPartition);
                        await ImportInputTimeZones(importContainer, customer, importPart, newPartition);
                        await ImportOutputTimeZones(importContainer, customer, importPart, newPartition);
                    }

                    // Holidays run after the scheduling stage of the same partition, when that
                    // stage is selected. Each holiday's door, floor, IO and user assignments are
                    // imported inside ImportHolidays after all of the partition's holidays have
                    // been saved.
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.Holidays))
                        await ImportHolidays(importContainer, customer, importPart, newPartition);
                    // Unlike the other flag checks this compares numerically, so any option value
                    // at or above SitesAndAreas enables it.
                    if (toImport == DataMigratorOptions.None || toImport >= DataMigratorOptions.SitesAndAreas)
                        await ImportSitesAndAreas(importContainer, customer, importPart, newPartition);
                    // Cameras and their integrators are imported before panels. The door and
                    // elevator camera associations built inside ImportPanels therefore run only
                    // after that partition's cameras have been registered.
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.Cameras))
                        await ImportCamerasAndIntegrators(importContainer, customer, importPart, newPartition);
                    // Panels are gated by the same DevicesAndScheduling test as the scheduling
                    // stage. Devices are therefore imported only in runs where the same
                    // partition's time zones and groups were imported first.
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.DevicesAndScheduling))
                        await ImportPanels(importContainer, customer, importPart, newPartition);
                    // ImportAccessGroups returns no result to this loop. A stage that stops early
                    // on a failed save still lets the loop go on to one-time runs and then to the
                    // next mapped partition.
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.AccessGroups))
                        await ImportAccessGroups(importContainer, customer, importPart, newPartition);
                    // One-time runs are the last per-partition stage in this loop, and they follow
                    // access groups for the same partition.
                    if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.OTRS))
                        await ImportOTRS(importContainer, customer, importPart, newPartition);
                }

                // Users and custom fields are not per partition. They run once, after every
                // partition has been imported, so their references to partition-level records can
                // resolve.
                if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.Users))
                {
                    // Only fields that are not soft-deleted are loaded, so a deleted field with
                    // the same name is never reused. An exported field matching only a deleted
                    // field is created as a new field.
                    var existingCfs = await importContainer.Db.UserDescriptionFields.Where(x => x.DeletedOn == null).ToListAsync();
                    _log.LogDebug("Found {0} existing custom fields", existingCfs.Count);
                    await ImportCustomFields(container, importContainer, customer, existingCfs);
                    // Users run after custom fields have saved and registered their fields and
                    // options under the exported ids. The tenant id is passed through so
                    // ImportUsers can read the licence that caps the user count.
                    await ImportUsers(importContainer, tenantId, customer, container);
                }
                // Action plans run in a separate pass after users, so plans and triggers can refer
                // to users as well as to partition records.
                if (toImport == DataMigratorOptions.None || toImport.HasFlag(DataMigratorOptions.ActionPlans))
                {
                    foreach (var part in partitionMapping)
                    {
                        // The same mapping is walked again. The partition targets were registered
                        // in the first pass, so no partition is created or merged here.
                        int partId = part.Key;
                        var newName = part.Value;


                        // Partitions missing from the export were already logged in the first
                        // pass. They are skipped here without logging.
                        var importPart = container.Partitions.Where(a => a.Id == partId).FirstOrDefault();
                        if (importPart == null)
                        {
                            continue;
                        }
                        // Finds the same target partition that the first pass used for this export
                        // id, so action plans attach to the partition that holds the partition's
                        // other records.
                        var newPartition = importContainer.References.FindReferenceByOriginalId<Partition>(partId);

                        // Action plans and then their triggers for this partition are imported
                        // together in this pass, after users have been registered.
                        await ImportActionPlans(importContainer, customer, importPart, newPartition);
                    }
                }

                // Each imported partition is flagged as changed for the panel change tracker only
                // after every stage has finished.
                foreach (var part in partitionMapping)
                {
                    int partId = part.Key;
                    var newName = part.Value;


                    var importPart = container.Partitions.Where(a => a.Id == partId).FirstOrDefault();
                    if (importPart == null)
                    {
                        continue;
                    }
                    var newPartition = importContainer.References.FindReferenceByOriginalId<Partition>(partId);
                    // MarkAsChanged receives the tenant and the target partition, whether it was
                    // newly created or merged. It runs once for each mapped partition present in
                    // the export.
                    await _panelChangeTracker.MarkAsChanged(tenantId, newPartition);
                }

                // MarkAsDone runs only when every stage completed without throwing. The container
                // is then returned to the caller, even though the finally block below removes it
                // from the static map.
                importContainer.MarkAsDone();
                return importContainer;
            }
            catch (Exception e)
            {
                // Every failure raised in the import lands here and is logged with its message
                // before it propagates to the caller. This includes the wrapped parse error, the
                // missing-customer error and exceptions from any stage.
                _log.LogError(e, e.Message);
                throw e;
            }
            finally
            {
                // The tenant entry is always removed, whether the import succeeded or threw, so a
                // later import for the same tenant can start.
                instances.TryRemove(tenantId, out var removedContainer);
            }
        }

        /// <summary>
        /// Parses without importing. The leading '!' header line is not stripped here.
        /// </summary>
        public ContainerExportModel ParseConfig(string config)
        {
            SerializerContext context;

            // Unlike ImportConfig, this method catches and wraps no parse error, writes nothing to
            // the database and logs nothing. It only returns the deserialized model.
            return GetSerializer().Deserialize<ContainerExportModel>(config, out context);
        }

        /// <summary>
        /// Both sets use allowIndividualFailure true, so a failed save for one record moves on to
        /// the next instead of stopping the set. The creators set only Partition, and every other
        /// value comes from PopulateFromExportModel.
        /// </summary>
        private async Task ImportOTRS(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var success = await DoImportWithReferences<DoorOTRExportModel, DoorOneTimeRunTimeZone>(importContainer, customer, importPart.DoorOTRS, importContainer.Db.DoorOneTimeRunTimeZones,
                iModel =>
                    new DoorOneTimeRunTimeZone
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, true);

            // Floor one-time runs are imported only when the vendor supports elevators, since
            // floors exist only then.
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
                success = await DoImportWithReferences<FloorOTRExportModel, FloorOneTimeRunTimeZone>(importContainer, customer, importPart.FloorOTRS, importContainer.Db.FloorOneTimeRunTimeZones,
                    iModel =>
                        new FloorOneTimeRunTimeZone
                        {
                            Partition = newPartition
                        }, iModel => iModel.Id, true);
        }

        /// <summary>
        /// Plans are saved and registered as a whole set before triggers are processed, so a
        /// trigger that resolves an action plan by its original id can find it. Both sets allow
        /// individual failures. Each creator supplies Customer and Partition, and everything else
        /// comes from the export.
        /// </summary>
        private async Task ImportActionPlans(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var success = await DoImportWithReferences<ActionPlanExportModel, ActionPlan>(importContainer, customer, importPart.ActionPlans, importContainer.Db.ActionPlans,
                iModel =>
                    new ActionPlan
                    {
                        Customer = customer,
                        Partition = newPartition
                    }, iModel => iModel.Id, true);

            success = await DoImportWithReferences<ActionPlanTriggerExportModel, ActionPlanTrigger>(importContainer, customer, importPart.ActionPlanTriggers, importContainer.Db.ActionPlanTriggers,
                iModel =>
                    new ActionPlanTrigger
                    {
                        Customer = customer,
                        Partition = newPartition
                    }, iModel => iModel.Id, true);
        }

        /// <summary>
        /// Each group is constructed with the target partition and its exported name. The other two
        /// constructor values are null, and the rest of the data is filled in by
        /// PopulateFromExportModel.
        /// </summary>
        private async Task ImportAccessGroups(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)

        {
            // With allowIndividualFailure false, the first failed save stops the remaining access
            // groups in this partition.
            var success = await DoImportWithReferences<AccessPrivilegeGroupExportModel, AccessPrivilegeGroup>(importContainer, customer, importPart.AccessGroups,
                importContainer.Db.AccessPrivilegeGroups,
                iModel => new AccessPrivilegeGroup(newPartition, null, iModel.Name, null),
                iModel => iModel.Id, false);
        }

        /// <summary>
        /// Users are not per partition. They come from the container's top-level Users list and are
        /// imported once per run, whichever partitions are mapped.
        /// </summary>
        private async Task ImportUsers(TalsaTecImportContainer importContainer, Guid tenantId, Customer customer, ContainerExportModel container)
        {
            // The licence's user count caps how many users are imported. Users past the cap are
            // reported as skipped.
            var licStatus = await _licenseDirector.GetLicense(tenantId, customer, false);
            // Worked example: with NumberOfUsers 100 and an export of 120 users, the first 100 in
            // export order are processed. The remaining 20 are each recorded as skipped with the
            // MaxEntriesHit message. allowIndividualFailure is false, so one failed user save ends
            // the rest of the user import.
            var success = await DoImportWithReferences<UserExportModel, User>(importContainer, customer, container.Users, importContainer.Db.Users,
                iModel =>
                    new User(),
                iModel => iModel.Id, false, licStatus.NumberOfUsers);
        }

        /// <summary>
        /// Holidays are built from their exported name, initial date, recurrence, identifier and
        /// description, then populated. With allowIndividualFailure false, a failed holiday save
        /// stops the later holidays of this partition, but the assignment loop below still runs
        /// over every exported holiday.
        /// </summary>
        private async Task ImportHolidays(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var success = await DoImportWithReferences<HolidayExportModel, Holiday>(importContainer, customer, importPart.Holidays, importContainer.Db.Holidays,
                iModel =>
                    new Holiday(iModel.Name, iModel.InitialDate, iModel.Reoccuring, iModel.CustomerIdentifier, iModel.Description)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            // Assignments are imported after all holidays have been saved, because each one looks
            // up its holiday by original id. They are passed no id selector, so they get no
            // references of their own.
            foreach (var holiday in importPart.Holidays)
            {
                // Each non-null assignment list is imported in its own call, and a null list
                // simply means the holiday has none of that kind. These calls allow individual
                // failures, so one failed assignment save does not stop the rest.
                if (holiday.Doors != null)
                    success = await DoImportWithReferences<HolidayDoorAssignmentExportModel, HolidayDoorGroupAssignment>(importContainer, customer, holiday.Doors,
                        importContainer.Db.HolidayDoorGroupAssignments,
                        iModel =>
                            new HolidayDoorGroupAssignment()
                            {
                                Holiday = importContainer.References.FindReferenceByOriginalId<Holiday>(holiday.Id)
                            }, null, true);
                if (holiday.Floors != null)
                    success = await DoImportWithReferences<HolidayFloorAssignmentExportModel, HolidayFloorGroupAssignment>(importContainer, customer, holiday.Floors,
                        importContainer.Db.HolidayFloorGroupAssignments,
                        iModel =>
                            new HolidayFloorGroupAssignment()
                            {
                                Holiday = importContainer.References.FindReferenceByOriginalId<Holiday>(holiday.Id)
                            }, null, true);
                if (holiday.IO != null)
                    success = await DoImportWithReferences<HolidayIOAssignmentModel, HolidayIOGroupAssignment>(importContainer, customer, holiday.IO,
                        importContainer.Db.HolidayIOGroupAssignments,
                        iModel =>
                            new HolidayIOGroupAssignment()
                            {
                                Holiday = importContainer.References.FindReferenceByOriginalId<Holiday>(holiday.Id)
                            }, null, true);
                if (holiday.Users != null)
                    success = await DoImportWithReferences<HolidayUserAssignmentExportModel, HolidayUserGroupAssignment>(importContainer, customer, holiday.Users,
                        importContainer.Db.HolidayUserGroupAssignments,
                        iModel =>
                            new HolidayUserGroupAssignment()
                            {
                                Holiday = importContainer.References.FindReferenceByOriginalId<Holiday>(holiday.Id)
                            }, null, true);
            }
        }


        private async Task ImportSitesAndAreas(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            // Sites are constructed with null values and get their content from
            // PopulateFromExportModel. The creator sets only Partition and Customer. A failed site
            // save stops the remaining sites of this partition.
            var success = await DoImportWithReferences<SiteExportModel, Site>(importContainer, customer, importPart.Sites, importContainer.Db.Sites,
                iModel =>
                    new Site(null, null, null)
                    {
                        Partition = newPartition,
                        Customer = customer
                    }, iModel => iModel.Id, false);
            // Areas are built per site after every site is saved. Each area needs the new site's
            // database Id.
            foreach (var site in importPart.Sites)
            {
                // Each site's areas form a separate call. A failed area save therefore stops only
                // the remaining areas of that site, and the loop still moves on to the next site.
                success = await DoImportWithReferences<AreaExportModel, Area>(importContainer, customer, site.Areas, importContainer.Db.Areas,
                    iModel =>
                        new Area(null, 0, null)
                        {
                            Partition = newPartition,
                            SiteId = importContainer.References.FindReferenceByOriginalId<Site>(site.Id).Id
                        }, iModel => iModel.Id, false);
            }
        }

        private async Task ImportCamerasAndIntegrators(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)

        {
            // Integrators take the target partition's Id rather than the Partition object. That Id
            // exists because ImportPartition saved or found the partition before any partition
            // stage runs.
            var success = await DoImportWithReferences<CameraIntegratorExportModel, CameraIntegrator>(importContainer, customer, importPart.CameraIntegrators,
                importContainer.Db.CameraIntegrators,
                iModel =>
                    new CameraIntegrator(iModel.Name, iModel.IntegratorType, newPartition.Id), iModel => iModel.Id, false);
            // Cameras are imported per integrator after the integrators are saved, and each camera
            // links to its integrator's reference.
            foreach (var cam in importPart.CameraIntegrators)
            {
                // Cameras go into Db.AllCameras with allowIndividualFailure true, so one failed
                // camera save does not stop the cameras that follow on the same integrator.
                success = await DoImportWithReferences<CameraExportModel, Camera>(importContainer, customer, cam.Cameras,
                    importContainer.Db.AllCameras,
                    iModel =>
                        new Camera
                        {
                            Name = iModel.Name,
                            PartitionId = newPartition.Id,
                            CameraIntegrator = importContainer.References.FindReferenceByOriginalId<CameraIntegrator>(cam.Id)
                        }, iModel => iModel.Id, true);
            }
        }

        /// <summary>
        /// Each panel type is imported as a whole before the per-panel loop below. Readers, inputs,
        /// outputs, doors and elevators all look up their parent panel by original id.
        /// </summary>
        private async Task ImportPanels(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var newItems = new Dictionary<int, HardwarePanel>();
            // The panel models are read once and reused by every creator below, instead of being
            // fetched once per panel.
            var panelModels = await _panelModelManager.GetModels();
            // Panel types are taken from the mixed Panels list with OfType, so each call sees only
            // the exported panels of that export model type. The site Id comes from the reference
            // registered by ImportSitesAndAreas.
            var success = await DoImportWithReferences(importContainer, customer, importPart.Panels.OfType<ODMDoorPanelExportModel>(), importContainer.Db.Panels,
                panel =>
                {
                    // First() throws when no panel model has this firmware type. That exception
                    // escapes ImportConfig and ends the whole import.
                    var pm = panelModels.Where(a =>
                        a.PanelType == PanelClassification.Door && a.FirmwareDeviceType == panel.FirmwareType).First();
                    var result = new DoorPanel(customer, newPartition, pm,
                        importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id, panel.Name,
                        panel.Description, panel.Network.MacAddress, panel.PanelPassword);

                    // Creating default inputs and relays here gives DoMergeImportWithReferences
                    // something to match the exported inputs and outputs against later.
                    result.SetupODMDefaultInputsAndRelays(pm);


                    return result;
                }, iModel => iModel.Id, false);

            // These door panels use the same model lookup as the ODM door panels above. Their
            // default inputs and relays come from SetupPRSDoorInputsAndRelays, which takes no
            // panel model.
            success = await DoImportWithReferences(importContainer, customer, importPart.Panels.OfType<PRSDoorPanelExportModel>(), importContainer.Db.Panels,
                panel =>
                {
                    var result = new DoorPanel(customer, newPartition,
                        panelModels.Where(a =>
                            a.PanelType == PanelClassification.Door && a.FirmwareDeviceType == panel.FirmwareType).First(),
                        importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id, panel.Name,
                        panel.Description, panel.Network.MacAddress, panel.PanelPassword);
                    result.SetupPRSDoorInputsAndRelays();
                    return result;
                }, iModel => iModel.Id, false);

            // IO panels pass their exported Expanders into the constructor.
            // SetupDefaultRelaysAndInputs then creates the panel's default relays and inputs for
            // this customer before the panel is saved.
            success = await DoImportWithReferences(importContainer, customer, importPart.Panels.OfType<IOPanelExportModel>(), importContainer.Db.Panels,
                panel =>
                {
                    var pm = panelModels.Where(a =>
                        a.PanelType == PanelClassification.InputOutput && a.FirmwareDeviceType == panel.FirmwareType).First();

                    var result = new IOPanel(customer, newPartition, pm, importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id, panel.Name,
                        panel.Description, panel.Network.MacAddress, panel.PanelPassword, panel.Expanders);

                    result.SetupDefaultRelaysAndInputs(customer);

                    return result;
                }, iModel => iModel.Id, false);
            // Elevator panels are imported only when the vendor supports elevators. Without the
            // flag their readers, elevators and floors are skipped in the loop below.
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
            {
                // ELE8 panels are matched to an Elevator-classified model and get their expanders
                // from the export. No default input or relay setup is called for them here.
                success = await DoImportWithReferences(importContainer, customer, importPart.Panels.OfType<ELE8PanelExportModel>(),
                    importContainer.Db.Panels,
                    panel =>
                    {
                        return new ElevatorPanel(customer, newPartition, panelModels
                                .Where(a =>
                                    a.PanelType == PanelClassification.Elevator && a.FirmwareDeviceType == panel.FirmwareType)
                                .First(), importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id,
                            panel.Name, panel.Description, panel.Network.MacAddress, panel.PanelPassword,
                            panel.Expanders);
                    }, iModel => iModel.Id, false);
            }
            // PRSIO panels are built the same way as IO panels, with an InputOutput-classified
            // model, their expanders and default relays and inputs.
            success = await DoImportWithReferences(importContainer, customer, importPart.Panels.OfType<PRSIOPanelExportModel>(), importContainer.Db.Panels,
                panel =>
                {
                    var pm = panelModels.Where(a =>
                        a.PanelType == PanelClassification.InputOutput && a.FirmwareDeviceType == panel.FirmwareType).First();

                    var result = new IOPanel(customer, newPartition, pm, importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id, panel.Name,
                        panel.Description, panel.Network.MacAddress, panel.PanelPassword, panel.Expanders);

                    result.SetupDefaultRelaysAndInputs(customer);

                    return result;
                }, iModel => iModel.Id, false);
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
            {
                // PRSElev panels are built the same way as ELE8 panels, with an
                // Elevator-classified model and their exported expanders.
                success = await DoImportWithReferences(importContainer, customer,
                    importPart.Panels.OfType<PRSElevPanelExportModel>(), importContainer.Db.Panels,
                    panel =>
                    {
                        return new ElevatorPanel(customer, newPartition, panelModels
                                .Where(a =>
                                    a.PanelType == PanelClassification.Elevator && a.FirmwareDeviceType == panel.FirmwareType)
                                .First(), importContainer.References.FindReferenceByOriginalId<Site>(panel.Site.Id).Id,
                            panel.Name, panel.Description, panel.Network.MacAddress, panel.PanelPassword,
                            panel.Expanders);
                    }, iModel => iModel.Id, false);
            }

            // Walks every exported panel, including types skipped above. A panel with no
            // reference, because it was not imported or hit a conflict that removed it, gets no
            // child records.
            foreach (var panel in importPart.Panels)
            {
                // The panel target is looked up as HardwarePanel, the type under which the panel
                // calls above registered it. Each branch below casts it with as to the concrete
                // panel class it needs.
                var panelInStore = importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id);
                if (panelInStore == null)
                {
                }
                else if (panel is ODMDoorPanelExportModel)
                {
                    // Readers are created with their panel, name, description and IndexOnPanel.
                    // OfType keeps only ODMReaderExportModel entries, so readers of any other
                    // export type on this panel are ignored.
                    success = await DoImportWithReferences(importContainer, customer,
                        ((ODMDoorPanelExportModel)panel).Readers.OfType<ODMReaderExportModel>(),
                        importContainer.Db.Readers, iModel =>
                        {
                            return new Reader(customer, panelInStore as DoorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel);
                        }, iModel => iModel.Id, false);

                    // Inputs and outputs are merged by IndexOnPanel into the items the panel was
                    // given when it was created. Exported entries with an index the panel lacks
                    // are dropped.
                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((ODMDoorPanelExportModel)panel).Inputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .InputConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);

                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((ODMDoorPanelExportModel)panel).Outputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .RelayConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);
                    // Doors are created after the panel's inputs and outputs have been merged.
                    // IndexOnPanel is read with .Value, so each exported door on this panel type
                    // must carry an index.
                    success = await DoImportWithReferences(importContainer, customer,
                        panel.Doors.OfType<DoorExportModel>(), importContainer.Db.AllDoors,
                        iModel =>
                        {
                            return new Door(customer, panelInStore as DoorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel.Value);
                        }, iModel => iModel.Id, false);
                    // Camera associations need both the video feature and the Cameras option,
                    // because the cameras they point to are imported only under that option.
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                        (importContainer.ToImport == DataMigratorOptions.None ||
                         importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                    {
                        foreach (var door in panel.Doors.OfType<DoorExportModel>())
                        {
                            // Associations are passed no id selector, so none of them is
                            // registered as a reference. Each one links to its door through the
                            // DoorBase reference of the exported door's id.
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, door.Cameras, importContainer.Db.CameraAssociations, iModel =>
                                {
                                    return new CameraAssociation()
                                    {
                                        Door = importContainer.References.FindReferenceByOriginalId<DoorBase>(door.Id)
                                    };
                                }, null, false);
                        }
                    }
                }
                else if (panel is IOPanelExportModel)
                {
                    // On IO panels, inputs and outputs are added as new records through
                    // DoImportWithReferences, not merged by index as on the door panels. Each one
                    // gets the panel, the customer and the exported IndexOnPanel.
                    success = await DoImportWithReferences(importContainer, customer,
                        ((IOPanelExportModel)panel).Inputs.OfType<IOInputExportModel>(),
                        importContainer.Db.InputConfigurationItems,
                        iModel =>
                        {
                            return new IOInputConfiguration()
                            {
                                ParentPanel = panelInStore as IOPanel,
                                Customer = customer,
                                IndexOnPanel = iModel.IndexOnPanel
                            };
                        }, iModel => iModel.Id, false);
                    success = await DoImportWithReferences(importContainer, customer,
                        ((IOPanelExportModel)panel).Outputs.OfType<IOOutputExportModel>(),
                        importContainer.Db.RelayConfigurationItems,
                        iModel =>
                        {
                            return new IORelayConfiguration()
                            {
                                ParentPanel = panelInStore as IOPanel,
                                Customer = customer,
                                IndexOnPanel = iModel.IndexOnPanel
                            };
                        }, iModel => iModel.Id, false);
                    // Unmanaged doors are imported only under the UnmanagedDoors flag. Their
                    // IndexOnPanel is read with .Value, and a failed save stops the remaining
                    // unmanaged doors of this panel.
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.UnmanagedDoors))
                        success = await DoImportWithReferences(importContainer, customer,
                            panel.Doors.OfType<UnmanagedDoorExportModel>(), importContainer.Db.AllDoors,
                            iModel =>
                            {
                                return new UnmanagedDoor(customer, panelInStore as IOPanel, iModel.Name,
                                    iModel.Description,
                                    iModel.IndexOnPanel.Value);
                            }, iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                        (importContainer.ToImport == DataMigratorOptions.None ||
                         importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                    {
                        foreach (var door in panel.Doors.OfType<UnmanagedDoorExportModel>())
                        {
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, door.Cameras, importContainer.Db.CameraAssociations, iModel =>
                                {
                                    return new CameraAssociation()
                                    {
                                        Door = importContainer.References.FindReferenceByOriginalId<DoorBase>(door.Id)
                                    };
                                }, null, false);
                        }
                    }
                    // A monitored door is tied to an input, so the inputs must be imported above
                    // before the doors.
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.MonitoredDoors))
                        success = await DoImportWithReferences(importContainer, customer, panel.Doors.OfType<MonitoredDoorExportModel>(), importContainer.Db.AllDoors,
                        iModel => new MonitoredDoor(
                            customer,
                            panelInStore as IOPanel,
                            importContainer.References.FindReferenceByOriginalId<IOInputConfiguration>(iModel.Input.Id),
                            iModel.Name,
                            iModel.Description
                            ), iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                        (importContainer.ToImport == DataMigratorOptions.None ||
                         importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                    {
                        foreach (var door in panel.Doors.OfType<MonitoredDoorExportModel>())
                        {
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, door.Cameras, importContainer.Db.CameraAssociations, iModel =>
                                {
                                    // This branch sets DoorId from the reference's Id, while the
                                    // other door branches set the Door navigation property to the
                                    // referenced object.
                                    return new CameraAssociation()
                                    {
                                        DoorId = importContainer.References.FindReferenceByOriginalId<DoorBase>(door.Id)
                                            .Id
                                    };
                                }, null, false);
                        }
                    }
                }
                else if (panel is ELE8PanelExportModel && _vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
                {
                    // Readers on ELE8 panels are read as ODMReaderExportModel entries and attached
                    // to the panel cast as ElevatorPanel.
                    success = await DoImportWithReferences(importContainer, customer,
                        ((ELE8PanelExportModel)panel).Readers.OfType<ODMReaderExportModel>(),
                        importContainer.Db.Readers, iModel =>
                        {
                            return new Reader(customer, panelInStore as ElevatorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel);
                        }, iModel => iModel.Id, false);
                    // Elevators take their button sensing and floor numbering style from the
                    // export. The whole set is saved and registered before any floor is built, and
                    // floors look up their elevator by original id.
                    success = await DoImportWithReferences(importContainer, customer,
                        ((ELE8PanelExportModel)panel).Elevators, importContainer.Db.Elevators, iModel =>
                        {
                            return new Elevator(customer, panelInStore as ElevatorPanel, iModel.Name,
                                iModel.Description, iModel.ButtonSensing, iModel.BritishFloorNumbering);
                        }, iModel => iModel.Id, false);

                    // Floors are imported per elevator once all elevators of the panel are saved.
                    // Each floor needs its elevator's Id plus the floor time zone and holiday
                    // floor group references from the scheduling stage.
                    foreach (var elevator in ((ELE8PanelExportModel)panel).Elevators)
                    {
                        // Each elevator gets its own floor call, so a failed floor save stops only
                        // the remaining floors of that elevator.
                        success = await DoImportWithReferences(importContainer, customer, elevator.Floors,
                            importContainer.Db.Floors, iModel =>
                            {
                                return new Floor
                                {
                                    CustomerId = customer.Id,
                                    ParentlId = importContainer.References.FindReferenceByOriginalId<Elevator>(elevator.Id)
                                        .Id,
                                    Name = iModel.Name,
                                    FloorNumber = iModel.FloorNumber,
                                    FloorTimeZoneId = importContainer.References.FindReferenceByOriginalId<FloorTimeZone>(iModel.TimeZone.Id).Id,
                                    HolidayTimeZoneGroupId = importContainer.References.FindReferenceByOriginalId<HolidayFloorGroup>(iModel.HolidayGroup.Id).Id,
                                    ExpanderIndex = iModel.ExpanderIndex,
                                    RelayIndex = iModel.RelayIndex
                                };
                            }, iModel => iModel.Id, false);
                        // This elevator camera check tests only the Cameras option, not the video
                        // feature flag.
                        if (importContainer.ToImport == DataMigratorOptions.None ||
                            importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras))
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, elevator.Cameras, importContainer.Db.CameraAssociations,
                                iModel =>
                                {
                                    return new CameraAssociation()
                                    {
                                        Elevator = importContainer.References.FindReferenceByOriginalId<Elevator>(elevator.Id)
                                    };
                                }, null, false);
                    }
                }
                else if (panel is PRSDoorPanelExportModel)
                {
                    // This branch follows the same steps as the ODM door branch, except that
                    // readers are filtered to PRSReaderExportModel entries.
                    success = await DoImportWithReferences(importContainer, customer,
                        ((PRSDoorPanelExportModel)panel).Readers.OfType<PRSReaderExportModel>(),
                        importContainer.Db.Readers, iModel =>
                        {
                            return new Reader(customer, panelInStore as DoorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel);
                        }, iModel => iModel.Id, false);

                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSDoorPanelExportModel)panel).Inputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .InputConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);


                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSDoorPanelExportModel)panel).Outputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .RelayConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);

                    success = await DoImportWithReferences(importContainer, customer,
                        panel.Doors.OfType<DoorExportModel>(), importContainer.Db.AllDoors,
                        iModel =>
                        {
                            return new Door(customer, panelInStore as DoorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel.Value);
                        }, iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                        (importContainer.ToImport == DataMigratorOptions.None ||
                         importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                    {
                        foreach (var door in panel.Doors.OfType<DoorExportModel>())
                        {
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, door.Cameras, importContainer.Db.CameraAssociations, iModel =>
                                {
                                    return new CameraAssociation
                                    {
                                        Door = importContainer.References.FindReferenceByOriginalId<DoorBase>(door.Id)
                                    };
                                }, null, false);
                        }
                    }
                }
                else if (panel is PRSIOPanelExportModel)
                {
                    // PRSIO panels import no readers. Their inputs and outputs are merged by index
                    // into the items already on the panel, which differs from the plain IO branch,
                    // where they are created as new records.
                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSIOPanelExportModel)panel).Inputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .InputConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);
                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSIOPanelExportModel)panel).Outputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .RelayConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.UnmanagedDoors))
                        success = await DoImportWithReferences(importContainer, customer,
                            panel.Doors.OfType<UnmanagedDoorExportModel>(), importContainer.Db.AllDoors,
                            iModel =>
                            {
                                return new UnmanagedDoor(customer, panelInStore as IOPanel, iModel.Name,
                                    iModel.Description,
                                    iModel.IndexOnPanel.Value);
                            }, iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.MonitoredDoors))
                        success = await DoImportWithReferences(importContainer, customer,
                            panel.Doors.OfType<MonitoredDoorExportModel>(), importContainer.Db.AllDoors,
                            iModel =>
                            {
                                // On this panel type the input is looked up as a
                                // PRSInputConfiguration. With ?. a missing input gives a door with
                                // no InputId instead of an exception.
                                return new MonitoredDoor()
                                {
                                    Customer = customer,
                                    Name = iModel.Name,
                                    Description = iModel.Description,
                                    ParentPanel = panelInStore as IOPanel,
                                    InputId = importContainer.References
                                        .FindReferenceByOriginalId<PRSInputConfiguration>(iModel.Input.Id)?.Id
                                };
                            }, iModel => iModel.Id, false);
                    if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                        (importContainer.ToImport == DataMigratorOptions.None ||
                         importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                    {
                        // Every door on the panel is included here, not one subtype, so doors
                        // whose type was not imported above get associations with no matching door
                        // reference.
                        foreach (var door in panel.Doors)
                        {
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, door.Cameras, importContainer.Db.CameraAssociations, iModel =>
                                {
                                    return new CameraAssociation()
                                    {
                                        Door = importContainer.References.FindReferenceByOriginalId<DoorBase>(door.Id)
                                    };
                                }, null, false);
                        }
                    }
                }
                else if (panel is PRSElevPanelExportModel && _vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
                {
                    // Inputs and outputs are merged by index before readers and elevators are
                    // created. Only items that already exist on the panel can be matched.
                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSElevPanelExportModel)panel).Inputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .InputConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);
                    success = await DoMergeImportWithReferences(importContainer, customer,
                        ((PRSElevPanelExportModel)panel).Outputs,
                        importContainer.References.FindReferenceByOriginalId<HardwarePanel>(panel.Id)
                            .RelayConfigurationItems, iModel => iModel.IndexOnPanel,
                        model => model.IndexOnPanel, iModel => iModel.Id, false);
                    success = await DoImportWithReferences(importContainer, customer,
                        ((PRSElevPanelExportModel)panel).Readers.OfType<PRSReaderExportModel>(),
                        importContainer.Db.Readers, iModel =>
                        {
                            return new Reader(customer, panelInStore as ElevatorPanel, iModel.Name, iModel.Description,
                                iModel.IndexOnPanel);
                        }, iModel => iModel.Id, false);

                    success = await DoImportWithReferences(importContainer, customer,
                        ((PRSElevPanelExportModel)panel).Elevators, importContainer.Db.Elevators, iModel =>
                        {
                            return new Elevator(customer, panelInStore as ElevatorPanel, iModel.Name,
                                iModel.Description, iModel.ButtonSensing, iModel.BritishFloorNumbering);
                        }, iModel => iModel.Id, false);

                    // Floors are built the same way as in the ELE8 branch. Unlike that branch, the
                    // elevator camera associations here require the Cameras feature flag as well
                    // as the Cameras option.
                    foreach (var elevator in ((PRSElevPanelExportModel)panel).Elevators)
                    {
                        success = await DoImportWithReferences(importContainer, customer, elevator.Floors,
                            importContainer.Db.Floors, iModel =>
                            {
                                return new Floor()
                                {
                                    CustomerId = customer.Id,
                                    ParentlId = importContainer.References.FindReferenceByOriginalId<Elevator>(elevator.Id)
                                        .Id,
                                    Name = iModel.Name,
                                    FloorNumber = iModel.FloorNumber,
                                    FloorTimeZoneId = importContainer.References.FindReferenceByOriginalId<FloorTimeZone>(iModel.TimeZone.Id).Id,
                                    HolidayTimeZoneGroupId = importContainer.References.FindReferenceByOriginalId<HolidayFloorGroup>(iModel.HolidayGroup.Id).Id,
                                    ExpanderIndex = iModel.ExpanderIndex,
                                    RelayIndex = iModel.RelayIndex
                                };
                            }, iModel => iModel.Id, false);
                        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras) &&
                            (importContainer.ToImport == DataMigratorOptions.None ||
                             importContainer.ToImport.HasFlag(DataMigratorOptions.Cameras)))
                            success = await DoImportWithReferences<CameraAssociationExportModel, CameraAssociation>(
                                importContainer, customer, elevator.Cameras, importContainer.Db.CameraAssociations,
                                iModel =>
                                {
                                    return new CameraAssociation()
                                    {
                                        Elevator = importContainer.References.FindReferenceByOriginalId<Elevator>(elevator.Id)
                                    };
                                }, null, false);
                    }
                }
            }
        }



        /// <summary>
        /// Custom fields belong to the customer rather than to a partition, and they are processed
        /// once. Each new field is saved on its own before its options are handled. Only Dropdown
        /// fields import options, and for every other field type its Options list is ignored.
        /// </summary>
        private async Task ImportCustomFields(ContainerExportModel container, TalsaTecImportContainer importContainer, Customer customer, List<UserDescriptionField> existingCfs)
        {
            foreach (var cf in container.CustomFields)
            {
                _log.LogDebug("Looking for existing custom field {0}", cf.Name);
                // Fields are matched by name, ignoring case, against fields that are not
                // soft-deleted. A match is updated in place rather than duplicated.
                var existingCf = existingCfs.Where(a => a.Name.ToLower() == cf.Name.ToLower()).FirstOrDefault();
                if (existingCf != null)
                {
                    cf.PopulateFromExportModel(customer, importContainer, existingCf);
                    importContainer.References.AddReference<UserDescriptionField>(cf.Id, existingCf);
                }
                else
                {
                    // A new field is built for this customer's id, filled from the export and
                    // added to the context. The save below then gives it a database Id.
                    var newCf = new UserDescriptionField(customer.Id, null);
                    cf.PopulateFromExportModel(customer, importContainer, newCf);
                    importContainer.Db.UserDescriptionFields.Add(newCf);
                    // The new field is saved first so its database Id exists before its options
                    // need DescriptionFieldId.
                    var success = await importContainer.Save();
                    // Only a successful save registers the new field under its exported id.
                    // Options and user values look the field up through that reference.
                    if (success)
                        importContainer.References.AddReference<UserDescriptionField>(cf.Id, newCf);
                }

                if (cf.FieldType == UserDescriptionType.Dropdown)
                {
                    // Options are matched by name, ignoring case, only when the field already
                    // existed. For a new field every option is created.
                    foreach (var option in cf.Options)
                    {
                        var existingOption = existingCf?.FieldOptions.Where(e => e.Name.ToLower() == option.Name.ToLower()).FirstOrDefault();
                        if (existingOption != null)
                        {
                            option.PopulateFromExportModel(customer, importContainer, existingOption);
                            importContainer.References.AddReference<CustomFieldOptionExportModel>(option.Id, existingOption);
                        }
                        else
                        {
                            var newOption = new UserDescriptionFieldOption();
                            // The option's DescriptionFieldId comes from the field reference
                            // registered above, whether that field was matched or newly saved.
                            newOption.DescriptionFieldId = importContainer.References.FindReferenceByOriginalId<UserDescriptionField>(cf.Id).Id;
                            option.PopulateFromExportModel(customer, importContainer, newOption);
                            importContainer.Db.UserDescriptionFieldOptions.Add(newOption);
                            // Each new option is saved on its own, and it is registered under its
                            // exported id only if that save succeeds.
                            var success = await importContainer.Save();
                            if (success)
                                importContainer.References.AddReference<UserDescriptionFieldOption>(option.Id, newOption);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Crisis levels are only updated, never created. Each existing security level either takes
        /// the values of the exported level with the same Level number or is left unchanged and
        /// given a synthetic key.
        /// </summary>
        private static async Task ImportCrisisLevels(ContainerExportModel container, TalsaTecImportContainer importContainer, Customer customer, List<SecurityLevel> existingSls)
        {
            var newItems = new Dictionary<int, SecurityLevel>();

            // Existing levels with no match in the export still need a reference, so they are
            // given keys counting down from int.MaxValue. These are unlikely to clash with
            // exported ids. For example, two unmatched levels get int.MaxValue and int.MaxValue -
            // 1.
            var counter = int.MaxValue;
            foreach (var sl in existingSls)
            {
                // Crisis levels are matched by Level number, not by id or name. Levels in the
                // export with no existing counterpart are not created.
                var matching = container.CrisisLevels.Where(a => a.Level == sl.Level).FirstOrDefault();
                if (matching != null)
                {
                    matching.PopulateFromExportModel(customer, importContainer, sl);
                    // Add throws if two existing rows match the same exported level. For example,
                    // two rows that both have Level 3 would both map to that level's single Id.
                    newItems.Add(matching.Id, sl);
                }
                else
                {
                    // Newly made security levels have to be flagged or they won't update appropriately
                    newItems.Add(counter--, sl);
                }
            }
            // All level updates are saved in one call. References are added whatever the result of
            // the save.
            var success = await importContainer.Save();

            foreach (var item in newItems)
                importContainer.References.AddReference<SecurityLevel>(item.Key, item.Value);
        }

        /// <summary>
        /// Returns false only when the save fails, and the caller then skips every other stage for
        /// this partition. newName, not the exported name, decides whether a partition already
        /// exists.
        /// </summary>
        private async Task<bool> ImportPartition(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, string newName)
        {
            _log.LogInformation("Doing import of partition {0} with original id of {1}", importPart.Name, importPart.Id);
            _log.LogDebug("Looking for existing partition with same name");
            var parts = importContainer.Db.Partitions.FilterSoftDeleted();
            // Partitions are matched by name, ignoring case, among those not soft-deleted. An
            // existing match has the export merged into it instead of getting a second partition.
            var existingPartition = importContainer.Db.Partitions.FilterSoftDeleted().Where(a => a.Name.ToLower() == newName.ToLower()).FirstOrDefault();
            if (existingPartition == null)
            {
                _log.LogDebug("Existing partition with name {0} does not exist. Creating new partition", importPart.Name);
                var newPartition = new Partition();
                importPart.PopulateFromExportModel(customer, importContainer, newPartition);

                // The mapped name overrides whatever name the export populated.
                newPartition.Name = newName;

                importContainer.Db.Partitions.Add(newPartition);

                // Need to create default notification and notification styles so that the user has something to work with
                newPartition.NotificationRules.AddRange(new List<NotificationRule>
                {
                    new NotificationRule()
                    {
                        // The rules and styles are saved in the same call as the new partition.
                        // The database sink gets a catch-all accept rule at Priority int.MaxValue,
                        // and a Priority 1 rule that rejects READER_CREDENTIAL_ERROR.
                        DayOfWeek = 0,
                        DestinationSinkId = "Database",
                        Accept = true,
                        Priority = int.MaxValue,
                        NotificationTypesCSV = "*",
                        CustomerId = 1
                    },
                    new NotificationRule()
                    {
                        DayOfWeek = 0,
                        DestinationSinkId = "Database",
                        Accept = false,
                        Priority = 1,
                        NotificationTypesCSV = "READER_CREDENTIAL_ERROR",
                        CustomerId = 1
                    },
                    new NotificationRule()
                    {
                        DayOfWeek = 0,
                        DestinationSinkId = "SignalR",
                        Accept = true,
                        Priority = int.MaxValue,
                        NotificationTypesCSV = "*",
                        CustomerId = 1
                    }
                });
                // These are the default display styles. READER_ACCESS_GRANTED and action plan
                // messages in the SUCCESS state use NotificationValid with no sound. Every other
                // style uses NotificationAlert with beep.mp3. An Expression limits a style to the
                // listed states. The three lock-related styles link to the customer object, and
                // the rest set CustomerId to 1.
                newPartition.NotificationStyles.AddRange(new List<NotificationStyle>
                {
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "READER_ACCESS_GRANTED",

                        CustomerId = 1,
                        Color = Vendor.NotificationValid
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "ACTIONPLAN_MESSAGE",
                        Expression = "STATE=SUCCESS",
                        CustomerId = 1,
                        Color = Vendor.NotificationValid
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "ACTIONPLAN_MESSAGE",
                        Expression = "STATE=ERROR",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "DOOR_CONTACT_STATE",
                        Expression = "STATE=FORCED_OPEN,HELD_OPEN",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle()
                    {
                        NotificationTypesCSV = "PANEL_STATUS",
                        Expression = "STATE=OFFLINE,FIRMWARE_UPDATE_FAILED",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "SCHLAGE_LOCK_STATE",
                        Expression = "STATE=SCHLAGE_LOCK_UNLINKED,SCHLAGE_LOCK_MAGNETIC_TAMPER,SCHLAGE_LOCK_BLUEETOOTH_TAMPER,SCHLAGE_LOCK_CORRUPTED_DATABASE,SCHLAGE_LOCK_LOST_CONNECTION",
                        Customer = customer,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "SCHLAGE_LOCK_BATTERY_STATUS",
                        Expression = "STATE=SCHLAGE_LOCK_LOW_BATTERY,SCHLAGE_LOCK_CRIT_BATTERY",
                        Customer = customer,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "SCHLAGE_BUFFER_OVERRUN",
                        Expression = "STATE=SCHLAGE_GATEWAY_BUFFER_OVERUN,SCHLAGE_LOCK_BUFFER_OVERUN",
                        Customer = customer,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "READER_APB_STATUS",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "READER_ACCESS_DENIED",

                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {
                        NotificationTypesCSV = "READER_CREDENTIAL_ERROR",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle()
                    {
                        NotificationTypesCSV = "DOOR_OVERRIDE_STATE",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle()
                    {
                        NotificationTypesCSV = "FLOOR_OVERRIDE_STATE",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle()
                    {
                        NotificationTypesCSV = "PANEL_ERROR",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    },
                    new NotificationStyle
                    {

                        NotificationTypesCSV = "DOOR_SECURITY_LEVEL",
                        CustomerId = 1,
                        Color = Vendor.NotificationAlert,
                        Sound = "beep.mp3"
                    }
                });
                // This one save writes the partition together with its rules and styles. On
                // failure the partition is neither recorded in NewPartitions nor registered as a
                // reference.
                var success = await importContainer.Save();
                if (!success)
                    return false;
                // Only partitions created by this import are recorded in NewPartitions; merged
                // ones are not.
                importContainer.NewPartitions.Add(newPartition.Id);
                // The new partition is registered under the exported id, and every per-partition
                // stage in ImportConfig retrieves it from here.
                importContainer.References.AddReference<Partition>(importPart.Id, newPartition);
            }
            else
            {
                _log.LogDebug("Existing partition with name {0} exists. Merging into partition", importPart.Name);
                // The existing partition is overwritten from the export. No default rules or
                // styles are added, and newName is not assigned in this branch.
                importPart.PopulateFromExportModel(customer, importContainer, existingPartition);
                var success = await importContainer.Save();
                if (!success)
                    return false;
                importContainer.References.AddReference<Partition>(importPart.Id, existingPartition);
            }

            return true;
        }

        /// <summary>
        /// Output time zones are saved and registered as a set before the holiday output group time
        /// zones. Each set stops at its own first failed save.
        /// </summary>
        private async Task ImportOutputTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var success = await DoImportWithReferences<OutputTimeZoneExportModel, OutputTimeZone>(importContainer, customer, importPart.OutputTimeZones,
                importContainer.Db.OutputTimeZones,
                iModel =>
                    new OutputTimeZone(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayOutputTimeZoneExportModel, HolidayOutputGroupTimeZone>(importContainer, customer,
                importPart.OutputHolidayTimeZones, importContainer.Db.HolidayOutputGroupTimeZones,
                iModel =>
                    new HolidayOutputGroupTimeZone(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
        }

        /// <summary>
        /// Holiday IO groups come first, then input time zones, then holiday input group time
        /// zones. Each set stops at its own first failed save.
        /// </summary>
        private async Task ImportInputTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var success = await DoImportWithReferences<HolidayIOGroupExportModel, HolidayIOGroup>(importContainer, customer, importPart.IOGroups,
                importContainer.Db.HolidayDeviceGroups,
                iModel =>
                    new HolidayIOGroup(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<InputTimeZoneExportModel, InputTimeZone>(importContainer, customer, importPart.InputTimeZones,
                importContainer.Db.InputTimeZones,
                iModel =>
                    new InputTimeZone(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayInputTimeZoneExportModel, HolidayInputGroupTimeZone>(importContainer, customer,
                importPart.InputHolidayTimeZones, importContainer.Db.HolidayInputGroupTimeZones,
                iModel =>
                    new HolidayInputGroupTimeZone(null, null) { Partition = newPartition }, iModel => iModel.Id, false);
        }

        private async Task ImportFloorTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            // Without the elevator feature no floor time zones or groups are imported. Floors
            // would then fail to resolve them, but floors are not imported in that case either.
            if (!_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
                return;
            // Floor time zones, then holiday floor groups, then holiday floor group time zones.
            // These are the references that floors resolve later, when ImportPanels builds them.
            var success = await DoImportWithReferences<FloorTimeZoneExportModel, FloorTimeZone>(importContainer, customer, importPart.FloorTimeZones, importContainer.Db.FloorTimeZones,
                iModel =>
                    new FloorTimeZone(null, null) { Partition = newPartition }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayFloorGroupExportModel, HolidayFloorGroup>(importContainer, customer, importPart.FloorGroups,
                importContainer.Db.HolidayFloorGroups,
                iModel =>
                    new HolidayFloorGroup(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayFloorTimeZoneExportModel, HolidayFloorGroupTimeZone>(importContainer, customer,
                importPart.FloorHolidayTimeZones, importContainer.Db.HolidayFloorGroupTimeZones,
                iModel =>
                    new HolidayFloorGroupTimeZone(null, null) { Partition = newPartition }, iModel => iModel.Id, false);
        }

        private async Task ImportDoorTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            // Door time zones, holiday door groups and then holiday door group time zones are
            // imported in sequence. Each set is registered when it finishes.
            var success = await DoImportWithReferences<DoorTimeZoneExportModel, DoorTimeZone>(importContainer, customer, importPart.DoorTimeZones, importContainer.Db.DoorTimeZones,
                iModel =>
                    new DoorTimeZone(null, null) { Partition = newPartition }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayDoorGroupExportModel, HolidayDoorGroup>(importContainer, customer, importPart.DoorGroups, importContainer.Db.HolidayDoorGroups,
                iModel =>
                    new HolidayDoorGroup(null, null)
                    {
                        Partition = newPartition
                    }, iModel => iModel.Id, false);
            success = await DoImportWithReferences<HolidayDoorGroupTimeZoneExportModel, HolidayDoorGroupTimeZone>(importContainer, customer, importPart.DoorHolidayTimeZones, importContainer.Db.HolidayDoorGroupTimeZones,
                iModel =>
                    new HolidayDoorGroupTimeZone(null, null) { Partition = newPartition }, iModel => iModel.Id, false);
        }

        /// <summary>
        /// Holiday user groups occupy fixed positions 0 to 49. A position missing from the export
        /// gets a soft-deleted placeholder, unless the partition already has a group at that
        /// CustomerIdentifier. This keeps every position filled. For example, an export with
        /// positions 0 and 2 creates a deleted placeholder at 1.
        /// </summary>
        private async Task ImportUserHolidayGroups(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var newItems = new Dictionary<int, HolidayUserGroup>();
            for (int i = 0; i < 50; i++)
            {
                // An exported group is placed by its Position, and slot i is passed as the group's
                // first constructor argument. If two exported groups share a position, only the
                // first one is used.
                var existing = importPart.UserGroups.Where(a => a.Position == i).FirstOrDefault();
                if (existing == null)
                {
                    // Placeholder saves are not checked, and placeholders get no reference because
                    // nothing in the export points at them.
                    if (!importContainer.Db.HolidayUserGroups.Any(a => a.PartitionId == newPartition.Id && a.CustomerIdentifier == i))
                    {
                        // The placeholder's name and description are both the
                        // SystemWide.HolidayUserGroup text followed by a space and the slot
                        // number, and DeletedOn is set to the current UTC time.
                        importContainer.Db.HolidayUserGroups.Add(new HolidayUserGroup(i,
                                $"{SystemWide.HolidayUserGroup} {i}", $"{SystemWide.HolidayUserGroup} {i}")
                        { Partition = newPartition, DeletedOn = _timeProvider.UtcNow() });
                        // Each placeholder is saved on its own. For example, an export with groups
                        // at positions 0 to 2 going into a fresh partition leads to 47 placeholder
                        // saves.
                        var success = await importContainer.Save();
                    }
                }
                else
                {
                    var replace = new HolidayUserGroup(i, existing.Name, null)
                    {
                        Partition = newPartition
                    };
                    // The new group is filled from the export before the conflict check, so
                    // HasConflict receives the object as it would be saved.
                    existing.PopulateFromExportModel(customer, importContainer, replace);

                    // The conflict result decides the outcome. None adds the new group, Replace
                    // updates the existing one from the export, and anything else references the
                    // existing conflicting group unchanged.
                    var hasConflict = existing.HasConflict(importContainer.Db.HolidayUserGroups, replace);
                    if (hasConflict.Reccomendation == ErrorActionTaken.None)
                    {
                        _log.LogDebug("Importing User Holiday Group {0}/{1} {2} into {3}", i,
                            50,
                            existing.Name, newPartition.Name);
                        importContainer.Db.HolidayUserGroups.Add(replace);
                        // A group added here is registered only if its save succeeds. After a
                        // failed save, lookups of this exported group by original id find nothing.
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, replace);
                    }
                    else if (hasConflict.Reccomendation == ErrorActionTaken.Replace)
                    {
                        _log.LogDebug("Updating User Holiday Group {0}/{1} to {2} in {3}", i,
                            50,
                            existing.Name, newPartition.Name);
                        existing.PopulateFromExportModel(customer, importContainer, hasConflict.Conflict);
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, hasConflict.Conflict);
                    }
                    else
                    {
                        importContainer.References.AddReference<HolidayUserGroup>(existing.Id, hasConflict.Conflict);
                    }
                }
            }

            // References are registered only after all 50 slots have been processed. Lookups of
            // these groups by original id therefore work only once the method returns.
            foreach (var item in newItems)
                importContainer.References.AddReference<HolidayUserGroup>(item.Key, item.Value);
        }

        private async Task ImportUserTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var newItems = new Dictionary<int, UserTimeZone>();
            // User time zones occupy fixed positions 0 to 254, and gaps are filled the same way as
            // holiday groups. Each placeholder gets all seven days spanning 00:00 to 23:59 with
            // mode None, and only the time of day is meaningful in those dates.
            for (int i = 0; i < 255; i++)
            {
                var existing = importPart.UserTimeZones.Where(a => a.Position == i).FirstOrDefault();
                if (existing == null)
                {
                    // The placeholder check queries the database for this partition and slot.
                    // Importing again into a merged partition therefore adds no second placeholder
                    // at a slot that already holds a row.
                    if (!importContainer.Db.UserTimeZones.Any(a => a.PartitionId == newPartition.Id && a.CustomerIdentifier == i))
                    {
                        importContainer.Db.UserTimeZones.Add(new UserTimeZone($"{SystemWide.UserTimeZone} {i}", $"{SystemWide.UserTimeZone} {i}")
                        {
                            Partition = newPartition,
                            CustomerIdentifier = i,
                            DeletedOn = _timeProvider.UtcNow(),
                            TimeSpans = new List<UserTimeSpan>{
                            new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed),
                            new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed)
                            }
                        });
                        // For example, ten exported user time zones in positions 0 to 9 going into
                        // a fresh partition lead to 245 placeholder saves, one per empty slot.
                        var success = await importContainer.Save();
                    }
                }
                else
                {
                    // The replacement carries the slot index as its CustomerIdentifier, which is
                    // the same value the placeholder check above tests for.
                    var replace = new UserTimeZone(existing.Name, null)
                    {
                        Partition = newPartition,
                        CustomerIdentifier = i,
                    };
                    existing.PopulateFromExportModel(customer, importContainer, replace);

                    var hasConflict = existing.HasConflict(importContainer.Db.UserTimeZones, replace);
                    if (hasConflict.Reccomendation == ErrorActionTaken.None)
                    {
                        importContainer.Db.UserTimeZones.Add(replace);
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, replace);
                    }
                    else if (hasConflict.Reccomendation == ErrorActionTaken.Replace)
                    {
                        _log.LogDebug("Updating User Time Zone {0}/{1} to {2} in {3}", i, 255,
                            existing.Name, newPartition.Name);

                        // On Replace, the conflicting record already in the database is updated
                        // from the export and saved. That record, not the new object, is then
                        // registered under the exported id.
                        existing.PopulateFromExportModel(customer, importContainer, hasConflict.Conflict);
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, hasConflict.Conflict);
                    }
                    else
                    {
                        importContainer.References.AddReference<UserTimeZone>(existing.Id, hasConflict.Conflict);
                    }
                }
            }

            foreach (var item in newItems)
                importContainer.References.AddReference<UserTimeZone>(item.Key, item.Value);
        }

        private async Task ImportUserHolidayTimeZones(TalsaTecImportContainer importContainer, Customer customer, PartitionExportModel importPart, Partition newPartition)
        {
            var newItems = new Dictionary<int, HolidayUserGroupTimeZone>();
            // Holiday user time zones use the same 0 to 49 slot scheme, with a single 00:00 to
            // 23:59 span for each placeholder.
            for (int i = 0; i < 50; i++)
            {
                var existing = importPart.UserHolidayTimeZones.Where(a => a.Position == i).FirstOrDefault();
                if (existing == null)
                {
                    if (!importContainer.Db.HolidayUserGroupTimeZones.Any(a => a.PartitionId == newPartition.Id && a.CustomerIdentifier == i))
                    {
                        importContainer.Db.HolidayUserGroupTimeZones.Add(new HolidayUserGroupTimeZone($"{SystemWide.HolidayUserGroupTimeZone} {i}", $"{SystemWide.HolidayUserGroupTimeZone} {i}")
                        {
                            Partition = newPartition,
                            CustomerIdentifier = i,
                            DeletedOn = _timeProvider.UtcNow(),
                            TimeSpans = new List<HolidayUserGroupTimeSpan> {
                            new HolidayUserGroupTimeSpan(new DateTime(2012,1,1,0,0,0), new DateTime(2012,1,1,23,59,0), UserTimeZoneMode.NotAllowed) }
                        });
                        // A fresh partition receives one placeholder save for each of the 50 slots
                        // that the export leaves empty.
                        var success = await importContainer.Save();
                    }
                }
                else
                {
                    var replace = new HolidayUserGroupTimeZone(existing.Name, null)
                    {
                        Partition = newPartition,
                        CustomerIdentifier = i
                    };
                    existing.PopulateFromExportModel(customer, importContainer, replace);

                    var hasConflict = existing.HasConflict(importContainer.Db.HolidayUserGroupTimeZones, replace);
                    if (hasConflict.Reccomendation == ErrorActionTaken.None)
                    {
                        _log.LogDebug("Creating User Holiday Time Zone {0}/{1} to {2} into {3}", i,
                            50,
                            existing.Name, newPartition.Name);
                        importContainer.Db.HolidayUserGroupTimeZones.Add(replace);
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, replace);
                    }
                    else if (hasConflict.Reccomendation == ErrorActionTaken.Replace)
                    {
                        _log.LogDebug("Updating User Holiday Time Zone {0}/{1} to {2} in {3}", i,
                            50,
                            existing.Name, newPartition.Name);
                        existing.PopulateFromExportModel(customer, importContainer, hasConflict.Conflict);
                        var success = await importContainer.Save();
                        if (success)
                            newItems.Add(existing.Id, hasConflict.Conflict);
                    }
                    else
                    {
                        // Any other recommendation registers the existing conflicting zone
                        // unchanged, straight away instead of at the end, and saves nothing.
                        importContainer.References.AddReference<HolidayUserGroupTimeZone>(existing.Id, hasConflict.Conflict);
                    }
                }
            }

            foreach (var item in newItems)
                importContainer.References.AddReference<HolidayUserGroupTimeZone>(item.Key, item.Value);
        }

        //A method that imports a dataset while creating references as we go
        // IT input type from yaml
        // OMT is object being imported into
        private async Task<bool> DoImportWithReferences<IT, OMT>(TalsaTecImportContainer importContainer, Customer customer, IEnumerable<IT> inputCollection, DbSet<OMT> outputCollection,
            Func<IT, OMT> creator, Func<IT, int> idSelector, bool allowIndividualFailure, int maxEntries = -1)
            where IT : class, IImportableObject<OMT, IT>
            where OMT : class
        {
            // Returns false only when a save fails while allowIndividualFailure is false. It then
            // returns at once and registers no reference from this call, not even for items saved
            // earlier in the set. Otherwise it returns true, and every id left in newItems is
            // registered after the loop. inputCollection is counted for the log and then
            // enumerated again.
            _log.LogInformation("Doing complex import for type {0} with {1} entries. Allow Failure: {2}", GetClassName<OMT>(), inputCollection.Count(), allowIndividualFailure);
            // Keyed by original id. Dictionary.Add throws if two input items give the same id, and
            // that exception ends the whole import.
            var newItems = new Dictionary<int, OMT>();
            int index = 0; //used to track where we are in the set
            foreach (var item in inputCollection)
            {
                _log.LogDebug("Creating new {0} for index {1}", GetClassName<OMT>(), index);
                OMT newObj = creator.Invoke(item); //using the 'creator' function to create a new OMT Object
                // The creator runs before this check, so it still executes for items that are over
                // the cap. index is not advanced on this path, so once it reaches maxEntries every
                // later item is also skipped. For example, with maxEntries 3 and five items, items
                // four and five are each logged as an error and skipped. A maxEntries of zero or
                // less means no cap.
                if (maxEntries > 0 && index >= maxEntries)
                {
                    importContainer.AddError(newObj, string.Format(Validation.MaxEntriesHit, maxEntries), ErrorActionTaken.Skip);
                    continue;
                }

                if (idSelector != null)
                {
                    var id = idSelector.Invoke(item);
                    _log.LogDebug("Id selector is present for {0} at index {1}. Id to match is {2}", GetClassName<OMT>(), index, id);
                    //adding a new OMT object into the dictionary using the 'idSelector' function, but without saving the new object then submits for a save
                    newItems.Add(id, newObj);

                    //Logging a debug method that says there is a new item being imported
                    _log.LogDebug("Populating item of type {0} at index {1}", GetClassName<OMT>(), index);
                    //when using ExportModel, adding the properties of the object being reconstituted from the export before saved to container

                    var populateResult = item.PopulateFromExportModel(customer, importContainer, newObj);
                    _log.LogDebug("Populated item of type {0} at index {1}", GetClassName<OMT>(), index);

                    // An item whose references could not be resolved is recorded and left out
                    // entirely. Nothing is added to the set and no save runs for it. Its id stays
                    // in newItems, so it is still registered against the unsaved object.
                    if (!populateResult.Success)
                    {
                        importContainer.AddReferenceErrors(populateResult);
                        index++;
                        continue;
                    }

                    _log.LogDebug("Checking for existing item conflict for {0} at index {1} with id {2}", GetClassName<OMT>(), index, id);
                    // HasConflict receives the whole DbSet and the populated new object. Its
                    // FoundConflict, Reccomendation, Conflict and ShouldRerunAssignment values
                    // drive the branches below.
                    var hasConflict = item.HasConflict(outputCollection, newObj);

                    if (hasConflict.FoundConflict)
                    {
                        _log.LogWarning("Conflict found for type {0} at index {1} with id {2}. Error Message was {3}, reccomendation is to {4}", GetClassName<OMT>(), index, id, hasConflict.ErrorMessage, hasConflict.Reccomendation);
                        // With an id selector, every conflict that is found is recorded as an
                        // error on the new object with its recommendation. This happens before the
                        // branch on that recommendation runs.
                        importContainer.AddError(newObj, hasConflict.ErrorMessage, hasConflict.Reccomendation);
                    }
                    else
                    {
                        _log.LogDebug("No conflict found for {0} at index {1}", GetClassName<OMT>(), index);
                    }

                    // Skip drops the id, so later lookups of this original id find nothing from
                    // this call.
                    if (hasConflict.Reccomendation == ErrorActionTaken.Skip)
                    {
                        _log.LogWarning("Skipping import of item type {0} at index {1} with id {2} due to conflict. This may indicate this record was already imported", GetClassName<OMT>(), index, id);
                        newItems.Remove(id); //removes the conflicting Id from the set to be committed
                        index++; //increments to next item to process
                        continue; //moves to next item in foreach()
                    }

                    // Replace points the original id at the existing record instead of the newly
                    // built one. This lets later imports that refer to it link to the record
                    // already in the database.
                    if (hasConflict.Reccomendation == ErrorActionTaken.Replace)
                    {
                        _log.LogWarning("Replacing import of item type {0} at index {1} with id {2} due to conflict. ", GetClassName<OMT>(), index, id);
                        newItems[id] = hasConflict.Conflict;
                        index++;

                        // Unless the conflict asks for a rerun, the existing record is kept as it
                        // is and no save happens for this item.
                        if (!hasConflict.ShouldRerunAssignment)
                            continue;


                        // With a rerun, the existing record is filled from the export and then
                        // saved by the shared save below. The new object is never added to the
                        // set.
                        item.PopulateFromExportModel(customer, importContainer, hasConflict.Conflict);
                    }
                    else if (hasConflict.Reccomendation == ErrorActionTaken.Error)
                    {
                        // On Error no object is added and the id is dropped. The save below still
                        // runs for any other pending changes, and its result decides whether
                        // allowIndividualFailure stops the set.
                        _log.LogWarning("Failed import of item type {0} at index {1} with id {2} due to conflict. Import will be allowed to continue is set to {3}", GetClassName<OMT>(), index, id, allowIndividualFailure);
                        newItems.Remove(id);
                        importContainer.AddError(hasConflict.Conflict, hasConflict.ErrorMessage, ErrorActionTaken.Error);
                    }
                    else
                    {
                        // The new object is added to the set and then saved only when the
                        // recommendation is none of Skip, Replace or Error.
                        outputCollection.Add(newObj); //finally adding the new object to 'outputCollection'
                    }
                }
                else
                {
                    // Without an id selector nothing is registered, so records such as assignments
                    // and camera associations cannot be looked up later by original id. Here an
                    // error is recorded only for Skip and Error, not for every conflict found.
                    _log.LogDebug("Id selector is NOT present for {0} at index {1}.", GetClassName<OMT>(), index);
                    _log.LogDebug("Populating item of type {0} at index {1}", GetClassName<OMT>(), index);
                    var populateResult = item.PopulateFromExportModel(customer, importContainer, newObj);

                    _log.LogDebug("Populated item of type {0} at index {1}", GetClassName<OMT>(), index);

                    if (!populateResult.Success)
                    {
                        importContainer.AddReferenceErrors(populateResult);
                        index++;
                        continue;
                    }

                    _log.LogDebug("Checking for existing item conflict for {0} at index {1}", GetClassName<OMT>(), index);
                    var hasConflict = item.HasConflict(outputCollection, newObj);
                    if (hasConflict.FoundConflict)
                        _log.LogDebug("Conflict found for type {0} at index {1}. Error Message was {2}, reccomendation is to {3}", GetClassName<OMT>(), index, hasConflict.ErrorMessage, hasConflict.Reccomendation);
                    else
                        _log.LogDebug("No conflict found for {0} at index {1}", GetClassName<OMT>(), index);

                    if (hasConflict.Reccomendation == ErrorActionTaken.Skip)
                    {
                        _log.LogWarning("Skipping import of item type {0} at index {1} due to conflict. This may indicate this record was already imported", GetClassName<OMT>(), index);
                        importContainer.AddError(hasConflict.Conflict, hasConflict.ErrorMessage, ErrorActionTaken.Skip);
                        index++;
                        continue;
                    }

                    if (hasConflict.Reccomendation == ErrorActionTaken.Replace)
                    {
                        _log.LogDebug("Replacing import of item type {0} at index {1} due to conflict.", GetClassName<OMT>(), index);
                        // In this branch Replace always fills the existing record from the export
                        // and saves it. ShouldRerunAssignment is not checked here.
                        item.PopulateFromExportModel(customer, importContainer, hasConflict.Conflict);
                    }
                    else if (hasConflict.Reccomendation == ErrorActionTaken.Error)
                    {
                        _log.LogWarning("Failed import of item type {0} at index {1} due to conflict. Import will be allowed to continue is set to {2}", GetClassName<OMT>(), index, allowIndividualFailure);
                        importContainer.AddError(hasConflict.Conflict, hasConflict.ErrorMessage, ErrorActionTaken.Error);
                    }
                    else
                    {
                        outputCollection.Add(newObj);
                    }
                }

                // Saving after each item keeps database-generated ids available to the next item
                // and limits a failure to a single record.
                _log.LogDebug("Calling save on type {0} for index {1}", GetClassName<OMT>(), index);
                var result = await importContainer.Save();
                _log.LogDebug("Save called on record of type {0} at index {1}. Result: {2} ", GetClassName<OMT>(), index, result);
                // A failed save with allowIndividualFailure true is logged and the loop moves on.
                // The item's id stays in newItems and is registered after the loop.
                if (!result && !allowIndividualFailure)
                {
                    _log.LogWarning("Individual failure for type {0} at index {1} is not permitted. Exiting Import", GetClassName<OMT>(), index);
                    return false;
                }

                index++;
            }

            foreach (var item in newItems)
                importContainer.References.AddReference<OMT>(item.Key, item.Value);

            return true;
        }

        /// <summary>
        /// Updates records that already exist, such as the inputs and relays a panel gets when it
        /// is created, by matching leftSelector against rightSelector. It never adds new records.
        /// Input items with no match are ignored and get no reference.
        /// </summary>
        private async Task<bool> DoMergeImportWithReferences<IT, OMT>(TalsaTecImportContainer importContainer, Customer customer, IEnumerable<IT> inputCollection, IEnumerable<OMT> outputCollection,
            Func<IT, int> leftSelector, Func<OMT, int> rightSelector, Func<IT, int> idSelector, bool allowIndividualFailure)
            where IT : class, IImportableObject<OMT, IT>
            where OMT : class
        {
            // Unlike DoImportWithReferences, a matched record is updated in place. There is no
            // conflict check, no populate result check and nothing is added to a DbSet.
            var newItems = new Dictionary<int, OMT>();

            _log.LogInformation("Doing import merge for type {0} with {1} entries. Allow Failure: {2}", GetClassName<OMT>(), inputCollection.Count(), allowIndividualFailure);

            var index = 0;
            foreach (var item in inputCollection)
            {
                // FirstOrDefault takes the first record with the same index, so duplicate indexes
                // on the target side leave later duplicates untouched.
                var matching = outputCollection.Where(a => leftSelector.Invoke(item) == rightSelector.Invoke(a)).FirstOrDefault();
                if (matching != null)
                {
                    _log.LogDebug("Matching record found for type {0} at index {1}", GetClassName<OMT>(), index);
                    item.PopulateFromExportModel(customer, importContainer, matching);
                    // Add throws if two matched input items share an id.
                    newItems.Add(idSelector.Invoke(item), matching);
                    _log.LogDebug("Calling save on type {0} for index {1}", GetClassName<OMT>(), index);
                    var result = await importContainer.Save();
                    _log.LogDebug("Save called on record of type {0} at index {1}. Result: {2} ", GetClassName<OMT>(), index, result);

                    // A failed save with allowIndividualFailure false returns false before any
                    // reference from this call is registered.
                    if (!result && !allowIndividualFailure)
                    {
                        _log.LogWarning("Individual failure for type {0} at index {1} is not permitted. Exiting Import", GetClassName<OMT>(), index);
                        return false;
                    }
                }
                else
                {
                    _log.LogDebug("No matching record found for type {0} at index {1}", GetClassName<OMT>(), index);
                }

                index++;
            }

            // References are registered only for matched items, after every input item has been
            // processed.
            foreach (var item in newItems)
                importContainer.References.AddReference<OMT>(item.Key, item.Value);

            return true;
        }

        private static string GetClassName<T>()
        {
            // Keeps only the text after the last dot of the full type name. For example,
            // ProtectorNet.Db.Door gives "Door".
            return typeof(T).ToString().Split('.').Last();
        }
    }
}
