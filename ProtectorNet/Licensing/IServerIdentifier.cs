/*
 * Returns this server's identity, either plain or encrypted with a pass phrase and salt.
 */
using System.Security.Cryptography;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Licensing;

public interface IServerIdentifier
{
    ServerIdentity GetIdentity();

    string GetEncryptedIdentity(string passPhrase, string salt);    
}
