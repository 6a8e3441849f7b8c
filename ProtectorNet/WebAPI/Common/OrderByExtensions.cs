/*
 * Sorts queries by property names given as strings. HandleOrderBy walks a list of sort definitions
 * and falls back to the defaults when that list is null or empty. It starts the ordering with the
 * first entry and chains the rest as ThenBy, so earlier keys take priority. The four public
 * methods all go through OrderingHelper, which builds an expression tree calling Queryable, so a
 * query provider such as Entity Framework can translate the sort.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Common
{
    public static class OrderByExtensions
    {
        public static IQueryable<T> HandleOrderBy<T>(
            this IQueryable<T> query,
            IEnumerable<OrderByDefinition> orderBy,
            params OrderByDefinition[] defaultOrder)
        {
            var isFirst = true;
            IOrderedQueryable<T> result = null;
            if (orderBy == null || orderBy.Count() == 0)
            {
                orderBy = defaultOrder;
            }

            if (orderBy == null || orderBy.Count() == 0)
            {
                // With neither a requested nor a default order, the query comes back unsorted.
                return query;
            }

            foreach (var item in orderBy)
            {
                result = item.Direction == OrderByDirection.Asc
                    ? isFirst ? query.OrderBy(item.PropertyName) : result.ThenBy(item.PropertyName)
                    : isFirst ? query.OrderByDescending(item.PropertyName) : result.ThenByDescending(item.PropertyName);
                // Only the first definition may start the ordering; every later one must refine
                // the ordered result already built.
                isFirst = false;
            }

            return result;
        }

        public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, false, false);
        }

        public static IOrderedQueryable<T> OrderByDescending<T>(this IQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, true, false);
        }

        public static IOrderedQueryable<T> ThenBy<T>(this IOrderedQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, false, true);
        }

        public static IOrderedQueryable<T> ThenByDescending<T>(this IOrderedQueryable<T> source, string propertyName)
        {
            return OrderingHelper(source, propertyName, true, true);
        }

        private static IOrderedQueryable<T> OrderingHelper<T>(IQueryable<T> source, string propertyName, bool descending, bool anotherLevel)
        {
            ParameterExpression param = Expression.Parameter(typeof(T), string.Empty);
            Expression parent = param;
            // A dotted name walks nested members, so "Owner.Name" builds x.Owner.Name; an unknown
            // member makes Expression.PropertyOrField throw ArgumentException.
            foreach (string propertyPart in propertyName.Split('.'))
            {
                parent = Expression.PropertyOrField(parent, propertyPart);
            }

            LambdaExpression sort = Expression.Lambda(parent, param);
            // The method name is assembled from the two flags, so descending with anotherLevel
            // gives "ThenByDescending"; the key type comes from the last member in the path.
            MethodCallExpression call = Expression.Call(
                typeof(Queryable),
                (!anotherLevel ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty),
                new[] { typeof(T), parent.Type },
                source.Expression,
                Expression.Quote(sort));
            return (IOrderedQueryable<T>)source.Provider.CreateQuery<T>(call);
        }
    }
}
