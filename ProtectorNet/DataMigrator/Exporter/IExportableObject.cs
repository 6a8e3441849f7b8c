using System;
using Microsoft.Extensions.Logging;
using ProtectorNet.DataMigrator.ObjectTree;

namespace ProtectorNet.DataMigrator.Exporter
{
    /// <summary>
    /// An object of the export tree filled from an entity of type <typeparamref name="OT"/>.
    /// </summary>
    public interface IExportableObject<OT, IT>
    {
        IT PopulateFromModel(ContainerExportModel container, OT model, ILogger<DataExportUtility> log, IServiceProvider serviceProvider);
    }
}
