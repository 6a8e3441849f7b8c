/*
 * Holds one password reset request: the username, which must be an email address, and the IP and
 * time it was requested from, plus the IP and time of confirmation once that happens. Failed
 * checks use localized messages from the Validation resources.
 */
using ProtectorNet.Lang;
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public class PasswordResetRequest
    {
        [Key]
        public int Id { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EmailAddress(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeEmail))]
        public string Username { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public string RequestedByIP { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public DateTime RequestedOn { get; set; }

        public string ConfirmedByIP { get; set; }

        /// <summary>
        /// Stays null until the request is confirmed, as ConfirmedByIP may too; RequestedOn, by
        /// contrast, is required.
        /// </summary>
        public DateTime? ConfirmedOn { get; set; }

        [Display(AutoGenerateField = false, AutoGenerateFilter = false)]
        public int Salt { get; set; }

        public string ConfirmationCode { get; set; }

        public int Attempts { get; set; }

        public bool IsValid { get; set; }

        /// <summary>
        /// These are plain constants; nothing in this class compares Attempts or RequestedOn
        /// against them.
        /// </summary>
        public const int MaxRetryAttempts = 3;

        public const int HoursBeforeInvalid = 3;
    }
}
