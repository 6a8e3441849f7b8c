namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Reason codes for a panel connection ending. The values run 0 to 16 in declaration order,
    /// matching the hex numbers in each summary, so inserting or reordering members shifts every
    /// later code.
    /// </summary>
    public enum PanelDisconnectionReason
    {
        /// <summary>
        ///     <para lang="en">(0x00) Socket Error connecting or configuring</para>
        /// </summary>
        SocketErrorOnAccept = 0,
        /// <summary>
        ///     <para lang="en">(0x01) Socket Error reading</para>
        /// </summary>
        SocketErrorOnReceive,
        /// <summary>
        ///     <para lang="en">(0x02) Socket Error sending</para>
        /// </summary>
        SocketErrorOnSend,
        /// <summary>
        ///     <para lang="en">(0x03) Panel Closed Connection</para>
        /// </summary>
        PanelClosedConnection,
        /// <summary>
        ///     <para lang="en">(0x04) Invalid Message Received</para>
        /// </summary>
        InvalidDataReceived,
        /// <summary>
        ///     <para lang="en">(0x05) Server Shutting Down</para>
        /// </summary>
        ServerShuttingDown,
        /// <summary>
        ///     <para lang="en">(0x06) Too Many connections Inonnecting state </para>
        /// </summary>
        TooManyClientsConnected,
        /// <summary>
        ///     <para lang="en">(0x07) Client Abnonnally Terminated Connection</para>
        /// </summary>
        ClientAbnormallyDisconnected,
        /// <summary>
        ///     <para lang="en">(0x08) Timer Expired Disconnect</para>
        /// </summary>
        TimedOut,
        /// <summary>
        ///     <para lang="en">(0x09) Admin Requested Disconnection</para>
        /// </summary>
        AdminRequestedDisconnection,
        /// <summary>
        ///     <para lang="en">0x0A Failed due to HNE settings</para>
        /// </summary>
        FailedPreLogin,
        /// <summary>
        ///     <para lang="en">0x0B Failed due to penel login settings</para>
        /// </summary>
        FailedLogin,
        /// <summary>
        ///     <para lang="en">0x0C Unknown network Error</para>
        /// </summary>
        UnknownError,
        /// <summary>
        ///     <para lang="en">0x0D NotImplemented newer Firmware</para>
        /// </summary>
        FirmwareNewerThenSupportedByCommServer,
        /// <summary>
        ///     <para lang="en">0x0E Decryption Error</para>
        /// </summary>
        DecryptionError,
        NewConnectionOpenedFromPanel,
        ServiceRequested,
    }
}
