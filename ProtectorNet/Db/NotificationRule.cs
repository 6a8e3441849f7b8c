/*
 * Stores one rule for delivering notifications to a destination and sink. A rule holds which
 * notification types it covers, an optional expression, a day-of-week and start/end time window,
 * whether matches are accepted, a priority, a retention period, and whether matching notifications
 * must be acknowledged. The types live in memory as the unmapped NotificationTypes list and are
 * persisted as one comma-separated string through NotificationTypesCSV, mapped to the
 * NotificationTypes column. Both properties share that list, so changing either one changes the
 * other, and Name returns the same string. Each rule belongs to a customer and a partition by
 * integer keys, and its navigations are kept out of serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    /// <summary>
    /// database class that holds notification rule data
    /// </summary>
    [DataContract]
    public class NotificationRule:IActor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationRule"/> class.
        /// </summary>
        public NotificationRule()
        {
            DayOfWeek = 0;
            // Assigning through the CSV setter instead of the list builds NotificationTypes as a
            // one-entry list holding "*". A new rule therefore never starts with a null list, the
            // CSV getter can be read at once, and Name reads "*".
            NotificationTypesCSV = "*";
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Key, DataMember]
        public Int32 Id { get; set; }

        /// <inheritdoc />
        [NotMapped]
        public String Name => NotificationTypesCSV;

        /// <summary>
        /// Gets or sets the owner identifier.
        /// </summary>
        /// <value>
        /// The owner identifier.
        /// </value>
        [DataMember]
        public String OwnerId { get; set; }
        
        /// <summary>
        /// Gets the destination identifier.
        /// </summary>
        /// <value>
        /// The destination identifier.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String DestinationId { get; set; }
        
        /// <summary>
        /// Gets the destination sink identifier.
        /// </summary>
        /// <value>
        /// The destination sink identifier.
        /// </value>
        [DataMember, Required]
        [ModelBinder.SupportsModelBinding]
        public String DestinationSinkId { get; set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Context { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the retention period.
        /// </summary>
        /// <value>
        /// The retention period.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Int32? RetentionPeriod { get; set; }

        /// <summary>
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>
        /// The day identifier.
        /// </value>
        [DataMember, Required]
        [ModelBinder.SupportsModelBinding]
        public Int32 DayOfWeek { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NotificationRule"/> is allow.
        /// </summary>
        /// <value>
        ///   <c>true</c> if allow; otherwise, <c>false</c>.
        /// </value>
        [DataMember, Required]
        [ModelBinder.SupportsModelBinding]
        public Boolean Accept { get; set; }
        
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        [DataMember, Required]
        [ModelBinder.SupportsModelBinding]
        public Int32 Priority { get; set; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Expression { get; set; }

        /// <summary>
        /// Gets or sets the notification types.
        /// </summary>
        [NotMapped]
        public List<String> NotificationTypes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this rule specifies notifications that must be ack'ed.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Boolean SetRequiresAck { get; set; }

        /// <summary>
        /// Gets the csv string of the notification types.
        /// </summary>
        [Column("NotificationTypes")]
        [DataMember]
        [Required]
        [ModelBinder.SupportsModelBinding]
        public String NotificationTypesCSV
        {
            // Joins the entries with commas and no spaces; for example, entries A and B give
            // "A,B". The list must not be null when this is read, because String.Join throws
            // ArgumentNullException for a null list, and NotificationTypes can be set to null
            // directly.
            get { return String.Join(",", NotificationTypes); }
            // Splits on every comma with no trimming and without dropping empty pieces. For
            // example, "A, B,,C" becomes A, " B", an empty entry and C, and the getter writes it
            // back unchanged. An empty string gives one empty entry, and a null value throws
            // because Split is called on it. The whole list is replaced, not edited.
            set { NotificationTypes = value.Split(',').ToList(); }
        }
        #region Misc properties (navigational, reference)

        /// <summary>
        /// Gets or sets the destination customer.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Gets or sets the customer Id of this message.
        /// </summary>
        [ForeignKey("Customer")]
        [DataMember]
        public Int32 CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the partition.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Gets or sets the partition Id of this rule.
        /// </summary>
        [ForeignKey("Partition")]
        [DataMember]
        public Int32 PartitionId { get; set; }

        
        #endregion
    }
}
