/*
 * Holds SMTP settings and sends mail with them. GetClient only builds a System.Net.Mail client,
 * while both SendEmail overloads use MailKit: the string overload wraps an HTML body in a
 * MimeMessage and passes it on, and the message overload connects, logs in if needed, sends and
 * disconnects. Both paths log in only when Username and Password are both non-empty.
 */
using System.Net;
using System.Net.Mail;
using MailKit;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;

namespace ProtectorNet.EmailConfig
{
    public class EmailConfig
    {
        public string HostAddress { get; set; }
        public int HostPort { get; set; }
        public bool EnableSSL { get; set; }
        public string ReplyAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool DebugMode { get; set; }
        public bool IgnoreSSLValidation { get; set; }

        public SmtpClient GetClient()
        {
            // True only when both values are non-empty; then UseDefaultCredentials becomes false
            // and a NetworkCredential is given, otherwise the process's default network
            // credentials are used.
            var useDefaultCredential = !(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password));
            var client = new SmtpClient(HostAddress, HostPort)
            {
                EnableSsl = EnableSSL,
                UseDefaultCredentials = !useDefaultCredential,
                Credentials = useDefaultCredential ? new NetworkCredential(Username, Password) : CredentialCache.DefaultNetworkCredentials
            };
            return client;
        }

        /// <summary>
        /// Sends the message through the configured SMTP server, logging in only when both user
        /// name and password are set, as GetClient does.
        /// </summary>
        public async Task SendEmail(MimeMessage message)
        {
            // DebugMode writes the SMTP protocol exchange to standard output.
            using var client = DebugMode ? new MailKit.Net.Smtp.SmtpClient(new ProtocolLogger(Console.OpenStandardOutput())) : new MailKit.Net.Smtp.SmtpClient();
            if (IgnoreSSLValidation)
                client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;

            // Auto lets MailKit pick TLS by port, such as SSL on 465 or STARTTLS when offered;
            // None connects without encryption.
            await client.ConnectAsync(HostAddress, HostPort, EnableSSL ? SecureSocketOptions.Auto : SecureSocketOptions.None);
            if (!(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password)))
                await client.AuthenticateAsync(Username, Password);
            await client.SendAsync(message);
            // Passing true sends QUIT before closing the connection.
            await client.DisconnectAsync(true);
        }

        /// <summary>
        /// Sends an HTML body to one address, from the reply address.
        /// </summary>
        public Task SendEmail(string to, string subject, string body)
        {
            var message = new MimeMessage();
            // MailboxAddress.Parse throws on a malformed address, so a bad address fails before
            // any connection.
            message.From.Add(MailboxAddress.Parse(ReplyAddress));
            message.To.Add(MailboxAddress.Parse(to));
            message.Subject = subject;
            message.Body = new TextPart(TextFormat.Html) { Text = body };
            return SendEmail(message);
        }
    }

}
