/*
 * Holds one proxied input channel's id and whether it is online.
 */
namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    public class InputProxyChannelStatus
    {
        public int id { get; set; }

        public bool online { get; set; }
    }
}
