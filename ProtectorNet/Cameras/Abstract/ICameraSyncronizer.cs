/*
 * Reads cameras and groups from a third-party integrator. Both methods take an attempt limit and a
 * delay for failures, defaulting to 3 and 1000. Camera sync can be limited to given groups, which
 * pairs with SupportsGroups.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraSyncronizer
    {
        bool SupportsGroups { get; }

        Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator,
                      int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string>? groups = null);

        Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, IThirdPartyCameraIntegrator integrator,
                    int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000);

    }
}
