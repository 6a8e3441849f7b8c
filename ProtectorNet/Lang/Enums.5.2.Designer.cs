#pragma warning disable 1591

namespace ProtectorNet.Lang {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Enums {
        
        /// <summary>
        ///   Looks up a localized string similar to Electric Device Module.
        /// </summary>
        public static string PanelClassification_IO {
            get {
                return ResourceManager.GetString("PanelClassification_IO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The administrator has requested that the device be disconnected.
        /// </summary>
        public static string PanelDisconnectionReason_AdminRequestedDisconnection {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_AdminRequestedDisconnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client abnormally disconnected while waiting for a response.
        /// </summary>
        public static string PanelDisconnectionReason_ClientAbnormallyDisconnected {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_ClientAbnormallyDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decryption error occurred.
        /// </summary>
        public static string PanelDisconnectionReason_DecryptionError {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_DecryptionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login failed after connection succeeded.
        /// </summary>
        public static string PanelDisconnectionReason_FailedLogin {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FailedLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incorrect credentials submitted.
        /// </summary>
        public static string PanelDisconnectionReason_FailedPreLogin {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FailedPreLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Received firmware larger then supported by Comm Server.
        /// </summary>
        public static string PanelDisconnectionReason_FirmwareNewerThenSupportedByCommServer {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FirmwareNewerThenSupportedByCommServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data received from the device.
        /// </summary>
        public static string PanelDisconnectionReason_InvalidDataReceived {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_InvalidDataReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device has closed the connection.
        /// </summary>
        public static string PanelDisconnectionReason_PanelClosedConnection {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_PanelClosedConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server is shutting down. Disconnecting devices.
        /// </summary>
        public static string PanelDisconnectionReason_ServerShuttingDown {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_ServerShuttingDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device on socket error on accept. Connection lost.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnAccept {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnAccept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Socket error on receive.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnReceive {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnReceive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Socket error on send.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnSend {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TCP Comm Server timed out.
        /// </summary>
        public static string PanelDisconnectionReason_TimedOut {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_TimedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many devices connected.
        /// </summary>
        public static string PanelDisconnectionReason_TooManyClientsConnected {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_TooManyClientsConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Error.
        /// </summary>
        public static string PanelDisconnectionReason_UnknownError {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Debug.
        /// </summary>
        public static string PanelRunMode_Debug {
            get {
                return ResourceManager.GetString("PanelRunMode_Debug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regular.
        /// </summary>
        public static string PanelRunMode_Regular {
            get {
                return ResourceManager.GetString("PanelRunMode_Regular", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Doorbell Mood 0.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound0 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Doorbell Mood 1.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound1 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Doorbell Mood 2.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound2 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Doorbell Mood 3.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound3 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Status Off.
        /// </summary>
        public static string PanelSounds_Sound_Alarm_Status_Off {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Alarm_Status_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Status On.
        /// </summary>
        public static string PanelSounds_Sound_Alarm_Status_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Alarm_Status_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux Input On.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Input_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Input_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux Relay Off.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Relay_Off {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Relay_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aux Relay On.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Relay_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Relay_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cover Open.
        /// </summary>
        public static string PanelSounds_Sound_CoverOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_CoverOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter.
        /// </summary>
        public static string PanelSounds_Sound_Enter {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Enter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Esc.
        /// </summary>
        public static string PanelSounds_Sound_Esc {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Esc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced Open.
        /// </summary>
        public static string PanelSounds_Sound_ForcedOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_ForcedOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fur Elise.
        /// </summary>
        public static string PanelSounds_Sound_Fur_Elise {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Fur_Elise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fur Elise Quick.
        /// </summary>
        public static string PanelSounds_Sound_Fur_Elise_Quick {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Fur_Elise_Quick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Held Open.
        /// </summary>
        public static string PanelSounds_Sound_HeldOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_HeldOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intro.
        /// </summary>
        public static string PanelSounds_Sound_Intro {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Intro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left Down.
        /// </summary>
        public static string PanelSounds_Sound_Left_Down {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Left_Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Long Press.
        /// </summary>
        public static string PanelSounds_Sound_Long_Press {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Long_Press", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre Held Open.
        /// </summary>
        public static string PanelSounds_Sound_PreHeldOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_PreHeldOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: If you are using Right/Up and Left/Down buttons, you must use this tone for the Edit cancelation sound..
        /// </summary>
        public static string PanelSounds_Sound_Right_Up {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Right_Up", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connected.
        /// </summary>
        public static string PanelTriggers_Connected {
            get {
                return ResourceManager.GetString("PanelTriggers_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        public static string PanelTriggers_Disconnected {
            get {
                return ResourceManager.GetString("PanelTriggers_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emergency Alarm.
        /// </summary>
        public static string PanelTriggers_EmergencyAlarm {
            get {
                return ResourceManager.GetString("PanelTriggers_EmergencyAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper Sensor.
        /// </summary>
        public static string PanelTriggers_TamperSensor {
            get {
                return ResourceManager.GetString("PanelTriggers_TamperSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Above Normal.
        /// </summary>
        public static string PanelUpdatePriority_AboveNormal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_AboveNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Below Normal.
        /// </summary>
        public static string PanelUpdatePriority_BelowNormal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_BelowNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normal.
        /// </summary>
        public static string PanelUpdatePriority_Normal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Alarm.
        /// </summary>
        public static string PartitionAlarm_No_Alarm {
            get {
                return ResourceManager.GetString("PartitionAlarm_No_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm(s) in Memory.
        /// </summary>
        public static string PartitionAlarmInMemory_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("PartitionAlarmInMemory_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Alarm in Memory.
        /// </summary>
        public static string PartitionAlarmMemory_No_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("PartitionAlarmMemory_No_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Away Armed.
        /// </summary>
        public static string PartitionArmed_AwayArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_AwayArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Away Armed with no Entry Delay.
        /// </summary>
        public static string PartitionArmed_AwayArmedWithNoEntryDelay {
            get {
                return ResourceManager.GetString("PartitionArmed_AwayArmedWithNoEntryDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disarmed.
        /// </summary>
        public static string PartitionArmed_Disarmed {
            get {
                return ResourceManager.GetString("PartitionArmed_Disarmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Night Mode Armed.
        /// </summary>
        public static string PartitionArmed_NightModeArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_NightModeArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stay Armed.
        /// </summary>
        public static string PartitionArmed_StayArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_StayArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stay Armed with no Entry Delay.
        /// </summary>
        public static string PartitionArmed_StayArmedWithNoEntryDelay {
            get {
                return ResourceManager.GetString("PartitionArmed_StayArmedWithNoEntryDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OFF.
        /// </summary>
        public static string PartitionAudibleBellType_OFF {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON Steady.
        /// </summary>
        public static string PartitionAudibleBellType_ON_Steady {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_ON_Steady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pulse Fast.
        /// </summary>
        public static string PartitionAudibleBellType_Pulse_Fast {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Pulse_Fast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pulse Slow.
        /// </summary>
        public static string PartitionAudibleBellType_Pulse_Slow {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Pulse_Slow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporal Pulse CO.
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_CO {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_CO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporal Pulse CO Timeout.
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_CO_Timeout {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_CO_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporal Pulse Fire.
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_Fire {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_Fire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Blank.
        /// </summary>
        public static string PartitionBlank_Blank {
            get {
                return ResourceManager.GetString("PartitionBlank_Blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Blank.
        /// </summary>
        public static string PartitionBlank_Not_Blank {
            get {
                return ResourceManager.GetString("PartitionBlank_Not_Blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partition is Busy.
        /// </summary>
        public static string PartitionBusy_Partition_Is_Busy {
            get {
                return ResourceManager.GetString("PartitionBusy_Partition_Is_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partition is Not Busy.
        /// </summary>
        public static string PartitionBusy_Partition_Is_Not_Busy {
            get {
                return ResourceManager.GetString("PartitionBusy_Partition_Is_Not_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ACK.
        /// </summary>
        public static string PartitionBuzzer_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Beep Keypad Via DLS.
        /// </summary>
        public static string PartitionBuzzer_Beep_Keypad_Via_DLS {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Beep_Keypad_Via_DLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bus Fault.
        /// </summary>
        public static string PartitionBuzzer_Bus_Fault {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Bus_Fault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chime Pattern 0.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_0 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chime Pattern 1.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_1 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chime Pattern 2.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_2 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chime Pattern 3.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_3 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double ACK.
        /// </summary>
        public static string PartitionBuzzer_Double_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Double_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay Alarm.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay Alarm in Memory.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Alarm_Memory {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Alarm_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay Normal.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Normal {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay Warning.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Warning {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string PartitionBuzzer_Error {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Double.
        /// </summary>
        public static string PartitionBuzzer_Error_Double {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Double", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Long.
        /// </summary>
        public static string PartitionBuzzer_Error_Long {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Short.
        /// </summary>
        public static string PartitionBuzzer_Error_Short {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Normal.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Normal {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Normal with Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Normal_With_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Normal_With_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Stay Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Stay Arm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_Arm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Stay PreAlert.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_PreAlert {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_PreAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Warning.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Warning {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay Warning with Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Warning_With_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Warning_With_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad Ring Back.
        /// </summary>
        public static string PartitionBuzzer_Keypad_Ring_Back {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Keypad_Ring_Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Long ACK.
        /// </summary>
        public static string PartitionBuzzer_Long_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Long_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pendant Test.
        /// </summary>
        public static string PartitionBuzzer_Pendant_Test {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Pendant_Test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scheduled Auto Arming PreAlert.
        /// </summary>
        public static string PartitionBuzzer_Scheduled_Auto_Arming_PreAlert {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Scheduled_Auto_Arming_PreAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single ACK.
        /// </summary>
        public static string PartitionBuzzer_Single_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Single_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Steady Tone.
        /// </summary>
        public static string PartitionBuzzer_Steady_Tone {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Steady_Tone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop Buzzer.
        /// </summary>
        public static string PartitionBuzzer_Stop_Buzzer {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Stop_Buzzer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trouble.
        /// </summary>
        public static string PartitionBuzzer_Trouble {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Trouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Urgent Notification.
        /// </summary>
        public static string PartitionBuzzer_Urgent_Notification {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Urgent_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Urgent Notification With Trouble.
        /// </summary>
        public static string PartitionBuzzer_Urgent_Notification_With_Trouble {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Urgent_Notification_With_Trouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Walk Test.
        /// </summary>
        public static string PartitionBuzzer_Walk_Test {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Walk_Test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Zones Bypassed.
        /// </summary>
        public static string PartitionBypass_No_ZonesBypassed {
            get {
                return ResourceManager.GetString("PartitionBypass_No_ZonesBypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zone(s) are Bypassed.
        /// </summary>
        public static string PartitionBypass_ZonesAreBypassed {
            get {
                return ResourceManager.GetString("PartitionBypass_ZonesAreBypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay Active.
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_Active {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay With Urgency.
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry Delay With Urgency With Alarms In Memory.
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_With_Urgency_With_Alarms_In_Memory {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_With_Urgency_With_Alarms_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Entry Delay Active.
        /// </summary>
        public static string PartitionEntryDelay_No_Entry_Delay_Active {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_No_Entry_Delay_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audible Exit Delay.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audible Exit Delay Restarted.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audible Exit Delay With Urgency.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audible Exit Delay With Urgency Restarted.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_With_Urgency_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_With_Urgency_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Exit Delay Is Active.
        /// </summary>
        public static string PartitionExitDelay_No_Exit_Delay_Is_Active {
            get {
                return ResourceManager.GetString("PartitionExitDelay_No_Exit_Delay_Is_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silent Exit Delay.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silent Exit Delay Restarted.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silent Exit Delay With Urgency.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silent Exit Delay With Urgency Restarted.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_With_Urgency_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_With_Urgency_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Exit In Progress.
        /// </summary>
        public static string PartitionQuickExit_QuickExitInProgress {
            get {
                return ResourceManager.GetString("PartitionQuickExit_QuickExitInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Exit Stopped.
        /// </summary>
        public static string PartitionQuickExit_QuickExitStopped {
            get {
                return ResourceManager.GetString("PartitionQuickExit_QuickExitStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Ready.
        /// </summary>
        public static string PartitionReady_Not_Ready {
            get {
                return ResourceManager.GetString("PartitionReady_Not_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready.
        /// </summary>
        public static string PartitionReady_Ready {
            get {
                return ResourceManager.GetString("PartitionReady_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Troubles Present.
        /// </summary>
        public static string PartitionTrouble_No_TroublesPresent {
            get {
                return ResourceManager.GetString("PartitionTrouble_No_TroublesPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trouble(s) Present.
        /// </summary>
        public static string PartitionTrouble_TroublesPresent {
            get {
                return ResourceManager.GetString("PartitionTrouble_TroublesPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Acknowledge Alert.
        /// </summary>
        public static string Permissions_Acknowledge_Alert {
            get {
                return ResourceManager.GetString("Permissions_Acknowledge_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Acknowledge Supervisor Alert.
        /// </summary>
        public static string Permissions_Acknowledge_Supervisor_Alert {
            get {
                return ResourceManager.GetString("Permissions_Acknowledge_Supervisor_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disengage Emergency Alarm.
        /// </summary>
        public static string Permissions_Disengage_Emergency_Alarm {
            get {
                return ResourceManager.GetString("Permissions_Disengage_Emergency_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute High Security Action Plans.
        /// </summary>
        public static string Permissions_Execute_High_Security_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Execute_High_Security_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute Normal Security Action Plans.
        /// </summary>
        public static string Permissions_Execute_Normal_Security_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Execute_Normal_Security_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Access Privilege Groups.
        /// </summary>
        public static string Permissions_Manage_Access_Privilege_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Access_Privilege_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Area Protection.
        /// </summary>
        public static string Permissions_Manage_APB {
            get {
                return ResourceManager.GetString("Permissions_Manage_APB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Cameras And Integration.
        /// </summary>
        public static string Permissions_Manage_Cameras_And_Integration {
            get {
                return ResourceManager.GetString("Permissions_Manage_Cameras_And_Integration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Public Holiday Groups.
        /// </summary>
        public static string Permissions_Manage_Device_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Device_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Door Holiday Groups.
        /// </summary>
        public static string Permissions_Manage_Door_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Door Holiday Time Zones.
        /// </summary>
        public static string Permissions_Manage_Door_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Door Time Zones.
        /// </summary>
        public static string Permissions_Manage_Door_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Doors.
        /// </summary>
        public static string Permissions_Manage_Doors {
            get {
                return ResourceManager.GetString("Permissions_Manage_Doors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Elevators.
        /// </summary>
        public static string Permissions_Manage_Elevators {
            get {
                return ResourceManager.GetString("Permissions_Manage_Elevators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Floor Holiday Groups.
        /// </summary>
        public static string Permissions_Manage_Floor_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Floor Holiday Time Zones.
        /// </summary>
        public static string Permissions_Manage_Floor_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Floor Time Zones.
        /// </summary>
        public static string Permissions_Manage_Floor_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Holidays.
        /// </summary>
        public static string Permissions_Manage_Holidays {
            get {
                return ResourceManager.GetString("Permissions_Manage_Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Input Holiday Time Zones.
        /// </summary>
        public static string Permissions_Manage_Input_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Input_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Input Time Zones.
        /// </summary>
        public static string Permissions_Manage_Input_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Input_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Maps.
        /// </summary>
        public static string Permissions_Manage_Maps {
            get {
                return ResourceManager.GetString("Permissions_Manage_Maps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Notification Rules.
        /// </summary>
        public static string Permissions_Manage_Notification_Rules {
            get {
                return ResourceManager.GetString("Permissions_Manage_Notification_Rules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage One Time Run Time Zones.
        /// </summary>
        public static string Permissions_Manage_OneTimeRun_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_OneTimeRun_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Output Holiday Time Zones.
        /// </summary>
        public static string Permissions_Manage_Output_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Output_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Output Time Zones.
        /// </summary>
        public static string Permissions_Manage_Output_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Output_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Devices.
        /// </summary>
        public static string Permissions_Manage_Panels {
            get {
                return ResourceManager.GetString("Permissions_Manage_Panels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Sites.
        /// </summary>
        public static string Permissions_Manage_Sites {
            get {
                return ResourceManager.GetString("Permissions_Manage_Sites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage User Holiday Groups.
        /// </summary>
        public static string Permissions_Manage_User_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage User Holiday Time Zones.
        /// </summary>
        public static string Permissions_Manage_User_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage User Time Zones.
        /// </summary>
        public static string Permissions_Manage_User_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Users.
        /// </summary>
        public static string Permissions_Manage_Users {
            get {
                return ResourceManager.GetString("Permissions_Manage_Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Override Door.
        /// </summary>
        public static string Permissions_Override_Door {
            get {
                return ResourceManager.GetString("Permissions_Override_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Override Floor.
        /// </summary>
        public static string Permissions_Override_Floor {
            get {
                return ResourceManager.GetString("Permissions_Override_Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Override Output.
        /// </summary>
        public static string Permissions_Override_Output {
            get {
                return ResourceManager.GetString("Permissions_Override_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pulse Door.
        /// </summary>
        public static string Permissions_Pulse_Door {
            get {
                return ResourceManager.GetString("Permissions_Pulse_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Action Plan Reports.
        /// </summary>
        public static string Permissions_Reporting_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Reporting_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Alert History Reports.
        /// </summary>
        public static string Permissions_Reporting_AlertHistory {
            get {
                return ResourceManager.GetString("Permissions_Reporting_AlertHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Area Protection Reports.
        /// </summary>
        public static string Permissions_Reporting_APB {
            get {
                return ResourceManager.GetString("Permissions_Reporting_APB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Configuration Reports.
        /// </summary>
        public static string Permissions_Reporting_Configuration {
            get {
                return ResourceManager.GetString("Permissions_Reporting_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Door Activity Reports.
        /// </summary>
        public static string Permissions_Reporting_DoorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_DoorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Elevator Activity Reports.
        /// </summary>
        public static string Permissions_Reporting_ElevatorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_ElevatorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Floor Activity Reports.
        /// </summary>
        public static string Permissions_Reporting_FloorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_FloorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Input/Output Reports.
        /// </summary>
        public static string Permissions_Reporting_IO {
            get {
                return ResourceManager.GetString("Permissions_Reporting_IO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run Monitoring Module Reports.
        /// </summary>
        public static string Permissions_Reporting_MonitoringModule {
            get {
                return ResourceManager.GetString("Permissions_Reporting_MonitoringModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run User Activity Reports.
        /// </summary>
        public static string Permissions_Reporting_UserActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run User List Reports.
        /// </summary>
        public static string Permissions_Reporting_UserList {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run User Time Tracking Reports.
        /// </summary>
        public static string Permissions_Reporting_UserTimeTracking {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserTimeTracking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Devices.
        /// </summary>
        public static string Permissions_Update_Panel {
            get {
                return ResourceManager.GetString("Permissions_Update_Panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Cameras.
        /// </summary>
        public static string Permissions_View_Cameras {
            get {
                return ResourceManager.GetString("Permissions_View_Cameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Maps.
        /// </summary>
        public static string Permissions_View_Maps {
            get {
                return ResourceManager.GetString("Permissions_View_Maps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Status.
        /// </summary>
        public static string Permissions_View_Status {
            get {
                return ResourceManager.GetString("Permissions_View_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Code Programming.
        /// </summary>
        public static string ProgrammingMode_AccessCodeProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_AccessCodeProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bypass Programming.
        /// </summary>
        public static string ProgrammingMode_BypassProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_BypassProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Or Module Enrollment.
        /// </summary>
        public static string ProgrammingMode_Device_Or_ModuleEnrollment {
            get {
                return ResourceManager.GetString("ProgrammingMode_Device_Or_ModuleEnrollment", resourceCulture);
            }
        }
    }
}
