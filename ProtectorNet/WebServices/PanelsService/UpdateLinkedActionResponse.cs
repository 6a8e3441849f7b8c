namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The answer to a linked action's update: whether the chain was changed (an action added or removed), and the
    /// parent action's next action.
    /// </summary>
    public class UpdateLinkedActionResponse
    {
        public bool Refresh { get; set; }
        public int? LinkedActionId { get; set; }
    }
}
