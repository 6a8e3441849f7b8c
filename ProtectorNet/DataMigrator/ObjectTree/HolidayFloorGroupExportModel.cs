/*
 * Converts a holiday floor group between its entity and a YAML export model, carrying only its id,
 * name and description. Floors refer to these models by id at export, and the id is later used to
 * map floors onto the imported group.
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
    public class HolidayFloorGroupExportModel : IExportableObject<HolidayFloorGroup, HolidayFloorGroupExportModel>, IImportableObject<HolidayFloorGroup, HolidayFloorGroupExportModel>, ISupportDefaultValues
    {
        public HolidayFloorGroupExportModel()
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
        /// Only the id, name and description are copied; the group's members are not part of this
        /// model.
        /// </summary>
        public HolidayFloorGroupExportModel PopulateFromModel(ContainerExportModel container, HolidayFloorGroup model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            return this;
        }

        /// <summary>
        /// Adds no errors, since the group has no references to resolve.
        /// </summary>
        public IImportableAssignmentResult<HolidayFloorGroup, HolidayFloorGroupExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayFloorGroup model)
        {
            ImportableAssignmentResult<HolidayFloorGroup, HolidayFloorGroupExportModel> assignResult = new ImportableAssignmentResult<HolidayFloorGroup, HolidayFloorGroupExportModel>(model);

            model.Name = this.Name;
            model.Description = this.Description;

            return assignResult;
        }

        /// <summary>
        /// A stored group with the same name in the same partition is treated as the one to
        /// replace.
        /// </summary>
        public ReplacementResult<HolidayFloorGroup> HasConflict(IQueryable<HolidayFloorGroup> models, HolidayFloorGroup model)
        {
            return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(models, model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
