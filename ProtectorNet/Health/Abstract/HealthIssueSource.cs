/*
 * Names where a health issue comes from: server, tenant, partition or security.
 */
namespace ProtectorNet.Health.Abstract;

public enum HealthIssueSource
{
    Server,

    Tenant,

    Partition,

    Security,
}
