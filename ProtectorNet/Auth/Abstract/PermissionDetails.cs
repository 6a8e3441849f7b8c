using System.Collections.Generic;

namespace ProtectorNet.Auth.Abstract
{
  /// <summary>
  /// One permission's computed privileges for an administrator: the global grant (null when no
  /// global row applies) and the partitions and actors allowed and denied.
  /// </summary>
  public class PermissionDetails
  {
    public bool? AllowGlobal { get; set; }

    public List<int> PartitionAllow { get; set; } = new List<int>();
    public List<int> PartitionDeny { get; set; } = new List<int>();

    public List<int> ActorAllow { get; set; } = new List<int>();
    public List<int> ActorDeny { get; set; } = new List<int>();
  }
}
