/*
 * Converts a security level, exported as a crisis level, to and from its YAML form. Export and
 * import copy the same four editable fields: name, numeric level, door state and description. The
 * Id travels only on the export side as the source installation's key. An existing level with the
 * same Level number counts as the same level and is replaced, so a level whose name differs
 * between installations is not duplicated.
 */
using System.ComponentModel;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Lang;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class CrisisLevelExportModel : IExportableObject<SecurityLevel, CrisisLevelExportModel>, ProtectorNet.DataMigrator.Importer.IImportableObject<SecurityLevel, CrisisLevelExportModel>, ISupportDefaultValues
    {
        public CrisisLevelExportModel()
        {
            this.SetDefaults();
        }


        [YamlMember("$i")]
        public int Id
        {
            get;
            set;
        }

        [YamlMember("nm")]
        public string Name
        {
            get;
            set;
        }

        [YamlMember("lvl")]
        public int Level
        {
            get;
            set;
        }

        [YamlMember("doorState")]
        [DefaultValue(DoorTimeZoneMode.Unknown)]
        public DoorTimeZoneMode DoorState
        {
            get;
            set;
        }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string? Description
        {
            get;
            set;
        }

        public CrisisLevelExportModel PopulateFromModel(ContainerExportModel container, SecurityLevel model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Level = model.Level;
            this.Name = model.Name;
            this.Description = model.Description;
            this.DoorState = model.DoorState;
            return this;
        }

        public IImportableAssignmentResult<SecurityLevel, CrisisLevelExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, SecurityLevel model)
        {
            var result = new ImportableAssignmentResult<SecurityLevel, CrisisLevelExportModel>(model);
            // Id is not assigned, so the target keeps its own key.
            model.Name = this.Name;
            model.Level = this.Level;
            model.DoorState = this.DoorState;
            model.Description = this.Description;
            return result;
        }

        public ReplacementResult<SecurityLevel> HasConflict(IQueryable<SecurityLevel> models, SecurityLevel model)
        {
            // Matching is on Level alone, and name and description are ignored. For example,
            // importing level 3 named Lockdown over an existing level 3 named Alert replaces that
            // row.
            return InputReplacementHelpers.ByCustomFilter<SecurityLevel>(models, ErrorActionTaken.Replace, a => a.Level == model.Level);
        }

        public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
    }


}
