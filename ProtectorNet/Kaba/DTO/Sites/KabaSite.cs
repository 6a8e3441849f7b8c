/*
 * A site as the lock vendor's cloud API returns it.
 */
namespace ProtectorNet.Kaba.DTO.Sites;

public class KabaSite
{
}
