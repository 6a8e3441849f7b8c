using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.DataMigrator.Importer
{
    /// <summary>
    /// One import session of a tenant: its options, the references from exported ids to the new
    /// entities, the database context it writes through and the errors it met.
    /// </summary>
    public interface IImportContainer
    {
        List<int> NewPartitions { get; }

        ImportReferenceManager References { get; }

        bool Running { get; }

        bool HasRun { get; }

        bool Success { get; }

        Guid TenantId { get; }

        DataMigratorOptions ToImport { get; }

        Dictionary<int, string> PartitionMapping { get; }

        Dictionary<string, string> Settings { get; }

        MainDatabaseContext Db { get; }

        IEnumerable<ImportSaveErrorResult> GetErrors();

        void AddError<T>(T obj, string err, ErrorActionTaken actionTaken);

        Task<bool> Save();
    }
}
