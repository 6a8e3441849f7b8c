/*
 * A hardware panel that carries inputs and relays, and the unmanaged and monitored doors placed on
 * them. Stored in the Panels table under the "IOPanel" discriminator. Built like the elevator
 * panel: defaults first, then the owner, site, model, password and expander count.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    public class IOPanel : HardwarePanel, IAffectPanelChanges, IAmAPanel
    {
        public IOPanel(
            Customer customer,
            Partition partition,
            IPanelModel model,
            int siteId,
            string name,
            string description,
            string macAddress,
            int password,
            int numberOfExpanders)
        {
            SetDefaults();

            Customer = customer;
            Partition = partition;
            Name = name;
            PanelMacAddress = macAddress;
            Description = description;
            PanelModel = model.Identifier;
            SiteId = siteId;
            PanelPassword = password;
            NumberOfIO8Expanders = numberOfExpanders;

            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }

        public IOPanel()
        {
            SetDefaults();
        }

        public override void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
