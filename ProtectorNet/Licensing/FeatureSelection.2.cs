/*
 * Lists license packages and add-ons as distinct bit values, so several can be combined in one
 * value.
 */
namespace ProtectorNet.Licensing;

/// <summary>
/// The big bag 'o features available in a license.
/// </summary>
public enum FeatureSelection
{
    /// <summary>
    /// Package members carry PackageOptions in constructor order: feature groups, controllers,
    /// doors, elevators, IO, cameras, partitions, LDAP and monitored doors. The add-on members
    /// carry no PackageOptions.
    /// </summary>
    [PackageOptions(0, 40, true, 0, false, 0, 0, false, false)]
    NoFeatures = 0b0000_0000_0000,

    [PackageOptions(0, 40, true, int.MaxValue, true, 40, 1, true, true)]
    Essentials = 0b0000_0000_0001,

    [PackageOptions(2, 80, true, int.MaxValue, true, 80, 5, true, true)]
    Small = 0b0000_0000_0010,

    [PackageOptions(4, 120, true, int.MaxValue, true, 120, 20, true, true)]
    Mid = 0b0000_0000_0100,

    [PackageOptions(int.MaxValue, int.MaxValue, true, int.MaxValue, true, int.MaxValue, int.MaxValue, true, true)]
    Enterprise = 0b0000_0000_1000,

    MultiCardFormat = 0b0000_0001_0000,
    Additional5Partitions = 0b0000_0010_0000,
    Additional10Partitions = 0b0000_0100_0000,
    Additional20Partitions = 0b0000_1000_0000,

    [PackageOptions(4, 240, true, int.MaxValue, true, 240, 40, true, true)]
    Large = 0b0001_0000_0000,
}
