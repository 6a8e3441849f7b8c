/*
 * Holds one customer's SMTP settings, keyed by CustomerId, and turns them into a System.Net.Mail
 * SmtpClient. The password is stored Base64-encoded and is left out of both data-contract and JSON
 * serialization. GetClient decodes it only when it builds credentials. The validation attributes
 * bound the reply address, host name length and port range.
 */
#nullable disable

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [Table("EmailConfigurations")]
    public class EmailConfiguration
    {
        /// <summary>
        /// HostPort returns 25, the standard SMTP port, until another value is set.
        /// </summary>
        private int port = 25;

        public EmailConfiguration()
        {
            Name = "Default";
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        public string Name { get; set; }


        [DataMember]
        public string Username { get; set; }


        /// <summary>
        /// Password holds the Base64 form of UTF-8 text, which GetPassword reverses. A value that
        /// is not valid Base64 makes GetClient throw a FormatException once credentials are in use.
        /// </summary>
        [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public string Password { get; set; }



        [DataMember]
        [EmailAddress(ErrorMessageResourceName = "AttributeEmail", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Reply Address")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string ReplyAddress { get; set; }

        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("SMTP Server")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string HostAddress { get; set; }

        /// <summary>
        /// The Range upper bound 65535 is the highest TCP port that SmtpClient accepts when the
        /// client is built.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("SMTP Port")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int HostPort { get => port; set => port = value; }

        [DisplayName("Enable SSL")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool EnableSSL { get; set; }


        /// <summary>
        /// CustomerId is both the key and the foreign key, so each customer has at most one email
        /// configuration row.
        /// </summary>
        [DataMember]
        [DisplayName("Customer")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey(nameof(Customer))]
        [Key]
        [Bindable(false)]
        public int CustomerId { get; set; }

        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        public SmtpClient GetClient()
        {
            // Credentials are used only when Username and Password are both non-empty. Otherwise
            // the client falls back to the default network credentials of the running process, and
            // the password is never decoded.
            bool useCredentials = string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password) ? false : true;

            return new SmtpClient(HostAddress, HostPort)
            {
                EnableSsl = EnableSSL,
                UseDefaultCredentials = !useCredentials,
                Credentials = useCredentials ? new NetworkCredential(Username, GetPassword()) : CredentialCache.DefaultNetworkCredentials
            };
        }

        private string GetPassword()
        {
            var pBytes = Convert.FromBase64String(Password);
            return Encoding.UTF8.GetString(pBytes);
        }
    }
}
