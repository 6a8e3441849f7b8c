/*
 * Request and response models for the doors service: filters for querying doors and readers,
 * payloads for adding monitored, unmanaged and managed doors, and a schedule time-span query with
 * its reply. The add payloads rely on data-annotation attributes for per-field checks such as
 * required fields, string lengths, numeric ranges and character lists. The managed-door payload
 * also implements one cross-field rule in Validate that compares the two reader ports. These types
 * hold no shared state and require no call order. Most fields only carry values, so their meaning
 * comes from the attributes on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Linq.Expressions;
using ProtectorNet.AdminActivity;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1;
using CommonValidators;
using ResValidation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
    }

    #region General

    #region QueryDoors

    /// <summary>
    /// Door query filters on top of the paged, partitioned base request. DoorType and
    /// SupportsDoorSchedules are nullable, so a caller can leave them unset, which is a different
    /// state from a specific door type or from false. AdvFilter is an array of strings with no
    /// length or content checks here.
    /// </summary>
    public class QueryDoors : GenericPagedPartitionRequest<DoorBase>
    {
        public DoorType? DoorType { get; set; }
        public bool? SupportsDoorSchedules { get; set; }
        public string[] AdvFilter { get; set; }
    }

    #endregion

    #region QueryReaders

    /// <summary>
    /// Reader query filters. PartitionId and SiteId are nullable so either can be left unset, and
    /// ReaderSource chooses which kinds of reader to include.
    /// </summary>
    public class QueryReaders : GenericPagedRequest<Reader>
    {
        public int? PartitionId { get; set; }

        public int? SiteId { get; set; }

        /// <summary>
        /// Each member is a distinct power of two, so the members combine with bitwise OR. For
        /// example Doors | Elevators is 1 + 2 = 3, and all three together are 7. No member is named
        /// for 0, so a value of 0 selects no source.
        /// </summary>
        [Flags]
        public enum ReaderSourceTypes
        {
            Doors = 1,
            Elevators = 2,
            PRS = 4
        }

        public ReaderSourceTypes ReaderSource { get; set; }

        /// <summary>
        /// Presets ReaderSource to Doors | Elevators, which is 3. A caller who never sets it still
        /// gets door and elevator readers but no PRS readers. To include PRS the caller must set
        /// the value explicitly, for example 7 for all three sources.
        /// </summary>
        public QueryReaders()
        {
            ReaderSource = ReaderSourceTypes.Doors | ReaderSourceTypes.Elevators;
        }
    }

    #endregion

    #region QuerySpecialActionCodes

    public class QuerySpecialActionCodes
    {
    }

    #endregion

    #endregion

    #region Unmanaged Doors

    /// <summary>
    /// Payload for adding a monitored door tied to an input. It has the same Name and Description
    /// rules as the other add payloads and no panel or reader fields.
    /// </summary>
    public class AddMonitoredDoor
    {
        /// <summary>
        /// Name is required and must be 2 to 60 characters long. The character list passed to
        /// MayNotContainValidator includes the comma, which the Description list leaves out. For
        /// example, "Lobby, East" hits the comma in the Name list, while the same text is not
        /// blocked by that entry in the Description list.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Name_Label), ResourceType = typeof(InputInfo))]
        public string? Name { get; set; }

        /// <summary>
        /// Description has no Required attribute and no minimum length, and StringLength accepts
        /// null. So an omitted description passes, while a 256-character one fails the 255 limit.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Description_Label), ResourceType = typeof(InputInfo))]
        public string? Description { get; set; }


        /// <summary>
        /// InputId is a non-nullable int marked required; it names the input the monitored door is
        /// built on.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        public int InputId { get; set; }

        /// <summary>
        /// Ids of the tags the new door gets.
        /// </summary>
        [DataMember]
        public List<int> Tags { get; set; } = new List<int>();
    }

    /// <summary>
    /// Payload for adding an unmanaged door on a panel. It differs from AddDoor in having no
    /// reader, time zone or Aperio fields, and its panel index allows 0 to 15 instead of 0 to 7.
    /// </summary>
    public class AddUnmanagedDoor
    {
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Name_Label), ResourceType = typeof(InputInfo))]
        public string? Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Description_Label), ResourceType = typeof(InputInfo))]
        public string? Description { get; set; }


        /// <summary>
        /// IndexOnPanel is nullable, so Required rejects a missing value, and Range then checks
        /// bounds from 0 to 15. For example, 16 fails with the fixed English text "Panel Location
        /// is Invalid" instead of a resource-based message.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [Range(0, 15,
            ErrorMessage = "Panel Location is Invalid")]
        [Bindable(false)]
        [DisplayName("Door Port")]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_IndexOnPanel_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_IndexOnPanel_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_IndexOnPanel_Label), ResourceType = typeof(InputInfo))]
        [Description("The Physical location this door connects on the panel")]
        public int? IndexOnPanel { get; set; }

        /// <summary>
        /// ParentPanelId is the id of the panel this door is attached to; it is marked required
        /// like InputId on the monitored payload.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DisplayName("Parent Panel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_ParentPanelId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_ParentPanelId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_ParentPanelId_Label), ResourceType = typeof(InputInfo))]
        [Description("The unique Id of the parent panel this door connects to")]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Ids of the tags the new door gets.
        /// </summary>
        [DataMember]
        public List<int> Tags { get; set; } = new List<int>();
    }

    #endregion

    #region Managed Doors

    /// <summary>
    /// Payload for adding a managed door with an inside reader, an optional outside reader,
    /// schedule references and an Aperio address. Per-field rules come from attributes. Validate
    /// adds the one rule that spans two fields: both readers may not share a panel port.
    /// </summary>
    public class AddDoor : IValidatableObject, IAddDoor
    {
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Name_Label), ResourceType = typeof(InputInfo))]
        public string? Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_Description_Label), ResourceType = typeof(InputInfo))]
        public string? Description { get; set; }


        /// <summary>
        /// Door port range here is 0 to 7, half the 0 to 15 span allowed for unmanaged doors. A
        /// missing value fails Required, and an out-of-range one gets the fixed "Panel Location is
        /// Invalid" text.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [Range(0, 7,
            ErrorMessage = "Panel Location is Invalid")]
        [Bindable(false)]
        [DisplayName("Door Port")]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_IndexOnPanel_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_IndexOnPanel_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_IndexOnPanel_Label), ResourceType = typeof(InputInfo))]
        [Description("The Physical location this door connects on the panel")]
        public int? IndexOnPanel { get; set; }

        #region Fields for inside reader

        /// <summary>
        /// The inside reader name is required every time, unlike the outside reader name. It
        /// follows the same 2 to 60 length rule and the comma-including character list as door
        /// names.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DisplayName("Name")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_Name_Label), ResourceType = typeof(InputInfo))]
        [Description("Unique name of the inside reader")]
        public string? InsideReaderName { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [DisplayName("Description")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_Description_Label), ResourceType = typeof(InputInfo))]
        public string? InsideReaderDescription { get; set; }

        /// <summary>
        /// The inside reader port is optional. Range accepts null, so only a supplied value outside
        /// 0 to 7 fails. The same port value is compared with the outside reader's port in
        /// Validate.
        /// </summary>
        [Range(0, 7, ErrorMessageResourceName = nameof(ResValidation.AttributeRange),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [Bindable(false)]
        [DisplayName("Reader Port")]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_IndexOnPanel_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_IndexOnPanel_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_IndexOnPanel_Label), ResourceType = typeof(InputInfo))]
        [Description("The reader port this reader physically connects to on the panel")]
        public int? InsideReaderIndexOnPanel { get; set; }

        /// <summary>
        /// Optional OSDP address limited to 5 through 15 when given. For example, 4 or 16 fails
        /// Range, and null passes.
        /// </summary>
        [DataMember]
        [Range(5, 15, ErrorMessageResourceName = nameof(ResValidation.AttributeRange),
            ErrorMessageResourceType = typeof(ResValidation))]
        [Bindable(false)]
        [DisplayName("Inside Reader OSDP Address")]
        [Description("The OSDP address to communicate with Inside Reader")]
        public int? InsideReaderOSDPAddress { get; set; }

        #endregion

        #region Fields for outside reader

        /// <summary>
        /// Defaults to false. It is the switch that RequiredIf on the outside reader name and port
        /// checks against true.
        /// </summary>
        [Description("Value indicating whether outside reader is enabled")]
        public bool OutsideReaderEnabled { get; set; }

        /// <summary>
        /// The name becomes required only when OutsideReaderEnabled is true. When the flag is false
        /// the name may be null, but a supplied name still has to pass the length and character
        /// rules.
        /// </summary>
        [RequiredIf(nameof(OutsideReaderEnabled), true)]
        [StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [DisplayName("Name")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_Name_Label), ResourceType = typeof(InputInfo))]
        [Description("Unique name of the outside reader")]
        public string? OutsideReaderName { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(ResValidation.AttributeStringLength),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [DisplayName("Description")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_Description_Label), ResourceType = typeof(InputInfo))]
        public string? OutsideReaderDescription { get; set; }

        /// <summary>
        /// Required only when the outside reader is enabled. Any value given must lie in 0 to 7,
        /// and it must not equal the inside reader port (see Validate).
        /// </summary>
        [RequiredIf(nameof(OutsideReaderEnabled), true)]
        [Range(0, 7, ErrorMessageResourceName = nameof(ResValidation.AttributeRange),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DataMember]
        [Bindable(false)]
        [DisplayName("Reader Port")]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Reader_IndexOnPanel_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Reader_IndexOnPanel_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Reader_IndexOnPanel_Label), ResourceType = typeof(InputInfo))]
        [Description("The reader port this reader physically connects to on the panel")]
        public int? OutsideReaderIndexOnPanel { get; set; }

        /// <summary>
        /// Optional OSDP address for the outside reader with the same 5 to 15 bounds as the inside
        /// reader; null passes.
        /// </summary>
        [DataMember]
        [Range(5, 15, ErrorMessageResourceName = nameof(ResValidation.AttributeRange),
            ErrorMessageResourceType = typeof(ResValidation))]
        [Bindable(false)]
        [DisplayName("Outside Reader OSDP Address")]
        [Description("The OSDP address to communicate with Outside Reader")]
        public int? OutsideReaderOSDPAddress { get; set; }

        #endregion

        /// <summary>
        /// Non-nullable id of the parent panel; both reader ports and the door port refer to
        /// positions on this panel.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [DisplayName("Parent Panel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_ParentPanelId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_ParentPanelId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_ParentPanelId_Label), ResourceType = typeof(InputInfo))]
        [Description("The unique Id of the parent panel this door connects to")]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Ids of the tags the new door gets.
        /// </summary>
        [DataMember]
        public List<int> Tags { get; set; } = new List<int>();


        #region Fields for Aperio door

        /// <summary>
        /// The byte type already limits input to 0 through 255, the same bounds as the Range
        /// attribute, so any value that binds passes Range. An omitted value binds as 0.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_AperioAddress_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_AperioAddress_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_AperioAddress_Label), ResourceType = typeof(InputInfo))]
        [Range(0, 255, ErrorMessageResourceName = nameof(ResValidation.AttributeRange),
            ErrorMessageResourceType = typeof(ResValidation))]
        [Description("Aperio only. EAC address provided by Aperio software")]
        public byte AperioAddress { get; set; }

        /// <summary>
        /// Required id of the door time zone assigned to the new door.
        /// </summary>
        [DisplayName("Door TimeZone")]
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_DoorTimeZoneId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_DoorTimeZoneId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_DoorTimeZoneId_Label), ResourceType = typeof(InputInfo))]
        [Description("Id of door time zone used by this door")]
        public int DoorTimeZoneId { get; set; }

        /// <summary>
        /// Required id of the holiday group the door is assigned to.
        /// </summary>
        [DisplayName("Holiday Group")]
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(ResValidation.AttributeRequired),
            ErrorMessageResourceType = typeof(ResValidation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Door_HolidayTimeZoneGroupId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Door_HolidayTimeZoneGroupId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Door_HolidayTimeZoneGroupId_Label), ResourceType = typeof(InputInfo))]
        [Description("Id of door holiday group this door is assigned to")]
        public int HolidayTimeZoneGroupId { get; set; }

        #endregion

        /// <summary>
        /// Runs the cross-field port rule and returns a list, which is empty when the rule passes.
        /// The result names no member, so the error applies to the whole object. The check ignores
        /// OutsideReaderEnabled, so equal ports are rejected even when the outside reader is off.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // With nullable ints, null == null is true, so the inside-port null check stops two
            // unset ports from counting as a clash. For example, inside 3 and outside 3 adds
            // ReaderSamePortAssigned; inside 3 and outside null, or both null, adds nothing.
            if (InsideReaderIndexOnPanel != null &&
                OutsideReaderIndexOnPanel == InsideReaderIndexOnPanel)
                results.Add(new ValidationResult(ResValidation.ReaderSamePortAssigned));

            return results;
        }
    }

    #endregion

    #region Time Zones

    /// <summary>
    /// Request for the door schedule span at a point in time. Date is nullable, so the caller may
    /// leave it unset.
    /// </summary>
    public class GetDoorTimespan
    {
        public DateTime? Date { get; set; }
    }

    /// <summary>
    /// Reply describing one schedule span. It gives the schedule's type, name, description and id,
    /// the span's start and end, and the door time-zone mode in effect.
    /// </summary>
    public class GetDoorTimespanResponse
    {
        /// <summary>
        /// The schedule type is returned as free text, not as an enum, so clients compare strings.
        /// </summary>
        public string ScheduleType { get; set; }

        public string ScheduleName { get; set; }
        public string ScheduleDescription { get; set; }
        public int ScheduleId { get; set; }
        /// <summary>
        /// StartTime and EndTime are non-nullable DateTime values, so both are always present in
        /// the reply, and an unset one serialises as DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Mode uses the DoorTimeZoneMode enum, unlike ScheduleType, which is text.
        /// </summary>
        public DoorTimeZoneMode Mode { get; set; }
    }

    #endregion
}
