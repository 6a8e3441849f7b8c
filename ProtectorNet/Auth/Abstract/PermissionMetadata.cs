/*
 * Describes one permission: its scope, category, optional actor type, icon, and lists of
 * substitute and prerequisite permissions, which both start empty rather than null.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

using System.Collections.Generic;

namespace ProtectorNet.Auth.Abstract
{
  public class PermissionMetadata
  {
    public Permissions Id { get; set; }
    public PermissionScope Scope { get; set; }
    public PermissionCategory Category { get; set; }
    public PermissionActor? Actor { get; set; }
    public List<Permissions> Subsitutes { get; set; } = new();
    public List<Permissions> Prerequsites { get; set; } = new();
    public string Icon { get; set; }
  }
}
