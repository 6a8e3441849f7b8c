/*
 * Holds connection and retry settings for the door-controller server, which AppConfig nests under
 * its ServerOptions property.
 */
namespace ProtectorNet.Config.Abstract
{
    public class RENBELIXServerOptions
    {
        public string ServerAddress { get; set; }
        public int Port { get; set; }
        public string PublicKey { get; set; }
        public string Secret { get; set; }
        public int WebServerId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// None of these properties has an initializer, so any retry or timeout value left unset is
        /// zero.
        /// </summary>
        public int TxRetryDelay { get; set; }
        public int TxRetryCount { get; set; }
        public int RxIdleTimeout { get; set; }
        public int TxIdleTimeout { get; set; }
    }

    public class AppConfig
    {
        public RENBELIXServerOptions ServerOptions { get; set; }
    }
}
