namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The MAC address of an unknown panel to forget.
    /// </summary>
    public class DeleteUnknownPanel
    {
        public string MacAddress { get; set; }
    }
}
