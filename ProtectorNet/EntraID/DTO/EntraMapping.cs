/*
 * One entry of an Entra ID configuration's user mapping (stored as a JSON list in UserMapping): the
 * Entra user attribute whose value fills the custom field with the given id.
 */
namespace ProtectorNet.EntraID.DTO;

public class EntraMapping
{
    public int CustomId { get; set; }
    public string EntraAttribute { get; set; }
}
