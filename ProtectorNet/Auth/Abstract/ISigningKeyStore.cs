/*
 * Provides symmetric signing keys per tenant and customer, and produces raw secret key bytes, with
 * keySize defaulting to 512.
 */
using Microsoft.IdentityModel.Tokens;

using System;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface ISigningKeyStore
  {
    Task<SymmetricSecurityKey> GetSigningKey(Guid tenantId, int customerId);
    byte[] GenerateSecretKey(int keySize = 512);
  }



}
