/*
 * Serves camera-integration endpoints: the list of available integrator types, paged lists of
 * integrators and cameras limited by partition and by the session's permissions, camera lists for
 * one door or elevator with assignment and preset data, and a pass-through proxy to an
 * integrator's own HTTP address. Most endpoints first get the tenant database and the admin
 * session, then build a LINQ query and pass it to DefaultPagedResponse with ascending Name as the
 * default order. The proxy finds the integrator and requires its HTTPSProxy flag. It also requires
 * that the joined URL keeps the integrator's scheme, host, port and user info. It then copies most
 * request headers and the body, sends the request through one shared static HttpClient, and turns
 * the reply into an HttpsProxyResponse that carries decoded text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Camera Integration Service", "Manage third party camera integration with Protector.Net")]
    [FeatureGate(VendorFeatureFlags.Cameras)]
    public partial class CameraIntegrationController : SydeRo
    {
        #region private variables
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        private readonly IDatabaseOperations _databaseOperations;
        private readonly ILicenseManager _licenseManager;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IServiceProvider _serviceProvider;
        private readonly ITimeProvider _timeProvider;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly ILicenseDirector _licenseDirector;
        #endregion

        /// <summary>
        /// The tenant configuration, database locator, linking manager, admin-activity factory and
        /// privilege cache go to the SydeRo base; the other services are kept in fields.
        /// </summary>
        public CameraIntegrationController(IServiceProvider serviceProvider, ITimeProvider timeProvider, IDatabaseOperations databaseOperations, IMultiTenantConfigurationManager multiTenantConfigurationManager, ILicenseDirector licenseDirector, ILicenseManager licenseManager, ILinkingManager linkingManager, ITenantDatabaseLocator dbLocator, IPanelDataManager panelDataManager, IVendorFeatures vendorFeatures, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _licenseManager = licenseManager;
            _serviceProvider = serviceProvider;
            _licenseDirector = licenseDirector;
            _databaseOperations = databaseOperations;
            _timeProvider = timeProvider;
            _panelDataManager = panelDataManager;
            _vendorFeatures = vendorFeatures;
        }

        [HttpGet("/api/CameraIntegrators/AvailableIntegrators")]
        public IActionResult QueryAvailableIntegrators()
        {
            // Reads the integrator types from the vendor features and wraps them in ResponseBase,
            // with no database or session lookup.
            return new OkObjectResult( new ResponseBase<IEnumerable<CameraIntegratorType>>(_vendorFeatures.CameraIntegrators));
        }

        [ServiceReturnType(typeof(GenericPagedResponse<CameraIntegrator>))]
        [HttpGet("/api/CameraIntegrators")]
        [HttpGet("/api/Partitions/{PartitionId}/CameraIntegrators")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<IPagedResultSet<CameraIntegrator>>> QueryCameraIntegrators([FromRoute] int? partitionId, [FromQuery] QueryCameraIntegrators request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Soft-deleted rows are dropped and Partition is loaded for the response. On the
            // /api/CameraIntegrators route partitionId is null, so every partition passes, and the
            // permission and request filters then narrow the list.
            var query = db.CameraIntegrators
                .FilterSoftDeleted()
                .Include(a => a.Partition)
                .Where(a => partitionId == null || a.PartitionId == partitionId)
                .FilterActorByPermission(session, Permissions.CameraIntegrators_View)
                .OptionalFilter(request.Filter);

            // Name ascending is the default order handed to the shared paging helper.
            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));

        }

        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        [HttpGet("/api/Elevators/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> QueryCamerasForElevator([FromRoute]int id, [FromQuery] QueryCamerasForElevator request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The elevator is found only if the session has the panel-view or camera-search
            // permission. Parent panel, camera owner group and integrator are eagerly loaded so
            // the integrator id below can be read from memory.
            var elevator = await db.Elevators
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Panel_Manage_View, Permissions.CameraIntegration_Search)
                .Include(a => a.ParentPanel)
                .ThenInclude(a => a.CameraOwnerGroup)
                .ThenInclude(a => a.CameraIntegrator).FirstOrDefaultAsync(a => a.Id == id);

            // A missing elevator and one the session may not see give the same validation error,
            // keyed to Id.
            if (elevator == null)
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.ElevatorNotFound, new[] { "Id" })});
            }

            // An elevator's integrator comes from its parent panel's camera owner group. With no
            // group the id falls back to 0, so the query below returns only cameras whose
            // CameraIntegratorId is 0.
            var integratorId = elevator.ParentPanel.CameraOwnerGroup?.CameraIntegratorId ?? 0;

            // Lists enabled cameras in the elevator's partition for that integrator. IsAssigned is
            // true when any association points at this elevator. Preset takes that association's
            // preset but turns "0" into "1", so "3" stays "3" and "0" becomes "1".
            var query = db.Cameras
                .Include(a => a.Associations)
                .Where(a => a.PartitionId == elevator.ParentPanel.PartitionId && a.Enable && a.CameraIntegratorId == integratorId)
                .OptionalFilter(request.Filter)
                .Include(a => a.CameraIntegrator)
                .Select(a => new CameraAssociationViewModel()
                {
                    Name = a.Name,
                    CameraType = a.CameraType,
                    Id = a.Id,
                    CameraAddress1 = a.CameraAddress1,
                    CameraAddress2 = a.CameraAddress2,
                    CameraAddress3 = a.CameraAddress3,
                    CameraAddress4 = a.CameraAddress4,
                    IsAssigned = a.Associations.Any(b => b.CameraElevatorId == elevator.Id),
                    Preset = a.Associations.Where(b => b.CameraElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.CameraElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                    CameraInfo1 = a.CameraInfo1,
                    CameraInfo2 = a.CameraInfo2,
                    CameraInfo3 = a.CameraInfo3,
                    CameraInfo4 = a.CameraInfo4,
                    CameraIntegratorId = a.CameraIntegratorId,
                    PartitionId = a.PartitionId,
                });

            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));
        }

        /// <summary>
        /// One client is reused for every proxy call, across requests and controller instances,
        /// instead of a new one per call. This is the usual way to avoid running out of sockets.
        /// </summary>
        private static readonly HttpClient ProxyHttpClient = new HttpClient();

        [SwaggerNotDocumented]
        [HttpGet("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpPut("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpPost("/api/CameraIntegrators/{Id}/Proxy")]
        [HttpDelete("/api/CameraIntegrators/{Id}/Proxy")]
        public async Task<object> ProxyCameraRequest([FromRoute]int id, [FromQuery] string url, HttpsProxy request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // A Url in the bound request body takes precedence over the url query-string value.
            string requestURL = string.IsNullOrEmpty(request?.Url) ? url : request.Url;

            // With neither source given there is nothing to forward, so the result is a plain 400.
            if (string.IsNullOrEmpty(requestURL))
                return BadRequest();

            // The lookup is limited to integrators the session may search, so an unreachable id
            // reads as not found.
            var integrator = await db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.CameraIntegration_Search)
                .FirstOrDefaultAsync(a => a.Id == id);

            if (integrator == null)
             return await ReturnValidationError(request, new[] {new ValidationResult(Validation.CameraIntegratorNotFound, new[] {"Id"})});

            // Forwarding is allowed only for integrators that have the HTTPSProxy flag set.
            if (!integrator.HTTPSProxy)
                return await ReturnValidationError(request, new[] {new ValidationResult(Validation.IntergratorNoHTTPProxy, new[] {"Id"})});

            string path = integrator.Address + requestURL;
            Uri targetUri = new Uri(path);

            if (!IsIntegratorOrigin(targetUri, integrator.Address))
                return BadRequest();

            HttpClient client = ProxyHttpClient;
            using HttpRequestMessage webRequest = new HttpRequestMessage
            {
                Method = new HttpMethod(Request.Method),
                RequestUri = targetUri,
            };

            // Every incoming header is copied except Cookie, the vendor API token header and
            // OpenAI-SignInKey, so the values used to reach this server are not passed on to the
            // integrator.
            foreach (var header in Request.Headers.Select(a => a.Key))
            {
                if (string.Equals(header, "Cookie", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(header, Vendor.APITokenName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(header, "OpenAI-SignInKey", StringComparison.OrdinalIgnoreCase))
                    continue;
                // HttpRequestHeaders.Add throws for content headers such as Content-Type and for
                // badly formed values. The catch drops only that header and keeps the rest of the
                // copy going.
                try
                {
                    if (Request.Headers.TryGetValue(header, out var value))
                    {
                        webRequest.Headers.Add(header, value.Select(a => a));
                    }
                }
                catch
                { }
            }
            // A body is sent only for non-GET methods whose Data turns into non-empty text, and
            // that text is used as the body unchanged.
            if (Request.Method.ToUpper() != "GET" && request.Data != null && !string.IsNullOrEmpty(request.Data.ToString()))
            {
                // Content type belongs to the content headers, not to the request headers.
                webRequest.Content = new StringContent(request.Data.ToString());
                // Typed headers give the incoming Content-Type. The media type is used alone and
                // the charset is set to UTF-8, so "application/json; charset=iso-8859-1" goes out
                // as application/json with charset utf-8.
                var headers = Request.GetTypedHeaders();
                webRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(headers.ContentType.MediaType.ToString().Split(';').First());
                webRequest.Content.Headers.ContentType.CharSet = Encoding.UTF8.WebName;
            }

            // The response is disposed once the method returns, so its body must be fully read in
            // FormatHttpProxyResponse first.
            using var httpResponse =await client.SendAsync(webRequest);

            return await FormatHttpProxyResponse(httpResponse);
        }

        /// <summary>
        /// Returns true only when address parses as an absolute URI and the target matches it on
        /// scheme, host, port and user info, ignoring case.
        /// </summary>
        private static bool IsIntegratorOrigin(Uri target, string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out var baseUri)
                && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer | UriComponents.UserInfo, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Buffers the whole upstream body in memory, gunzips it when it is marked gzip, and
        /// decodes the bytes as UTF-8 text next to the status code and media type.
        /// </summary>
        private async Task<HttpsProxyResponse> FormatHttpProxyResponse(HttpResponseMessage httpResponse)
        {
            await using MemoryStream ms = new MemoryStream();
            // With no Content-Type the raw bytes are returned without decompression, and
            // ContentType is left unset on the result.
            if (httpResponse.Content.Headers.ContentType == null)
            {
                await httpResponse.Content.CopyToAsync(ms);
                return new HttpsProxyResponse
                {
                    StatusCode = httpResponse.StatusCode,
                    Content = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length)
                };
            }

            // HttpClient created with default settings does not decompress, so gzip is handled
            // here. Any other content encoding is passed through still encoded.
            if (httpResponse.Content.Headers.ContentEncoding.Any(x => x == "gzip"))
            {

                await using MemoryStream decompressStream = new MemoryStream();
                await httpResponse.Content.CopyToAsync(decompressStream);
                // The copy left the position at the end, so it is reset so GZipStream reads the
                // compressed data from the start.
                decompressStream.Position = 0;
                await using GZipStream decompressed = new GZipStream(decompressStream, CompressionMode.Decompress);
                await decompressed.CopyToAsync(ms);
            }
            else
            {
                await httpResponse.Content.CopyToAsync(ms);
            }
            var contentType = httpResponse.Content.Headers.ContentType.MediaType;

            // text/json is reported as application/json, and every other media type is passed
            // through unchanged.
            if (string.Equals(contentType, "text/json", StringComparison.CurrentCultureIgnoreCase))
                contentType = "application/json";

            return new HttpsProxyResponse
            {
                StatusCode = httpResponse.StatusCode,
                ContentType = contentType,
                Content = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length)
            };
        }

        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        [HttpGet("/api/Doors/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> QueryCamerasForDoor([FromRoute]int id, [FromQuery] QueryCamerasForDoor request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The door is reached through the Doors of non-deleted panels and filtered by the same
            // view-or-search permissions. It is then soft-delete filtered itself, and its parent
            // panel is loaded for the partition id.
            var door = await db.Panels
                .FilterSoftDeleted()
                .SelectMany(a => a.Doors)
                .FilterDevicesByPermission(session, Permissions.Panel_Manage_View, Permissions.CameraIntegration_Search)
                .FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FirstOrDefaultAsync(a => a.Id == id);

            if (door == null)
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.DoorNotFound, new[] { "Id" }) });
            }

            // A door carries its own integrator id, unlike an elevator, which takes it from the
            // panel's owner group. With none set it falls back to 0 as above.
            var integratorId = door.CameraIntegratorId ?? 0;

            // No Include is needed because the projection reads Associations inside the query, and
            // assignment and preset are worked out per door just as for elevators.
            var query = db.Cameras
                .Where(a => a.PartitionId == door.ParentPanel.PartitionId && a.Enable && a.CameraIntegratorId == integratorId)
                .OptionalFilter(request.Filter)
                .Select(a => new CameraAssociationViewModel()
                {
                    Name = a.Name,
                    CameraType = a.CameraType,
                    Id = a.Id,
                    CameraAddress1 = a.CameraAddress1,
                    CameraAddress2 = a.CameraAddress2,
                    CameraAddress3 = a.CameraAddress3,
                    CameraAddress4 = a.CameraAddress4,
                    IsAssigned = a.Associations.Where(b => b.DoorId == door.Id).Any(),
                    Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                    CameraInfo1 = a.CameraInfo1,
                    CameraInfo2 = a.CameraInfo2,
                    CameraInfo3 = a.CameraInfo3,
                    CameraInfo4 = a.CameraInfo4,
                    CameraIntegratorId = a.CameraIntegratorId,
                    PartitionId = a.PartitionId,
                });

            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));
        }

        [HttpGet("/api/CameraIntegrators/{Id}/Cameras/All")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryAllCamerasByIntegrator([FromRoute]int id, [FromQuery] QueryAllCamerasByIntegrator request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // The id, the permission check and the request filter all apply to the integrator, not
            // to its cameras. Disabled cameras are included, unlike the other camera lists.
            var query = db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.CameraIntegrators_View, Permissions.CameraIntegration_Search)
                .Where(a => a.Id == id)
                .OptionalFilter(request.Filter)
                .SelectMany(a => a.Cameras);

            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));

        }

        [HttpGet("/api/Partitions/{Id}/Cameras")]
        [HttpGet("/api/Cameras")]
        [HttpGet("/api/Cameras/ByPrivilege/{Privilege}")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryAllCamerasByPartition([FromRoute] int id, [FromRoute(Name = "Privilege")] Permissions? permission, [FromQuery] QueryAllCamerasByPartition request)
        {
            MainDatabaseContext db = await GetDb();
            // The ByPrivilege route lets the caller choose the permission used in place of the
            // default camera-search permission.
            var perm = permission ?? Permissions.CameraIntegration_Search;
            HCCustomSession session = await GetAdminSession();
            // Routes without {Id} bind id as 0, and the PartitionId query value is used instead,
            // so /api/Cameras?PartitionId=5 lists partition 5.
            int partId = id == 0 ? request.PartitionId : id;
            var query = db.CameraIntegrators
                .Where(a => a.PartitionId == partId)
                .FilterActorByPermission(session, Permissions.CameraIntegrators_View, perm)
                .OptionalFilter(request.Filter)
                .SelectMany(a => a.Cameras).Where(e => e.Enable);

            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));
        }

        [HttpGet("/api/CameraIntegrators/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<Camera>>> QueryCamerasByIntegrator([FromRoute]int id, [FromQuery] QueryCamerasByIntegrator request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Here the permission filter runs on each camera's own partition and id after
            // flattening, and only enabled cameras remain.
            var query = db.CameraIntegrators
                .Where(a => a.Id == id)
                .OptionalFilter(request.Filter)
                .SelectMany(a => a.Cameras)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.CameraIntegration_Search)
                .Where(a => a.Enable == true);

            return new OkObjectResult( await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ascending, "Name")));
        }
    }
}
