/*
 * Maps an ODM door panel, its motion detection tuning and its enabled ODM inputs and relays
 * between the database and YAML. Export fills the shared panel properties first, then the four
 * motion values, then projects each enabled input and relay into a child export model. Import
 * applies the shared panel properties and, only when the target is a DoorPanel, the motion values;
 * it does not touch the Inputs or Outputs lists. HasConflict follows the IO panel's MAC-address
 * rules. No match means no conflict, a different panel model or a different partition is skipped,
 * and a match in the same partition is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpYaml.Serialization;
using System.ComponentModel;
using ProtectorNet.CommonActors;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.Exporter;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ODMDoorPanelExportModel : PanelExportModelBase, IExportableObject<DoorPanel, ODMDoorPanelExportModel>, IImportableObject<HardwarePanel, ODMDoorPanelExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// Initialized so ProjectInto has a list to fill, and so a panel with nothing enabled keeps
        /// an empty list.
        /// </summary>
        [YamlMember("in")]
        public List<ODMInputExportModel> Inputs { get; set; } = new List<ODMInputExportModel>();
        [YamlMember("out")]
        public List<ODMOutputExportModel> Outputs { get; set; } = new List<ODMOutputExportModel>();
        public ODMDoorPanelExportModel()
        {
            SetDefaults();
        }


        /// <summary>
        /// The declared defaults for the four motion values are 5, 3, 2 and 2.
        /// </summary>
        [YamlMember("mtnSample")]
        [DefaultValue((short)5)]
        public short MotionTotalSampling { get; set; }
        [YamlMember("mtnOn")]
        [DefaultValue((short)3)]
        public short MotionOnDetections { get; set; }
        [YamlMember("mtnOff")]
        [DefaultValue((short)2)]
        public short MotionOffDetections { get; set; }
        [YamlMember("mtnTime")]
        [DefaultValue((short)2)]
        public short MotionMinimumHoldTime { get; set; }

        

        public ODMDoorPanelExportModel PopulateFromModel(ContainerExportModel container, DoorPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonExportProperties(container, model, _log, serviceProvider);

            MotionTotalSampling = model.MotionTotalSampling;
            MotionOnDetections = model.MotionOnDetections;
            MotionOffDetections = model.MotionOffDetections;
            MotionMinimumHoldTime = model.MotionMinimumHoldTime;
            // Skips inputs whose usage is Disable, then keeps only ODMInputConfiguration items.
            // Each one becomes a new ODMInputExportModel, filled by its own PopulateFromModel.
            model.InputConfigurationItems.Where(a => a.InputUsageVal != (byte)IOInputUsage.Disable).OfType<ODMInputConfiguration>().ProjectInto(Inputs, _log, m => new ODMInputExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));
            // Relays follow the same rule, using RelayUsageVal and ODMRelayConfiguration.
            model.RelayConfigurationItems.Where(a => a.RelayUsageVal != (byte)IORelayUsage.Disable).OfType<ODMRelayConfiguration>().ProjectInto(Outputs, _log, m => new ODMOutputExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

            return this;
        }

        public IImportableAssignmentResult<HardwarePanel, ODMDoorPanelExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HardwarePanel model)
        {
            ImportableAssignmentResult<HardwarePanel, ODMDoorPanelExportModel> results = new ImportableAssignmentResult<HardwarePanel, ODMDoorPanelExportModel>(model);

            HandleCommonImportProperties(customer, container, model);

            // A HardwarePanel that is not a DoorPanel gets only the shared properties.
            if (model is DoorPanel md)
            {
                md.MotionTotalSampling = MotionTotalSampling;
                md.MotionOnDetections = MotionOnDetections;
                md.MotionOffDetections = MotionOffDetections;
                md.MotionMinimumHoldTime = MotionMinimumHoldTime;
            }

            return results;
        }




        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
        {
            // The first non-deleted panel sharing the MAC address decides the outcome.
            var byMac = models.Where(a => a.PanelMacAddress == model.PanelMacAddress).FilterSoftDeleted().FirstOrDefault();

            if (byMac == null)
                return ReplacementResult<HardwarePanel>.None();

            // Example: if the existing panel with that MAC is a different model, the import is
            // skipped with a message giving its Id and the MAC.
            if (byMac.PanelModel != model.PanelModel)
                return ReplacementResult<HardwarePanel>.Skip(byMac, string.Format(Validation.PanelConflictDifferentType, byMac.Id, model.PanelMacAddress));

            // model.Partition must be set, because its Id is read here. Replace is called with
            // false as its second argument.
            if (model.Partition.Id == byMac.PartitionId)
                return ReplacementResult<HardwarePanel>.Replace(byMac, false);

            return ReplacementResult<HardwarePanel>.Skip(byMac, string.Format(Validation.PanelConflictDifferentPartition, byMac.Id, model.PanelMacAddress));
        }
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
