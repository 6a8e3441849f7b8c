/*
 * Holds an administrator account: profile and sign-in method, lockout tracking times,
 * service-account key material, an address whitelist, invite data, display preferences, and links
 * to credentials, a security key, security groups and privileges. Attribute validation is combined
 * with Validate, which also requires a parseable email address for ProtectorApp accounts. Computed
 * properties such as CanLogin, Name, Deleted and HasServiceAccount are derived from stored fields
 * on every read. GetPartitions asks the database which partitions the account is allowed into,
 * either directly or through its non-deleted security groups.
 */
using CommonValidators;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [DataContract]
    public class Administrator : ISoftDeletable, IActor, IBelongToACustomer, IValidatableObject, IAPIKeyUser
    {
        [DataMember]
        [Key]
        [Bindable(false)]
        public int Id { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [DefaultValue(AuthenticationMethod.Local)]
        [SupportsModelBinding]
        public AuthenticationMethod AuthenticationMethod { get; set; }

        [DataMember]
        [StringLength(64, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 2)]
        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)] // Required for ProtectorApp auth
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        [SupportsModelBinding]
        public string FirstName { get; set; }

        [DataMember]
        [StringLength(64, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 2)]
        [RequiredIf("AuthenticationMethod", AuthenticationMethod.Local)] // Required for ProtectorApp auth
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        [SupportsModelBinding]
        public string LastName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 5)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '/', ':', ';', '"', '~')]
        [SupportsModelBinding]
        public string EmailAddress { get; set; }

        [DataMember]
        [Bindable(true)]
        [SupportsModelBinding]
        public bool SystemAdmin { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsModelBinding]
        public bool PlaySoundOnAlert { get; set; }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [DataMember]
        public DateTime? LastLoginTime { get; set; }

        [DataMember]
        public int? LoginAttempts { get; set; }

        [DataMember]
        public DateTime? LastLoginAttempt { get; set; }

        [DataMember]
        public DateTime? LastUpdated { get; set; }

        public byte[] ServiceAccountKey { get; set; }

        public byte[] ServiceAccountVerifier { get; set; }

        [DataMember]
        public DateTime? ServiceAccountValidTo { get; set; }

        [Bindable(true)]
        [DataMember]
        [SupportsModelBinding]
        public string? IPWhitelist { get; set; }

        [DataMember]
        [Bindable(true)]
        [SupportsModelBinding]
        public string Language { get; set; }

        [DataMember]
        [Bindable(true)]
        [SupportsModelBinding]
        public string Timezone { get; set; }

        [DataMember]
        [DefaultValue("MM/DD/YYYY")]
        [Bindable(true)]
        [SupportsModelBinding]
        public string DateTimeFormat { get; set; }

        [DataMember]
        [Bindable(true)]
        [DefaultValue(true)]
        [SupportsModelBinding]
        public bool ShowAIOnDashboard { get; set; } = true;

        [DataMember]
        [DefaultValue(false)]
        [Bindable(true)]
        [SupportsModelBinding]
        public bool MilitaryTime { get; set; }

        public DateTime? InviteExpiry { get; set; }

        public string? InviteKey { get; set; }

        [DataMember]
        [Bindable(true)]
        [SupportsModelBinding]
        public bool PasswordNeverExpires { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool InclusivePermissionAdd { get; set; }

        [DataMember]
        public string? PushToken { get; set; }

        /// <summary>
        /// True only when the account is not soft-deleted, Credentials is non-null, and either the
        /// Password or the PasswordV2 field holds text.
        /// </summary>
        [Bindable(false)]
        [NotMapped]
        public bool? CanLogin => !Deleted && Credentials != null && (!string.IsNullOrEmpty(Credentials.Password) || !string.IsNullOrEmpty(Credentials.PasswordV2));

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [Bindable(false)]
        public string Name
        {
            get
            {
                // Azure AD accounts are shown by their email address; every other method joins the
                // two names, so "Ann" and "Lee" give "Ann Lee", and a null first name gives "
                // Lee".
                if (AuthenticationMethod == AuthenticationMethod.OAuth)
                    return EmailAddress;
                return FirstName + " " + LastName;
            }
        }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                // Soft deletion is decided only by whether DeletedOn has a value.
                if (!DeletedOn.HasValue)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Requires both byte arrays to be non-null and non-empty; every constructor sets them to
        /// empty arrays, so a newly built account reports false.
        /// </summary>
        [DataMember]
        public bool HasServiceAccount =>
            (ServiceAccountKey != null) && (ServiceAccountKey.Length != 0) && (ServiceAccountVerifier != null) && (ServiceAccountVerifier.Length != 0);

        [DataMember]
        [Bindable(true)]
        [SupportsModelBinding]
        public int? DefaultDashboardId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual DashboardLayout DefaultDashboard { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<RuleGroupAdministrator> RuleGroups { get; set; }

        [DataMember]
        public ICollection<SecurityGroupAdministrator> SecurityGroups { get; set; }

        public ICollection<Privilege> Permissions { get; set; }

        [DataMember]
        [ForeignKey("Authenticator")]
        public int? AuthenticatorId { get; set; }

        [DataMember]
        public virtual AdministratorAuthenticator? Authenticator { get; set; }

        [DataMember]
        public virtual Credential Credentials { get; set; }

        [DisplayName("Credentials")]
        [ForeignKey("Credentials")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int? CredentialsId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer? Customer { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [ForeignKey("Customer")]
        [DataMember]
        [IgnoreDataMember]
        [JsonIgnore]
        public int CustomerId { get; set; }

        public ICollection<Visit> Visits { get; set; }

        /// <summary>
        /// Builds a ProtectorApp account whose credentials are created from the username; alert
        /// sounds are on and the service-account arrays are empty.
        /// </summary>
        public Administrator(string firstName, string lastName, string username, string email, bool isSysAdmin)
        {
            Credentials = new Credential(username);
            EmailAddress = email;
            FirstName = firstName;
            LastName = lastName;
            SystemAdmin = isSysAdmin;
            AuthenticationMethod = AuthenticationMethod.Local;
            PlaySoundOnAlert = true;
            ServiceAccountKey = Array.Empty<byte>();
            ServiceAccountVerifier = Array.Empty<byte>();
        }

        /// <summary>
        /// Builds an ActiveDirectory account; both names are set to Generic.NotSet, so Name shows
        /// that value twice with a space between.
        /// </summary>
        public Administrator(string userName, string emailAddress, bool isSysAdmin)
        {
            Credentials = new Credential(userName);
            EmailAddress = emailAddress;
            FirstName = Generic.NotSet;
            LastName = Generic.NotSet;
            SystemAdmin = isSysAdmin;
            AuthenticationMethod = AuthenticationMethod.Ldap;
            PlaySoundOnAlert = true;
            ServiceAccountKey = Array.Empty<byte>();
            ServiceAccountVerifier = Array.Empty<byte>();
        }

        /// <summary>
        /// Leaves Credentials null, so SetCredentialInfo would throw on an instance built this way
        /// until credentials are assigned.
        /// </summary>
        public Administrator()
        {
            ServiceAccountKey = Array.Empty<byte>();
            ServiceAccountVerifier = Array.Empty<byte>();
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // Only ProtectorApp accounts are checked, and the error is reported against the member
            // name "Username" even though the tested value is EmailAddress.
            if (AuthenticationMethod == AuthenticationMethod.Local)
                if (!IsValidEmail(EmailAddress))
                    results.Add(new ValidationResult(Validation.UsernameValidEmail, new[] { "Username" }));
            return results;
        }

        public Administrator SetCredentialInfo(string password, int salt)
        {
            // Dereferences Credentials, so it must already exist; the method returns this so calls
            // can be chained.
            Credentials.SetPasswordV2(password);
            Credentials.Salt = salt;
            return this;
        }

        public bool CheckIPWhitelist(string ipAddress)
        {
            // A null or empty whitelist lets every address through.
            if (string.IsNullOrEmpty(IPWhitelist)) return true;
            // Entries are separated by '|' and are not trimmed, so an entry with a trailing space
            // never matches exactly.
            var ips = IPWhitelist.Split('|');
            foreach (var ip in ips)
            {
                if (ip.EndsWith("*", StringComparison.CurrentCultureIgnoreCase) &&
                    ipAddress.StartsWith(ip.Substring(0, ip.Length - 1), StringComparison.CurrentCultureIgnoreCase))
                    return true;
                // Entries without a trailing '*' must equal the address exactly.
                if (ipAddress == ip)
                    return true;
            }
            return false;
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public async Task<List<int>> GetPartitions(MainDatabaseContext db)
        {
            // The first query collects the ids of this account's security groups, passing them
            // through FilterSoftDeleted before taking their ids.
            var groups =
                await db.Administrators.Where(e => e.Id == Id)
                .SelectMany(e => e.SecurityGroups)
                .Select(e => e.SecurityGroup)
                .FilterSoftDeleted()
                .Select(e => e.Id)
                .ToListAsync();

            // The second query loads privileges granted either directly to this administrator or
            // to any of the collected groups.
            var privileges =
                await db.Privileges.Where(e =>
                    (e.AdministratorId.HasValue && e.AdministratorId == Id) ||
                    (e.SecurityGroupId.HasValue && groups.Contains(e.SecurityGroupId.Value)))
                .ToListAsync();

            // The filter runs in memory and keeps only allowing privileges that name a partition,
            // with duplicates removed. For example, a direct allow on 3, a group allow on 3 and 5,
            // and a group deny on 5 give [3, 5], because deny rows are only dropped and never
            // subtract a partition.
            return
                privileges.Where(e => e.PartitionId.HasValue && e.Allow)
                    .Select(e => e.PartitionId.Value)
                    .Distinct()
                    .ToList();
        }
    }
   
}
