namespace ProtectorNet.Lang {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Enums {

        public static string InputActionCodeOld_Fire_Unlock_All_Doors_Silently {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Fire_Unlock_All_Doors_Silently", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Fire_Unlock_All_Doors_With_Buzzer {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Fire_Unlock_All_Doors_With_Buzzer", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Fire_Unlock_Unprotected_Doors_Silently {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Fire_Unlock_Unprotected_Doors_Silently", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Fire_Unlock_Unprotected_Doors_With_Buzzer {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Fire_Unlock_Unprotected_Doors_With_Buzzer", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Override_All_Doors_Card_with_Security_Level {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Override_All_Doors_Card_with_Security_Level", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_off_Aux_Out {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_off_Aux_Out", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_off_Aux_Out_with_Sound {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_off_Aux_Out_with_Sound", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_on_Aux_Out {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_on_Aux_Out", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_on_Aux_Out_with_Sound {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_on_Aux_Out_with_Sound", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_pulse_Aux_Out {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_pulse_Aux_Out", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_pulse_Aux_Out_with_Sound {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_pulse_Aux_Out_with_Sound", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_toggle_Aux_Out {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_toggle_Aux_Out", resourceCulture);
            }
        }

        public static string InputActionCodeOld_Relay_toggle_Aux_Out_with_Sound {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_toggle_Aux_Out_with_Sound", resourceCulture);
            }
        }

        public static string InputOverrideType_Allowed {
            get {
                return ResourceManager.GetString("InputOverrideType_Allowed", resourceCulture);
            }
        }

        public static string InputOverrideType_NotAllowed {
            get {
                return ResourceManager.GetString("InputOverrideType_NotAllowed", resourceCulture);
            }
        }

        public static string InputOverrideType_Resume {
            get {
                return ResourceManager.GetString("InputOverrideType_Resume", resourceCulture);
            }
        }

        public static string InputStatus_NotConnected {
            get {
                return ResourceManager.GetString("InputStatus_NotConnected", resourceCulture);
            }
        }

        public static string InputStatus_NotDefined {
            get {
                return ResourceManager.GetString("InputStatus_NotDefined", resourceCulture);
            }
        }

        public static string InputStatus_Off {
            get {
                return ResourceManager.GetString("InputStatus_Off", resourceCulture);
            }
        }

        public static string InputStatus_On {
            get {
                return ResourceManager.GetString("InputStatus_On", resourceCulture);
            }
        }

        public static string InputStatus_Short {
            get {
                return ResourceManager.GetString("InputStatus_Short", resourceCulture);
            }
        }

        public static string InputTimeZoneMode_Allowed {
            get {
                return ResourceManager.GetString("InputTimeZoneMode_Allowed", resourceCulture);
            }
        }

        public static string InputTimeZoneMode_NotAllowed {
            get {
                return ResourceManager.GetString("InputTimeZoneMode_NotAllowed", resourceCulture);
            }
        }

        public static string InputTriggers_Activated {
            get {
                return ResourceManager.GetString("InputTriggers_Activated", resourceCulture);
            }
        }

        public static string InputTriggers_Deactivated {
            get {
                return ResourceManager.GetString("InputTriggers_Deactivated", resourceCulture);
            }
        }

        public static string InputTriggers_Disconnected {
            get {
                return ResourceManager.GetString("InputTriggers_Disconnected", resourceCulture);
            }
        }

        public static string InputTriggers_Shorted {
            get {
                return ResourceManager.GetString("InputTriggers_Shorted", resourceCulture);
            }
        }

        public static string IOInputUsage_Aux_In {
            get {
                return ResourceManager.GetString("IOInputUsage_Aux_In", resourceCulture);
            }
        }

        public static string IOInputUsage_Disable {
            get {
                return ResourceManager.GetString("IOInputUsage_Disable", resourceCulture);
            }
        }

        public static string IOInputUsage_Door_Auto_Open_to_Enter {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Auto_Open_to_Enter", resourceCulture);
            }
        }

        public static string IOInputUsage_Door_Auto_Open_to_Exit {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Auto_Open_to_Exit", resourceCulture);
            }
        }

        public static string IOInputUsage_Door_Contact {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Contact", resourceCulture);
            }
        }

        public static string IOInputUsage_Door_Motion_Sensor {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Motion_Sensor", resourceCulture);
            }
        }

        public static string IOInputUsage_Door_Request_to_Exit {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Request_to_Exit", resourceCulture);
            }
        }

        public static string IOInputUsage_Elevator_Button {
            get {
                return ResourceManager.GetString("IOInputUsage_Elevator_Button", resourceCulture);
            }
        }

        public static string IOInputUsage_Emergency_Alarm {
            get {
                return ResourceManager.GetString("IOInputUsage_Emergency_Alarm", resourceCulture);
            }
        }

        public static string IOInputUsage_External_Alarm_Status {
            get {
                return ResourceManager.GetString("IOInputUsage_External_Alarm_Status", resourceCulture);
            }
        }

        public static string IOInputUsage_Monitored_Door_Contact {
            get {
                return ResourceManager.GetString("IOInputUsage_Monitored_Door_Contact", resourceCulture);
            }
        }

        public static string IOInputUsage_Not_defined {
            get {
                return ResourceManager.GetString("IOInputUsage_Not_defined", resourceCulture);
            }
        }

        public static string IOInputUsage_Not_exist {
            get {
                return ResourceManager.GetString("IOInputUsage_Not_exist", resourceCulture);
            }
        }

        public static string IORelayLabels_LockPower {
            get {
                return ResourceManager.GetString("IORelayLabels_LockPower", resourceCulture);
            }
        }

        public static string IORelayLabels_Relay2 {
            get {
                return ResourceManager.GetString("IORelayLabels_Relay2", resourceCulture);
            }
        }

        public static string IORelayLabels_Relay3 {
            get {
                return ResourceManager.GetString("IORelayLabels_Relay3", resourceCulture);
            }
        }

        public static string IORelayUsage_Alarm_Controller_Interface {
            get {
                return ResourceManager.GetString("IORelayUsage_Alarm_Controller_Interface", resourceCulture);
            }
        }

        public static string IORelayUsage_Aux_Out {
            get {
                return ResourceManager.GetString("IORelayUsage_Aux_Out", resourceCulture);
            }
        }

        public static string IORelayUsage_Disable {
            get {
                return ResourceManager.GetString("IORelayUsage_Disable", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_External_Buzzer {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_External_Buzzer", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_Global_Buzzer {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Global_Buzzer", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_Opener {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Opener", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_Strike {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Strike", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_Strike_Secondary {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Strike_Secondary", resourceCulture);
            }
        }

        public static string IORelayUsage_Door_Unlocked_Or_Open {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Unlocked_Or_Open", resourceCulture);
            }
        }

        public static string IORelayUsage_Elevator_Floor {
            get {
                return ResourceManager.GetString("IORelayUsage_Elevator_Floor", resourceCulture);
            }
        }

        public static string IORelayUsage_Not_defined {
            get {
                return ResourceManager.GetString("IORelayUsage_Not_defined", resourceCulture);
            }
        }

        public static string IORelayUsage_Not_exist {
            get {
                return ResourceManager.GetString("IORelayUsage_Not_exist", resourceCulture);
            }
        }

        public static string LcdBackLightMode_AlwaysOff {
            get {
                return ResourceManager.GetString("LcdBackLightMode_AlwaysOff", resourceCulture);
            }
        }

        public static string LcdBackLightMode_AlwaysOn {
            get {
                return ResourceManager.GetString("LcdBackLightMode_AlwaysOn", resourceCulture);
            }
        }

        public static string LcdBackLightMode_Automatic {
            get {
                return ResourceManager.GetString("LcdBackLightMode_Automatic", resourceCulture);
            }
        }

        public static string LDAPCredentialMethod_FixedSiteCode {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_FixedSiteCode", resourceCulture);
            }
        }

        public static string LDAPCredentialMethod_ImportMultipleField {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_ImportMultipleField", resourceCulture);
            }
        }

        public static string LDAPCredentialMethod_ImportSingleField {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_ImportSingleField", resourceCulture);
            }
        }

        public static string LDAPCredentialType_Card {
            get {
                return ResourceManager.GetString("LDAPCredentialType_Card", resourceCulture);
            }
        }

        public static string LDAPCredentialType_Pin {
            get {
                return ResourceManager.GetString("LDAPCredentialType_Pin", resourceCulture);
            }
        }

        public static string LicenseStatus_Expired {
            get {
                return ResourceManager.GetString("LicenseStatus_Expired", resourceCulture);
            }
        }

        public static string LicenseStatus_ExpiredGracePeriod {
            get {
                return ResourceManager.GetString("LicenseStatus_ExpiredGracePeriod", resourceCulture);
            }
        }

        public static string LicenseStatus_Licensed {
            get {
                return ResourceManager.GetString("LicenseStatus_Licensed", resourceCulture);
            }
        }

        public static string LicenseStatus_Trial {
            get {
                return ResourceManager.GetString("LicenseStatus_Trial", resourceCulture);
            }
        }

        public static string LoginTriggers_Failure {
            get {
                return ResourceManager.GetString("LoginTriggers_Failure", resourceCulture);
            }
        }

        public static string LoginTriggers_Lockout {
            get {
                return ResourceManager.GetString("LoginTriggers_Lockout", resourceCulture);
            }
        }

        public static string LoginTriggers_Success {
            get {
                return ResourceManager.GetString("LoginTriggers_Success", resourceCulture);
            }
        }

        public static string LogLevel_Debug {
            get {
                return ResourceManager.GetString("LogLevel_Debug", resourceCulture);
            }
        }

        public static string LogLevel_Error {
            get {
                return ResourceManager.GetString("LogLevel_Error", resourceCulture);
            }
        }

        public static string LogLevel_Info {
            get {
                return ResourceManager.GetString("LogLevel_Info", resourceCulture);
            }
        }

        public static string LogLevel_None {
            get {
                return ResourceManager.GetString("LogLevel_None", resourceCulture);
            }
        }

        public static string LogLevel_Success {
            get {
                return ResourceManager.GetString("LogLevel_Success", resourceCulture);
            }
        }

        public static string MapObjectType_Area {
            get {
                return ResourceManager.GetString("MapObjectType_Area", resourceCulture);
            }
        }

        public static string MapObjectType_Camera {
            get {
                return ResourceManager.GetString("MapObjectType_Camera", resourceCulture);
            }
        }

        public static string MapObjectType_Door {
            get {
                return ResourceManager.GetString("MapObjectType_Door", resourceCulture);
            }
        }

        public static string MapObjectType_Floor {
            get {
                return ResourceManager.GetString("MapObjectType_Floor", resourceCulture);
            }
        }

        public static string MapObjectType_Input {
            get {
                return ResourceManager.GetString("MapObjectType_Input", resourceCulture);
            }
        }

        public static string MapObjectType_MonitoredDoor {
            get {
                return ResourceManager.GetString("MapObjectType_MonitoredDoor", resourceCulture);
            }
        }

        public static string MapObjectType_Output {
            get {
                return ResourceManager.GetString("MapObjectType_Output", resourceCulture);
            }
        }

        public static string MapObjectType_UnmanagedDoor {
            get {
                return ResourceManager.GetString("MapObjectType_UnmanagedDoor", resourceCulture);
            }
        }

        public static string Not_Available {
            get {
                return ResourceManager.GetString("Not_Available", resourceCulture);
            }
        }

        public static string NotificationCategory_ActionPlan {
            get {
                return ResourceManager.GetString("NotificationCategory_ActionPlan", resourceCulture);
            }
        }

        public static string NotificationCategory_AperioDebug {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioDebug", resourceCulture);
            }
        }

        public static string NotificationCategory_AperioDoor {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioDoor", resourceCulture);
            }
        }

        public static string NotificationCategory_AperioInfo {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioInfo", resourceCulture);
            }
        }

        public static string NotificationCategory_AperioLock {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioLock", resourceCulture);
            }
        }

        public static string NotificationCategory_AperioState {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioState", resourceCulture);
            }
        }

        public static string NotificationCategory_DoorDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_DoorDebugEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_DoorEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_DoorEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_ElevatorDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ElevatorDebugEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_ElevatorEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ElevatorEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_InputEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_InputEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_OutputEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_OutputEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_PanelDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelDebugEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_PanelError {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelError", resourceCulture);
            }
        }

        public static string NotificationCategory_PanelEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_PowerEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PowerEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_ReaderDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ReaderDebugEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_ReaderEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ReaderEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_UserDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_UserDebugEvent", resourceCulture);
            }
        }

        public static string NotificationCategory_UserEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_UserEvent", resourceCulture);
            }
        }

        public static string NotificationType_ActionPlanError {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanError", resourceCulture);
            }
        }

        public static string NotificationType_ActionPlanFinished {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanFinished", resourceCulture);
            }
        }

        public static string NotificationType_ActionPlanMessage {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanMessage", resourceCulture);
            }
        }

        public static string NotificationType_ActionPlanStarted {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanStarted", resourceCulture);
            }
        }

        public static string NotificationType_APBUserChangedarea {
            get {
                return ResourceManager.GetString("NotificationType_APBUserChangedarea", resourceCulture);
            }
        }

        public static string NotificationType_AperioDebugResetDoorMode {
            get {
                return ResourceManager.GetString("NotificationType_AperioDebugResetDoorMode", resourceCulture);
            }
        }

        public static string NotificationType_AperioDebugSetDoorModeUnlock {
            get {
                return ResourceManager.GetString("NotificationType_AperioDebugSetDoorModeUnlock", resourceCulture);
            }
        }

        public static string NotificationType_AperiodoorActivatorActive {
            get {
                return ResourceManager.GetString("NotificationType_AperiodoorActivatorActive", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorActivatorNotActive {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorActivatorNotActive", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorActivatorUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorActivatorUnknown", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorHandleNotUsed {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorHandleNotUsed", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorHandleUsed {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorHandleUsed", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorOffline {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorOffline", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorOnline {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorOnline", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorTampered {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTampered", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorTamperNot {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTamperNot", resourceCulture);
            }
        }

        public static string NotificationType_AperioDoorTamperUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTamperUnknown", resourceCulture);
            }
        }

        public static string NotificationType_AperioLockJammed {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockJammed", resourceCulture);
            }
        }

        public static string NotificationType_AperioLockLocked {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockLocked", resourceCulture);
            }
        }

        public static string NotificationType_AperioLockSecured {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockSecured", resourceCulture);
            }
        }

        public static string NotificationType_AperioLockUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockUnknown", resourceCulture);
            }
        }

        public static string NotificationType_AperioLockUnlocked {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockUnlocked", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateBatteryFlat {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryFlat", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateBatteryLow {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryLow", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateBatteryOk {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryOk", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateDeviceOffline {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateDeviceOffline", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateDeviceOnline {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateDeviceOnline", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateRadioDisturbanceCleared {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRadioDisturbanceCleared", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateRadioDisturbanceDetected {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRadioDisturbanceDetected", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateRestared {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRestared", resourceCulture);
            }
        }

        public static string NotificationType_AperioStateWatchDogReset {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateWatchDogReset", resourceCulture);
            }
        }

        public static string NotificationType_AperioVersionNumber {
            get {
                return ResourceManager.GetString("NotificationType_AperioVersionNumber", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugDoorHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorHTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugDoorOTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorOTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugDoorTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugDoorTZStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorTZStart", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugElevatorFloorHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorHTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugElevatorFloorOTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorOTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugElevatorFloorTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugElevatorFloorTZStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorTZStart", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugFlashBufferSetFreeByTimeOut {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugFlashBufferSetFreeByTimeOut", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelCover {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelCover", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelEnd {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelEnd", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelInputHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelInputHTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelInputTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelInputTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelRelayHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayHTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelRelayTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayTZModeChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelRelayTZModeChangedByAction {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayTZModeChangedByAction", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelServerCommandProcessed {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelServerCommandProcessed", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugPanelStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelStart", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugReaderCorrectPassword {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderCorrectPassword", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugReaderKeypadNumber {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderKeypadNumber", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugReaderUnknownCardFormat {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderUnknownCardFormat", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugReaderWrongPassword {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderWrongPassword", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserExpectingPin {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserExpectingPin", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserHolidayGroupIndex {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserHolidayGroupIndex", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserHolidayTimeZoneMode {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserHolidayTimeZoneMode", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserIsMaster {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserIsMaster", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserLastWorkingDateViolation {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserLastWorkingDateViolation", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserStartWorkingDateViolation {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserStartWorkingDateViolation", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserTimeZoneIndex {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserTimeZoneIndex", resourceCulture);
            }
        }

        public static string NotificationType_EventDebugUserTimeZoneMode {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserTimeZoneMode", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorAutoOpenToEnterButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorAutoOpenToEnterButton", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorAutoOpenToExitButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorAutoOpenToExitButton", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorClosed {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorClosed", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorDoorContact {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorDoorContact", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorExitButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorExitButton", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorForbidUnlockedInput {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorForbidUnlockedInput", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorForcedOpen {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorForcedOpen", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorHandicapOpenRelayOff {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorHandicapOpenRelayOff", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorHandicapOpenRelayOn {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorHandicapOpenRelayOn", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorHeldOpen {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorHeldOpen", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorLocked {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorLocked", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorMotion {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorMotion", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorOpen {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorOpen", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorSecurityLevelChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorSecurityLevelChanged", resourceCulture);
            }
        }

        public static string NotificationType_EventDoorTzModeOverrideDisabled {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorTzModeOverrideDisabled", resourceCulture);
            }
        }
    }
}
