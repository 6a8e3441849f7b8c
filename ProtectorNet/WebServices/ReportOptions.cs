using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.WebServices;
using ProtectorNet.WebAPI.Documentation.Abstract.Models;
using ProtectorNet.WebServices.ReportsService;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Options that shape an event or device report: date range, device type, affected ids, state
    /// types, sort sequence, paging and metadata.
    /// </summary>
    public class ReportOptions
    {
        /// <summary>
        /// Statring date of range as of
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Last date of range as of
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Current time zone
        /// </summary>
        public string TimeZone { get; set; }
        
        /// <summary>
        /// Selected report device type, it can be null
        /// </summary>
        public ReportDeviceType? DeviceType { get; set; }

        /// <summary>
        /// List of Ids of the affected devices/users
        /// </summary>
        public IEnumerable<int> AffectedIds { get; } = new List<int>();

        /// <summary>
        /// List of single report types.
        /// </summary>
        public IEnumerable<string> StateTypes { get; } = new List<string>();

        /// <summary>
        /// Holds sorting sequence
        /// </summary>
        public IEnumerable<OrderBy> OrderBy { get; } = new List<OrderBy>();

        /// <summary>
        /// Raw text entered on UI
        /// </summary>
        public string Expression { get; set; }

        /// <summary>
        /// Indicates current page on holistic pagination (Pagination applicable on all reports)
        /// </summary>
        public int CurrentPage { get; set; } = 1;

        /// <summary>
        /// Page size of holistic pagination (Pagination applicable on all reports)
        /// </summary>
        public int? PageSize { get; set; }

        /// <summary>
        /// If true, it returns metadata
        /// </summary>
        public bool ApplyMetaData { get; set; } = true;

        /// <summary>
        /// Indicates whether the report should include deleted records or not
        /// </summary>
        public bool IncludeDeletedRecords { get; set; } = false;

        /// <summary>
        /// The IDs of partitions that are assigned to the user.
        /// </summary>
        public List<int> PartitionIds { get; set; }

        /// <summary>
        /// Every report field except Expression, IncludeDeletedRecords, PartitionIds and Filter is
        /// set here; those keep their defaults until assigned.
        /// </summary>
        public ReportOptions(IEnumerable<int> affectedIds, ReportDeviceType? deviceType, DateTime startDate, DateTime? endDate, IEnumerable<string> stateTypes, string timeZone
            , IEnumerable<OrderBy> orderBy, bool applyMetaData, int currentPage, int? pageSize)
        {
            DeviceType = deviceType;
            // AffectedIds, StateTypes and OrderBy have no setters, so a constructor is the only
            // place to replace their empty default lists; passing null here replaces them with
            // null.
            AffectedIds = affectedIds;
            StateTypes = stateTypes;
            StartDate = startDate;
            TimeZone = timeZone;
            EndDate = endDate;
            OrderBy = orderBy;
            ApplyMetaData = applyMetaData;
            CurrentPage = currentPage;
            PageSize = pageSize;
        }

        /// <summary>
        /// Only the two lists and the sort order are set here; StartDate stays at
        /// DateTime.MinValue, CurrentPage stays at 1, PageSize stays null and ApplyMetaData stays
        /// true.
        /// </summary>
        public ReportOptions(IEnumerable<int> affectedIds, IEnumerable<string> stateTypes, IEnumerable<OrderBy> orderBy)
        {
            AffectedIds = affectedIds; 
            StateTypes = stateTypes;
            OrderBy = orderBy;
        }
        /// <summary>
        /// Optional extra query step over stored notifications; null means no extra filtering is
        /// applied.
        /// </summary>
        public Func<IQueryable<StoredNotification>, IQueryable<StoredNotification>> Filter = null;
    }
}
