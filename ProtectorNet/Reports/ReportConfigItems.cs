/*
 * Holds the settings of a scheduled or filtered report as plain properties. Every member is
 * nullable, either a nullable value type or a list left null, so an unset option stays
 * distinguishable from zero, false or an empty list.
 */
using ProtectorNet.Health.Abstract;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace ProtectorNet.Reports
{
    public class ReportConfigItems
    {
        public int? StartTime { get; set; }
        public int? StopTime { get; set; }
        public int? LastXDays { get; set; }
        public List<string> NotificationTypes { get; set; }
        public List<int> PartitionIds { get; set; }
        public List<int> Sites { get; set; }
        public List<int> DeviceIds { get; set; }
        public List<int> AdminIds { get; set; }
        public List<DayTime> DayTimes { get; set; }
        /// <summary>
        /// Uses System.DayOfWeek, so its values run from Sunday as 0 to Saturday as 6.
        /// </summary>
        public List<DayOfWeek> DailyDays { get; set; }
        public List<Month> Months { get; set; }
        public List<int> Areas { get; set; }
        public string MusterCustomFilter { get; set; }
        public AlertStatus? AlertStatus { get; set; }
        public List<string> HealthTypes { get; set; }
        public HealthStatus? HealthStatus { get; set; }
        public bool? AllowOvernight { get; set; }
        public List<int> InReaders { get; set; }
        public List<int> OutReaders { get; set; }
        public string MotionRegion { get; set;}
        public List<int> CCAdmins { get; set; }
    }
}
