/*
 * Sets software inputs on or off. One boolean state is applied to input indices grouped by panel
 * MAC.
 */
namespace ProtectorNet.BiDirectionalLink
{
    public class SetSoftwareInputsEventArgs : LinkEventArgsBase
    {
        public Dictionary<string, List<int>> InputsByPanelMac { get; }
        /// <summary>
        /// This property has a public setter, unlike the other link properties. If a handler
        /// changes it, later handlers of the same event see the new value.
        /// </summary>
        public bool State { get; set; }
        public SetSoftwareInputsEventArgs(Guid tenantId, bool state, Dictionary<string, List<int>> inputs) : base(tenantId)
        {
            this.State = state;
            this.InputsByPanelMac = inputs;
        }
    }
}
