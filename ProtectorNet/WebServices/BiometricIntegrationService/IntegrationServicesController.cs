/*
 * Request and response shapes for the biometric integration endpoints: paged queries for
 * integrators and devices, a create request for a fingerprint server, and results for purging,
 * syncing, photo checks and fingerprint scans. The create request is checked in two stages, first
 * by the attributes on each property and then by Validate, which tests Address as a URI. Purge and
 * sync responses take their result lists through their constructors and carry a ResponseStatus set
 * separately. Classes marked DataContract expose only their DataMember properties, under the given
 * wire names, to a data contract serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.Biometrics.Suprema.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.BiometricIntegrationService
{
    #region QueryBiometricIntegrators

    public class QueryBiometricIntegrators
        : GenericPagedRequest<BiometricIntegrator>
    {
       
        /// <summary>
        /// Nullable, so a query that omits it carries null rather than partition 0.
        /// </summary>
        public int? PartitionId { get; set; }

    }
    
    #endregion

    #region AddBiometricIntegrator

    public class AddBiometricIntegrator : IValidatableObject
    {
        
        /// <summary>
        /// Name must be 2 to 255 characters long, so a one-letter name such as "A" fails
        /// StringLength.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(255, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "BiometricIntegrator_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "BiometricIntegrator_Name_PlaceHolder")]

        public string Name { get; set; }


        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Associated Partition Id")]
        public int PartitionId { get; set; }


        /// <summary>
        /// Nullable, so a request that omits the type stays null and fails Required instead of
        /// silently taking the enum's zero member. EnumDataType then rejects numbers outside the
        /// defined members.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(BiometricIntegratorType))]
        [Description("Biometric integrator type")]
        public BiometricIntegratorType? IntegratorType { get; set; }

        [FieldDescription(typeof(InputInfo), "BiometricIntegrator_Address_Description")]
        [PlaceHolder(typeof(InputInfo), "BiometricIntegrator_Address_PlaceHolder")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("IP or DNS name of the third party server system")]
        public string Address { get; set; }

        [FieldDescription(typeof(InputInfo), "BiometricIntegrator_Username_Description")]
        [PlaceHolder(typeof(InputInfo), "BiometricIntegrator_Username_PlaceHolder")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Username to access server")]
        public string Username { get; set; }

        /// <summary>
        /// Has no Required attribute, so a server can be registered without a password.
        /// </summary>
        [FieldDescription(typeof(InputInfo), "BiometricIntegrator_Password_Description")]
        [PlaceHolder(typeof(InputInfo), "BiometricIntegrator_Password_PlaceHolder")]
        [Description("Password for username to access server")]
        public string Password { get; set; }

        [Description("Optional URL of the Suprema USB Agent running on the client machine (e.g. https://localhost:8081)")]
        public string UsbAgentAddress { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(0)]
        public int IntegratorFlags { get; set; }

        public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext)
        {
            List<System.ComponentModel.DataAnnotations.ValidationResult> results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

            Uri uri = null;

            if (!Uri.TryCreate(Address, UriKind.Absolute, out uri) || null == uri)
                results.Add(new System.ComponentModel.DataAnnotations.ValidationResult(Validation.InvalidAddressSpecified, new string[] { "Address" }));


            return results;
        }
    }

    #endregion

    #region PurgeDevices
    public class PurgeDevices
    {
        [Required(ErrorMessageResourceName = "AttributeRequired",
         ErrorMessageResourceType = typeof(Validation))]

        public int Id { get; set; }
    }

    public class PurgeDevicesResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The initializer runs before the constructor, which then replaces this empty list with
        /// the supplied sequence, so passing null leaves the property null.
        /// </summary>
        public IEnumerable<int> DevicesPurged { get; } = new List<int>();

        public PurgeDevicesResponse(IEnumerable<int> devicesPurged)
        {
            DevicesPurged = devicesPurged;
        }
    }
    #endregion
    #region SyncronizeDevice

    public class SyncronizeDeviceResponse
    {
        /// <summary>
        /// As in PurgeDevicesResponse, the constructor's results argument replaces this initial
        /// empty list.
        /// </summary>
        public IEnumerable<BiometricDevice> Results { get; } = new List<BiometricDevice>();
        public SyncronizeDeviceResponse(IEnumerable<BiometricDevice> results, IEnumerable<string> groups = null)
        {
            Results = results;
        }
        public ResponseStatus ResponseStatus { get; set; }
    }

    #endregion

    #region QueryAllDevicesByIntegrator
    public class QueryAllDevicesByIntegrator : GenericPagedRequest<BiometricDevice>
    {
        public QueryAllDevicesByIntegrator()
        {
            // Sets 500 as the page size at construction, before any request values are applied to
            // the object.
            PerPage = 500;
        }
    }
    #endregion

    /// <summary>
    /// Only Photo, under the wire name "Photo", takes part in data contract serialization.
    /// </summary>
    [DataContract]
    public class CheckUploadPhotoReq
    {
        [DataMember(Name = "Photo")]
        public string Photo { get; set; }



    }

    #region ScanFingerPrintCredential

    [DataContract]
    public class ScanFingerPrintCredentialResponse
    {
        [DataMember(Name = "FingerprintTemplate")]
        public FingerPrintTemplate Credentials { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so a data contract serializer leaves it out and writes only
        /// the FingerprintTemplate member.
        /// </summary>
        public SupremaApiClient.Response Response { get; set; }
    }

    public class BiometricIntegratorConfigResponse
    {
        public int Id { get; set; }

        public Guid? ConfigId { get; set; }
    }

    /// <summary>
    /// Maps the wire fields enroll_quality, template0 and template_image0 onto Quality, Template
    /// and Image, keeping all three as strings.
    /// </summary>
    [DataContract]
    public class FingerPrintTemplate
    {
        [DataMember(Name = "enroll_quality")]
        public string Quality { get; set; }

        [DataMember(Name = "template0")]
        public string Template { get; set; }

        [DataMember(Name = "template_image0")]
        public string Image { get; set; }

    }
    #endregion

    #region PurgeDevices

    public class PurgedevicesResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The constructor overwrites this empty list with its argument, so the list only stays
        /// empty when no instance is built through that constructor.
        /// </summary>
        public IEnumerable<int> DevicesPurged { get; } = new List<int>();

        public PurgedevicesResponse(IEnumerable<int> devicessPurged)
        {
            DevicesPurged = devicessPurged;
        }
    }
    #endregion
}
