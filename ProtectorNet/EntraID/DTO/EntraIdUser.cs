/*
 * A directory user as the member lists show it.
 */
namespace ProtectorNet.EntraID.DTO;

public class EntraIdUser
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
}
