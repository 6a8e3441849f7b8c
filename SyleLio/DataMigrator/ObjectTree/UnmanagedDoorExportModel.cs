/*
 * Maps an UnmanagedDoor to and from its YAML form. The shared door fields go through
 * DoorExportModelBase, and the only extra section is the lockdown Disable settings. Import is
 * typed against DoorBase, so the Disable section is applied only when the target really is an
 * UnmanagedDoor.
 */
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using ProtectorNet.CommonActors;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a part of a tree that is used to export/import door models
    /// </summary>
    public class UnmanagedDoorExportModel :
        DoorExportModelBase,
        IExportableObject<UnmanagedDoor, UnmanagedDoorExportModel>,
        IImportableObject<DoorBase, UnmanagedDoorExportModel>, ISupportDefaultValues
    {
        public UnmanagedDoorExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Settings that are controlling behavior of the door during lockdown
        /// </summary>
        [YamlMember("disable")]
        public DoorExportModel.DisableSettings? Disable { get; set; }

        public UnmanagedDoorExportModel PopulateFromModel(ContainerExportModel container, UnmanagedDoor model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model, _log, serviceProvider);

            // Disable is built from the same door entity and is set on every export.
            Disable = new DoorExportModel.DisableSettings().PopulateFromModel(container, model, _log, serviceProvider);

            return this;
        }

        public IImportableAssignmentResult<DoorBase, UnmanagedDoorExportModel>
            PopulateFromExportModel(Customer customer, IImportContainer container, DoorBase model)
        {
            var result = new ImportableAssignmentResult<DoorBase, UnmanagedDoorExportModel>(model);

            HandleCommonImportProperties(customer, container, model, result);

            // A DoorBase of another kind, or a record without a disable section, gets only the
            // common properties.
            if (model is UnmanagedDoor unmDoor)
                if (Disable != null)
                    Disable.PopulateFromExportModel(customer, container, unmDoor);

            return result;
        }

        public ReplacementResult<DoorBase> HasConflict(IQueryable<DoorBase> models, DoorBase model)
        {
            // Doors conflict when they have the same name on the same parent panel, and a match is
            // replaced. ParentPanel must be set on the incoming door.
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted<DoorBase>(
                models, ErrorActionTaken.Replace, m => m.Name == model.Name && m.ParentPanelId == model.ParentPanel.Id);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
