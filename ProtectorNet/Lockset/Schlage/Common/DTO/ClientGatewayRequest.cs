/*
 * Carries a serial number plus request, method and body strings for a gateway call, with no
 * behaviour of its own.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public class ClientGatewayRequest
    {
        public String SerialNumber { get; set; }
        public String Request { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
    }
}
