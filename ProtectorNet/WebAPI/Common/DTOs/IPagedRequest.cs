/*
 * Declares the shapes shared by paged list calls and partial updates. A paged request carries the
 * page position, a sort string, its parsed OrderByDefinition list and a filter.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public interface IPagedRequest<T>
    {
        int PageNumber { get; set; }
        int PerPage { get; set; }
        string OrderBy { get; set; }
        /// <summary>
        /// The property is read-only, so the implementing class supplies the list.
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
        ModelBinder.PatchPropertyUpdate[] Properties { get; set; }
    }
    public interface IPatchResponse
    {
        int Id { get; set; }
        int Changes { get; set; }
        ResponseStatus ResponseStatus { get; set; }
    }

    public enum OrderByDirection
    {
        Asc,
        Desc
    }
}
