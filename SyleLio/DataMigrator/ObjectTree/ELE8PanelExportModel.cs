/*
 * Exports an ELE8 elevator panel with its non-deleted elevators nested inside it, and imports it
 * back onto a general hardware panel entity. Fields shared by all panels go through the base
 * class's HandleCommonExportProperties and HandleCommonImportProperties. PopulateFromExportModel
 * does not read Elevators, so only export fills them here. HasConflict looks for a stored panel
 * with the same MAC address and decides from its type and partition whether to replace it or skip
 * the import.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lang;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ELE8PanelExportModel : PanelExportModelBase, IExportableObject<ElevatorPanel, ELE8PanelExportModel>, IImportableObject<HardwarePanel, ELE8PanelExportModel>, ISupportDefaultValues
    {
        [YamlMember("ele")]
        public List<ElevatorExportModel> Elevators { get; set; } = new List<ElevatorExportModel>();

        public ELE8PanelExportModel() : base()
        {
            SetDefaults();
        }

        public ELE8PanelExportModel PopulateFromModel(ContainerExportModel container, ElevatorPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonExportProperties(container, model, _log, serviceProvider);

            // Elevators with a DeletedOn date are left out. Each remaining one is projected into a
            // new ElevatorExportModel, filled by its own PopulateFromModel with the same container
            // and logger.
            model.Elevators.Where(a => a.DeletedOn == null)
                .ProjectInto(Elevators, _log, m => new ElevatorExportModel(), (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

            return this;
        }

        public IImportableAssignmentResult<HardwarePanel, ELE8PanelExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HardwarePanel model)
        {
            ImportableAssignmentResult<HardwarePanel, ELE8PanelExportModel> result = new ImportableAssignmentResult<HardwarePanel, ELE8PanelExportModel>(model);

            HandleCommonImportProperties(customer, container, model);

            return result;
        }

        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
        {
            // Takes the first panel with the same MAC address that the soft-delete filter keeps;
            // finding none means there is no conflict.
            HardwarePanel conflict = models.Where(a => a.PanelMacAddress == model.PanelMacAddress).FilterSoftDeleted().FirstOrDefault();

            // A different panel model skips the import with a message. The same model in the same
            // partition is replaced, passing false. The same model in another partition skips. For
            // example, a matching panel stored in partition 3 is replaced when importing into
            // partition 3 and skipped when importing into partition 5. model.Partition must be
            // non-null.
            if (conflict == null)
                return ReplacementResult<HardwarePanel>.None();
            else if (conflict.PanelModel != model.PanelModel)
                return ReplacementResult<HardwarePanel>.Skip(conflict, string.Format(Validation.PanelConflictDifferentType, conflict.Id, model.PanelMacAddress));
            else if (model.Partition.Id == conflict.PartitionId)
                return ReplacementResult<HardwarePanel>.Replace(conflict, false);
            else return ReplacementResult<HardwarePanel>.Skip(conflict, string.Format(Validation.PanelConflictDifferentPartition, conflict.Id, model.PanelMacAddress));
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
