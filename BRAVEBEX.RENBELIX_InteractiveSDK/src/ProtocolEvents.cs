using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Enumeration for events that can be sent by the protocol to the user
    /// </summary>
    public enum ChannelEvent
    {
        /// <summary>
        /// Unknown protocol event
        /// </summary>
        Unknown                 = 0,

        // INTERNAL-SIGNAL EVENTS

        /// <summary>
        /// Channel is closing
        /// </summary>
        ChannelClosing          = 1,
        /// <summary>
        /// Channel cleanup complete
        /// </summary>
        ChannelDeleted          = 2,
        /// <summary>
        /// Channel excessively idle for incoming datagram
        /// </summary>
        ChannelRxIdle			= 3,
        /// <summary>
        /// Channel excessively idle for outgoing datagram
        /// </summary>
        ChannelTxIdle			= 4,
        /// <summary>
        /// Channel reset complete
        /// </summary>
        DataLinkReset			= 5,

        // PROTOCOL SIGNAL EVENTS

        /// <summary>
        /// Connected device is a unique product
        /// </summary>
        PeerIdentified          = 4096,
        /// <summary>
        /// Connected device supports this protocol
        /// </summary>
        PeerSupported           = 4097,
        /// <summary>
        /// Connected device does not support
        /// this protocol
        /// </summary>
        PeerUnsupported  = 4098,
        /// <summary>
        /// New security update present
        /// </summary>
        EncryptionUpdate        = 4112,

        // ERROR NOTIFICATION SIGNALS

        /// <summary>
        /// General failure
        /// </summary>
        GeneralFailure          = 8192,
        /// <summary>
        /// Data link failed
        /// </summary>
        DataLinkFailure         = 8193,
        /// <summary>
        /// Transport failed
        /// </summary>
        TransportFailure		= 8194,
        /// <summary>
        /// Channel process has thrown up
        /// </summary>
        ChannelFailure			= 8195,
        /// <summary>
        /// Protocol failure
        /// </summary>
        ProtocolFailure		    = 8196,

        // STATE INFO

        /// <summary>
        /// Internal state change requested
        /// </summary>
        InternalState           = 12288,

        // I/O DATAGRAM

        /// <summary>
        /// A valid datagram was received
        /// </summary>
        PacketReceived          = 16384,
        /// <summary>
        /// New datagram to send to peer
        /// </summary>
        SendDataPacket			= 20480,
        /// <summary>
        /// New incoming datagram ready
        /// </summary>
        IncomingData			= 24576,
        /// <summary>
        /// New out-going datagram ready
        /// </summary>
        OutgoingData			= 24577,
        /// <summary>
        /// protocol event data
        /// </summary>
        ValidDataPresent		= 28672,
        /// <summary>
        /// protocol event data ready to send
        /// </summary>
        DataReadyToSend			= 28673,
        /// <summary>
        /// protocol data state updated
        /// </summary>
        DataStateUpdated		= 28674,
        // Names of the newer SDK surface that the bridge calls.
        Identified = PeerIdentified,
        Closed = ChannelClosing,
        Disconnected = ChannelDeleted,
        IsHalfOpen = ChannelRxIdle,
    }
    /// <summary>
    /// Provides delegate type for handling protocol state events
    /// </summary>
    /// <param name="ptrSender">Protocol object that sent the event</param>
    /// <param name="strText">Human readable string for the event notification</param>
    /// <param name="flgNotification">Kind of this event</param>
    /// <param name="flgFlags">Associated flags with this event notification</param>
    public delegate void ChannelStateNotificationEventHandler(IChannel ptrSender,
        string strText, 
        ChannelEvent flgNotification,
        uint flgFlags);
    /// <summary>
    /// Provides delegate type for handling simple protocol events
    /// </summary>
    /// <param name="ptrSender">Protocol object that sent the event</param>
    /// <param name="strText">Human readable string for the event notification</param>
    /// <param name="flgNotification">Kind of this event</param>
    public delegate void ChannelEventNotificationEventHandler(IChannel ptrSender,
        string strText, ChannelEvent flgNotification);
    /// <summary>
    /// Provides delegate type for handling protocol error events
    /// </summary>
    /// <param name="ptrSender">Protocol object that sent the event</param>
    /// <param name="strText">Human readable string for the event notification</param>
    /// <param name="flgNotification">Kind of this event</param>
    /// <param name="flgError">Kind of the error</param>
    public delegate void ChannelErrorNotificationEventHandler(IChannel ptrSender,
        string strText, ChannelEvent flgNotification,
        ChannelError flgError );
    /// <summary>
    /// Provides delegate type for handling datagram protocol events
    /// </summary>
    /// <param name="ptrSender">Protocol object that sent the event</param>
    /// <param name="strText">Human readable string for the event notification</param>
    /// <param name="flgNotification">Kind of this event</param>
    /// <param name="bufData">Data received</param>
    public delegate void ChannelRawDataByteArrayEventHandler(IChannel ptrSender,
        string strText, ChannelEvent flgNotification,
        byte[] bufData);
    /// <summary>
    /// Provides delegate type for handling interactive datagram protocol events
    /// </summary>
    /// <param name="ptrSender">Protocol object that sent the event</param>
    /// <param name="strText">Human readable string for the event notification</param>
    /// <param name="flgNotification">Kind of this event</param>
    /// <param name="clsProtocolData">Data received</param>
    public delegate void ChannelProprietaryDataEventHandler(IChannel ptrSender,
        string strText, ChannelEvent flgNotification,
        IProtocolData clsProtocolData);
}
