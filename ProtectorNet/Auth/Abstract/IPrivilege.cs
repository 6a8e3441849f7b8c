/*
 * A permission grant or denial (Allow) for an administrator or security group, optionally limited
 * to a partition or actor, and ranked by Priority.
 */
using ProtectorNet.CommonActors;


namespace ProtectorNet.Auth.Abstract
{
  public interface IPrivilege
  {
    string PermissionId { get; set; }
    int? AdministratorId { get; set; }
    int? SecurityGroupId { get; set; }
    int? PartitionId { get; set; }
    PermissionActor? ActorType { get; set; }
    int? ActorId { get; set; }
    int Priority { get; set; }
    bool Allow { get; set; }
  }
}
