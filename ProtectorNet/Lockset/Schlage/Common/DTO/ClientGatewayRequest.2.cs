/*
 * Carries a device serial number with request, method and body strings.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public class ClientGatewayRequest
    {
        public string SerialNumber { get; set; }
        public string Request { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
    }
}
