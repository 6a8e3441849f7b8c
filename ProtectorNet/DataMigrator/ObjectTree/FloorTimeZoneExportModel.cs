/*
 * Converts a weekly floor time zone between its database entity and a YAML export model. Export
 * sorts the entity's time spans by day and then by start minute, and files each span into that
 * day's dictionary. In each dictionary the key is the start minute written as a string and the
 * value is the span's mode. Import copies name and description, clears the entity's existing
 * spans, then rebuilds them one day at a time through TimeZoneImportHelpers. Each day uses a
 * factory that fixes that day of the week. HasConflict finds an existing zone with the same
 * partition and name, loads its spans, and returns it with a replace action.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class FloorTimeZoneExportModel : IExportableObject<FloorTimeZone, FloorTimeZoneExportModel>,
                                      IImportableObject<FloorTimeZone, FloorTimeZoneExportModel>,
                                      ISupportDefaultValues
{
    /// <summary>
    /// Runs SetDefaults so the instance starts from DefaultsModelManager's values before export or
    /// import fills it in.
    /// </summary>
    public FloorTimeZoneExportModel() { SetDefaults(); }

    #region Exportable Properties

    /// <summary>
    /// Holds the entity's id from the source database, serialized under "$i".
    /// </summary>
    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }

    [YamlMember("desc")]
    [DefaultValue(null)]
    public string? Description { get; set; }

    /// <summary>
    /// Maps a span's start, in minutes from midnight, to its mode. For example, a span starting at
    /// 08:00 has the key "480". Only the start is stored; no end value is kept for a span.
    /// </summary>
    [YamlMember("sun")]
    public Dictionary<string, FloorTimeZoneMode> Sunday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("mon")]
    public Dictionary<string, FloorTimeZoneMode> Monday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("tue")]
    public Dictionary<string, FloorTimeZoneMode> Tuesday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("wed")]
    public Dictionary<string, FloorTimeZoneMode> Wednesday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("thu")]
    public Dictionary<string, FloorTimeZoneMode> Thursday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("fri")]
    public Dictionary<string, FloorTimeZoneMode> Friday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    [YamlMember("sat")]
    public Dictionary<string, FloorTimeZoneMode> Saturday { get; set; } =
        new Dictionary<string, FloorTimeZoneMode>();

    #endregion Exportable Properties

    #region Export Object

    public FloorTimeZoneExportModel PopulateFromModel(ContainerExportModel container,
                                                      FloorTimeZone model,
                                                      ILogger<DataExportUtility> _log,
                                                      IServiceProvider serviceProvider)
    {
        // Only these scalars are copied directly. The schedule is rebuilt into the seven day
        // dictionaries below.
        this.Id = model.Id;
        this.Name = model.Name;
        this.Description = model.Description;

        // Sorting by day and then by start minute means entries go into each dictionary in
        // ascending start order. Dictionary.Add throws ArgumentException if two spans on the same
        // day share a start minute.
        foreach (FloorTimeSpan? ts in model.TimeSpans
                                           .OrderBy(a => a.DayOfWeek)
                                           .ThenBy(a => a.StartMinFromMidnight))
            switch (ts.DayOfWeek)
            {
                // For example, a Sunday span starting at 1,020 minutes (17:00) adds the key "1020"
                // with its TimeSpanState to Sunday.
                case DayOfWeek.Sunday:
                    Sunday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
                case DayOfWeek.Monday:
                    Monday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
                case DayOfWeek.Tuesday:
                    Tuesday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
                case DayOfWeek.Wednesday:
                    Wednesday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
                case DayOfWeek.Thursday:
                    Thursday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
                case DayOfWeek.Friday:
                    Friday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;

                // A DayOfWeek value outside Sunday through Saturday matches no case and is
                // silently dropped.
                case DayOfWeek.Saturday:
                    Saturday.Add(ts.StartMinFromMidnight.ToString(), ts.TimeSpanState);

                    break;
            }

        // Returns the same instance, now holding the sorted per-day schedule.
        return this;
    }

    #endregion Export Object

    #region Import Logic

    public IImportableAssignmentResult<FloorTimeZone, FloorTimeZoneExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        FloorTimeZone model)
    {
        // No references are resolved in this method, so nothing here adds errors to the result.
        ImportableAssignmentResult<FloorTimeZone, FloorTimeZoneExportModel> res = new(model);
        model.Name = Name;
        model.Description = Description;

        // Clearing first keeps the entity's earlier spans from staying alongside the imported
        // ones. This matters when HasConflict has matched an existing zone for replacement.
        TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);

        // The helper supplies start, end and type to the factory. The lambda fixes
        // DayOfWeek.Sunday, so every span built from the Sunday dictionary belongs to Sunday.
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Sunday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Sunday,
                                            start,
                                            end,
                                            tzType));

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Monday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Monday,
                                            start,
                                            end,
                                            tzType));

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Tuesday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Tuesday,
                                            start,
                                            end,
                                            tzType));

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Wednesday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Wednesday,
                                            start,
                                            end,
                                            tzType));

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Thursday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Thursday,
                                            start,
                                            end,
                                            tzType));

        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Friday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Friday,
                                            start,
                                            end,
                                            tzType));

        // The days are processed Sunday through Saturday, matching DayOfWeek order. Each call
        // appends to the same model.TimeSpans collection.
        TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans,
                                           Saturday,
                                           (start, end, tzType) => new FloorTimeSpan(DayOfWeek.Saturday,
                                            start,
                                            end,
                                            tzType));

        // The returned result wraps the updated entity, whose spans now reflect only the imported
        // dictionaries.
        return res;
    }

    /// <summary>
    /// The Include loads each candidate's TimeSpans along with the zone. The match uses
    /// model.Partition.Id, so model.Partition must already be set when this is called.
    /// </summary>
    public ReplacementResult<FloorTimeZone> HasConflict(IQueryable<FloorTimeZone> models,
                                                        FloorTimeZone model)
        => models.Include(e => e.TimeSpans)
                 .ByPartitionAndNameIgnoreDeleted<FloorTimeZone>(model.Partition.Id,
                                                                 model.Name,
                                                                 ErrorActionTaken.Replace);

    /// <summary>
    /// Delegates default assignment for this instance to DefaultsModelManager.
    /// </summary>
    public void SetDefaults() { DefaultsModelManager.SetToDefaults(this); }

    #endregion Import Logic
}
