/*
 * Registers everything the integration needs in one call, which
 * DormaIntegrationModule.RegisterServices uses. Gateway HTTP access, the session manager,
 * normalizer, event-source factory and door commands are singletons. The config and gateway ports
 * are scoped, and the configuration provider is transient.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using System.Net.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public static class DormaIntegrationServiceCollectionExtensions
    {
        public static IServiceCollection AddDormaIntegration(this IServiceCollection services)
        {
            services.AddSingleton<ILocksetIntegrationRegistration, DormaRegistration>();

            // The named client "DormaKaba" gets a plain HttpClientHandler with no extra settings.
            services.AddHttpClient("DormaKaba")
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    return new HttpClientHandler();
                });

            services.AddSingleton<DormaHttpClient>();
            services.AddSingleton<DormaSessionManager>();

            services.AddScoped<ILocksetConfigPort, DormaConfigPort>();
            services.AddScoped<ILocksetGatewayPort, DormaGatewayPort>();
            services.AddScoped<ILocksetConfigApplyPort, DormaConfigApplyPort>();
            // global:: refers to a type declared outside any namespace.
            services.AddSingleton<IIntegrationDoorCommandPort, ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.DormaDoorCommandPort>();

            services.AddSingleton<DormaEventNormalizer>();
            // The interface resolves to the same singleton as the concrete registration, so both
            // names share one normalizer instance.
            services.AddSingleton<ILocksetEventNormalizer>(sp =>
                sp.GetRequiredService<DormaEventNormalizer>());

            services.AddSingleton<IDormaEventSourceFactory, DormaEventSourceFactory>();
            // Transient, so every resolve creates a new provider.
            services.AddTransient<DormaConfigProvider>();

            services.AddScoped<global::DormaSetDateTimeService>();

            return services;
        }
    }
}
