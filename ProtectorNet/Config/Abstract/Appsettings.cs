/*
 * Plain settings classes for three server processes, each with a listening port, a certificate
 * found either by store and subject or by file path, and a service account name. Only the web
 * server class also carries database, communication port and default language settings.
 */
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Config.Abstract
{
    public class WebServerOptions
    {
        public int Port { get; set; } = 11001;
        public DatabaseProviderType DatabaseProvider { get; set; }
        public string? ConnectionString { get; set; }
        public StoreName? CertStore { get; set; }
        public string? CertSubject { get; set; }
        public string? CertPath { get; set; }
        /// <summary>
        /// The double backslash is the C# escape for one backslash, so the value is a Windows
        /// virtual service account name.
        /// </summary>
        public string Username { get; set; } = "NT SERVICE\\ProtectorWebServer";
        public int CommPort { get; set; } = 9876;
        public string DefaultLanguage { get; set; } = "en-US";
    }

    public class SchlageServerOptions
    {
        public int Port { get; set; } = 7111;
        /// <summary>
        /// A second port beside Port; the defaults are 7110 and 7111.
        /// </summary>
        public int PortHttp { get; set; } = 7110;
        public StoreName? CertStore { get; set; }
        public string? CertSubject { get; set; }
        public string? CertPath { get; set; }
        public string Username { get; set; } = "NT SERVICE\\OdysseySchlageServer";
    }

    public class SystemManagerOptions
    {
        public int Port { get; set; } = 11002;
        public StoreName? CertStore { get; set; }
        public string? CertSubject { get; set; }
        public string? CertPath { get; set; }
        public string Username { get; set; } = "NT SERVICE\\ProtectorSysManager";
    }
}
