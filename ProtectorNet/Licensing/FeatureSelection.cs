/*
 * Lists licence packages and add-ons as distinct bit values. Each package tier carries its limits
 * as a PackageOptions attribute, while the add-on and hosted values carry none.
 */
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.Licensing
{
    /// <summary>
    /// Each non-zero value is a single bit, so several selections fit in one value by bitwise OR.
    /// Large at 0x100 sits above the add-on bits rather than next to the other tiers.
    /// </summary>
    public enum FeatureSelection
    {
        /// <summary>
        /// The zero value still allows 40 controllers with doors. Every other count is 0 and every
        /// other support flag is false.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: 0,
                    totalControllers: 40,
                    supportsDoors: true,
                    elevatorsSupported: 0,
                    supportsIO: false,
                    camerasSupported: 0,
                    numberOfPartitions: 0,
                    supportsLDAP: false,
                    supportsMonitoredDoors: false)]
        NoFeatures = 0,

        /// <summary>
        /// Keeps the 40-controller limit of NoFeatures but turns on elevators, I/O, 40 cameras, one
        /// partition, LDAP and monitored doors, with no allowed features.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: 0,
                    totalControllers: 40,
                    supportsDoors: true,
                    elevatorsSupported: int.MaxValue,
                    supportsIO: true,
                    camerasSupported: 40,
                    numberOfPartitions: 1,
                    supportsLDAP: true,
                    supportsMonitoredDoors: true)]
        Essentials = 0x1,

        /// <summary>
        /// Doubles controllers and cameras to 80, allows 5 partitions and permits 2 features.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: 2,
                    totalControllers: 80,
                    supportsDoors: true,
                    elevatorsSupported: int.MaxValue,
                    supportsIO: true,
                    camerasSupported: 80,
                    numberOfPartitions: 5,
                    supportsLDAP: true,
                    supportsMonitoredDoors: true)]
        Small = 0x2,

        /// <summary>
        /// 120 controllers and cameras, 20 partitions and 4 features.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: 4,
                    totalControllers: 120,
                    supportsDoors: true,
                    elevatorsSupported: int.MaxValue,
                    supportsIO: true,
                    camerasSupported: 120,
                    numberOfPartitions: 20,
                    supportsLDAP: true,
                    supportsMonitoredDoors: true)]
        Mid = 0x4,

        /// <summary>
        /// Sets every count to int.MaxValue, the largest value the attribute can hold.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: int.MaxValue,
                    totalControllers: int.MaxValue,
                    supportsDoors: true,
                    elevatorsSupported: int.MaxValue,
                    supportsIO: true,
                    camerasSupported: int.MaxValue,
                    numberOfPartitions: int.MaxValue,
                    supportsLDAP: true,
                    supportsMonitoredDoors: true)]
        Enterprise = 0x8,

        /// <summary>
        /// These four add-on bits, 0x10 to 0x80, have no PackageOptions, so they carry no limits of
        /// their own.
        /// </summary>
        MultiCardFormat = 0x10,
        Additional5Partitions = 0x20,
        Additional10Partitions = 0x40,
        Additional20Partitions = 0x80,

        /// <summary>
        /// Its limits fall between Mid and Enterprise: 240 controllers and cameras and 40
        /// partitions. It allows the same 4 features as Mid.
        /// </summary>
        [PackageOptions(numberOfAllowedFeatures: 4,
                    totalControllers: 240,
                    supportsDoors: true,
                    elevatorsSupported: int.MaxValue,
                    supportsIO: true,
                    camerasSupported: 240,
                    numberOfPartitions: 40,
                    supportsLDAP: true,
                    supportsMonitoredDoors: true)]
        Large = 0x100,

        /// <summary>
        /// The hosted (cloud) product, which no key sells.
        /// </summary>
        Obsidian = 0x200
    }
}
