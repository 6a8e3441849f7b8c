namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The placeholder text of an input field, given as a key of a resource class (mostly Lang.InputInfo).
    /// </summary>
    public class PlaceHolderAttribute : Attribute
    {
        public Type ResourceType { get; }
        public string ResourceKey { get; }

        public PlaceHolderAttribute(Type resourceType, string resourceKey)
        {
            ResourceType = resourceType;
            ResourceKey = resourceKey;
        }
    }
}
