using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Specifies the kind of data container
    /// </summary>
    public enum DataContainer
    {
        /// <summary>
        /// Unknown container
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Represents a partition
        /// </summary>
        Partition,
        /// <summary>
        /// Represents a zone
        /// </summary>
        Zone,
        /// <summary>
        /// Represents a virtual zone
        /// </summary>
        VirtualZone,
        /// <summary>
        /// Represents programming information
        /// </summary>
        ProgrammingInformation,
        /// <summary>
        /// Represents key press information
        /// </summary>
        KeyPressedInformation,
        /// <summary>
        /// Represents LCD update information
        /// </summary>
        LCDUpdateInformation,
        /// <summary>
        /// Represents LCD cursor information
        /// </summary>
        LCDCursorInformation,
        /// <summary>
        /// Represents LED status information
        /// </summary>
        LEDStatusInformation,
        /// <summary>
        /// Represents buzzer information
        /// </summary>
        BuzzerInformation,
        /// <summary>
        /// Represents an access code object
        /// </summary>
        AccessCode,
        /// <summary>
        /// Represents a system manager object
        /// </summary>
        SystemManager,
        // Names of the newer SDK surface that the bridge calls.
        None = Unknown,
    }
    // This component enables provisioning for containers that
    // bear specific data of the product.
    //
    /// <summary>
    /// Contains data specific to SDK internal subroutines
    /// </summary>
    public interface IDataContainer : IComponent
    {
        /// <summary>
        /// Gets the type of this data container
        /// </summary>
        DataContainer ContainerType
        {
            // Values follow declaration order from Unknown = 0, so AccessCode is 10 and
            // SystemManager is 11. Inserting a member earlier shifts every later number. The
            // container base classes report Unknown until they set their own kind.
            get;
        }
    }
}
