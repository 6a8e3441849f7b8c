/*
 * Converts a weekly output time zone between its database entity and a YAML form that holds one
 * map per day of the week. On export, the entity's spans are sorted by day and then by start. Each
 * span goes into its day's map, keyed by its start minute as text, with its mode as the value. On
 * import, the name and description are copied back, and the entity's spans are cleared through
 * TimeZoneImportHelpers. AddTimeSpans is then called once per day in order from Sunday to
 * Saturday, with a factory that stamps each new span with that day. HasConflict matches an
 * existing time zone by partition and name, loads its spans, and marks it for replacement. The
 * constructor applies the declared defaults before deserialization.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Output Time Zone native to the ODM is:
    /// 
    /// OutputTimeZones
    ///     Id
    ///     Name
    ///     Description                                                                     [New Prop]
    ///     
    /// OutputTimeZoneItems
    ///     Id
    ///     OutputTimeZoneId
    ///     DayOfWeek
    ///     StartMinFromMidnight
    ///     EndMinFromMidnight
    ///     OutputTimeZoneType
    /// </summary>
    public class OutputTimeZoneExportModel : 
        IExportableObject<Db.OutputTimeZone, OutputTimeZoneExportModel>,
        IImportableObject<Db.OutputTimeZone, OutputTimeZoneExportModel>,
        ISupportDefaultValues
    {
        public OutputTimeZoneExportModel()
        {
            // Defaults are set here, so a property the YAML leaves out keeps its declared value.
            SetDefaults();
        }

        [YamlMember("$i")]
        public int Id { get; set; }

        /// <summary>
        /// The name is stored under "fn", while the holiday time zone model uses "nm". A file
        /// written with one key is not read as a name by the other model.
        /// </summary>
        [YamlMember("fn")]
        public string Name { get; set; }

        [DefaultValue((string)null)]
        [YamlMember("desc")]
        public string Description { get; set; }

        /// <summary>
        /// Each day's map pairs a start minute after midnight, as text, with the mode starting
        /// then. For example, a Monday span starting at 22:00 becomes mon: "1320". An empty map
        /// means the day has no spans.
        /// </summary>
        [YamlMember("sun")]
        public Dictionary<string, OutputTimeZoneMode> Sunday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("mon")]
        public Dictionary<string, OutputTimeZoneMode> Monday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("tue")]
        public Dictionary<string, OutputTimeZoneMode> Tuesday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("wed")]
        public Dictionary<string, OutputTimeZoneMode> Wednesday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("thu")]
        public Dictionary<string, OutputTimeZoneMode> Thursday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("fri")]
        public Dictionary<string, OutputTimeZoneMode> Friday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();
        [YamlMember("sat")]
        public Dictionary<string, OutputTimeZoneMode> Saturday { get; set; } = new Dictionary<string, OutputTimeZoneMode>();

        public OutputTimeZoneExportModel PopulateFromModel(ContainerExportModel container, OutputTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;

            // DayOfWeek numbers Sunday as 0 and Saturday as 6, so the spans come out from Sunday
            // to Saturday, earliest start first within each day.
            var ordered = model.TimeSpans.OrderBy(a => a.DayOfWeek)
                .ThenBy(a => a.StartMinFromMidnight);

            foreach (var timespan in ordered)
            {
                // The seven cases cover every named DayOfWeek value. A span whose day falls
                // outside them matches no case and is not exported.
                switch (timespan.DayOfWeek)
                {
                    // Add throws ArgumentException if two spans on the same day share a start
                    // minute. Equal starts on different days go to different maps and do not
                    // clash.
                    case DayOfWeek.Sunday: Sunday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Monday: Monday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Tuesday: Tuesday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Wednesday: Wednesday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Thursday: Thursday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Friday: Friday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                    case DayOfWeek.Saturday: Saturday.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState); break;
                }
            }

            return this;
        }

        public IImportableAssignmentResult<Db.OutputTimeZone, OutputTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Db.OutputTimeZone model)
        {
            var importResult = new ImportableAssignmentResult<Db.OutputTimeZone, OutputTimeZoneExportModel>(model);

            // Only the name and description are copied. The entity keeps its own id and partition.
            model.Name = Name;
            model.Description = Description;

            // The old spans are cleared first, so the entity ends up holding exactly the spans
            // listed in the seven maps.
            TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);

            // Each call passes one day's map, so AddTimeSpans only ever sees the spans for a
            // single day. The lambda supplies which day that is.
            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans, 
                Sunday, 
                (start, end, tzType) =>
                {
                    // The factory gets start, end and mode from AddTimeSpans and adds the fixed
                    // day to build the entity span.
                    return new Db.OutputTimeSpan(DayOfWeek.Sunday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Monday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Monday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Tuesday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Tuesday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Wednesday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Wednesday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Thursday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Thursday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Friday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Friday, start, end, tzType);
                });

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Saturday,
                (start, end, tzType) =>
                {
                    return new Db.OutputTimeSpan(DayOfWeek.Saturday, start, end, tzType);
                });

            return importResult;
        }

        /// <summary>
        /// Including TimeSpans means a matched time zone comes with its spans loaded, ready for the
        /// clear-and-rebuild in PopulateFromExportModel.
        /// </summary>
        public ReplacementResult<Db.OutputTimeZone> HasConflict(IQueryable<Db.OutputTimeZone> models, Db.OutputTimeZone model)
        {
            // Actually uses: Partition and Name

            return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(
                models.Include(e => e.TimeSpans),
                model.Partition.Id, 
                model.Name,
                ErrorActionTaken.Replace);
        }

        public void SetDefaults()
        {
            // Sets every property that has a DefaultValue attribute to that value.
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
