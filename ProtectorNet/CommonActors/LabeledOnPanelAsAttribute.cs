namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The label printed on the panel for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LabeledOnPanelAsAttribute : Attribute
    {
        public string Label { get; }

        public LabeledOnPanelAsAttribute(string label)
        {
            Label = label;
        }
    }
}
