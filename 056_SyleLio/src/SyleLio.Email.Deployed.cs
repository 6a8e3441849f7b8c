using SyleLio.EmailConfig;
using SyleLio.EmailConfig.Deployed;
using Microsoft.Extensions.DependencyInjection;

namespace SyleLio;

public static class DIExtensions
{
    public static IServiceCollection AddDeployedEmail(this IServiceCollection serviceCollection)
    {
        // Registered as a singleton so the per-tenant cache lasts for the process lifetime.
        serviceCollection.AddSingleton<IEmailConfigManager, DeployedEmailConfigManager>();
        return serviceCollection;
    }
}
