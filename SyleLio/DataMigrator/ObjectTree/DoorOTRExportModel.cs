/*
 * Carries a door's one-time run time zone between its database entity and a YAML form, in both
 * directions. On export, PopulateFromModel copies the name, description, mode and start and stop
 * times off the entity. It finds the door by searching the partition, panel and door tree already
 * built in the export container. On import, PopulateFromExportModel writes the same fields back
 * onto an entity and maps the door through the import container's references. HasConflict decides
 * whether an incoming entity collides with a stored one.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using System;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class DoorOTRExportModel : IExportableObject<DoorOneTimeRunTimeZone, DoorOTRExportModel>, IImportableObject<DoorOneTimeRunTimeZone, DoorOTRExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// Holds the exporting system's id; PopulateFromExportModel never copies it onto the
        /// entity.
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("door")]
        public DoorExportModel Door { get; set; }

        [YamlMember("name")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        [YamlMember("start")]
        public DateTime StartTime { get; set; }

        [YamlMember("stop")]
        public DateTime StopTime { get; set; }

        [YamlMember("mode")]
        public DoorTimeZoneMode Mode { get; set; }

        public DoorOTRExportModel()
        {
            SetDefaults();
        }

        public DoorOTRExportModel PopulateFromModel(ContainerExportModel container, DoorOneTimeRunTimeZone model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;
            Mode = model.TimeSpanState;
            StartTime = model.StartTime;
            StopTime = model.StopTime;

            // Flattens partitions, then panels, then doors, and takes the first DoorExportModel
            // whose Id equals model.DoorId. If the door isn't in the container, Door stays null,
            // and the import side later reports that as a missing reference.
            Door = container.Partitions.SelectMany(p => p.Panels, (p, pnl) => new { p, pnl })
                .SelectMany(a => a.pnl.Doors, (a, d) => new { a, d })
                .Where(a => a.d.Id == model.DoorId).Select(a => a.d).OfType<DoorExportModel>().FirstOrDefault();

            return this;
        }

        public IImportableAssignmentResult<DoorOneTimeRunTimeZone, DoorOTRExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, DoorOneTimeRunTimeZone model)
        {
            ImportableAssignmentResult<DoorOneTimeRunTimeZone, DoorOTRExportModel> result = new ImportableAssignmentResult<DoorOneTimeRunTimeZone, DoorOTRExportModel>(model);

            model.Name = Name;
            model.Description = Description;
            model.TimeSpanState = Mode;
            model.StartTime = StartTime;
            model.StopTime = StopTime;

            // Door.Id is the id from the exporting system and is mapped to the door created by
            // this import; a null Door is recorded as a missing reference.
            DoorBase door = Door == null ? null : container.References.FindReferenceByOriginalId<DoorBase>(Door.Id);
            if (door == null)
                result.AddMissingReferenceError<DoorBase>(Door?.Id ?? 0);
            else model.DoorId = door.Id;

            return result;
        }

        public ReplacementResult<DoorOneTimeRunTimeZone> HasConflict(IQueryable<DoorOneTimeRunTimeZone> models, DoorOneTimeRunTimeZone model)
        {
            // A conflict is a stored zone for the same door with identical start and stop times;
            // name and mode are not compared. ErrorActionTaken.Skip is passed as the action for a
            // match.
            return models.ByCustomFilterIgnoreDeleted(ErrorActionTaken.Skip, a => a.DoorId == model.DoorId && a.StartTime == model.StartTime && a.StopTime == model.StopTime);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
