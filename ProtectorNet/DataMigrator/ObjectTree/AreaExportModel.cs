/*
 * Copies an area's name, number and description between the database entity and its YAML export
 * model in both directions. Export also records the entity Id, which import does not write back to
 * the entity. An existing area with the same number on the same site, ignoring deleted ones, is
 * replaced rather than duplicated.
 */
using System.ComponentModel;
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
    public class AreaExportModel : IExportableObject<Area, AreaExportModel>, IImportableObject<Area, AreaExportModel>
    {
        public AreaExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Database id of the exported area, taken from the entity on export.
        /// </summary>
        [YamlMember("$i")] public int Id { get; set; }
        [YamlMember("nm")] public string Name { get; set; }

        /* AreaNumber */
        [YamlMember("num"), DefaultValue(0)] public int AreaNumber { get; set; }

        /* Description */
        [YamlMember("desc"), DefaultValue(null)] public string Description { get; set; }

        /// <inheritdoc />
        public AreaExportModel PopulateFromModel(
            ContainerExportModel container, Area model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Copies the fields straight across; a null Description stays null.
            Id = model.Id;
            Name = model.Name;
            AreaNumber = model.AreaNumber;
            Description = model.Description;
            return this;
        }

        /// <inheritdoc />
        public IImportableAssignmentResult<Area, AreaExportModel> PopulateFromExportModel(Customer customer,
            IImportContainer container,
            Area model)
        {
            // The result wraps the same model instance; Id and SiteId are left as the caller set
            // them, and nothing here adds errors, since an area holds no references to resolve.
            var output = new ImportableAssignmentResult<Area, AreaExportModel>(model);
            model.Name = Name;
            model.AreaNumber = AreaNumber;
            model.Description = Description;
            return output;
        }

        /// <inheritdoc cref="IImportableObject{TModel,TExportModel}" />
        public ReplacementResult<Area> HasConflict(System.Linq.IQueryable<Area> models, Area model)
            => InputReplacementHelpers.ByCustomFilterIgnoreDeleted(models, ErrorActionTaken.Replace,
                x => x.AreaNumber == model.AreaNumber && x.SiteId == model.SiteId);

        /// <inheritdoc />
        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
