/*
 * Extension methods that narrow IQueryable queries before Entity Framework runs them. They scope a
 * query to one customer, hide rows whose DeletedOn is set, apply an optional
 * System.Linq.Dynamic.Core predicate string, and apply a tag filter in "and" or "or" mode. Each
 * returns a new query, so they can be chained in any order, such as BindCustomer then
 * FilterSoftDeleted then OptionalFilter. DoSoftDelete only stamps DeletedOn and never saves, so
 * the caller must save the change. FilterSoftDeleted is what hides the row afterwards.
 */
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Http;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using Newtonsoft.Json;

namespace ProtectorNet
{
    public static class ServiceExtensionHelpers
    {
        /// <summary>
        /// Binds the bindable to a given customer id, This means the query will have a condition appended as .Where(a=>a.CustomerId == customerId)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public static IQueryable<T> BindCustomer<T>(this IQueryable<T> query, int customerId) where T : class, IBelongToACustomer
        {
            return query.Where(a => a.CustomerId == customerId);
        }

        /// <summary>
        /// Appends the ISoftDeletable filter to the query this means the query will have a condition appended as .Where(a=>a.DeletedOn ==null), Use this for e.g. bringing active partitions or users
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <returns></returns>
        public static IQueryable<T> FilterSoftDeleted<T>(this IQueryable<T> query) where T : class, ISoftDeletable
        {
            return query.Where(a => a.DeletedOn == null);
        }

        /// <summary>
        /// If the supplied filter is not null or empty, this function will append the following filter to the query concerned
        /// <code>query.Where(Filter)</code>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IQueryable<T> OptionalFilter<T>(this IQueryable<T> query, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return query;
            // The string is parsed by System.Linq.Dynamic.Core into a predicate over T, for
            // example "Name == \"Lobby\"". Text that does not parse throws instead of returning a
            // query.
            return query.Where(filter);
        }

        /// <summary>
        /// Appends the tag filter to the query, this will only be used when the query is for database tagged objects.
        /// </summary>
        /// <typeparam name="T"> the tagged object type</typeparam>
        /// <param name="query">The query for the object</param>
        /// <param name="tagIds">The search tags</param>
        /// <param name="logicalOperator">the logical operator to apply when filtering, and, or or</param>
        /// <returns></returns>
        public static IQueryable<T> TagFilter<T>(this IQueryable<T> query, int[] tagIds, string logicalOperator) where T : ITagged
        {
            // Duplicate ids collapse, so { 3, 3, 7 } becomes { 3, 7 }; a null array throws from
            // the HashSet constructor.
            var set = new HashSet<int>(tagIds);

            // A row passes only when its tags include every requested id. With set { 1, 2 }, tags
            // { 1, 2, 5 } pass and tags { 1 } fail. An empty tagIds array passes every row. The
            // comparison is case sensitive, so "AND" does not match here.
            if (logicalOperator == "and")
                return query.Where(x => x.Tags.Count(t => set.Contains(t.Id)) == set.Count);

            // A row passes when at least one of its tag ids is in tagIds, so tags { 4, 9 } pass
            // for tagIds { 9 }. An empty tagIds array passes no row.
            if (logicalOperator == "or")
                return query.Where(x => x.Tags.Select(y => y.Id).Intersect(tagIds).Any());

            // Any other operator, including null, leaves the query unfiltered.
            return query;
        }

        /// <summary>
        /// Prepares the model to be soft deleted by populating the <br/>DeletedOn</br> attribute of a soft deletable 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        public static T DoSoftDelete<T>(this T model) where T : class, ISoftDeletable
        {
            // Uses UTC so stored deletion times compare consistently; returns the same instance so
            // the call can be chained.
            model.DeletedOn = DateTime.UtcNow;
            return model;
        }
    }

    public static class HttpHeaderHelpers
    {
        public static bool TryGetValue(this IHeaderDictionary headers, string key, out Microsoft.Extensions.Primitives.StringValues keyVals)
        {
            // Instance methods win over extension methods in C#, so this calls the dictionary's
            // own TryGetValue rather than recursing into this method.
            var success = headers.TryGetValue(key, out Microsoft.Extensions.Primitives.StringValues copyHeaderTarget);
            // When the key is missing, copyHeaderTarget is the default StringValues, so keyVals
            // holds no values and the method returns false.
            keyVals = new Microsoft.Extensions.Primitives.StringValues(copyHeaderTarget.ToArray());
            return success;
        }
    }
}
