/*
 * Links one holiday, one holiday floor group time zone and one floor group, which together give
 * the zone a floor group follows on that holiday. Only the three foreign key ids are serialized,
 * while the navigations are left out. The row has no partition of its own, so GetPartitionId reads
 * it from the floor group.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Assignment of a holiday floor group time zone to a floor group for a holiday.
    /// </summary>
    [DataContract]
    public class HolidayFloorGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        public HolidayFloorGroupAssignment()
        {
        }

        /// <summary>
        /// Sets only the navigations; the three id properties stay 0 until they are filled from
        /// them, and GetPartitionId reads FloorGroupId.
        /// </summary>
        public HolidayFloorGroupAssignment(Holiday holiday, HolidayFloorGroupTimeZone tz, HolidayFloorGroup group)
        {
            Holiday = holiday;
            TimeZone = tz;
            FloorGroup = group;
        }

        [DataMember]
        [Key]
        public int Id { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayFloorGroupTimeZone TimeZone { get; set; }

        [DataMember]
        [ForeignKey("TimeZone")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int TimeZoneId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayFloorGroup FloorGroup { get; set; }

        [DataMember]
        [ForeignKey("FloorGroup")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int FloorGroupId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public Holiday Holiday { get; set; }

        [DataMember]
        [ForeignKey("Holiday")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int HolidayId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.BothFloors;

        /// <summary>
        /// Queries the floor group's partition by FloorGroupId; FirstOrDefaultAsync yields 0 when
        /// no group matches.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext) =>
            await dbContext.HolidayFloorGroups.Where(a => a.Id == FloorGroupId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }
}
