/*
 * Builds integration contexts by resolving the integration's registration from the shared resolver
 * and copying its descriptor, along with the caller's service provider, into a new context. The
 * instance-based method reuses the workflow instance's id as the correlation id. Every other
 * method starts a fresh random correlation id and fills in only the external ids that its use
 * needs.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow;

public sealed class LocksetIntegrationContextFactory : ILocksetIntegrationContextFactory
{
    private readonly LocksetIntegrationResolver _resolver;

    public LocksetIntegrationContextFactory(LocksetIntegrationResolver resolver) => _resolver = resolver;

    /// <summary>
    /// The context's CorrelationId is the instance's Id, so every context built from the same
    /// instance carries the same correlation id.
    /// </summary>
    public LocksetIntegrationContext CreateFromInstance(IServiceProvider sp, WorkflowInstance instance)
    {
        // The context takes its IntegrationKey from the instance rather than from reg.Key, unlike
        // the other methods.
        ILocksetIntegrationRegistration reg = _resolver.Resolve(instance.IntegrationKey);

        return new LocksetIntegrationContext
        {
            ServiceProvider = sp,
            Descriptor = reg.Descriptor,

            IntegrationKey = instance.IntegrationKey,
            GatewayExternalId = instance.GatewayExternalId,
            LocksetExternalId = instance.LocksetExternalId,

            CorrelationId = instance.Id
        };
    }

    /// <summary>
    /// This has the same body as CreateForQuery: the context gets no gateway or lockset id.
    /// </summary>
    public LocksetIntegrationContext CreateForInitConfig(IServiceProvider sp, IntegrationKey integrationKey)
    {
        var reg = _resolver.Resolve(integrationKey);
        return new LocksetIntegrationContext
        {
            ServiceProvider = sp,
            Descriptor = reg.Descriptor,
            IntegrationKey = reg.Key,
            CorrelationId = Guid.NewGuid()
        };
    }

    public LocksetIntegrationContext CreateForQuery(IServiceProvider sp, IntegrationKey integrationKey)
    {
        var reg = _resolver.Resolve(integrationKey);
        return new LocksetIntegrationContext
        {
            ServiceProvider = sp,
            Descriptor = reg.Descriptor,
            IntegrationKey = reg.Key,
            CorrelationId = Guid.NewGuid()
        };
    }

    /// <summary>
    /// The gateway id arrives as a string and is wrapped with ExternalRef.From, and
    /// LocksetExternalId stays unset.
    /// </summary>
    public LocksetIntegrationContext CreateForGateway(IServiceProvider sp, IntegrationKey integrationKey, string gatewayExternalId)
    {
        var reg = _resolver.Resolve(integrationKey);
        return new LocksetIntegrationContext
        {
            ServiceProvider = sp,
            Descriptor = reg.Descriptor,
            IntegrationKey = reg.Key,
            CorrelationId = Guid.NewGuid(),
            GatewayExternalId = ExternalRef.From(gatewayExternalId)
        };
    }
}
