using System.Collections.Generic;
using ProtectorNet.DataMigrator.Importer;

namespace ProtectorNet.DataMigrator
{
    /// <summary>
    /// The outcome of writing one exported object onto its entity: the entity and the errors met.
    /// </summary>
    public interface IImportableAssignmentResult<OT, IT> where OT : class where IT : class, IImportableObject<OT, IT>
    {
        OT Obj { get; }

        bool Success { get; }

        IEnumerable<string> Errors { get; }

        void AddError(string error);

        void AddMissingReferenceError<T>(int refId);

        void AddMissingReferenceError<T>(string refId);

        void AddMissingReferenceError<T>();
    }
}
