using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Enumeration list of supported ciphers
    /// </summary>
    public enum CipherType
    {
        /// <summary>
        /// Pre-determined encryption method
        /// </summary>
        Unknown		= 0,
        /// <summary>
        /// 128-bit AES cipher
        /// </summary>
        ITV2_AES128	= 1,
        // Names of the newer SDK surface that the bridge calls.
        InnerActiveStandardsCipher = ITV2_AES128,
    };
}
