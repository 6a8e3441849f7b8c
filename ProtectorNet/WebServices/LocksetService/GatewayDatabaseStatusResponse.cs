/*
 * Bundles current sync status, queued jobs and finished-job history into one response; both lists
 * start empty.
 */
namespace ProtectorNet.WebServices.LocksetService;

public sealed class GatewayDatabaseStatusResponse
{
    public GatewayDbStatusDto       DbStatus  { get; init; }
    public List<GatewayDbQueueItemDto>  DbQueue  { get; init; } = new();
    public List<GatewayDbHistoryItemDto> History { get; init; } = new();
}
