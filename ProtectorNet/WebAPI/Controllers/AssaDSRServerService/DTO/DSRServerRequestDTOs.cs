/*
 * Holds the request bodies for adding a server, granting access authorizations, building schedules
 * from day periods and time periods, and reloading a server. Schedules, day periods and
 * authorizations point to each other through string id arrays or fields, while servers and
 * partitions use int ids.
 */
using ProtectorNet.CacheTools;
using System;

namespace ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO
{
    public class DSRServerRequestDTOs
    {
        public class ClientAddDSRRequest
        {
            public string DSRAddress { get; set; }
            public int DSRPort { get; set; }
            public string Name { get; set; }
            public string PartitionName { get; set; }
            public int PartitionId { get; set; }
            public int SiteId { get; set; }
            public bool IsHttp { get; set; }
        }

        /// <summary>
        /// Links a user, access point and schedule by string id; UseCount is a plain int with no
        /// range check here.
        /// </summary>
        public class AuthroizationRequest 
        {
            public string AuthorizationType { get; set; }

            public int UseCount { get; set; }

            public string ScheduleId { get; set; }

            public string UserId { get; set; }

            public string AccessPointId { get; set; }
        }

        public class ScheduleRequest
        {
            /// <summary>
            /// Lists the day periods and exception groups that make up a schedule.
            /// </summary>
            public string[] DayPeriodIds { get; set; }
            public string[] DayExceptionGroupIds { get; set; }
        }

        public class DayPeriodRequest
        {
            public string[] WeekDays { get; set; }
            public string[] TimePeriodIds { get; set; }
        }

        public class TimePeriodRequest
        {
            /// <summary>
            /// Nothing here checks that Start comes before End.
            /// </summary>
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        public class ReloadDSRRequest
        {
            public int DSRId { get; set; }
        }
    }
}
