namespace ProtectorNet.Lang {
    public partial class Enums {
        
        public static string NotificationType_EventDoorTzModeOverrideEnabled {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorTzModeOverrideEnabled", resourceCulture);
            }
        }
        
        public static string NotificationType_EventDoorTzModeOverrideEnabledWithAutoResume {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorTzModeOverrideEnabledWithAutoResume", resourceCulture);
            }
        }
        
        public static string NotificationType_EventDoorUnlocked {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorUnlocked", resourceCulture);
            }
        }

        public static string NotificationType_EventFloorFloorButton {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorFloorButton", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorFloorNotAllowedWithCard {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorFloorNotAllowedWithCard", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorFloorNotAllowedWithoutCard {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorFloorNotAllowedWithoutCard", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorFloorUnlockedWithCard {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorFloorUnlockedWithCard", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorFloorUnlockedWithoutCard {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorFloorUnlockedWithoutCard", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorTzModeOverrideDisabled {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorTzModeOverrideDisabled", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorTzModeOverrideEnabled {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorTzModeOverrideEnabled", resourceCulture);
            }
        }
        
        public static string NotificationType_EventFloorTzModeOverrideEnabledWithAutoResume {
            get {
                return ResourceManager.GetString("NotificationType_EventFloorTzModeOverrideEnabledWithAutoResume", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputActivated {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputActivated", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputChanged", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputDeactivated {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputDeactivated", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputDisconnected {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputDisconnected", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputShorted {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputShorted", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelAuxInputUnknownState {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelAuxInputUnknownState", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelCover {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelCover", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelExternalAlarmStatusInputChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelExternalAlarmStatusInputChanged", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelFireAlarmInputChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelFireAlarmInputChanged", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelFireAlarmStatusChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelFireAlarmStatusChanged", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelFirmwareUpdateMode {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelFirmwareUpdateMode", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelNormalMode {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelNormalMode", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelPowerSavingMode {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelPowerSavingMode", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelRelayStatusChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelRelayStatusChanged", resourceCulture);
            }
        }
        
        public static string NotificationType_EventPanelStart {
            get {
                return ResourceManager.GetString("NotificationType_EventPanelStart", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderApbViolatedButAllowed {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderApbViolatedButAllowed", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderApbViolatedNotAllowed {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderApbViolatedNotAllowed", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardExpectPin {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardExpectPin", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardInvalid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardInvalid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardLastWorkingDateInvalid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardLastWorkingDateInvalid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardMaster {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardMaster", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardPinValid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardPinValid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardStartWorkingDateInvalid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardStartWorkingDateInvalid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderCardValid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderCardValid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderDoorBannedFromUnlocking {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderDoorBannedFromUnlocking", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderFirstCardInActivated {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderFirstCardInActivated", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderKeypadBlockedTemperately {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderKeypadBlockedTemperately", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderLockedCardFormat {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderLockedCardFormat", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderNoPrivilege {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderNoPrivilege", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderPinIncorrect {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderPinIncorrect", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderSecurityLevelInvalid {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderSecurityLevelInvalid", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderTripleSwipeActionActivated {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderTripleSwipeActionActivated", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderTripleSwipeActivated {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderTripleSwipeActivated", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderUnknownCardFormat {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderUnknownCardFormat", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderUserActionDenied {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderUserActionDenied", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderUserActionInfo {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderUserActionInfo", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderUserActionTriggered {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderUserActionTriggered", resourceCulture);
            }
        }
        
        public static string NotificationType_EventReaderWrongTimeZone {
            get {
                return ResourceManager.GetString("NotificationType_EventReaderWrongTimeZone", resourceCulture);
            }
        }

        public static string NotificationType_PanelCommandCompleted {
            get {
                return ResourceManager.GetString("NotificationType_PanelCommandCompleted", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelCommandFailed {
            get {
                return ResourceManager.GetString("NotificationType_PanelCommandFailed", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelConnectedAndLoggedIn {
            get {
                return ResourceManager.GetString("NotificationType_PanelConnectedAndLoggedIn", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelDisconnected {
            get {
                return ResourceManager.GetString("NotificationType_PanelDisconnected", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelEventDebugPanelBatteryInfo {
            get {
                return ResourceManager.GetString("NotificationType_PanelEventDebugPanelBatteryInfo", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelEventPanelBatteryStatus {
            get {
                return ResourceManager.GetString("NotificationType_PanelEventPanelBatteryStatus", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelEventPanelSystemPowerStatus {
            get {
                return ResourceManager.GetString("NotificationType_PanelEventPanelSystemPowerStatus", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelFailedToUpdateTime {
            get {
                return ResourceManager.GetString("NotificationType_PanelFailedToUpdateTime", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelFirmwareUpdateFailed {
            get {
                return ResourceManager.GetString("NotificationType_PanelFirmwareUpdateFailed", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelInvalidConnectionAttempt {
            get {
                return ResourceManager.GetString("NotificationType_PanelInvalidConnectionAttempt", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelInvalidConnectionAttemptFirmwareTooNew {
            get {
                return ResourceManager.GetString("NotificationType_PanelInvalidConnectionAttemptFirmwareTooNew", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelInvalidConnectionAttemptFirmwareTooOld {
            get {
                return ResourceManager.GetString("NotificationType_PanelInvalidConnectionAttemptFirmwareTooOld", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelInvalidPanelType {
            get {
                return ResourceManager.GetString("NotificationType_PanelInvalidPanelType", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelRefusedCommand {
            get {
                return ResourceManager.GetString("NotificationType_PanelRefusedCommand", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelRefusedLogin {
            get {
                return ResourceManager.GetString("NotificationType_PanelRefusedLogin", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelReportTime {
            get {
                return ResourceManager.GetString("NotificationType_PanelReportTime", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelTableUpdated {
            get {
                return ResourceManager.GetString("NotificationType_PanelTableUpdated", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelTableUpdateFailed {
            get {
                return ResourceManager.GetString("NotificationType_PanelTableUpdateFailed", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelTimeOutOfSync {
            get {
                return ResourceManager.GetString("NotificationType_PanelTimeOutOfSync", resourceCulture);
            }
        }
        
        public static string NotificationType_PanelTimeUpdated {
            get {
                return ResourceManager.GetString("NotificationType_PanelTimeUpdated", resourceCulture);
            }
        }
        
        public static string NotificationType_UnknownPanelEvent {
            get {
                return ResourceManager.GetString("NotificationType_UnknownPanelEvent", resourceCulture);
            }
        }
        
        public static string ObjectSource_LDAP {
            get {
                return ResourceManager.GetString("ObjectSource_LDAP", resourceCulture);
            }
        }
        
        public static string ObjectSource_Local {
            get {
                return ResourceManager.GetString("ObjectSource_Local", resourceCulture);
            }
        }
        
        public static string ObjectSource_Other {
            get {
                return ResourceManager.GetString("ObjectSource_Other", resourceCulture);
            }
        }
        
        public static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        public static string Online {
            get {
                return ResourceManager.GetString("Online", resourceCulture);
            }
        }
        
        public static string OutputStatus_Active {
            get {
                return ResourceManager.GetString("OutputStatus_Active", resourceCulture);
            }
        }
        
        public static string OutputStatus_Inactive {
            get {
                return ResourceManager.GetString("OutputStatus_Inactive", resourceCulture);
            }
        }
        
        public static string OutputTimeZoneMode_Off {
            get {
                return ResourceManager.GetString("OutputTimeZoneMode_Off", resourceCulture);
            }
        }
        
        public static string OutputTimeZoneMode_On {
            get {
                return ResourceManager.GetString("OutputTimeZoneMode_On", resourceCulture);
            }
        }
        
        public static string OutputTriggers_Off {
            get {
                return ResourceManager.GetString("OutputTriggers_Off", resourceCulture);
            }
        }
        
        public static string OutputTriggers_On {
            get {
                return ResourceManager.GetString("OutputTriggers_On", resourceCulture);
            }
        }
        
        public static string OverrideType_NoOverride {
            get {
                return ResourceManager.GetString("OverrideType_NoOverride", resourceCulture);
            }
        }
        
        public static string OverrideType_OverriddenUntilNextSchedule {
            get {
                return ResourceManager.GetString("OverrideType_OverriddenUntilNextSchedule", resourceCulture);
            }
        }
        
        public static string OverrideType_OverriddenUntilResume {
            get {
                return ResourceManager.GetString("OverrideType_OverriddenUntilResume", resourceCulture);
            }
        }
        
        public static string OverrideType_TimedOverride {
            get {
                return ResourceManager.GetString("OverrideType_TimedOverride", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Alarm_Interface_Toggle {
            get {
                return ResourceManager.GetString("PanelActionCode_Alarm_Interface_Toggle", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Alarm_Interface_TurnOff {
            get {
                return ResourceManager.GetString("PanelActionCode_Alarm_Interface_TurnOff", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Alarm_Interface_TurnOn {
            get {
                return ResourceManager.GetString("PanelActionCode_Alarm_Interface_TurnOn", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Buzzer_Stop_All {
            get {
                return ResourceManager.GetString("PanelActionCode_Buzzer_Stop_All", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Buzzer_Stop_Door_Both {
            get {
                return ResourceManager.GetString("PanelActionCode_Buzzer_Stop_Door_Both", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Buzzer_Stop_Door_External {
            get {
                return ResourceManager.GetString("PanelActionCode_Buzzer_Stop_Door_External", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Buzzer_Stop_Door_Reader {
            get {
                return ResourceManager.GetString("PanelActionCode_Buzzer_Stop_Door_Reader", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Buzzer_Stop_Reader {
            get {
                return ResourceManager.GetString("PanelActionCode_Buzzer_Stop_Reader", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Do_Nothing {
            get {
                return ResourceManager.GetString("PanelActionCode_Do_Nothing", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Disable_Held_Open_Buzzer {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Disable_Held_Open_Buzzer", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_Card {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_Card", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_CardAndPin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_CardAndPin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_CardOrPin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_CardOrPin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_DualCard {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_DualCard", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_Lockdown {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_Lockdown", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_Pin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_Pin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_AutoResume_Unlock {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_Unlock", resourceCulture);
            }
        }

        public static string PanelActionCode_Door_Override_AutoResume_UnlockWithFirstCardIn {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_AutoResume_UnlockWithFirstCardIn", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_Cancel {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_Cancel", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_Card {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_Card", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_CardAndPin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_CardAndPin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_CardOrPin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_CardOrPin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_DualCard {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_DualCard", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_Lockdown {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_Lockdown", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_Pin {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_Pin", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Override_Unlock {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_Unlock", resourceCulture);
            }
        }

        public static string PanelActionCode_Door_Override_UnlockWithFirstCardIn {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Override_UnlockWithFirstCardIn", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Security_Level_Change {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Security_Level_Change", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Door_Security_Level_Revert {
            get {
                return ResourceManager.GetString("PanelActionCode_Door_Security_Level_Revert", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Disengage {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Disengage", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Silent_Unlock_All_Doors {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Silent_Unlock_All_Doors", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Silent_Unlock_Unprotected_Doors {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Silent_Unlock_Unprotected_Doors", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Sound {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Sound", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Sound_Unlock_All_Doors {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Sound_Unlock_All_Doors", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Emergency_Alarm_Sound_Unlock_Unprotected_Doors {
            get {
                return ResourceManager.GetString("PanelActionCode_Emergency_Alarm_Sound_Unlock_Unprotected_Doors", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Input_Make_Disable {
            get {
                return ResourceManager.GetString("PanelActionCode_Input_Make_Disable", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Pulse_High {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Pulse_High", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Pulse_Low {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Pulse_Low", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Pulse_Opposite {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Pulse_Opposite", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Toggle {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Toggle", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Toggle_Multi {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Toggle_Multi", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Turn_Off {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Turn_Off", resourceCulture);
            }
        }

        public static string PanelActionCode_Relay_Turn_Off_Multi {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Turn_Off_Multi", resourceCulture);
            }
        }
        
        public static string PanelActionCode_Relay_Turn_On {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Turn_On", resourceCulture);
            }
        }

        public static string PanelActionCode_Relay_Turn_On_Multi {
            get {
                return ResourceManager.GetString("PanelActionCode_Relay_Turn_On_Multi", resourceCulture);
            }
        }
        
        public static string PanelActionCode_UmDoor_Override_AutoResume_Lock {
            get {
                return ResourceManager.GetString("PanelActionCode_UmDoor_Override_AutoResume_Lock", resourceCulture);
            }
        }
        
        public static string PanelActionCode_UmDoor_Override_AutoResume_Unlock {
            get {
                return ResourceManager.GetString("PanelActionCode_UmDoor_Override_AutoResume_Unlock", resourceCulture);
            }
        }
        
        public static string PanelActionCode_UmDoor_Override_Cancel {
            get {
                return ResourceManager.GetString("PanelActionCode_UmDoor_Override_Cancel", resourceCulture);
            }
        }
        
        public static string PanelActionCode_UmDoor_Override_Lock {
            get {
                return ResourceManager.GetString("PanelActionCode_UmDoor_Override_Lock", resourceCulture);
            }
        }
        
        public static string PanelActionCode_UmDoor_Override_Unlock {
            get {
                return ResourceManager.GetString("PanelActionCode_UmDoor_Override_Unlock", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Any_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Any_Open", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Closed {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Closed", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Door_Forced_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Forced_Open", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Held_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Held_Open", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Door_Held_Or_Forced_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Held_Or_Forced_Open", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Locked {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Locked", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Open", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Door_Tz_Mode {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Tz_Mode", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Door_Unlocked {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Door_Unlocked", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_DoorA_Open_DoorB_Closed {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_DoorA_Open_DoorB_Closed", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_DoorA_Unlocked_DoorB_Locked {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_DoorA_Unlocked_DoorB_Locked", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Doors_Both_Closed {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Doors_Both_Closed", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Doors_Both_Locked {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Doors_Both_Locked", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Doors_Both_Open {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Doors_Both_Open", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Doors_Both_Unlocked {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Doors_Both_Unlocked", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Input_Off {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Input_Off", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Input_Off_With_Tz_Allowed {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Input_Off_With_Tz_Allowed", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Input_On {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Input_On", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Input_On_With_Tz_Allowed {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Input_On_With_Tz_Allowed", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_Output_Off {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Output_Off", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_Output_On {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_Output_On", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_User_is_Manager {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_User_is_Manager", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_User_is_Master {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_User_is_Master", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_If_User_is_Non_Manager {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_User_is_Non_Manager", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_User_is_Security {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_User_is_Security", resourceCulture);
            }
        }

        public static string PanelActionCondition_If_User_is_Supervisor {
            get {
                return ResourceManager.GetString("PanelActionCondition_If_User_is_Supervisor", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_No_Condition {
            get {
                return ResourceManager.GetString("PanelActionCondition_No_Condition", resourceCulture);
            }
        }
        
        public static string PanelActionCondition_No_Condition2 {
            get {
                return ResourceManager.GetString("PanelActionCondition_No_Condition2", resourceCulture);
            }
        }
        
        public static string PanelClassification_Door {
            get {
                return ResourceManager.GetString("PanelClassification_Door", resourceCulture);
            }
        }
        
        public static string PanelClassification_Elevator {
            get {
                return ResourceManager.GetString("PanelClassification_Elevator", resourceCulture);
            }
        }
        
        public static string PanelClassification_IO {
            get {
                return ResourceManager.GetString("PanelClassification_IO", resourceCulture);
            }
        }
        
        public static string PanelDisconnectionReason_AdminRequestedDisconnection {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_AdminRequestedDisconnection", resourceCulture);
            }
        }
        
        public static string PanelDisconnectionReason_ClientAbnormallyDisconnected {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_ClientAbnormallyDisconnected", resourceCulture);
            }
        }
        
        public static string PanelDisconnectionReason_DecryptionError {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_DecryptionError", resourceCulture);
            }
        }
    }
}
