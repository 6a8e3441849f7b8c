/*
 * Converts a holiday door group between its database entity and a YAML record of Id, Name and
 * Description. The constructor first applies the declared defaults, so Description starts as null.
 * Export copies all three fields from the entity. Import writes only Name and Description onto the
 * supplied entity, leaving its Id alone. Conflicts are looked up by the entity's partition Id and
 * name, and the helper is asked to replace any match.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a <see cref="HolidayDoorGroup"/> object that can be exported
    /// </summary>
    public class HolidayDoorGroupExportModel
        : IExportableObject<HolidayDoorGroup, HolidayDoorGroupExportModel>,
          IImportableObject<HolidayDoorGroup, HolidayDoorGroupExportModel>
        , ISupportDefaultValues
    {
        /// <summary>
        /// Constructs an instance of <see cref="HolidayDoorGroupExportModel"/>
        /// </summary>
        public HolidayDoorGroupExportModel()
        {
            // Defaults are applied before any property is set. Values later read from YAML or
            // copied from an entity therefore overwrite them, and defaults only fill what nothing
            // else supplies.
            this.SetDefaults();
        }
        /// <summary>
        /// Gets/Sets the ID of the models
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }
        /// <summary>
        /// Gets/Sets the name of the entity
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }
        /// <summary>
        /// Gets/Sets the description of the entity
        /// </summary>
        [YamlMember("desc")]
        [System.ComponentModel.DefaultValue(null)]
        public string Description { get; set; }


        /// <inheritDoc />
        /// <param name="_log"></param>
        public HolidayDoorGroupExportModel PopulateFromModel(ContainerExportModel container, HolidayDoorGroup model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // The original Id is written under "$i" so the record keeps its source key. The import
            // path below does not copy it back.
            Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            return this;
        }

        /// <inheritDoc />
        public IImportableAssignmentResult<HolidayDoorGroup, HolidayDoorGroupExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayDoorGroup model)
        {
            var assignResult = new ImportableAssignmentResult<HolidayDoorGroup, HolidayDoorGroupExportModel>( model);
            model.Name = Name;
            model.Description = Description;
            return assignResult;
        }
        
        /// <inheritDoc />
        public ReplacementResult<HolidayDoorGroup> HasConflict(IQueryable<HolidayDoorGroup> models, HolidayDoorGroup model)
        {
            // The incoming entity's Partition must already be assigned, because reading
            // model.Partition.Id on a null Partition throws a NullReferenceException before any
            // lookup runs.
            return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(models, model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }
        /// <inheritDoc/>
        public void SetDefaults()
        {
            // SetToDefaults receives this instance and resets it according to the DefaultValue
            // attributes. Calling it after population would therefore discard exported values.
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
