namespace ProtectorNet.Lang {
    using System;
    
    
    /// <summary>
    ///   Um recurso de tipo fortemente tipado para localizar cadeias de caracteres, etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    public partial class Enums {

        /// <summary>
        ///   Fornecer Falhou o Login no panel.
        /// </summary>
        public static string PanelDisconnectionReason_FailedLogin {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FailedLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Falhou O Pre Login no panel.
        /// </summary>
        public static string PanelDisconnectionReason_FailedPreLogin {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FailedPreLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer FFirmware é mais recente do que o Comm. O servidor suporta no panel.
        /// </summary>
        public static string PanelDisconnectionReason_FirmwareNewerThenSupportedByCommServer {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_FirmwareNewerThenSupportedByCommServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Invalid Data Recebed from panel.
        /// </summary>
        public static string PanelDisconnectionReason_InvalidDataReceived {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_InvalidDataReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Panel Closed Connection.
        /// </summary>
        public static string PanelDisconnectionReason_PanelClosedConnection {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_PanelClosedConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Comm. Server está fechando..
        /// </summary>
        public static string PanelDisconnectionReason_ServerShuttingDown {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_ServerShuttingDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Socket Error no Accept.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnAccept {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnAccept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Socket Error no Receive.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnReceive {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnReceive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Socket Error on Send.
        /// </summary>
        public static string PanelDisconnectionReason_SocketErrorOnSend {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_SocketErrorOnSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Timed Out.
        /// </summary>
        public static string PanelDisconnectionReason_TimedOut {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_TimedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Too Many Clients Connected..
        /// </summary>
        public static string PanelDisconnectionReason_TooManyClientsConnected {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_TooManyClientsConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Unknown Error.
        /// </summary>
        public static string PanelDisconnectionReason_UnknownError {
            get {
                return ResourceManager.GetString("PanelDisconnectionReason_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Debug.
        /// </summary>
        public static string PanelRunMode_Debug {
            get {
                return ResourceManager.GetString("PanelRunMode_Debug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Regular no panel.
        /// </summary>
        public static string PanelRunMode_Regular {
            get {
                return ResourceManager.GetString("PanelRunMode_Regular", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Westminster.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound0 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Ding-Dong (Descending).
        /// </summary>
        public static string PanelSounds_Doorbell_Sound1 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Ding-Dong (Ascending).
        /// </summary>
        public static string PanelSounds_Doorbell_Sound2 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Ding-Ding.
        /// </summary>
        public static string PanelSounds_Doorbell_Sound3 {
            get {
                return ResourceManager.GetString("PanelSounds_Doorbell_Sound3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Alarm Status Off.
        /// </summary>
        public static string PanelSounds_Sound_Alarm_Status_Off {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Alarm_Status_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Alarm Status On.
        /// </summary>
        public static string PanelSounds_Sound_Alarm_Status_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Alarm_Status_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Aux Input On.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Input_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Input_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Aux Relay Off.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Relay_Off {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Relay_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Aux Relay On.
        /// </summary>
        public static string PanelSounds_Sound_Aux_Relay_On {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Aux_Relay_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Cover Open.
        /// </summary>
        public static string PanelSounds_Sound_CoverOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_CoverOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Enter..
        /// </summary>
        public static string PanelSounds_Sound_Enter {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Enter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Esc.
        /// </summary>
        public static string PanelSounds_Sound_Esc {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Esc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Forced Open no panel.
        /// </summary>
        public static string PanelSounds_Sound_ForcedOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_ForcedOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Fur Elise.
        /// </summary>
        public static string PanelSounds_Sound_Fur_Elise {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Fur_Elise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Fur Elise (Quick).
        /// </summary>
        public static string PanelSounds_Sound_Fur_Elise_Quick {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Fur_Elise_Quick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Held Open.
        /// </summary>
        public static string PanelSounds_Sound_HeldOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_HeldOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Intro.
        /// </summary>
        public static string PanelSounds_Sound_Intro {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Intro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Left - Down.
        /// </summary>
        public static string PanelSounds_Sound_Left_Down {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Left_Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Pressão Prolongada.
        /// </summary>
        public static string PanelSounds_Sound_Long_Press {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Long_Press", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Pre Held Open.
        /// </summary>
        public static string PanelSounds_Sound_PreHeldOpen {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_PreHeldOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Right - Up.
        /// </summary>
        public static string PanelSounds_Sound_Right_Up {
            get {
                return ResourceManager.GetString("PanelSounds_Sound_Right_Up", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Connected no panel.
        /// </summary>
        public static string PanelTriggers_Connected {
            get {
                return ResourceManager.GetString("PanelTriggers_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Disconnected no panel.
        /// </summary>
        public static string PanelTriggers_Disconnected {
            get {
                return ResourceManager.GetString("PanelTriggers_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Emergency Alarm no panel.
        /// </summary>
        public static string PanelTriggers_EmergencyAlarm {
            get {
                return ResourceManager.GetString("PanelTriggers_EmergencyAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Tamper sensor..
        /// </summary>
        public static string PanelTriggers_TamperSensor {
            get {
                return ResourceManager.GetString("PanelTriggers_TamperSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Maior que normal.
        /// </summary>
        public static string PanelUpdatePriority_AboveNormal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_AboveNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Abaixo do Normal.
        /// </summary>
        public static string PanelUpdatePriority_BelowNormal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_BelowNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Normal.
        /// </summary>
        public static string PanelUpdatePriority_Normal {
            get {
                return ResourceManager.GetString("PanelUpdatePriority_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Sem alarme.
        /// </summary>
        public static string PartitionAlarm_No_Alarm {
            get {
                return ResourceManager.GetString("PartitionAlarm_No_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Alarme na memória..
        /// </summary>
        public static string PartitionAlarmInMemory_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("PartitionAlarmInMemory_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer No Alarm In Memory.
        /// </summary>
        public static string PartitionAlarmMemory_No_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("PartitionAlarmMemory_No_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Away Armed.
        /// </summary>
        public static string PartitionArmed_AwayArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_AwayArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Away Armed With No Entry Delay.
        /// </summary>
        public static string PartitionArmed_AwayArmedWithNoEntryDelay {
            get {
                return ResourceManager.GetString("PartitionArmed_AwayArmedWithNoEntryDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Desarmado.
        /// </summary>
        public static string PartitionArmed_Disarmed {
            get {
                return ResourceManager.GetString("PartitionArmed_Disarmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Night Mode Armed.
        /// </summary>
        public static string PartitionArmed_NightModeArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_NightModeArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Stay Armed.
        /// </summary>
        public static string PartitionArmed_StayArmed {
            get {
                return ResourceManager.GetString("PartitionArmed_StayArmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Stay Armed With No Entry Delay.
        /// </summary>
        public static string PartitionArmed_StayArmedWithNoEntryDelay {
            get {
                return ResourceManager.GetString("PartitionArmed_StayArmedWithNoEntryDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Off.
        /// </summary>
        public static string PartitionAudibleBellType_OFF {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer ON - Steady.
        /// </summary>
        public static string PartitionAudibleBellType_ON_Steady {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_ON_Steady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Pulse - Fast.
        /// </summary>
        public static string PartitionAudibleBellType_Pulse_Fast {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Pulse_Fast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Pulse - Slow.
        /// </summary>
        public static string PartitionAudibleBellType_Pulse_Slow {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Pulse_Slow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Temporal - CO.
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_CO {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_CO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Temporal - CO (Timeout).
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_CO_Timeout {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_CO_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Temporal - Fogo.
        /// </summary>
        public static string PartitionAudibleBellType_Temporal_Fire {
            get {
                return ResourceManager.GetString("PartitionAudibleBellType_Temporal_Fire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Blank no panel.
        /// </summary>
        public static string PartitionBlank_Blank {
            get {
                return ResourceManager.GetString("PartitionBlank_Blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Não Em Branco (Mostrar teclado).
        /// </summary>
        public static string PartitionBlank_Not_Blank {
            get {
                return ResourceManager.GetString("PartitionBlank_Not_Blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer A partição está ocupada.
        /// </summary>
        public static string PartitionBusy_Partition_Is_Busy {
            get {
                return ResourceManager.GetString("PartitionBusy_Partition_Is_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Partition não está ocupada.
        /// </summary>
        public static string PartitionBusy_Partition_Is_Not_Busy {
            get {
                return ResourceManager.GetString("PartitionBusy_Partition_Is_Not_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer ACK.
        /// </summary>
        public static string PartitionBuzzer_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Keypad Beep (DLS).
        /// </summary>
        public static string PartitionBuzzer_Beep_Keypad_Via_DLS {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Beep_Keypad_Via_DLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Bus - Falha.
        /// </summary>
        public static string PartitionBuzzer_Bus_Fault {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Bus_Fault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Padrão Chime - 0.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_0 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Padrão Chime - 1.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_1 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Padrão Chime - 2.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_2 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Padrão de zumbido - 3.
        /// </summary>
        public static string PartitionBuzzer_Chime_Pattern_3 {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Chime_Pattern_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Double ACK.
        /// </summary>
        public static string PartitionBuzzer_Double_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Double_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Entry Delay Alarm.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Alarme de atraso de entrada na memória.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Alarm_Memory {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Alarm_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Entry Delay Normal.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Normal {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Entry Delay Warning.
        /// </summary>
        public static string PartitionBuzzer_Entry_Delay_Warning {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Entry_Delay_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Erro.
        /// </summary>
        public static string PartitionBuzzer_Error {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Erro Duplo.
        /// </summary>
        public static string PartitionBuzzer_Error_Double {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Double", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Erro Longo.
        /// </summary>
        public static string PartitionBuzzer_Error_Long {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Erro Curto.
        /// </summary>
        public static string PartitionBuzzer_Error_Short {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Error_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Normal.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Normal {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Normal with Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Normal_With_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Normal_With_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Stay Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Stay Arm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_Arm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Stay PreAlert.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Stay_PreAlert {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Stay_PreAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Warning.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Warning {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Exit Delay Warning with Alarm.
        /// </summary>
        public static string PartitionBuzzer_Exit_Delay_Warning_With_Alarm {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Exit_Delay_Warning_With_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Keypad Ring Back.
        /// </summary>
        public static string PartitionBuzzer_Keypad_Ring_Back {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Keypad_Ring_Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer ACK extenso.
        /// </summary>
        public static string PartitionBuzzer_Long_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Long_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Teste de pendente.
        /// </summary>
        public static string PartitionBuzzer_Pendant_Test {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Pendant_Test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Agendamento de Alerta de Agendamento de Agendamento.
        /// </summary>
        public static string PartitionBuzzer_Scheduled_Auto_Arming_PreAlert {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Scheduled_Auto_Arming_PreAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Único ACK.
        /// </summary>
        public static string PartitionBuzzer_Single_ACK {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Single_ACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Steady Tone.
        /// </summary>
        public static string PartitionBuzzer_Steady_Tone {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Steady_Tone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Stop Buzzer.
        /// </summary>
        public static string PartitionBuzzer_Stop_Buzzer {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Stop_Buzzer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Problema.
        /// </summary>
        public static string PartitionBuzzer_Trouble {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Trouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Notificação Urgente.
        /// </summary>
        public static string PartitionBuzzer_Urgent_Notification {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Urgent_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Notificação Urgente With Trouble.
        /// </summary>
        public static string PartitionBuzzer_Urgent_Notification_With_Trouble {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Urgent_Notification_With_Trouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Teste de caminhada.
        /// </summary>
        public static string PartitionBuzzer_Walk_Test {
            get {
                return ResourceManager.GetString("PartitionBuzzer_Walk_Test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Sem Zonas Bypassed.
        /// </summary>
        public static string PartitionBypass_No_ZonesBypassed {
            get {
                return ResourceManager.GetString("PartitionBypass_No_ZonesBypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer As zonas estão passadas.
        /// </summary>
        public static string PartitionBypass_ZonesAreBypassed {
            get {
                return ResourceManager.GetString("PartitionBypass_ZonesAreBypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso da entrada ativo.
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_Active {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de entrada com urgência.
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso na entrada com urgência com alarmes em memória..
        /// </summary>
        public static string PartitionEntryDelay_Entry_Delay_With_Urgency_With_Alarms_In_Memory {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_Entry_Delay_With_Urgency_With_Alarms_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Sem entrada Atraso Ativo.
        /// </summary>
        public static string PartitionEntryDelay_No_Entry_Delay_Active {
            get {
                return ResourceManager.GetString("PartitionEntryDelay_No_Entry_Delay_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso Audível de Saída.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de saída audível restartado.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de saída audível com urgência.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de saída audível com urgência reiniciado.
        /// </summary>
        public static string PartitionExitDelay_Audible_Exit_Delay_With_Urgency_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Audible_Exit_Delay_With_Urgency_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Sem Atraso de Saída Ativo.
        /// </summary>
        public static string PartitionExitDelay_No_Exit_Delay_Is_Active {
            get {
                return ResourceManager.GetString("PartitionExitDelay_No_Exit_Delay_Is_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de Saída Silenciosa.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de Saída Silenciosa Reiniciado.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso no Exit Silencioso com Urgência.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_With_Urgency {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_With_Urgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atraso de Saída Silenciosa com Urgência Reiniciado.
        /// </summary>
        public static string PartitionExitDelay_Silent_Exit_Delay_With_Urgency_Restarted {
            get {
                return ResourceManager.GetString("PartitionExitDelay_Silent_Exit_Delay_With_Urgency_Restarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Saída Rápida em Progresso.
        /// </summary>
        public static string PartitionQuickExit_QuickExitInProgress {
            get {
                return ResourceManager.GetString("PartitionQuickExit_QuickExitInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Saída Rápida Parada.
        /// </summary>
        public static string PartitionQuickExit_QuickExitStopped {
            get {
                return ResourceManager.GetString("PartitionQuickExit_QuickExitStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Não Pronto @ Arme.
        /// </summary>
        public static string PartitionReady_Not_Ready {
            get {
                return ResourceManager.GetString("PartitionReady_Not_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Pronto @ Arme.
        /// </summary>
        public static string PartitionReady_Ready {
            get {
                return ResourceManager.GetString("PartitionReady_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Sem problemas presentes.
        /// </summary>
        public static string PartitionTrouble_No_TroublesPresent {
            get {
                return ResourceManager.GetString("PartitionTrouble_No_TroublesPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Os problemas estão presentes..
        /// </summary>
        public static string PartitionTrouble_TroublesPresent {
            get {
                return ResourceManager.GetString("PartitionTrouble_TroublesPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Reconhecer o alerta.
        /// </summary>
        public static string Permissions_Acknowledge_Alert {
            get {
                return ResourceManager.GetString("Permissions_Acknowledge_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Reconhecer alerta do Supervisor.
        /// </summary>
        public static string Permissions_Acknowledge_Supervisor_Alert {
            get {
                return ResourceManager.GetString("Permissions_Acknowledge_Supervisor_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Desativar Alarme de Emergência.
        /// </summary>
        public static string Permissions_Disengage_Emergency_Alarm {
            get {
                return ResourceManager.GetString("Permissions_Disengage_Emergency_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Executar Ações de Alta Segurança.
        /// </summary>
        public static string Permissions_Execute_High_Security_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Execute_High_Security_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Executar ActionPlans de Segurança Normal.
        /// </summary>
        public static string Permissions_Execute_Normal_Security_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Execute_Normal_Security_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Grupos de Privilégio de Acesso.
        /// </summary>
        public static string Permissions_Manage_Access_Privilege_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Access_Privilege_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar APB.
        /// </summary>
        public static string Permissions_Manage_APB {
            get {
                return ResourceManager.GetString("Permissions_Manage_APB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Câmeras e Integração.
        /// </summary>
        public static string Permissions_Manage_Cameras_And_Integration {
            get {
                return ResourceManager.GetString("Permissions_Manage_Cameras_And_Integration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Grupos de Férias de Dispositivos.
        /// </summary>
        public static string Permissions_Manage_Device_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Device_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar grupos de férias de portas.
        /// </summary>
        public static string Permissions_Manage_Door_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Férias de Portas.
        /// </summary>
        public static string Permissions_Manage_Door_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Porta.
        /// </summary>
        public static string Permissions_Manage_Door_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Door_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar portas.
        /// </summary>
        public static string Permissions_Manage_Doors {
            get {
                return ResourceManager.GetString("Permissions_Manage_Doors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar elevadores.
        /// </summary>
        public static string Permissions_Manage_Elevators {
            get {
                return ResourceManager.GetString("Permissions_Manage_Elevators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Grupos de Férias do Chão.
        /// </summary>
        public static string Permissions_Manage_Floor_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Férias de Piso.
        /// </summary>
        public static string Permissions_Manage_Floor_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Piso.
        /// </summary>
        public static string Permissions_Manage_Floor_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Floor_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Férias.
        /// </summary>
        public static string Permissions_Manage_Holidays {
            get {
                return ResourceManager.GetString("Permissions_Manage_Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Férias de Entrada.
        /// </summary>
        public static string Permissions_Manage_Input_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Input_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar zonas de tempo de entrada.
        /// </summary>
        public static string Permissions_Manage_Input_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Input_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Mapas.
        /// </summary>
        public static string Permissions_Manage_Maps {
            get {
                return ResourceManager.GetString("Permissions_Manage_Maps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar regras de notificação.
        /// </summary>
        public static string Permissions_Manage_Notification_Rules {
            get {
                return ResourceManager.GetString("Permissions_Manage_Notification_Rules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Run de Tempo do Run.
        /// </summary>
        public static string Permissions_Manage_OneTimeRun_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_OneTimeRun_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Férias de Saída.
        /// </summary>
        public static string Permissions_Manage_Output_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Output_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Saída.
        /// </summary>
        public static string Permissions_Manage_Output_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_Output_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar painels.
        /// </summary>
        public static string Permissions_Manage_Panels {
            get {
                return ResourceManager.GetString("Permissions_Manage_Panels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar locais.
        /// </summary>
        public static string Permissions_Manage_Sites {
            get {
                return ResourceManager.GetString("Permissions_Manage_Sites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Grupos de Férias do Usuário.
        /// </summary>
        public static string Permissions_Manage_User_Holiday_Groups {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_Holiday_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar Zonas de Tempo de Férias do Usuário.
        /// </summary>
        public static string Permissions_Manage_User_Holiday_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_Holiday_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar aYMEZONES de usuário.
        /// </summary>
        public static string Permissions_Manage_User_TimeZones {
            get {
                return ResourceManager.GetString("Permissions_Manage_User_TimeZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Gerenciar usuários.
        /// </summary>
        public static string Permissions_Manage_Users {
            get {
                return ResourceManager.GetString("Permissions_Manage_Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Substituir Porta.
        /// </summary>
        public static string Permissions_Override_Door {
            get {
                return ResourceManager.GetString("Permissions_Override_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Substituir chão.
        /// </summary>
        public static string Permissions_Override_Floor {
            get {
                return ResourceManager.GetString("Permissions_Override_Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Substituir saída.
        /// </summary>
        public static string Permissions_Override_Output {
            get {
                return ResourceManager.GetString("Permissions_Override_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Porta de pulso.
        /// </summary>
        public static string Permissions_Pulse_Door {
            get {
                return ResourceManager.GetString("Permissions_Pulse_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Executar Planos de Ação.
        /// </summary>
        public static string Permissions_Reporting_ActionPlans {
            get {
                return ResourceManager.GetString("Permissions_Reporting_ActionPlans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Histórico de Alertas.
        /// </summary>
        public static string Permissions_Reporting_AlertHistory {
            get {
                return ResourceManager.GetString("Permissions_Reporting_AlertHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer APB.
        /// </summary>
        public static string Permissions_Reporting_APB {
            get {
                return ResourceManager.GetString("Permissions_Reporting_APB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Configuração.
        /// </summary>
        public static string Permissions_Reporting_Configuration {
            get {
                return ResourceManager.GetString("Permissions_Reporting_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atividade da Porta.
        /// </summary>
        public static string Permissions_Reporting_DoorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_DoorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atividade do Elevador.
        /// </summary>
        public static string Permissions_Reporting_ElevatorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_ElevatorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atividade no piso.
        /// </summary>
        public static string Permissions_Reporting_FloorActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_FloorActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer E / S.
        /// </summary>
        public static string Permissions_Reporting_IO {
            get {
                return ResourceManager.GetString("Permissions_Reporting_IO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Módulo de Monitoramento.
        /// </summary>
        public static string Permissions_Reporting_MonitoringModule {
            get {
                return ResourceManager.GetString("Permissions_Reporting_MonitoringModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atividade do usuário.
        /// </summary>
        public static string Permissions_Reporting_UserActivity {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Lista de Usuários.
        /// </summary>
        public static string Permissions_Reporting_UserList {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Acompanhamento do tempo do usuário.
        /// </summary>
        public static string Permissions_Reporting_UserTimeTracking {
            get {
                return ResourceManager.GetString("Permissions_Reporting_UserTimeTracking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Atualizar painel via TCP..
        /// </summary>
        public static string Permissions_Update_Panel {
            get {
                return ResourceManager.GetString("Permissions_Update_Panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Visualizar Câmeras.
        /// </summary>
        public static string Permissions_View_Cameras {
            get {
                return ResourceManager.GetString("Permissions_View_Cameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Visualizar mapas.
        /// </summary>
        public static string Permissions_View_Maps {
            get {
                return ResourceManager.GetString("Permissions_View_Maps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Ver o status.
        /// </summary>
        public static string Permissions_View_Status {
            get {
                return ResourceManager.GetString("Permissions_View_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Código de Acesso Programação.
        /// </summary>
        public static string ProgrammingMode_AccessCodeProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_AccessCodeProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Programação Bypass.
        /// </summary>
        public static string ProgrammingMode_BypassProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_BypassProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer dispositivo / inscrição do módulo.
        /// </summary>
        public static string ProgrammingMode_Device_Or_ModuleEnrollment {
            get {
                return ResourceManager.GetString("ProgrammingMode_Device_Or_ModuleEnrollment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Programação do Instalador.
        /// </summary>
        public static string ProgrammingMode_InstallerProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_InstallerProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Programação da Função do Usuário.
        /// </summary>
        public static string ProgrammingMode_UserFunctionProgramming {
            get {
                return ResourceManager.GetString("ProgrammingMode_UserFunctionProgramming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer local de Programação: Local.
        /// </summary>
        public static string ProgrammingSource_Local_Site {
            get {
                return ResourceManager.GetString("ProgrammingSource_Local_Site", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Programação: Remote Connect 24.
        /// </summary>
        public static string ProgrammingSource_Remote_Connect24 {
            get {
                return ResourceManager.GetString("ProgrammingSource_Remote_Connect24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fornecer Programação: Remote DLS.
        /// </summary>
        public static string ProgrammingSource_Remote_DLS {
            get {
                return ResourceManager.GetString("ProgrammingSource_Remote_DLS", resourceCulture);
            }
        }
    }
}
