using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The inputs and relays of an I/O panel, each matched to the panel's own by IndexOnPanel.
    /// </summary>
    public class UpdateIO
    {
        public List<IOInputConfiguration> Inputs { get; set; } = new List<IOInputConfiguration>();
        public List<IORelayConfiguration> Relays { get; set; } = new List<IORelayConfiguration>();
    }
}
