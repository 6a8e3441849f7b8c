/*
 * A rule that raises live camera notifications in a partition: an expression over the listed
 * notification types, the week days and times it applies, and how the clip around it is recorded
 * and shown. AdministratorId set makes it personal to that administrator; null shares it. The
 * types are kept in memory as a list and stored as one comma-separated NotificationTypes column.
 */
using Newtonsoft.Json;
using ProtectorNet.Notifications.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("LiveCameraRules")]
    public class LiveCameraRule : IBelongToAPartition
    {
        [Key]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [DataMember]
        public int? AdministratorId { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        [DataMember]
        public CameraRuleFlag Type { get; set; }

        [DataMember]
        public string Expression { get; set; }

        [NotMapped]
        public List<string> NotificationTypes { get; set; } = new List<string>();

        [Column("NotificationTypes")]
        [DataMember]
        public string NotificationTypesCSV
        {
            get { return string.Join(",", NotificationTypes); }
            set { NotificationTypes = value.Split(',').ToList(); }
        }

        [DataMember]
        public int DayOfWeek { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int Offset { get; set; }

        [DataMember]
        public int PreBuffer { get; set; }

        [DataMember]
        public int PostBuffer { get; set; }

        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public bool UseSecondaryProfile { get; set; }

        [DataMember]
        public int? RetentionPeriod { get; set; }

        [DataMember]
        public int? AllowedDrift { get; set; }

        [DataMember]
        public int? AnalyticsEngineId { get; set; }
    }
}
