/*
 * Pairs a query over actors of type T with the PermissionResult that applies to it.
 */
using ProtectorNet.CommonActors;
using System.Linq;

namespace ProtectorNet.Db
{
    public interface IQueryablePermission<T> where T : IActor
    {
        IQueryable<T> Query { get; }

        PermissionResult Permissions { get; }
    }
}
