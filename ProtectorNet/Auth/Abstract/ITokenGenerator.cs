/*
 * Creates token ids and issues refresh and access tokens for an entity within a tenant; both token
 * calls take a tokenId, such as one from GenerateId.
 */
using Microsoft.IdentityModel.Tokens;

using ProtectorNet.Db;

using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface ITokenGenerator
  {
    string GenerateId();

    Task<string> GenerateRefreshToken(Guid tenantId, ITokenEntity entity, string tokenId);



    Task<string> GenerateAccessToken(Guid tenantId, ITokenEntity entity, string tokenId);


  }
}
