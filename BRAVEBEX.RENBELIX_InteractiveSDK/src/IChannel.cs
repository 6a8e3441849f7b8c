using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    //
    // Source of events capable of sending notifications
    // and data packets.
    //
    /// <summary>
    /// Object that implements patented SCP protocol
    /// </summary>
    public interface IChannel : IComponent, IDataStore
    {
        /// <summary>
        /// Event is raised when a simple event is sent from the protocol object to client
        /// </summary>
        event ChannelEventNotificationEventHandler
            EventNotificationEvent;
        /// <summary>
        /// Event is raised when an error event is sent from the protocol object to client
        /// </summary>
        event ChannelErrorNotificationEventHandler
            ErrorNotificationEvent;
        /// <summary>
        /// Event is raised when a state event is sent from the protocol object to client
        /// </summary>
        event ChannelStateNotificationEventHandler
            StateNotificationEvent;
        /// <summary>
        /// Event is raised when a protected data packet is received by the protocol object
        /// </summary>
        event ChannelRawDataByteArrayEventHandler
            PacketReceivedEvent;
        /// <summary>
        /// Event is raised when an outgoing transport packet is processed and ready to send
        /// </summary>
        event ChannelRawDataByteArrayEventHandler
            SendDataPacketEvent;
        /// <summary>
        /// Event is raised when an incoming transport packet is recognized but not processed
        /// </summary>
        event ChannelRawDataByteArrayEventHandler
            InspectPayloadEvent;
        /// <summary>
        /// Event is raised when an interactive data packet is received or ready to send
        /// </summary>
        event ChannelProprietaryDataEventHandler
            DataProcessingEvent;

        // Protocol type
        //
        /// <summary>
        /// Protocol type of the object
        /// </summary>
        ProtocolType Protocol
        {
            // Read-only. A channel gets its protocol from the ProtocolType given to
            // IInteractive.CreateChannel.
            get;
        }

        // Product identifier
        //
        // If set, the property shall provide string identifier
        // of a supported product peer-to-peer protocol challenged by
        // the former to investigate with which the peer device identifies
        // itself.
        //
        /// <summary>
        /// Gets or sets a unique string identifier for this protocol object.
        /// </summary>
        string PeerIdentifier
        {
            get;
            // Identifies the peer product the channel expects. A value the protocol does not
            // recognize relates to ChannelError.Unknown_Peer_Identifier (20) and
            // Invalid_Peer_Identifier (21).
            set;
        }

        // Channel information
        //
        // If set, the property shall contain information with which this
        // channel can be instantiated.
        //
        /// <summary>
        /// Gets or sets a string representing the information required by protocol object to open communication
        /// </summary>
        string ConnectionInfo
        {
            get;
            // Holds what the channel needs to be opened, so set it before calling OpenChannel.
            set;
        }

        // Channel flags
        //
        /// <summary>
        /// Status flags of the protocol object
        /// </summary>
        uint StatusFlags
        {
            // Read-only to clients; the channel maintains these flags itself.
            get;
        }

        // Reference of associated data store
        //
        /// <summary>
        /// Gets or sets object implementing the required interface to be used by protocol as data store
        /// </summary>
        IDataStore DataStore
        {
            get;
            // IChannel is itself an IDataStore, yet this property lets queries go to a separate
            // store. Having none relates to ChannelError.Missing_Data_Store (10).
            set;
        }
        // Receiver idle timeout value (in seconds)
        //
        /// <summary>
        /// Gets or sets receive idle timeout (in seconds) of the protocol object
        /// </summary>
        ushort RxIdleTimeout
        {
            get;
            // Seconds in a ushort, so the largest value is 65535 s, about 18 h 12 min. Exceeding
            // it corresponds to ChannelEvent.ChannelRxIdle (3).
            set;
        }
        // Transmission idle timeout value (in seconds)
        //
        /// <summary>
        /// Gets or sets send idle timeout (in seconds) of the protocol object
        /// </summary>
        ushort TxIdleTimeout
        {
            get;
            // Seconds, capped at 65535 by the ushort type. Exceeding it corresponds to
            // ChannelEvent.ChannelTxIdle (4).
            set;
        }
        // Sender retry delay value (in seconds)
        //
        /// <summary>
        /// Gets or sets send retry delay (in seconds) of the protocol object
        /// </summary>
        ushort TxRetryDelay
        {
            get;
            // Seconds between send retries, at most 65535.
            set;
        }
        // Sender retry count value
        //
        /// <summary>
        /// Gets or sets send retry counter of the protocol object
        /// </summary>
        ushort TxRetryCount
        {
            get;
            // A count, not a time. With TxRetryDelay, it bounds how long sending keeps trying.
            set;
        }
        // Instance tag
        //
        /// <summary>
        /// Gets or sets a generic object associated with this protocol object
        /// </summary>
        /// <remarks>
        /// In many cases, client may require to associate a particular object with the protocol object for given
        /// logic. This can be accomplished using this property
        /// </remarks>
        object Tag
        {
            get;
            // For the client's own use; it associates any object with this channel.
            set;
        }

        // Method to install encryption library
        //
        // Before calling OpenChannel, one may need to call this
        // method to install a block cipher ( IBlockCipher ) if the host
        // product requires encrypted transactions.
        //
        // If called after opening the channel, the cipher shall not be
        // installed until both peer devices closes the channel and open
        // again assuming that both devices are compatible and they have
        // the required encryption decryption library.
        //
        /// <summary>
        /// Set cypher for an open interface.
        /// </summary>
        /// <param name="flgType">cypher type being set on the channel.</param>
        /// <param name="clsCipher">cypher instance being set on the channel.</param>
        /// <remarks>
        /// Client needs to call this method to set the cipher before and after opening the protocol.
        /// If called prior to opening the channel, the cipher will be used for encryption as soon as communication channel
        /// is opened.
        /// If called after opening the channel, the cipher shall be used on the next channel reset cycle.
        /// </remarks>
        void SetBlockCipher(CipherType flgType, IBlockCipher clsCipher);

        // Method to open communication channel session
        //
        // If returns true, given protocol processing object is ready
        // to process data this particular protocol knows about.
        //
        /// <summary>
        /// Opens channel for communication as per channel properties.
        /// </summary>
        /// <param name="strArguments">Arguments for opening the session.</param>
        /// <returns>False, if failed to open session.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool OpenChannel(string strArguments);

        // Method to close communication channel session
        //
        /// <summary>
        /// Closes channel for communication.
        /// </summary>
        void CloseChannel();

        // Method to reset communication channel session
        //
        /// <summary>
        /// Resets channel for communication.
        /// </summary>
        void ResetChannel();

        // State getter routine
        //
        /// <summary>
        /// Utility method used to manage the internal state of the protocol object
        /// </summary>
        void ProcessState();

        // Methods to run receiver & transmitter machine
        //
        /// <summary>
        /// Utility method used to pass raw received buffer to the protocol object for processing 
        /// </summary>
        /// <param name="bufData">Data to be processed (as received from the communication media)</param>
        /// <returns>Number of octets that were parsed by the protocol object successfully</returns>
        uint ReceiveRawData(byte[] bufData);
        /// <summary>
        /// Utility method used to send a datagram supplied by the client to the peer
        /// </summary>
        /// <param name="bufPacket">Mechanism to pass a pre-defined packet to be processed and transmitted by this protocol object.
        /// This is used for packet based transaction</param>
        /// <param name="numTimeout">Transmitter timeout for this transaction</param>
        void SendDataPacket(IProtocolData bufPacket, byte numTimeout);
        /// <summary>
        /// Utility method used to send raw data to protocol object to send to the connected peer
        /// </summary>
        /// <param name="bufData">Data to be processed and transferred</param>
        /// <param name="numTimeout">Transmitter timeout for this transaction</param>
        /// <returns>The buffer ready to be transmitted to the peer device</returns>
        IProtocolData SendRawPayload(byte[] bufData, byte numTimeout);
    }
}
