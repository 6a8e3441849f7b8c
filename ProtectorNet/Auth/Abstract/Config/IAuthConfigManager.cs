/*
 * Contract for authentication settings keyed by tenant id, with separate calls to load, read
 * synchronously and replace them.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract.Config
{
  public interface IAuthConfigManager
  {
    bool TryGetConfig(Guid tenantId, out AuthConfig authConfig);
    Task LoadTenant(Guid tenantId);
    Task UpdateTenant(Guid tenantId, AuthConfig authConfig);

  }
}
