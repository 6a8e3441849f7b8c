/*
 * Serves one read endpoint that returns details of a recorded intercom call, and declares the data
 * shapes for intercom, call log and intercom creation requests. The handler first loads the
 * intercom with its door and elevator links, leaving out soft-deleted intercoms and those the
 * admin session may not read. It then finds the call through the recording session store, keyed by
 * tenant and call id. The two sources are merged into one CallInformation. Each lookup runs in
 * turn, and the first failure returns a not-found response that names the route value that failed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.UserControllers.UserCallService;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.Intercom)]
public partial class IntercomService : SydeRo
{
	[HttpGet("/api/Intercoms/{id}/Call/{callId}")]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<CallInformation>> QueryIntercomCall([FromRoute] int id, [FromRoute] Guid callId, CancellationToken ct = default)
	{
		// The tenant scopes the recording session lookup, and the admin session drives the
		// permission filter on the intercom query.
		var tenant = await GetTenant();
		var adminSession = await GetAdminSession();

		// The context is disposed when the method returns, so everything the response needs must
		// be loaded before then.
		using var db = await GetDb();

		// The Include and ThenInclude calls load the link rows together with their doors and
		// elevators in the same query, so the projection below can read them from memory.
		var query = db.Intercoms
			.Include(e => e.Doors).ThenInclude(e => e.Door)
			.Include(e => e.Elevators).ThenInclude(e => e.Elevator)
			.FilterSoftDeleted()
			.FilterActorByPermission(adminSession, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms);
		// An intercom that is soft-deleted or not readable by this session gets the same not-found
		// result as an id that does not exist.
		var intercom = await query.FirstOrDefaultAsync(x => x.Id == id, ct);
		if (intercom is null)
			return ReturnNotFoundError("id", id);

		// Finding a session by call id does not by itself yield the call record, so the session's
		// own call list is checked next.
		if (!_recordingSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var recordingSession))
			return ReturnNotFoundError("callId", callId);

		// Either miss is reported against callId, so callers see one error for both cases.
		if (!recordingSession.Calls.TryGetCall(callId, out var call) || call.SourceId != id)
			return ReturnNotFoundError("callId", callId);

		// Source type, id, extension and time come from the recorded call, while the name and
		// devices come from the intercom row. Only links whose device is not flagged Deleted are
		// kept. For example, an intercom linked to three doors, one of them deleted, returns two.
		// With no links, the lists are empty rather than null.
		var result = new CallInformation()
		{
			CallId = callId,
			SourceType = call.SourceType,
			SourceId = call.SourceId,
			Extension = call.Extension,
			CallTime = call.CallTime,

			SourceName = intercom.Name,
			Doors = intercom.Doors.Where(e => e.Door.Deleted == false).Select(e => new CallDoor()
			{
				Id = e.DoorId,
				Name = e.Door.Name,
				Type = e.Door.DoorType
			}).ToList(),

			Elevators = intercom.Elevators.Where(e => e.Elevator.Deleted == false).Select(e => new CallElevator()
			{
				Id = e.ElevatorId,
				Name = e.Elevator.Name
			}).ToList(),
		};
		return Ok(result);
	}
}

/// <summary>
/// A flat read shape for an intercom, with site, partition and recording server given by id.
/// </summary>
public class IntercomQueryDTO
{
	public int Id { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public IntercomInterfaceType InterfaceType { get; set; }
	public string Model { get; set; }
	public string FirmwareVersion { get; set; }
	public string SerialNumber { get; set; }
	public DateTime CreatedOn { get; set; }
	public DateTime LastUpdated { get; set; }
	public int SiteId { get; set; }
	public string Site { get; set; }
	public int PartitionId { get; set; }
	public int IntercomIntegrationId { get; set; }
	public int RecordingServerId { get; set; }
	public string RecordingServer { get; set; }
	public IntercomIntegrationType IntegrationType { get; set; }
	public string Address { get; set; }
}

/// <summary>
/// One call log entry with its notification trail; the nullable fields allow entries that have no
/// apartment, destination or answer data.
/// </summary>
public class CallLogDTO
{
	public Guid Id { get; set; }
	public DateTime CallTime { get; set; }
	public CallState State { get; set; }
	public string Extension { get; set; }
	public string Apartment { get; set; }
	public int? ApartmentId { get; set; }
	public CallDestinationType? DestinationType { get; set; }
	public string DestinationId { get; set; }
	public string DestinationName { get; set; }
	public DateTime? AnswerTime { get; set; }
	public int? Duration { get; set; }
	public List<CallLogNotificationDTO> Notifications { get; set; }
}

public class CallLogNotificationDTO
{
	public DateTime Time { get; set; }
	public string StateType { get; set; }
	public string StateValue { get; set; }
	public string DeviceType { get; set; }
	public int DeviceId { get; set; }
	public string Device { get; set; }
}

/// <summary>
/// The create body for a networked intercom: connection credentials, device identity, a free-form
/// Config map and the door and elevator links.
/// </summary>
public class AddIntercomRequest
{
	[Required]
	public string Name { get; set; }

	public string Description { get; set; }

	[Required]
	public string IpAddress { get; set; }

	[Required]
	public string Username { get; set; }

	[Required]
	public string Password { get; set; }

	[Required]
	public string Model { get; set; }

	[Required]
	public string SerialNumber { get; set; }

	[Required]
	public string FirmwareVersion { get; set; }

	[Required]
	public string MacAddress { get; set; }

	[Required]
	public int RecordingServerId { get; set; }

	[Required]
	public int SiteId { get; set; }

	public int Extension { get; set; }

	public string Secret { get; set; }

	[Required]
	public Dictionary<string, string> Config { get; set; }

	public int? PrimarySIPId { get; set; }

	[Required]
	public List<IntercomDeviceAssociation> Doors { get; set; }

	[Required]
	public List<IntercomDeviceAssociation> Elevators { get; set; }
}

/// <summary>
/// A reduced create body without network address, credentials, device identity or Config.
/// </summary>
public class AddGenericIntercomRequest
{
	[Required]
	public string Name { get; set; }

	public string Description { get; set; }

	public int Extension { get; set; }

	public string Secret { get; set; }

	[Required]
	public int RecordingServerId { get; set; }

	[Required]
	public int SiteId { get; set; }

	public int? PrimarySIPId { get; set; }

	[Required]
	public List<IntercomDeviceAssociation> Doors { get; set; }

	[Required]
	public List<IntercomDeviceAssociation> Elevators { get; set; }
}

/// <summary>
/// Links one door or elevator by Id, with its own Code and UnlockDelay.
/// </summary>
public class IntercomDeviceAssociation
{
	public int Id { get; set; }
	public string Code { get; set; }
	public int UnlockDelay { get; set; }
}

public class DeviceAssociationConfig
{
	[Required]
	public string Code { get; set; }

	[Required]
	public int UnlockDelay { get; set; }
}
