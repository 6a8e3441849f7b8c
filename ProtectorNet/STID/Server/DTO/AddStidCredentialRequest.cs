/*
 * Carries the fields needed to create a mobile credential: the card's name and number, its vendor
 * site and an optional configuration.
 */
namespace ProtectorNet.STID.Server.DTO;

public class AddStidCredentialRequest {
    public string Name { get; set; }
    public string CardNumber { get; set; }
    public long? ConfigurationId { get; set; }
    public long StidSiteId { get; set; }
    public string SecurityCode { get; set; }
    public string Transferable { get; set; }
    public bool? VisitorTimeZone { get; set; }
}
