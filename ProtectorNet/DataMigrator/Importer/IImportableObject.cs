using System.Linq;
using ProtectorNet.Db;

namespace ProtectorNet.DataMigrator.Importer
{
    /// <summary>
    /// An exported object that an import writes back onto an entity of type <typeparamref name="OT"/>.
    /// </summary>
    public interface IImportableObject<OT, IT> where OT : class where IT : class, IImportableObject<OT, IT>
    {
        IImportableAssignmentResult<OT, IT> PopulateFromExportModel(Customer customer, IImportContainer container, OT model);

        /// <summary>
        /// Finds an existing entity that clashes with <paramref name="model"/> and says what to do with it.
        /// </summary>
        ReplacementResult<OT> HasConflict(IQueryable<OT> models, OT model);
    }
}
