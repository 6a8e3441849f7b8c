/*
 * Resource key names for attributes, which need constants: each constant is the name of a string
 * in the matching resource (LangKeys.Linking names strings of Linking.resx).
 */
namespace ProtectorNet.Lang
{
    /// <summary>
    /// Holds only compile-time constants, so its values can be used as attribute arguments, where a
    /// property read from a resource class could not appear.
    /// </summary>
    public static class LangKeys
    {
        /// <summary>
        /// Inside this nested class the simple name Linking binds to the class itself, so each
        /// nameof below writes Lang.Linking to reach the resource members instead.
        /// </summary>
        public static class Linking
        {
            /// <summary>
            /// nameof yields only the final identifier, so this value is "OverrideDoor_Name";
            /// renaming or removing the resource member stops the build instead of leaving a stale
            /// key behind.
            /// </summary>
            public const string OverrideDoor_Name = nameof(Lang.Linking.OverrideDoor_Name);
            public const string OverrideDoor_Description = nameof(Lang.Linking.OverrideDoor_Description);
            /// <summary>
            /// Keys come in Name and Description pairs for each setting, and adding a setting needs
            /// both resource strings before its constants here will compile.
            /// </summary>
            public const string OverrideDoor_TimeZoneMode_Name = nameof(Lang.Linking.OverrideDoor_TimeZoneMode_Name);
            public const string OverrideDoor_TimeZoneMode_Description = nameof(Lang.Linking.OverrideDoor_TimeZoneMode_Description);
            public const string OverrideDoor_ResumeOnNextTZ_Name = nameof(Lang.Linking.OverrideDoor_ResumeOnNextTZ_Name);
            public const string OverrideDoor_ResumeOnNextTZ_Description = nameof(Lang.Linking.OverrideDoor_ResumeOnNextTZ_Description);
            /// <summary>
            /// The four Category keys name groups of actions rather than single settings, so they
            /// carry no _Name or _Description suffix.
            /// </summary>
            public const string Category_Door = nameof(Lang.Linking.Category_Door);
            public const string Category_Floor = nameof(Lang.Linking.Category_Floor);
            public const string Category_IO = nameof(Lang.Linking.Category_IO);
            public const string Category_Panel = nameof(Lang.Linking.Category_Panel);
            public const string DisconnectPanel_PanelId_Description = nameof(Lang.Linking.DisconnectPanel_PanelId_Descriptiption);
            public const string DisconnectPanel_PanelId_Name = nameof(Lang.Linking.DisconnectPanel_PanelId_Name);
            /// <summary>
            /// From here most pairs list Description before Name, unlike the door override keys
            /// above; the order has no effect, since each constant is used by its own name alone.
            /// </summary>
            public const string GetFloorStatus_Description = nameof(Lang.Linking.GetFloorStatus_Description);
            public const string GetFloorStatus_Name = nameof(Lang.Linking.GetFloorStatus_Name);
            public const string GetInputStatus_Description = nameof(Lang.Linking.GetInputStatus_Description);
            public const string GetInputStatus_Name = nameof(Lang.Linking.GetInputStatus_Name);
            public const string GetOutputStatus_Description = nameof(Lang.Linking.GetOutputStatus_Description);
            public const string GetOutputStatus_Name = nameof(Lang.Linking.GetOutputStatus_Name);
            public const string GetPanelStatus_Description = nameof(Lang.Linking.GetPanelStatus_Description);
            public const string GetPanelStatus_Name = nameof(Lang.Linking.GetPanelStatus_Name);
            /// <summary>
            /// These ActionBase keys name one parameter shared by input or output actions; the
            /// input pair says InputId while the output pair says Output, and both must match their
            /// resource names exactly.
            /// </summary>
            public const string InputActionBase_InputId_Description = nameof(Lang.Linking.InputActionBase_InputId_Description);
            public const string InputActionBase_InputId_Name = nameof(Lang.Linking.InputActionBase_InputId_Name);
            public const string OutputActionBase_Output_Description = nameof(Lang.Linking.OutputActionBase_Output_Description);
            public const string OutputActionBase_Output_Name = nameof(Lang.Linking.OutputActionBase_Output_Name);
            /// <summary>
            /// Floor overrides repeat the door override shape, with the same TimeZoneMode and
            /// ResumeOnNextTZ settings under an OverrideFloor prefix.
            /// </summary>
            public const string OverrideFloor_Description = nameof(Lang.Linking.OverrideFloor_Description);
            public const string OverrideFloor_Name = nameof(Lang.Linking.OverrideFloor_Name);
            public const string OverrideFloor_ResumeOnNextTZ_Description = nameof(Lang.Linking.OverrideFloor_ResumeOnNextTZ_Description);
            public const string OverrideFloor_ResumeOnNextTZ_Name = nameof(Lang.Linking.OverrideFloor_ResumeOnNextTZ_Name);
            public const string OverrideFloor_TimeZoneMode_Description = nameof(Lang.Linking.OverrideFloor_TimeZoneMode_Description);
            public const string OverrideFloor_TimeZoneMode_Name = nameof(Lang.Linking.OverrideFloor_TimeZoneMode_Name);
            /// <summary>
            /// Input and output overrides each have a key pair for the action itself and one for
            /// its Mode parameter.
            /// </summary>
            public const string OverrideInput_Description = nameof(Lang.Linking.OverrideInput_Description);
            public const string OverrideInput_Mode_Description = nameof(Lang.Linking.OverrideInput_Mode_Description);
            public const string OverrideInput_Mode_Name = nameof(Lang.Linking.OverrideInput_Mode_Name);
            public const string OverrideInput_Name = nameof(Lang.Linking.OverrideInput_Name);
            public const string OverrideOutput_Description = nameof(Lang.Linking.OverrideOutput_Description);
            public const string OverrideOutput_Mode_Description = nameof(Lang.Linking.OverrideOutput_Mode_Description);
            public const string OverrideOutput_Mode_Name = nameof(Lang.Linking.OverrideOutput_Mode_Name);
            public const string OverrideOutput_Name = nameof(Lang.Linking.OverrideOutput_Name);
            /// <summary>
            /// PlaySound has three pairs: one for the action and one each for its PanelId and
            /// PanelSound parameters.
            /// </summary>
            public const string PlaySound_Description = nameof(Lang.Linking.PlaySound_Description);
            public const string PlaySound_Name = nameof(Lang.Linking.PlaySound_Name);
            public const string PlaySound_PanelId_Description = nameof(Lang.Linking.PlaySound_PanelId_Description);
            public const string PlaySound_PanelId_Name = nameof(Lang.Linking.PlaySound_PanelId_Name);
            public const string PlaySound_PanelSound_Description = nameof(Lang.Linking.PlaySound_PanelSound_Description);
            public const string PlaySound_PanelSound_Name = nameof(Lang.Linking.PlaySound_PanelSound_Name);
        }
    }
}
