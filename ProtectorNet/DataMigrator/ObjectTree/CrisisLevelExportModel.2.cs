/*
 * Maps a security-level entity to its crisis-level YAML form. Export copies Id, name, level
 * number, door state and description; import copies all of these except Id. Conflicts are decided
 * by level number alone, and an existing level with the same number is replaced.
 */
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.ObjectTree;
using ProtectorNet.Db;
using ProtectorNet.Db.MultiTenant.Core;
using SharpYaml.Serialization;
using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.DataMigrator.ObjectTree
{

    public class CrisisLevelExportModel :
        IExportableObject<SecurityLevel, CrisisLevelExportModel>,
        IImportableObject<SecurityLevel, CrisisLevelExportModel>,
        ISupportDefaultValues
    {
        public CrisisLevelExportModel() =>
            SetDefaults();

        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("lvl")]
        public int Level { get; set; }

        [YamlMember("doorState")]
        [DefaultValue(DoorTimeZoneMode.Normal)]
        public DoorTimeZoneMode DoorState { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        public CrisisLevelExportModel PopulateFromModel(
            ContainerExportModel container,
            SecurityLevel model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            // Id is exported under "$i" but is not written back on import, so the target keeps its
            // own key.
            Id = model.Id;
            Level = model.Level;
            Name = model.Name;
            Description = model.Description;
            DoorState = model.DoorState;
            return this;
        }

        public IImportableAssignmentResult<SecurityLevel, CrisisLevelExportModel> PopulateFromExportModel(
            Customer customer, IImportContainer container, SecurityLevel model)
        {
            var result = new ImportableAssignmentResult<SecurityLevel, CrisisLevelExportModel>(model);

            model.Name = Name;
            model.Level = Level;
            model.DoorState = DoorState;
            model.Description = Description;

            return result;
        }

        /// <summary>
        /// Name plays no part in the match. An existing level 3 called Lockdown is replaced by any
        /// imported level 3, whatever its name, while an imported level 4 does not match it.
        /// </summary>
        public ReplacementResult<SecurityLevel> HasConflict(IQueryable<SecurityLevel> models, SecurityLevel model) =>
            InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, a => a.Level == model.Level);

        public void SetDefaults() =>
            DefaultsModelManager.SetToDefaults<CrisisLevelExportModel>(this);
    }
}
