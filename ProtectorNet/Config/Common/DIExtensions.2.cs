/*
 * Registers the path locator, the settings manager and three options objects as singletons, and
 * returns each one so the caller can pass it to the next step. The parameters force an order:
 * AddPathLocator comes first, its result feeds AddSettingsManager, and that manager is needed by
 * each options method. Each instance is built and each options object is loaded when the method is
 * called.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Config.Common
{
    public static class DIExtensions
    {
        /// <summary>
        /// This always builds a DeployedPathLocator. The static type is IPathLocator, so the
        /// singleton resolves as IPathLocator.
        /// </summary>
        public static IPathLocator AddPathLocator(this IServiceCollection serviceCollection)
        {
            IPathLocator pathLocator = null;
            
            pathLocator = new DeployedPathLocator();
            
            serviceCollection.AddSingleton(pathLocator);

            return pathLocator;
        }

        public static ISettingsManager AddSettingsManager(this IServiceCollection serviceCollection, IPathLocator pathLocator)
        {
            ISettingsManager settingsManager = null;

            settingsManager = new FileSettingsManager(pathLocator);

            serviceCollection.AddSingleton(settingsManager);

            return settingsManager;
        }

        /// <summary>
        /// The settings are loaded once, here, and that same instance is registered under its own
        /// type.
        /// </summary>
        public static WebServerOptions AddWebServerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settingsOptions = settingsManager.LoadWebServer();

            serviceCollection.AddSingleton(settingsOptions);

            return settingsOptions;
        }

        public static SystemManagerOptions AddSystemManagerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settingsOptions = settingsManager.LoadSystemManager();

            serviceCollection.AddSingleton(settingsOptions);

            return settingsOptions;
        }

        public static SchlageServerOptions AddSchlageServerOptions(this IServiceCollection serviceCollection, ISettingsManager settingsManager)
        {
            var settingsOptions = settingsManager.LoadSchlageServer();

            serviceCollection.AddSingleton(settingsOptions);

            return settingsOptions;
        }
    }
}
