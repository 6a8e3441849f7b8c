/*
 * Contract for a UDP session with an identifier that asynchronously processes received bytes and
 * returns a bool.
 */
using System.Threading.Tasks;

namespace ProtectorNet.UDPServer;

public interface IUDPSession
{
    public string Id { get; }

    public Task<bool> ProcessReceivedData(byte[] data);
}
