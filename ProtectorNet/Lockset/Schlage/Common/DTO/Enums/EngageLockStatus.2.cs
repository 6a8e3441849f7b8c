/*
 * Holds six lock status display strings as compile-time constants that callers can compare against
 * or assign directly.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public static class EngageLockStatus
    {
        public const string SECURE = "Secure";
        public const string PASSAGE = "Passage";
        /// <summary>
        /// Several values contain spaces, so comparisons against them must match the spacing
        /// exactly.
        /// </summary>
        public const string MOMENTARY_UNLOCK = "Momentary Unlock";
        public const string FROZEN_SECURE = "Frozen Secure";
        public const string FROZEN_PASSAGE = "Frozen Passage";
        public const string PROPPED_DOOR = "Propped Door";
    }
}
