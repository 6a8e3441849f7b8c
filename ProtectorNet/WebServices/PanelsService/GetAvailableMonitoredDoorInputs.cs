namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// Query of the door-contact inputs of an I/O panel (the panel id comes from the route).
    /// </summary>
    public class GetAvailableMonitoredDoorInputs
    {
    }
}
