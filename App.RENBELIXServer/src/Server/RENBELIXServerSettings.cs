/*
 * Holds the listening port and the retry and idle timeouts that SetupChannel copies onto every new
 * channel.
 */
namespace App.RENBELIXServer.Server;

public class RENBELIXServerSettings
{
    public int Port { get; set; } = 3073;
    public ushort TxRetryDelay { get; set; } = 5;
    public ushort TxRetryCount { get; set; } = 4;
    public ushort RxIdleTimeout { get; set; } = 30;
    public ushort TxIdleTimeout { get; set; } = 0;
}
