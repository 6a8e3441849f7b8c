/*
 * Asks the panel at one MAC address to update. It carries the panel table version info that the
 * web side supplied.
 */
using ProtectorNet.ByteTable;

namespace ProtectorNet.BiDirectionalLink;

public class UpdatePanelEventArgs : TargetPanelByEventArgs
{
    public PanelTableVersionInfo Version { get; }

    public UpdatePanelEventArgs(Guid tenantId, string macAddress, PanelTableVersionInfo version) : base(tenantId, macAddress) 
    { 
        Version = version;
    }
}
