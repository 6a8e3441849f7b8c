using System.Net;
using System.Net.Mail;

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

        public SmtpClient GetClient()
        {
            // Holds true only when both user name and password are non-empty; then the client logs
            // in with them, otherwise it sends default credentials and no explicit login.
            var useDefaultCredential = !(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password));
            // Caller owns the returned client and should dispose it.
            var client = new SmtpClient(HostAddress, HostPort)
            {
                EnableSsl = EnableSSL,
                UseDefaultCredentials = !useDefaultCredential,
                Credentials = useDefaultCredential ? new NetworkCredential(Username, Password) : null
            };
            return client;
        }
    }

}
