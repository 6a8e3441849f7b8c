/*
 * Registers the data export and import utilities with dependency injection as transient services,
 * so each resolution creates a new instance.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddDataMigrator(this IServiceCollection serviceCollection, IConfiguration config)
        {
            serviceCollection.AddTransient<DataExportUtility>();
            serviceCollection.AddTransient<DataImportUtility>();
            return serviceCollection;
        }
    }
}
