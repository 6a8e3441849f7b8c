namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// A door-contact input a monitored door may use, with its panel.
    /// </summary>
    public class AvailableMonitoredDoorContacts
    {
        public int InputId { get; set; }
        public string InputName { get; set; }
        public int PanelId { get; set; }
        public string PanelName { get; set; }
    }
}
