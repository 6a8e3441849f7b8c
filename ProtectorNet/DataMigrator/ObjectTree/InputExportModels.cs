/*
 * Converts input-related database entities to YAML export models and back during data migration.
 * Each model fills itself from an entity in PopulateFromModel for export, writes its values onto a
 * target entity in PopulateFromExportModel for import, and picks in HasConflict which existing
 * record an imported one replaces. Time zone schedules become dictionaries keyed by start minute
 * written as text. An IO input keeps the exported Id of its time zone and holiday group; on
 * import, that Id is turned into the new record's Id through the container's references, so those
 * records must be imported first.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.DataMigrator.Exporter;

namespace ProtectorNet.DataMigrator.ObjectTree;

/// <summary>
/// Holds the settings shared by panel input configurations. Derived models call
/// HandleCommonProperties when exporting and HandleCommonImportProperties when importing; the
/// YamlMember names are the short keys used in the YAML.
/// </summary>
public abstract class InputExportModelBase
{
    /// <summary>
    /// Holds the source record's Id. Import code matches against it as an original Id, as
    /// IOInputExportModel does for its time zone and holiday group.
    /// </summary>
    [YamlMember("$i")]
    public int Id { get; set; }
    [YamlMember("nm")]
    public string Name { get; set; }
    [YamlMember("repEnd")]
    [DefaultValue(true)]
    public bool? ReportEnd { get; set; }
    [YamlMember("repStart")]
    [DefaultValue(false)]
    public bool? ReportStart { get; set; }
    [YamlMember("dur")]
    [DefaultValue(0)]
    public int? Duration { get; set; }
    [YamlMember("delay")]
    [DefaultValue(0)]
    public int? Delay { get; set; }
    [YamlMember("detect")]
    [DefaultValue(0)]
    public int? DetectionTime { get; set; }
    [YamlMember("doorIndex")]
    [DefaultValue(null)]
    public int? DoorIndex { get; set; }
    [YamlMember("index")]
    public int IndexOnPanel { get; set; }
    [YamlMember("noEvents")]
    [DefaultValue(false)]
    public bool DoNotReportEvents { get; set; }
    [YamlMember("invert")]
    [DefaultValue(false)]
    public bool IsInverted { get; set; }
    [YamlMember("supervise")]
    [DefaultValue(false)]
    public bool IsSupervised { get; set; }
    /// <summary>
    /// Excluded from YAML; the derived Usage property keeps its value here, so the usage is written
    /// once, under "use".
    /// </summary>
    [YamlIgnore]
    public int InputUsageVal { get; set; }

    /// <summary>
    /// Copies every shared setting except Id onto the target, so the target keeps its own key
    /// whether it is new or the record being replaced.
    /// </summary>
    protected void HandleCommonImportProperties(
        int customerId,
        IImportContainer importContainer,
        PanelInputConfiguration model)
    {
        model.Name = Name;
        model.ReportEnd = ReportEnd;
        model.ReportStart = ReportStart;
        model.Duration = Duration;
        model.Delay = Delay;
        model.DetectionTime = DetectionTime;
        model.DoorIndex = DoorIndex;
        model.IndexOnPanel = IndexOnPanel;
        model.DoNotReportEvents = DoNotReportEvents;
        model.IsInverted = IsInverted;
        model.IsSupervised = IsSupervised;
    }

    /// <summary>
    /// Export counterpart of HandleCommonImportProperties: it reads the same fields back and also
    /// takes the entity's Id.
    /// </summary>
    protected void HandleCommonProperties(ContainerExportModel container, PanelInputConfiguration model)
    {
        Id = model.Id;
        Name = model.Name;
        ReportEnd = model.ReportEnd;
        ReportStart = model.ReportStart;
        Duration = model.Duration;
        Delay = model.Delay;
        DetectionTime = model.DetectionTime;
        DoorIndex = model.DoorIndex;
        IndexOnPanel = model.IndexOnPanel;
        DoNotReportEvents = model.DoNotReportEvents;
        IsInverted = model.IsInverted;
        IsSupervised = model.IsSupervised;
    }
}

/// <summary>
/// Holiday time zone, stored as a single schedule rather than one per weekday.
/// </summary>
public class HolidayInputTimeZoneExportModel
    : IExportableObject<HolidayInputGroupTimeZone, HolidayInputTimeZoneExportModel>,
    IImportableObject<HolidayInputGroupTimeZone, HolidayInputTimeZoneExportModel>,
    ISupportDefaultValues
{
    [YamlMember("$i")]
    public int Id { get; set; }
    [YamlMember("nm")]
    public string Name { get; set; }
    [YamlMember("desc")]
    [DefaultValue(null)]
    public string Description { get; set; }
    /// <summary>
    /// Each key is the span's start in minutes from midnight, written as a decimal string; its
    /// value is the mode from that minute. For example, a span starting at 08:30 is stored under
    /// "510". End times are not written; on import, TimeZoneImportHelpers.AddTimeSpans supplies the
    /// end passed to the span factory.
    /// </summary>
    [YamlMember("sch")]
    public Dictionary<string, InputTimeZoneMode> Schedule { get; set; } = new();

    /// <summary>
    /// Runs DefaultsModelManager.SetToDefaults at construction, before the serializer or
    /// PopulateFromModel sets any member, so whatever is never assigned keeps what SetToDefaults
    /// put there.
    /// </summary>
    public HolidayInputTimeZoneExportModel()
    {
        SetDefaults();
    }

    public HolidayInputTimeZoneExportModel PopulateFromModel(
        ContainerExportModel container,
        HolidayInputGroupTimeZone model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        // Sorting by start keeps the schedule in time order. Dictionary.Add throws
        // ArgumentException if two spans share a start minute.
        foreach (var t in model.TimeSpans.OrderBy(a => a.StartMinFromMidnight))
        {
            Schedule.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
        }

        return this;
    }

    public IImportableAssignmentResult<HolidayInputGroupTimeZone, HolidayInputTimeZoneExportModel>
        PopulateFromExportModel(Customer customer, IImportContainer container, HolidayInputGroupTimeZone model)
    {
        var result = new ImportableAssignmentResult<HolidayInputGroupTimeZone, HolidayInputTimeZoneExportModel>(model);
        model.Name = Name;
        model.Description = Description;
        // Existing spans are cleared before the imported ones are added, so a replaced record does
        // not keep its old spans alongside the new ones.
        TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Schedule,
            (start, end, tzType) =>
            {
                return new HolidayInputGroupTimeSpan(start, end, tzType);
            });
        return result;
    }

    public ReplacementResult<HolidayInputGroupTimeZone> HasConflict(
        IQueryable<HolidayInputGroupTimeZone> models,
        HolidayInputGroupTimeZone model)
    {
        // Looks for a record with the incoming model's partition and name and reports Replace as
        // the action. The Include loads TimeSpans on any match, so ClearTimeSpans can remove them.
        // model.Partition must be set, or this line throws NullReferenceException.
        return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(
            models.Include(e => e.TimeSpans), model.Partition.Id, model.Name,
            ErrorActionTaken.Replace);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}


/// <summary>
/// Weekly input time zone: each day's spans go into that day's dictionary, keyed the same way as
/// the holiday schedule.
/// </summary>
public class InputTimeZoneExportModel :
    IExportableObject<InputTimeZone, InputTimeZoneExportModel>,
    IImportableObject<InputTimeZone, InputTimeZoneExportModel>,
    ISupportDefaultValues
{
    [YamlMember("$i")]
    public int Id { get; set; }
    [YamlMember("nm")]
    public string Name { get; set; }
    [YamlMember("desc")]
    [DefaultValue(null)]
    public string Description { get; set; }
    [YamlMember("sun")]
    public Dictionary<string, InputTimeZoneMode> Sunday { get; set; } = new();
    [YamlMember("mon")]
    public Dictionary<string, InputTimeZoneMode> Monday { get; set; } = new();
    [YamlMember("tue")]
    public Dictionary<string, InputTimeZoneMode> Tuesday { get; set; } = new();
    [YamlMember("wed")]
    public Dictionary<string, InputTimeZoneMode> Wednesday { get; set; } = new();
    [YamlMember("thu")]
    public Dictionary<string, InputTimeZoneMode> Thursday { get; set; } = new();
    [YamlMember("fri")]
    public Dictionary<string, InputTimeZoneMode> Friday { get; set; } = new();
    [YamlMember("sat")]
    public Dictionary<string, InputTimeZoneMode> Saturday { get; set; } = new();

    public InputTimeZoneExportModel()
    {
        SetDefaults();
    }

    public InputTimeZoneExportModel PopulateFromModel(
        ContainerExportModel container,
        InputTimeZone model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        // Spans are sorted by day, then by start, and the switch sends each one to its day's
        // dictionary. The seven cases cover every DayOfWeek value. Two spans on the same day with
        // the same start minute make Add throw.
        foreach (var t in model.TimeSpans.OrderBy(a => a.DayOfWeek).ThenBy(a => a.StartMinFromMidnight))
        {
            switch (t.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    Sunday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Monday:
                    Monday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Tuesday:
                    Tuesday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Wednesday:
                    Wednesday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Thursday:
                    Thursday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Friday:
                    Friday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
                case DayOfWeek.Saturday:
                    Saturday.Add(t.StartMinFromMidnight.ToString(), t.TimeSpanState);
                    break;
            }
        }

        return this;
    }

    public IImportableAssignmentResult<InputTimeZone, InputTimeZoneExportModel>
        PopulateFromExportModel(Customer customer, IImportContainer container, InputTimeZone model)
    {
        var result = new ImportableAssignmentResult<InputTimeZone, InputTimeZoneExportModel>(model);
        model.Name = Name;
        model.Description = Description;
        // After clearing, each day is rebuilt from its own dictionary, and each factory stamps its
        // DayOfWeek on the span. The day is therefore known only from which dictionary an entry
        // sits in, not from the entry itself.
        TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Sunday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Sunday, start, end, tzType);
            });

        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Monday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Monday, start, end, tzType);
            });
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Tuesday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Tuesday, start, end, tzType);
            });
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Wednesday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Wednesday, start, end, tzType);
            });
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Thursday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Thursday, start, end, tzType);
            });
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Friday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Friday, start, end, tzType);
            });
        TimeZoneImportHelpers.AddTimeSpans(
            model.TimeSpans, Saturday, (start, end, tzType) =>
            {
                return new InputTimeSpan(DayOfWeek.Saturday, start, end, tzType);
            });
        return result;
    }

    public ReplacementResult<InputTimeZone> HasConflict(
        IQueryable<InputTimeZone> models,
        InputTimeZone model)
    {
        // Same partition and name lookup as the holiday time zone. The spans are loaded here so a
        // replaced record's spans can be cleared during import.
        return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(
            models.Include(e => e.TimeSpans), model.Partition.Id, model.Name,
            ErrorActionTaken.Replace);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}


/// <summary>
/// Carries only the holiday group's identity, name and description; nothing else about the group is
/// exported or imported here.
/// </summary>
public class HolidayIOGroupExportModel
    : IExportableObject<HolidayIOGroup, HolidayIOGroupExportModel>,
    IImportableObject<HolidayIOGroup, HolidayIOGroupExportModel>,
    ISupportDefaultValues
{
    [YamlMember("$i")]
    public int Id { get; set; }
    [YamlMember("nm")]
    public string Name { get; set; }
    [YamlMember("desc")]
    [DefaultValue(null)]
    public string Description { get; set; }

    public HolidayIOGroupExportModel()
    {
        SetDefaults();
    }

    public HolidayIOGroupExportModel PopulateFromModel(
        ContainerExportModel container,
        HolidayIOGroup model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        return this;
    }

    public IImportableAssignmentResult<HolidayIOGroup, HolidayIOGroupExportModel>
        PopulateFromExportModel(Customer customer, IImportContainer container, HolidayIOGroup model)
    {
        var result = new ImportableAssignmentResult<HolidayIOGroup, HolidayIOGroupExportModel>(model);
        model.Name = Name;
        model.Description = Description;
        return result;
    }

    public ReplacementResult<HolidayIOGroup> HasConflict(
        IQueryable<HolidayIOGroup> models,
        HolidayIOGroup model)
    {
        // Unlike the time zone models, no Include is needed, because import touches no child
        // collection.
        return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(
            models, model.Partition.Id, model.Name,
            ErrorActionTaken.Replace);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

/// <summary>
/// Exports from IOInputConfiguration but imports onto any PanelInputConfiguration; the IO-specific
/// fields are applied only when the target really is an IOInputConfiguration.
/// </summary>
public class IOInputExportModel : InputExportModelBase,
    IExportableObject<IOInputConfiguration, IOInputExportModel>,
    IImportableObject<PanelInputConfiguration, IOInputExportModel>,
    ISupportDefaultValues
{
    [YamlMember("targets")]
    [DefaultValue(null)]
    public string TargetedOutputs { get; set; }
    [YamlMember("uPulse")]
    public bool? UnconditionalPulse { get; set; }
    [YamlMember("exec")]
    [DefaultValue(InputActionCode.Do_Nothing)]
    public InputActionCode Action { get; set; }
    [YamlMember("use")]
    [DefaultValue(IOInputUsage.Disable)]
    public IOInputUsage Usage
    {
        // The getter casts the stored integer back to the enum. The setter narrows to byte, so
        // only underlying values from 0 to 255 survive the round trip.
        get => (IOInputUsage)InputUsageVal;
        set => InputUsageVal = (byte)value;
    }

    /// <summary>
    /// On export this holds the time zone export model already present in the container, found by
    /// Id. On import only its Id is read.
    /// </summary>
    [YamlMember("tz")]
    public InputTimeZoneExportModel TimeZone { get; set; }
    [YamlMember("hg")]
    public HolidayIOGroupExportModel HolidayGroup { get; set; }

    public IOInputExportModel()
    {
        SetDefaults();
    }
    
    public IOInputExportModel PopulateFromModel(
        ContainerExportModel container,
        IOInputConfiguration model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        HandleCommonProperties(container, model);
        TargetedOutputs = model.TargetedOutputs;
        UnconditionalPulse = model.UnconditionalPulse;
        Action = model.InputActionCode;
        Usage = model.InputUsage;

        // Searches the InputTimeZones of every exported partition for the entry whose Id equals
        // model.TimeZoneId. The result is null if time zones were not exported into the container
        // first, or if no Id matches, for example when TimeZoneId is unset.
        TimeZone = container.Partitions
            .SelectMany(p => p.InputTimeZones, (p, o) => new { p, o })
            .Where(a => a.o.Id == model.TimeZoneId)
            .Select(a => a.o)
            .FirstOrDefault();
        
        // Same lookup as for the time zone, but over each partition's IOGroups, matched on
        // model.HolidayGroupId.
        HolidayGroup = container.Partitions
            .SelectMany(p => p.IOGroups, (p, io) => new { p, io })
            .Where(a => a.io.Id == model.HolidayGroupId)
            .Select(a => a.io)
            .FirstOrDefault();
        return this;
    }

    public IImportableAssignmentResult<PanelInputConfiguration, IOInputExportModel>
        PopulateFromExportModel(Customer customer, IImportContainer container, PanelInputConfiguration model)
    {
        var result = new ImportableAssignmentResult<PanelInputConfiguration, IOInputExportModel>(model);
        HandleCommonImportProperties(customer.Id, container, model);

        // For any other PanelInputConfiguration subtype, only the common properties above are
        // applied.
        if (model is IOInputConfiguration ioModel)
        {
            ioModel.TargetedOutputs = TargetedOutputs;
            ioModel.UnconditionalPulse = UnconditionalPulse;
            ioModel.InputActionCode = Action;
            ioModel.InputUsage = Usage;

            // The exported Id is the source system's, so it is mapped through the container's
            // references to the record created during this import. If no reference exists,
            // TimeZoneId keeps whatever value the target already had.
            if (TimeZone != null)
            {
                var iTz = container.References.FindReferenceByOriginalId<InputTimeZone>(TimeZone.Id);
                if (iTz != null)
                    ioModel.TimeZoneId = iTz.Id;
            }

            // Resolved the same way as the time zone. The holiday group keeps its current
            // HolidayGroupId when its reference has not been recorded.
            if (HolidayGroup != null)
            {
                var iGrp = container.References.FindReferenceByOriginalId<HolidayIOGroup>(HolidayGroup.Id);
                if(iGrp != null)
                    ioModel.HolidayGroupId = iGrp.Id;
            }
        }

        return result;
    }

    public ReplacementResult<PanelInputConfiguration> HasConflict(
        IQueryable<PanelInputConfiguration> models,
        PanelInputConfiguration model)
    {
        // Conflicts are keyed on the parent panel and the index on that panel, not on name, so any
        // existing input at that position is the one replaced. model.ParentPanel must be loaded,
        // or this throws NullReferenceException.
        var replacementResult =
            InputReplacementHelpers.ByCustomFilter(
                models, ErrorActionTaken.Replace,
                a => a.ParentPanelId == model.ParentPanel.Id && a.IndexOnPanel == model.IndexOnPanel);
        // Only this model sets ShouldRerunAssignment on the helper's result; the time zone and
        // holiday group models return that result unchanged. What the flag does is up to the
        // importer that reads it.
        replacementResult.ShouldRerunAssignment = true;
        return replacementResult;
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}
