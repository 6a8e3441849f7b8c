using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The inputs and relays of a PRS door panel, matched by IndexOnPanel, and per input id the
    /// chain of actions linked after its on-action.
    /// </summary>
    public class UpdatePRSIO
    {
        public List<PRSInputConfiguration> Inputs { get; set; } = new List<PRSInputConfiguration>();
        public List<IORelayConfiguration> Relays { get; set; } = new List<IORelayConfiguration>();
        public Dictionary<int, List<PanelAction>> LinkedActions { get; set; }
    }
}
