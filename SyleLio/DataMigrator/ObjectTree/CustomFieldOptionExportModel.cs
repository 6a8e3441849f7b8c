/*
 * Maps one dropdown option of a custom field between its database entity and a YAML export record
 * holding only an Id under "$i" and a Name under "nm". Export copies both fields from the entity
 * into this model. Import writes back only the Name onto the entity it is given. Conflicts are
 * found by an exact name match.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using System;
using System.Linq;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a <see cref="UserDescriptionFieldOption"/> that can be exported
    /// </summary>
    public class CustomFieldOptionExportModel
        : IExportableObject<UserDescriptionFieldOption, CustomFieldOptionExportModel>,
          IImportableObject<UserDescriptionFieldOption, CustomFieldOptionExportModel>
    {
        /// <summary>
        /// Gets/Sets the ID fo the option
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }
        /// <summary>
        /// Gets/Sets the name of the option
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }
        /// <inheritDoc />
        /// <param name="_log"></param>
        public CustomFieldOptionExportModel PopulateFromModel(ContainerExportModel container, UserDescriptionFieldOption model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // The source Id is carried into the export, but PopulateFromExportModel never copies
            // it back onto an entity.
            Id = model.Id;
            this.Name = model.Name;
            // Returning this lets a factory lambda, like the one passed to ProjectInto for
            // dropdown fields, create and fill an option in one expression.
            return this;
        }

        /// <inheritDoc />
        public IImportableAssignmentResult<UserDescriptionFieldOption, CustomFieldOptionExportModel> PopulateFromExportModel(Db.Customer customer, IImportContainer container, UserDescriptionFieldOption model)
        {
            var assignResult = new ImportableAssignmentResult<UserDescriptionFieldOption, CustomFieldOptionExportModel>(model);
            model.Name = this.Name;
            return assignResult;
        }
        /// <inheritDoc />
        public ReplacementResult<UserDescriptionFieldOption> HasConflict(IQueryable<UserDescriptionFieldOption> models, UserDescriptionFieldOption model)
        {
            // Any existing option whose Name equals the incoming entity's Name counts as a
            // conflict, and ErrorActionTaken.Replace is requested for it.
            return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, a => a.Name == model.Name);
        }
    }
}
