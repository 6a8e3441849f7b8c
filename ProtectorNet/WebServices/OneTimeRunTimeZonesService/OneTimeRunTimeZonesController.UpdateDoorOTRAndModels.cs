/*
 * Updates one door one-time run timezone through a PUT endpoint and defines the request and
 * response models for door and floor one-time schedules. The endpoint runs in a fixed order: it
 * loads the row through the soft-delete and partition-permission filters, binds the request's
 * properties onto it with a name check, records an admin activity, validates, and only then saves.
 * The models pair an enum Mode with its stored integer and carry the validation attributes applied
 * to names, descriptions, date ranges and door or floor selections.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Collections;
using ProtectorNet.Database;
using ProtectorNet.NCE.Expressions;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Assa.Session.Abstract;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.Lang;
using System.Linq.Expressions;
using static ProtectorNet.WebAPI.Common.BaseController;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        /// <summary>
        /// Update an existing Door Onetime TimeZone
        /// </summary>
        /// <param name="request"></param>
        /// <returns>200 if successful</returns>
        /// <response code="200">Returns the result of the Update Doorlock One Time Run Timezone request</response>
        [RequiresAccessToAnyPartition(Permissions.Edit_Door_OneTimeRuns)]
        [HttpPut("/api/OneTimeRunTimeZones/Doors/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOTR([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            // grab our permissioned context and session
            using var DB = await GetDb();
            // The admin session feeds the permission filter below, so the lookup only sees
            // timezones in partitions this user can reach.
            var adminSession = await GetAdminSession();

            // Soft-deleted rows are removed first, then the id is matched, then the partition
            // filter is applied with any of View, Edit or AddDelete; FirstOrDefaultAsync runs the
            // composed query once, giving null when no row passes all three.
            var entry = await PermissionQueryableHelpers.FilterActorByPermission(ServiceExtensionHelpers.FilterSoftDeleted(DB.DoorOneTimeRunTimeZones).Where(a => a.Id == id), adminSession, Permissions.Edit_Door_OneTimeRuns, null).FirstOrDefaultAsync();

            // A missing id and a row in a partition the user cannot access both give the same
            // OTRNotFound error on the Id field, so the two cases look alike to the caller.
            if (entry == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.OTRNotFound, new[] { "Id" }));

            // Bind copies the request's property values onto the loaded entity in place, and a
            // change to Name also runs ValidateUniqueName; with EF Core's default tracking these
            // edits are what SaveChangesAsync later writes.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(entry, request.Properties, DB,
                ModelBinderCustomCheck<DoorOneTimeRunTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName)
            );

            // The activity is created on the same context before validation runs, so it exists
            // whether or not Validate passes; on failure the method returns below without calling
            // SaveChangesAsync.
            _adminActivityFactory.Create(DB, entry, ActivityType.Updated);

            // Validate checks the entity after binding, so it sees the merged state of stored and
            // new values; failures are kept in LastValidationResults.
            if (Validate(entry))
            {

                // SaveChangesAsync returns the number of state entries written, which is passed
                // back as Changes.
                var savedChanges = await DB.SaveChangesAsync();

                // The route id is echoed back, not read from the saved entity; the two match
                // because the entity was loaded by that id.
                return new OkObjectResult(new GenericUpdateResponse
                {
                    Changes = savedChanges,
                    Id = id
                });
            }

            // Every collected validation failure is returned together, and nothing is saved.
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        }
    }

    /// <summary>
    /// Read model for one door one-time timezone, holding its time window, door, site, partition
    /// and mode.
    /// </summary>
    public class DoorOneTimeRunViewModel
    {
        [Description("Unique id of the timezone")]
        public int Id { get; set; }

        [Description("Name of the timezone")]
        public string Name { get; set; }

        [Description("Description of the timezone")]
        public string Description {  get; set; }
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
        
        [Description("Mode of the timezone")]
        public DoorTimeZoneMode Mode
        {
            // Mode is only a typed view of TimeSpanStateVal: setting Mode stores its integer, and
            // getting it casts back without a range check, so a stored integer with no named
            // member comes back as an unnamed enum value.
            get => (DoorTimeZoneMode)TimeSpanStateVal;
            set => TimeSpanStateVal = (int)value;
        }

        /// <summary>
        /// This integer is the only backing storage for Mode, so writing either property changes
        /// both.
        /// </summary>
        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal {  get; set; }
        public Guid? GroupId { get; set; }
    }

    /// <summary>
    /// Create request for door one-time timezones: a name, an optional description, the doors with
    /// their modes and the date ranges.
    /// </summary>
    public class AddDoorOTRTimeZone
    {
        /// <summary>
        /// Name must be 2 to 60 characters and must avoid every listed character, comma included;
        /// for example "Lobby, Main" fails here but would pass as a Description, whose list has no
        /// comma.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Name_Label), ResourceType = typeof(InputInfo))]
        public string Name { get; set; }

        /// <summary>
        /// StringLength only sets a maximum of 255 and accepts null, so the description may be
        /// omitted.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Description_Label), ResourceType = typeof(InputInfo))]
        public string Description { get; set; }

        /// <summary>
        /// Required on a list only rejects null, so an empty Doors list still passes this
        /// attribute.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("List of Associated Doors")]
        public List<DoorSelections> Doors { get; set; }
        /// <summary>
        /// Dates has no Required attribute, so a null list passes the attribute checks.
        /// </summary>
        public List<DatePair> Dates { get; set; }
    }

    /// <summary>
    /// One start/stop window; the two cross-property validators require StartTime to come before
    /// StopTime, so 10:00 to 09:00 fails on both fields.
    /// </summary>
    public class DatePair 
    {
        /// <summary>
        /// Required can never fail on a non-nullable DateTime, because a missing value binds as
        /// DateTime.MinValue; the ordering check against StopTime is what catches bad input.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StartTime_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_StartTime_Label), ResourceType = typeof(InputInfo))]
        [DateLessThenValidator(nameof(StopTime), OtherPropertyDisplayName = "Stop Time")]

        public DateTime StartTime { get; set; }

        /// <summary>
        /// Mirrors StartTime: StopTime must be later than StartTime, and Required has no effect on
        /// this non-nullable type.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_StopTime_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_StopTime_Label), ResourceType = typeof(InputInfo))]
        [DateGreaterThenValidator(nameof(StartTime), OtherPropertyDisplayName = "Start Time")]

        public DateTime StopTime { get; set; }
    }

    /// <summary>
    /// Pairs one door id with the mode to apply to that door; Required on the int and the enum
    /// never fails, so an id of 0 passes these attributes.
    /// </summary>
    public class DoorSelections 
    {
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Unique id of the door")]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Mode_Label), ResourceType = typeof(InputInfo))]
        public DoorTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// Request type with no members.
    /// </summary>
    public class GetAvailableDoors 
    { 

    }

    /// <summary>
    /// One door offered for selection, with the partition and site it belongs to.
    /// </summary>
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
    /// Response wrapping a status and the list of door choices; Results is settable and may be
    /// null.
    /// </summary>
    public class GetAvailableDoorsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of Available Doors")]
        public List<AvailableDoorInfo> Results { get; set; }
    }

    /// <summary>
    /// Paged query over DoorOneTimeRunTimeZone; it adds no members to the generic request.
    /// </summary>
    public class QueryDoorOneTimeRunHolidayTimeZones : GenericPagedRequest<DoorOneTimeRunTimeZone>
    {
        
    }

    /// <summary>
    /// Floor counterpart of the door read model, adding the name of the elevator that owns the
    /// floor.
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

        [Description("Mode of the timezone")]
        public FloorTimeZoneMode Mode
        {
            // Same unchecked cast as the door model: FloorTimeZoneMode is stored only in
            // TimeSpanStateVal.
            get => (FloorTimeZoneMode)TimeSpanStateVal;
            set => TimeSpanStateVal = (int)value;
        }

        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal { get; set; }
        public Guid? GroupId { get; set; }
    }

    /// <summary>
    /// Create request for floor one-time timezones; the name, description and date rules match the
    /// door request, with Floors in place of Doors.
    /// </summary>
    public class AddFloorOTRTimeZone
    {
        /// <summary>
        /// Same rules as the door name: 2 to 60 characters, and the forbidden list includes the
        /// comma that Description allows.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Name_Label), ResourceType = typeof(InputInfo))]
        public string Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Description_Label), ResourceType = typeof(InputInfo))]
        public string Description { get; set; }

        /// <summary>
        /// As with Doors, only a null Floors list is rejected; an empty one passes.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("List of Associated Floors")]
        public List<FloorSelections> Floors { get; set; }
        public List<DatePair> Dates { get; set; }
    }

    /// <summary>
    /// Pairs a floor id with its FloorTimeZoneMode; neither Required attribute can fail on these
    /// non-nullable types.
    /// </summary>
    public class FloorSelections
    {
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [ProtectorNet.CommonActors.FieldDescription(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_Description))]
        [ProtectorNet.CommonActors.PlaceHolder(typeof(InputInfo), nameof(InputInfo.OneTimeRunTimeZone_Mode_PlaceHolder))]
        [Display(Name = nameof(InputInfo.OneTimeRunTimeZone_Mode_Label), ResourceType = typeof(InputInfo))]
        public FloorTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// Request type with no members.
    /// </summary>
    public class GetAvailableFloors
    {

    }

    /// <summary>
    /// One floor offered for selection, with its partition, site, elevator name and floor number.
    /// </summary>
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

        [Description("Name of the associated elevator")]
        public string ParentName { get; set; }

        [Description("Floor Number")]
        public int FloorNumber { get; set; }
    }

    /// <summary>
    /// Response for floor choices; Results can only be set through the constructor.
    /// </summary>
    public class GetAvailableFloorsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The initial empty list is always replaced by the constructor, so passing null leaves
        /// Results null.
        /// </summary>
        [Description("List of Available Floors")]
        public IEnumerable<AvailableFloorInfo> Results { get; } = new List<AvailableFloorInfo>();

        /// <summary>
        /// Stores the caller's sequence as given; it is not copied, so a lazily evaluated sequence
        /// is enumerated only when Results is read.
        /// </summary>
        public GetAvailableFloorsResponse(IEnumerable<AvailableFloorInfo> results)
        {
            this.Results = results;
        }
    }

    /// <summary>
    /// Paged query over FloorOneTimeRunTimeZone; it adds no members to the generic request.
    /// </summary>
    public class QueryFloorOneTimeRunHolidayTimeZones : GenericPagedRequest<FloorOneTimeRunTimeZone>
    {

    }

    /// <summary>
    /// Groups one door schedule that applies across several dates and doors under a single GroupId;
    /// unlike the other models it uses DateOnly dates and integer StartTime and StopTime, and
    /// StopDate may be null.
    /// </summary>
    public class DoorOneTimeRunTimeZoneGroup
    {
        public string Name { get; set; }
        public Guid GroupId { get; set; }
        public List<DateOnly> Dates { get; set; }
        public DateOnly? StopDate { get; set; }
        public int StartTime { get; set; }
        public int StopTime { get; set; }

        public List<DoorSelection> Doors { get; set; }
        public int PartitionId { get; set; }
    }
}
