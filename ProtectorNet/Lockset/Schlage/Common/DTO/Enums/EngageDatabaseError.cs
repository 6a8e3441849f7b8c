/*
 * Names database update failures from 1 to 4; zero has no member.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageDatabaseError
    {
        AddUserFailed = 0x1,
        UpdateUserFailed = 0x2,
        DeleteUserFailed = 0x3,
        UserLimitReached = 0x4,
    }
}
