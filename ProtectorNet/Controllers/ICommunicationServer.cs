/*
 * Starts an asynchronous send of raw bytes through socket event args, and closes the socket behind
 * a panel session while passing the reason for the disconnection.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public interface ICommunicationServer
    {
        Task StartSend(SocketAsyncEventArgs sendEventArgs, byte[] toSend);
        Task CloseClientSocket(IGen1PanelSession e, PanelDisconnectionReason disconnectReason);

    }
}
