/*
 * Extensions that reach a context's entity set without knowing the type at compile time, either by
 * entity name or by CLR type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System;
using System.Linq;

namespace ProtectorNet.Db.DBHelpers
{
    public static class DbContextExtensions
    {
        public static IQueryable Query(this DbContext context,string entityName)
        {
            var entityType = context.Model.FindEntityType(entityName);
            // Unknown names return null instead of throwing, so callers must check the result.
            if (entityType == null)
                return null;

            return context.Query(entityType.ClrType);
        }

        public static IQueryable Query(this DbContext context, Type entityType)
            => (IQueryable)((IDbSetCache)context).GetOrAddSet(((IDbContextDependencies)context).GetDependencies().SetSource, entityType);
    }
}
