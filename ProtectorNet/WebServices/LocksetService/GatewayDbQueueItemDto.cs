/*
 * One sync job waiting in the gateway queue, with its lockset, creation time and item counts, set
 * once.
 */
namespace ProtectorNet.WebServices.LocksetService;

public sealed class GatewayDbQueueItemDto
{
    public int      JobId            { get; init; }
    public string?  LocksetEntityId  { get; init; }
    public string?  Name             { get; init; }
    public DateTime CreatedOn        { get; init; }
    public int      TotalCount       { get; init; }
    public int      CredentialCount  { get; init; }
}
