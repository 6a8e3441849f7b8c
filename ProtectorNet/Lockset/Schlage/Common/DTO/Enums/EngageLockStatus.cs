/*
 * Holds the lock state names as string constants. Because they are const, the values are compiled
 * into every caller, so changing one means rebuilding those callers.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public static class EngageLockStatus
    {
        public const string SECURE = "Secure";
        public const string PASSAGE = "Passage";
        public const string MOMENTARY_UNLOCK = "Momentary Unlock";
        public const string FROZEN_SECURE = "Frozen Secure";
        public const string FROZEN_PASSAGE = "Frozen Passage";
        public const string PROPPED_DOOR = "Propped Door";
    }
}
