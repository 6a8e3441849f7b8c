/*
 * Cloud connection settings, with an optional nested email group for mail host, port, SSL flag,
 * reply address and credentials.
 */
namespace ProtectorNet.Config.Abstract
{
    public class CloudOptions
    {
        public string? DirectorConnectionString { get; set; }
        public string? ObsidianConnectionString { get; set; }
        public string? ServerAddress { get; set; }
        public string? HostedDomain { get; set; }
        /// <summary>
        /// Null when no email group is set; the group's port then defaults to 0 and SSL to false.
        /// </summary>
        public CloudEmailOptions? Email { get; set; }
    }

    public class CloudEmailOptions
    {
        public string? HostAddress { get; set; }
        public int HostPort { get; set; }
        public bool EnableSSL { get; set; }
        public string? ReplyAddress { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
    }
}
