/*
 * Base for every link request. It fixes the tenant that the request is aimed at.
 */
namespace ProtectorNet.BiDirectionalLink;

public abstract class LinkEventArgsBase : EventArgs
{
    public Guid TenantId { get; }

    public LinkEventArgsBase(Guid tenantId)
    {
        TenantId = tenantId;
    }
}
