/*
 * Contract that records unknown panels, either from a prelogin command or from an Engage gateway's
 * address and serial. It links and unlinks MAC addresses and tenants, and lists the tracked panels
 * for each tenant.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers;

public interface IUnknownPanelTracker
{
    UnknownPanelConfig Config { get; }
    UnknownPanel Track(PreLoginPanelCommand preLogin, string model);
    UnknownPanel TrackEngageGateway(string iPAddress, string serialNumber, Guid TenantId);
    void Associate(string macAddress, Guid tenant);
    void Associate(IEnumerable<string> macAddresses, Guid tenant);
    void Unassociate(Guid tenant);
    void Unassociate(string macAddress);
    void Remove(string macAddress);
    List<UnknownPanel> GetPanels(Guid tenantId);
}
