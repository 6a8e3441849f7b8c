/*
 * Holds scheme names for user access and refresh authentication and the claim names their tokens
 * use.
 */
namespace ProtectorNet.Auth;

public static class UserAuthenticationSchemes
{
    public const string AccessScheme = "user-access";
    public const string RefreshScheme = "user-refresh";

    public const string CardIdClaim = "cid";
    public const string TokenIdClaim = "tkid";
    public const string RefreshClaim = "refresh";
}
