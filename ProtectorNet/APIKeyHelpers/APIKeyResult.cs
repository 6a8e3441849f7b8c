/*
 * Holds the formatted key to hand out, the private key bytes, the verifier bytes and the expiry.
 */
using System;

namespace ProtectorNet.APIKeyHelpers;

public struct APIKeyResult
{
    public byte[] AccountKey { get; set; }

    public DateTime ValidTo { get; set; }

    public byte[] VerifierContent { get; set; }
    
    public string KeyFormatted { get; set; }
}
