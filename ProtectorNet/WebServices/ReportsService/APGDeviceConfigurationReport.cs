/*
 * Defines the request and response shapes for a device configuration report. The three request
 * types share an empty base derived from ReportBase, so they carry only paging values. The
 * response is a ReportResponse of items. Each item holds one partition and its access groups, and
 * each group lists the floors and readers it covers, each with the time zone attached to that
 * entry.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebServices.ReportsService
{
    public class APGDeviceConfigurationReportBase : ReportBase
    {
    }

    public class APGDeviceConfigurationReport : APGDeviceConfigurationReportBase
    {
    }

    public class APGDeviceConfigurationReportCSV : APGDeviceConfigurationReportBase
    {
    }

    public class APGDeviceConfigurationReportHtml : APGDeviceConfigurationReportBase
    {
    }

    public class APGDeviceConfigurationReportResponse : ReportResponse<APGDeviceConfigurationItem>
    {
    }

    public class APGDeviceConfigurationItem
    {
        /// <summary>
        /// Starts as an empty list so groups can be added without a null check; the constructor
        /// assigns a fresh empty list again.
        /// </summary>
        public List<APGInfo> AccessGroups { get; set; } = new();

        public APGDeviceConfigurationItem()
        {
            AccessGroups = new();
        }

        public int PartitionId { get; set; }
        public string PartitionName { get; set; }

        public class APGInfo
        {
            /// <summary>
            /// Floors and Readers start empty rather than null, so a new group can be filled
            /// directly.
            /// </summary>
            public APGInfo()
            {
                Floors = new();
                Readers = new();
            }

            public List<APGFloorInfo> Floors { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public List<APGReaderInfo> Readers { get; set; }
        }

        public class APGFloorInfo
        {
            /// <summary>
            /// A floor entry is identified by both its elevator id and its floor id, each paired
            /// with its display name.
            /// </summary>
            public int ElevatorId { get; set; }
            public string ElevatorName { get; set; }
            public int FloorId { get; set; }
            public string FloorName { get; set; }
            public int TimeZoneId { get; set; }
            public string TimeZoneName { get; set; }
        }

        public class APGReaderInfo
        {
            public int DoorId { get; set; }
            public string DoorName { get; set; }
            public int ReaderId { get; set; }
            public string ReaderName { get; set; }
            public int TimeZoneId { get; set; }
            public string TimeZoneName { get; set; }
        }
    }
}
