/*
 * Credential stores one user's login record: a username of at most 60 characters, two password
 * strings, a salt, optional provider and expiry fields, and TOTP state. Both password strings have
 * private setters, so other code changes them only through SetPassword and SetPasswordV2. Id, the
 * passwords and the salt are excluded from both data-contract and Newtonsoft.Json serialization.
 * The protected parameterless constructor serves Entity Framework, while application code creates
 * a record from a username.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    /// <summary>
    ///     Entity for a user's credential, which consists of their username and password.
    /// </summary>
    [DataContract]
    public class Credential
    {
        /// <summary>
        /// internally assigned unique id; singular key value for the record
        /// </summary>
        [Key]
        [IgnoreDataMember]
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        ///     The username chosen by the user.
        ///     Validates that the username is at most 60 characters.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Username { get; set; }

        /// <summary>
        ///     The hashed password derived from the user's actual password
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public string Password { get; private set; }

        /// <summary>
        ///     The alternate hashed password
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public string PasswordV2 { get; private set; }

        /// <summary>
        ///     The cryptographic salt unique to the user. Used for cross-checking the hash saved in the database.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Display(AutoGenerateField = false, AutoGenerateFilter = false)]
        public int? Salt { get; set; }

        /// <summary>
        /// Free-text provider name; this class applies no validation or length limit to it.
        /// </summary>
        [DataMember]
        public string OAuthProvider { get; set; }

        /// <summary>
        /// Nullable; nothing in this class updates it automatically, including the two password
        /// setters.
        /// </summary>
        [DataMember]
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Nullable expiry; this class never compares it with the current time.
        /// </summary>
        [DataMember]
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// TOTP Specific - the Hashed key of the TOTP client
        /// </summary>
        [IgnoreDataMember]
        public string TOTPHash { get; set; }

        /// <summary>
        /// TOTP Specific - cached last timestep - to prevent user from using backlogged codes
        /// </summary>
        [IgnoreDataMember]
        public long? TOTPLastTimestep { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Credential" /> class, using the provided the username.
        /// </summary>
        /// <param name="username">Username.</param>
        public Credential(string username) { Username = username; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Credential" /> class.
        /// </summary>
        /// <remarks>
        ///     Only used by Entity Frame Work.
        /// </remarks>
        protected Credential()
        {
        }

        /// <summary>
        /// set password accessor method
        /// </summary>
        /// <param name="password"></param>
        public void SetPassword(string password)
        {
            // Stores the string exactly as given, so any hashing and salting must already be done
            // before this call.
            Password = password;
        }

        /// <summary>
        /// set password accessor method
        /// </summary>
        /// <param name="password"></param>
        public void SetPasswordV2(string password)
        {
            // Works like SetPassword but writes PasswordV2 and leaves Password untouched, so the
            // two values are kept separately.
            PasswordV2 = password;
        }
    }
}
