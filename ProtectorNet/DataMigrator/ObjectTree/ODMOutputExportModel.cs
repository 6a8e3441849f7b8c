/*
 * Maps an ODM relay output between its database configuration and a YAML form. The shared relay
 * fields go through OutputExportModelBase. The only ODM-specific value handled here is the relay
 * usage. On import it is written only when the given PanelRelayConfiguration is actually an
 * ODMRelayConfiguration. A relay conflicts with an existing one on the same parent panel and
 * index.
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
    public class ODMOutputExportModel : OutputExportModelBase, 
        IExportableObject<ODMRelayConfiguration, ODMOutputExportModel>,
        IImportableObject<PanelRelayConfiguration, ODMOutputExportModel>,
        ISupportDefaultValues
    {
        /// <summary>
        /// Backing store for Usage. Values pass through a byte cast in the setter, so what is
        /// stored always lies between 0 and 255.
        /// </summary>
        int relayUsage;

        public ODMOutputExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Aux_Out is used when the YAML has no "use" key.
        /// </summary>
        [DefaultValue(IORelayUsageOld.Aux_Out)]
        [YamlMember("use")]
        public IORelayUsageOld Usage
        {
            get => (IORelayUsageOld)relayUsage;
            set => relayUsage = (byte)value;
        }

        public ODMOutputExportModel PopulateFromModel(ContainerExportModel container, ODMRelayConfiguration model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model);

            // The conversion goes by the enum's underlying number.
            Usage = (IORelayUsageOld)model.RelayUsage;

            return this;
        }

        public IImportableAssignmentResult<PanelRelayConfiguration, ODMOutputExportModel> PopulateFromExportModel(
            Customer customer, IImportContainer container, PanelRelayConfiguration model)
        {
            var importResult = new ImportableAssignmentResult<PanelRelayConfiguration, ODMOutputExportModel>(model);

            HandleCommonImportProperties(customer.Id, container, model);
            // Relay configurations that are not ODM keep their own usage and receive only the
            // common fields.
            if (model is ODMRelayConfiguration odmInput)
                odmInput.RelayUsage = (IORelayUsage)Usage;
            
            return importResult;
        }

        public ReplacementResult<PanelRelayConfiguration> HasConflict(IQueryable<PanelRelayConfiguration> models, PanelRelayConfiguration model)
        {
            // Matching is by panel and index only, so a renamed relay at the same slot still
            // replaces the existing one.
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
