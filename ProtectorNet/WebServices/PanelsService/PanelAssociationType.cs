namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// What ties a panel's input or output to something else: an action plan's trigger or a map.
    /// </summary>
    public enum PanelAssociationType
    {
        ActionTrigger,
        Map
    }
}
