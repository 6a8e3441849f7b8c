/*
 * Lets callers query an entity set when its type is known only at runtime, either by full entity
 * name or by CLR Type.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ProtectorNet.Db.DBHelpers
{
	public static class DbContextExtensions
	{
		/// <summary>
		/// Retrieves the all entities for the given DbContext
		/// </summary>
		/// <param name="context">The DbContext instance</param>
		/// <param name="entityName">The name of the entity (incl. namespace) / CLR model</param>
		/// <returns>A <see cref="IQueryable"/> holding all of the entities being contained within the table / collection.</returns>
		public static IQueryable Query(this DbContext context, string entityName)
		{
			var entityType = context.Model.FindEntityType(entityName);
			// Returns null instead of throwing when the name, which must include the namespace,
			// matches no entity in the model.
			if (entityType == null) return null;

			return Query(context, entityType.ClrType);
		}



		/// <summary>
		/// Goes through EF Core's internal set cache to get the set for a runtime type and returns
		/// it as a non-generic IQueryable.
		/// </summary>
		public static IQueryable Query(this DbContext context, Type entityType) => (IQueryable)((IDbSetCache)context).GetOrAddSet(context.GetDependencies().SetSource, entityType);
	
	
	}
}
