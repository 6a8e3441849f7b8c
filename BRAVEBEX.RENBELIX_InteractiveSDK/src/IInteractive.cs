using System;
using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    //
    // Provisioning interface.
    //
    // A master reference for all required provisioning like
    // cryptography, protocol and security containers.
    //
    /// <summary>
    /// Aggregates all other interfaces from this assembly
    /// </summary>
    public interface IInteractive : IComponent
    {
        // PRODUCT INFORMATION
        //
        /// <summary>
        /// Specifies the nature of the build that the assembly represents
        /// </summary>
        string ProductInfo
        {
            // Read-only string describing the kind of build this assembly is.
            get;
        }
        // VERSION INFORMATION
        //
        /// <summary>
        /// Specifies the version number of the build that the assembly represents.
        /// </summary>
        string VersionInfo
        {
            // Read-only. Report it together with ProductInfo to identify the build exactly.
            get;
        }

        // COMPONENT
        //
        /// <summary>
        /// License manager to pass 'precious' license key to the assembly.
        /// This key should be acquired from the technical support team.
        /// </summary>
        ILicenseManager LicenseManager
        {
            // Get-only. The key goes in through ILicenseManager.LicenseKey, which has no getter,
            // so a key once passed cannot be read back through these interfaces. A cipher from
            // CreateBlockCipher takes effect on a channel only when handed to
            // IChannel.SetBlockCipher.
            get;
        }

        // METHOD
        //
        // Creates an encryption and decryption component.
        // Use IChannel.SetBlockCipher to assign an IBlockCipher
        // to a component of IChannel type.
        //
        /// <summary>
        /// Creates a block cipher object per the specified format
        /// </summary>
        /// <param name="flgCipher">Block cipher encryption format</param>
        /// <returns>Object that implements the given encryption format</returns>
        IBlockCipher CreateBlockCipher(CipherType flgCipher);

        // METHOD
        //
        // Creates and returns a communication channel based on
        // the information given by the client.
        //
        /// <summary>
        /// Creates a communication channel as per the required protocol
        /// </summary>
        /// <param name="flgProtocol">protocol for the channel that the client requires</param>
        /// <returns>Channel object that implements the given protocol requirements</returns>
        IChannel CreateChannel(ProtocolType flgProtocol);

        // METHOD
        //
        // Creates a set of containers that enables the client to
        // obtain all security related data from the control panel
        // or peripheral.
        //
        /// <summary>
        /// Creates security base object based on the supplier protocol
        /// </summary>
        /// <param name="flgProtocol">protocol adherence requirement for the object</param>
        /// <returns>Object that can return access to all supported data containers</returns>
        ISecurityBase CreateSecurityBase ( ProtocolType flgProtocol );
        /// <summary>
        /// Creates access credentials object based on the access type requested
        /// </summary>
        /// <param name="flgCredentials">type of access credentials to be created</param>
        /// <returns>Object that can auto-supply security credentials for transactions with security provider</returns>
        IAccessCredentials CreateAccessCredentials ( AccessCredentialsType flgCredentials );
    }
}
