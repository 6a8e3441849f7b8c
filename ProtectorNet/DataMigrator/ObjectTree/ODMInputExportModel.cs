/*
 * Maps an ODM panel input between its database configuration and a YAML form. Shared fields go
 * through the InputExportModelBase helpers. On export, this class adds the input action code, the
 * target and the usage. On import the entity is typed as the general PanelInputConfiguration.
 * Those three ODM-specific values are written only when the entity really is an
 * ODMInputConfiguration. Conflicts are found by parent panel id and index on panel.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using System;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ODMInputExportModel : InputExportModelBase, 
        IExportableObject<ODMInputConfiguration, ODMInputExportModel>,
        IImportableObject<PanelInputConfiguration, ODMInputExportModel>,
        ISupportDefaultValues
    {
        public ODMInputExportModel()
        {
            // Sets the declared defaults before deserialization, so absent keys keep them.
            SetDefaults();
        }

        [YamlMember("exec")]
        public InputActionCodeOld Action { get; set; }

        /// <summary>
        /// The default is null, meaning no target unless the YAML gives one.
        /// </summary>
        [YamlMember("target")]
        [DefaultValue((string)null)]
        public int? Target { get; set; }

        /// <summary>
        /// Usage has no field of its own. It is stored in the base class's InputUsageVal as a byte,
        /// and the getter casts that byte back to the enum.
        /// </summary>
        [YamlMember("use")]
        public IOInputUsageOld Usage
        {
            get => (IOInputUsageOld)InputUsageVal;
            set => InputUsageVal = (byte)value;
        }

        public ODMInputExportModel PopulateFromModel(ContainerExportModel container, ODMInputConfiguration model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model);

            Action = model.InputActionCode;
            Target = model.InputTarget;
            // The database usage is converted to the old enum by its underlying number, not by its
            // name.
            Usage = (IOInputUsageOld)model.InputUsage;

            return this;
        }

        public IImportableAssignmentResult<PanelInputConfiguration, ODMInputExportModel> PopulateFromExportModel(
            Customer customer, IImportContainer container, PanelInputConfiguration model)
        {
            var importResult = new ImportableAssignmentResult<PanelInputConfiguration, ODMInputExportModel>(model);

            HandleCommonImportProperties(customer.Id, container, model);
            // Any other PanelInputConfiguration subtype receives only the common properties, and
            // Action, Target and Usage are dropped.
            if (model is ODMInputConfiguration odmInput)
            {
                odmInput.InputActionCode = Action;
                odmInput.InputTarget = Target;
                odmInput.InputUsage = (IOInputUsage)Usage;
            }

            return importResult;
        }

        public ReplacementResult<PanelInputConfiguration> HasConflict(IQueryable<PanelInputConfiguration> models, PanelInputConfiguration model)
        {
            // An existing input counts as the same when it is on the same parent panel at the same
            // index. model.ParentPanel must already be set, or reading Id throws.
            return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, a =>
                a.ParentPanelId == model.ParentPanel.Id &&
                a.IndexOnPanel == model.IndexOnPanel);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
