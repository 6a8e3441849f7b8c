namespace ProtectorNet.Lang {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Enums {
        
        public static string ProgrammingSource_Remote_Interactive {
            get {
                return ResourceManager.GetString("ProgrammingSource_Remote_Interactive", resourceCulture);
            }
        }
        
        public static string ProgrammingState_Begin {
            get {
                return ResourceManager.GetString("ProgrammingState_Begin", resourceCulture);
            }
        }
        
        public static string ProgrammingState_End {
            get {
                return ResourceManager.GetString("ProgrammingState_End", resourceCulture);
            }
        }
        
        public static string Reader_UAPM_SWIPE {
            get {
                return ResourceManager.GetString("Reader_UAPM_SWIPE", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputBuzzerTurnOff {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputBuzzerTurnOff", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputBuzzerTurnOn {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputBuzzerTurnOn", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputLedTurnOff {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputLedTurnOff", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputSetLedOneBlink {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputSetLedOneBlink", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputSetLedOneBlinkShort {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputSetLedOneBlinkShort", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputStartEndlessBeepingSlow {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputStartEndlessBeepingSlow", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputStartEndlessBeeppingFast {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputStartEndlessBeeppingFast", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputTripleSwipeDoneSignal {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputTripleSwipeDoneSignal", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputTripleSwipeDoneSignal2 {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputTripleSwipeDoneSignal2", resourceCulture);
            }
        }
        
        public static string ReaderBehaviorOverrides_ReaderOutputTripleSwipeReadySignal {
            get {
                return ResourceManager.GetString("ReaderBehaviorOverrides_ReaderOutputTripleSwipeReadySignal", resourceCulture);
            }
        }
        
        public static string ReaderSamplingMode_Default {
            get {
                return ResourceManager.GetString("ReaderSamplingMode_Default", resourceCulture);
            }
        }
        
        public static string ReaderSamplingMode_Mode1 {
            get {
                return ResourceManager.GetString("ReaderSamplingMode_Mode1", resourceCulture);
            }
        }
        
        public static string ReaderSamplingMode_Mode2 {
            get {
                return ResourceManager.GetString("ReaderSamplingMode_Mode2", resourceCulture);
            }
        }
        
        public static string ReaderSamplingMode_Mode3 {
            get {
                return ResourceManager.GetString("ReaderSamplingMode_Mode3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Alarm_Interface_Toggle {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Alarm_Interface_Toggle", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Alarm_Interface_TurnOff {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Alarm_Interface_TurnOff", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Alarm_Interface_TurnOn {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Alarm_Interface_TurnOn", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Do_nothing {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Do_nothing", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_Card {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_Card", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_CardAndPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_CardAndPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_CardOrPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_CardOrPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_Lockdown {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_Lockdown", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_Pin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_Pin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_Unlock {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_Unlock", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_auto_rel_UnlockWithFirstCardIn {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_auto_rel_UnlockWithFirstCardIn", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_auto_resume_Card {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_auto_resume_Card", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_auto_resume_Unlock {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_auto_resume_Unlock", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_Card {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_Card", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_CardAndPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_CardAndPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_CardOrPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_CardOrPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_DualCard {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_DualCard", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_Lockdown {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_Lockdown", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_Pin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_Pin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_Unlock {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_Unlock", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_over_toggle_UnlockWithFirstCardIn {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_over_toggle_UnlockWithFirstCardIn", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_cancel {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_cancel", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_Card {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_Card", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_CardAndPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_CardAndPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_CardOrPin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_CardOrPin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_Lockdown {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_Lockdown", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_Pin {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_Pin", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_Unlock {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_Unlock", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Door_override_UnlockWithFirstCardIn {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Door_override_UnlockWithFirstCardIn", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Emergency_Unlock_Mode_Disengage_Doors {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Emergency_Unlock_Mode_Disengage_Doors", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Emergency_Unlock_Mode_Silent_Unlock_Doors {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Emergency_Unlock_Mode_Silent_Unlock_Doors", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Emergency_Unlock_Mode_Silent_Unlock_Unprotected_Doors {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Emergency_Unlock_Mode_Silent_Unlock_Unprotected_Doors", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Emergency_Unlock_Mode_Sound_Unlock_Doors {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Emergency_Unlock_Mode_Sound_Unlock_Doors", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Emergency_Unlock_Mode_Sound_Unlock_Unprotected_Doors {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Emergency_Unlock_Mode_Sound_Unlock_Unprotected_Doors", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Disable_Input7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Disable_Input7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Input_Enable_Input7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Input_Enable_Input7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_FennoLin_All {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_FennoLin_All", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Open_Door1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Open_Door1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Open_Door2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Open_Door2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_PIR_Motion_Sensor_Disable {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_PIR_Motion_Sensor_Disable", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_PIR_Motion_Sensor_Enable {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_PIR_Motion_Sensor_Enable", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Reader_Disable_Reader0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Reader_Disable_Reader0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Reader_Disable_Reader1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Reader_Disable_Reader1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Reader_Enable_Reader0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Reader_Enable_Reader0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Reader_Enable_Reader1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Reader_Enable_Reader1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_off_Aux_Out7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_off_Aux_Out7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_on_Aux_Out7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_on_Aux_Out7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_override_cancel_all {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_override_cancel_all", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse_Aux_Out7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse_Aux_Out7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_pulse2_Aux_Out7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_pulse2_Aux_Out7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Relay_toggle_Aux_Out7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Relay_toggle_Aux_Out7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Off_Input7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Off_Input7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_On_Input7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_On_Input7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input0", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input1 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input1", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input2 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input2", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input3 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input3", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input4 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input4", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input5 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input5", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input6 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input6", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_Off_Input7 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_Off_Input7", resourceCulture);
            }
        }
        
        public static string ReaderSpecialActionCode_Software_Input_Pulse_On_Input0 {
            get {
                return ResourceManager.GetString("ReaderSpecialActionCode_Software_Input_Pulse_On_Input0", resourceCulture);
            }
        }
    }
}
