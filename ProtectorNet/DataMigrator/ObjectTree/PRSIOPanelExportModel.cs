/*
 * Converts an I/O panel between its database entity and the YAML export form, with lists of inputs
 * and relay outputs beside the shared panel fields. Export projects the inputs and relays into
 * child export models and then copies the common panel properties. Import writes only the common
 * properties onto a HardwarePanel. HasConflict compares MAC address, panel model and partition to
 * decide between None, Skip and Replace.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class PRSIOPanelExportModel : PanelExportModelBase,
    IExportableObject<IOPanel, PRSIOPanelExportModel>,
    IImportableObject<HardwarePanel, PRSIOPanelExportModel>,
    ISupportDefaultValues
{
    public PRSIOPanelExportModel()
    {
        // Defaults are set when the object is built, before any population step can overwrite
        // them.
        SetDefaults();
    }

    [YamlMember("in")]
    public List<PRSInputExportModel> Inputs { get; set; } = new List<PRSInputExportModel>();

    [YamlMember("out")] public List<IOOutputExportModel> Outputs { get; set; } = new List<IOOutputExportModel>();

    public PRSIOPanelExportModel PopulateFromModel(ContainerExportModel container, IOPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        // Unlike the door and elevator models, the inputs and relays are projected here before the
        // common panel properties are exported. Inputs with usage value 0xFF, and any that are not
        // PRS input configurations, are skipped.
        model.InputConfigurationItems.Where(a => a.InputUsageVal != 0xFF).OfType<PRSInputConfiguration>()
            .ProjectInto(Inputs, _log,
                m => new PRSInputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        model.RelayConfigurationItems
            .Where(a => a.RelayUsageVal != 0xFF).OfType<IORelayConfiguration>()
            .ProjectInto(Outputs, _log,
                m => new IOOutputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        // The common panel fields come last in this export.
        HandleCommonExportProperties(container, model, _log, serviceProvider);

        return this;
    }

    public IImportableAssignmentResult<HardwarePanel, PRSIOPanelExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        HardwarePanel model)
    {
        var result = new ImportableAssignmentResult<HardwarePanel, PRSIOPanelExportModel>(model);

        HandleCommonImportProperties(customer, container, model);

        return result;
    }

    public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
    {
        // Only stored panels that are not soft-deleted and share the imported MAC address are
        // considered, and the first match is used.
        var existing = models
            .Where(a => a.PanelMacAddress == model.PanelMacAddress)
            .FilterSoftDeleted()
            .FirstOrDefault();

        if (existing is null)
            return ReplacementResult<HardwarePanel>.None();

        // A stored panel of a different model type is skipped, not replaced.
        if (existing.PanelModel != model.PanelModel)
            return ReplacementResult<HardwarePanel>.Skip(existing,
                string.Format(ProtectorNet.Lang.Validation.PanelConflictDifferentType, existing.Id, model.PanelMacAddress));

        // Example: the imported panel is in partition Id 7; a stored match with PartitionId 7 is
        // replaced, and one with PartitionId 2 is skipped with the partition message.
        return model.Partition.Id == existing.PartitionId
            ? ReplacementResult<HardwarePanel>.Replace(existing)
            : ReplacementResult<HardwarePanel>.Skip(existing,
                string.Format(ProtectorNet.Lang.Validation.PanelConflictDifferentPartition, existing.Id, model.PanelMacAddress));
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}
