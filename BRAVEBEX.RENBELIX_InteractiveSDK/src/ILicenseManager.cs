using System.ComponentModel;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Component helps to pass the license key to the assembly
    /// </summary>
    public interface ILicenseManager : IComponent
    {
        /// <summary>
        /// Sets a valid license key of up-to 512 ASCII characters.
        /// </summary>
        byte[] LicenseKey
        {
            // Write-only, so the key cannot be read back through this interface.
            set;
        }
    }
}
