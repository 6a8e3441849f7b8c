/*
 * Attaches a package's limits and feature switches to enum fields such as FeatureSelection
 * members, set through the positional constructor.
 */
namespace ProtectorNet.Licensing;

[AttributeUsage(AttributeTargets.Field)]
public class PackageOptionsAttribute : Attribute
{
    public int FeatureGroups { get; }
    public int TotalControllers { get; set; }
    public bool SupportsDoors { get; set; }
    public int ElevatorsSupported { get; set; }
    public bool SupportsIO { get; set; }
    public int CamerasSupported { get; set; }
    public int NumberOfPartitions { get; set; }
    public bool SupportsLDAP { get; set; }
    public bool SupportsMonitoredDoors { get; set; }

    /// <summary>
    /// The argument order must match the values listed on each FeatureSelection member.
    /// numberOfAllowedFeatures is stored as FeatureGroups, the only property without a setter.
    /// </summary>
    public PackageOptionsAttribute(int numberOfAllowedFeatures,
        int totalControllers, 
        bool supportsDoors,
        int elevatorsSupported,
        bool supportsIO,
        int camerasSupported,
        int numberOfPartitions,
        bool supportsLDAP,
        bool supportsMonitoredDoors)
    {
        FeatureGroups = numberOfAllowedFeatures;
        TotalControllers = totalControllers;
        SupportsDoors = supportsDoors;
        ElevatorsSupported = elevatorsSupported;
        SupportsIO = supportsIO;
        CamerasSupported = camerasSupported;
        NumberOfPartitions = numberOfPartitions;
        SupportsLDAP = supportsLDAP;
        SupportsMonitoredDoors = supportsMonitoredDoors;
    }
}
