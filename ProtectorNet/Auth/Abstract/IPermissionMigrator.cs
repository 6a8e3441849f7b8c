/*
 * Migrates a tenant's permissions; MapOldPermission turns one old permission string into a list of
 * Permissions values.
 */
using ProtectorNet.Db;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface IPermissionMigrator
  {
    Task Migrate(Guid tenantId);
    List<Permissions> MapOldPermission(string oldPermission);
  }

}
