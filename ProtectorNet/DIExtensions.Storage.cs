/*
 * Registers one of two storage backends with the dependency injection container: a blob container
 * or the local disk, each covering general file storage and snapshot storage. A host picks one
 * method per concern. Both methods of a pair bind the same interfaces, so if both are called, the
 * container resolves whichever registration was added last.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Storage.Snapshots;
using ProtectorNet.Storage;


namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        /// <summary>
        /// Adds cloud storage services to DI container.
        /// </summary>
        /// <param name="serviceCollection">The DI container.</param>
        /// <returns>The <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddCloudStorage(this IServiceCollection serviceCollection)
        {
            // Transient, so every resolution constructs a new service, and each construction
            // builds its own blob clients from the cloud options.
            serviceCollection.AddTransient<ICloudStorageService, AzureStorageService>();
            serviceCollection.AddSingleton<UserProfilePictureIndex>();

            // Transient here, while the local variant below is a singleton, so cloud file storage
            // instances are never shared between consumers.
            serviceCollection.AddTransient<IFileStorage, CloudStorage>();

            return serviceCollection;
        }

        /// <summary>
        /// Adds local storage services to DI container.
        /// </summary>
        /// <param name="serviceCollection">The DI container.</param>
        /// <returns>The <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddLocalStorage(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IFileStorage, LocalStorage>();

            return serviceCollection;
        }

        /// <summary>
        /// Adds cloud snapshot storage services to the DI container.
        /// </summary>
        /// <param name="serviceCollection">The DI container.</param>
        /// <returns>The <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddCloudSnapshotStorage(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ISnapshotStorage, AzureSnapshotStorage>();
            serviceCollection.AddSingleton<ISnapshotQuota, CloudSnapshotQuota>();
            // Both snapshot methods register the space manager the same way; only the storage and
            // quota implementations differ.
            serviceCollection.AddSingleton<SnapshotSpaceManager>();

            return serviceCollection;
        }

        /// <summary>
        /// Adds local snapshot storage services to the DI container.
        /// </summary>
        /// <param name="serviceCollection">The DI container.</param>
        /// <returns>The <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddLocalSnapshotStorage(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ISnapshotStorage, LocalSnapshotStorage>();
            serviceCollection.AddSingleton<ISnapshotQuota, LocalSnapshotQuota>();
            serviceCollection.AddSingleton<SnapshotSpaceManager>();

            return serviceCollection;
        }
    }
}
