namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The vendor feature that must be licensed for the marked member to be offered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class VendorFeatureAttribute : Attribute
    {
        public VendorFeatureFlags Feature { get; }

        public VendorFeatureAttribute(VendorFeatureFlags feature)
        {
            Feature = feature;
        }
    }
}
