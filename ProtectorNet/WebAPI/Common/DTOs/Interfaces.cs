/*
 * Contracts for paged requests, paged results and patch updates, plus the sort direction enum. Asc
 * is 0 and Desc is 1, which are the numbers that appear in serialized OrderedBy text.
 */
using ProtectorNet.ModelBinder;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public enum OrderByDirection
    {
        Asc,
        Desc,
        Ascending = Asc, ASC = Asc, asc = Asc, ASCENDING = Asc, ascending = Asc,
        Descending = Desc, DESC = Desc
    }

    public interface IPagedRequest<T>
    {
        int PageNumber { get; set; }
        int PerPage { get; set; }

        string OrderBy { get; set; }

        /// <summary>
        /// Read-only in this contract; GenericPagedRequest fills it from OrderBy.
        /// </summary>
        List<OrderByDefinition> OrderByDefintion { get; }

        string Filter { get; set; }
    }

    public interface IPagedResultSet<T>
    {
        int TotalRecords { get; set; }
        List<T> Results { get; }

        string OrderedBy { get; set; }
    }

    public interface IPatchRequest
    {
        PatchPropertyUpdate[] Properties { get; set; }
    }

    public interface IPatchResponse
    {
        int Id { get; set; }
        int Changes { get; set; }
        ResponseStatus ResponseStatus { get; set; }
    }
}
