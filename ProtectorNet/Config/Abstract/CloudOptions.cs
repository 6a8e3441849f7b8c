/*
 * Groups cloud hosting settings with a nested e-mail settings object. Email has no initializer, so
 * it stays null until configuration supplies it.
 */
namespace ProtectorNet.Config.Abstract
{
    public class CloudOptions
    {
        public string DirectorConnectionString { get; set; }
        public string ObsidianConnectionString { get; set; }
        public string ServerAddress { get; set; }
        public string HostedDomain { get; set; }
        public string Region { get; set; } = "us-east";
        public CloudEmailOptions Email { get; set; }
        public string AzureStorageConnectionString { get; set; }
        public string AzureStorageKey { get; set; }
        public string AzureStorageContainer { get; set; }
        /// <summary>
        /// Computed in long arithmetic: 5 × 1024 × 1024 × 1024 = 5,368,709,120, which is larger
        /// than a 32-bit int can hold.
        /// </summary>
        public long SnapshotSpaceLimit { get; set; } = 5L * 1024L * 1024L * 1024L;
    }

    public class CloudEmailOptions
    {
        public string HostAddress { get; set; }
        public int HostPort { get; set; }
        public bool EnableSSL { get; set; }
        public string ReplyAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
