/*
 * Defines the data shapes exchanged for holidays: two responses that list groups with their
 * partition, id and time zone ids, request types that update or remove a holiday's assignment to a
 * group, and the AddHoliday request. Checks come from DataAnnotations attributes whose messages
 * and labels are read from the Validation and InputInfo resource classes. AddHoliday adds one
 * cross-field rule in Validate: at least one of its door, floor, user or I/O group lists must hold
 * an entry. The Required attributes on those lists only reject null, so an empty list still passes
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using CommonValidators;

namespace ProtectorNet.WebServices.HolidaysService
{
    #region GetIOAvailableResponse
    public class GetIOAvailableResponse
    {
        /// <summary>
        /// Left unset by the constructor, so it stays null until a caller assigns a status.
        /// </summary>
        public ResponseStatus? ResponseStatus { get; set; }

        [Description("List of available groups")]
        public List<AvailableIOGroupInfo> Results { get; } = new List<AvailableIOGroupInfo>();

        /// <summary>
        /// Results is get-only, but a constructor may still assign it, so the caller's list
        /// replaces the empty one from the initializer. The reference is stored as is, so later
        /// changes to the caller's list show up in this response.
        /// </summary>
        public GetIOAvailableResponse(List<AvailableIOGroupInfo> results)
        {
            Results = results;
        }
    }

    /// <summary>
    /// Unlike AvailableGroupInfo, each entry also carries the assignment id and separate input and
    /// output time zone ids. Both time zone ids are nullable, so an entry can come without either
    /// one.
    /// </summary>
    public class AvailableIOGroupInfo
    {
        [Description("Name of the group")]
        public string? Name { get; set; }

        [Description("Unique id of the partition")]
        public int PartitionId { get; set; }

        [Description("Unique id of the group")]
        public int Id { get; set; }

        [Description("Unique id of the holiday's assignment to the group")]
        public int AssignmentId { get; set; }

        [Description("Unique id of the associated time zone")]
        public int? InputTimeZoneId { get; set; }

        [Description("Unique id of the associated time zone")]
        public int? OutputTimeZoneId { get; set; }
    }
    #endregion GetIOAvailableResponse

    #region GetAvailableResponse
    public class GetAvailableResponse
    {
        public ResponseStatus? ResponseStatus { get; set; }

        [Description("List of available groups")]
        public List<AvailableGroupInfo> Results { get; } = new List<AvailableGroupInfo>();

        /// <summary>
        /// As in GetIOAvailableResponse, the given list is stored by reference in place of the
        /// initializer's empty list.
        /// </summary>
        public GetAvailableResponse(List<AvailableGroupInfo> results)
        {
            Results = results;
        }
    }

    public class AvailableGroupInfo
    {
        [Description("Name of the group")]
        public string? Name { get; set; }

        [Description("Unique id of the partition")]
        public int PartitionId { get; set; }

        [Description("Unique id of the group")]
        public int Id { get; set; }

        [Description("Unique id of the associated time zone")]
        public int? TimeZoneId { get; set; }
    }
    #endregion GetAvailableResponse

    #region UpdateFloorAssignment
    /// <summary>
    /// Declares no members, as do the three assignment types after it, so validating an instance
    /// finds nothing to check.
    /// </summary>
    public class UpdateFloorAssignment
    {
    }
    #endregion UpdateFloorAssignment

    #region RemoveFloorAssignment
    public class RemoveFloorAssignment
    {
    }
    #endregion RemoveFloorAssignment

    #region UpdateIOAssignment
    public class UpdateIOAssignment
    {
    }
    #endregion UpdateIOAssignment

    #region RemoveIOAssignment
    public class RemoveIOAssignment
    {
    }
    #endregion RemoveIOAssignment

    #region UpdateDoorAssignment
    public class UpdateDoorAssignment
    {
    }
    #endregion UpdateDoorAssignment

    #region RemoveDoorAssignment
    public class RemoveDoorAssignment
    {
        #region Remove Info
        #region HolidayId
        /// <summary>
        /// An int always has a value, so Required never fails here; an id of 0 passes this check.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        #endregion HolidayId

        #region GroupId
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        #endregion GroupId
        #endregion Remove Info
    }
    #endregion RemoveDoorAssignment

    #region UpdateUserAssignment
    public class UpdateUserAssignment
    {
        #region Add/Update Info
        #region HolidayId
        /// <summary>
        /// The three ids here are non-nullable ints, so Required accepts any value for each, 0
        /// included.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        #endregion HolidayId

        #region GroupId
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        #endregion GroupId

        #region TimeZoneId
        /// <summary>
        /// Unlike the remove requests, an update also names the time zone used with the assignment.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the associated time zone")]
        public int TimeZoneId { get; set; }
        #endregion TimeZoneId
        #endregion Add/Update Info

    }
    #endregion UpdateUserAssignment

    #region RemoveUserAssignment
    public class RemoveUserAssignment
    {
        #region Remove Info
        #region HolidayId
        /// <summary>
        /// Same two keys as RemoveDoorAssignment, each with the same Required rule that accepts any
        /// int.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        #endregion HolidayId

        #region GroupId
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        #endregion GroupId
        #endregion Remove Info
    }
    #endregion RemoveUserAssignment

    #region AddHoliday
    /// <summary>
    /// Property attributes check each field on its own, and Validate adds the rule that spans the
    /// four group lists.
    /// </summary>
    public class AddHoliday : IValidatableObject
    {
        #region Add Info

        /// <summary>
        /// Nullable, so Required does reject a missing date. The display format renders it as a
        /// four-digit year, two-digit month and two-digit day, separated by hyphens.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Holiday_InitialDate_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Holiday_InitialDate_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Holiday_InitialDate_Label), ResourceType = typeof(InputInfo))]
        [Description("The date on which the holiday will occur")]
        public DateTime? InitialDate { get; set; }

        /// <summary>
        /// Required plus a length of 2 to 60 characters: a one-letter name fails and a 60-character
        /// name passes. The forbidden set includes the comma, which Description allows.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Holiday_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Holiday_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Holiday_Name_Label), ResourceType = typeof(InputInfo))]
        public string? Name { get; set; }

        /// <summary>
        /// Carries no validation attributes, so it may be left null.
        /// </summary>
        public HolidayEnums? PresetHolidayType { get; set; }

        /// <summary>
        /// Optional: StringLength treats null as valid and sets no minimum, so null or an empty
        /// string passes, up to 255 characters. The forbidden characters match those for Name
        /// except the comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Holiday_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Holiday_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Holiday_Description_Label), ResourceType = typeof(InputInfo))]
        public string? Description { get; set; }

        /// <summary>
        /// A bool cannot be null, so Required never rejects it; an instance left unset holds false,
        /// meaning the holiday does not repeat each year.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Holiday_WillReoccur_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Holiday_WillReoccur_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Holiday_WillReoccur_Label), ResourceType = typeof(InputInfo))]
        [Description("Sets whether this holiday will be re-occurring each year on the same date")]
        public bool WillReoccur { get; set; }

        /// <summary>
        /// The four lists are tested with one combined condition, so a single error is added, never
        /// one per list. For example, one door group and three empty lists return no errors, while
        /// four empty lists return one error.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            if ((DoorGroups == null || DoorGroups.Count == 0)
                && (FloorGroups == null || FloorGroups.Count == 0)
                && (UserGroups == null || UserGroups.Count == 0)
                && (IOGroups == null || IOGroups.Count == 0))
                errors.Add(new ValidationResult(Validation.HolidayGroupRequired,
                    new[] { "DoorGroups", "FloorGroups", "UserGroups", "IOGroups" }));

            return errors;
        }

        #region DoorGroups
        /// <summary>
        /// Shared entry type for the door, floor and user lists: a group id paired with the time
        /// zone to use for that group.
        /// </summary>
        public class GroupInfo
        {
            [Description("Id of holiday group")]
            public int Id { get; set; }

            [Description("Id of holiday timezone to be used with holiday group")]
            public int TimeZoneId { get; set; }
        }

        /// <summary>
        /// Starts as an empty list and has no setter, so entries are added to this instance.
        /// Required sees a non-null list and passes, leaving the emptiness check to Validate.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("List of door groups")]
        public List<GroupInfo> DoorGroups { get; } = new List<GroupInfo>();
        #endregion DoorGroups

        #region FloorGroups
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("List of floor groups")]
        public List<GroupInfo> FloorGroups { get; } = new List<GroupInfo>();
        #endregion FloorGroups

        #region UserGroups
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("List of user groups")]
        public List<GroupInfo> UserGroups { get; } = new List<GroupInfo>();
        #endregion UserGroups

        #region IOGroups

        /// <summary>
        /// I/O entries need two time zones, one for input and one for output, so they use this type
        /// instead of GroupInfo. Both ids are non-nullable ints here, while the matching fields in
        /// AvailableIOGroupInfo are nullable.
        /// </summary>
        public class IOGroupInfo
        {
            [Description("Id of device holiday group")]
            public int Id { get; set; }

            [Description("Id of input holiday timezone to be used with holiday group")]
            public int InputTimeZoneId { get; set; }

            [Description("Id of input holiday timezone to be used with holiday group")]
            public int OutputTimeZoneId { get; set; }
        }

        /// <summary>
        /// Like the other three lists, it counts toward the rule in Validate. An I/O group alone is
        /// enough to satisfy it.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("List of io groups")]
        public List<IOGroupInfo> IOGroups { get; } = new List<IOGroupInfo>();
        #endregion IOGroups

        #endregion Add Info
    }
    #endregion AddHoliday
}
