/*
 * Defines the data shapes for one-time-run time zones on doors and on floors. There are view
 * models for listing zones, add requests checked by validation attributes, and selection items
 * that pair an id with a mode. Empty marker requests fetch the doors or floors that are available,
 * and paged query requests list stored zones. The door and floor types mirror each other: the
 * floor versions add the elevator name and a floor number. In both add requests, the start and
 * stop times validate against each other by property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    /// <summary>
    /// Read model for one door time zone. It gives door and site by name, with only the partition
    /// kept as an id.
    /// </summary>
    public class DoorOneTimeRunViewModel
    {

        [Description("Unique id of the timezone")]
        public int Id { get; set; }

        [Description("Name of the timezone")]
        public string Name { get; set; }

        [Description("Description of the timezone")]
        public string Description { get; set; }

        [Description("Start time of the timezone")]
        public DateTime StartTime { get; set; }

        [Description("End time of the timezone")]
        public DateTime StopTime { get; set; }

        [Description("Associated Door Name")]
        public string DoorName { get; set; }

        [Description("Associated Site Name")]
        public string SiteName { get; set; }

        [Description("Affected unique partition id")]
        public int PartitionId { get; set; }

        /// <summary>
        /// Has no storage of its own: it casts TimeSpanStateVal both ways, so the two always agree.
        /// Setting Mode to an enum member whose value is 2 stores 2. Reading an integer with no
        /// matching member gives an unnamed enum value rather than throwing.
        /// </summary>
        [Description("Mode of the timezone")]
        public DoorTimeZoneMode Mode { get => (DoorTimeZoneMode)TimeSpanStateVal; set => TimeSpanStateVal = (int)value; }

        /// <summary>
        /// The integer form that actually holds the mode; Mode is a typed view over this value.
        /// </summary>
        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal { get; set; }

    }

    /// <summary>
    /// Input for creating one time zone over several doors. Each door carries its own mode in
    /// Doors.
    /// </summary>
    public class AddDoorOTRTimeZone
    {

        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any listed character, including the
        /// comma that Description allows. No Required attribute is present, and StringLength treats
        /// null as valid, so a missing Name passes that length check.
        /// </summary>
        [StringLength(60, MinimumLength=2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Name_Label))]
        public string Name { get; set; }

        /// <summary>
        /// Up to 255 characters with no minimum length. It forbids the same characters as Name
        /// except the comma.
        /// </summary>
        [StringLength(255,   ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Description_Label))]
        public string Description { get; set; }

        /// <summary>
        /// The validator finds the other property by the string "StopTime", so renaming StopTime
        /// without updating this string breaks the comparison. StartTime must come before StopTime.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_StartTime_Label))]
        [DateLessThenValidator("StopTime", OtherPropertyDisplayName = "Stop Time")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The mirror check of StartTime's validator, here by the string "StartTime", so a reversed
        /// range reports an error on both fields.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_StopTime_Label))]
        [DateGreaterThenValidator("StartTime", OtherPropertyDisplayName = "Start Time")]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Required rejects a null list but not an empty one, because RequiredAttribute only checks
        /// non-string objects for null.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("List of Associated Doors")]
        public List<DoorSelections> Doors { get; set; }

    }


    /// <summary>
    /// One chosen door plus the mode to apply to it, so doors in one request can get different
    /// modes.
    /// </summary>
    public class DoorSelections
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the door")]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Mode_Label))]
        public DoorTimeZoneMode Mode { get; set; }
    }


    /// <summary>
    /// Carries no fields. The request type alone selects the available-doors operation.
    /// </summary>
    public class GetAvailableDoors { }

    public class AvailableDoorInfo
    {
        [Description("Unique id of the door")]
        public int Id { get; set; }

        [Description("Unique id of the partition associated with the door")]
        public int PartitionId { get; set; }

        [Description("Name of the door")]
        public string Name { get; set; }


        [Description("Name of the associated site")]
        public string SiteName { get; set; }
    }
    /// <summary>
    /// Results has no initializer, so it stays null until set, unlike the floor response, which
    /// starts with an empty list.
    /// </summary>
    public class GetAvailableDoorsResponse
    {
        /// <summary>
        /// Defaults to null.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; } = null;

        [Description("List of Available Doors")]
        public List<AvailableDoorInfo> Results { get; set; }
    }

    /// <summary>
    /// Paged listing of stored door time zones. Paging inputs come from the generic base, typed to
    /// DoorOneTimeRunTimeZone.
    /// </summary>
    public class QueryDoorOneTimeRunHolidayTimeZones : GenericPagedRequest<DoorOneTimeRunTimeZone> { }

    /// <summary>
    /// Floor counterpart of DoorOneTimeRunViewModel. It also carries the name of the elevator the
    /// floor belongs to.
    /// </summary>
    public class FloorOneTimeRunViewModel
    {

        [Description("Unique id of the timezone")]
        public int Id { get; set; }

        [Description("Name of the timezone")]
        public string Name { get; set; }

        [Description("Description of the timezone")]
        public string Description { get; set; }

        [Description("Start time of the timezone")]
        public DateTime StartTime { get; set; }

        [Description("End time of the timezone")]
        public DateTime StopTime { get; set; }

        [Description("Associated Floor Name")]
        public string FloorName { get; set; }

        [Description("Associated Site Name")]
        public string SiteName { get; set; }

        [Description("Affected unique partition id")]
        public int PartitionId { get; set; }

        [Description("Name of the associated elevator")]
        public string ParentName { get; set; }

        /// <summary>
        /// Works the same way as the door Mode, using FloorTimeZoneMode as the enum and
        /// TimeSpanStateVal as the stored integer.
        /// </summary>
        [Description("Mode of the timezone")]
        public FloorTimeZoneMode Mode { get => (FloorTimeZoneMode)TimeSpanStateVal; set => TimeSpanStateVal = (int)value; }

        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal { get; set; }

    }

    /// <summary>
    /// Floor counterpart of AddDoorOTRTimeZone. Its validation rules and limits are the same, so
    /// changes to one should be matched in the other.
    /// </summary>
    public class AddFloorOTRTimeZone
    {

        /// <summary>
        /// Same limits as the door Name: 2 to 60 characters, with the comma forbidden.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Name_Label))]
        public string Name { get; set; } 
        
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Description_Label))]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_StartTime_Label))]
        [DateLessThenValidator("StopTime", OtherPropertyDisplayName = "Stop Time")]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_StopTime_Label))]
        [DateGreaterThenValidator("StartTime", OtherPropertyDisplayName = "Start Time")]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Null is rejected, but an empty list passes Required.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("List of Associated Floors")]
        public List<FloorSelections> Floors { get; set; }

    }
    /// <summary>
    /// One chosen floor and the floor mode to apply during the time zone.
    /// </summary>
    public class FloorSelections
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.OneTimeRunTimeZone_Mode_Label))]
        public FloorTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// Marker request with no filters; its type selects the available-floors operation.
    /// </summary>
    public class GetAvailableFloors { }

    public class AvailableFloorInfo
    {
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        [Description("Unique id of the partition associated with the floor")]
        public int PartitionId { get; set; }

        [Description("Name of the floor")]
        public string Name { get; set; }


        [Description("Name of the associated site")]
        public string SiteName { get; set; }

        /// <summary>
        /// Elevator name; it tells apart floors that share a name across elevators.
        /// </summary>
        [Description("Name of the associated elevator")]
        public string ParentName { get; set; }

        /// <summary>
        /// The floor's number, stored separately from its Id.
        /// </summary>
        [Description("Floor Number")]
        public int FloorNumber    { get; set; }
    }
    /// <summary>
    /// Results is get-only, so the constructor is the only way to fill it. The initializer's empty
    /// list is created first and then replaced by the argument. Passing null therefore leaves
    /// Results null, not empty.
    /// </summary>
    public class GetAvailableFloorsResponse
    {
        public GetAvailableFloorsResponse(IEnumerable<AvailableFloorInfo> results)
        {
            Results = results;
        }
        public ResponseStatus ResponseStatus { get; set; } = null;

        [Description("List of Available Floors")]
        public IEnumerable<AvailableFloorInfo> Results { get; } = new List<AvailableFloorInfo>();
    }

    /// <summary>
    /// Paged listing of stored floor time zones, typed to FloorOneTimeRunTimeZone.
    /// </summary>
    public class QueryFloorOneTimeRunHolidayTimeZones : GenericPagedRequest<FloorOneTimeRunTimeZone> { }

}
