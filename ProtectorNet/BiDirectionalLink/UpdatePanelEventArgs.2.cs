/*
 * Payload asking one panel to be updated, carrying panel table version info alongside the MAC
 * address target.
 */
using ProtectorNet.ByteTable;
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public class UpdatePanelEventArgs : TargetPanelByEventArgs
    {
        public UpdatePanelEventArgs(
            Guid tenantId,
            int customerId,
            string macAddress,
            PanelTableVersionInfo version) : base(tenantId, customerId, macAddress)
        {
            Version = version;
        }

        /// <summary>
        /// Passed through unchanged from LocalWebServerLink.UpdatePanel.
        /// </summary>
        public PanelTableVersionInfo Version { get; }
    }
}
