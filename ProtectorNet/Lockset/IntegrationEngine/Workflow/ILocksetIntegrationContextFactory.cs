/*
 * Builds a LocksetIntegrationContext from a service provider in four ways: rebuilt from a
 * persisted workflow instance, or fresh from an integration key for config initialization, a
 * query, or one gateway.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow;

using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public interface ILocksetIntegrationContextFactory
{
    LocksetIntegrationContext CreateFromInstance(IServiceProvider sp, WorkflowInstance instance);
    LocksetIntegrationContext CreateForInitConfig(IServiceProvider sp, IntegrationKey integrationKey);
    LocksetIntegrationContext CreateForQuery(IServiceProvider sp, IntegrationKey integrationKey);
    LocksetIntegrationContext CreateForGateway(IServiceProvider sp, IntegrationKey integrationKey, string gatewayExternalId);
}
