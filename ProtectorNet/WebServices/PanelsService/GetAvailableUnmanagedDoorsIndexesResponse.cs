using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The door slots of an I/O panel that no live door holds.
    /// </summary>
    public class GetAvailableUnmanagedDoorsIndexesResponse
    {
        public List<int> DoorPorts { get; set; }
    }
}
