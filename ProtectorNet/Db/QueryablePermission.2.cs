/*
 * Pairs a queryable source of T actors with a PermissionResult, both settable properties.
 */
using ProtectorNet.CommonActors;
using System.Linq;

namespace ProtectorNet.Db
{
    public class QueryablePermission<T> : IQueryablePermission<T> where T : IActor
    {
        public IQueryable<T> Query { get; set; }
        public PermissionResult Permissions { get; set; }
    }
}
