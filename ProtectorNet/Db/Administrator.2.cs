/*
 * Models an administrator account stored with Entity Framework Core and sent through data-contract
 * serialization, with attributes limiting names, email address and bindable settings. Computed
 * properties give soft deletion from DeletedOn, login eligibility from the attached credential, a
 * display name from the authentication method, and service-account presence from the key and
 * verifier arrays. The public constructors build local or LDAP accounts with a new Credential and
 * empty key arrays. Validate adds an email-format rule for local accounts, CheckIPWhitelist tests
 * a caller address against a pipe-separated list, and GetPartitions queries the database for
 * partitions granted directly or through security groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using ProtectorNet.Lang;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{
    [DataContract]
    public class Administrator : ProtectorNet.CommonActors.ISoftDeletable, ProtectorNet.CommonActors.IActor, ProtectorNet.IBelongToACustomer, System.ComponentModel.DataAnnotations.IValidatableObject, ProtectorNet.APIKeyHelpers.IAPIKeyUser
    {
        [DataMember]
        [Key]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// Several rules depend on this value: RequiredIf on FirstName and LastName, the Name
        /// property and the email check in Validate. DefaultValue is only metadata and assigns
        /// nothing, so each public constructor sets the method itself.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(ProtectorNet.CommonActors.AuthenticationMethod.Local)]
        public ProtectorNet.CommonActors.AuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// Length must be 2–64 with none of the listed characters, and RequiredIf is given
        /// AuthenticationMethod and Local. LastName carries the same rules.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [ProtectorNet.CommonValidators.RequiredIf("AuthenticationMethod", ProtectorNet.CommonActors.AuthenticationMethod.Local)]
        [ProtectorNet.CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string FirstName { get; set; }

        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [ProtectorNet.CommonValidators.RequiredIf("AuthenticationMethod", ProtectorNet.CommonActors.AuthenticationMethod.Local)]
        [ProtectorNet.CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string LastName { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [StringLength(255, MinimumLength = 5, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [ProtectorNet.CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '/', ':', ';', '"', '~' })]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string EmailAddress { get; set; }

        [DataMember]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public bool SystemAdmin { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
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
       
        /// <summary>
        /// Key and verifier are outside the data contract; every constructor starts them as empty
        /// arrays, and HasServiceAccount is true only once both hold bytes.
        /// </summary>
        public byte[] ServiceAccountKey { get; set; }
        public byte[] ServiceAccountVerifier { get; set; }
        [DataMember]
        public DateTime? ServiceAccountValidTo { get; set; }

        [Bindable(true)]
        [DataMember]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string IPWhitelist { get; set; }
        [DataMember]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string Language { get; set; }
        [DataMember]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string Timezone { get; set; }
        [DataMember]
        [DefaultValue("MM/DD/YYYY")]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string DateTimeFormat { get; set; }
        [DataMember]
        [DefaultValue(false)]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public bool MilitaryTime { get; set; }

        public DateTime? InviteExpiry { get; set; }
        public string InviteKey { get; set; }
        [DataMember]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public bool PasswordNeverExpires { get; set; }
        [DataMember]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public bool InclusivePermissionAdd { get; set; }

        /// <summary>
        /// Declared nullable but always yields true or false: true only when DeletedOn is unset,
        /// Credentials is non-null and its Password is non-empty.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [Bindable(false)]
        public bool? CanLogin { get
            {
                return !Deleted && Credentials != null && !string.IsNullOrEmpty(Credentials.Password);
            }
        }
        /// <summary>
        /// External accounts are named by EmailAddress; every other method joins the names with one
        /// space, so "Ann" and "Lee" give "Ann Lee", and a null FirstName becomes empty, giving "
        /// Lee".
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [Bindable(false)]
        public string Name
        {
            get
            {
                if (AuthenticationMethod == ProtectorNet.CommonActors.AuthenticationMethod.External)
                {
                    return EmailAddress;
                }
                else
                {
                    return FirstName + " " + LastName;
                }
            }
        }
        /// <summary>
        /// Any DeletedOn value, past or future, counts as deleted.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null)
                {
                    return false;
                }

                return true;
            }
        }

        [DataMember]
        public bool HasServiceAccount { get { return ServiceAccountKey != null && ServiceAccountKey.Length > 0 && ServiceAccountVerifier != null && ServiceAccountVerifier.Length > 0; } }
        [DataMember]
        [Bindable(true)]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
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

        public virtual AdministratorAuthenticator Authenticator { get; set; }

        /// <summary>
        /// Local account: names and email as given, a new Credential for the username, alert sounds
        /// on. No password is passed here; SetCredentialInfo supplies one.
        /// </summary>
        public Administrator(string firstName, string lastName, string username, string email, bool isSysAdmin)
        {
            this.Credentials = new Credential(username);
            this.EmailAddress = email;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.SystemAdmin = isSysAdmin;
            AuthenticationMethod = CommonActors.AuthenticationMethod.Local;
            this.PlaySoundOnAlert = true;
            this.ServiceAccountKey = new byte[0];
            ServiceAccountVerifier = new byte[0];
        }

        /// <summary>
        /// LDAP account: both names become Generic.NotSet, so Name shows that placeholder twice,
        /// and Validate skips the email check because the method is not Local.
        /// </summary>
        public Administrator(string userName, string emailAddress, bool isSysAdmin)
        {
            this.Credentials = new Credential(userName);
            this.EmailAddress = emailAddress;
            this.FirstName = Generic.NotSet;
            this.LastName = Generic.NotSet;
            this.SystemAdmin = isSysAdmin;
            AuthenticationMethod = CommonActors.AuthenticationMethod.Ldap;
            this.PlaySoundOnAlert = true;
            this.ServiceAccountKey = new byte[0];
            ServiceAccountVerifier = new byte[0];
        }
        [DisplayName("Credentials")]
        [ForeignKey("Credentials")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int? CredentialsId { get; set; }
        /// <summary>
        /// Only the key arrays are initialized, so AuthenticationMethod starts at its zero value
        /// and Credentials stays null until assigned or loaded.
        /// </summary>
        protected Administrator()
        {
            ServiceAccountKey = new byte[0];
            ServiceAccountVerifier = new byte[0];
        }
        [DataMember]
        public virtual Db.Credential Credentials { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer Customer { get; set; }
        [DataMember]
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }
        

        /// <summary>
        /// Validator calls this after the attribute checks succeed. Only local accounts get the
        /// extra check, and its error is reported under the member name "Username", not
        /// EmailAddress; other methods return an empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();

            if (AuthenticationMethod == ProtectorNet.CommonActors.AuthenticationMethod.Local)
            {
                if (!IsValidEmail(EmailAddress))
                    result.Add(new ValidationResult(Validation.UsernameValidEmail, new[] { "Username" }));
            }

            return result;
        }

        /// <summary>
        /// Credentials must be non-null, or the first line throws NullReferenceException; returning
        /// this lets the call be chained after construction.
        /// </summary>
        public Db.Administrator SetCredentialInfo(string password, int salt)
        {
            this.Credentials.SetPassword(password);
            this.Credentials.Salt = salt;
            return this;
        }

        public bool CheckIPWhitelist(string ipAddress)
        {
            if (String.IsNullOrEmpty(IPWhitelist))
                return true;

            string[] iPWhitelistItems = IPWhitelist.Split('|');

            foreach (string wl in iPWhitelistItems)
            {
                // The prefix test is culture-aware and ignores case, the exact test is ordinal;
                // because of the short-circuit, ipAddress is dereferenced only for starred
                // entries, where a null address throws.
                if ((wl.EndsWith("*", StringComparison.CurrentCultureIgnoreCase) && ipAddress.StartsWith(wl.Substring(0, wl.Length - 1), StringComparison.CurrentCultureIgnoreCase)) || ipAddress == wl)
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

        /// <summary>
        /// Two queries: the first collects this administrator's security group ids after
        /// FilterSoftDeleted, the second loads every privilege tied to this Id or to one of those
        /// groups. Filtering then runs in memory: only privileges with a PartitionId and Allow set
        /// survive, and duplicates collapse. A denying privilege is simply dropped, so a group
        /// allow and a direct deny on partition 5 still return 5.
        /// </summary>
        public async Task<List<int>> GetPartitions(Db.MainDatabaseContext db)
        {
            var groups = await db.Administrators.Where(e => e.Id == Id).SelectMany(e => e.SecurityGroups).Select(e => e.SecurityGroup).FilterSoftDeleted().Select(e => e.Id).ToListAsync();
            var privileges = await db.Privileges.Where(e => (e.AdministratorId.HasValue && e.AdministratorId == Id) || (e.SecurityGroupId.HasValue && groups.Contains(e.SecurityGroupId.Value))).ToListAsync();

            return privileges.Where(e => e.PartitionId.HasValue && e.Allow).Select(e => e.PartitionId.Value).Distinct().ToList();
        }
    }
}
