/*
 * Maps an IO panel and its enabled inputs and outputs to YAML, and brings the panel back on
 * import. Export projects each enabled input and relay into its own child export model, then fills
 * the shared panel properties. Import applies only the shared panel properties and does not touch
 * the Inputs or Outputs lists. HasConflict finds an existing panel by MAC address and chooses
 * between replacing it and skipping the import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpYaml.Serialization;
using ProtectorNet.CommonActors;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.Lang;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class IOPanelExportModel : PanelExportModelBase, IExportableObject<IOPanel, IOPanelExportModel>, IImportableObject<HardwarePanel, IOPanelExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// Initialized so ProjectInto always has a list to fill, and so a panel with no enabled
        /// inputs keeps an empty list rather than null.
        /// </summary>
        [YamlMember("in")]
        public List<IOInputExportModel> Inputs { get; set; } = new List<IOInputExportModel>();
        [YamlMember("out")]
        public List<IOOutputExportModel> Outputs { get; set; } = new List<IOOutputExportModel>();

        public IOPanelExportModel()
        {
            SetDefaults();
        }

        public IOPanelExportModel PopulateFromModel(ContainerExportModel container, IOPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Inputs whose usage is Disable are dropped, and of the rest only IOInputConfiguration
            // items are kept. Each one gets a new IOInputExportModel, filled by its own
            // PopulateFromModel. A door tied to a dropped input cannot find that input here later.
            model.InputConfigurationItems.Where(a => a.InputUsageVal != (byte)IOInputUsage.Disable).OfType<IOInputConfiguration>().ProjectInto(Inputs, _log, m => new IOInputExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));
            model.RelayConfigurationItems.Where(a => a.RelayUsageVal != (byte)IORelayUsage.Disable).OfType<IORelayConfiguration>().ProjectInto(Outputs, _log, m => new IOOutputExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

            HandleCommonExportProperties(container, model, _log, serviceProvider);


            return this;
        }

        public IImportableAssignmentResult<HardwarePanel, IOPanelExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HardwarePanel model)
        {
            ImportableAssignmentResult<HardwarePanel, IOPanelExportModel> results = new ImportableAssignmentResult<HardwarePanel, IOPanelExportModel>(model);

            // Only the shared panel properties are written here.
            HandleCommonImportProperties(customer, container, model);

            return results;
        }


        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
        {
            // Only the first non-deleted panel with the same MAC address is considered.
            var byMac = models.Where(a => a.PanelMacAddress == model.PanelMacAddress).FilterSoftDeleted().FirstOrDefault();

            if (byMac == null)
                return ReplacementResult<HardwarePanel>.None();

            // Example: an existing panel with this MAC but a different PanelModel is skipped,
            // whatever its partition, with a message naming its Id and the MAC.
            if (byMac.PanelModel != model.PanelModel)
                return ReplacementResult<HardwarePanel>.Skip(byMac, string.Format(Validation.PanelConflictDifferentType, byMac.Id, model.PanelMacAddress));

            // When the panel model and the partition both match, the existing panel is replaced; a
            // match in another partition falls through to a skip. model.Partition must be set,
            // because its Id is read here.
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
