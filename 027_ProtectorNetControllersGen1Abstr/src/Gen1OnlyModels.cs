/*
 * Declares the contracts the panel layer is written against and the numeric codes that panels
 * exchange. A live connection is an IPanelSession, which IPanelStateManager tracks per tenant and
 * looks up by MAC address or panel id. Commands leave through a session's Send or ChainedSend, and
 * ICommandGroup collects several ICommand values under int keys. Incoming events are IPanelEvent
 * records that carry an EventDeviceType beside a raw uint EventType. IPanelModelManager resolves
 * model capabilities by string id or FirmwareDeviceType, and the enums pin their wire values
 * explicitly, several with Description, LabeledOnPanelAs or MappedToColor attributes for display.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;
using System.Net.Sockets;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Smallest shared identity for panel-shaped types; it exposes the model as a read-only string,
    /// which IPanelSession declares again with a setter.
    /// </summary>
    public interface IAmAPanel
    {
        string PanelModel { get; }
    }

    /// <summary>
    /// Generic marker over a panel type T; its only member returns the panel as plain IAmAPanel.
    /// </summary>
    public interface IPanelQualitification<T> where T : IAmAPanel
    {
        IAmAPanel Panel { get; }
    }

    /// <summary>
    /// Query is an IQueryable, so LINQ operators composed on it build an expression tree for its
    /// provider to translate, unlike the IEnumerable sibling below.
    /// </summary>
    public interface IQueryablePanelQualitification<T> where T : IAmAPanel
    {
        IQueryable<T> Query { get; }
    }

    /// <summary>
    /// Same shape as the queryable variant, but operators applied to Query run as LINQ to Objects
    /// over whatever sequence the implementer returns.
    /// </summary>
    public interface IEnumerablePanelQualitification<T> where T : IAmAPanel
    {
        IEnumerable<T> Query { get; }
    }

    public interface IRawCardDataSubscription
    {
        /// <summary>
        /// Registration takes a tenant, a connection id and one panel and reader pair; panelId is
        /// an int here, while sessions and events carry PanelId as a uint, so callers convert.
        /// </summary>
        Task Subscribe(Guid tenantId, string connectionId, int panelId, int readerId);
        /// <summary>
        /// Takes only the connection id, with no tenant, panel or reader to narrow which
        /// subscriptions it applies to.
        /// </summary>
        Task Unsubscribe(string connnectionId);
        /// <summary>
        /// Both callbacks take the triggering IPanelEvent plus its panel and reader ids, and report
        /// a bool through the returned Task.
        /// </summary>
        Task<bool> OnUnknownCardFormat(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId);
        Task<bool> OnAccessDenied(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId);
    }

    public interface ITempUserManager
    {
        Task RequestTempUserInfo(IPanelSession session);
        /// <summary>
        /// Synchronous, unlike its neighbours: it takes the user count and the empty user space
        /// count for one session and returns nothing to await.
        /// </summary>
        void UpdateTempUserInfo(IPanelSession session, int numOfUsers, int numOfEmptyUserSpace);
        Task ClearTemporaryUsers(IPanelSession session);
        /// <summary>
        /// Add and delete are addressed by tenant and user id rather than by session, and each
        /// returns TempUserResult values keyed by int; leaving out startTime or endTime passes null
        /// for that bound.
        /// </summary>
        Task<Dictionary<int, TempUserResult>> AddTempUser(Guid tenantId, int userId, DateTime? startTime = null, DateTime? endTime = null);
        Task<Dictionary<int, TempUserResult>> DeleteTempUser(Guid tenantId, int userId);
    }


    /// <summary>
    /// Describes one panel model; every member has a setter, so an instance can be filled in after
    /// construction and then handed to RegisterModel.
    /// </summary>
    public interface IPanelModel
    {
        string Identifier { get; set; }

        string Description { get; set; }

        /// <summary>
        /// The firmware device type is the second key that IPanelModelManager accepts for lookups,
        /// besides the string id.
        /// </summary>
        FirmwareDeviceType FirmwareDeviceType { get; set; }

        bool HasIntegratedMotion { get; set; }

        bool HasIntegratedWifi { get; set; }

        string Name { get; set; }

        /// <summary>
        /// The NumOf counts are plain ints with no range set by the contract, so zero and negative
        /// values can be represented.
        /// </summary>
        int NumOfDoorsSupported { get; set; }

        int NumOfElevatorsSupported { get; set; }

        int NumOfExpandersSupported { get; set; }

        int NumOfInputsSupported { get; set; }

        int NumOfReadersSupported { get; set; }

        int NumOfRelaysSupported { get; set; }

        /// <summary>
        /// The classification is held twice, as the PanelClassification enum and as the raw byte
        /// PanelTypeVal; the contract itself does not tie the two together.
        /// </summary>
        PanelClassification PanelType { get; set; }

        byte PanelTypeVal { get; set; }
    }

    public interface IPanelModelManager
    {
        /// <summary>
        /// Lookups come in awaitable and Sync pairs, either by string id or by FirmwareDeviceType;
        /// every result is nullable, so callers check for null before using it.
        /// </summary>
        Task<IPanelModel?> FindPanelModel(string panelModelId);

        Task<IPanelModel?> FindPanelModel(FirmwareDeviceType firmwareDeviceType);

        IPanelModel? FindPanelModelSync(string panelModelId);

        IPanelModel? FindPanelModelSync(FirmwareDeviceType firmwareDeviceType);

        Task<IEnumerable<IPanelModel>> GetModels();

        /// <summary>
        /// RegisterModel takes its key separately from the model, whereas RegisterModels takes only
        /// models through params and may be called with none, which passes an empty array.
        /// </summary>
        void RegisterModel(string id, IPanelModel model);

        void RegisterModels(params IPanelModel[] models);
    }


    /// <summary>
    /// A live panel connection that holds identity, tenant placement, key and socket state, and is
    /// both disposable and cloneable.
    /// </summary>
    public interface IPanelSession : IAmAPanel, IDisposable, ICloneable
    {
        /// <summary>
        /// Nullable, so a session can exist before any firmware version is set.
        /// </summary>
        FirmwareVersion? Version { get; set; }

        /// <summary>
        /// Interface members are public by default, so the explicit modifier gives the same access
        /// as the other members.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Active and Invalid are read-only here; the interface offers MarkAsActive, MarkAsInactive
        /// and MarkSessionAsInvalid as its members for changing them.
        /// </summary>
        bool Active { get; }

        bool Invalid { get; }

        string GlobalIdentifier { get; }

        /// <summary>
        /// A SocketAsyncEventArgs instance cannot back two pending socket operations at once, so
        /// receive and send each have their own instance.
        /// </summary>
        SocketAsyncEventArgs ReceiveArgs { get; set; }

        SocketAsyncEventArgs SendArgs { get; set; }

        /// <summary>
        /// SessionId is a ushort, the same type that GetNextSessionId returns and MarkAsActive
        /// accepts.
        /// </summary>
        ushort SessionId { get; }

        uint PanelId { get; set; }

        string MacAddress { get; set; }

        /// <summary>
        /// The new modifier hides IAmAPanel.PanelModel and adds a setter; one public property on
        /// the implementing class satisfies both declarations, while code that holds only an
        /// IAmAPanel reference can read the value but not assign it.
        /// </summary>
        new string PanelModel { get; set; }

        FirmwareDeviceType FirmwareDeviceType { get; set; }

        bool FirmwareCurrent { get; }

        bool UsesDoorGlobalIndexes { get; }

        int CustomerId { get; set; }

        int SiteId { get; set; }

        int PartitionId { get; set; }

        /// <summary>
        /// IsEncypted, EncryptionKey and NewKey carry the session's key state; EncryptionKey is a
        /// non-nullable byte array, while NewKey is an optional string.
        /// </summary>
        bool IsEncypted { get; set; }

        byte[] EncryptionKey { get; set; }

        string? NewKey { get; set; }

        bool IsNewFormat { get; set; }

        string? IpAddress { get; set; }

        /// <summary>
        /// A three-state bool?, so consumers handle null as well as true and false; it sits beside
        /// the CanSendAPBPositions flag and the SupportsAPB method.
        /// </summary>
        bool? DoorsSupportAPB { get; set; }

        bool CanSendAPBPositions { get; set; }

        int KeepAliveCount { get; set; }

        bool ShouldSyncTime { get; }

        PanelRunMode RunningMode { get; set; }

        TimeZoneInfo TimeZoneInfo { get; set; }

        void UpdateLastContact();

        void MarkAsActive(ushort sessionId);

        void MarkAsInactive();

        Task Send(ICommand command);

        /// <summary>
        /// ChainedSend takes any number of commands through params, in the order the caller lists
        /// them; a call with no arguments passes an empty array.
        /// </summary>
        Task ChainedSend(params ICommand[] commands);

        void MarkSessionAsInvalid();

        bool SupportsAPB();
    }

    /// <summary>
    /// Tracks connected sessions across tenants and raises Disconnected with
    /// PanelDisconnectedEventArgs.
    /// </summary>
    public interface IPanelStateManager
    {
        event EventHandler<PanelDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// AllConnected spans every tenant, Connected narrows the result to one tenant, and
        /// ConnectedSync is the non-awaiting form of Connected.
        /// </summary>
        Task<IEnumerable<IPanelSession>> AllConnected();

        Task<IEnumerable<IPanelSession>> Connected(Guid tenantId);

        IEnumerable<IPanelSession> ConnectedSync(Guid tenantId);

        Task<bool> AddConnection(IPanelSession panel);

        /// <summary>
        /// Adding and removing each report a bool, and removal also takes a
        /// PanelDisconnectionReason.
        /// </summary>
        Task<bool> RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason);

        Task<ushort> GetNextSessionId();

        /// <summary>
        /// FindPanel is generic over the session type and returns T?, so a caller can ask for a
        /// concrete session class; the two overloads key on a MAC address string or on a uint panel
        /// id, each within a tenant.
        /// </summary>
        Task<T?> FindPanel<T>(Guid tenantId, string macAddress) where T : IPanelSession;

        Task<T?> FindPanel<T>(Guid tenantId, uint panelId) where T : IPanelSession;

        /// <summary>
        /// Takes only a MAC address, with no tenant to scope it, unlike FindPanel.
        /// </summary>
        Task<bool> IsLoggedIn(string macAddress);

        /// <summary>
        /// Returns a concrete List, whereas the Connected overloads return IEnumerable.
        /// </summary>
        Task<List<IPanelSession>> FindAllPanelsByTenant(Guid tenantId);
    }

    /// <summary>
    /// A disposable batch of CT commands for one panel id, with per-command events that mirror
    /// ICommand plus a Completed event for the whole group.
    /// </summary>
    public interface ICommandGroup<CT> : IDisposable where CT : ICommand
    {
        string GroupIdentifier { get; }

        uint PanelId { get; }

        /// <summary>
        /// SortedList keeps Commands in ascending key order whatever order entries arrive in, so
        /// keys added as 2, 0, 1 enumerate as 0, 1, 2; its Add throws ArgumentException on a
        /// duplicate key.
        /// </summary>
        SortedList<int, CT> Commands { get; }

        /// <summary>
        /// RequireSuccessToContinue, ExecutionStarted and ExecutionCompleted are read-only here;
        /// the group offers MarkExecutionStarted and MarkExecutionCompleted as its members for
        /// changing the two execution states.
        /// </summary>
        bool RequireSuccessToContinue { get; }

        bool ExecutionStarted { get; }

        bool ExecutionCompleted { get; }

        event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;

        event EventHandler<CommandCompleteEventArgs> CommandComplete;

        event EventHandler<CommandFailedEventArgs2> CommandFailed;

        event EventHandler<CommmandGroupCompletedEventArgs> Completed;

        /// <summary>
        /// AddCommand takes only the command, so the key it gets in Commands is chosen by the
        /// implementation.
        /// </summary>
        void AddCommand(CT command);

        void MarkExecutionStarted();


        void MarkExecutionCompleted();
    }

    /// <summary>
    /// One outgoing panel command, carrying a byte CommandIdentifier, a string CommandId and a
    /// settable uint PanelId.
    /// </summary>
    public interface ICommand
    {
        byte CommandIdentifier { get; }

        uint PanelId { get; set; }

        bool IsAcknowledgement { get; }

        bool RequiresReponse { get; }

        string CommandId { get; }

        /// <summary>
        /// The events are declared nullable because an event with no subscribers holds null.
        /// </summary>
        event EventHandler<CommandSuccessfulEventArgs>? CommandSuccessful;

        event EventHandler<CommandCompleteEventArgs>? CommandComplete;

        event EventHandler<CommandFailedEventArgs2>? CommandFailed;

        /// <summary>
        /// The reason is nullable, so a command can be marked failed without a message.
        /// </summary>
        void MarkCommandAsFailed(string?reason);

        void MarkCommandAsSuccess();
    }


    /// <summary>
    /// One event reported by a panel: the device it concerns, its type code, two parameters, a
    /// timestamp and the session it came through.
    /// </summary>
    public interface IPanelEvent
    {
        uint DeviceId { get; }

        /// <summary>
        /// DeviceType is the int-backed EventDeviceType, while EventType is a uint; comparing it
        /// with the byte-backed per-device enums below, such as EventDoor, needs a cast.
        /// </summary>
        EventDeviceType DeviceType { get; }

        /// <summary>
        /// DParam is 32 bits wide and WParam is 16 bits; this contract does not fix what they mean.
        /// </summary>
        uint DParam { get; }

        DateTimeOffset EventDate { get; }

        uint EventType { get; }

        /// <summary>
        /// PanelId is the only settable member, so it can be filled in after the event is built.
        /// </summary>
        uint PanelId { get; set; }

        ushort WParam { get; }

        IPanelSession Session { get; }
    }

    /// <summary>
    /// Byte-backed, with values 0 to 3 in declaration order.
    /// </summary>
    public enum FirstCardInHoldOff : byte
    {
        None,
        Time30M,
        Time1H,
        Time2H
    }

    /// <summary>
    /// Implicit values 0 to 3 with Endless at 0, so a default-initialised field reads as Endless.
    /// </summary>
    public enum HeldOpenDuration
    {
        Endless,
        FiveSeconds,
        OneMinute,
        TenMinutes
    }

    /// <summary>
    /// Each mode carries a Description label and a MappedToColor attribute with three colour
    /// strings; Lockdown uses the same colours as InputTimeZoneMode.NotAllowed and
    /// OutputTimeZoneMode.Off.
    /// </summary>
    public enum FloorTimeZoneMode
    {
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Lockdown")]
        Lockdown = 0,
        [MappedToColor("#43a1b9", "#68B5C8", "#FFF")]
        [Description("Card or Pin")]
        CardOrPin = 1,
        [MappedToColor("#0e7b00", "#14A200", "#FFF")]
        [Description("Unlock")]
        Unlock = 2,
    }

    /// <summary>
    /// Member names and shown labels differ here: NotAllowed displays as Not Monitored and Allowed
    /// displays as Monitored.
    /// </summary>
    public enum InputTimeZoneMode
    {
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Not Monitored")]
        NotAllowed = 0,
        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("Monitored")]
        Allowed = 1,
    }

    /// <summary>
    /// Only Off and On carry a Description; Short, NotConnected and NotDefined have none, and
    /// NotDefined sits at 255, apart from the run 0 to 3.
    /// </summary>
    public enum InputStatus : byte
    {
        [Description("Off")]
        Off = 0,
        [Description("On")]
        On = 1,
        Short = 2,
        NotConnected = 3,
        NotDefined = 255,
    }

    /// <summary>
    /// Relay actions run from 0x00 to 0x0a with Description labels, and the emergency alarm codes
    /// have none. Each sound code is its silent counterpart plus 7, so Silent_Unlock_All_Doors 0xb2
    /// pairs with Sound_Unlock_All_Doors 0xb9; Disengage at 0xb0 has no sound counterpart.
    /// Do_Nothing is 0 and Do_Nothing2 is 255.
    /// </summary>
    public enum InputActionCode : byte
    {
        [Description("No Action")]
        Do_Nothing = 0x00,
        [Description("Activate Selected Output")]
        Relay_Turn_On = 0x01,
        [Description("Deactivate Selected Output")]
        Relay_Turn_Off = 0x02,
        [Description("Toggle Selected Output")]
        Relay_Toggle = 0x03,
        [Description("Pulse Selected Output (High)")]
        Relay_Pulse_High = 0x04,
        [Description("Pulse Selected Output (Low)")]
        Relay_Pulse_Low = 0x05,
        [Description("Pulse Selected Output (Opposite)")]
        Relay_Pulse_Opposite = 0x06,
        [Description("Activate Multiple Outputs")]
        Relay_Turn_On_Multi = 0x07,
        [Description("Deactivate Multiple Outputs")]
        Relay_Turn_Off_Multi = 0x08,
        [Description("Toggle Multiple Outputs")]
        Relay_Toggle_Multi = 0x09,
        [Description("Cancel Running Actions")]
        Relay_Stop_Running_Actions = 0x0a,
        Emergency_Alarm_Disengage = 0xb0,
        Emergency_Alarm_Silent = 0xb1,
        Emergency_Alarm_Silent_Unlock_All_Doors = 0xb2,
        Emergency_Alarm_Silent_Unlock_Unprotected_Doors = 0xb3,
        Emergency_Alarm_Silent_Unlock_All_Floors = 0xb4,
        Emergency_Alarm_Sound = 0xb8,
        Emergency_Alarm_Sound_Unlock_All_Doors = 0xb9,
        Emergency_Alarm_Sound_Unlock_Unprotected_Doors = 0xba,
        Emergency_Alarm_Sound_Unlock_All_Floors = 0xbb,
        Do_Nothing2 = 255,
    }

    /// <summary>
    /// Byte values 0 to 2, each with a Description label.
    /// </summary>
    public enum InputOverrideType : byte
    {
        [Description("Not Allowed")]
        NotAllowed = 0,
        [Description("Allowed")]
        Allowed = 1,
        [Description("Resume")]
        Resume = 2,
    }

    /// <summary>
    /// Byte-backed even though many members use (int) casts, because each one is a constant between
    /// 0x00 and 0xff and converts to byte at compile time.
    /// </summary>
    public enum InputActionCodeOld: byte
    {
        Do_Nothing              = 0x00,
        Relay_on_Aux_Out        = 0x01,
        Relay_off_Aux_Out       = 0x02,
        Relay_toggle_Aux_Out    = 0x03,
        Relay_pulse_Aux_Out     = 0x04,
        Relay_pulse2_Aux_Out    = 0x05,
        /// <summary>
        /// The with_Sound relay codes are the plain codes plus 9, so 0x01 becomes 0x0a and 0x05
        /// becomes 0x0e.
        /// </summary>
        Relay_on_Aux_Out_with_Sound = 0x0a,
        Relay_off_Aux_Out_with_Sound = 0x0b,
        Relay_toggle_Aux_Out_with_Sound = 0x0c,
        Relay_pulse_Aux_Out_with_Sound = 0x0d,
        Relay_pulse2_Aux_Out_with_Sound = 0x0e,
        Input_Disable    =      (int) 0x14,
        Input_Enable     =      (int) 0x15,
        Reader_Disable   =      (int) 0x18,
        Reader_Enable    =      (int) 0x19,
        PIR_Motion_Sensor_Disable =     (int) 0x1e,
        PIR_Motion_Sensor_Enable =      (int) 0x1f,
        /// <summary>
        /// The alarm interface codes follow the same pattern with an offset of 4, so 0x28 becomes
        /// 0x2C.
        /// </summary>
        Alarm_Interface_Turn_On                =            0x28,
        Alarm_Interface_Turn_Off               =            0x29,
        Alarm_Interface_Toggle                 =            0x2a,
        Alarm_Interface_Turn_On_with_Sound     =           0x2C,
        Alarm_Interface_Turn_Off_with_Sound    =           0x2D,
        Alarm_Interface_Toggle_with_Sound      =           0x2E,
        Buzzer_play_sound                      =           0x32,
        Buzzer_play_sound_2_Times              =           0x33,
        Buzzer_play_sound_3_Times              =           0x34,
        Buzzer_play_sound_Endless              =           0x35,
        Buzzer_stop_sound                      =           0x36,
        /// <summary>
        /// The door override codes run from 0x3C to 0x44. Their AutoResume forms sit 9 higher, so
        /// Lockdown 0x3D becomes 0x46, and the Toggle forms start at 0x50. Cancel has no AutoResume
        /// form, so 0x45 is unused.
        /// </summary>
        Door_Override_Cancel                   =           (int) 0x3C,
        Door_Override_Lockdown                 =           (int) 0x3D,
        Door_Override_Card                     =           (int) 0x3E,
        Door_Override_Pin                      =           (int) 0x3F,
        Door_Override_CardOrPin                =           (int) 0x40,
        Door_Override_CardAndPin               =           (int) 0x41,
        Door_Override_Unlock                   =           (int) 0x42,
        Door_Override_UnlockWithFirstCardIn     =          (int) 0x43,
        Door_Override_DualCard                 =           (int) 0x44,
        Door_Override_AutoResume_Lockdown      =           (int) 0x46,
        Door_Override_AutoResume_Card          =           (int) 0x47,
        Door_Override_AutoResume_Pin           =           (int) 0x48,
        Door_Override_AutoResume_CardOrPin     =           (int) 0x49,
        Door_Override_AutoResume_CardAndPin    =           (int) 0x4A,
        Door_Override_AutoResume_Unlock        =           (int) 0x4B,
        Door_Override_AutoResume_UnlockWithFirstCardIn= (int) 0x4C,
        Door_Override_AutoResume_DualCard       =          (int) 0x4D,
        Door_Override_Toggle_Lockdown          =           (int) 0x50,
        Door_Override_Toggle_Card              =           (int) 0x51,
        Door_Override_Toggle_Pin               =           (int) 0x52,
        Door_Override_Toggle_CardOrPin         =           (int) 0x53,
        Door_Override_Toggle_CardAndPin        =           (int) 0x54,
        Door_Override_Toggle_Unlock            =           (int) 0x55,
        Door_Override_Toggle_UnlockWithFirstCardIn=        (int) 0x56,
        Door_Override_Toggle_DualCard          =           (int) 0x57,
        Door_Override_Toggle_AutoResume_Card   =           (int) 0x5A,
        Door_Override_Toggle_AutoResume_Unlock =           (int) 0x5B,
        Software_Input_On        =      (int) 0x88,
        Software_Input_Off       =      (int) 0x89,
        Software_Input_Pulse_On  =      (int) 0x8b,
        Software_Input_Pulse_Off  =     (int) 0x8c,
        Override_All_Doors_Card_with_Security_Level =   (int) 0x8e,
        /// <summary>
        /// The emergency unlock codes here, 0xC8 to 0xCC, do not overlap the 0xb0 to 0xbb emergency
        /// block of InputActionCode.
        /// </summary>
        Emergency_Unlock_Mode_Disengage_Doors                   =    (int) 0xC8,
        Emergency_Unlock_Mode_Silent_Unlock_Doors               =    (int) 0xC9,
        Emergency_Unlock_Mode_Silent_Unlock_Unprotected_Doors   =   (int) 0xCA,
        Emergency_Unlock_Mode_Sound_Unlock_Doors                =    (int) 0xCB,
        Emergency_Unlock_Mode_Sound_Unlock_Unprotected_Doors    =   (int) 0xCC,
        FennoLin               =             (int) 0xf5,
        Do_Nothing2             =              0xff
    }

    /// <summary>
    /// Casting between this enum and OverrideTypes below matches by number, not by name:
    /// OverrideTypes.Time is 0, while TimedOverride here is 3.
    /// </summary>
    public enum OverrideType
    {
        NoOverride = 0,
        OverriddenUntilResume = 1,
        OverriddenUntilNextSchedule = 2,
        TimedOverride = 3
    }

    public enum OverrideTypes
    {
        Time,
        Schedule,
        Resume
    }

    /// <summary>
    /// Int-backed, but every value fits in a byte. Each condition is a base plus an index:
    /// If_On_Input_n is 0x01 + n, If_Off_Input_n is 0x09 + n, If_On_Output_n is 0x11 + n and
    /// If_Off_Output_n is 0x19 + n, so If_Off_Output_3 is 0x1c. Both 0x00 and 0xff are named
    /// No_Condition.
    /// </summary>
    public enum POEActionCondition : int
    {
        No_Condition                = 0x00,
        If_On_Input_0               = 0x01,
        If_On_Input_1               = 0x02,
        If_On_Input_2               = 0x03,
        If_On_Input_3               = 0x04,
        If_On_Input_4               = 0x05,
        If_On_Input_5               = 0x06,
        If_On_Input_6               = 0x07,
        If_On_Input_7               = 0x08,
        If_Off_Input_0              = 0x09,
        If_Off_Input_1              = 0x0a,
        If_Off_Input_2              = 0x0b,
        If_Off_Input_3              = 0x0c,
        If_Off_Input_4              = 0x0d,
        If_Off_Input_5              = 0x0e,
        If_Off_Input_6              = 0x0f,
        If_Off_Input_7              = 0x10,
        If_On_Output_0              = 0x11,
        If_On_Output_1              = 0x12,
        If_On_Output_2              = 0x13,
        If_On_Output_3              = 0x14,
        If_On_Output_4              = 0x15,
        If_On_Output_5              = 0x16,
        If_On_Output_6              = 0x17,
        If_On_Output_7              = 0x18,
        If_Off_Output_0             = 0x19,
        If_Off_Output_1             = 0x1a,
        If_Off_Output_2             = 0x1b,
        If_Off_Output_3             = 0x1c,
        If_Off_Output_4             = 0x1d,
        If_Off_Output_5             = 0x1e,
        If_Off_Output_6             = 0x1f,
        If_Off_Output_7             = 0x20,
        No_Condition2               = 0xff
    }

    /// <summary>
    /// Implicit values 0 to 6 in declaration order; inserting a member would shift every number
    /// after it.
    /// </summary>
    public enum ForcedOpenStoppedBy
    {
        DoorClosed,
        ValidCard,
        ChangedToUnlockMode,
        ServerCommand,
        ActionCommand,
        DoorContactDisabled,
        ForcedOpenOrBuzzerDisabled
    }

    /// <summary>
    /// Int-backed, with explicit restarts. Debug devices take 0 to 7 and card readers 10 to 17, so
    /// CardReader3 is 13. EventDeviceDebugDebug at 20 places Panel at 21 and Relay at 26. Floor
    /// starts a block at 70, special codes use 100, 101 and 110 to 117, and BAD_DATA is 255. The
    /// values 8, 9, 18 and 19 have no name.
    /// </summary>
    public enum EventDeviceType : int
    {
        EventDeviceDebugPanel,

        EventDeviceDebugDoor,

        EventDeviceDebugReader,

        EventDeviceDebugUser,

        EventDeviceDebugFlash,

        EventDeviceDebugAperio,

        EventDeviceDebugElevator,

        EventDeviceDebugIO,

        EventDeviceDebugCardReader0 = 10,

        EventDeviceDebugCardReader1,

        EventDeviceDebugCardReader2,

        EventDeviceDebugCardReader3,

        EventDeviceDebugCardReader4,

        EventDeviceDebugCardReader5,

        EventDeviceDebugCardReader6,

        EventDeviceDebugCardReader7,

        EventDeviceDebugDebug = 20,

        EventDevicePanel,

        EventDeviceDoor,

        EventDeviceReader,

        EventDeviceAperio,

        EventDeviceInput,

        EventDeviceRelay,

        EventDeviceFloor = 70,

        EventDeviceDoorReaderOutside,

        EventDeviceDoorReaderInside,

        EventDeviceElevatorReader,

        EventDeviceStandAloneReader,

        EventDeviceInternalCounter,

        EventDeviceSpecial_FloorUnlockedWithCard = 100,

        EventDeviceSpecial_FloorNotAllowedWithCard,

        EventDeviceSpecial_DoorApbNewUserLocation = 110,

        EventDeviceSpecial_DoorApbNewUserLocation1,

        EventDeviceSpecial_DoorApbNewUserLocation2,

        EventDeviceSpecial_DoorApbNewUserLocation3,

        EventDeviceSpecial_DoorApbNewUserLocation4,

        EventDeviceSpecial_DoorApbNewUserLocation5,

        EventDeviceSpecial_DoorApbNewUserLocation6,

        EventDeviceSpecial_DoorApbNewUserLocation7,

        BAD_DATA = 255
    }

    /// <summary>
    /// Byte codes with gaps: 0 to 14, actions 20 to 24, 60 and 61, Unknown at 65, and reports at
    /// 150 and 151; 60 and 61 are the same numbers as EventDoor's ExitButton and DoorContact.
    /// </summary>
    public enum EventPanel : byte
    {
        EventPanelStart,

        EventPanelSystemPowerStatus,

        EventPanelBatteryStatus,

        EventPanelFirmwareUpdateMode,

        EventPanelCover,

        EventPanelEmergencyAlarmInputChanged,

        EventPanelAuxInputChanged,

        EventPanelEmergencyAlarmStatusChanged,

        EventPanelExternalAlarmStatusInputChanged,

        EventPanelRelayStatusChanged,

        EventPanelSlaveDeviceOnlineStatusChanged,

        EventPanelSlaveDeviceCover,

        EventPanelSlaveDevicePacketError,

        EventPanelDatabaseVersionMismatch,

        EventPanelReboot,

        EventPanelActionStarted = 20,

        EventPanelActionFinished,

        EventPanelOnceADayAction,

        EventPanelCoverOpenAction,

        EventPanelCoverClosedAction,

        EventPanelDoorExitButton = 60,

        EventPanelDoorDoorContact,

        EventPanelUnknown = 65,

        EventPanelReport = 150,

        EventPanelUserDefinedReportAction
    }

    /// <summary>
    /// Blocks start at 0, 20, 60, 71, 80 and 90, and implicit members count on from each start, so
    /// EventDoorMotion is 63, EventDoorTzModeOverrideEnabled2 is 68 and EventDoorModeSourceChanged
    /// is 94.
    /// </summary>
    public enum EventDoor : byte
    {
        EventDoorOpen,

        EventDoorForcedOpen,

        EventDoorHeldOpen,

        EventDoorClosed,

        EventDoorForcedOpenEnded,

        EventDoorLocked = 20,

        EventDoorUnlocked,

        EventDoorHandicapOpenRelayOn,

        EventDoorHandicapOpenRelayOff,

        EventDoorUnlockedOrOpenRelayChanged,

        EventDoorExitButton = 60,

        EventDoorDoorContact,

        EventDoorAutoDoorOpenToExitButton,

        EventDoorMotion,

        EventDoorAutoDoorOpenToEnterButton,

        EventDoorTzModeOverrideEnabled,

        EventDoorTzModeOverrideDisabled,

        EventDoorTzModeOverrideEnabledWithAutoResume,

        EventDoorTzModeOverrideEnabled2,

        EventDoorForbidToUnlockInput = 71,

        EventDoorSecurityLevelChanged = 80,

        EventDoorSecurityLevelMultiChanged,

        EventDoorSecurityLevelReverted,

        EventDoorSecurityLevelMultiReverted,

        EventDoorTZStarted = 90,

        EventDoorTZModeChanged,

        EventDoorHTZModeChanged,

        EventDoorOTZModeChanged,

        EventDoorModeSourceChanged
    }

    /// <summary>
    /// The implicit run ends with EventReaderTempUser at 24; 25 to 28 have no name, ExtraInfo is
    /// 29, and UnknownCardFormat follows LockedCardFormat as 31.
    /// </summary>
    public enum EventReader : byte
    {
        EventReaderCardInvalid,

        EventReaderCardValid,

        EventReaderWrongTimeZone,

        EventReaderNoPrivilege,

        EventReaderPinIncorrect,

        EventReaderKeypadBlockedTemporally,

        EventReaderCardStartWorkingDateInvalid,

        EventReaderCardLastWorkingDateInvalid,

        EventReaderCardMaster,

        EventReaderCardExpectPin,

        EventReaderCardPinValid,

        EventReaderCardFirstFirstCardInPrivilege,

        EventReaderCardTripleSwipe,

        EventReaderTripleSwipeAction,

        EventReaderCardWrongSecurityLevel,

        EventReaderUserActionTriggered,

        EventReaderUserActionInfo,

        EventReaderUserActionDenied,

        EventReaderApbViolatedNotAllowed,

        EventReaderApbViolatedButAllowed,

        EventReaderDoorBannedFromUnlocking,

        EventReaderCardMasterFirstFirstCardInPrivilege,

        EventReaderReaderActionInfo,

        EventReaderStatusReport,

        EventReaderTempUser,

        EventReaderExtraInfo = 29,

        EventReaderLockedCardFormat = 30,

        EventReaderUnknownCardFormat
    }

    /// <summary>
    /// Int-backed, with values 0 to 5; its name matches the EventReader member whose value is 2.
    /// </summary>
    public enum EventReaderWrongTimeZone : int
    {
        DoorChangedFromCardAndPIN,

        UserTZNotAllowed,

        DoorIsInPINMode,

        DoorIsInCardMode,

        DoorIsInDualCardMode,

        DoorIsInCardAndPinMode
    }

    /// <summary>
    /// Int-backed, with values 0 to 8 ending at ReaderDisabled; its name matches the EventReader
    /// member whose value is 3.
    /// </summary>
    public enum EventReaderNoPrivilege : int
    {
        ReaderIsKeypadOnly,

        UserDoorFlagDisabled,

        UserElevatorFlagDisabled,

        DoorIsInExternalAlarm,

        DoorIsInLockdownMode,

        DoorIsInDualCardNotSupervisor,

        DualCardDuplicate,

        TripleSwipeUnavailable,

        ReaderDisabled
    }

    public enum EventInput : byte
    {
        EventInputChanged
    }

    /// <summary>
    /// Floor button and unlock events take 0 to 5, overrides 20 to 22, the security level 60, and
    /// elevator floor time zone events 80 to 83.
    /// </summary>
    public enum EventFloor : byte
    {
        EventFloorFloorButton,

        EventFloorFloorUnlockedWithoutCard,

        EventFloorFloorNotAllowedWithoutCard,

        EventFloorFloorUnlockedWithCard,

        EventFloorFloorNotAllowedWithCard,

        EventFloorFloorsUnlockedWithCard,

        EventFloorTzModeOverrideEnabled = 20,

        EventFloorTzModeOverrideDisabled,

        EventFloorTzModeOverrideEnabledWithAutoResume,

        EventFloorElevatorSecurityLevelChanged = 60,

        EventElevatorFloorTZStart = 80,

        EventElevatorFloorTZModeChanged,

        EventElevatorFloorHTZModeChanged,

        EventElevatorFloorOTZModeChanged
    }

    public enum EventInternalCounter : byte
    {
        EventInternalCounterValueSet,

        EventInternalCounterIncreased,

        EventInternalCounterDecreased,

        EventInternalCounterActionTriggered
    }

    /// <summary>
    /// Values 0 to 14 match the first fifteen EventReader members, so a byte in that range casts
    /// between the two enums unchanged; codes from 15 up exist only in EventReader.
    /// </summary>
    public enum EventReaderOld : byte
    {
        EventReaderCardInvalid,

        EventReaderCardValid,

        EventReaderWrongTimeZone,

        EventReaderNoPrivilege,

        EventReaderPinIncorrect,

        EventReaderKeypadBlockedTemperately,

        EventReaderCardStartWorkingDateInvalid,

        EventReaderCardLastWorkingDateInvalid,

        EventReaderCardMaster,

        EventReaderCardExpectPin,

        EventReaderCardPinValid,

        EventReaderCardFirstFirstCardInPrivilege,

        EventReaderCardTripleSwipe,

        EventReaderTripleSwipeAction,

        EventReaderCardWrongSecurityLevel
    }

    /// <summary>
    /// Sub-types with gaps: 0 to 6, then 10, 20, 30 to 32, and 40 to 41, so
    /// DoNotReadTableDataWhenBootup is 41.
    /// </summary>
    public enum GeneralCommandType : byte
    {
        Reserved,

        OnBoardBuzzer,

        ExternalBuzzer,

        ReaderOutputAction,

        ReaderControl,

        ReaderControlPulses,

        CardInput,

        SetSoftwareInput = 10,

        RunActionCode = 20,

        SoftwareExternalAlarmTurnOn = 30,

        SoftwareExternalAlarmTurnOff,

        SendMeExternalAlarmDoorByte,

        SendRawCardData = 40,

        DoNotReadTableDataWhenBootup
    }

    /// <summary>
    /// Only the first four usages carry LabeledOnPanelAs besides Description, and Disable is
    /// labelled N/A there. Door usages run from 1 to 5, Aux_In is 16, Elevator_Button 17 and
    /// External_Alarm_Status 33, followed by Monitored_Door_Contact 253, Not_defined 254 and
    /// Not_exist 255.
    /// </summary>
    public enum IOInputUsage : int
    {
        [Description("Disabled")]
        [LabeledOnPanelAs("N/A")]
        Disable = 0,

        [Description("Request To Exit")]
        [LabeledOnPanelAs("Request To Exit")]
        Door_Request_to_Exit = 1,

        [Description("Door Contact")]
        [LabeledOnPanelAs("Door Contact")]
        Door_Contact,

        [Description("Door Opener To Exit")]
        [LabeledOnPanelAs("Door Opener")]
        Door_Auto_Open_to_Exit,

        [Description("Door Opener Require Card")]
        Door_Auto_Open_to_Enter,

        [Description("Motion Sensor")]
        Door_Motion_Sensor,

        [Description("Aux Input")]
        Aux_In = 16,

        [Description("Elevator Button")]
        Elevator_Button,

        [Description("External Alarm Status")]
        External_Alarm_Status = 33,

        [Description("Monitored Door Contact")]
        Monitored_Door_Contact = 253,

        [Description("Is Not Defined")]
        Not_defined,

        [Description("Does Not Exist")]
        Not_exist
    }

    /// <summary>
    /// Door outputs take 1 to 4, buzzers 8 and 9, Aux_Out 16, Elevator_Floor 18, the alarm
    /// interface 32, sync 64 and 65, and any-door states 128 to 134 and 160 to 162. Members from
    /// Sync_With_Input through Any_Door_In_Lockdown_Mode have no Description.
    /// </summary>
    public enum IORelayUsage : int
    {
        [Description("Disabled")]
        Disable = 0,

        [Description("Door Strike")]
        Door_Strike = 1,

        [Description("Secondary Door Strike")]
        Door_Strike_Secondary,

        [Description("Door Opener")]
        Door_Opener,

        [Description("Door Unlocked or Open")]
        Door_Unlocked_Or_Open,

        [Description("External Buzzer")]
        Door_External_Buzzer = 8,

        [Description("Global Buzzer")]
        Door_Global_Buzzer,

        [Description("Aux Output")]
        Aux_Out = 16,

        [Description("Elevator Floor")]
        Elevator_Floor = 18,

        [Description("Alarm Interface")]
        Alarm_Controller_Interface = 32,

        Sync_With_Input = 64,

        Sync_With_Relay,

        Any_Door_Open = 128,

        Any_Door_Held_Open,

        Any_Door_Forced_Open,

        Any_Door_Held_Open_Or_Forced_Open,

        Any_Door_Unlocked_Or_Open,

        Any_Door_In_External_Alarm_Mode,

        Any_Door_In_Emergency_Unlock_Mode,

        Any_Door_In_Unlock_Mode = 160,

        Any_Door_In_Card_Mode,

        Any_Door_In_Lockdown_Mode,

        [Description("Is Not Defined")]
        Not_defined = 254,

        [Description("Does Not Exist")]
        Not_exist = 255
    }

    /// <summary>
    /// Each table id is a distinct power of two that fits a ushort, from 32 (bit 5) to 32768 (bit
    /// 15), so values joined with OR stay separable. Because the enum has no Flags attribute,
    /// ToString on a combination prints the number rather than member names.
    /// </summary>
    public enum IOPanelTables : ushort

    {
        DeviceConfigTable = 32,
        DeviceHolidayGroupTable = 128,
        PanelConfigTable = 1024,
        InputTZTable = 4096,
        InputHTZTable = 8192,
        OutputTZTable = 16384,
        OutputHTZTable = 32768
    }


    /// <summary>
    /// Implicit values 0 to 2 with Description labels; Automatic is 0 and so is the default.
    /// </summary>
    public enum LcdBackLightMode
    {
        [Description("Automatic")]
        Automatic,

        [Description("Always On")]
        AlwaysOn,

        [Description("Always Off")]
        AlwaysOff
    }

    /// <summary>
    /// Disabled is 0, so an uninitialised field reads as Disabled.
    /// </summary>
    public enum HTTPServerRunMode
    {
        [Description("Disabled")]
        Disabled,

        [Description("Always On")]
        AlwaysOn
    }

    /// <summary>
    /// Byte values 0 to 5 in declaration order; Null is 0 and so is the default.
    /// </summary>
    public enum OverrideCode : byte
    {
        Null,

        Relay,

        Lcd,

        RelayLed,

        RelayLcd,

        LedLcd
    }

    /// <summary>
    /// Uses the same attributes and colours as InputTimeZoneMode: Off matches NotAllowed and On
    /// matches Allowed.
    /// </summary>
    public enum OutputTimeZoneMode : int
    {
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Off")]
        Off = 0,

        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("On")]
        On = 1
    }

    /// <summary>
    /// AbortAndResend is 0, so it is the value of an uninitialised NackReasonCode.
    /// </summary>
    public enum NackReasonCode : byte
    {
        AbortAndResend,
        FailurePlaceHolder
    }
}
