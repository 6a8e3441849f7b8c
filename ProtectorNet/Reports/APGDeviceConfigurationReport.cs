/*
 * Models the APG device configuration report: a request without a date range, four empty format
 * variants, and a response of items. Each item covers one partition and lists its access groups.
 * Each group lists elevator floors and door readers, each with a TimeZoneId and name. APGPDF is a
 * flat row holding one device per line.
 */
using ProtectorNet.Database.SQL;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    public class APGDeviceConfigurationReportBase : ReportBase
    {
    }
    /// <summary>
    /// APGDeviceConfiguration report all possible formats
    /// </summary>
    public class APGDeviceConfigurationReport : APGDeviceConfigurationReportBase
    {
    }
    /// <summary>
    /// APGDeviceConfiguration report in csv format
    /// </summary>
    public class APGDeviceConfigurationReportCSV : APGDeviceConfigurationReportBase
    {
    }
    /// <summary>
    /// APGDeviceConfiguration report in html format
    /// </summary>
    public class APGDeviceConfigurationReportHtml : APGDeviceConfigurationReportBase
    {
    }
    /// <summary>
    /// APGDeviceConfiguration report in pdf format
    /// </summary>
    public class APGDeviceConfigurationReportPDF : APGDeviceConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for apgdeviceconfiguration report
    /// </summary>
    public class APGDeviceConfigurationReportResponse : ReportResponse<APGDeviceConfigurationItem>
    {
    }

    public class APGDeviceConfigurationItem
    {
        public APGDeviceConfigurationItem()
        {
            // The initializer on AccessGroups runs first, then this line replaces that list with a
            // new empty one, so AccessGroups is not null right after construction.
            this.AccessGroups = new List<APGDeviceConfigurationItem.APGInfo>();
        }
        public List<APGInfo> AccessGroups { get; set; } = new();
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }

        public class APGInfo  
        {
            /// <summary>
            /// Creating both lists here lets callers add floors and readers straight away without
            /// null checks.
            /// </summary>
            public APGInfo()
            {
                Floors = new List<APGFloorInfo>();
                Readers = new List<APGReaderInfo>();
            }

            public List<APGFloorInfo> Floors { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public List<APGReaderInfo> Readers { get; set; }
            
    }

        public class APGFloorInfo
        {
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
        
        /// <summary>
        /// DeviceType and DeviceName take the place of the separate floor and reader members, so
        /// one row type can hold either kind of device.
        /// </summary>
        public class APGPDF
        {
            public string Partition { get; set; }
            public string AccessGroup { get; set; }
            public string DeviceType { get; set; }
            public string DeviceName { get; set; }
            public string UserTimeZone { get; set; }
        }

    }
}
