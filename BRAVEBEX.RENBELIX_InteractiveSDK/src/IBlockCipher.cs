using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    // This component enables the encryption and decryption
    // of session initiation protocol received by the product.
    //
    // NOTE: Developer is responsible for implementing all cryptography
    //       related methods according to the specifications provided
    //       in ISDKUserGuide.pdf for using this interface.
    //
    /// <summary>
    /// Block cipher is used for encrypting or decrypting outgoing and incoming session packets
    /// </summary>
    public interface IBlockCipher : IComponent
    {
        /// <summary>
        /// Key size of the block cipher
        /// </summary>
        uint KeySize
        {
            // Read-only here, so the implementation alone fixes the key size. The Encrypt and
            // Decrypt key buffers must agree with it.
            get;
        }
        /// <summary>
        /// Block size of the cipher
        /// </summary>
        uint BlockSize
        {
            // Read-only. Data passed to Encrypt and Decrypt is processed in blocks of this size.
            get;
        }

        // Method to implement encryption of session initiation protocol
        //
        /// <summary>
        /// Encrypts the given data block using the supplied keys
        /// </summary>
        /// <param name="bufKey">Key supplied by the security provider</param>
        /// <param name="bufIV">Initialization vector supplied by security provider</param>
        /// <param name="bufToEncrypt">Data to encrypt</param>
        /// <returns>Encrypted data</returns>
        byte[] Encrypt(byte[] bufKey, byte[] bufIV, byte[] bufToEncrypt);

        // Method to implement decryption of session initiation protocol
        //
        /// <summary>
        /// Decrypts the given data block using the supplied keys
        /// </summary>
        /// <param name="bufKey">Key supplied by the security provider</param>
        /// <param name="bufIV">Initialization vector supplied by security provider</param>
        /// <param name="bufToDecrypt">Data to decrypt</param>
        /// <returns>Decrypted data</returns>
        byte[] Decrypt(byte[] bufKey, byte[] bufIV, byte[] bufToDecrypt);
    }
}
