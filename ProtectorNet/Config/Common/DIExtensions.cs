/*
 * Registers the configuration objects as singletons and returns each one so the caller can chain
 * them. The path locator feeds the settings manager, which then loads each service's options. Each
 * instance is built once at registration, so the options reflect the settings files as they were
 * when the container was set up.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Config.Common
{
    public static class DIExtensions
    {
        /// <summary>
        /// Always registers the installed layout, whatever the environment. Because the variable is
        /// typed IPathLocator, AddSingleton registers it under that interface.
        /// </summary>
        public static IPathLocator AddPathLocator(this IServiceCollection serviceCollection)
        {
            IPathLocator pathLocator = null;
            pathLocator = new DeployedPathLocator();
            serviceCollection.AddSingleton(pathLocator);
            return pathLocator;
        }

        /// <summary>
        /// Call after AddPathLocator, passing the locator it returned; the manager is registered as
        /// ISettingsManager.
        /// </summary>
        public static ISettingsManager AddSettingsManager(this IServiceCollection serviceCollection, IPathLocator pathLocator)
        {
            ISettingsManager settingsManager = null;
            settingsManager = new FileSettingsManager(pathLocator);
            serviceCollection.AddSingleton(settingsManager);
            return settingsManager;
        }

        /// <summary>
        /// Loads the settings now and registers the object under its concrete options type; the
        /// other Add...Options methods follow the same pattern.
        /// </summary>
        public static WebServerOptions AddWebServerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settings = settingsManager.LoadWebServer();
            serviceCollection.AddSingleton(settings);
            return settings;
        }

        public static SystemManagerOptions AddSystemManagerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settings = settingsManager.LoadSystemManager();
            serviceCollection.AddSingleton(settings);
            return settings;
        }
        public static SchlageServerOptions AddSchlageServerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settings = settingsManager.LoadSchlageServer();
            serviceCollection.AddSingleton(settings);
            return settings;
        }

        public static RENBELIXServerOptions AddRENBELIXServerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settings = settingsManager.LoadRENBELIXServer();
            serviceCollection.AddSingleton(settings);
            return settings;
        }
    }
}
