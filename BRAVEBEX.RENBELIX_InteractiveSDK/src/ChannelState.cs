using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Protocol channel state enumeration
    /// </summary>
    public enum ChannelState
    {
        /// <summary>
        /// Channel is not configured
        /// </summary>
        None = unchecked((int)( 0x00000000 )),
        /// <summary>
        /// Companion is compatible
        /// </summary>
        Session_Handshake_Exchanged = unchecked((int)( 0x00010000 )),
        /// <summary>
        /// Incoming traffic encryption is using session base encryption
        /// </summary>
        Incoming_Traffic_Encrypted = unchecked((int)(0x00020000)),
        /// <summary>
        /// Outgoing traffic encryption is using session base encryption
        /// </summary>
        Outgoing_Traffic_Encrypted = unchecked((int)(0x00040000)),
        /// <summary>
        /// Connected device is supported by current protocol implementation
        /// </summary>
        Product_Is_Supported = unchecked((int)(0x00080000)),
        /// <summary>
        /// Channel has been closed
        /// </summary>
        Channel_Is_Closing = unchecked ( (int)( 0x80000000 ) ),
        // Names of the newer SDK surface that the bridge calls.
        Authenticated = Session_Handshake_Exchanged,
    }
}
