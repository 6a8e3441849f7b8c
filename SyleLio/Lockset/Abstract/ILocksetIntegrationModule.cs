/*
 * Module contract: it registers services into a collection first, then starts them once a provider
 * has been built.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Lockset.Abstract;

public interface ILocksetIntegrationModule
{
    void RegisterServices(IServiceCollection services);
    Task StartServicesAsync(IServiceProvider services, CancellationToken ct);
}
