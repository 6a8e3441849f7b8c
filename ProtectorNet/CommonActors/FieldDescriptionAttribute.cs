namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The description of an input field, given as a key of a resource class (mostly Lang.InputInfo).
    /// </summary>
    public class FieldDescriptionAttribute : Attribute
    {
        public Type ResourceType { get; }
        public string ResourceKey { get; }

        public FieldDescriptionAttribute(Type resourceType, string resourceKey)
        {
            ResourceType = resourceType;
            ResourceKey = resourceKey;
        }
    }
}
