/*
 * Cuts a query down to one page after sorting it. HandlePagination sorts by typed definitions and
 * clamps its arguments, while ApplyPagination takes Dynamic LINQ ordering strings and uses its
 * page values as given.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace ProtectorNet.WebAPI.Common
{
    public static class PaginationExtensions
    {
        public static IQueryable<T> HandlePagination<T>(
            this IQueryable<T> query,
            int pageNum,
            int perPage,
            IEnumerable<OrderByDefinition> orderBy)
        {
            // A page number below 1 becomes 1, and a page size of 0 or less takes all rows; page 3
            // at 20 per page skips 40 and takes 20.
            pageNum = pageNum > 0 ? pageNum : 1;
            perPage = perPage > 0 ? perPage : int.MaxValue;
            var skip = (int)System.Math.Min((long)(pageNum - 1) * perPage, int.MaxValue);
            return query.HandleOrderBy(orderBy).Skip(skip).Take(perPage);
        }

        public static IQueryable<T> ApplyPagination<T>(
            this IQueryable<T> query,
            int currentPage,
            int pageSize,
            params string[] orderBys)
        {
            IOrderedQueryable<T> ordered = null;
            foreach (var ord in orderBys)
            {
                ordered = ordered == null
                    ? DynamicQueryableExtensions.OrderBy(query, ord)
                    : DynamicQueryableExtensions.ThenBy(ordered, ord);
            }
            if (ordered != null)
            {
                query = ordered;
            }

            query = query.Skip((currentPage - 1) * pageSize)
                        .Take(pageSize);

            return query;
        }
    }
}
