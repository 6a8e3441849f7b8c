/*
 * Builds the paged result for list endpoints and defines the serializable sort entry. Create
 * awaits the caller's query through Entity Framework's ToListAsync with the cancellation token and
 * stores the caller-supplied total beside it.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class PagedResultSet<T> : IPagedResultSet<T>
    {
        public PagedResultSet() { }

        // properties ---------------------------------------------------------------------
        public int TotalRecords { get; set; }
        public List<T> Results { get; set; }
        public string OrderedBy { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        // methods ------------------------------------------------------------------------
        public static async Task<PagedResultSet<T>> Create(int totalRecords, IQueryable<T> results, int pageNum, int perPage, List<OrderByDefinition> orderedBy, CancellationToken ct = default)
        {
            // Only the total and the rows are set here; OrderedBy and ResponseStatus stay null, so
            // any filtering, sorting and paging must already be in the query.
            return new PagedResultSet<T>
            {
                TotalRecords = totalRecords,
                Results = await results.ToListAsync(ct)
            };
        }
    }

    [DataContract]
    public class OrderByDefinition
    {
        public OrderByDefinition() { }

        public OrderByDefinition(OrderByDirection direction, string propName)
        {
            Direction = direction;
            PropertyName = propName;
        }

        /// <summary>
        /// DataMember marks both properties for DataContract serialization.
        /// </summary>
        [DataMember]
        public OrderByDirection Direction { get; set; }
        [DataMember]
        public string PropertyName { get; set; }
    }
           
}
