/*
 * Converts a UserTimeZone and its weekly time spans to and from a YAML model with one dictionary
 * per weekday. Each dictionary maps a span's start, in minutes from midnight, to its
 * UserTimeZoneMode. Export copies the scalar fields, sorts the spans by day and then by start, and
 * routes each span into its day's dictionary. Import writes the scalar fields back, clears
 * DeletedOn and the existing spans, then adds spans day by day with each span's DayOfWeek set.
 * HasConflict picks the entity to replace by partition and CustomerIdentifier.
 */
namespace ProtectorNet.DataMigrator.ObjectTree;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;

/// <summary>
/// Exports User Time Zone.
/// </summary>
public class UserTimeZoneExportModel : IExportableObject<UserTimeZone, UserTimeZoneExportModel>, IImportableObject<UserTimeZone, UserTimeZoneExportModel>, ISupportDefaultValues
{
    /// <summary>
    /// Each weekday dictionary is created by its initializer, which runs before the constructor
    /// body, so SetDefaults and the export loop find an instance. Keys are start minutes as text;
    /// for example, 13:30 is stored as "810".
    /// </summary>
    [YamlMember("sun")]
    public Dictionary<string, UserTimeZoneMode> Sunday {get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("mon")]
    public Dictionary<string, UserTimeZoneMode> Monday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("tue")]
    public Dictionary<string, UserTimeZoneMode> Tuesday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("wed")]
    public Dictionary<string, UserTimeZoneMode> Wednesday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("thu")]
    public Dictionary<string, UserTimeZoneMode> Thursday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("fri")]
    public Dictionary<string, UserTimeZoneMode> Friday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    [YamlMember("sat")]
    public Dictionary<string, UserTimeZoneMode> Saturday { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    public UserTimeZoneExportModel()
    {
        this.SetDefaults();
    }

    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }

    [DefaultValue(null)]
    [YamlMember("desc")]
    public string? Description { get; set; }

    [YamlMember("pos")]
    public int Position { get; set; }

    public UserTimeZoneExportModel PopulateFromModel(ContainerExportModel container, UserTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        // Id is exported under "$i" but is not copied back on import.
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        Position = model.CustomerIdentifier;

        // DayOfWeek runs from Sunday (0) to Saturday (6). The spans therefore come out grouped
        // Sunday first, in ascending start time within each day, and entries are added in that
        // order.
        foreach (var timeZoneTimeSpan in model.TimeSpans.OrderBy(a => a.DayOfWeek).ThenBy(a => a.StartMinFromMidnight))
        {
            // The seven cases cover every DayOfWeek value. A start minute must be unique within
            // its day, because Dictionary.Add throws on a duplicate key. For example, a Monday
            // span starting at 08:00 goes into Monday["480"].
            switch (timeZoneTimeSpan.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    Sunday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Monday:
                    Monday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Tuesday:
                    Tuesday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Wednesday:
                    Wednesday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Thursday:
                    Thursday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Friday:
                    Friday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;

                case DayOfWeek.Saturday:
                    Saturday.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
                    break;
            }
        }

        return this;
    }

    public IImportableAssignmentResult<UserTimeZone, UserTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, UserTimeZone model)
    {
        var result = new ImportableAssignmentResult<UserTimeZone, UserTimeZoneExportModel>(model);

        model.Name = Name;
        model.Description = Description;
        // Position is written back into CustomerIdentifier, where export read it from.
        model.CustomerIdentifier = Position;
        // Clearing DeletedOn leaves the target not marked deleted, even if the matched row had
        // been.
        model.DeletedOn = null;

        // Clearing runs once, through the container, before all seven AddTimeSpans calls. Each
        // factory lambda fixes the day, because the dictionaries carry only the start and the
        // mode.
        TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Sunday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Sunday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Monday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Monday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Tuesday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Tuesday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Wednesday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Wednesday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Thursday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Thursday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Friday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Friday, start, end, tzType));
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Saturday, (start, end, tzType) => new UserTimeSpan(DayOfWeek.Saturday, start, end, tzType));

        return result;
    }

    public ReplacementResult<UserTimeZone> HasConflict(IQueryable<UserTimeZone> models, UserTimeZone model)
    {
        // Include loads the match's TimeSpans with it. model.Partition must be non-null, and a
        // match on the same partition and CustomerIdentifier is reported with
        // ErrorActionTaken.Replace.
        return InputReplacementHelpers.ByPartition(models.Include(e => e.TimeSpans), model.Partition.Id, ErrorActionTaken.Replace, a => a.CustomerIdentifier == model.CustomerIdentifier);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}
