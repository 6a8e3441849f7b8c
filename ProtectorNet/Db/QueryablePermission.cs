/*
 * Pairs an actor query with a permission result in two independently settable properties.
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
