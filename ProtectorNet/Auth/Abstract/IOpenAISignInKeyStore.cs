using System;

namespace ProtectorNet.Auth.Abstract
{
  /// <summary>
  /// Holds the sign-in key an administrator's AI assistant sends back in the OpenAI-SignInKey
  /// header; an empty string means no key.
  /// </summary>
  public interface IOpenAISignInKeyStore
  {
    string GetOpenAISigningKey(Guid tenantId, int administratorId);
    void TryAddOpenAISigningKey(Guid tenantId, int administratorId);
  }
}
