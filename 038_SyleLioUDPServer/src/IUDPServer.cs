using System.Net;

namespace SyleLio.UDPServer
{
    public interface IUDPServer
    {
        void Start(IPAddress address, int port);

        void Stop();
    }
}
