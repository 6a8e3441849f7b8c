/*
 * Gives the status-refresh timing of an integration provider (the lockset integration worker's
 * DefaultStatusRefreshConfigProvider is one).
 */
namespace ProtectorNet.Lockset.Abstract.Status;

public interface IStatusRefreshConfigProvider
{
    StatusRefreshConfig Get(IntegrationKey provider);
}
