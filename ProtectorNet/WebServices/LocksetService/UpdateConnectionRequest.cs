/*
 * New connection settings for an integration; every field is nullable, and MqttPort is text.
 */
namespace ProtectorNet.WebServices.LocksetService;

public class UpdateConnectionRequest
{
    public string? BaseUrl { get; set; }
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? MqttPort { get; set; }
}
