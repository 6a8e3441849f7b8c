/*
 * Converts access privilege group reader assignments between database entities and YAML export
 * models. PopulateFromModel links the assignment to a reader and a user time zone already exported
 * into the container's partitions, each matched by id. PopulateFromExportModel translates those
 * original ids into imported ids through the container's references and records an error for each
 * one it cannot resolve. HasConflict treats an existing assignment with the same reader and group
 * as a conflict to skip.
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
    public class APGReaderAssignmentExportModel : IExportableObject<APGReaderAssignment, APGReaderAssignmentExportModel>, IImportableObject<APGReaderAssignment, APGReaderAssignmentExportModel>
    {
        public APGReaderAssignmentExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Typed as the reader base class so it can hold whichever reader a panel lists.
        /// </summary>
        [YamlMember("rdr")] public ReaderExportModelBase Reader { get; set; }

        [YamlMember("tz")] public UserTimeZoneExportModel TimeZone { get; set; }

        /// <inheritdoc />
        public APGReaderAssignmentExportModel PopulateFromModel(
            ContainerExportModel container, APGReaderAssignment model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Readers are searched on every panel of every partition, whatever its type; the first
            // reader whose Id equals ReaderId is kept, otherwise Reader is null.
            Reader = container.Partitions.SelectMany(pa => pa.Panels, (pa, p) => (pa, p))
                .SelectMany(a => a.p.Readers, (a, r) => (a.pa, a.p, r))
                .Where(a => a.r.Id == model.ReaderId)
                .Select(a => a.r).FirstOrDefault();

            // A time zone with no matching id leaves TimeZone null, which import reports as a
            // missing reference.
            TimeZone = container.Partitions.SelectMany(pa => pa.UserTimeZones, (pa, utz) => (pa, utz))
                .Where(a => a.utz.Id == model.UserTimeZoneId)
                .Select(a => a.utz).FirstOrDefault();

            return this;
        }

        /// <inheritdoc />
        public IImportableAssignmentResult<APGReaderAssignment, APGReaderAssignmentExportModel> PopulateFromExportModel(Customer customer,
            IImportContainer container, APGReaderAssignment model)
        {
            var output = new ImportableAssignmentResult<APGReaderAssignment, APGReaderAssignmentExportModel>(model);

            // Reader and time zone are resolved independently: a null link adds an error with no
            // id, an id with no recorded import adds an error naming it, and only a found
            // reference rewrites ReaderId or UserTimeZoneId.
            if (Reader == null)
            {
                output.AddMissingReferenceError<Reader>();
            }
            else
            {
                // Exported reader 12 recorded as imported reader 305 sets ReaderId to 305.
                var reference = container.References.FindReferenceByOriginalId<Reader>(Reader.Id);
                if (reference == null)
                    output.AddMissingReferenceError<Reader>(Reader.Id);
                else
                    model.ReaderId = reference.Id;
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
        public ReplacementResult<APGReaderAssignment> HasConflict(System.Linq.IQueryable<APGReaderAssignment> models, APGReaderAssignment model)
            => InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Skip,
                x => x.ReaderId == model.ReaderId && x.AccessPrivilegeGroupId == model.AccessPrivilegeGroup.Id);

        /// <inheritdoc />
        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
