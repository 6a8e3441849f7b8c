/*
 * Holds the input for adding a credential; only StidSiteId is non-nullable, so it always has a
 * value, zero when unset.
 */
namespace ProtectorNet.STID.Server.DTO
{
    public class AddStidCredentialRequest
    {
        public string? Name { get; set; }
        public string? CardNumber { get; set; }
        public long? ConfigurationId { get; set; }
        public long StidSiteId { get; set; }
        public long? SecurityCode { get; set; }
        public string? Transferable { get; set; }
        public bool? VisitorTimeZone { get; set; }
    }
}
