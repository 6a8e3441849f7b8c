/*
 * Converts a HolidayUserGroupTimeZone and its time spans to and from a YAML model. Its Schedule
 * maps each span's start, in minutes from midnight, to that span's UserTimeZoneMode. Export copies
 * the scalar fields and fills Schedule in ascending start order. Import writes Name and
 * Description, clears DeletedOn, then rebuilds the entity's TimeSpans from Schedule through
 * TimeZoneImportHelpers. HasConflict matches on partition and CustomerIdentifier and loads the
 * match's TimeSpans with it.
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
/// Exports Holiday User Time Zone.
/// </summary>
public class HolidayUserTimeZoneExportModel : IExportableObject<HolidayUserGroupTimeZone, HolidayUserTimeZoneExportModel>, IImportableObject<HolidayUserGroupTimeZone, HolidayUserTimeZoneExportModel>, ISupportDefaultValues
{
    /// <summary>
    /// Keys are start minutes written as text; for example, a span starting at 08:00 is stored
    /// under "480".
    /// </summary>
    [YamlMemberAttribute("sch")]
    public Dictionary<string, UserTimeZoneMode> Schedule { get; set; } = new Dictionary<string, UserTimeZoneMode>();

    public HolidayUserTimeZoneExportModel()
    {
        this.SetDefaults();
    }

    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }

    [YamlMember("desc")]
    [DefaultValue(null)]
    public string? Description { get; set; }

    [YamlMember("pos")]
    public int Position { get; set; }

    public HolidayUserTimeZoneExportModel PopulateFromModel(ContainerExportModel container, HolidayUserGroupTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        Position = model.CustomerIdentifier;

        // Sorting by start adds the entries in ascending time order. Dictionary.Add throws
        // ArgumentException if two spans share a start minute, and it appends to any entries
        // already in Schedule.
        foreach (var timeZoneTimeSpan in model.TimeSpans.OrderBy(a => a.StartMinFromMidnight))
        {
            Schedule.Add(timeZoneTimeSpan.StartMinFromMidnight.ToString(), timeZoneTimeSpan.TimeSpanState);
        }

        return this;
    }

    public IImportableAssignmentResult<HolidayUserGroupTimeZone, HolidayUserTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayUserGroupTimeZone model)
    {
        var result = new ImportableAssignmentResult<HolidayUserGroupTimeZone, HolidayUserTimeZoneExportModel>(model);

        model.Name = Name;
        model.Description = Description;
        // Clearing DeletedOn leaves the target not marked deleted, even if the matched row had
        // been.
        model.DeletedOn = null;

        // Clearing goes through the container and runs before AddTimeSpans. AddTimeSpans then
        // builds HolidayUserGroupTimeSpan objects from the start, end and mode that the helper
        // passes to the factory.
        TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Schedule, (start, end, tzType) => new HolidayUserGroupTimeSpan(start, end, tzType));

        return result;
    }

    public ReplacementResult<HolidayUserGroupTimeZone> HasConflict(IQueryable<HolidayUserGroupTimeZone> models, HolidayUserGroupTimeZone model)
    {
        // Include makes EF Core load each match's TimeSpans in the same query, so the matched
        // entity arrives with its collection filled. model.Partition must be non-null.
        return InputReplacementHelpers.ByPartition(models.Include(a => a.TimeSpans), model.Partition.Id, ErrorActionTaken.Replace, a => a.CustomerIdentifier == model.CustomerIdentifier);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}
