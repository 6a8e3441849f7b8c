/*
 * Converts a weekly door time zone between its entity and a YAML form. In the entity, each time
 * span carries a day of week, a start minute and a mode; the YAML form has one dictionary per
 * weekday, keyed by the start minute as a string. Export sorts the spans by day and then start,
 * and files each one into its day's dictionary. Import clears the entity's existing spans, then
 * rebuilds them day by day through TimeZoneImportHelpers.AddTimeSpans, handing it one day's
 * entries and a factory for that day. HasConflict matches stored zones by partition and name, with
 * Replace as the action.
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
    public class DoorTimeZoneExportModel : IExportableObject<DoorTimeZone, DoorTimeZoneExportModel>,
        IImportableObject<DoorTimeZone, DoorTimeZoneExportModel>, ISupportDefaultValues
    {
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        /// <summary>
        /// Each weekday maps a start time in minutes from midnight, written as a decimal string, to
        /// the mode that begins there. For example, "480" means the mode starts at 8:00 (8 × 60 =
        /// 480). No end time is stored, yet the factory used on import receives both a start and an
        /// end.
        /// </summary>
        [YamlMember("sun")]
        public Dictionary<string, DoorTimeZoneMode> Sunday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("mon")]
        public Dictionary<string, DoorTimeZoneMode> Monday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("tue")]
        public Dictionary<string, DoorTimeZoneMode> Tuesday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("wed")]
        public Dictionary<string, DoorTimeZoneMode> Wednesday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("thu")]
        public Dictionary<string, DoorTimeZoneMode> Thursday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("fri")]
        public Dictionary<string, DoorTimeZoneMode> Friday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        [YamlMember("sat")]
        public Dictionary<string, DoorTimeZoneMode> Saturday { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        public DoorTimeZoneExportModel()
        {
            SetDefaults();
        }

        public DoorTimeZoneExportModel PopulateFromModel(ContainerExportModel container, DoorTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;

            // Ordering by day and then by start minute adds each day's entries in ascending time.
            // Dictionary.Add throws an ArgumentException if two spans share both a day and a start
            // minute.
            foreach (DoorTimeSpan timeSpan in model.TimeSpans.OrderBy(a => a.DayOfWeek).ThenBy(a => a.StartMinFromMidnight))
                switch (timeSpan.DayOfWeek)
                {
                    case DayOfWeek.Sunday: Sunday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Monday: Monday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Tuesday: Tuesday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Wednesday: Wednesday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Thursday: Thursday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Friday: Friday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                    case DayOfWeek.Saturday: Saturday.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState); break;
                }

            return this;
        }

        public IImportableAssignmentResult<DoorTimeZone, DoorTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, DoorTimeZone model)
        {
            ImportableAssignmentResult<DoorTimeZone, DoorTimeZoneExportModel> result = new ImportableAssignmentResult<DoorTimeZone, DoorTimeZoneExportModel>(model);

            model.Name = Name;
            model.Description = Description;

            // Clearing has to come before the seven AddTimeSpans calls so that the entity ends up
            // holding only the imported week. A replaced zone would otherwise keep its old spans,
            // and clearing afterwards would wipe out the new ones.
            TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
            // Each call passes one day's dictionary together with a factory that stamps that fixed
            // DayOfWeek onto every span it builds; the other six calls follow the same pattern.
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Sunday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Sunday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Monday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Monday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Tuesday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Tuesday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Wednesday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Wednesday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Thursday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Thursday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Friday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Friday, start, end, tzType));
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Saturday, (start, end, tzType) => new DoorTimeSpan(DayOfWeek.Saturday, start, end, tzType));

            return result;
        }

        public ReplacementResult<DoorTimeZone> HasConflict(IQueryable<DoorTimeZone> models, DoorTimeZone model)
        {
            // TimeSpans are included so that a matched zone comes back with its spans loaded,
            // ready for ClearTimeSpans when it is replaced. model.Partition must be set, because
            // reading .Id on a null partition throws.
            return models.Include(e => e.TimeSpans).ByPartitionAndNameIgnoreDeleted(model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
