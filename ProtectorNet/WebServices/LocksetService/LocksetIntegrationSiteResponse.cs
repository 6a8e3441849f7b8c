/*
 * Summary of one site integration for listing; its strings default to empty rather than null.
 */
namespace ProtectorNet.WebServices.LocksetService;

public sealed class LocksetIntegrationSiteResponse
{
    public int     Id              { get; init; }
    public string  Name            { get; init; } = string.Empty;
    public string  IntegrationKey  { get; init; } = string.Empty;
    public int     SiteId          { get; init; }
    public int     PartitionId     { get; init; }
    public string  ExternalSiteId  { get; init; } = string.Empty;
    public bool    IsEnabled       { get; init; }
}
