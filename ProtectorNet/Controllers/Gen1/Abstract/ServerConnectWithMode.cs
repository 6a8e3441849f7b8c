/*
 * Byte-backed server connection method: Automatic 0, IPAddress 1, HostName 2.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ServerConnectWithMode : byte
    {
        Automatic,
        IPAddress,
        HostName
    }
}
