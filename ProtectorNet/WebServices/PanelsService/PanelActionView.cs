using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// One action of a panel as QueryPanelActions lists it: the action's settings and the input, user, reader or
    /// triple swipe that triggers it.
    /// </summary>
    public class PanelActionView
    {
        public int Id { get; set; }
        public PanelActionCode ActionType { get; set; }
        public PanelActionCondition Condition { get; set; }
        public int? Target { get; set; }
        public int? Param1 { get; set; }
        public int? Param2 { get; set; }
        public int? ConditionTarget { get; set; }
        public int? LinkedActionIndex { get; set; }
        public bool ActionStartReport { get; set; }
        public bool ActionFinishReport { get; set; }
        public bool ActionOnly { get; set; }
        public PanelActionSource SourceType { get; set; }
        public string SourceDesc { get; set; }
        public int SourceId { get; set; }
        public string SourceName { get; set; }
    }
}
