/*
 * Defines the request and result shapes for the Entra ID controller: a mapping list to save, a
 * client secret to set, and a combined result that bundles the config, mappings, credential
 * configurations and per-user conflicts. AddEntraCardFieldRequest validates in two layers.
 * Attributes bound single fields, and Validate picks the required fields first by credential type
 * and then by method. Each failed rule adds a ValidationResult tagged with the member it concerns.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db.EntraID;
using ProtectorNet.EntraID.DTO;
using ProtectorNet.Lang;
using static ProtectorNet.WebServices.LDAPService.LDAPUserConflictsResponse;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.EntraIDService
{
    public class EntraMappingRequest
    {
        public List<EntraMapping> Mappings { get; set; }
    }

    public class EntraClientSeceret
    {
        public string ClientSecret { get; set; }
    }

    public class EntraConfigResult
    {
        public EntraIDConfig Config { get; set; }
        public List<EntraMapping> Mappings { get; set; }
        public List<EntraIDCredentialConfiguration> CredentialConfigurations { get; set; }
        public List<LDAPConflictByUser> EntraConflicts { get; set; }
        public int ConflictCount { get; set; }
    }

    /// <summary>
    /// The attributes cap string fields at 255 characters and FixedSiteCode at 1–65535. A null
    /// FixedSiteCode passes Range, so only Validate decides when a site code must be present.
    /// </summary>
    public class AddEntraCardFieldRequest : IValidatableObject
    {
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public LDAPCredentialMethod CredentialMethod { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public LDAPCredentialType CredentialType { get; set; }
        [Range(1, 65535, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int? FixedSiteCode { get; set; }
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        public string SiteCodeField { get; set; }
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        public string CardField { get; set; }
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        public string PinField { get; set; }

        /// <summary>
        /// Returns an empty list when no rule fails. Credential types other than PIN and CSN, and
        /// CSN with a method other than the two handled below, get no cross-field checks beyond
        /// those shown.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var resultsList = new List<ValidationResult>();
            // For PIN, only PinField is checked; the card and site-code fields are ignored even if
            // filled.
            if (CredentialType == LDAPCredentialType.Pin)
            {
                if (string.IsNullOrEmpty(PinField))
                    resultsList.Add(new ValidationResult(Validation.PINRequired, new[] { nameof(PinField) }));
                return resultsList;
            }
            if (CredentialType == LDAPCredentialType.Card)
            {
                if (string.IsNullOrEmpty(CardField))
                {
                    resultsList.Add(new ValidationResult(Validation.CardRequired, new[] { nameof(CardField) }));
                    // Returning here means site-code errors are reported only once CardField is
                    // supplied.
                    return resultsList;
                }
                if (CredentialMethod == LDAPCredentialMethod.FixedSiteCode)
                {
                    if (!FixedSiteCode.HasValue)
                    {
                        resultsList.Add(new ValidationResult(Validation.SiteCodeRequired, new[] { nameof(FixedSiteCode) }));
                    }
                    // This compares against a boxed nullable, so null never equals 0. A null value
                    // gives only SiteCodeRequired, and 0 gives only SiteCodeInvalid.
                    if (0.Equals(FixedSiteCode))
                    {
                        resultsList.Add(new ValidationResult(Validation.SiteCodeInvalid, new[] { nameof(FixedSiteCode) }));
                    }
                    
                    return resultsList;
                }
                // This method needs SiteCodeField rather than FixedSiteCode, so a fixed site code
                // alone does not satisfy it.
                if (CredentialMethod == LDAPCredentialMethod.ImportMultipleField)
                {
                    if (string.IsNullOrEmpty(SiteCodeField))
                    {
                        resultsList.Add(new ValidationResult(Validation.SiteCodeRequired, new[] { nameof(SiteCodeField) }));
                    }
                    return resultsList;
                }
            }
            return resultsList;
        }
    }
}
