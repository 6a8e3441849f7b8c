/*
 * Stores one display style for notifications: a color, whether it colors the background instead of
 * the foreground, an image and a sound. The style applies to the notification types and optional
 * expression it matches, within a day-of-week and start/end time window. As in NotificationRule,
 * the types live in the unmapped NotificationTypes list and are saved as one comma-separated
 * string under the NotificationTypes column through NotificationTypesCSV. Every style belongs to a
 * customer and a partition. AdministratorId is nullable, so a style may or may not be tied to a
 * single administrator. The Guid key is marked DatabaseGenerated Identity, so Entity Framework
 * treats it as generated on insert and callers need not set it.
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
    /// database class that holds notification style data
    /// </summary>
    [DataContract]
    public class NotificationStyle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationStyle"/> class.
        /// </summary>
        public NotificationStyle()
        {
            // New styles start at DayOfWeek 0, the same starting value that NotificationRule uses.
            DayOfWeek = 0;
            // Going through the setter builds NotificationTypes as a one-entry list holding "*",
            // so a fresh style never has a null list and the CSV getter works at once.
            NotificationTypesCSV = "*";
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Key]
        [DataMember]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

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
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>
        /// The day identifier.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Int32 DayOfWeek { get; set; }
        
        /// <summary>
        /// Gets or sets the notification types.
        /// </summary>
        [NotMapped]
        public List<String> NotificationTypes { get; set; }

        /// <summary>
        /// Gets the csv string of the notification types.
        /// </summary>
        [Column("NotificationTypes")]
        [DataMember]
        [Required]
        [ModelBinder.SupportsModelBinding]
        public String NotificationTypesCSV
        {
            // Writes the entries joined by commas with no spaces, so entries A and B give "A,B". A
            // null list makes String.Join throw ArgumentNullException.
            get { return String.Join(",", NotificationTypes); }
            // Splits on every comma with no trimming or removal of empty entries. For example,
            // "A,,B" yields three entries with an empty one in the middle, and a trailing comma
            // adds an empty last entry. A null value throws because Split is called on it.
            set { NotificationTypes = value.Split(',').ToList(); }
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Expression { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Color { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Image { get; set; }

        /// <summary>
        /// Gets or sets the sound.
        /// </summary>
        /// <value>
        /// The sound.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Sound { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this notification style should be for background color, default is foreground.
        /// </summary>
        /// <value>
        /// <c>true</c> if this notification style should be reflected in background color; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Boolean IsBackgroundColor { get; set; }

        #region Misc properties (navigational, reference)

        /// <summary>
        /// Gets or sets the destination customer.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Gets or sets the customer Id of this style.
        /// </summary>
        [ForeignKey("Customer")]
        [DataMember]
        public Int32 CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the administrator.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Administrator Administrator { get; set; }

        /// <summary>
        /// Gets or sets the administrator Id of this style.
        /// </summary>
        [ForeignKey("Administrator")]
        [DataMember]
        public Int32? AdministratorId { get; set; }
        
        /// <summary>
        /// Gets or sets the partition.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }
        
        /// <summary>
        /// Gets or sets the partition Id of this style.
        /// </summary>
        [ForeignKey("Partition")]
        [DataMember]
        public Int32 PartitionId { get; set; }
        #endregion
    }
}
