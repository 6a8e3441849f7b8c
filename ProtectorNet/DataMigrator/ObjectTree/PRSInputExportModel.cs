/*
 * Converts a single panel input between the PRSInputConfiguration entity and the YAML export form,
 * including its on and off actions, action settings, usage, input time zone and holiday group.
 * Export copies scalar fields directly and resolves the time zone and holiday group against export
 * models already present in the container's partitions. Import applies the common input
 * properties, and for PRS inputs also rebuilds the actions and maps exported time zone and holiday
 * group Ids back to imported entities through the container's references. HasConflict treats an
 * input as clashing when it has the same parent panel and index.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class PRSInputExportModel : InputExportModelBase,
    IExportableObject<PRSInputConfiguration, PRSInputExportModel>,
    IImportableObject<PanelInputConfiguration, PRSInputExportModel>,
    ISupportDefaultValues
{
    /// <summary>
    /// Defaults are applied on creation, so the nullable fields start from their declared defaults
    /// until PopulateFromModel or the YAML reader sets them.
    /// </summary>
    public PRSInputExportModel()
    {
        SetDefaults();
    }

    [DefaultValue(null)]
    [YamlMember("onAction")]
    public PanelActionExportModel? OnAction { get; set; }

    [DefaultValue(null)]
    [YamlMember("offAction")]
    public PanelActionExportModel? OffAction { get; set; }

    [DefaultValue(PanelActionCode.Do_Nothing)]
    [YamlMember("action")]
    public PanelActionCode? Action { get; set; }

    [DefaultValue(null)]
    [YamlMember("condition")]
    public PanelActionCondition? Condition { get; set; }

    [DefaultValue(null)]
    [YamlMember("target")]
    public int? Target { get; set; }

    [DefaultValue(null)]
    [YamlMember("param1")]
    public int? Param1 { get; set; }

    [DefaultValue(null)]
    [YamlMember("param2")]
    public int? Param2 { get; set; }

    [DefaultValue(null)]
    [YamlMember("conditionTarget")]
    public int? ConditionTarget { get; set; }

    [YamlMember("tz")]
    public InputTimeZoneExportModel? TimeZone { get; set; }

    [YamlMember("hg")]
    public HolidayIOGroupExportModel? HolidayGroup { get; set; }

    [DefaultValue(IOInputUsage.Aux_In)]
    [YamlMember("use")]
    public IOInputUsage Usage
    {
        get => (IOInputUsage)InputUsageVal;
        set => InputUsageVal = (byte)value;
    }

    public PRSInputExportModel PopulateFromModel(ContainerExportModel container, PRSInputConfiguration model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        HandleCommonProperties(container, model);

        // Actions are exported only when present, so a missing action stays null.
        if (model.OnAction != null)
            OnAction = new PanelActionExportModel().PopulateFromModel(container, model.OnAction, _log, serviceProvider);
        if (model.OffAction != null)
            OffAction = new PanelActionExportModel().PopulateFromModel(container, model.OffAction, _log, serviceProvider);

        Action = model.ActionType;
        Condition = model.Condition;
        Target = model.Target;
        Param1 = model.Param1;
        Param2 = model.Param2;
        ConditionTarget = model.ConditionTarget;
        Usage = model.InputUsage;

        // The time zone is found by Id across the time zone export models of every partition in
        // the container. If none has that Id yet, TimeZone stays null, so those models must
        // already be in the container for the link to be kept.
        TimeZone = container.Partitions
            .SelectMany(p => p.InputTimeZones, (p, o) => new { p, o })
            .Where(a => a.o.Id == model.TimeZoneId).Select(a => a.o)
            .FirstOrDefault();

        // The holiday group is resolved the same way, against the IO group export models of all
        // partitions, leaving null when no Id matches.
        HolidayGroup = container.Partitions
            .SelectMany(p => p.IOGroups, (p, io) => new { p, io })
            .Where(a => a.io.Id == model.HolidayGroupId).Select(a => a.io)
            .FirstOrDefault();

        return this;
    }

    public IImportableAssignmentResult<PanelInputConfiguration, PRSInputExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        PanelInputConfiguration model)
    {
        var result = new ImportableAssignmentResult<PanelInputConfiguration, PRSInputExportModel>(model);

        // The common input properties apply to any PanelInputConfiguration; the fields below are
        // written only when the entity is a PRSInputConfiguration.
        HandleCommonImportProperties(customer.Id, container, model);

        if (model is PRSInputConfiguration io)
        {
            if (OnAction != null)
            {
                // Each action is created already tied to the input's parent panel, so
                // model.ParentPanel must be set before import.
                var action = new PanelAction {ParentPanelId = model.ParentPanel.Id};

                var actionResult = OnAction.PopulateFromExportModel(customer, container, action);
                // On failure the entity's existing action is left unchanged instead of being
                // cleared.
                if (actionResult.Success)
                    model.OnAction = actionResult.Obj;
            }

            if (OffAction != null)
            {
                var action = new PanelAction {ParentPanelId = model.ParentPanel.Id};

                var actionResult = OffAction.PopulateFromExportModel(customer, container, action);
                if (actionResult.Success)
                    model.OffAction = actionResult.Obj;
            }

            io.ActionType = Action;
            io.Condition = Condition;
            io.Target = Target;
            io.Param1 = Param1;
            io.Param2 = Param2;
            io.ConditionTarget = ConditionTarget;
            io.InputUsage = Usage;

            if (TimeZone is not null)
            {
                // The Id in the YAML is the exported one, so it is translated to the imported time
                // zone; if no reference is found, TimeZoneId keeps its current value.
                var tz = container.References.FindReferenceByOriginalId<InputTimeZone>(TimeZone.Id);

                if (tz is not null)
                    model.TimeZoneId = tz.Id;
            }

            if (HolidayGroup is not null)
            {
                // The holiday group uses the same original-Id lookup, and the current
                // HolidayGroupId is kept when nothing matches.
                var hol = container.References.FindReferenceByOriginalId<HolidayIOGroup>(HolidayGroup.Id);

                if (hol is not null)
                    model.HolidayGroupId = hol.Id;
            }
        }

        return result;
    }

    public ReplacementResult<PanelInputConfiguration> HasConflict(IQueryable<PanelInputConfiguration> models,
        PanelInputConfiguration model)
    {
        // Two inputs clash when they share a parent panel and IndexOnPanel; for example, index 2
        // on panel 10 clashes with a stored index 2 on panel 10. Such a clash is handed to
        // ByCustomFilter with Replace as the action.
        return models.ByCustomFilter(ErrorActionTaken.Replace,
            a => a.ParentPanelId == model.ParentPanel.Id &&
                 a.IndexOnPanel == model.IndexOnPanel);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}
