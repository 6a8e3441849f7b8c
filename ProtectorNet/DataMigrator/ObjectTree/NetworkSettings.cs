/*
 * Carries a hardware panel's network configuration as a flat YAML block. Export copies the panel's
 * server override, HTTP mode, connection mode, addresses and MAC into these properties, and import
 * copies them straight back onto a HardwarePanel. No references are resolved and no errors are
 * recorded. HasConflict always reports no conflict, so these settings never cause a panel to be
 * skipped or replaced.
 */
using System;
using System.Linq;
using SharpYaml.Serialization;
using System.ComponentModel;
using ProtectorNet.CommonActors;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.Exporter;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class NetworkSettings : IExportableObject<HardwarePanel, NetworkSettings>, IImportableObject<HardwarePanel, NetworkSettings>, ISupportDefaultValues
    {
        public NetworkSettings()
        {
            SetDefaults();
        }



        [DefaultValue((string)null)]
        [YamlMember("overrideServer")]
        public string OverrideServerAddress { get; set; }

        [DefaultValue((HTTPServerRunMode)HTTPServerRunMode.AlwaysOn)]
        [YamlMember("httpMode")]
        public HTTPServerRunMode HTTPServerMode { get; set; }

        [DefaultValue((TCPConnectionMode)TCPConnectionMode.DHCP)]
        [YamlMember("conMode")]
        public TCPConnectionMode ConnectionMode { get; set; }

        [DefaultValue((string)null)]
        [YamlMember("ip")]
        public string IPAddress { get; set; }

        [DefaultValue((string)null)]
        [YamlMember("subnet")]
        public string SubnetMask { get; set; }

        [DefaultValue((string)null)]
        [YamlMember("gateway")]
        public string Gateway { get; set; }

        [YamlMember("dns")]
        [DefaultValue((string)null)]
        public string DnsIP { get; set; }

        /// <summary>
        /// Unlike the other settings, this one has no DefaultValue attribute.
        /// </summary>
        [YamlMember("mac")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Several names differ from the panel's own: IPAddress is PanelIPAddress, SubnetMask is
        /// PanelSubnetMask, Gateway is GatewayIPAddress, DnsIP is DnsIPAddress and MacAddress is
        /// PanelMacAddress.
        /// </summary>
        public NetworkSettings PopulateFromModel(ContainerExportModel container, HardwarePanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            OverrideServerAddress = model.OverrideServerAddress;
            HTTPServerMode = model.HTTPServerMode;
            ConnectionMode = model.ConnectionMode;
            IPAddress = model.PanelIPAddress;
            SubnetMask = model.PanelSubnetMask;
            Gateway = model.GatewayIPAddress;
            DnsIP = model.DnsIPAddress;
            MacAddress = model.PanelMacAddress;
            return this;
        }

        public IImportableAssignmentResult<HardwarePanel, NetworkSettings> PopulateFromExportModel(Customer customer, IImportContainer container, HardwarePanel model)
        {
            ImportableAssignmentResult<HardwarePanel, NetworkSettings> results = new ImportableAssignmentResult<HardwarePanel, NetworkSettings>(model);

            // Every field is assigned unconditionally, so a null value in the export clears the
            // panel's value rather than keeping it.
            model.OverrideServerAddress = OverrideServerAddress;
            model.HTTPServerMode = HTTPServerMode;
            model.ConnectionMode = ConnectionMode;
            model.PanelIPAddress = IPAddress;
            model.PanelSubnetMask = SubnetMask;
            model.GatewayIPAddress = Gateway;
            model.DnsIPAddress = DnsIP;
            // This overwrites the panel's PanelMacAddress, which is the value the panel export
            // models match on when looking for conflicting panels.
            model.PanelMacAddress = MacAddress;


            return results;
        }

        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model)
        {
            // Always returns no conflict, whatever is already stored.
            return ReplacementResult<HardwarePanel>.None();
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
