/*
 * Finds the readers and floors of one access privilege group that has not been deleted and passes
 * their ids with a user id to a database query that reports conflicts with the user's existing
 * access. The other types are request and response shapes for creating a group, checking for
 * collisions and cloning. Creation input is checked by data annotations on each property, and its
 * Validate method adds the checks that depend on the group type.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {

        /// <summary>
        /// Returns an empty sequence when the group id matches no group or only a deleted one, so
        /// callers cannot tell that case from "no conflicts". Otherwise it returns whatever
        /// conflicts the database query reports for the group's readers and floors.
        /// </summary>
        private async Task<IEnumerable<APGConflict>> WillUserConflictWith(Db.MainDatabaseContext db, User user, int newAPGId)
        {
            List<APGConflict> conflicts = new List<APGConflict>();

            // The projection loads only the floor and reader ids, not whole assignment rows.
            // FirstOrDefaultAsync gives null when no row matches, which the check below relies on.
            var allAccess = await db.AccessPrivilegeGroups
                .Where(a => a.Id == newAPGId && a.DeletedOn == null)
                .Select(a => new
                {
                    Floors = a.FloorsAssigned.Select(c => c.FloorId).ToList(),
                    Readers = a.ReadersAssigned.Select(c => c.ReaderId).ToList()
                }).FirstOrDefaultAsync();

            // A deleted group is filtered out by the query above, so it is treated here the same
            // as a missing one.
            if (allAccess == null)
                return conflicts;

            // The query runs on the context's own DbConnection rather than through EF, and it
            // receives the user id together with both id lists.
            conflicts.AddRange(await _databaseOperations.QueryAPGToUserValidityCheck(db.Database.GetDbConnection(), user.Id, allAccess.Readers, allAccess.Floors));

            return conflicts;
        }
    }

    /// <summary>
    /// Request body for creating a group, checked both by the property attributes and by Validate
    /// below.
    /// </summary>
    public class AddAccessPrivilegeGroup: IValidatableObject
    {
        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public ObjectSource GroupType { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any of the listed characters. Unlike
        /// Description below, its list includes the comma.
        /// </summary>
        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataAnnotations.StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Description has no minimum length and accepts commas, but not the other characters
        /// listed for Name.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength"
            , ErrorMessageResourceType = typeof(Lang.Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~')]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired"
            , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Holiday Group")]
        public int HolidayTimeZoneGroupId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired"
            , ErrorMessageResourceType = typeof(Lang.Validation))]
        public int PartitionId { get; set; }

        public Guid LDAPGroupId { get; set; }

        public string LDAPGroupPath { get; set; }

        public List<ReaderAssignment> Readers { get; } = new List<ReaderAssignment>();

        public List<FloorAssignment> Floors { get; } = new List<FloorAssignment>();

        public List<int> Users { get; } = new List<int>();

        /// <summary>
        /// Reassigns the get-only lists to new empty ones and starts Tags empty, so all four
        /// collections are non-null on a new instance.
        /// </summary>
        public AddAccessPrivilegeGroup() : base()
        {
            this.Readers = new List<ReaderAssignment>();
            this.Floors = new List<FloorAssignment>();
            this.Users = new List<int>();
            this.Tags = new List<int>();
        }

        public DateTime? StartedOn { get; set; }

        public DateTime? ExpiresOn { get; set; }

        public string EntraGroupId { get; set; }

        /// <summary>
        /// Settable, unlike the other lists, so a caller can replace it, including with null.
        /// </summary>
        public List<int> Tags { get; set; } 


        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // Only LDAP groups need a group path and group id. Other group types skip both checks.
            if (GroupType == ObjectSource.LDAP)
            {
                if (string.IsNullOrEmpty(LDAPGroupPath))
                    results.Add(new ValidationResult(Lang.Validation.APGRequireGroupPath, new[] { nameof(LDAPGroupPath) }));

                // A Guid left at its default value equals Guid.Empty, so an omitted id fails here.
                if (LDAPGroupId == null || LDAPGroupId == Guid.Empty)
                    results.Add(new ValidationResult(Lang.Validation.APGRequireGroupId, new[] { nameof(LDAPGroupId) }));
            }

            // An empty list means the object passed these checks.
            return results;
        }
    }

 
    /// <summary>
    /// Display shape for a floor together with its parent panel.
    /// </summary>
    public class FloorInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int ParentPanelId { get; set; }
        public string ParentName { get; set; }
        public int FloorNumber { get; set; }
        public int ElevatorId { get; set; }

        public FloorInfo()
        {
        }
    }

    public class ReaderInfo
    {
        public string Name { get; set; }

        public int Id { get; set; }

        public int ParentPanelId { get; set; }

        public string ParentName { get; set; }

        public int DoorId { get; set; }

        public string Discriminator { get; set; }

        public ReaderInfo()
        {
        }
    }

    /// <summary>
    /// Pairs a floor with the time zone in which the group grants access to it.
    /// </summary>
    public class FloorAssignment
    {
        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int TimeZoneId { get; set; }

        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int FloorId { get; set; }

        public FloorAssignment()
        {
        }
    }

    /// <summary>
    /// The time zone pairing plus display fields for the assigned floor.
    /// </summary>
    public class FloorAssignmentInfo
    {
        public int TimeZoneId { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string ParentName { get; set; }
        public int ElevatorId { get; set; }
        public int ParentPanelId { get; set; }

        public FloorAssignmentInfo()
        {
        }
    }

    /// <summary>
    /// Pairs a reader with the time zone in which the group grants access through it.
    /// </summary>
    public class ReaderAssignment
    {
        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int TimeZoneId { get; set; }

        [DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int ReaderId { get; set; }

        public ReaderAssignment()
        {
        }
    }

    /// <summary>
    /// The time zone pairing plus display fields for the assigned reader.
    /// </summary>
    public class ReaderAssignmentInfo
    {
        public int TimeZoneId { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string ParentName { get; set; }
        public int ParentPanelId { get; set; }
        public int DoorId { get; set; }
        public string Discriminator { get; set; }

        public ReaderAssignmentInfo()
        {
        }
    }

    /// <summary>
    /// Response to creating a group, with two flags added to the generic add result.
    /// </summary>
    public class AddAccessPrivilegeGroupResponse : GenericAddResponse
    {
        public bool LDAPRefreshNeeded { get; set; }
        public bool AddEntraGroupResponse { get; set; }
        public AddAccessPrivilegeGroupResponse() : base()
        {
        }
    }

    /// <summary>
    /// Request holding the ids of the groups to check against each other.
    /// </summary>
    public class CheckAccessPrivilegeGroupCollision
    {
        [Required(ErrorMessageResourceName = "AttributeRequired",
         ErrorMessageResourceType = typeof(Lang.Validation))]
        public ICollection<int> AccessPrivilegeGroups { get; } = new List<int>();

        public CheckAccessPrivilegeGroupCollision()
        {
        }
    }
    public class CheckAccessPrivilegeGroupCollisionResponse
    {
        public string Message { get; set; }
        public ICollection<int> ReaderId { get; } = new List<int>();

        /// <summary>
        /// The list passed in becomes the ReaderId collection itself, replacing the empty default
        /// list.
        /// </summary>
        public CheckAccessPrivilegeGroupCollisionResponse(List<int> readerIds, string message)
        {
            this.ReaderId = readerIds;
            this.Message = message;
        }

        /// <summary>
        /// Message-only form. ReaderId keeps its empty default list.
        /// </summary>
        public CheckAccessPrivilegeGroupCollisionResponse(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Names the group to copy by ApgId. Being a record, two requests with equal values compare
    /// equal.
    /// </summary>
    public record CloneApgRequest
    {
        public int ApgId { get; set; }

        public string CloneBy { get; set; }
    }
}
