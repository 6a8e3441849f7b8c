using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    public partial class CameraIntegrationController : SydeRo
    {
        /// <summary>
        /// Updates an existing association with an elevator.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="elevatorId">The elevator identifier.</param>
        /// <param name="cameraPreset">The camera preset.</param>
        /// <returns>System.Object.</returns>
        public async Task<ActionResult<UpdateElevatorAssociationPresetResponse>> UpdateElevatorAssociationPreset(int id, int elevatorId,
            [SanitizeHtml] string cameraPreset)
        {
            // Both the context and the admin session are obtained before the query, since the
            // session drives the permission filter applied to it.
            var db = await GetDb();
            var session = await GetAdminSession();

            // The lookup goes through non-deleted elevator panels to non-deleted elevators and
            // applies the camera-integration permission filter, so an elevator that is
            // soft-deleted, sits on a soft-deleted panel, or is outside the admin's permissions is
            // reported exactly like one that does not exist.
            var elevator = await db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted()
                .SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Cameras)
                .Where(a => a.Id == elevatorId)
                .Include("Associations").FirstOrDefaultAsync();
            // A missing or inaccessible elevator yields 404 with the elevator id, while a missing
            // association on a visible elevator yields a validation error, so the two failures
            // stay distinguishable to the caller.
            if (elevator == null)
                return NotFound(elevatorId);

            // Here id is the camera id, not an association id: the association is matched by
            // CameraId among this elevator's associations, and if several matched, only the first
            // would be updated.
            var associationItem = elevator.Associations.FirstOrDefault(a => a.CameraId == id);

            // The validation error names both ElevatorId and Id because the pair, not either value
            // alone, is what failed to match.
            if (associationItem == null)
                return await ReturnValidationError(id, new ValidationResult[]{
                    new ValidationResult(Validation.CameraNoAssociation, new[]{"ElevatorId", "Id"})
                });

            // The preset is stored as given after HTML sanitizing; null or empty is written
            // through unchanged, which overwrites any preset already saved.
            associationItem.CameraPreset = cameraPreset;

            // This is the only write in the method; nothing changes in the database before the
            // elevator and association checks pass.
            await db.SaveChangesAsync();

            // The response echoes the request values rather than re-reading the row, so it reports
            // the preset as it was passed to SaveChangesAsync.
            return Ok(new UpdateElevatorAssociationPresetResponse
            {
                CameraPreset = cameraPreset,
                ElevatorId = elevatorId,
                Id = id
            });
        }
    }

    /// <summary>
    /// Class RemoveElevatorAssociationResponse.
    /// </summary>
    public class RemoveElevatorAssociationResponse : GenericDeleteResponse
    {
        /// <summary>
        /// Gets or sets the elevator identifier.
        /// </summary>
        /// <value>The elevator identifier.</value>
        public int ElevatorId { get; set; }
    }

    /// <summary>
    /// Class RemoveDoorAssociationResponse.
    /// </summary>
    public class RemoveDoorAssociationResponse : GenericDeleteResponse
    {
        /// <summary>
        /// Gets or sets the door identifier.
        /// </summary>
        /// <value>The door identifier.</value>
        public int DoorId { get; set; }
    }

    /// <summary>
    /// Add door association request
    /// </summary>
    public class AddDoorAssociation
    {
        /// <summary>
        /// Is this a primary camera
        /// </summary>
        /// <value><c>true</c> if this instance is primary; otherwise, <c>false</c>.</value>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the camera preset.
        /// </summary>
        /// <value>The camera preset.</value>
        public string? CameraPreset { get; set; }
    }

    /// <summary>
    /// Add door association response
    /// </summary>
    public class AddDoorAssociationResponse : GenericAddResponse
    {
        /// <summary>
        /// Door identifier
        /// </summary>
        /// <value>The door identifier.</value>
        public int DoorId { get; set; }
    }

    /// <summary>
    /// Result object for updating an existing elevator association preset
    /// </summary>
    /// <seealso cref="GenericAddResponse" />
    public class UpdateElevatorAssociationPresetResponse : GenericAddResponse
    {
        /// <summary>
        /// Gets or sets the elevator identifier.
        /// </summary>
        /// <value>The elevator identifier.</value>
        public int ElevatorId { get; set; }

        /// <summary>
        /// Gets or sets the camera preset.
        /// </summary>
        /// <value>The camera preset.</value>
        public string? CameraPreset { get; set; }
    }

    /// <summary>
    /// Result object for updating an existing door association preset
    /// </summary>
    /// <seealso cref="GenericAddResponse" />
    public class UpdateDoorAssociationPresetResponse : GenericAddResponse
    {
        /// <summary>
        /// Gets or sets the door identifier.
        /// </summary>
        /// <value>The door identifier.</value>
        public int DoorId { get; set; }

        /// <summary>
        /// Gets or sets the camera preset.
        /// </summary>
        /// <value>The camera preset.</value>
        public string? CameraPreset { get; set; }
    }

    /// <summary>
    /// Add elevator association request
    /// </summary>
    public class AddElevatorAssociation
    {
        /// <summary>
        /// Is this a primary camera
        /// </summary>
        /// <value><c>true</c> if this instance is primary; otherwise, <c>false</c>.</value>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the camera preset.
        /// </summary>
        /// <value>The camera preset.</value>
        public string? CameraPreset { get; set; }
    }

    /// <summary>
    /// Add elevator association response
    /// </summary>
    public class AddElevatorAssociationResponse : GenericAddResponse
    {
        /// <summary>
        /// Elevator identifier
        /// </summary>
        /// <value>The elevator identifier.</value>
        public int ElevatorId { get; set; }
    }

    /// <summary>
    /// Enable/Disable cameras in the system
    /// </summary>
    public class SetCameraState
    {
        /// <summary>
        /// Set if the camera is enabled in the system
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [Description("Set if the camera is enabled in the system")]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Set cameras state response
    /// </summary>
    public class SetCameraStateResponse
    {
        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Collection of camera groups in the VMS.
    /// </summary>
    public class GetGroupsResponse
    {
        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets a value indicating whether VMS supports camera groups or not
        /// </summary>
        public bool SupportsGroups { get; set; }

        /// <summary>
        /// Camera groups in the VMS
        /// </summary>
        /// <value>The collection of groups.</value>
        public IEnumerable<KeyValuePair<string, string>> Groups { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="groups">The camera groups</param>
        /// <param name="supportsGroups">True if VMS supports groups.</param>
        public GetGroupsResponse(IEnumerable<KeyValuePair<string, string>>? groups, bool supportsGroups)
        {
            // The property starts as an empty list, but this assignment replaces it with the
            // argument, so a null groups argument leaves Groups null.
            Groups = groups;

            // SupportsGroups is set independently of Groups, so a caller can report group support
            // with an empty or null collection.
            SupportsGroups = supportsGroups;
        }
    }

    /// <summary>
    /// Collection of cameras for sync
    /// </summary>
    public class SyncronizeCameras
    {
        /// <summary>
        /// Groups for sync
        /// </summary>
        /// <value>The groups for sync.</value>
        public List<String> Groups { get; } = new List<string>();

        /// <summary>
        /// Groups is get-only, so this constructor and the initializer are the only places it can
        /// be set; both produce an empty list, and request binding fills it by adding to that list.
        /// </summary>
        public SyncronizeCameras()
        {
            // Resetting to a fresh empty list here means Groups is never null on a newly created
            // request.
            Groups = new List<string>();
        }
    }

    /// <summary>
    /// Collection of cameras returned upon sync operation.
    /// </summary>
    public class SyncronizeCamerasResponse
    {
        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Collection of cameras in VMS
        /// </summary>
        /// <value>The collection of cameras.</value>
        public IEnumerable<Camera> Results { get; } = new List<Camera>();

        /// <summary>
        /// Groups has no setter, so its value comes only from the constructor.
        /// </summary>
        public IEnumerable<string> Groups { get; } = new List<string>();

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="results">The returned cameras from sync</param>
        public SyncronizeCamerasResponse(IEnumerable<Camera>? results, IEnumerable<string>? groups = null)
        {
            // Unlike Groups below, Results is not defaulted, so a null results argument leaves
            // Results null.
            Results = results;

            // A null groups argument falls back to an empty list, so Groups is never null after
            // construction.
            Groups = groups ?? new List<string>();
        }
    }

    /// <summary>
    /// Class QueryCameraIntegrators.
    /// </summary>
    public class QueryCameraIntegrators : GenericPagedRequest<CameraIntegrator>
    {
        /// <summary>
        /// Gets or sets the partition identifier.
        /// </summary>
        /// <value>The partition identifier.</value>
        public int? PartitionId { get; set; }
    }

    /// <summary>
    /// Results object showing camera association append hc data
    /// </summary>
    public class CameraAssociationViewModel
    {
        /// <summary>
        /// Camera association ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the camera's name.
        /// </summary>
        /// <value>The camera's name.</value>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the camera.
        /// </summary>
        /// <value>The type of the camera.</value>
        public string? CameraType { get; set; }

        /// <summary>
        /// Gets or sets the camera address1.
        /// </summary>
        /// <value>The camera address1.</value>
        public string? CameraAddress1 { get; set; }

        /// <summary>
        /// Gets or sets the camera address2.
        /// </summary>
        /// <value>The camera address2.</value>
        public string? CameraAddress2 { get; set; }

        /// <summary>
        /// Gets or sets the camera address3.
        /// </summary>
        /// <value>The camera address3.</value>
        public string? CameraAddress3 { get; set; }

        /// <summary>
        /// Gets or sets the camera address4.
        /// </summary>
        /// <value>The camera address4.</value>
        public string? CameraAddress4 { get; set; }

        /// <summary>
        /// Gets or sets the camera information1.
        /// </summary>
        /// <value>The camera information1.</value>
        public string? CameraInfo1 { get; set; }

        /// <summary>
        /// Gets or sets the camera information2.
        /// </summary>
        /// <value>The camera information2.</value>
        public string? CameraInfo2 { get; set; }

        /// <summary>
        /// Gets or sets the camera information3.
        /// </summary>
        /// <value>The camera information3.</value>
        public string? CameraInfo3 { get; set; }

        /// <summary>
        /// Gets or sets the camera information4.
        /// </summary>
        /// <value>The camera information4.</value>
        public string? CameraInfo4 { get; set; }

        /// <summary>
        /// Gets or sets the partition identifier.
        /// </summary>
        /// <value>The partition identifier.</value>
        public int PartitionId { get; set; }

        /// <summary>
        /// Gets or sets the camera integrator identifier.
        /// </summary>
        /// <value>The camera integrator identifier.</value>
        public int CameraIntegratorId { get; set; }

        /// <summary>
        /// If the camera association has been assigned with other components.
        /// </summary>
        /// <value><c>true</c> if this instance is assigned; otherwise, <c>false</c>.</value>
        public bool IsAssigned { get; set; }

        /// <summary>
        /// Gets or sets the camera preset.
        /// </summary>
        /// <value>The preset.</value>
        public string? Preset { get; set; }
    }

    /// <summary>
    /// Request for finding a camera
    /// </summary>
    public class FindCamera
    {
        /// <summary>
        /// Camera id
        /// </summary>
        /// <value>The identifier.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Request for purging cameras
    /// </summary>
    public class PurgeCameras
    {
        /// <summary>
        /// Camera id
        /// </summary>
        /// <value>The identifier.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Response for purging cameras
    /// </summary>
    public class PurgeCamerasResponse
    {
        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// List of camera integration cameras purged
        /// </summary>
        /// <value>List of ids.</value>
        public IEnumerable<int> CamerasPurged { get; } = new List<int>();

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="camerasPurged">The cameras purged</param>
        public PurgeCamerasResponse(IEnumerable<int>? camerasPurged)
        {
            // The empty-list initializer is replaced by the argument, so passing null leaves
            // CamerasPurged null.
            CamerasPurged = camerasPurged;
        }
    }

    /// <summary>
    /// Class DoorCameraList.
    /// </summary>
    public class DoorCameraList
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Class ElevatorCameraList.
    /// </summary>
    public class ElevatorCameraList
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Cameras view data
    /// </summary>
    public class CameraViewResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraViewResponse()
        {
            // Results starts as an empty list so a response with no integrators serializes an
            // empty collection instead of null.
            Results = new List<Integrator>();
        }

        /// <summary>
        /// The results by integrator
        /// </summary>
        /// <value>The results.</value>
        public List<Integrator> Results { get; set; }

        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// VMS integrator information
        /// </summary>
        public class Integrator
        {
            /// <summary>
            /// Integrator constructor
            /// </summary>
            public Integrator()
            {
                // Cameras starts as an empty list so an integrator without cameras can be added to
                // without a null check.
                Cameras = new List<IntegratorCameras>();
            }

            /// <summary>
            /// Integrator identifier
            /// </summary>
            /// <value>The identifier.</value>
            public int Id { get; set; }

            /// <summary>
            /// Integrator type
            /// </summary>
            /// <value>The type.</value>
            public CameraIntegratorType Type { get; set; }

            /// <summary>
            /// Name of the VMS instance
            /// </summary>
            /// <value>The name.</value>
            public string? Name { get; set; }

            /// <summary>
            /// Gets or sets the cameras.
            /// </summary>
            /// <value>The cameras.</value>
            public List<IntegratorCameras> Cameras { get; set; }
        }

        /// <summary>
        /// Cameras within integrator
        /// </summary>
        public class IntegratorCameras
        {
            /// <summary>
            /// Gets or sets the site address.
            /// </summary>
            /// <value>The site address.</value>
            public string? SiteAddress { get; set; }

            /// <summary>
            /// Gets or sets the camera address.
            /// </summary>
            /// <value>The camera address.</value>
            public string? CameraAddress { get; set; }
        }
    }

    /// <summary>
    /// Time of the targeted camera integrator
    /// </summary>
    public class QueryCameraIntegratorTimeResponse
    {
        /// <summary>
        /// Gets or sets the response status. (only non-negative for a valid request)
        /// </summary>
        /// <value>The response status.</value>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Time of server and targeted camera integrator in local datetime stamp
        /// </summary>
        /// <value>The time of VMS target.</value>
        public string? Time { get; set; }
    }

    /// <summary>
    /// Class QueryCamerasForDoor.
    /// </summary>
    public class QueryCamerasForDoor : GenericPagedRequest<CameraAssociationViewModel>
    {
    }

    /// <summary>
    /// Query cameras for association to elevator
    /// </summary>
    /// <seealso cref="GenericPagedRequest{TEntity}" />
    public class QueryCamerasForElevator : GenericPagedRequest<CameraAssociationViewModel>
    {
    }

    /// <summary>
    /// Query cameras by integrator
    /// </summary>
    /// <seealso cref="GenericPagedRequest{TEntity}" />
    public class QueryCamerasByIntegrator : GenericPagedRequest<Camera>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryCamerasByIntegrator"/> class.
        /// </summary>
        public QueryCamerasByIntegrator()
        {
            // Camera listings by integrator default to 500 items per page; a value bound from the
            // request afterwards can still change it.
            PerPage = 500;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }
    }

    /// <summary>
    /// Query all cameras by all integrations the user has access to
    /// </summary>
    /// <seealso cref="GenericPagedRequest{TEntity}" />
    public class QueryAllCamerasByIntegrator : GenericPagedRequest<Camera>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryAllCamerasByIntegrator"/> class.
        /// </summary>
        public QueryAllCamerasByIntegrator()
        {
            // Same default page size of 500 as the single-integrator query, set here because the
            // base request does not provide it.
            PerPage = 500;
        }
    }

    /// <summary>
    /// Class QueryAllCamerasByPartition.
    /// </summary>
    /// <seealso cref="GenericPagedRequest{TEntity}" />
    public class QueryAllCamerasByPartition : GenericPagedRequest<Camera>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryAllCamerasByPartition"/> class.
        /// </summary>
        public QueryAllCamerasByPartition()
        {
            // Partition camera listings default to 500 per page as well.
            PerPage = 500;
        }

        /// <summary>
        /// Gets or sets the partition identifier.
        /// </summary>
        /// <value>The partition identifier.</value>
        public int PartitionId { get; set; }
    }

    /// <summary>
    /// Query cameras by these types
    /// </summary>
    /// <seealso cref="GenericPagedRequest{TEntity}" />
    public class QueryCameraIntegratorsByType : GenericPagedRequest<CameraIntegrator>
    {
    }

    /// <summary>
    /// Https proxy
    /// </summary>
    public class HttpsProxy
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string? Url { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object? Data { get; set; }
    }

    /// <summary>
    /// Https proxy response
    /// </summary>
    public class HttpsProxyResponse : IActionResult
    {
        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public string? ContentType { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; set; }

        /// <summary>
        /// Executes the result asynchronous.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>Task.</returns>
        public async Task ExecuteResultAsync(ActionContext context)
        {
            // The status code is set before any body is written, because once the response has
            // started it can no longer be changed.
            context.HttpContext.Response.StatusCode = (int)StatusCode;

            // Content type is set only when one is given; otherwise the response keeps whatever
            // content type it already had.
            if (!String.IsNullOrEmpty(ContentType))
                context.HttpContext.Response.ContentType = ContentType;

            // Content is written as-is as the whole body.
            await context.HttpContext.Response.WriteAsync(Content);
        }
    }

    /// <summary>
    /// Class AddCameraIntegrator.
    /// Implements the <see cref="System.ComponentModel.DataAnnotations.IValidatableObject" />.
    /// </summary>
    /// <seealso cref="System.ComponentModel.DataAnnotations.IValidatableObject" />
    public class AddCameraIntegrator : IValidatableObject
    {
        /// <summary>
        /// VMS instance name
        /// </summary>
        /// <value>The name.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(255, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "CameraIntegrator_Name_PlaceHolder")]
        public string? Name { get; set; }

        /// <summary>
        /// Integrator associated partition
        /// </summary>
        /// <value>The partition identifier.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Description("Associated Partition Id")]
        public int PartitionId { get; set; }

        /// <summary>
        /// VMS integrator type
        /// </summary>
        /// <value>The type of the integrator.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [EnumDataType(typeof(CameraIntegratorType))]
        [Description("VMS integrator type")]
        public CameraIntegratorType? IntegratorType { get; set; }

        /// <summary>
        /// IP or DNS name of the VMS instance
        /// </summary>
        /// <value>The address.</value>
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_Address_Description")]
        [PlaceHolder(typeof(InputInfo), "CameraIntegrator_Address_PlaceHolder")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Description("IP or DNS name of the VMS system")]
        public string? Address { get; set; }

        /// <summary>
        /// VMS instance secondary URL
        /// </summary>
        /// <value>The address additional.</value>
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_AddressAdditional_Description")]
        [PlaceHolder(typeof(InputInfo), "CameraIntegrator_AddressAdditional_PlaceHolder")]
        public string? AddressAdditional { get; set; }

        /// <summary>
        /// Username to access VMS
        /// </summary>
        /// <value>The username.</value>
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_Username_Description")]
        [PlaceHolder(typeof(InputInfo), "CameraIntegrator_Username_PlaceHolder")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Description("Username to access VMS")]
        public string? Username { get; set; }

        /// <summary>
        /// Passwrod for a username to access VMS
        /// </summary>
        /// <value>The password.</value>
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_Password_Description")]
        [PlaceHolder(typeof(InputInfo), "CameraIntegrator_Password_PlaceHolder")]

        [Description("Password for username to access VMS")]
        public string? Password { get; set; }

        /// <summary>
        /// VMS instance timezone
        /// </summary>
        /// <value>The time zone.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [FieldDescription(typeof(InputInfo), "Site_TimeZone_Description")]
        [PlaceHolder(typeof(InputInfo), "Site_TimeZone_PlaceHolder")]
        [Description("Timezone the VMS resides in")]
        public string? TimeZone { get; set; }

        /// <summary>
        /// Enable GPU acceleration in the client library
        /// </summary>
        /// <value><c>true</c> if [enable GPU acceleration]; otherwise, <c>false</c>.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(false)]
        public bool EnableGpuAcceleration { get; set; }

        /// <summary>
        /// Gets or sets the playback synchronize.
        /// </summary>
        /// <value>The playback synchronize.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(10)]
        [FieldDescription(typeof(InputInfo), "CameraIntegrator_PlaybackSync_Description")]
        public int PlaybackSync { get; set; }

        /// <summary>
        /// Gets or sets the integrator flags.
        /// </summary>
        /// <value>The integrator flags.</value>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(0)]
        public int IntegratorFlags { get; set; }

        /// <summary>
        /// Enable 'Secure' HTTPS proxy instead of a 'Passthrough' proxy.
        /// </summary>
        /// <value><c>true</c> if [HTTPS proxy]; otherwise, <c>false</c>.</value>
        public bool HTTPSProxy { get; set; }

        /// <summary>
        /// Validates the specified validation context.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>IEnumerable&lt;ValidationResult&gt;.</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // These checks run in addition to the attribute rules on the properties and only add
            // address errors.
            var results = new List<ValidationResult>();

            Uri uriResult = null;

            // The address must parse as an absolute URI, so a bare host name or IP without a
            // scheme fails this check even though the property is described as an IP or DNS name;
            // a null or empty address also fails here.
            if (!Uri.TryCreate(Address, UriKind.Absolute, out uriResult) || uriResult == null)
                results.Add(new ValidationResult(Validation.InvalidAddressSpecified, new[] { "Address" }));

            // An empty list means the address passed; each failure is tied to the Address member
            // so it is reported against that field.
            return results;
        }
    }
}
