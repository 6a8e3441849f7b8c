/*
 * Picks one hardware identifier for this server and tags it with its kind: the CPU id first, then
 * the disk id, then the MAC address. The first source that returns a non-empty value wins, so the
 * identity changes if a source with higher priority becomes readable. If all three sources are
 * empty, it throws.
 */
using System;
using System.Net.NetworkInformation;
using ProtectorNet.CommonActors;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedServerIdentifier : IServerIdentifier
    {
        public ServerIdentity GetIdentity()
        {
            var cpuId = NetworkingHelper.GetCPUId();
            if (!string.IsNullOrEmpty(cpuId))
                return new ServerIdentity
                {
                    Type = ServerIdentityType.CPUId,
                    Identifier = cpuId
                };

            var vlId =  NetworkingHelper.GetHDId();
            if (!string.IsNullOrEmpty(vlId))
                return new ServerIdentity
                {
                    Type = ServerIdentityType.HDID,
                    Identifier = vlId
                };

            var macAddress = NetworkingHelper.GetMac();
            if (!string.IsNullOrEmpty(macAddress))
                return new ServerIdentity
                {
                    Type = ServerIdentityType.Mac,
                    Identifier = macAddress
                };

            throw new NotImplementedException("Unable to identify server");
        }
    }
}
