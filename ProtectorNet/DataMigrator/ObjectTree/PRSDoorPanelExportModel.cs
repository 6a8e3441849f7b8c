/*
 * Converts a door panel between its database entity and the YAML export form, adding input and
 * relay lists on top of the panel fields handled by PanelExportModelBase. On export, the common
 * panel properties are copied first, then each kept input and relay is projected into its own
 * child model. On import, the common properties are written onto a HardwarePanel. HasConflict then
 * decides whether that panel replaces a stored one or is skipped.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class PRSDoorPanelExportModel : PanelExportModelBase,
    IExportableObject<DoorPanel, PRSDoorPanelExportModel>,
    IImportableObject<HardwarePanel, PRSDoorPanelExportModel>,
    ISupportDefaultValues
{
    /// <summary>
    /// Defaults are applied at construction, so the instances created by the factories passed to
    /// ProjectInto already hold them before PopulateFromModel fills them.
    /// </summary>
    public PRSDoorPanelExportModel()
    {
        SetDefaults();
    }

    [YamlMember("in")]
    public List<PRSInputExportModel> Inputs { get; set; } = new List<PRSInputExportModel>();

    [YamlMember("out")] public List<IOOutputExportModel> Outputs { get; set; } = new List<IOOutputExportModel>();

    public PRSDoorPanelExportModel PopulateFromModel(ContainerExportModel container, DoorPanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        HandleCommonExportProperties(container, model, _log, serviceProvider);

        // Items whose usage value equals 0xFF are filtered out first; OfType then keeps only PRS
        // input configurations, and each remaining one gets a fresh PRSInputExportModel populated
        // from it.
        model.InputConfigurationItems.Where(a => a.InputUsageVal != 0xFF).OfType<PRSInputConfiguration>()
            .ProjectInto(Inputs, _log,
                m => new PRSInputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));

        model.RelayConfigurationItems
            .Where(a => a.RelayUsageVal != 0xFF).OfType<IORelayConfiguration>()
            .ProjectInto(Outputs, _log,
                m => new IOOutputExportModel(),
                (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider));
        return this;
    }

    public IImportableAssignmentResult<HardwarePanel, PRSDoorPanelExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        HardwarePanel model)
    {
        // The result is built around the passed panel before the common import properties are
        // written onto that panel.
        var result = new ImportableAssignmentResult<HardwarePanel, PRSDoorPanelExportModel>(model);

        HandleCommonImportProperties(customer, container, model);

        return result;
    }

    public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
    {
        // A stored panel is matched on MAC address with soft-deleted rows excluded; if several
        // match, the first row the query yields is the one compared.
        var existing = models
            .Where(a => a.PanelMacAddress == model.PanelMacAddress)
            .FilterSoftDeleted()
            .FirstOrDefault();

        if (existing is null)
            return ReplacementResult<HardwarePanel>.None();

        // A stored panel of another model type is never replaced, even in the same partition; it
        // is skipped with a message naming its Id and the MAC.
        if (existing.PanelModel != model.PanelModel)
            return ReplacementResult<HardwarePanel>.Skip(existing,
                string.Format(ProtectorNet.Lang.Validation.PanelConflictDifferentType, existing.Id, model.PanelMacAddress));

        // For the same MAC and model, the partition decides: import partition Id 3 against stored
        // PartitionId 3 gives Replace, against 4 gives Skip. model.Partition must be set, since
        // its Id is read here.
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
