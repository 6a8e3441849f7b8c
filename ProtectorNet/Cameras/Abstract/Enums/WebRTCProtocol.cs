/*
 * Transport a WebRTC stream from a recording server is asked to use.
 */
namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum WebRTCProtocol
    {
    }
}
