/*
 * Enumerates four database failure codes numbered one to four, so a default value of zero matches
 * no member.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageDatabaseError
    {
        AddUserFailed = 1,
        UpdateUserFailed = 2,
        DeleteUserFailed = 3,
        UserLimitReached = 4
    }
}
