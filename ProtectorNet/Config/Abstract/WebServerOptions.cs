/*
 * Holds web server settings: two ports, a service account name, a default language, the database
 * provider and connection string, and certificate details.
 */
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Config.Abstract
{
    public class WebServerOptions
    {
        public int Port { get; set; } = 11001;
        public string Username { get; set; } = "NT SERVICE\\ProtectorWebServer";
        public int CommPort { get; set; } = 9876;
        public string DefaultLanguage { get; set; } = "en-US";
        /// <summary>
        /// When unset, this is MSSQL, the enum's zero value, and it is separate from
        /// DatabaseOptions.DatabaseProvider.
        /// </summary>
        public DatabaseProviderType DatabaseProvider { get; set; }
        public string ConnectionString { get; set; }
        public StoreName? CertStore { get; set; }
        public string CertSubject { get; set; }
        public string CertPath { get; set; }
    }
}
