using ProtectorNet.CommonActors;
using System.Linq;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Public base interface for objects that may have Query and Permissions.
    /// 
    /// "Query" is a generic unrestricted query of the table - e.g. "context.Actors".
    /// 
    /// "Permissions" is an object that tells whether or not the item is also Allowed or Denied.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IQueryablePermission<T> where T : IActor
    {
        /// <summary>
        /// Nullable, so callers must handle having no query.
        /// </summary>
        IQueryable<T>? Query { get; }
        /// <summary>
        /// Applies to the items of Query as a whole.
        /// </summary>
        PermissionResult Permissions { get; }
    }
}
