using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Defines partition for export and import
    /// </summary>
    public class PartitionExportModel : IExportableObject<Partition, PartitionExportModel>,
        IImportableObject<Partition, PartitionExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// Sites that belongs to this partition
        /// </summary>
        [YamlMember("sites")]
        public List<SiteExportModel> Sites { get; set; } = new List<SiteExportModel>();

        /// <summary>
        /// Gets list of camera plugins/integrations
        /// </summary>
        [YamlMember("cameraIntegrators")]
        public List<CameraIntegratorExportModel> CameraIntegrators { get; } = new List<CameraIntegratorExportModel>();

        /// <summary>
        /// Gets action plans
        /// </summary>
        [YamlMember("actionPlans")]
        public List<ActionPlanExportModel> ActionPlans { get; } = new List<ActionPlanExportModel>();

        /// <summary>
        /// Gets action plan triggers
        /// </summary>
        [YamlMember("actionPlanTriggers")]
        public List<ActionPlanTriggerExportModel> ActionPlanTriggers { get; } = new List<ActionPlanTriggerExportModel>();

        /// <summary>
        /// Floor Groups that belongs to this partition
        /// </summary>
        [YamlMember("floorGroups")]
        public List<HolidayFloorGroupExportModel> FloorGroups { get; set; } = new List<HolidayFloorGroupExportModel>();

        /// <summary>
        /// Door Groups that belongs to this partition
        /// </summary>
        [YamlMember("doorGroups")]
        public List<HolidayDoorGroupExportModel> DoorGroups { get; set; } = new List<HolidayDoorGroupExportModel>();

        /// <summary>
        /// User Groups that belongs to this partition
        /// </summary>
        [YamlMember("userGroups")]
        public List<HolidayUserGroupExportModel> UserGroups { get; set; } = new List<HolidayUserGroupExportModel>();

        /// <summary>
        /// IO Groups that belongs to this partition
        /// </summary>
        [YamlMember("ioGroups")]
        public List<HolidayIOGroupExportModel> IOGroups { get; set; } = new List<HolidayIOGroupExportModel>();

        /// <summary>
        /// Door Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("doorTimeZones")]
        public List<DoorTimeZoneExportModel> DoorTimeZones { get; } = new List<DoorTimeZoneExportModel>();

        /// <summary>
        /// Door Holiday Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("doorHolidayTimeZones")]
        public List<HolidayDoorGroupTimeZoneExportModel> DoorHolidayTimeZones { get; } = new List<HolidayDoorGroupTimeZoneExportModel>();

        /// <summary>
        /// Input Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("inputTimeZones")]
        public List<InputTimeZoneExportModel> InputTimeZones { get; } = new List<InputTimeZoneExportModel>();

        /// <summary>
        /// IO Holiday Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("inputHolidayTimeZones")]
        public List<HolidayInputTimeZoneExportModel> InputHolidayTimeZones { get; } = new List<HolidayInputTimeZoneExportModel>();

        /// <summary>
        /// Output Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("outputTimeZones")]
        public List<OutputTimeZoneExportModel> OutputTimeZones { get; } = new List<OutputTimeZoneExportModel>();

        /// <summary>
        /// IO Holiday Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("outputHolidayTimeZones")]
        public List<HolidayOutputTimeZoneExportModel> OutputHolidayTimeZones { get; } = new List<HolidayOutputTimeZoneExportModel>();

        /// <summary>
        /// Floor Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("floorTimeZones")]
        public List<FloorTimeZoneExportModel> FloorTimeZones { get; } = new List<FloorTimeZoneExportModel>();

        /// <summary>
        /// Floor Holiday Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("floorHolidayTimeZones")]
        public List<HolidayFloorTimeZoneExportModel> FloorHolidayTimeZones { get; set; } = new List<HolidayFloorTimeZoneExportModel>();

        /// <summary>
        /// User Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("userTimeZones")]
        public List<UserTimeZoneExportModel> UserTimeZones { get; } = new List<UserTimeZoneExportModel>();

        /// <summary>
        /// User Holiday Time Zones that belongs to this partition
        /// </summary>
        [YamlMember("userHolidayTimeZones")]
        public List<HolidayUserTimeZoneExportModel> UserHolidayTimeZones { get; } = new List<HolidayUserTimeZoneExportModel>();

        /// <summary>
        /// Holidays that belongs to this partition
        /// </summary>
        [YamlMember("holidays")]
        public List<HolidayExportModel> Holidays { get; set; } = new List<HolidayExportModel>();

        /// <summary>
        /// Panels
        /// </summary>
        [YamlMember("panels")]
        public List<PanelExportModelBase> Panels { get; set; } = new List<PanelExportModelBase>();

        /// <summary>
        /// Door OTR
        /// </summary>
        [YamlMember("doorOTR")]
        public List<DoorOTRExportModel> DoorOTRS { get; set; } = new List<DoorOTRExportModel>();

        /// <summary>
        /// Floor OTR
        /// </summary>
        [YamlMember("floorOTR")]
        public List<FloorOTRExportModel> FloorOTRS { get; set; } = new List<FloorOTRExportModel>();

        /// <summary>
        /// Access privileges
        /// </summary>
        [YamlMember("accessGroups")]
        public List<AccessPrivilegeGroupExportModel> AccessGroups { get; } = new List<AccessPrivilegeGroupExportModel>();


        /// <summary>
        /// Applies the [DefaultValue] values before deserialisation fills the properties; if this
        /// ran afterwards, it would overwrite values read from the file.
        /// </summary>
        public PartitionExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets identifier
        /// </summary>
        [YamlMember("$i")]  
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets name of the partition
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets description
        /// </summary>
        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether auto update is enabled
        /// </summary>
        [YamlMember("autoUpdate")]
        public bool EnableAutoUpdate { get; set; }

        /// <summary>
        /// Only the partition's own fields and its non-deleted sites are filled here. The other
        /// collections are filled elsewhere. Id is exported so that panels can find their site by
        /// PartitionId and SiteId.
        /// </summary>
        public PartitionExportModel PopulateFromModel(ContainerExportModel container, Partition model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;
            EnableAutoUpdate = model.EnableAutoUpdate;

            // Sites with a DeletedOn value are soft-deleted and are left out of the export.
            foreach (var site in model.Sites.Where(a => !a.DeletedOn.HasValue))
                Sites.Add(new SiteExportModel().PopulateFromModel(container, site, _log, serviceProvider));

            return this;
        }

        /// <summary>
        /// Name is not assigned here. A conflicting partition is matched by name in HasConflict, so
        /// the name the record needs must be set before this runs.
        /// </summary>
        public IImportableAssignmentResult<Partition, PartitionExportModel> PopulateFromExportModel(Customer customer
            , IImportContainer container, Partition model)
        {
            var importResult = new ImportableAssignmentResult<Partition, PartitionExportModel>(model);

            // The imported partition always belongs to the customer being imported into, whatever
            // customer it had at export.
            model.CustomerId = customer.Id;
            model.Description = Description;
            model.EnableAutoUpdate = EnableAutoUpdate;

            return importResult;
        }

        /// <summary>
        /// A non-deleted partition with the same name counts as a conflict and is replaced. Deleted
        /// partitions with that name are ignored, so the import does not revive them.
        /// </summary>
        public ReplacementResult<Partition> HasConflict(System.Linq.IQueryable<Partition> models, Partition model)
        {
            return models.ByCustomFilterIgnoreDeleted(ErrorActionTaken.Replace, a => a.Name == model.Name);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

    }
}
