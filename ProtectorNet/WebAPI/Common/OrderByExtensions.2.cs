/*
 * Sorts an IQueryable by member names supplied at runtime. HandleOrderBy walks a list of
 * OrderByDefinition entries, using OrderBy or OrderByDescending for the first and ThenBy or
 * ThenByDescending for each later one. All four wrappers go through OrderingHelper, which builds
 * the lambda and the matching Queryable method call as an expression tree so the query provider
 * can translate it.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Common
{
    public static class OrderByExtensions
    {
        /// <summary>
        /// Falls back to defaultOrder when orderBy is null or empty, and returns query unchanged
        /// when both are. The flag named descending is true only before the first entry, so [Name
        /// Asc, Id Desc] becomes OrderBy(Name).ThenByDescending(Id).
        /// </summary>
        public static IQueryable<T> HandleOrderBy<T>(this IQueryable<T> query, IEnumerable<OrderByDefinition> orderBy,params OrderByDefinition[] defaultOrder)
        {
            bool descending = true;
            IOrderedQueryable<T>? orderedQuery = null;
            if (orderBy == null || orderBy.Count() == 0)
                orderBy = defaultOrder;

            if (orderBy == null || orderBy.Count() == 0)
                return query;

            foreach (var item in orderBy)
            {
                if (item.Direction == OrderByDirection.Asc)
                    orderedQuery = descending ? OrderByExtensions.OrderBy(query, item.PropertyName) : OrderByExtensions.ThenBy(orderedQuery, item.PropertyName);
                else
                    orderedQuery = descending ? query.OrderByDescending(item.PropertyName) : orderedQuery.ThenByDescending(item.PropertyName);

                descending = false;
            }

            return orderedQuery;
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
            Expression propertyAccess = param;
            // A dotted path walks nested members, so "Customer.Name" becomes x.Customer.Name; a
            // segment that names no property or field makes Expression.PropertyOrField throw.
            foreach (var pro in propertyName.Split('.'))
                propertyAccess = Expression.PropertyOrField(propertyAccess, pro);

            LambdaExpression sort = Expression.Lambda(propertyAccess, param);
            // The two flags choose the method name; for example, descending with anotherLevel
            // gives ThenByDescending. The generic arguments are T and the type of the final
            // member.
            MethodCallExpression call = Expression.Call(
                                        typeof(Queryable),
                                        (!anotherLevel ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty),
                                        new[] { typeof(T), propertyAccess.Type },
                                        source.Expression,
                                        Expression.Quote(sort));

            return (IOrderedQueryable<T>)source.Provider.CreateQuery<T>(call);
        }
    }
}
