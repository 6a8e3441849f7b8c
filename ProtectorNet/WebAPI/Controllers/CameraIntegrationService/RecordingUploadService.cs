/*
 * Accepts a camera recording upload and streams it to whichever consumer is waiting on a pending
 * transfer. The query must carry a TransferId and a CameraId. The camera is looked up in the
 * tenant database, its integrator's recording session is found in the shared session store, and
 * the transfer is taken from that session. Every failed check answers 401. The first multipart
 * section's body is then piped to the transfer's consumer, and the transfer is removed from its
 * session once copying ends, whether it succeeded or failed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.NCE.Expressions;
using System.IO.Pipelines;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
	public class RecordingUploadService : SydeRo
	{

		private readonly IRecordingSessionStore _recordingSessionStore;
		private readonly Microsoft.Extensions.Logging.ILogger<RecordingUploadService> _logger;

		public RecordingUploadService(
			IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager,
			IAdminActivityFactory adminActivityFactory,
			IPrivilegeCache privilegeCache,
			IRecordingSessionStore recordingSessionStore,
			Microsoft.Extensions.Logging.ILogger<RecordingUploadService> logger)
			: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			_recordingSessionStore = recordingSessionStore;
			_logger = logger;
		}

		/// <summary>
		/// 1073741824 bytes is 1024 × 1024 × 1024. The same value caps both the multipart body and
		/// the whole request.
		/// </summary>
		private const long MaxFileSize = 1073741824; // 1GB

		[Microsoft.AspNetCore.Mvc.HttpPost("/api/Cameras/Upload")]
		[RequestFormLimits(MultipartBodyLengthLimit = MaxFileSize)]
		[RequestSizeLimit(MaxFileSize)]
		[DisableFormValueModelBinding]
		public async Task<IActionResult> UploadVideo()
		{
			if (!Request.Query.ContainsKey("TransferId") ||
				!Request.Query.ContainsKey("CameraId"))
			{
				return Unauthorized();
			}

			if (!Guid.TryParse(Request.Query["TransferId"], out var transferIdFromQuery))
			{
				return Unauthorized();
			}

			if (!int.TryParse(Request.Query["CameraId"], out var cameraIdFromQuery))
			{
				return Unauthorized();
			}

			var tenant = await GetTenant();
			using var db = await GetDb();
			// Soft-deleted cameras are filtered out, so the id of a deleted camera yields 401.
			var localCamera = await db.LocalCameras.Include(e => e.Profiles).Include(e => e.CameraIntegrator)
				.FilterSoftDeleted().Where(e => e.Id == cameraIdFromQuery)
				.FirstOrDefaultAsync();

			if (localCamera == null)
			{
				return Unauthorized();
			}

			RecordingTransfer transfer = null;
			// Sessions are keyed by tenant id plus the camera's integrator id. A session of any
			// type other than RecordingSession is rejected the same way as a missing one.
			if (_recordingSessionStore.TryGetSession(tenant.Id, localCamera.CameraIntegratorId, out var session) && session is RecordingSession recordingSession)
			{
				if (recordingSession.TryGetTransfer(transferIdFromQuery, out transfer) == false)
				{
					return Unauthorized();
				}
			}
			else
			{
				return Unauthorized();
			}

			var boundary = MultipartRequestHelper.GetBoundary(
				MediaTypeHeaderValue.Parse(Request.ContentType),
				MaxFileSize);
			var reader = new MultipartReader(boundary, Request.Body);
			var section = await reader.ReadNextSectionAsync();
			// Process only the first section
			if (section is null)
				return Unauthorized();

			if (ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition) == false)
				return Unauthorized();

			// The encoded filename* parameter is preferred, with the plain filename as fallback. A
			// section naming neither is rejected.
			var fileName = contentDisposition.FileNameStar.ToString();
			if (string.IsNullOrEmpty(fileName))
				fileName = contentDisposition.FileName.ToString();
			

			if (string.IsNullOrEmpty(fileName))
				return Unauthorized();


			transfer.Stream = new MemoryStream();
			var pipe = new Pipe();
			// The consumer gets the read end of the pipe before copying starts, so it can read
			// while bytes arrive instead of after the upload finishes.
			transfer.OnStream.TrySetResult(pipe.Reader.AsStream());
			try
			{
				await section.Body.CopyToAsync(pipe.Writer);
				await pipe.Writer.CompleteAsync();
			}
			catch (Exception ex)
			{
				// Completing the writer with the exception passes the failure on to the reader
				// before the exception is rethrown to the caller.
				await pipe.Writer.CompleteAsync(ex);
				throw;
			}
			finally
			{
				recordingSession.TryRemoveTransfer(transferIdFromQuery);
			}
			return Ok();
		}
	}
}
