/*
 * Contract for the gateway server: start its pipe loop, expose the current web-server RPC proxy,
 * and hold CA bytes.
 */
using ProtectorNet.Lockset.Schlage.Common;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    public interface ISchlageGatewayServer
    {
        IEngageWebServerLink WebServer { get; }

        Task Start();
        byte[] getCa();
        void setCa(byte[] caData);
    }
}
