/*
 * One site integration as listed to clients: its key, engage flag, site reference, name and raw
 * config JSON.
 */
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.LocksetService;

public class SitesResponse
{
	public int Id { get; set; }
	public string? IntegrationKey { get; set; }= null;
	public bool IsEngageManaged { get; set; }
	public string? SiteReference { get; set; }= null;
	public string? Name { get; set; }= null;
	public string? ConfigJson { get; set; }
	/// <summary>
	/// The linked database Site and Partition objects are returned whole, and both default to null
	/// until filled.
	/// </summary>
	public Site? AssociatedSite { get; set; } = null;
	public Partition? AssociatedPartition { get; set; } = null;
}
