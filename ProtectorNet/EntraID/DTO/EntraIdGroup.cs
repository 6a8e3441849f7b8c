/*
 * A directory group as the group search and lookup list it.
 */
namespace ProtectorNet.EntraID.DTO;

public class EntraIdGroup
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}
