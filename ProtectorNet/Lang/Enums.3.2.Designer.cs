namespace ProtectorNet.Lang {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Enums {
        
        /// <summary>
        ///   Looks up a localized string similar to ON/OFF.
        /// </summary>
        public static string InputActionCodeOld_Relay_toggle_Aux_Out {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_toggle_Aux_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON/OFF with sound.
        /// </summary>
        public static string InputActionCodeOld_Relay_toggle_Aux_Out_with_Sound {
            get {
                return ResourceManager.GetString("InputActionCodeOld_Relay_toggle_Aux_Out_with_Sound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed.
        /// </summary>
        public static string InputOverrideType_Allowed {
            get {
                return ResourceManager.GetString("InputOverrideType_Allowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secure.
        /// </summary>
        public static string InputOverrideType_NotAllowed {
            get {
                return ResourceManager.GetString("InputOverrideType_NotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ...
        /// </summary>
        public static string InputOverrideType_Resume {
            get {
                return ResourceManager.GetString("InputOverrideType_Resume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not connected.
        /// </summary>
        public static string InputStatus_NotConnected {
            get {
                return ResourceManager.GetString("InputStatus_NotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not defined.
        /// </summary>
        public static string InputStatus_NotDefined {
            get {
                return ResourceManager.GetString("InputStatus_NotDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string InputStatus_Off {
            get {
                return ResourceManager.GetString("InputStatus_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On.
        /// </summary>
        public static string InputStatus_On {
            get {
                return ResourceManager.GetString("InputStatus_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Short circuit.
        /// </summary>
        public static string InputStatus_Short {
            get {
                return ResourceManager.GetString("InputStatus_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed.
        /// </summary>
        public static string InputTimeZoneMode_Allowed {
            get {
                return ResourceManager.GetString("InputTimeZoneMode_Allowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not allowed.
        /// </summary>
        public static string InputTimeZoneMode_NotAllowed {
            get {
                return ResourceManager.GetString("InputTimeZoneMode_NotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activated.
        /// </summary>
        public static string InputTriggers_Activated {
            get {
                return ResourceManager.GetString("InputTriggers_Activated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deactivated.
        /// </summary>
        public static string InputTriggers_Deactivated {
            get {
                return ResourceManager.GetString("InputTriggers_Deactivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        public static string InputTriggers_Disconnected {
            get {
                return ResourceManager.GetString("InputTriggers_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shorted circuit.
        /// </summary>
        public static string InputTriggers_Shorted {
            get {
                return ResourceManager.GetString("InputTriggers_Shorted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux. In.
        /// </summary>
        public static string IOInputUsage_Aux_In {
            get {
                return ResourceManager.GetString("IOInputUsage_Aux_In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string IOInputUsage_Disable {
            get {
                return ResourceManager.GetString("IOInputUsage_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto door open to enter.
        /// </summary>
        public static string IOInputUsage_Door_Auto_Open_to_Enter {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Auto_Open_to_Enter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto exit.
        /// </summary>
        public static string IOInputUsage_Door_Auto_Open_to_Exit {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Auto_Open_to_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door contact.
        /// </summary>
        public static string IOInputUsage_Door_Contact {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbid to unlock.
        /// </summary>
        public static string IOInputUsage_Door_Forbid_to_Unlock {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Forbid_to_Unlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion sensor.
        /// </summary>
        public static string IOInputUsage_Door_Motion_Sensor {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Motion_Sensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request to exit.
        /// </summary>
        public static string IOInputUsage_Door_Request_to_Exit {
            get {
                return ResourceManager.GetString("IOInputUsage_Door_Request_to_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elevator button.
        /// </summary>
        public static string IOInputUsage_Elevator_Button {
            get {
                return ResourceManager.GetString("IOInputUsage_Elevator_Button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emergency alarm.
        /// </summary>
        public static string IOInputUsage_Emergency_Alarm {
            get {
                return ResourceManager.GetString("IOInputUsage_Emergency_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External alarm status.
        /// </summary>
        public static string IOInputUsage_External_Alarm_Status {
            get {
                return ResourceManager.GetString("IOInputUsage_External_Alarm_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monitored door contact.
        /// </summary>
        public static string IOInputUsage_Monitored_Door_Contact {
            get {
                return ResourceManager.GetString("IOInputUsage_Monitored_Door_Contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not defined.
        /// </summary>
        public static string IOInputUsage_Not_defined {
            get {
                return ResourceManager.GetString("IOInputUsage_Not_defined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not exist.
        /// </summary>
        public static string IOInputUsage_Not_exist {
            get {
                return ResourceManager.GetString("IOInputUsage_Not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto door open to enter.
        /// </summary>
        public static string IOInputUsageOld_Auto_Door_Open_to_Enter {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Auto_Door_Open_to_Enter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto exit.
        /// </summary>
        public static string IOInputUsageOld_Auto_Exit {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Auto_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux. In.
        /// </summary>
        public static string IOInputUsageOld_Aux_In {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Aux_In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string IOInputUsageOld_Disable {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door contact.
        /// </summary>
        public static string IOInputUsageOld_Door_Contact {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Door_Contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbidden to unlock.
        /// </summary>
        public static string IOInputUsageOld_Door_Forbid_to_Unlock {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Door_Forbid_to_Unlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External alarm status.
        /// </summary>
        public static string IOInputUsageOld_External_Alarm_Status {
            get {
                return ResourceManager.GetString("IOInputUsageOld_External_Alarm_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fire alarm.
        /// </summary>
        public static string IOInputUsageOld_Fire_Alarm {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Fire_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion detection.
        /// </summary>
        public static string IOInputUsageOld_Motion_Sensor {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Motion_Sensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not exist.
        /// </summary>
        public static string IOInputUsageOld_Not_exist {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request to exit.
        /// </summary>
        public static string IOInputUsageOld_Request_to_Exit {
            get {
                return ResourceManager.GetString("IOInputUsageOld_Request_to_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Power.
        /// </summary>
        public static string IORelayLabels_LockPower {
            get {
                return ResourceManager.GetString("IORelayLabels_LockPower", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relay 2.
        /// </summary>
        public static string IORelayLabels_Relay2 {
            get {
                return ResourceManager.GetString("IORelayLabels_Relay2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device / Relay 3.
        /// </summary>
        public static string IORelayLabels_Relay3 {
            get {
                return ResourceManager.GetString("IORelayLabels_Relay3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ACI.
        /// </summary>
        public static string IORelayUsage_Alarm_Controller_Interface {
            get {
                return ResourceManager.GetString("IORelayUsage_Alarm_Controller_Interface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux. Out.
        /// </summary>
        public static string IORelayUsage_Aux_Out {
            get {
                return ResourceManager.GetString("IORelayUsage_Aux_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string IORelayUsage_Disable {
            get {
                return ResourceManager.GetString("IORelayUsage_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External buzzer.
        /// </summary>
        public static string IORelayUsage_Door_External_Buzzer {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_External_Buzzer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global buzzer.
        /// </summary>
        public static string IORelayUsage_Door_Global_Buzzer {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Global_Buzzer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opener.
        /// </summary>
        public static string IORelayUsage_Door_Opener {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Opener", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strike.
        /// </summary>
        public static string IORelayUsage_Door_Strike {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Strike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary Strike.
        /// </summary>
        public static string IORelayUsage_Door_Strike_Secondary {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Strike_Secondary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked/Open.
        /// </summary>
        public static string IORelayUsage_Door_Unlocked_Or_Open {
            get {
                return ResourceManager.GetString("IORelayUsage_Door_Unlocked_Or_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor.
        /// </summary>
        public static string IORelayUsage_Elevator_Floor {
            get {
                return ResourceManager.GetString("IORelayUsage_Elevator_Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not defined.
        /// </summary>
        public static string IORelayUsage_Not_defined {
            get {
                return ResourceManager.GetString("IORelayUsage_Not_defined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not exist.
        /// </summary>
        public static string IORelayUsage_Not_exist {
            get {
                return ResourceManager.GetString("IORelayUsage_Not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Interface.
        /// </summary>
        public static string IORelayUsageOld_Alarm_Interface {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Alarm_Interface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux. Out.
        /// </summary>
        public static string IORelayUsageOld_Aux_Out {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Aux_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string IORelayUsageOld_Disable {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opener.
        /// </summary>
        public static string IORelayUsageOld_Door_Opener {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Door_Opener", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strike.
        /// </summary>
        public static string IORelayUsageOld_Door_Strike {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Door_Strike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked/Open.
        /// </summary>
        public static string IORelayUsageOld_Door_Unlocked_Or_Open {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Door_Unlocked_Or_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External buzzer.
        /// </summary>
        public static string IORelayUsageOld_External_Buzzer {
            get {
                return ResourceManager.GetString("IORelayUsageOld_External_Buzzer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not exist.
        /// </summary>
        public static string IORelayUsageOld_Not_exist {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary Strike.
        /// </summary>
        public static string IORelayUsageOld_Secondary_Door_Strike {
            get {
                return ResourceManager.GetString("IORelayUsageOld_Secondary_Door_Strike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always off.
        /// </summary>
        public static string LcdBackLightMode_AlwaysOff {
            get {
                return ResourceManager.GetString("LcdBackLightMode_AlwaysOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always on.
        /// </summary>
        public static string LcdBackLightMode_AlwaysOn {
            get {
                return ResourceManager.GetString("LcdBackLightMode_AlwaysOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic.
        /// </summary>
        public static string LcdBackLightMode_Automatic {
            get {
                return ResourceManager.GetString("LcdBackLightMode_Automatic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fixed site code.
        /// </summary>
        public static string LDAPCredentialMethod_FixedSiteCode {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_FixedSiteCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import multiple field.
        /// </summary>
        public static string LDAPCredentialMethod_ImportMultipleField {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_ImportMultipleField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import single field.
        /// </summary>
        public static string LDAPCredentialMethod_ImportSingleField {
            get {
                return ResourceManager.GetString("LDAPCredentialMethod_ImportSingleField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card.
        /// </summary>
        public static string LDAPCredentialType_Card {
            get {
                return ResourceManager.GetString("LDAPCredentialType_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin.
        /// </summary>
        public static string LDAPCredentialType_Pin {
            get {
                return ResourceManager.GetString("LDAPCredentialType_Pin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expired.
        /// </summary>
        public static string LicenseStatus_Expired {
            get {
                return ResourceManager.GetString("LicenseStatus_Expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expired Grace period.
        /// </summary>
        public static string LicenseStatus_ExpiredGracePeriod {
            get {
                return ResourceManager.GetString("LicenseStatus_ExpiredGracePeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licensed.
        /// </summary>
        public static string LicenseStatus_Licensed {
            get {
                return ResourceManager.GetString("LicenseStatus_Licensed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial.
        /// </summary>
        public static string LicenseStatus_Trial {
            get {
                return ResourceManager.GetString("LicenseStatus_Trial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failure.
        /// </summary>
        public static string LoginTriggers_Failure {
            get {
                return ResourceManager.GetString("LoginTriggers_Failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockout.
        /// </summary>
        public static string LoginTriggers_Lockout {
            get {
                return ResourceManager.GetString("LoginTriggers_Lockout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success.
        /// </summary>
        public static string LoginTriggers_Success {
            get {
                return ResourceManager.GetString("LoginTriggers_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Debug.
        /// </summary>
        public static string LogLevel_Debug {
            get {
                return ResourceManager.GetString("LogLevel_Debug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string LogLevel_Error {
            get {
                return ResourceManager.GetString("LogLevel_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Information.
        /// </summary>
        public static string LogLevel_Info {
            get {
                return ResourceManager.GetString("LogLevel_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string LogLevel_None {
            get {
                return ResourceManager.GetString("LogLevel_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success.
        /// </summary>
        public static string LogLevel_Success {
            get {
                return ResourceManager.GetString("LogLevel_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area group.
        /// </summary>
        public static string MapObjectType_Area {
            get {
                return ResourceManager.GetString("MapObjectType_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Camera.
        /// </summary>
        public static string MapObjectType_Camera {
            get {
                return ResourceManager.GetString("MapObjectType_Camera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controlled door.
        /// </summary>
        public static string MapObjectType_Door {
            get {
                return ResourceManager.GetString("MapObjectType_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor.
        /// </summary>
        public static string MapObjectType_Floor {
            get {
                return ResourceManager.GetString("MapObjectType_Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input.
        /// </summary>
        public static string MapObjectType_Input {
            get {
                return ResourceManager.GetString("MapObjectType_Input", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monitored door.
        /// </summary>
        public static string MapObjectType_MonitoredDoor {
            get {
                return ResourceManager.GetString("MapObjectType_MonitoredDoor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output.
        /// </summary>
        public static string MapObjectType_Output {
            get {
                return ResourceManager.GetString("MapObjectType_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unmanaged door.
        /// </summary>
        public static string MapObjectType_UnmanagedDoor {
            get {
                return ResourceManager.GetString("MapObjectType_UnmanagedDoor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Available.
        /// </summary>
        public static string Not_Available {
            get {
                return ResourceManager.GetString("Not_Available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action Plan.
        /// </summary>
        public static string NotificationCategory_ActionPlan {
            get {
                return ResourceManager.GetString("NotificationCategory_ActionPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio device debug.
        /// </summary>
        public static string NotificationCategory_AperioDebug {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioDebug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door.
        /// </summary>
        public static string NotificationCategory_AperioDoor {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioDoor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio device info.
        /// </summary>
        public static string NotificationCategory_AperioInfo {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock.
        /// </summary>
        public static string NotificationCategory_AperioLock {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioLock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio device state.
        /// </summary>
        public static string NotificationCategory_AperioState {
            get {
                return ResourceManager.GetString("NotificationCategory_AperioState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door debug.
        /// </summary>
        public static string NotificationCategory_DoorDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_DoorDebugEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door.
        /// </summary>
        public static string NotificationCategory_DoorEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_DoorEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elevator debug.
        /// </summary>
        public static string NotificationCategory_ElevatorDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ElevatorDebugEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elevator.
        /// </summary>
        public static string NotificationCategory_ElevatorEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ElevatorEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input.
        /// </summary>
        public static string NotificationCategory_InputEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_InputEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output.
        /// </summary>
        public static string NotificationCategory_OutputEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_OutputEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU debug.
        /// </summary>
        public static string NotificationCategory_PanelDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelDebugEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string NotificationCategory_PanelError {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU.
        /// </summary>
        public static string NotificationCategory_PanelEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PanelEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU power.
        /// </summary>
        public static string NotificationCategory_PowerEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_PowerEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader debug.
        /// </summary>
        public static string NotificationCategory_ReaderDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ReaderDebugEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader.
        /// </summary>
        public static string NotificationCategory_ReaderEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_ReaderEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User debug.
        /// </summary>
        public static string NotificationCategory_UserDebugEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_UserDebugEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        public static string NotificationCategory_UserEvent {
            get {
                return ResourceManager.GetString("NotificationCategory_UserEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan.
        /// </summary>
        public static string NotificationType_ActionPlanError {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan.
        /// </summary>
        public static string NotificationType_ActionPlanFinished {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan.
        /// </summary>
        public static string NotificationType_ActionPlanMessage {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply action plan.
        /// </summary>
        public static string NotificationType_ActionPlanStarted {
            get {
                return ResourceManager.GetString("NotificationType_ActionPlanStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User authentication changed by area based interlocking.
        /// </summary>
        public static string NotificationType_APBUserChangedarea {
            get {
                return ResourceManager.GetString("NotificationType_APBUserChangedarea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio debug: Reset door mode.
        /// </summary>
        public static string NotificationType_AperioDebugResetDoorMode {
            get {
                return ResourceManager.GetString("NotificationType_AperioDebugResetDoorMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Set unlocked.
        /// </summary>
        public static string NotificationType_AperioDebugSetDoorModeUnlock {
            get {
                return ResourceManager.GetString("NotificationType_AperioDebugSetDoorModeUnlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Activator active.
        /// </summary>
        public static string NotificationType_AperiodoorActivatorActive {
            get {
                return ResourceManager.GetString("NotificationType_AperiodoorActivatorActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Activator not active.
        /// </summary>
        public static string NotificationType_AperioDoorActivatorNotActive {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorActivatorNotActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Activator unknown.
        /// </summary>
        public static string NotificationType_AperioDoorActivatorUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorActivatorUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Not used.
        /// </summary>
        public static string NotificationType_AperioDoorHandleNotUsed {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorHandleNotUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Used.
        /// </summary>
        public static string NotificationType_AperioDoorHandleUsed {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorHandleUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Offline.
        /// </summary>
        public static string NotificationType_AperioDoorOffline {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Online.
        /// </summary>
        public static string NotificationType_AperioDoorOnline {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Tampered.
        /// </summary>
        public static string NotificationType_AperioDoorTampered {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTampered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Not tampered.
        /// </summary>
        public static string NotificationType_AperioDoorTamperNot {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTamperNot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio door: Tamper unknown.
        /// </summary>
        public static string NotificationType_AperioDoorTamperUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioDoorTamperUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock: Jammed.
        /// </summary>
        public static string NotificationType_AperioLockJammed {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockJammed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock: Locked.
        /// </summary>
        public static string NotificationType_AperioLockLocked {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock: Secured.
        /// </summary>
        public static string NotificationType_AperioLockSecured {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockSecured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock: Unknown.
        /// </summary>
        public static string NotificationType_AperioLockUnknown {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio lock: Unlocked.
        /// </summary>
        public static string NotificationType_AperioLockUnlocked {
            get {
                return ResourceManager.GetString("NotificationType_AperioLockUnlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery falt.
        /// </summary>
        public static string NotificationType_AperioStateBatteryFlat {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryFlat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery low.
        /// </summary>
        public static string NotificationType_AperioStateBatteryLow {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery ok.
        /// </summary>
        public static string NotificationType_AperioStateBatteryOk {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateBatteryOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device offline.
        /// </summary>
        public static string NotificationType_AperioStateDeviceOffline {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateDeviceOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device online.
        /// </summary>
        public static string NotificationType_AperioStateDeviceOnline {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateDeviceOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Radio disturnance cleared.
        /// </summary>
        public static string NotificationType_AperioStateRadioDisturbanceCleared {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRadioDisturbanceCleared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Radio disturbance detected.
        /// </summary>
        public static string NotificationType_AperioStateRadioDisturbanceDetected {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRadioDisturbanceDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Re-started.
        /// </summary>
        public static string NotificationType_AperioStateRestared {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateRestared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watchdog reset.
        /// </summary>
        public static string NotificationType_AperioStateWatchDogReset {
            get {
                return ResourceManager.GetString("NotificationType_AperioStateWatchDogReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device version number changed.
        /// </summary>
        public static string NotificationType_AperioVersionNumber {
            get {
                return ResourceManager.GetString("NotificationType_AperioVersionNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string NotificationType_EventDebugDoorHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorHTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string NotificationType_EventDebugDoorOTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorOTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to door: Changed.
        /// </summary>
        public static string NotificationType_EventDebugDoorTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started.
        /// </summary>
        public static string NotificationType_EventDebugDoorTZStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugDoorTZStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string NotificationType_EventDebugElevatorFloorHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorHTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string NotificationType_EventDebugElevatorFloorOTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorOTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor: Changed.
        /// </summary>
        public static string NotificationType_EventDebugElevatorFloorTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor: Started.
        /// </summary>
        public static string NotificationType_EventDebugElevatorFloorTZStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugElevatorFloorTZStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flash Memory Buffer Set Free.
        /// </summary>
        public static string NotificationType_EventDebugFlashBufferSetFreeByTimeOut {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugFlashBufferSetFreeByTimeOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU cover.
        /// </summary>
        public static string NotificationType_EventDebugPanelCover {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelCover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU communication end.
        /// </summary>
        public static string NotificationType_EventDebugPanelEnd {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input: Modified.
        /// </summary>
        public static string NotificationType_EventDebugPanelInputHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelInputHTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input: Changed.
        /// </summary>
        public static string NotificationType_EventDebugPanelInputTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelInputTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output: Modified.
        /// </summary>
        public static string NotificationType_EventDebugPanelRelayHTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayHTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output: Changed.
        /// </summary>
        public static string NotificationType_EventDebugPanelRelayTZModeChanged {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayTZModeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output by action.
        /// </summary>
        public static string NotificationType_EventDebugPanelRelayTZModeChangedByAction {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelRelayTZModeChangedByAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processed command.
        /// </summary>
        public static string NotificationType_EventDebugPanelServerCommandProcessed {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelServerCommandProcessed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PCU communication start.
        /// </summary>
        public static string NotificationType_EventDebugPanelStart {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugPanelStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode: Correct.
        /// </summary>
        public static string NotificationType_EventDebugReaderCorrectPassword {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderCorrectPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad numbers received from PIN reader.
        /// </summary>
        public static string NotificationType_EventDebugReaderKeypadNumber {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderKeypadNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown card format.
        /// </summary>
        public static string NotificationType_EventDebugReaderUnknownCardFormat {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderUnknownCardFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode: Wrong.
        /// </summary>
        public static string NotificationType_EventDebugReaderWrongPassword {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugReaderWrongPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expecting pin.
        /// </summary>
        public static string NotificationType_EventDebugUserExpectingPin {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserExpectingPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday group index.
        /// </summary>
        public static string NotificationType_EventDebugUserHolidayGroupIndex {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserHolidayGroupIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card holiday time zone mode.
        /// </summary>
        public static string NotificationType_EventDebugUserHolidayTimeZoneMode {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserHolidayTimeZoneMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User is master.
        /// </summary>
        public static string NotificationType_EventDebugUserIsMaster {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserIsMaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cardholder last date of working day allow period.
        /// </summary>
        public static string NotificationType_EventDebugUserLastWorkingDateViolation {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserLastWorkingDateViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cardholder start date working day allow period.
        /// </summary>
        public static string NotificationType_EventDebugUserStartWorkingDateViolation {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserStartWorkingDateViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card time zone index.
        /// </summary>
        public static string NotificationType_EventDebugUserTimeZoneIndex {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserTimeZoneIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card time zone mode.
        /// </summary>
        public static string NotificationType_EventDebugUserTimeZoneMode {
            get {
                return ResourceManager.GetString("NotificationType_EventDebugUserTimeZoneMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door auto open to enter button.
        /// </summary>
        public static string NotificationType_EventDoorAutoOpenToEnterButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorAutoOpenToEnterButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door auto exit button.
        /// </summary>
        public static string NotificationType_EventDoorAutoOpenToExitButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorAutoOpenToExitButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door closed.
        /// </summary>
        public static string NotificationType_EventDoorClosed {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door contact.
        /// </summary>
        public static string NotificationType_EventDoorDoorContact {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorDoorContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door request to exit button.
        /// </summary>
        public static string NotificationType_EventDoorExitButton {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorExitButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbidden to unlock.
        /// </summary>
        public static string NotificationType_EventDoorForbidUnlockedInput {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorForbidUnlockedInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door forced open.
        /// </summary>
        public static string NotificationType_EventDoorForcedOpen {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorForcedOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door handicap open relay off.
        /// </summary>
        public static string NotificationType_EventDoorHandicapOpenRelayOff {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorHandicapOpenRelayOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door handicap open relay on.
        /// </summary>
        public static string NotificationType_EventDoorHandicapOpenRelayOn {
            get {
                return ResourceManager.GetString("NotificationType_EventDoorHandicapOpenRelayOn", resourceCulture);
            }
        }
    }
}
