using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// One association of a panel's input or output as QueryPanelAssociations lists it: the trigger or map, the input or
    /// output it names, and the action plan (ActionId, ActionName) or map (ActionId) it leads to.
    /// </summary>
    public class PanelAssociationView
    {
        public PanelAssociationType Type { get; set; }
        public StatusEntityCategory Source { get; set; }
        public int SourceId { get; set; }
        public string SourceName { get; set; }
        public int ActionId { get; set; }
        public string ActionName { get; set; }
        public string Details { get; set; }
    }
}
