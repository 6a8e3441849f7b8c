/*
 * Describes an account whose Id the GenerateAPIKey extension formats into the key and which stores
 * the resulting key, verifier and expiry.
 */
using System;

namespace ProtectorNet.APIKeyHelpers;

public interface IAPIKeyUser
{
    int Id { get; }

    byte[] ServiceAccountKey { get; set; }
    byte[] ServiceAccountVerifier { get; set; }
    DateTime? ServiceAccountValidTo { get; set; }
    bool HasServiceAccount {  get; }
}
