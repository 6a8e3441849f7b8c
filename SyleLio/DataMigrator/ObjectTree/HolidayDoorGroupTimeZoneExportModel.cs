/*
 * Converts a holiday door group time zone between its entity and a YAML form. Unlike the weekly
 * door time zone, it has a single schedule with no weekday. That schedule is a dictionary keyed by
 * the start minute as a string, mapped to the mode that begins there. Export adds the spans in
 * ascending start order. Import clears the existing spans and rebuilds them through
 * TimeZoneImportHelpers.AddTimeSpans. HasConflict matches by partition and name, with Replace as
 * the action.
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
    public class HolidayDoorGroupTimeZoneExportModel : IExportableObject<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel>,
        IImportableObject<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel>, ISupportDefaultValues
    {
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        /// <summary>
        /// Keys are minutes from midnight as decimal strings; for example, "1020" means the mode
        /// starts at 17:00 (17 × 60 = 1020). No end time is stored here.
        /// </summary>
        [YamlMember("sch")]
        public Dictionary<string, DoorTimeZoneMode> Schedule { get; set; } = new Dictionary<string, DoorTimeZoneMode>();

        public HolidayDoorGroupTimeZoneExportModel()
        {
            SetDefaults();
        }

        public HolidayDoorGroupTimeZoneExportModel PopulateFromModel(ContainerExportModel container, HolidayDoorGroupTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;

            // Dictionary.Add throws an ArgumentException if two spans share a start minute.
            foreach (HolidayDoorGroupTimeSpan timeSpan in model.TimeSpans.OrderBy(a => a.StartMinFromMidnight))
                Schedule.Add(timeSpan.StartMinFromMidnight.ToString(), timeSpan.TimeSpanState);

            return this;
        }

        public IImportableAssignmentResult<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayDoorGroupTimeZone model)
        {
            ImportableAssignmentResult<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel> result = new ImportableAssignmentResult<HolidayDoorGroupTimeZone, HolidayDoorGroupTimeZoneExportModel>(model);

            model.Name = Name;
            model.Description = Description;

            // Clearing first leaves only the imported schedule on the entity when an existing zone
            // is being replaced. The factory builds spans without a day of week.
            TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, Schedule, (start, end, tzType) => new HolidayDoorGroupTimeSpan(start, end, tzType));

            return result;
        }

        public ReplacementResult<HolidayDoorGroupTimeZone> HasConflict(IQueryable<HolidayDoorGroupTimeZone> models, HolidayDoorGroupTimeZone model)
        {
            // Spans are included so that a matched zone arrives with them loaded for clearing.
            // model.Partition must be set, or reading .Id throws.
            return models.Include(e => e.TimeSpans).ByPartitionAndNameIgnoreDeleted(model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
