/*
 * Resource key names for attributes, which need constants: each constant is the name of a string
 * in the matching resource (LangKeys.Linking names strings of Linking.resx).
 */
namespace ProtectorNet.Lang
{
    public static class LangKeys
    {
        public static class Linking
        {
            public const string OverrideDoor_Name = nameof(Lang.Linking.OverrideDoor_Name);
            public const string OverrideDoor_Description = nameof(Lang.Linking.OverrideDoor_Description);
            public const string OverrideDoor_TimeZoneMode_Name = nameof(Lang.Linking.OverrideDoor_TimeZoneMode_Name);
            public const string OverrideDoor_TimeZoneMode_Description = nameof(Lang.Linking.OverrideDoor_TimeZoneMode_Description);
            public const string OverrideDoor_ResumeOnNextTZ_Name = nameof(Lang.Linking.OverrideDoor_ResumeOnNextTZ_Name);
            public const string OverrideDoor_ResumeOnNextTZ_Description = nameof(Lang.Linking.OverrideDoor_ResumeOnNextTZ_Description);
        }
    }
}
