/*
 * Registers the deployed e-mail configuration manager as the one shared IEmailConfigManager, so
 * its per-tenant cache lasts as long as the service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.EmailConfig;
using ProtectorNet.EmailConfig.Deployed;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddDeployedEmail(
            this IServiceCollection serviceCollection)
        {
            serviceCollection
                .AddSingleton<IEmailConfigManager,
                    DeployedEmailConfigManager>();

            return serviceCollection;
        }
    }
}
