/*
 * Addresses one panel within a tenant by MAC address. Base for the single-panel requests.
 */
namespace ProtectorNet.BiDirectionalLink;

public class TargetPanelByEventArgs : LinkEventArgsBase
{
    public string MacAddress { get; }
    public TargetPanelByEventArgs(Guid tenantId, string macAddress) : base(tenantId) 
    { 
        MacAddress = macAddress;
    }
}
