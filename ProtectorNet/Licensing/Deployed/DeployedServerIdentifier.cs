/*
 * Identifies this server by the first hardware id available: CPU id, then disk id, then MAC
 * address. It can also encrypt that identity. Addon keys are bound to the returned Identifier, so
 * this order decides which id a key must match.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Security;
using System;
using System.Text;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedServerIdentifier : IServerIdentifier
    {
        public ServerIdentity GetIdentity()
        {
            // Each source is tried only when the one before gave null or empty; if all fail, an
            // exception is thrown.
            string identifier = NetworkingHelper.GetCPUId();
            if (!string.IsNullOrEmpty(identifier))
                return new ServerIdentity() { Type = ServerIdentityType.CPU, Identifier = identifier };
            identifier = NetworkingHelper.GetHDId();
            if (!string.IsNullOrEmpty(identifier))
                return new ServerIdentity() { Type = ServerIdentityType.HD, Identifier = identifier };
            identifier = NetworkingHelper.GetMac();
            if (!string.IsNullOrEmpty(identifier))
                return new ServerIdentity() { Type = ServerIdentityType.MAC, Identifier = identifier };

            throw new NotImplementedException("Unable to identify server");
        }

        public string GetEncryptedIdentity(string passPhrase, string salt)
        {
            ServerIdentity identity = GetIdentity();
            // The plaintext is the identity type name and identifier joined by a colon, encrypted
            // with the given pass phrase and salt.
            return RijndaelEncrypter.Encrypt(Encoding.UTF8.GetBytes($"{identity.Type}:{identity.Identifier}"), passPhrase, salt);
        }
    }
}
