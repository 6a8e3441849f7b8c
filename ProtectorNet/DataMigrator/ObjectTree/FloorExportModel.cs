/*
 * Converts a floor between its entity and a YAML export model. Export copies the floor's fields
 * and links the floor time zone and holiday group models already placed in the container's
 * partitions. Import copies the fields back and remaps both references to target ids through the
 * container's reference map. HasConflict finds the stored floor that occupies the same relay slot.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using System.ComponentModel;

using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class FloorExportModel : IExportableObject<Floor, FloorExportModel>, IImportableObject<Floor, FloorExportModel>, ISupportDefaultValues
    {
        public FloorExportModel()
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

        [YamlMember("num")]
        public int FloorNumber { get; set; }

        [DefaultValue(false)]
        [YamlMember("disable")]
        public bool Disabled { get; set; }

        /// <summary>
        /// RelayIndex and ExpanderIndex together with the parent identify the output the floor
        /// drives; HasConflict matches on this triple.
        /// </summary>
        [YamlMember("rIndex")]
        public int RelayIndex { get; set; }

        [YamlMember("eIndex")]
        public int ExpanderIndex { get; set; }

        [YamlMember("hg")]
        public HolidayFloorGroupExportModel HolidayGroup { get; set; }

        [YamlMember("tz")]
        public FloorTimeZoneExportModel TimeZone { get; set; }

        /// <summary>
        /// Both lookups search the container by id. If nothing matches, the property becomes null,
        /// and import then reports it as a missing reference.
        /// </summary>
        public FloorExportModel PopulateFromModel(ContainerExportModel container, Floor model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Id is kept so that a later lookup can map this floor's original id to its imported
            // one.
            this.Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            this.Disabled = model.Disabled;
            this.FloorNumber = model.FloorNumber;
            this.ExpanderIndex = model.ExpanderIndex;
            this.RelayIndex = model.RelayIndex;

            // TimeZone
            this.TimeZone = container.Partitions
                .SelectMany(pa => pa.FloorTimeZones, (pa, ftz) => new { pa, ftz })
                .Where(a => a.ftz.Id == model.FloorTimeZoneId)
                .Select(a => a.ftz)
                .FirstOrDefault();

            // Holiday Group
            this.HolidayGroup = container.Partitions
                .SelectMany(pa => pa.FloorGroups, (pa, fhg) => new { pa, fhg })
                .Where(a => a.fhg.Id == model.HolidayTimeZoneGroupId)
                .Select(a => a.fhg)
                .FirstOrDefault();

            return this;
        }

        /// <summary>
        /// A time zone or holiday group that cannot be resolved is reported as a missing reference
        /// instead of being skipped. Either property being null is reported the same way.
        /// </summary>
        public IImportableAssignmentResult<Floor, FloorExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Floor model)
        {
            ImportableAssignmentResult<Floor, FloorExportModel> assignResult = new ImportableAssignmentResult<Floor, FloorExportModel>(model);

            // The fields are copied before either reference is resolved, so they are set even when
            // a missing-reference error is recorded.
            model.Name = this.Name;
            model.Description = this.Description;
            model.Disabled = this.Disabled;
            model.FloorNumber = this.FloorNumber;
            model.ExpanderIndex = this.ExpanderIndex;
            model.RelayIndex = this.RelayIndex;

            // tzRef.Id is the id the time zone received in the target; for example, an exported id
            // of 12 may resolve to a stored id of 40, and 40 is written.
            if (this.TimeZone != null && container.References.FindReferenceByOriginalId<FloorTimeZone>(this.TimeZone.Id) is FloorTimeZone tzRef)
                model.FloorTimeZoneId = tzRef.Id;
            else assignResult.AddMissingReferenceError<FloorTimeZone>(this.TimeZone?.Id ?? default);

            // Recording an error for the time zone does not stop this check, so one floor can
            // report both references as missing.
            if (this.HolidayGroup != null && container.References.FindReferenceByOriginalId<HolidayFloorGroup>(this.HolidayGroup.Id) is HolidayFloorGroup hfgRef)
                model.HolidayTimeZoneGroupId = hfgRef.Id;
            else assignResult.AddMissingReferenceError<HolidayFloorGroup>(this.HolidayGroup?.Id ?? default);

            return assignResult;
        }

        /// <summary>
        /// Two floors conflict when they use the same expander index and relay index under the same
        /// ParentlId, regardless of name or floor number.
        /// </summary>
        public ReplacementResult<Floor> HasConflict(IQueryable<Floor> models, Floor model)
        {
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted(
                models,
                ErrorActionTaken.Replace,
                (a) => a.ExpanderIndex == model.ExpanderIndex
                    && model.RelayIndex == a.RelayIndex
                    && a.ParentlId == model.ParentlId);
        }

        /// <summary>
        /// Called from the constructor, so new models start from their declared defaults.
        /// </summary>
        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
