/*
 * Targets one panel by MAC address within a tenant and customer; the single-panel payloads derive
 * from it.
 */
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public class TargetPanelByEventArgs : LinkEventArgsBase
    {
        public TargetPanelByEventArgs(Guid tenantId, int customerId, string macAddress)
            : base(tenantId, customerId)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }
}
