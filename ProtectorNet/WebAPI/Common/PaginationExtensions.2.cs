using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace ProtectorNet.WebAPI.Common
{
    public static class PaginationExtensions
    {
        /// <summary>
        /// Extension method to handle the paging
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="pageNum"></param>
        /// <param name="perPage"></param>
        /// <returns></returns>
        public static IQueryable<T> HandlePagination<T>(this IQueryable<T> query, int pageNum, int perPage, IEnumerable<OrderByDefinition> orderBy)
        {
            if (pageNum <= 0)
                pageNum = 1;

            if (perPage <= 0)
                perPage = int.MaxValue;

            var skip = (int)System.Math.Min((long)(pageNum - 1) * perPage, int.MaxValue);
            return query.HandleOrderBy(orderBy).Skip(skip).Take(perPage);
        }

        /// <summary>
        /// Each string is parsed by System.Linq.Dynamic.Core; the first sorts the query and each later one sorts within it.
        /// Page values are not clamped, so page 0 gives a negative Skip.
        /// </summary>
        public static IQueryable<T> ApplyPagination<T>(this IQueryable<T> query, int currentPage, int pageSize, params string[] orderBys)
        {
            IOrderedQueryable<T> ordered = null;
            foreach (var item in orderBys)
            {
                ordered = ordered == null
                    ? DynamicQueryableExtensions.OrderBy(query, item)
                    : DynamicQueryableExtensions.ThenBy(ordered, item);
            }
            if (ordered != null)
            {
                query = ordered;
            }

            query = query
            .Skip((currentPage - 1) * pageSize)
            .Take(pageSize);
            return query;
        }
    }
}
