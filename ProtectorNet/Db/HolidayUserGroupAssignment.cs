/*
 * Links one Holiday to one HolidayUserGroup together with the HolidayUserGroupTimeZone that
 * applies on that day. Only the id and the three foreign key ids are serialized; the navigation
 * properties are hidden from serialization. The partition is taken from the user group rather than
 * stored on the row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayUserGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {

        public HolidayUserGroupAssignment() { }

        /// <summary>
        /// Sets only the navigation properties; the foreign key ids stay 0 here until EF Core fills
        /// them in from the navigations.
        /// </summary>
        public HolidayUserGroupAssignment(Holiday holiday, HolidayUserGroupTimeZone tz, HolidayUserGroup group)
        {
            this.Holiday = holiday;
            TimeZone = tz;
            UserGroup = group;
        }

        [DataMember]
        [Key]
        public int Id { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayUserGroupTimeZone TimeZone { get; set; }
        [DataMember]
        [ForeignKey("TimeZone")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int TimeZoneId { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayUserGroup UserGroup { get; set; }

        [DataMember]
        [ForeignKey("UserGroup")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int UserGroupId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public Holiday Holiday { get; set; }
        [DataMember]
        [ForeignKey("Holiday")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int HolidayId { get; set; }
        /// <summary>
        /// Reports AffectChangesAndMaster, the same value its time spans use.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectChangesAndMaster;

        /// <summary>
        /// Projects the PartitionId of the group named by UserGroupId; yields 0 when that group row
        /// does not exist.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.HolidayUserGroups.Where(a => a.Id == UserGroupId).Select(a => a.PartitionId)
                .FirstOrDefaultAsync();
        }

    }
}
