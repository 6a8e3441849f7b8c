using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The inputs and relays of a POE door panel, each matched to the panel's own by Id.
    /// </summary>
    public class UpdateDoorIO
    {
        public List<ODMInputConfiguration> Inputs { get; set; } = new List<ODMInputConfiguration>();
        public List<ODMRelayConfiguration> Relays { get; set; } = new List<ODMRelayConfiguration>();
    }
}
