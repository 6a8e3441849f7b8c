/*
 * Identifies the server by trying the CPU id, then the disk id, then the MAC address, and returns
 * the first non-empty one with its type. When all three are empty it throws
 * NotImplementedException. The encrypted form joins type and identifier and encrypts them with the
 * given passphrase and salt.
 */
using System;

namespace ProtectorNet.Licensing.Cloud
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.NetworkingHeleprs;
    using ProtectorNet.Security;
    using System.Text;

    public class CloudServerIdentifier : IServerIdentifier
    {
        public ServerIdentity GetIdentity()
        {
            string cpu = NetworkingHelper.GetCPUId();

            if (!string.IsNullOrEmpty(cpu))
                return new ServerIdentity { Type = ServerIdentityType.CPU, Identifier = cpu };
            else
            {
                string hd = NetworkingHelper.GetHDId();

                if (!string.IsNullOrEmpty(hd))
                    return new ServerIdentity { Type = ServerIdentityType.HD, Identifier = hd };
                else
                {
                    string mac = NetworkingHelper.GetMac() ?? "";

                    if (!string.IsNullOrEmpty(mac))
                        return new ServerIdentity { Type = ServerIdentityType.MAC, Identifier = mac };
                    else
                        throw new NotImplementedException("Unable to identify server");
                }
            }
        }

        public string GetEncryptedIdentity(string passPhrase, string salt)
        {
            var identity = this.GetIdentity();

            // Type is written by its enum name, so a CPU identity becomes "CPU:" followed by the
            // identifier before it is encrypted.
            return RijndaelEncrypter.Encrypt(Encoding.UTF8.GetBytes($"{identity.Type}:{identity.Identifier}"), passPhrase, salt);
        }
    }
}
