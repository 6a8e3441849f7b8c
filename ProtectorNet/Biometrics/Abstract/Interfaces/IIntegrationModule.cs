/*
 * A biometric integration: the services it registers with the host, and what it starts once the
 * application is built.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IIntegrationModule
    {
        void RegisterServices(IServiceCollection services);
        Task StartServicesAsync(IApplicationBuilder app);
    }
}
