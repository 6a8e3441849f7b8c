using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The door-contact inputs of an I/O panel that no monitored door uses yet.
    /// </summary>
    public class GetAvailableMonitoredDoorInputsResponse
    {
        public List<AvailableMonitoredDoorContacts> Results { get; set; }
    }
}
