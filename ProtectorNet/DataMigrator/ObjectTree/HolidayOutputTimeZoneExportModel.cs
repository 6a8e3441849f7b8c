/*
 * Converts a holiday output group time zone between its database entity and a YAML form, in both
 * directions. PopulateFromModel copies the id, name and description, then writes each time span
 * into Schedule, keyed by its start minute written as a string. PopulateFromExportModel writes the
 * name and description back to the entity, clears the entity's existing spans through
 * TimeZoneImportHelpers, and rebuilds them from Schedule. HasConflict looks for an existing entity
 * with the same partition and name, with its spans loaded, and marks it for replacement.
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
    public class HolidayOutputTimeZoneExportModel :
        IExportableObject<Db.HolidayOutputGroupTimeZone, HolidayOutputTimeZoneExportModel>,
        IImportableObject<Db.HolidayOutputGroupTimeZone, HolidayOutputTimeZoneExportModel>,
        ISupportDefaultValues
    {
        public HolidayOutputTimeZoneExportModel()
        {
            // Defaults are applied in the constructor, so any property the YAML does not set keeps
            // its declared DefaultValue.
            SetDefaults();
        }

        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue((string)null)]
        public string Description { get; set; }

        [YamlMember("sch")]
        public Dictionary<string, OutputTimeZoneMode> Schedule { get; set; } = new ();

        public HolidayOutputTimeZoneExportModel PopulateFromModel(ContainerExportModel container, HolidayOutputGroupTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;

            // Sorting by start keeps the written map in time order. Dictionary.Add throws
            // ArgumentException if two spans share the same start minute.
            foreach (var timespan in model.TimeSpans.OrderBy(a => a.StartMinFromMidnight))
                Schedule.Add(timespan.StartMinFromMidnight.ToString(), timespan.TimeSpanState);

            return this;
        }

        public IImportableAssignmentResult<Db.HolidayOutputGroupTimeZone, HolidayOutputTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Db.HolidayOutputGroupTimeZone model)
        {
            var importResult = new ImportableAssignmentResult<HolidayOutputGroupTimeZone, HolidayOutputTimeZoneExportModel>(model);

            model.Name = Name;
            model.Description = Description;

            // The old spans are cleared before any are added, so importing replaces the schedule
            // rather than appending to it.
            TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);

            TimeZoneImportHelpers.AddTimeSpans(
                model.TimeSpans,
                Schedule, 
                (start, end, tzType) =>
                {
                    // Holiday spans carry no day of week; the factory builds each one from start,
                    // end and mode only.
                    return new HolidayOutputGroupTimeSpan(start, end, tzType);
                });

            return importResult;
        }

        /// <summary>
        /// The TimeSpans include makes a matched entity arrive with its spans loaded, so the later
        /// clear-and-rebuild on import can act on them.
        /// </summary>
        public ReplacementResult<HolidayOutputGroupTimeZone> HasConflict(IQueryable<HolidayOutputGroupTimeZone> models, HolidayOutputGroupTimeZone model)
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
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
