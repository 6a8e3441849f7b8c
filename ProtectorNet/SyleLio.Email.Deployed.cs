/*
 * Registers DeployedEmailConfigManager as one shared IEmailConfigManager, so its in-memory cache
 * lasts for the application's lifetime and serves all callers.
 */
using ProtectorNet.EmailConfig;
using ProtectorNet.EmailConfig.Deployed;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet;

public static partial class DIExtensions
{
    public static IServiceCollection AddDeployedEmail(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IEmailConfigManager, DeployedEmailConfigManager>();
        return serviceCollection;
    }
}
