/*
 * Query helpers: filter by customer, hide soft-deleted rows, apply an optional Dynamic LINQ string
 * filter, and mark a model as soft-deleted.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using ProtectorNet.CommonActors;

namespace ProtectorNet
{
    public static class ServiceExtensionHelpers
    {

        public static IQueryable<T> BindCustomer<T>(this IQueryable<T> query, int customerId)
            where T : class, IBelongToACustomer
        {
            return query.Where(a => a.CustomerId == customerId);
        }


        /// <summary>
        /// Keeps rows whose DeletedOn is null, the same test behind the Deleted properties.
        /// </summary>
        public static IQueryable<T> FilterSoftDeleted<T>(this IQueryable<T> query)
            where T : class, ISoftDeletable
        {
            Expression<Func<T, bool>> exp = a => a.DeletedOn == null;
            return query.Where(exp);
        }

        /// <summary>
        /// A null or empty filter returns the query unchanged; otherwise the string is parsed as a
        /// System.Linq.Dynamic.Core predicate.
        /// </summary>
        public static IQueryable<T> OptionalFilter<T>(this IQueryable<T> query,string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return query;
            return query.Where(filter);
        }

        /// <summary>
        /// Only stamps DeletedOn with the current UTC time and returns the same object; nothing is
        /// saved here, and a second call replaces the earlier time.
        /// </summary>
        public static T DoSoftDelete<T>(this T model)
            where T : class, ISoftDeletable
        {
            model.DeletedOn = DateTime.UtcNow;
            return model;
        }

    }
}
