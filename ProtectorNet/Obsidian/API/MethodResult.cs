/*
 * Result codes for a remote method call.
 */
namespace ProtectorNet.Obsidian.API;

public enum MethodResult
{
    Success,
    UnhandledException,
    Unauthorized,
    TenantNotFound,
    CustomerNotFound,
    /// <summary>
    /// Jumps to 20, so the next two codes are 21 and 22.
    /// </summary>
    AccountNumberNotSet = 20,
    InsuffificentLicense,
    IncorrectKeyFormat
}
