/*
 * Defines the input for adding a credential to a user (card, PIN, mobile and biometric data) and
 * two biometric template models. Each model implements IValidatableObject with the same reflection
 * loop. The loop finds every public property carrying a ValidationAttribute, runs each attribute
 * against the property's current value and collects the failures. Error text comes from the
 * Validation resource type, looked up by resource name. AddCardViewModel holds a list of
 * AddBiometricViewModel, but its Validate walks only its own properties, so it never checks the
 * nested templates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using CommonValidators;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    /// <summary>
    /// Card credential input. CardComparer compares instances on SiteCode, CardNumber and
    /// PinNumber.
    /// </summary>
    public class AddCardViewModel : IValidatableObject
    {
        /// <summary>
        /// Allows up to 60 characters. This forbidden set permits '+', which the mobile credential
        /// name rejects.
        /// </summary>
        [Description("Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '=', '\\', '/', ';', '"', '~')]
        public string Name { get; set; }
        public CredentialType? CredentialType { get; set; }

        /// <summary>
        /// A site code of 0 has meaning to CardComparer: it switches the comparison from card
        /// number to PIN.
        /// </summary>
        [Range(0, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        /// <summary>
        /// The upper bound equals the type's own maximum, so every UInt32 value passes the range
        /// check.
        /// </summary>
        [Range(0, UInt32.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Card Number")]
        public UInt32 CardNumber { get; set; }

        /// <summary>
        /// Null skips the check, since RangeAttribute treats null as valid. A set value must be 1
        /// to 999999999, so 0 and negatives fail.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Pin Number")]
        public int? PinNumber { get; set; }
        
        [Description("Is mobile credential flag")]
        public bool IsMobileCred { get; set; }

        public CardType CardType { get; set; }

        public string KabaCredentialRFID { get; set; }

        [Description("Kaba mobile credential phone")]
        public string KabaMobileCredential { get; set; }

        public int? BiometricIntegrationId { get; set; }
        public SupremaCredentialType? BiometricType { get; set; }
        public List<AddBiometricViewModel> BiometricTemplates { get; set; }
        public bool? UseProfilePhoto { get; set; }
        public bool UseProfilePhotoAsSource { get; set; }

        /// <summary>
        /// Gathers every attribute failure instead of stopping at the first, so a property with two
        /// failing attributes adds two results.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errorResult = new List<ValidationResult>();
            // Only properties with at least one ValidationAttribute are visited. Because it uses
            // GetType(), a derived type's properties are included too.
            var propertyInfos = GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0);
            foreach (var propInfo in propertyInfos)
            {
                var attributes = propInfo.GetCustomAttributes<ValidationAttribute>();
                foreach (var attribute in attributes)
                {
                    // GetValidationResult returns null when the value passes, so only failures
                    // reach the list.
                    var result = attribute.GetValidationResult(propInfo.GetValue(this), new ValidationContext(this, validationContext, validationContext.Items) { MemberName = propInfo.Name });
                    if (result != null)
                    {
                        // Prefixes the property name with no separator. For example, a too-long
                        // Name yields "Name" followed directly by the resource message.
                        result.ErrorMessage = propInfo.Name + result.ErrorMessage;
                        errorResult.Add(result);
                    }
                }
            }
            return errorResult;
        }
    }

    /// <summary>
    /// None of the properties declared here carry validation attributes, so Validate returns an
    /// empty list unless a derived type adds attributed ones.
    /// </summary>
    public class AddBiometricFaceViewModel : IValidatableObject
    {
        public string Image { get; set; }

        public string FaceTemplate { get; set; }
        public string FaceTemplate2 { get; set; }

        public string FingerTemplate { get; set; }
        public string FingerTemplate2 { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errorResult = new List<ValidationResult>();
            var propertyInfos = GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0);
            foreach (var propInfo in propertyInfos)
            {
                var attributes = propInfo.GetCustomAttributes<ValidationAttribute>();
                foreach (var attribute in attributes)
                {
                    var result = attribute.GetValidationResult(propInfo.GetValue(this), validationContext);
                    if (result != null)
                    {
                        result.ErrorMessage = propInfo.Name + result.ErrorMessage;
                        errorResult.Add(result);
                    }
                }
            }
            return errorResult;
        }
    }

    /// <summary>
    /// Same shape and same Validate loop as AddBiometricFaceViewModel. This is the element type of
    /// AddCardViewModel.BiometricTemplates.
    /// </summary>
    public class AddBiometricViewModel : IValidatableObject
    {
        public string Image { get; set; }

        public string FaceTemplate { get; set; }
        public string FaceTemplate2 { get; set; }

        public string FingerTemplate { get; set; }
        public string FingerTemplate2 { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errorResult = new List<ValidationResult>();
            var propertyInfos = GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0);
            foreach (var propInfo in propertyInfos)
            {
                var attributes = propInfo.GetCustomAttributes<ValidationAttribute>();
                foreach (var attribute in attributes)
                {
                    var result = attribute.GetValidationResult(propInfo.GetValue(this), validationContext);
                    if (result != null)
                    {
                        result.ErrorMessage = propInfo.Name + result.ErrorMessage;
                        errorResult.Add(result);
                    }
                }
            }
            return errorResult;
        }
    }
}
