/*
 * Lists why a panel connection ends; no values are written, so members count from
 * SocketErrorOnAccept = 0 through TimedOut = 8 to 15, and inserting a member renumbers every later
 * one.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelDisconnectionReason : int
    {
        SocketErrorOnAccept = 0,
        SocketErrorOnReceive,
        SocketErrorOnSend,
        PanelClosedConnection,
        InvalidDataReceived,
        ServerShuttingDown,
        TooManyClientsConnected,
        ClientAbnormallyDisconnected,
        TimedOut,
        AdminRequestedDisconnection,
        FailedPreLogin,
        FailedLogin,
        UnknownError,
        FirmwareNewerThenSupportedByCommServer,
        DecryptionError,
        SchlageServerShutDown,
    }
}
