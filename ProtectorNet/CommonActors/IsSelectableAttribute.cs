namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Whether a client may pick this enum member; members without the attribute may be picked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IsSelectableAttribute : Attribute
    {
        public bool Selectable { get; }

        public IsSelectableAttribute(bool selectable)
        {
            Selectable = selectable;
        }
    }
}
