/*
 * Converts access privilege group floor assignments between database entities and YAML export
 * models. PopulateFromModel links the assignment to floor and user time zone export models already
 * held in the container, so partitions with their panels and time zones must be exported first.
 * PopulateFromExportModel maps those exported ids to imported database ids through the import
 * container's references and records an error for each link it cannot resolve. The interface
 * HasConflict treats an existing assignment for the same floor and group as a conflict to skip.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using SharpYaml.Serialization;
using ProtectorNet.DataMigrator.Importer;
using IServiceProvider = System.IServiceProvider;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class APGFloorAssignmentExportModel : IExportableObject<APGFloorAssignment, APGFloorAssignmentExportModel>, IImportableObject<APGFloorAssignment, APGFloorAssignmentExportModel>
    {
        /// <summary>
        /// Defaults are applied at construction through DefaultsModelManager.
        /// </summary>
        public APGFloorAssignmentExportModel()
        {
            SetDefaults();
        }

        [YamlMember("flr")] public FloorExportModel Floor { get; set; }

        [YamlMember("tz")] public UserTimeZoneExportModel TimeZone { get; set; }

        /// <inheritdoc />
        public APGFloorAssignmentExportModel PopulateFromModel(
            ContainerExportModel container, APGFloorAssignment model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Searches every floor of every elevator on ELE8 panels across all partitions for the
            // entity's FloorId; the tuples carry partition and panel along, but only the floor is
            // kept, the first match wins, and null results when nothing matches.
            Floor = container.Partitions.SelectMany(pa => pa.Panels.OfType<ELE8PanelExportModel>(), (pa, p) => (pa, p))
                .SelectMany(a => a.p.Elevators, (a, e) => (a.pa, a.p, e))
                .SelectMany(a => a.e.Floors, (a, f) => (a.pa, a.p, a.e, f))
                .Where(a => a.f.Id == model.FloorId)
                .Select(a => a.f).FirstOrDefault();

            if (Floor == null)
            {
                // Runs only when no ELE8 floor matched: for example, FloorId 42 missing from every
                // ELE8 elevator but present on a PRSElev elevator is found here.
                Floor = container.Partitions.SelectMany(pa => pa.Panels.OfType<PRSElevPanelExportModel>(), (pa, p) => (pa, p))
                    .SelectMany(a => a.p.Elevators, (a, e) => (a.pa, a.p, e))
                    .SelectMany(a => a.e.Floors, (a, f) => (a.pa, a.p, a.e, f))
                    .Where(a => a.f.Id == model.FloorId)
                    .Select(a => a.f).FirstOrDefault();
            }

            // Floor or TimeZone stays null when no match exists, which import later reports as a
            // missing reference.
            TimeZone = container.Partitions.SelectMany(pa => pa.UserTimeZones, (pa, utz) => (pa, utz)).Where(a => a.utz.Id == model.UserTimeZoneId)
                .Select(a => a.utz).FirstOrDefault();

            return this;
        }

        /// <inheritdoc />
        public IImportableAssignmentResult<APGFloorAssignment, APGFloorAssignmentExportModel> PopulateFromExportModel(Customer customer,
            IImportContainer container, APGFloorAssignment model)
        {
            var output = new ImportableAssignmentResult<APGFloorAssignment, APGFloorAssignmentExportModel>(model);

            // A null floor adds an error with no id, and an id with no recorded import adds an
            // error naming that id; in both cases FloorId is left unchanged and the time zone is
            // still checked, so one result can carry both errors.
            if (Floor == null)
            {
                output.AddMissingReferenceError<Floor>();
            }
            else
            {
                // Looks up the entity imported from the exported id: exported floor 42 recorded as
                // imported floor 107 sets FloorId to 107.
                var reference = container.References.FindReferenceByOriginalId<Floor>(Floor.Id);
                if (reference == null)
                    output.AddMissingReferenceError<Floor>(Floor.Id);
                else
                    model.FloorId = reference.Id;
            }

            if (TimeZone == null)
            {
                output.AddMissingReferenceError<UserTimeZone>();
            }
            else
            {
                var reference = container.References.FindReferenceByOriginalId<UserTimeZone>(TimeZone.Id);
                if (reference == null)
                    output.AddMissingReferenceError<UserTimeZone>(TimeZone.Id);
                else
                    model.UserTimeZoneId = reference.Id;
            }

            return output;
        }

        /// <inheritdoc cref="IImportableObject{TModel,TExportModel}" />
        ReplacementResult<APGFloorAssignment> IImportableObject<APGFloorAssignment, APGFloorAssignmentExportModel>.HasConflict(System.Linq.IQueryable<APGFloorAssignment> models, APGFloorAssignment model)
            => InputReplacementHelpers.ByCustomFilter<APGFloorAssignment>(models, ErrorActionTaken.Skip,
                x => x.FloorId == model.FloorId && x.AccessPrivilegeGroupId == model.AccessPrivilegeGroup.Id);

        /// <inheritdoc />
        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);

        /// <summary>
        /// Returns the first stored assignment with the same group id and floor id, or null; this
        /// compares AccessPrivilegeGroupId, while the interface member compares the
        /// AccessPrivilegeGroup navigation's Id.
        /// </summary>
        public APGFloorAssignment HasConflict(IQueryable<APGFloorAssignment> models, APGFloorAssignment model) =>
            models.Where(apbfa =>
                apbfa.AccessPrivilegeGroupId == model.AccessPrivilegeGroupId &&
                apbfa.FloorId == model.FloorId).FirstOrDefault();
    }
}
