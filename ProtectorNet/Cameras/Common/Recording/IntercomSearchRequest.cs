/*
 * Search parameters: integration type, address, optional credentials, and whether to skip the
 * model check.
 */
using ProtectorNet.Intercoms.Abstract;

namespace ProtectorNet.Cameras.Common.Recording
{
    public class IntercomSearchRequest
    {
        public IntercomIntegrationType Type { get; set; }
        public string Address { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool IgnoreModelCheck { get; set; }
    }
}
