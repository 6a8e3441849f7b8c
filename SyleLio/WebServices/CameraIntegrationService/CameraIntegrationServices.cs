/*
 * Defines the request and response bodies for the camera-integration endpoints: registering and
 * listing video management servers, syncing and purging their cameras, reading camera and profile
 * state, and saving camera grid layouts. Requests carry DataAnnotations attributes that model
 * validation checks before a handler sees them, and AddCameraIntegrator adds its own address check
 * through IValidatableObject. Several responses pair their results with a ResponseStatus and take
 * their collections through the constructor, so those collections cannot be replaced afterwards.
 * Paged queries build on GenericPagedRequest, and HttpsProxyResponse is itself the MVC action
 * result that writes a proxied reply straight to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Common.Enums;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using ProtectorNet.Cameras.Recording.Status;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    /// <summary>
    /// Carries only the wanted enabled flag, so the camera it applies to must come from elsewhere
    /// in the request, not from this body.
    /// </summary>
    public class SetCameraState
    {
        [Description("Set if the camera is enabled in the system")]
		public bool Enabled { get; set; }
    }
    public class SetCameraStateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Groups and SupportsGroups are both filled by the constructor, and the list initializer on
    /// Groups is replaced by whatever the caller passes, null included.
    /// </summary>
    public class GetGroupsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// A collection of groupnames for the integrator that
        /// stores the cameras
        /// </summary>
        public IEnumerable<KeyValuePair<string,string>> Groups { get; } = new List<KeyValuePair<string, string>>();
        public GetGroupsResponse(
            IEnumerable<KeyValuePair<string, string>> groups,
            bool supportsGroups)
        {
            Groups = groups;
            SupportsGroups = supportsGroups;
        }
        /// <summary>
        /// In cases like Milestone, MilestoneXPro
        /// cameras are not grouped. So the UI can display
        /// an alert that cameras can only be sync by camera integrator id
        /// </summary>
        public bool SupportsGroups { get; set; }
    }

    

    public class SyncronizeCameras
    {
        //Application supports multiple groups to be sync at once or optionally
        //sync the entire integrator if none are specified
        public List<string> Groups { get; } = new List<string>();
        /// <summary>
        /// The constructor leaves Groups empty, so a request that names no groups takes the
        /// whole-integrator path.
        /// </summary>
        public SyncronizeCameras()
        {
            Groups = new List<string>();
        }
    }

    public class SyncronizeCamerasResponse
    {
        /// <summary>
        /// A collection of cameras sync'd
        /// </summary>
        /// <param name="results">The number of cameras sync'd</param>
        /// <param name="groups">The groups reported</param>
        public SyncronizeCamerasResponse(IEnumerable<Camera> results, IEnumerable<string> groups = null)
        {
            Results = results;
            // A null groups argument, which is the default, becomes an empty list, so the response
            // always has a Groups collection; Results is stored exactly as given.
            Groups = groups ?? new List<string>();
        }

        public IEnumerable<Camera> Results { get; } = new List<Camera>();
        public IEnumerable<string> Groups { get; } = new List<string>();

        public ResponseStatus ResponseStatus { get; set; }
    }

    public class QueryCameraIntegrators
        : GenericPagedRequest<CameraIntegrator>
    { 
	/// <summary>
	/// Nullable, so a query can leave out the partition filter entirely instead of sending zero.
	/// </summary>
	public int? PartitionId { get; set; }
    }

    public class CameraViewModel : CameraAssociationViewModel
    {
	public string SerialNumber { get; set; }
	public string FirmwareVersion { get; set; }
	public bool Enable { get; set; }
	public bool SupportPTZ { get; set; }
	public string Username { get; set; }
	public DateTime CreatedOn { get; set; }
	public DateTime? LastUpdated { get; set; }
	//A collection of CameraAbilities flags for method invoking
	public string Capabilities { get; set; }

	/// <summary>
	/// A selected CameraProfile by user to
	/// be used as camera source when configured
	/// </summary>
	public int? PrimaryProfileId { get; set; }
	public int? SecondaryProfileId { get; set; }
	//Used when re-assigning cameras to a no management partition
	public int? ParentCameraId { get; set; }
    }

    /// <summary>
    /// Base shape shared by camera views; State and Profiles are left null unless the code building
    /// the view fills them.
    /// </summary>
    public class CameraAssociationViewModel
    {
		public int Id { get;  set; }
		public string Name { get;  set; }
        public string Description { get; set; }
		public string Manufacturer { get;  set; }
		public string Model { get;  set; }
        public CameraAbilities Abilities { get; set; }
		public int PartitionId { get;  set; }
		public int CameraIntegratorId { get;  set; }
		public bool SupportPTZ { get;  set; }
		public List<ProtectorNet.Db.CameraPreset> PTZPresets { get; set; }
		/// <summary>
		/// Primary and Secondary
		/// </summary>
		public List<CameraProfileViewModel> Profiles { get; set; }
		/// <summary>
		/// State collection that includes detailed information
		/// on the camera availability
		/// </summary>
        public Dictionary<string, string> State { get; set; }
		/// <summary>
		/// A selected CameraProfile by user to
		/// be used as camera source when configured
		/// </summary>
		public int? PrimaryProfileId { get; set; }
		public int? SecondaryProfileId { get; set; }
		//Used to indiciate camera assignment to various views
		public bool IsAssigned { get; set; }
		//Used for PTZ camera presets
		public string Preset { get; set; }
		//Used for redirecting a users camera selection to the underlying engine
		public string SourceId { get; set; }
		//The address to the camera media server
		public string SourceAddr { get; set; }
		public string ServerName { get; set; }
    }

    /// <summary>
    /// Under DataContract serialization only members marked DataMember are written, so adding a
    /// property without that attribute keeps it out of the output.
    /// </summary>
    [DataContract]
    public class CameraProfileViewModel
    {
        [DataMember]
		public int Id { get; set; }
        [DataMember]
		public string Name { get; set; }
        [DataMember]
		public int ResolutionWidth { get; set; }
        [DataMember]
		public int ResolutionHeight { get; set; }
        [DataMember]
		public int FrameRate { get; set; }
        /// <summary>
        /// Excluded from serialized output, so the owning camera id never reaches the client
        /// through this view.
        /// </summary>
        [IgnoreDataMember]
		public int CameraId { get; set; }
		[DataMember]
		/// <summary>
		/// Default enum of None indicates to use the system default for the given
		/// brand type. Integrators who offer other services will override this 
		/// to implement various third-party builtin tooling to get motion
		/// 
		/// Ex: Milestone/milestoneXPro, etc.
		/// </summary>
		public MotionEngineType MotionEngine { get; set; }
        [DataMember]
		/// <summary>
		/// State collection that includes detailed information
		/// on the camera profile availability
		/// </summary>
        public Dictionary<string, string> State { get; set; }
    }

    public class CameraListViewModel
    {
	public int Id { get;  set; }
	public string Name { get;  set; }
	public int CameraIntegratorId { get;  set; }
	public string CameraIntegrator { get;  set; }
    }

    public class FindCamera
    {
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public int Id { get; set; }
    }
    /// <summary>
    /// Administratively purge a camera integrator of cameras
    /// They may currently be assigned to a partition (like the root)
    /// are part of the integrator but not assigned to a partition
    /// or fully removed from the system by passing...
    /// 
    /// Id = 0 purge orphaned cameras
    /// Id = 1 purge non partition cameras
    /// Id = 2 purge all cameras
    /// Id > 2 purge specified integrator
    /// </summary>
    public class PurgeCameras
    {
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public int Id { get; set; }
    }

    public class PurgeCamerasResponse
    { 
	/// <summary>
	/// The purged ids are stored as given; the list initializer on CamerasPurged is always replaced
	/// by this argument.
	/// </summary>
	public PurgeCamerasResponse(IEnumerable<int> camerasPurged)
	{
	   CamerasPurged = camerasPurged;
	}

	public ResponseStatus ResponseStatus { get; set; }
	public IEnumerable<int> CamerasPurged { get; } = new List<int>();
    }


    public class GetCameraIntegratorResponse : GenericFindResponse<CameraIntegrator>
    {
        //Constructor
        public GetCameraIntegratorResponse(CameraIntegrator result, CameraIntegratorStatusEntity status) : base(result)
        {
            // With no status, State stays null; otherwise each entry in status.States becomes its
            // key mapped to the inner Value of that entry.
            if (status != default(CameraIntegratorStatusEntity))
                State = status.States.ToDictionary(e => e.Key, e => e.Value.Value);
        }
        //System properties
        public Dictionary<string, string> State { get; set; }
    }


    public class ElevatorCameraList
    {
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public int Id { get; set; }
    }

    public class QueryCameraIntegratorTimeResponse
    {
	public ResponseStatus ResponseStatus { get; set; }
	public string Time { get; set; }
    }

    public class QueryCamerasByIntegrator
        : GenericPagedRequest<ProtectorNet.Db.Camera>
    {
	public QueryCamerasByIntegrator()
	{
	    // Sets a default page size of 500; because model binding sets properties after the
	    // constructor runs, a request that sends its own PerPage replaces it.
	    PerPage = 500;
	}
	public int Id { get; set; }
    }

    //Results should always return with the integrator appended
    //QueryCamerasByIntegrator serialization has matured to the 
    //point that will break backwards compat
    public class QueryAllCamerasByIntegrator
        : GenericPagedRequest<ProtectorNet.Db.Camera>
    {
	public QueryAllCamerasByIntegrator()
	{
	    PerPage = 500;
	}
    }

    public class QueryAllCamerasByPartition
        : GenericPagedRequest<Camera>
    {
	public QueryAllCamerasByPartition()
	{
	    PerPage = 500;
	}

	public int? PartitionId { get; set; }
    }



    public class HttpsProxy
    {
	public string Url { get; set; }
	public object Data { get; set; }
    }

    /// <summary>
    /// Acts as both the response data and the MVC result, so a handler can return it and have the
    /// proxied status, type and body written without a formatter.
    /// </summary>
    public class HttpsProxyResponse : IActionResult
    {
	//http content type string 
	public string ContentType { get; set; }
	public HttpStatusCode StatusCode { get; set; }
	public string Content { get; set; }
		
	//Handles JSON data result back to the client
	public async Task ExecuteResultAsync(ActionContext context)
	{
	    // The status must be set before the body is written, since writing starts the response and
	    // the headers can no longer change after that.
	    context.HttpContext.Response.StatusCode = (int)StatusCode;

	    // An empty or null ContentType leaves the response with whatever content type it already
	    // had.
	    if (!string.IsNullOrEmpty(ContentType))
		context.HttpContext.Response.ContentType = ContentType;
				
	    // Content is written as text exactly as held, with no re-encoding of the proxied body.
	    await context.HttpContext.Response.WriteAsync(Content);
	}
    }

    public class AddCameraIntegrator : IValidatableObject
    {
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[StringLength(255, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
	[CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
	[FieldDescription(typeof(InputInfo), "CameraIntegrator_Name_Description")]
	[PlaceHolder(typeof(InputInfo), "CameraIntegrator_Name_PlaceHolder")]
	public string Name { get; set; }

	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[Description("Associated Partition Id")]
	public int PartitionId { get; set; }

	/// <summary>
	/// Nullable, so Required can reject a missing type, while EnumDataType rejects numbers that are
	/// not members of CameraIntegratorType.
	/// </summary>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[EnumDataType(typeof(CameraIntegratorType))]
	[Description("VMS integrator type")]
	public CameraIntegratorType? IntegratorType { get; set; }

	[FieldDescription(typeof(InputInfo), "CameraIntegrator_Address_Description")]
	[PlaceHolder(typeof(InputInfo), "CameraIntegrator_Address_PlaceHolder")]
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[Description("IP or DNS name of the VMS system")]
	public string Address { get; set; }
	[FieldDescription(typeof(InputInfo), "CameraIntegrator_Username_Description")]
	[PlaceHolder(typeof(InputInfo), "CameraIntegrator_Username_PlaceHolder")]
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[Description("Username to access VMS")]
	public string Username { get; set; }
	/// <summary>
	/// Unlike Username, Password is not required, so a server can be added with no password.
	/// </summary>
	[FieldDescription(typeof(InputInfo), "CameraIntegrator_Password_Description")]
	[PlaceHolder(typeof(InputInfo), "CameraIntegrator_Password_PlaceHolder")]
	[Description("Password for username to access VMS")]
	public string Password { get; set; }
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[FieldDescription(typeof(InputInfo), "Site_TimeZone_Description")]
	[PlaceHolder(typeof(InputInfo), "Site_TimeZone_PlaceHolder")]
	[Description("Timezone the VMS resides in")]
	public string TimeZone { get; set; }
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DefaultValue(false)]
	public bool EnableGpuAcceleration { get; set; }

	/// <summary>
	/// DefaultValue only describes the value 10 for tooling; a new instance still starts at 0 until
	/// something sets it.
	/// </summary>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DefaultValue(10)]
	[FieldDescription(typeof(InputInfo), "CameraIntegrator_PlaybackSync_Description")]
	public int PlaybackSync { get; set; }

	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DefaultValue(0)]
	public int IntegratorFlags { get; set; }

	public bool HTTPSProxy { get; set; }

	/// <summary>
	/// Adds a check that the attributes cannot express: Address must parse as an absolute URI, and
	/// a failure is reported against the Address member so it shows on that field.
	/// </summary>
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
	    var validationResults = new List<ValidationResult>();
			
	    Uri uriAddress = null;

	    if (!Uri.TryCreate(Address, UriKind.Absolute, out uriAddress) || null == uriAddress)
		validationResults.Add(new ValidationResult(Validation.InvalidAddressSpecified, new[] { nameof(Address) }));

	    return validationResults;
	}
    }


    /// <summary>
    /// Pairs a camera database record with a key-value State collection describing the camera's
    /// availability.
    /// </summary>
    public class CameraResult
    {
	//Camera record from the database
	public ProtectorNet.Db.Camera Result { get; set; }
	//State collection that includes detailed information
	//on the camera availability
        public Dictionary<string, string> State { get; set; }
    }

    public class QueryCameraMatrixTemplates
        : GenericPagedRequest<CameraMatrixTemplate>
    {
    }

    /// <summary>
    /// Only Name is required here; Template may be null, and Global makes the template visible to
    /// every user instead of only its owner.
    /// </summary>
    public class AddCameraMatrixTemplate
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Name of the user template")]
        public string Name { get; set; }
        /// <summary>
        /// Flags this template as a global
        /// preferance for all users to see
        /// them
        /// </summary>
        public bool Global { get; set; }

        public CameraMatrixTemplateData Template { get; set; }
    }

    /// <summary>
    /// Inherits every field and rule of AddCameraMatrixTemplate, including the required Name, and
    /// adds the Id of the template to replace.
    /// </summary>
    public class UpdateCameaMarixTemplate
        : AddCameraMatrixTemplate
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A layout is the grid size in Dimensions plus one Streams entry for each placed camera.
    /// </summary>
    public class CameraMatrixTemplateData
    {
        public CameraMatrixTemplateDimensions Dimensions { get; set; }
        public List<CameraMatrixTemplateStream> Streams { get; set; }
    }

    public class CameraMatrixTemplateDimensions
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Places one camera, by CameraId, in the grid at GridPositionX and GridPositionY, with Width
    /// and Height giving the area it takes up.
    /// </summary>
    public class CameraMatrixTemplateStream
    {
        public int GridPositionX { get; set; }
        public int GridPositionY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int CameraId { get; set; }
    }
}
