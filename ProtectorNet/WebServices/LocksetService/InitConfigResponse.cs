/*
 * Returned after a site integration is created: the new config id, a correlation id and the
 * external site id.
 */
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.LocksetService;

public class InitConfigResponse
{
	public int IntegrationConfigId { get; set; }
	/// <summary>
	/// Left unset, this is Guid.Empty.
	/// </summary>
	public Guid CorrelationId { get; set; }
	public string? ExternalSiteId { get; set; }
}
