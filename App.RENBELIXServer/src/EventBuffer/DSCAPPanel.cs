/*
 * Holds a panel's configuration and its faulted-zone collection. The constructor fills both with
 * new instances, so neither property starts null.
 */
using ProtectorNet.Config;
using ProtectorNet.Config.ConfigurationModel;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.EventBuffer
{
    public class DSCAPPanel
    {
        public ProtectorNet.Config.ConfigurationModel.Panel PanelInfo { get; set; }
        public IZoneFaultCollection FaultZones { get; set; }
        public DSCAPPanel()
        {
            PanelInfo = new ProtectorNet.Config.ConfigurationModel.Panel();
            FaultZones = new RENBELIXFaultZoneCollection();
        }
    }
}
