/*
 * Contract for a UDP server that is started on a given address and port, then stopped.
 */
using System.Net;

namespace ProtectorNet.UDPServer
{
    public interface IUDPServer
    {
        void Start(IPAddress address, int port);

        void Stop();
    }
}
