/*
 * Paged response body holding the total record count, the current page of results and a
 * description of the sort order; the second constructor copies these three values from any
 * IPagedResultSet<T>.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericPagedResponse<T> : IPagedResultSet<T>
    {
        public int TotalRecords { get; set; }
        public string OrderedBy { get; set; }
        public List<T> Results { get; set; } = new();

        public GenericPagedResponse()
        {
        }

        public GenericPagedResponse(IPagedResultSet<T> results)
        {
            TotalRecords = results.TotalRecords;
            Results = results.Results;
            OrderedBy = results.OrderedBy;
        }
    }
}
