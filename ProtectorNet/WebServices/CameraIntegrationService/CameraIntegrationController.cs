using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CameraIntegration;
using ProtectorNet.CameraIntegration.ValnebexV1;
using ProtectorNet.CameraIntegration.ExacqV1;
using ProtectorNet.CameraIntegration.MilestoneV1;
using ProtectorNet.CameraIntegration.DWSpectrumV1;
using ProtectorNet.CameraIntegration.Valerus;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Recording.Services;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;
using ProtectorNet.Lang;
using ProtectorNet.ACE.Server;
using ProtectorNet.Database.SQL;
using ProtectorNet.Obsidian;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI;
using Microsoft.FeatureManagement.Mvc;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;


namespace ProtectorNet.WebServices.CameraIntegrationService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	[FeatureGate(VendorFeatureFlags.Cameras)]
	public class CameraIntegrationController : SydeRo
	{
		private readonly IDatabaseOperations _databaseOperations;
		private readonly IPanelDataManager _panelDataManager;
        private readonly IVendorFeatures _vendorFeatures;
		private readonly IRecordingSessionStore _recordingSessionStore;
		private readonly IStatusTracker _statusTracker;
		private readonly SnapshotService _snapshotRefresher;
		private readonly ICameraActionFactory _cameraActionFactory;
		private readonly ILicenseManager _licenseManager;
		private readonly IServiceProvider _serviceProvider;
		private readonly ILicenseDirector _licenseDirector;
		private readonly ITimeProvider _timeProvider;



        public CameraIntegrationController(
			IServiceProvider serviceProvider,
			ITimeProvider timeProvider,
			IDatabaseOperations databaseOperations,
			IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ILicenseDirector licenseDirector,
			ILicenseManager licenseManager,
			ILinkingManager linkingManager,
            ITenantDatabaseLocator dbLocator,
			IPanelDataManager panelDataManager,
			IVendorFeatures vendorFeatures,
			IAdminActivityFactory adminActivityFactory,
			IPrivilegeCache privilegeCache,
			IRecordingSessionStore recordingSessionStore,
			IStatusTracker statusTracker,
			SnapshotService snapshotRefresher,
			ICameraActionFactory cameraActionFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {
			_licenseManager = licenseManager;
			_serviceProvider = serviceProvider;
			_licenseDirector = licenseDirector;
			_databaseOperations = databaseOperations;
			_timeProvider = timeProvider;
			_panelDataManager = panelDataManager;
			_vendorFeatures = vendorFeatures;
			_recordingSessionStore = recordingSessionStore;
			_statusTracker = statusTracker;
			_snapshotRefresher = snapshotRefresher;
			_cameraActionFactory = cameraActionFactory;
		}

        [HttpGet("/api/CameraIntegrators/AvailableIntegrators")]
        public IActionResult QueryAvailableIntegrators() {
	        return new OkObjectResult(new {
#if CAMERA_INTEGRATOR_TYPES // CameraIntegratorType has no Onvif or DWSpectrumBlue yet, and IVendorFeatures.CameraIntegrators is still CommonActors' enum.
		        CameraIntegratorTypes = _vendorFeatures.CameraIntegrators.Except(new List<CameraIntegratorType>() { CameraIntegratorType.Onvif })
#else
		        CameraIntegratorTypes = _vendorFeatures.CameraIntegrators
#endif
	        });
        }

        [SwaggerNotDocumented]
        [HttpGet("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpPut("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpPost("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpDelete("/api/CameraIntegrators/{Id}/Proxy")]
        public async Task<object> ProxyCameraRequest([FromRoute] int id, [FromQuery] string url, HttpsProxy request) {
	        using var db = await GetDb();
	        var session = await GetAdminSession();

	        var requestURL = string.IsNullOrEmpty(request?.Url) ? url : request.Url;
	        if (string.IsNullOrEmpty(requestURL)) {
		        return BadRequest();
	        }

	        var integrator = await db.ThirdPartyCameraIntegrators
		        .FilterSoftDeleted()
		        .FilterActorByPermission(session, Permissions.View_Camera_Systems)
		        .FirstOrDefaultAsync(a => a.Id == id);
	        if (integrator == null) {
		        return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] {"Id" }));
	        }

	        var actions = _cameraActionFactory.GetActions(integrator.IntegratorType);
	        if (!integrator.HTTPSProxy && actions?.RequiresProxy != true) {
		        return await ReturnValidationError(request, new ValidationResult(Validation.IntergratorNoHTTPProxy, new[] {"Id" }));
	        }

	        var path = integrator.Address + requestURL;

	        var isValid = Uri.TryCreate(path, UriKind.Absolute, out var target) &&
	                      Uri.TryCreate(integrator.Address, UriKind.Absolute, out var origin) &&
	                      Uri.Compare(target, origin,
		                      UriComponents.SchemeAndServer,
		                      UriFormat.Unescaped,
		                      StringComparison.OrdinalIgnoreCase) == 0;

	        if (!isValid) {
		        return await ReturnValidationError(
			        request,
			        new ValidationResult(Validation.InvalidAddressSpecified, new[] { "Url" }));
	        }

	        var webRequest = await BuildProxyRequest(integrator, actions, target, request);
	        var httpResponse = webRequest == null ? null : await ProxyHttpClient.SendAsync(webRequest);
	        if (httpResponse?.StatusCode == System.Net.HttpStatusCode.Unauthorized && actions != null) {
		        await actions.InvalidateProxySession(webRequest, integrator);
		        httpResponse.Dispose();
		        webRequest.Dispose();
		        webRequest = await BuildProxyRequest(integrator, actions, target, request);
		        httpResponse = webRequest == null ? null : await ProxyHttpClient.SendAsync(webRequest);
	        }
	        if (httpResponse == null || httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
		        httpResponse?.Dispose();
		        webRequest?.Dispose();
		        return await ReturnValidationError(
			        request,
			        new ValidationResult(Validation.ValidationErrorAuthticationFailed, new[] { "Id" })
		        );
	        }

	        using (webRequest)
	        using (httpResponse) {
		        return await FormatHttpProxyResponse(httpResponse);
	        }
        }

        private static readonly string[] ForwardedProxyHeaders = {
			"VII-Authorization",
			"Accept"
		};

        private static readonly HttpClient ProxyHttpClient = new(new HttpClientHandler());

        private async Task<HttpRequestMessage> BuildProxyRequest(
	        ThirdPartyCameraIntegrator integrator,
	        ICameraIntegratorActions actions,
	        Uri target,
	        HttpsProxy request) {

	        var webRequest = new HttpRequestMessage {
		        Method = new HttpMethod(Request.Method),
		        RequestUri = target
	        };

	        foreach (var header in ForwardedProxyHeaders) {
		        if (Request.Headers.TryGetValue(header, out var values)) {
			        webRequest.Headers.Add(header, values.Select(a => a));
		        }
	        }

	        var apply = actions != null && await actions.PrepareProxyRequest(webRequest, integrator);
	        if (!apply) {
		        webRequest.Dispose();
		        return null;
	        }

	        if (Request.Method.ToUpper() != "GET" && !string.IsNullOrEmpty(request?.Data?.ToString())) {
		        var contentType = Request.GetTypedHeaders().ContentType?.MediaType.ToString().Split(';').First();
		        webRequest.Content = new StringContent(request.Data.ToString(), System.Text.Encoding.UTF8,
			        string.IsNullOrEmpty(contentType) ? "application/json" : contentType);
	        }

	        return webRequest;
        }

        private async Task<HttpsProxyResponse> FormatHttpProxyResponse(HttpResponseMessage httpResponse) {
	        await using var ms = new MemoryStream();

	        if (httpResponse.Content.Headers.ContentType == null) {
		        await httpResponse.Content.CopyToAsync(ms);
		        return new HttpsProxyResponse {
			        StatusCode = httpResponse.StatusCode,
			        Content = System.Text.Encoding.UTF8.GetString(ms.ToArray())
		        };
	        }

	        if (httpResponse.Content.Headers.ContentEncoding.Any(x => x == "gzip")) {
		        await using var decompressStream = new MemoryStream();

		        await httpResponse.Content.CopyToAsync(decompressStream);
		        decompressStream.Position = 0;

		        await using var decompressed = new GZipStream(decompressStream, CompressionMode.Decompress);
		        await decompressed.CopyToAsync(ms);
	        } else {
		        await httpResponse.Content.CopyToAsync(ms);
	        }

	        var contentType = httpResponse.Content.Headers.ContentType.MediaType;
	        if (string.Equals(contentType, "text/json", StringComparison.CurrentCultureIgnoreCase)) {
		        contentType = "application/json";
	        }

	        return new HttpsProxyResponse {
		        StatusCode = httpResponse.StatusCode,
		        ContentType = contentType,
		        Content = System.Text.Encoding.UTF8.GetString(ms.ToArray())
	        };
        }

        private ICameraSyncronizer CreateSyncronizer(CameraIntegratorType integratorType) {
	        return integratorType switch {
		        CameraIntegratorType.ValnebexNet => ActivatorUtilities.CreateInstance<ValnebexV2CameraSyncronizer>(_serviceProvider),
		        CameraIntegratorType.Milestone => ActivatorUtilities.CreateInstance<MilestoneV1CameraSyncronizer>(_serviceProvider),
		        CameraIntegratorType.ExacqVision => ActivatorUtilities.CreateInstance<ExacqV1CameraSyncronizer>(_serviceProvider),
#if CAMERA_INTEGRATOR_TYPES // CameraIntegratorType has no Onvif or DWSpectrumBlue yet, and IVendorFeatures.CameraIntegrators is still CommonActors' enum.
		        CameraIntegratorType.DWSpectrum or CameraIntegratorType.DWSpectrumBlue => ActivatorUtilities.CreateInstance<DWSpectrumV1CameraSyncronizer>(_serviceProvider),
#else
		        CameraIntegratorType.DWSpectrum => ActivatorUtilities.CreateInstance<DWSpectrumV1CameraSyncronizer>(_serviceProvider),
#endif
		        CameraIntegratorType.Valerus => ActivatorUtilities.CreateInstance<ValerusCameraSyncronizer>(_serviceProvider),
				CameraIntegratorType.Hikvision => ActivatorUtilities.CreateInstance<HikvisionSyncronizer>(_serviceProvider),
				CameraIntegratorType.HikvisionDVR => ActivatorUtilities.CreateInstance<HikvisionDVRSyncronizer>(_serviceProvider),
		        _ => null
	        };
        }

		[HttpGet("/api/CameraIntegrators/{Id}/StreamCredential")]
		[RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
		[ProducesResponseType(200)]
		[ProducesResponseType(400)]
		public async Task<ActionResult<StreamCredential>> GetStreamCredential([FromRoute] int id, CancellationToken cancellationToken) {
			using var db = await GetDb();
			var session = await GetAdminSession();
			var integrator = await db.ThirdPartyCameraIntegrators
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.FilterActorByPermission(session, Permissions.View_Camera_Systems)
				.FirstOrDefaultAsync(cancellationToken);

			if (integrator == null) {
				return ReturnNotFoundError(nameof(id), id);
			}

			var actions = _cameraActionFactory.GetActions(integrator.IntegratorType);
			var credential = actions != null ? await actions.CreateStreamCredential(integrator) : null;

			if (credential == null) {
				return await ReturnValidationError(id, new ValidationResult(Validation.ValidationErrorAuthticationFailed, new[] { "Id" }));
			}

			return Ok(credential);
		}

        [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
        [HttpGet("/api/Cameras/Templates")]
        public async Task<ActionResult<GenericPagedResponse<CameraMatrixTemplate>>> QueryCameraMatrixTemplates([FromQuery] QueryCameraMatrixTemplates request) {
	        using var db = await GetDb();
	        var session = await GetAdminSession();

	        var query = db.CameraMatrixTemplates
		        .FilterSoftDeleted()
		        .Where(e => e.Global || e.AdministratorId == session.AdministratorId);

	        var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Id"));
	        return Ok(response);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
        [HttpPost("/api/Cameras/Templates")]
        public async Task<ActionResult<GenericAddResponse>> AddCameraMatrixTemplate([FromBody] AddCameraMatrixTemplate request) {
	        using var db = await GetDb();
	        var session = await GetAdminSession();

	        var camerasSelected = await db.CameraIntegrators
		        .Include(i => i.Cameras)
		        .SelectMany(e => e.Cameras)
		        .FilterActorByPermission(session, Permissions.View_Camera_Systems)
		        .FilterSoftDeleted()
		        .Where(a => request.Template.Streams.Select(s => s.CameraId).Contains(a.Id))
		        .ToListAsync();

	        foreach (var stream in request.Template.Streams) {
		        var camera = camerasSelected?.Where(a => a.Id == stream.CameraId).FirstOrDefault();
		        if (camera == null) {
			        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.CameraNotFound)));
		        }
	        }

	        var template = Newtonsoft.Json.JsonConvert.SerializeObject(request.Template);

            var cameraMatrixTemplate = new CameraMatrixTemplate {
		        Name = request.Name,
		        Template = template,
		        Global = session.IsSysAdmin ? request.Global : false,
		        AdministratorId = session.AdministratorId,
	        };

	        db.CameraMatrixTemplates.Add(cameraMatrixTemplate);
	        await db.SaveChangesAsync();

	        return Ok(new GenericAddResponse {
		        Id = cameraMatrixTemplate.Id
	        });
        }

        [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
        [HttpPut("/api/Cameras/Templates/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateCameraMatrixTemplate([FromRoute] int id, [FromBody] UpdateCameaMarixTemplate request) {
	        using var db = await GetDb();
	        var session = await GetAdminSession();

	        var template = await db.CameraMatrixTemplates
		        .FilterSoftDeleted()
		        .FirstOrDefaultAsync(e => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));
	        if (template == null) {
		        return new NotFoundObjectResult(id);
	        }

	        template.Name = request.Name;
	        template.Template = Newtonsoft.Json.JsonConvert.SerializeObject(request.Template);
	        template.Global = session.IsSysAdmin ? request.Global : false;

	        db.Entry(template).State = EntityState.Modified;
            await db.SaveChangesAsync();

	        return Ok(new GenericUpdateResponse {
		        Id = template.Id
	        });
        }

        [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
        [HttpDelete("/api/Cameras/Templates/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteCameraMatrixTemplate([FromRoute] int id) {
	        using var db = await GetDb();
	        var session = await GetAdminSession();

	        var template = await db.CameraMatrixTemplates
		        .FilterSoftDeleted()
		        .FirstOrDefaultAsync(e => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));
	        if (template == null) {
		        return new NotFoundObjectResult(id);
	        }

	        template.DoSoftDelete();

	        db.Entry(template).State = EntityState.Modified;
	        await db.SaveChangesAsync();

	        return Ok(new GenericDeleteResponse {
		        Id = template.Id
	        });
        }

		[HttpGet("/api/CameraIntegrators/{Id}/Cameras/All")]
        [LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryAllCamerasByIntegrator([FromRoute] int id, [FromQuery] QueryAllCamerasByIntegrator request) {
			using var db = await GetDb();
            var session = await GetAdminSession();

            var query = db.CameraIntegrators
	               .FilterSoftDeleted()
	               .FilterActorByPermission(session, Permissions.View_Cameras, Permissions.View_Camera_Systems)
	               .Where(a => a.Id == id)
	               .SelectMany(a => a.Cameras)
	               .OfType<ThirdPartyCamera>()
	               .OptionalFilter(request.Filter);

			if (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0) {
				request.OrderByDefintion = new List<OrderByDefinition>() {
					{ new OrderByDefinition(OrderByDirection.Ascending, "Name") }
				};
			}

			var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return Ok(response);
        }

		[HttpGet("/api/Partitions/{Id}/Cameras")]
		[HttpGet("/api/Cameras")]
		[HttpGet("/api/Cameras/ByPrivilege/{Privilege}")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryAllCamerasByPartition([FromRoute] int? id, [FromRoute(Name = "Privilege")] Permissions? permission, [FromQuery] QueryAllCamerasByPartition request) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var perm = permission ?? Permissions.View_Camera_Systems;

			var query = db.CameraIntegrators
				.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.View_Cameras, perm)
				.SelectMany(a => a.Cameras)
				.FilterSoftDeleted()
				.OptionalFilter(request.Filter)
				.Where(e => e.Enable);

			if (id.HasValue) {
				query = query.Where(e => e.CameraIntegrator.PartitionId == id.Value);
			}
			else if (request.PartitionId.HasValue) {
				query = query.Where(e => e.CameraIntegrator.PartitionId == request.PartitionId.Value);
			}

            var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
			return Ok(response);
		}

		[HttpGet("/api/Cameras/list")]
		[HttpGet("/api/Cameras/list/ByPrivilege/{Privilege}")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryCameraList([FromRoute(Name = "Privilege")] Permissions? permission, [FromQuery] GenericPagedRequest<CameraListViewModel> request) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var perm = permission ?? Permissions.View_Camera_Systems;

			var query = db.CameraIntegrators
				.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.View_Cameras, perm)
				.SelectMany(a => a.Cameras)
				.FilterSoftDeleted()
				.OptionalFilter(request.Filter)
				.Where(e => e.Enable);

			var final = query.Select(e => new CameraListViewModel
			{
				Id = e.Id,
				Name = e.Name,
				CameraIntegratorId = e.CameraIntegratorId,
				CameraIntegrator = e.CameraIntegrator.Name
			});

			var response = await DefaultPagedResponse(final, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
			return Ok(response);
		}

		[HttpGet("/api/Cameras/{Id}")]
		public async Task<ActionResult<CameraResult>> QueryCameraById([FromRoute] int id) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var camera = await db.AllCameras
			  .FilterSoftDeleted()
			  .Include(e => e.PTZPresets)
			  .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.View_Camera_Systems)
			  .Where(a => a.Id == id)
			  .FirstOrDefaultAsync();
			if (camera == null) {
				return ReturnNotFoundError(nameof(id), id);
			}

			var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.CameraIntegrator, camera.CameraIntegratorId, StatusEntityCategory.Camera, id);

			var result = new CameraViewModel {
				Id = camera.Id,
				Name = camera.Name,
				Description = camera.Description,
				Manufacturer = camera.Manufacturer,
				Model = camera.Model,
				SerialNumber = camera.SerialNumber,
				FirmwareVersion = camera.FirmwareVersion,
				Enable = camera.Enable,
				CreatedOn = camera.CreatedOn,
				LastUpdated = camera.LastUpdated,
				Abilities = camera.Abilities,
				PartitionId = camera.PartitionId,
				CameraIntegratorId = camera.CameraIntegratorId,
				PTZPresets = camera.PTZPresets.ToList(),
				State = status?.States.ToDictionary(e => e.Key, e => e.Value.Value)
			};

			if (camera is LocalCamera localCamera) {
				result.PrimaryProfileId = localCamera.PrimaryProfileId;
				result.SecondaryProfileId = localCamera.SecondaryProfileId;
				result.ParentCameraId = localCamera.ParentCameraId;
				result.SupportPTZ = localCamera.SupportPTZ;

				result.Profiles = await db.CameraProfiles
					.FilterSoftDeleted()
					.Where(e => e.Enable && e.CameraId == localCamera.Id)
				   .Select(e => new CameraProfileViewModel {
					   Id = e.Id,
					   Name = e.Name,
					   FrameRate = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.FrameRateLimit : 0,
					   ResolutionHeight = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionHeight : 0,
					   ResolutionWidth = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionWidth : 0,
					   MotionEngine = e.MotionEngine
				   })
				   .ToListAsync();

				foreach (var profile in result.Profiles) {
					var profileStatus = status?.GetOrAddChild(_statusTracker, StatusEntityCategory.CameraProfile, profile.Id);
					profile.State = profileStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);
				}
			} else if (camera is ThirdPartyCamera thirdParty) {
				result.SourceId = thirdParty.SourceId;
				result.SourceAddr = thirdParty.SourceAddr;
				result.ServerName = thirdParty.ServerName;
				result.SupportPTZ = thirdParty.Abilities.HasFlag(CameraAbilities.PTZ) || thirdParty.Abilities.HasFlag(CameraAbilities.Zoom);
			}
            return Ok(new GenericFindResponse<CameraViewModel>(result));
        }

		[HttpGet("/api/CameraIntegrators/ByType/{IntegratorType}")]
		[HttpGet("/api/CameraIntegrators/ByType/{IntegratorType}/ByPrivilege/{permission}")]
		[HttpGet("/api/Partitions/{PartitionId}/CameraIntegrators/{IntegratorType}")]
		[HttpGet("/api/Partitions/{PartitionId}/CameraIntegrators/{IntegratorType}/ByPrivilege/{permission}")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<GenericPagedResponse<CameraIntegrator>>> QueryCameraIntegratorsByType([FromRoute]int? partitionId, [FromRoute]CameraIntegratorType integratorType, [FromRoute] Permissions? permission, [FromQuery]GenericPagedRequest<CameraIntegrator> request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var query = db.CameraIntegrators
					.FilterSoftDeleted()
					.FilterActorByPermission(session, Permissions.View_Cameras, permission ?? Permissions.View_Camera_Systems)
					.Where(a => (int)a.IntegratorType == (int)integratorType)
					.OptionalFilter(request.Filter);

			if (partitionId != null && partitionId.HasValue) {
				var val = partitionId.Value;
				query = query.Where(a => a.PartitionId == val);
			}

			var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
			return Ok(response);
		}

        [HttpGet("/api/CameraIntegrators/{Id}/GetTime")]
        [HttpGet("/api/CameraIntegrators/{Id}/GetTime/{TimeOffset}")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericFindResponse<QueryCameraIntegratorTimeResponse>>> QueryCameraIntegratorTime([FromRoute] int id, [FromRoute] int? timeOffset, [FromQuery] DateTime? time)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var cameraIntegrator = await db.CameraIntegrators
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.View_Cameras, Permissions.View_Camera_Systems)
                .Include(a => a.Cameras)
                .FirstOrDefaultAsync();
            if (cameraIntegrator == null) {
                return await ReturnValidationError(id, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "Id" }));
            }

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraIntegrator.TimeZone);

            var integratorTime = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time ?? _timeProvider.UtcNow(), DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo);
            if (timeOffset != null && timeOffset.HasValue) {
                var val = timeOffset.Value;
                integratorTime = integratorTime.AddSeconds(val);
            }


            return Ok(new QueryCameraIntegratorTimeResponse { Time = integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff") });
        }

		[ServiceReturnType(typeof(GenericFindResponse<CameraIntegrator>))]
		[HttpGet("/api/CameraIntegrators/{Id}")]
		public async Task<ActionResult<GenericFindResponse<CameraIntegrator>>> GetCameraIntegrator([FromRoute]int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameraIntegrator = await db.CameraIntegrators
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.FilterActorByPermissionWithFailover(session, Permissions.View_Cameras, Permissions.View_Camera_Systems)
				.Include("Cameras")
				.Include("SIPService")
				.Include("SIPService.Hosts")
				.FirstOrDefaultAsync();

			if (cameraIntegrator == null)
				return new NotFoundObjectResult(id);

			var status = _statusTracker.Get(session.TenantId, StatusEntityCategory.CameraIntegrator, cameraIntegrator.Id) as CameraIntegratorStatusEntity;

            return Ok(new GetCameraIntegratorResponse(cameraIntegrator, status));
		}

        [HttpGet("/api/CameraIntegrators/Available")]
        public IActionResult GetAvailableIntegrators() {
	        return new OkObjectResult(new {
#if CAMERA_INTEGRATOR_TYPES // CameraIntegratorType has no Onvif or DWSpectrumBlue yet, and IVendorFeatures.CameraIntegrators is still CommonActors' enum.
		        CameraIntegratorTypes = _vendorFeatures.CameraIntegrators.Except(new List<CameraIntegratorType>() { CameraIntegratorType.Onvif })
#else
		        CameraIntegratorTypes = _vendorFeatures.CameraIntegrators
#endif
	        });
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Camera_Systems)]
        [HttpPost("/api/CameraIntegrators")]
        public async Task<ActionResult<GenericAddResponse>> AddCameraIntegrator([FromBody]AddCameraIntegrator request)
        {
            if (!ValidateModelState(out var invalidResult)) {
                return invalidResult;
            }

            using var db = await GetDb();
            var session = await GetAdminSession();
            if (await ValidatePartitionSelection(request, session, new[] { request.PartitionId }, Permissions.Add_Camera_Systems)) {
				var cameraIntegrator = new ThirdPartyCameraIntegrator {
					Name = request.Name,
					Address = request.Address,
					IntegratorType = request.IntegratorType.Value,
					PartitionId = request.PartitionId,
					Username = request.Username,
					TimeZone = request.TimeZone,
					EnableGpuAcceleration = request.EnableGpuAcceleration,
					PlaybackSync = request.PlaybackSync,
#if CAMERA_INTEGRATOR_SETTINGS // AddCameraIntegrator, ThirdPartyCameraIntegrator and its table hold none of these settings; CameraIntegratorType has no Onvif yet.
                    AddCamerasToVideoMatrix = request.AddCamerasToVideoMatrix,
					IntegratorFlags = request.IntegratorType == CameraIntegratorType.Onvif ? 1 : 0,
#endif
					HTTPSProxy = request.HTTPSProxy,
#if CAMERA_INTEGRATOR_SETTINGS // AddCameraIntegrator, ThirdPartyCameraIntegrator and its table hold none of these settings; CameraIntegratorType has no Onvif yet.
					VideoLabRequestSync = request.VideoLabRequestSync,
					SynologyConversionVideoLab = request.SynologyConversionVideoLab,
					GenericOnvif = request.GenericOnvif,
					EnableRetryLastMilestoneEventSnapShot = request.EnableRetryLastMilestoneEventSnapShot,
					EnableRetryMilestoneRecordedVideo = request.EnableRetryMilestoneRecordedVideo,
					EnableMilestoneParking = request.EnableMilestoneParking,
					ParkingSettingSchedule = request.ParkingSettingSchedule
#endif
                };

				if (SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone) == null) {
					return await ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound, new[] { "TimeZone" }));
				}

				if (!string.IsNullOrEmpty(request.Password)) {
					var passwordBytes = System.Text.Encoding.UTF8.GetBytes(request.Password);
					cameraIntegrator.Password = Convert.ToBase64String(passwordBytes);
				}

				db.CameraIntegrators.Add(cameraIntegrator);
		        await _adminActivityFactory.SaveLinked(db, cameraIntegrator, ActivityType.Added);

				await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache,
			        Permissions.Edit_Camera_Systems, request.PartitionId, cameraIntegrator);

				return Ok(new GenericAddResponse {
					Id = cameraIntegrator.Id
				});
			} else {
				return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoPermissionsToPartition, Permissions.Add_Camera_Systems.ToString())));
			}
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[HttpPut("/api/CameraIntegrators/{Id}")]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateCameraIntegrator([FromRoute]int id, [FromBody]GenericUpdateRequest request) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameraIntegrator = await db.CameraIntegrators
				.FilterSoftDeleted()
				.Include(e => (e as RecordingServer).DiscoveryCredentials)
				.Include(e => e.Partition)
				.Where(a => a.Id == id)
				.FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.FirstOrDefaultAsync();

			if (cameraIntegrator == null) {
				return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "Id" }));
			}

			return await ApplyUpdate(db, request, session, cameraIntegrator);
		}

		private async Task<ActionResult<GenericUpdateResponse>> ApplyUpdate(
			MainDatabaseContext db,
			GenericUpdateRequest request,
			HCCustomSession session,
			CameraIntegrator cameraIntegrator) {

			if (cameraIntegrator is ThirdPartyCameraIntegrator integrator) {
				var passwordUpdate = request.Properties.Where(a => string.Equals(a.Name, nameof(ThirdPartyCameraIntegrator.Password), StringComparison.CurrentCultureIgnoreCase));
				if (passwordUpdate.Any()) {
					var update = request.Properties.Where(a => string.Equals(a.Name, nameof(ThirdPartyCameraIntegrator.Password), StringComparison.CurrentCultureIgnoreCase)).First();

					if (update.Value != null) {
						var passwordVal = update.Value.ToString();
						var passwordBytes = System.Text.Encoding.UTF8.GetBytes(passwordVal);

						integrator.Password = Convert.ToBase64String(passwordBytes);
					} else {
						integrator.Password = null;
					}
				}
			}

			var serialNumbers = await db.LocalCameras
				.FilterSoftDeleted()
				.Where(e => !e.HardDelete &&e.CameraIntegratorId == cameraIntegrator.Id)
				.Select(e => e.SerialNumber)
				.ToListAsync();

			await ProtectorNet.ModelBinder.ModelBinder.Bind(cameraIntegrator, request.Properties
				.Where(a => !string.Equals(a.Name, nameof(ThirdPartyCameraIntegrator.Password), StringComparison.CurrentCultureIgnoreCase))
				.ToArray(), db);

			_adminActivityFactory.Create(db, cameraIntegrator, ActivityType.Updated);

			if (request.Properties.Any(e => (e.Name == "EnableSnapshotRefresh" || e.Name == "SnapshotRefreshInterval"))) {
				_snapshotRefresher.UpdateSchedule(session.TenantId, cameraIntegrator);
			}

			if (Validate(cameraIntegrator)) {
				var cameraUpdateResult = new {
					Id = cameraIntegrator.Id,
					ConfigId = (Guid?)null
				};

				await db.SaveChangesAsync();
				var recordingServer = cameraIntegrator as RecordingServer;
				if (recordingServer != null) {
					var customer = await db.Customers
						.Where(e => e.Id == recordingServer.Partition.CustomerId)
						.FirstOrDefaultAsync();

					if (_recordingSessionStore.TryGetSession(session.TenantId, cameraIntegrator.Id, out var recordingSessionBase)
						&& recordingSessionBase is ProtectorNet.Cameras.Recording.RecordingSession recordingSession) {
						recordingSession.Name = cameraIntegrator.Name;
						recordingSession.TimeZone = cameraIntegrator.TimeZone;

						var configId = Guid.NewGuid();
						recordingSession.AddConfigToken(session.UserName, configId);
						recordingSession.Config.Update(configId, recordingServer, customer, serialNumbers);

						cameraUpdateResult = new
						{
							Id = cameraIntegrator.Id,
							ConfigId = (Guid?)configId
						};
					}
				}
                
				return Ok(new CameraConfigResponse() {
					Id = cameraIntegrator.Id,
					ConfigId = cameraUpdateResult.ConfigId
				});
			}

			return await ReturnValidationError(request, LastValidationResults.ToArray());
		}

		[ServiceReturnType(typeof(GenericPagedResponse<CameraIntegrator>))]
		[HttpGet("/api/CameraIntegrators")]
		[HttpGet("/api/Partitions/{PartitionId}/CameraIntegrators")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<IPagedResultSet<CameraIntegrator>>> QueryCameraIntegrators([FromRoute]int? partitionId, [FromQuery]QueryCameraIntegrators request) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var query = db.CameraIntegrators
				.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.View_Cameras, Permissions.View_Camera_Systems)
				.OptionalFilter(request.Filter);

			if (partitionId != null && partitionId.HasValue) {
				var val = partitionId.Value;
				query = query.Where(a => a.PartitionId == val);
			}

			var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
			return Ok(response);
		}

        [HttpGet("/api/CameraIntegrators/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryCamerasByIntegrator([FromRoute] int id, [FromQuery] QueryCamerasByIntegrator request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

			var query = db.CameraIntegrators
                        .FilterSoftDeleted()
                        .Where(a => a.Id == id)
                        .SelectMany(a => a.Cameras)
                        .Include(e => e.PTZPresets)
                        .OfType<LocalCamera>()
                        .Include(e => e.Profiles)
                        .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.View_Camera_Systems)
                        .Where(a => a.Enable == true);

			var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return Ok(response);
        }

		[RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		[HttpDelete("/api/CameraIntegrators/{IntegratorId}/Cameras/{Id}")]
		public async Task<ActionResult<GenericDeleteResponse>> DeleteCamera([FromRoute] int integratorId, [FromRoute]int id, [FromQuery]bool softDelete = false)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameras = await db.CameraIntegrators
				.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.Where(a => a.Id == integratorId)
				.SelectMany(a => a.Cameras)
				.FilterSoftDeleted()
				.Where(a => a.Id == id || ((LocalCamera)a).ParentCameraId == id)
				.Include(e => e.Associations)
				.ToListAsync();

			if (cameras == null || cameras.Count == 0)
				return new NotFoundObjectResult(id);

			ProtectorNet.Cameras.Recording.RecordingSession recSession = null;
			foreach (var camera in cameras) {
				var associationList = camera.Associations.ToList();
				foreach (var association in associationList) {
					db.CameraAssociations.Remove(association);
				}

				camera.DoSoftDelete();

				await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), camera.Id);

				if (camera is LocalCamera localCamera) {
					var profiles = await db.CameraProfiles
						.FilterSoftDeleted()
						.Where(e => e.CameraId == localCamera.Id).ToListAsync();

					foreach (var profile in profiles)
						profile.DoSoftDelete();

					if (!localCamera.ParentCameraId.HasValue
						&& _recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var recSessionBase)
						&& recSessionBase is ProtectorNet.Cameras.Recording.RecordingSession recordingSession) {

						recSession = recordingSession;
					}

					if (recSession != null)
						recSession.Config.DeleteCamera(Guid.NewGuid(), localCamera.Id);

					recSession = null;
				}
			}

			_statusTracker.RemoveChildStatusEntity(session.TenantId, StatusEntityCategory.CameraIntegrator, integratorId, StatusEntityCategory.Camera, id);

			await db.SaveChangesAsync();

			return Ok(new GenericDeleteResponse());
		}

		[RequiresAccessToAnyPartition(Permissions.Delete_Camera_Systems)]
		[ServiceReturnType(typeof(GenericDeleteResponse))]
		[HttpDelete("/api/CameraIntegrators/{Id}")]
		public async Task<ActionResult<GenericDeleteResponse>> DeleteCameraIntegrator([FromRoute]int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameraIntegrator = await db.CameraIntegrators
				.FilterSoftDeleted()
				.Include(a => a.Cameras)
				.Include(a => a.Doors)
				.Include(a => a.Elevators)
				.FilterActorByPermission(session, Permissions.Delete_Camera_Systems)
				.Where(a => a.Id == id)
				.FirstOrDefaultAsync();

			if (cameraIntegrator == null)
				return new NotFoundObjectResult(id);

			var doors = await db.AllDoors.FilterSoftDeleted().Where(e => e.CameraIntegratorId == cameraIntegrator.Id).ToListAsync();
			var elevators = cameraIntegrator.Elevators.ToList();

			foreach (var door in doors)
			{
				door.CameraIntegratorId = null;
			}

			foreach (var elevator in elevators)
			{
				elevator.CameraIntegratorId = null;
			}

			var camIdList = cameraIntegrator.Cameras.Select(a => a.Id).ToList();
			var associationsToDelete = await db.CameraAssociations.Where(a => camIdList.Contains(a.CameraId)).ToListAsync();
			foreach (var associationToDelete in associationsToDelete)
			{
				db.CameraAssociations.Remove(associationToDelete);
			}

			var camList = cameraIntegrator.Cameras.ToList();
			foreach (var cam in camList)
			{
				cam.DoSoftDelete();
				await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), cam.Id);
			}

			cameraIntegrator.DoSoftDelete();
			_adminActivityFactory.Create(db, cameraIntegrator, ActivityType.Deleted);

			await db.SaveChangesAsync();

			if (cameraIntegrator is RecordingServer recordingServer) {
				if (_recordingSessionStore.TryGetSession(session.TenantId, id, out var recSession)
					&& recSession.Connection != null) {
					recSession.Connection.CloseConnection();
				}
			}

			_statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.CameraIntegrator, id);

			return Ok(new GenericDeleteResponse());
    }

		[RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[HttpPost("/api/Cameras/{Id}")]
		public async Task<ActionResult<SetCameraStateResponse>> SetCameraState([FromRoute]int id, [FromBody]SetCameraState request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.CameraIntegrators
				.FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.SelectMany(a => a.Cameras)
				.Include(a => a.Associations)
				.Include(a => a.CameraIntegrator)
				.Where(a => a.Id == id)
				.FirstOrDefaultAsync();

			if (result == null) {
				return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new[] { "Id" }));
			}

			if (request.Enabled) {
				var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
				if (customer == null) {
					return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));
				}

				var licStatus = await _licenseDirector.GetLicense(session.TenantId, customer);
				var currentCameraCount = await db.AllCameras
					.FilterSoftDeleted()
					.CountAsync(a => a.CameraIntegrator.Partition.CustomerId == session.CustomerId && a.Enable == true);

				if (currentCameraCount >= licStatus.NumberOfCamerasSupported) {
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxCameras, Vendor.ProductName, licStatus.NumberOfCamerasSupported)));
				}
			}

			if (result.Associations.Count > 0) {
				var associations = result.Associations.ToList();
				foreach (var association in associations) {
					db.CameraAssociations.Remove(association);
				}
			}

			result.Enable = request.Enabled;
			_adminActivityFactory.Create(db, result, ActivityType.Updated);

			await db.SaveChangesAsync();
			return Ok(new SetCameraStateResponse());
		}

        [RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[HttpDelete("/api/CameraIntegrators/{Id}/Purge")]
		public async Task<ActionResult<PurgeCamerasResponse>> PurgeCameras([FromRoute]int id, [FromQuery]PurgeCameras request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameraIntegrator = await db.ThirdPartyCameraIntegrators
				.FilterSoftDeleted()
				.Include(a => a.Cameras)
				.Where(a => a.Id == id)
				.FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.FirstOrDefaultAsync();

			if (cameraIntegrator == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "Id" }));
			}

			var toDelete = cameraIntegrator.Cameras.OfType<ThirdPartyCamera>().Where(a => a.SyncFailed).ToList();
			foreach (var cam in toDelete) {
				var associations = await db.CameraAssociations.Where(e => e.CameraId == cam.Id).ToListAsync();
				foreach (var assoc in associations)
					db.Remove(assoc);
				db.AllCameras.Remove(cam);
				await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), cam.Id);
			}

			_adminActivityFactory.Create(db, cameraIntegrator, ActivityType.Updated);

			await db.SaveChangesAsync();

			return Ok(new PurgeCamerasResponse(toDelete.Select(a => a.Id).ToList()));
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[HttpGet("/api/CameraIntegrators/{Id}/Groups")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<GetGroupsResponse>> GetCameraIntegratorGroups([FromRoute]int id) {
			using var db = await GetDb();
			var session = await GetAdminSession();

			var cameraIntegrator = await db.ThirdPartyCameraIntegrators
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.FirstOrDefaultAsync();

			if (cameraIntegrator == null) {
				return new NotFoundObjectResult(id);
			}

			var syncronizer = CreateSyncronizer(cameraIntegrator.IntegratorType);
			if (syncronizer == null || !syncronizer.SupportsGroups)
			{
				return Ok(new GetGroupsResponse(new List<KeyValuePair<string, string>>(), false));
			}

			var groupResult = await syncronizer.GetGroups(session.TenantId, cameraIntegrator, 3, 1000);
			return Ok(new GetGroupsResponse(groupResult, true));
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
		[HttpPost("/api/CameraIntegrators/{Id}/Sync")]
        public async Task<ActionResult<SyncronizeCamerasResponse>> SyncronizeCameras([FromRoute]int id, [FromBody]SyncronizeCameras request)
		{
			using var db = await GetDb();
            var session = await GetAdminSession();

			var cameraIntegrator = await db.ThirdPartyCameraIntegrators
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.Include(e => e.Cameras)
					.ThenInclude(e => e.PTZPresets)
				.FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
				.FirstOrDefaultAsync();
			if (cameraIntegrator == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "Id" }));
			}

			if (cameraIntegrator.IntegratorType != CameraIntegratorType.ValnebexNet && string.IsNullOrEmpty(cameraIntegrator.Password)) {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorRequirePassword));
			}
			var syncronizer = CreateSyncronizer(cameraIntegrator.IntegratorType);
			if (syncronizer == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotSupported, new[] { "Id" }));
            }

			var syncResult = await syncronizer.SyncronizeCameras(session.TenantId, cameraIntegrator, 3, 1000, request?.Groups);
            if (syncResult == null) {
                throw new Exception("Sync Failed. No Result was returned");
            }

			var cameraResults = new List<Camera>();
			foreach (var cam in syncResult.Integrator.AssociatedCameras.OfType<ThirdPartyCamera>()) {
				if (db.Entry(cam).State == EntityState.Added)
                    cam.CameraState = CameraStates.Online;
				else
					if (cam.SyncFailed) {
						cam.CameraState = CameraStates.Offline;
					}
				cameraResults.Add(cam);
			}

			_adminActivityFactory.Create(db, cameraIntegrator, ActivityType.Updated);

            await db.SaveChangesAsync();
			return Ok(new SyncronizeCamerasResponse(cameraResults.OrderBy(a => a.Name).ToList()));
        }
	}
}
