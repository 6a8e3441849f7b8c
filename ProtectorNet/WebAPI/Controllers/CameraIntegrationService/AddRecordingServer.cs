/*
 * Carries the fields a client posts to register a recording server. Model validation checks its
 * DataAnnotations attributes before the values are used, and any failure reports a message looked
 * up from the Validation resource class. Only the name, server and partition ids, and time zone
 * carry attributes, so the discovery mode and credential list are taken exactly as sent.
 */
using CommonValidators;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class AddRecordingServer
    {
        /// <summary>
        /// StringLength keeps Name between 2 and 255 characters, so a one-letter name such as "A"
        /// is rejected before the character check matters.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
            ErrorMessageResourceType = typeof(Validation))]
        [StringLength(255, MinimumLength = 2,
            ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ','})]
        public string Name { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
            ErrorMessageResourceType = typeof(Validation))]
        public int UnknownServerId { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
            ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
            ErrorMessageResourceType = typeof(Validation))]
        public string TimeZone { get; set; }

        public CameraDiscoveryMode CameraDiscoveryMode { get; set; }

        /// <summary>
        /// Without attributes, this list may arrive null or empty.
        /// </summary>
        public List<CameraDiscoveryCredential> Credentials { get; set; }
    }
}
