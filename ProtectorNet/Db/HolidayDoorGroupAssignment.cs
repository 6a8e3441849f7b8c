/*
 * Join entity that links one holiday, one holiday door group and one holiday door-group time zone
 * through three required foreign keys. It has no partition column of its own. GetPartitionId looks
 * up the partition through the referenced door group, and change tracking treats edits as
 * immediate access-point updates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayDoorGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        public HolidayDoorGroupAssignment()
        {
        }

        /// <summary>
        /// Sets only the navigation properties. The three *Id keys stay 0 here and are filled from
        /// these references when Entity Framework saves the tracked graph.
        /// </summary>
        public HolidayDoorGroupAssignment(Holiday holiday, HolidayDoorGroupTimeZone tz, HolidayDoorGroup  group)
        {
            Holiday = holiday;
            TimeZone = tz;
            DoorGroup = group;
        }

        [Key]
        [DataMember]
        public int Id { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayDoorGroupTimeZone TimeZone { get; set; }

        [ForeignKey("TimeZone")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int TimeZoneId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayDoorGroup DoorGroup { get; set; }

        [ForeignKey("DoorGroup")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int DoorGroupId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public Holiday Holiday { get; set; }

        [ForeignKey("Holiday")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int HolidayId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.ImmediateAccessPoint;

        /// <summary>
        /// Queries the door group whose Id matches DoorGroupId and returns its PartitionId. If no
        /// such group exists, FirstOrDefaultAsync yields 0. The holiday and time zone are not
        /// consulted.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.HolidayDoorGroups
                .Where(a => a.Id == DoorGroupId)
                .Select(a => a.PartitionId)
                .FirstOrDefaultAsync();
        }
    }
}
