/*
 * Supplies per-entity feature bitmasks, loaded per tenant and refreshed per panel or door;
 * HasFeature relies on the long overload returning false when nothing is cached.
 */
namespace ProtectorNet.StatusManager.Abstract
{
    public interface IDeviceFeatureCache
    {
        Task StartAsync();
        Task LoadTenant(Guid tenantId);
        bool TryGetFeatures<T>(IStatusEntity statusEntity, out T features)
            where T: struct;
        bool TryGetFeatures(IStatusEntity statusEntity, out long features);

        Task UpdatePanelFeaturesAsync(Guid tenantId, int panelId);
        Task UpdateDoorFeaturesAsync(Guid tenantId, int doorId);
    }
}
