/*
 * The answer to an intercom door or elevator unlock: the device and the delay before it opens (moved
 * here from IntercomService.QueryCallAndDTOs.cs for UserCallService).
 */
namespace ProtectorNet.WebAPI.Controllers.IntercomService;

/// <summary>
/// Pairs a device Id with a Delay value.
/// </summary>
public class IntercomUnlockResponse
{
	public int Id { get; set; }
	public int Delay { get; set; }
}
