/*
 * Stores one holiday output time span: a start and stop time of day plus an output mode, linked to
 * its HolidayOutputGroupTimeZone by TimeZoneId. When built from minute counts, the times are
 * DateTime values on the fixed date 2012-01-01. Only their minutes past midnight are serialized in
 * the data contract. The mode is held in one int field, which is read both as OutputTimeZoneMode
 * and as the mapped integer column. The partition is not stored here; it is looked up through the
 * owning time zone.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;


namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayOutputGroupTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Single store for the mode: TimeSpanState and TimeSpanStateVal both read and write it, so
        /// setting either one changes the other.
        /// </summary>
        private int timeSpanState;
        
        /// <summary>
        /// Projects only the owning time zone's PartitionId, without loading the entity; when no
        /// time zone has this TimeZoneId, FirstOrDefaultAsync yields 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.HolidayOutputGroupTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId)
                .FirstOrDefaultAsync();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectChangesAndMaster;
        [DataMember]
        [Key]
        public int Id { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DateTime StartTime { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DateTime StopTime { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int TimeSpanLength { get; set; }

        /// <summary>
        /// Enum view of the shared field; it is not mapped, so the database sees the mode only
        /// through TimeSpanStateVal.
        /// </summary>
        [NotMapped]
        [DataMember]
        public OutputTimeZoneMode TimeSpanState
        {
            get { return (OutputTimeZoneMode) timeSpanState; }
            set { timeSpanState = (int) value; }
        }

        /// <summary>
        /// Persisted under the column name TimeSpanState, so the stored column carries the enum
        /// property's name while holding the raw int.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public int TimeSpanStateVal
        {
            get { return timeSpanState; }
            set { timeSpanState = (int) value; }
        }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get { return DeletedOn.HasValue; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [DataMember]
        [NotMapped]
        public int StartMinFromMidnight => (int) (StartTime - StartTime.Date).TotalMinutes;

        [DataMember]
        [NotMapped]
        public int StopMinFromMidnight => (int) (StopTime - StopTime.Date).TotalMinutes;

        [DisplayName("TimeZone")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }

        public virtual HolidayOutputGroupTimeZone TimeZone { get; set; }

        public HolidayOutputGroupTimeSpan(DateTime startTime, DateTime stopTime, OutputTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = startTime;
            StopTime = stopTime;
            TimeSpanState = state;

        }

        /// <summary>
        /// Minutes are added to 2012-01-01, so 0 and 1439 give 00:00 and 23:59; 1440 or more rolls
        /// into the next day, and StartMinFromMidnight then wraps, e.g. 1500 reads back as 60.
        /// </summary>
        public HolidayOutputGroupTimeSpan(int startTime, int stopTime, OutputTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
            StopTime = new DateTime(2012, 1, 1).AddMinutes(stopTime);
            TimeSpanState = state;
        }

        public HolidayOutputGroupTimeSpan()
        { }

    }

    
}
