/*
 * Resolves an IFido2 instance for a given tenant and customer.
 */
using Fido2NetLib;

using System;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface ITenantFidoProvider
  {
    Task<IFido2> GetFidoProvider(Guid tenantId, int customerId);

  }
}
