/*
 * Sends raw bytes through a given SocketAsyncEventArgs, and closes a panel session's socket with a
 * disconnection reason.
 */
using System.Net.Sockets;

namespace ProtectorNet.Controllers
{
    public interface ICommunicationServer
    {
        Task StartSend(SocketAsyncEventArgs sendEventArgs, byte[] toSend);

        Task CloseClientSocket(IGen1PanelSession e, Gen1.Abstract.PanelDisconnectionReason disconnectReason);
    }
}
