/*
 * Exposes permission metadata keyed by Permissions value, plus a LoadPermissions step to populate
 * it.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

using System.Collections.Generic;

namespace ProtectorNet.Auth.Abstract
{
  public interface IPermissionManager
  {
    IDictionary<Permissions, PermissionMetadata> GetPermissions();
    void LoadPermissions();
   
  }
}
