/*
 * Wraps one page of report rows with the paging figures a caller needs to ask for other pages. The
 * Description attributes give each member a readable meaning.
 */
using System.ComponentModel;

namespace ProtectorNet.Reports
{
    public class ReportResponse<T>
    {
        /// <summary>
        /// Results stays null after this constructor until it is assigned, even though its type is
        /// non-nullable.
        /// </summary>
        public ReportResponse() { }
        public ReportResponse(int totalPages, int currentPage, int pageSize, List<T> results)
        {
            this.TotalPages = totalPages;
            this.CurrentPage = currentPage;
            this.PageSize = pageSize;
            this.Results = results;
        }

        [Description("Current Page Number")]
        public int CurrentPage { get; set; }

        [Description("Number of Records Per Page")]
        public int PageSize { get; set; }

        public WebAPI.Common.DTOs.ResponseStatus? ResponseStatus { get; set; }



        [Description("Results of the report")]
        public List<T> Results { get; set; } = null!;

        [Description("Total Number of Pages Available")]
        public int TotalPages { get; set; }

    }
}
