/*
 * Base for the link event payloads, holding the tenant and customer that a request is scoped to.
 */
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public abstract class LinkEventArgsBase : EventArgs
    {
        public LinkEventArgsBase(Guid tenantId, int customerId)
        {
            CustomerId = customerId;
            TenantId = tenantId;
        }

        public Guid TenantId { get; }
        public int CustomerId { get; }
    }
}
