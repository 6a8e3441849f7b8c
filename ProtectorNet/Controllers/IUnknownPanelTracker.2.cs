/*
 * Tracks unknown panels, created either from a prelogin command and model string or from an engage
 * gateway's IP address, serial number and tenant. Panels are associated with a tenant one MAC at a
 * time or in bulk, unassociated by tenant or by MAC, removed by MAC, and listed per tenant.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Concurrent;
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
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
}
