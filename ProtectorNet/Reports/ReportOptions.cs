/*
 * Carries the settings one report query needs: which ids, state types, dates and time zone to use,
 * how to sort and page, and optional hooks. Callers build it with either constructor, then set the
 * remaining properties. The Filter delegate works on queries of report entries. PreProcess
 * receives a list of stored notifications and returns nothing, so it can act only by changing that
 * list or its items, while PostProcess asynchronously maps one access history list to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Reports
{
    public class ReportOptions
    {
        /// <summary>
        /// AffectedIds, StateTypes and OrderBy are get-only, so only a constructor can replace
        /// them; both constructors always do, and a null argument is stored as null.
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
        /// A public field rather than a property; it maps one query of report entries to another
        /// and stays null unless set.
        /// </summary>
        public Func<IQueryable<Db.IReportEntry>, IQueryable<Db.IReportEntry>> Filter = null;
        public List<int> PartitionIds { get; set; }
        public List<Guid> UniqueIdFilter { get; set; } = null;
        public bool SkipCount { get; set; } = false;
        public Func<List<AccessHistory>, Task<List<AccessHistory>>> PostProcess { get; set; } = null;
        public List<StartAndEndDate> StartAndEndDates { get; set; }
        public Action<List<Db.StoredNotification>> PreProcess { get; set; } = null;

        public ReportOptions(IEnumerable<int> affectedIds, ReportDeviceType? deviceType, DateTime startDate, DateTime? endDate, IEnumerable<string> stateTypes, string timeZone, IEnumerable<OrderBy> orderBy, bool applyMetaData, int currentPage, int? pageSize)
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
        /// Leaves StartDate at DateTime.MinValue, TimeZone, EndDate and PageSize null, CurrentPage
        /// 1 and ApplyMetaData true.
        /// </summary>
        public ReportOptions(IEnumerable<int> affectedIds, IEnumerable<string> stateTypes, IEnumerable<OrderBy> orderBy)
        {
            AffectedIds = affectedIds;
            StateTypes = stateTypes;
            OrderBy = orderBy;
        }
    }
}
