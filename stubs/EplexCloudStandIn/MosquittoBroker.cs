/*
 * Debian's mosquitto as the E-Plex MQTT broker: a certificate authority of its own (kept in a folder), the broker's
 * TLS certificate for 127.0.0.1 signed by it, and mosquitto started on 127.0.0.1:PORT requiring client certificates
 * of that authority. The authority also signs the clients' certificate requests (the stand-in cloud's
 * api/v1/Certificates and its own publishing client).
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Stubs.EplexCloudStandIn
{
    public sealed class MosquittoBroker : IDisposable
    {
        private readonly Process _process;
        public int Port { get; }
        public X509Certificate2 Authority { get; }

        private MosquittoBroker(string dir, int port)
        {
            Port = port;
            Directory.CreateDirectory(dir);
            Authority = LoadOrMakeAuthority(dir);
            using var serverKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var server = request.Create(Authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(8));
            File.WriteAllText(Path.Combine(dir, "server.pem"), server.ExportCertificatePem());
            File.WriteAllText(Path.Combine(dir, "server.key"), serverKey.ExportPkcs8PrivateKeyPem());
            // mosquitto started as root drops to its own user: it reads the folder, its certificates and its key as such.
            var readable = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            File.SetUnixFileMode(dir, readable | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            foreach (var file in new[] { "ca.pem", "server.pem", "server.key" }) File.SetUnixFileMode(Path.Combine(dir, file), readable);
            var conf = Path.Combine(dir, "mosquitto.conf");
            File.WriteAllText(conf, $"""
                per_listener_settings false
                allow_anonymous true
                persistence false
                listener {port} 127.0.0.1
                cafile {Path.Combine(dir, "ca.pem")}
                certfile {Path.Combine(dir, "server.pem")}
                keyfile {Path.Combine(dir, "server.key")}
                require_certificate true

                """);
            var exe = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
            _process = Process.Start(new ProcessStartInfo(exe, $"-c {conf}") { RedirectStandardOutput = true, RedirectStandardError = true })
                ?? throw new InvalidOperationException("mosquitto did not start (apt-get install mosquitto).");
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public static MosquittoBroker Start(string dir, int port)
        {
            var broker = new MosquittoBroker(dir, port);
            for (var i = 0; i < 100; i++)
            {
                try { using var probe = new TcpClient(); probe.Connect(IPAddress.Loopback, port); return broker; }
                catch (SocketException) { if (broker._process.HasExited) break; Thread.Sleep(100); }
            }
            broker.Dispose();
            throw new InvalidOperationException($"mosquitto is not listening on 127.0.0.1:{port}.");
        }

        /// <summary>A client certificate of the authority for the public key of a PEM certificate request.</summary>
        public string Sign(string requestPem, string subject = null)
        {
            var request = CertificateRequest.LoadSigningRequestPem(requestPem, HashAlgorithmName.SHA256,
                CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);
            var signed = new CertificateRequest(new X500DistinguishedName(subject ?? request.SubjectName.Name), request.PublicKey, HashAlgorithmName.SHA256);
            signed.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
            using var cert = signed.Create(Authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(8));
            return cert.ExportCertificatePem();
        }

        private static X509Certificate2 LoadOrMakeAuthority(string dir)
        {
            string certPath = Path.Combine(dir, "ca.pem"), keyPath = Path.Combine(dir, "ca.key");
            if (File.Exists(certPath) && File.Exists(keyPath))
                return X509Certificate2.CreateFromPemFile(certPath, keyPath);
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=E-Plex stand-in CA", key, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            var ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            File.WriteAllText(certPath, ca.ExportCertificatePem());
            File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
            return ca;
        }

        public void Dispose()
        {
            try { if (!_process.HasExited) { _process.Kill(); _process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
