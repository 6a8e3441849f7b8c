/*
 * Wraps one page of report rows of any type together with its paging figures and a status slot
 * that neither constructor fills, so ResponseStatus stays null unless a caller assigns it.
 */
using System.ComponentModel;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ReportsService;

/// <summary>
/// Paged result envelope; the parameterless constructor leaves Results null.
/// </summary>
public class ReportResponse<T>
{
    public ReportResponse()
    {

    }

    /// <summary>
    /// Stores the list reference as given, so a null results argument leaves Results null.
    /// </summary>
    public ReportResponse(int totalPages, int currentPage, int pageSize, List<T> results)
    {
        TotalPages = totalPages;
        CurrentPage = currentPage;
        PageSize = pageSize;
        Results = results;
    }

    [Description("Current Page Number")]
    public int CurrentPage { get; set; }

    [Description("Number of Records Per Page")]
    public int PageSize { get; set; }

    public ResponseStatus ResponseStatus { get; set; }

    [Description("Results of the report")]
    public List<T> Results { get; set; }

    [Description("Total Number of Pages Available")]
    public int TotalPages { get; set; }
}
