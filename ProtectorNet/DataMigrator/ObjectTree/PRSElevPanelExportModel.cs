/*
 * Converts an elevator panel between its database entity and the YAML export form, carrying
 * inputs, relay outputs and elevators on top of the shared panel fields. Export copies the common
 * panel properties, then projects each of the three collections into child export models, each
 * filled by its own PopulateFromModel. Import writes only the common properties onto a
 * HardwarePanel. HasConflict uses the same MAC, model and partition rules as the other panel
 * models to choose None, Skip or Replace.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class PRSElevPanelExportModel : PanelExportModelBase,
    IExportableObject<ElevatorPanel, PRSElevPanelExportModel>,
    IImportableObject<HardwarePanel, PRSElevPanelExportModel>,
    ISupportDefaultValues
{
    public PRSElevPanelExportModel()
    {
        // Running the defaults here means every ProjectInto factory call yields a model that
        // starts from its default values.
        SetDefaults();
    }

    [YamlMember("in")]
    public List<PRSInputExportModel> Inputs { get; set; } = new List<PRSInputExportModel>();

    [YamlMember("out")] public List<IOOutputExportModel> Outputs { get; set; } = new List<IOOutputExportModel>();

    [YamlMember("ele")] public List<ElevatorExportModel> Elevators { get; set; } = new List<ElevatorExportModel>();

    public PRSElevPanelExportModel PopulateFromModel(ContainerExportModel container, ElevatorPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        HandleCommonExportProperties(container, model, _log, serviceProvider);

        // An input is exported only if its usage value is not 0xFF and it is a
        // PRSInputConfiguration; anything else is dropped without a child entry.
        model.InputConfigurationItems.Where(a => a.InputUsageVal != 0xFF).OfType<PRSInputConfiguration>()
            .ProjectInto(Inputs, _log,
                m => new PRSInputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        // Relays follow the same rule: usage value 0xFF is excluded, and only IORelayConfiguration
        // items become IOOutputExportModel entries.
        model.RelayConfigurationItems
            .Where(a => a.RelayUsageVal != 0xFF).OfType<IORelayConfiguration>()
            .ProjectInto(Outputs, _log,
                m => new IOOutputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        // Elevators with a DeletedOn value are left out, so only elevators not marked deleted
        // appear under the ele key.
        model.Elevators.Where(a => !a.DeletedOn.HasValue).ProjectInto(
            Elevators,
            _log,
            m => new ElevatorExportModel(),
            (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        return this;
    }

    public IImportableAssignmentResult<HardwarePanel, PRSElevPanelExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        HardwarePanel model)
    {
        var result = new ImportableAssignmentResult<HardwarePanel, PRSElevPanelExportModel>(model);

        HandleCommonImportProperties(customer, container, model);

        return result;
    }

    public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
    {
        // Lookup by MAC address over panels that are not soft-deleted; a null result means the
        // imported panel is new.
        var existing = models
            .Where(a => a.PanelMacAddress == model.PanelMacAddress)
            .FilterSoftDeleted()
            .FirstOrDefault();

        if (existing is null)
            return ReplacementResult<HardwarePanel>.None();

        // Matching MAC but a different panel model yields Skip, keeping the stored panel and
        // reporting the type clash.
        if (existing.PanelModel != model.PanelModel)
            return ReplacementResult<HardwarePanel>.Skip(existing,
                string.Format(ProtectorNet.Lang.Validation.PanelConflictDifferentType, existing.Id, model.PanelMacAddress));

        // With matching MAC and model, equal partition Ids give Replace; any other partition gives
        // Skip. Reading model.Partition.Id requires the imported panel's Partition to be set.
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
