/*
 * Holds the same report settings as ReportOptions, with two differences: its Filter delegate maps
 * queries of stored notifications rather than report entries, and it has no PreProcess hook.
 * Either constructor sets the get-only lists; the rest are set afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Reports
{
    public class OldReportOptions
    {
        /// <summary>
        /// Get-only, so only a constructor sets these three; both always do, keeping a null
        /// argument as null.
        /// </summary>
        public IEnumerable<int> AffectedIds { get; } = new List<int>();
        public ReportDeviceType? DeviceType { get; set; }
        public string Expression { get; set; }
        public IEnumerable<string> StateTypes { get; } = new List<string>();
        public DateTime StartDate { get; set; }
        public string TimeZone { get; set; }
        public DateTime? EndDate { get; set; } = null;
        public IEnumerable<OrderBy> OrderBy { get; } = new List<OrderBy>();
        public bool ApplyMetaData { get; set; } = true;
        public int CurrentPage { get; set; } = 1;
        public int? PageSize { get; set; } = null;
        public bool IncludeDeletedRecords { get; set; } = false;
        /// <summary>
        /// A public field; null unless a caller assigns a query-to-query mapping over stored
        /// notifications.
        /// </summary>
        public Func<IQueryable<Db.StoredNotification>, IQueryable<Db.StoredNotification>> Filter = null;
        public List<int> PartitionIds { get; set; }
        public List<Guid> UniqueIdFilter { get; set; } = null;
        public bool SkipCount { get; set; } = false;
        public Func<List<AccessHistory>, Task<List<AccessHistory>>> PostProcess { get; set; } = null;
        public List<StartAndEndDate> StartAndEndDates { get; set; }

        public OldReportOptions(IEnumerable<int> affectedIds, ReportDeviceType? deviceType, DateTime startDate, DateTime? endDate, IEnumerable<string> stateTypes, string timeZone, IEnumerable<OrderBy> orderBy, bool applyMetaData, int currentPage, int? pageSize)
        {
            DeviceType = deviceType;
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
        /// Leaves StartDate at DateTime.MinValue, TimeZone and EndDate null, CurrentPage 1,
        /// PageSize null and ApplyMetaData true, so callers set these afterwards.
        /// </summary>
        public OldReportOptions(IEnumerable<int> affectedIds, IEnumerable<string> stateTypes, IEnumerable<OrderBy> orderBy)
        {
            AffectedIds = affectedIds;
            StateTypes = stateTypes;
            OrderBy = orderBy;
        }
    }
}
