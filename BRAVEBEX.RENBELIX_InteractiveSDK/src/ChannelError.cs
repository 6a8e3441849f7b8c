using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Channel error enumeration
    /// </summary>
    public enum ChannelError
    {
        /// <summary>
        /// No errors
        /// </summary>
        No_Errors                      = 0,

        /// <summary>
        /// No data request object given to setup data request machine
        /// </summary>
        Missing_Data_Store             = 10,
        /// <summary>
        /// Data request contents could not be built
        /// </summary>
        Cant_Build_Request             = 11,
        /// <summary>
        /// Data query execution failure
        /// </summary>
        Cant_Execute_Query             = 12,
        /// <summary>
        /// Required query data is missing
        /// </summary>
        Missing_Query_Data             = 13,
        /// <summary>
        /// Query data is invalid
        /// </summary>
        Invalid_Query_Data             = 14,

        /// <summary>
        /// Peer identifier string is unknown
        /// </summary>
        Unknown_Peer_Identifier        = 20,
        /// <summary>
        /// Peer identification string is malformed
        /// </summary>
        Invalid_Peer_Identifier        = 21,
        /// <summary>
        /// Could not obtain peer info
        /// </summary>
        Peer_Info_Query_Failure        = 22,

        /// <summary>
        /// Packet received is not valid
        /// </summary>
        Invalid_Packet_Received        = 30,
        /// <summary>
        /// Serialized stream is not of requested packet 
        /// </summary>
        Invalid_Packet_Sequence        = 31,
        /// <summary>
        /// Serialized stream contents are not valid 
        /// </summary>
        Invalid_Packet_Contents        = 33,
        /// <summary>
        /// Serialized stream contents are still unknown
        /// after parsing it.
        /// </summary>
        Unknown_Packet_Contents        = 34,

        /// <summary>
        /// Could not convert the object pointer to
        /// valid data container object
        /// </summary>
        Data_Container_Failure         = 40,
        /// <summary>
        /// Could not get the required property out of
        /// supplied data container
        /// </summary>
        Property_Getter_Failed         = 41,
        /// <summary>
        /// Could not get the required property into
        /// supplied data container
        /// </summary>
        Property_Setter_Failed         = 42,

        /// <summary>
        /// Cipher object is missing, not specified
        /// </summary>
        Unknown_Encryption_Type        = 50,
        /// <summary>
        /// Cipher encryption parameters are probably
        /// missing
        /// </summary>
        Encryption_Failure             = 51,
        /// <summary>
        /// Cipher decryption problem
        /// </summary>
        Decryption_Failure             = 52,
        /// <summary>
        /// Serialization is not possible
        /// </summary>
        Serialization_Failure          = 53,
        /// <summary>
        /// Could not deserialize the required packet
        /// </summary>
        Deserialization_Failure        = 54,

        /// <summary>
        /// Probably muddled up packet bytes
        /// </summary>
        Cant_Parse_Packet_Contents     = 60,
        /// <summary>
        /// Initial packet contents are missing
        /// </summary>
        Cant_Build_Packet_Contents     = 61,
        /// <summary>
        /// Could not serialize data
        /// </summary>
        Cant_Frame_Packet_Contents     = 62,

        /// <summary>
        /// Could not start data request
        /// </summary>
        Cant_Prepare_Data_Request      = 70,
        /// <summary>
        /// Could not process data request
        /// </summary>
        Cant_Process_Data_Request      = 71,
        /// <summary>
        /// Could not send query to peer
        /// </summary>
        Cant_Send_Data_Request         = 72,
        /// <summary>
        /// Data request query was rejected
        /// </summary>
        Data_Request_Was_Rejected      = 73,
        /// <summary>
        /// Could not save information
        /// </summary>
        Cant_Save_Data_Request         = 74,
        /// <summary>
        /// Request query timed out
        /// </summary>
        Data_Request_Timed_Out         = 75,
        /// <summary>
        /// Required request object is missing
        /// </summary>
        Missing_Data_Request           = 76,

        /// <summary>
        /// Datagram is full
        /// </summary>
        Sender_Buffer_Is_Full          = 80,
        /// <summary>
        /// Could not schedule the packet to send
        /// </summary>
        Cant_Schedule_Sending          = 81,
        /// <summary>
        /// Could not send the datagram
        /// </summary>
        Packet_Sending_Failed          = 82,

        /// <summary>
        /// Device is not designed to operate on this protocol
        /// </summary>
        Unsupported_Peer_Device = 90,
        /// <summary>
        /// SCP protocol version on the peer is not supported
        /// </summary>
        Unsupported_Protocol_Version = 91,
        /// <summary>
        /// Software version on the peer is not supported
        /// </summary>
        Unsupported_Software_Version = 92,
        /// <summary>
        /// Encryption type on the peer is not supported
        /// </summary>
        Unsupported_Encryption_Type = 93,
        /// <summary>
        /// SCP protocol open session packet was rejected by the peer
        /// </summary>
        OpenSession_Rejected = 100,
        /// <summary>
        /// SCP protocol request access packet was rejected by the peer
        /// </summary>
        RequestAccess_Rejected = 101,
    }
}
