/*
 * Converts a holiday floor time zone between its entity and a YAML export model whose schedule is
 * a map from start minute to floor mode. Export flattens the entity's time spans into that map,
 * sorted by start. Import clears the entity's spans and rebuilds them from the map. HasConflict
 * loads the stored spans with the candidate so that they are present when it is replaced.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel;

using SharpYaml.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class HolidayFloorTimeZoneExportModel : IExportableObject<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel>, IImportableObject<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel>, ISupportDefaultValues
    {
        public HolidayFloorTimeZoneExportModel()
        {
            SetDefaults();
        }

        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        /// <summary>
        /// Keys are minutes from midnight written as text; for example, a span starting at 07:30 is
        /// stored under "450".
        /// </summary>
        [YamlMember("sch")]
        public Dictionary<string, FloorTimeZoneMode> Schedule { get; set; } = new();

        public HolidayFloorTimeZoneExportModel PopulateFromModel(ContainerExportModel container, HolidayFloorGroupTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            // Spans are added in order of start minute so the written schedule reads
            // chronologically. Two spans with the same start minute would make Dictionary.Add
            // throw ArgumentException.
            foreach (HolidayFloorGroupTimeSpan span in model.TimeSpans.OrderBy(a => a.StartMinFromMidnight))
                this.Schedule.Add(span.StartMinFromMidnight.ToString(), span.TimeSpanState);

            return this;
        }

        public IImportableAssignmentResult<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayFloorGroupTimeZone model)
        {
            ImportableAssignmentResult<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel> assignResult
                = new ImportableAssignmentResult<HolidayFloorGroupTimeZone, HolidayFloorTimeZoneExportModel>(model);

            model.Name = this.Name;
            model.Description = this.Description;

            // The existing spans go to ClearTimeSpans before AddTimeSpans builds new ones from
            // Schedule. The factory receives each computed start, end and mode and creates the
            // entity span.
            TimeZoneImportHelpers.ClearTimeSpans(container, model.TimeSpans);
            TimeZoneImportHelpers.AddTimeSpans(model.TimeSpans, this.Schedule, (start, end, tzType) =>
            {
                return new HolidayFloorGroupTimeSpan(start, end, tzType);
            });

            return assignResult;
        }

        public ReplacementResult<HolidayFloorGroupTimeZone> HasConflict(IQueryable<HolidayFloorGroupTimeZone> models, HolidayFloorGroupTimeZone model)
        {
            // Include eagerly loads TimeSpans on the matched entity, so the clear-and-rebuild step
            // in PopulateFromExportModel sees its current spans.
            return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(models.Include(a => a.TimeSpans), model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
