/*
 * Request body for creating a site integration, binding an integration key to a customer, site and
 * partition.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.LocksetService;

public class InitConfigRequest
{
	public string? IntegrationKey { get; set; }= null;

	public int CustomerId { get; set; }

	public int SiteId { get; set; }
	public int PartitionId { get; set; }
	public string? Name { get; set; }= null;
	/// <summary>
	/// Raw JSON text; this type does not parse or check it.
	/// </summary>
	public string? ConfigJson { get; set; } = null;

	public string? ExternalSiteId { get; set; } = null;
	public string? ExternalSiteName { get; set; }
}
