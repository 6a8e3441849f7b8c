/*
 * Records one password reset request: who asked, from which address and when, then the confirming
 * address and time, a code, a salt, an attempt counter and a validity flag. Required members
 * report localized messages from the Validation resource, and the class has no behavior of its
 * own.
 */
using ProtectorNet.Lang;
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public class PasswordResetRequest
    {
        /// <summary>
        /// Limits exposed for callers. No member of this class checks Attempts or RequestedOn
        /// against them.
        /// </summary>
        public const int MaxRetryAttempts = 3;
        public const int HoursBeforeInvalid = 3;

        [Key]
        public int Id { set; get; }
        
        /// <summary>
        /// Username must be present and must have the shape of an email address.
        /// </summary>
        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
            )
        ]
        [EmailAddress(
           ErrorMessageResourceName = "AttributeEmail",
           ErrorMessageResourceType = typeof(Validation)
           )]
        public string Username { set; get; }


        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
           )
        ]
        public string RequestedByIP { set; get; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
           )
        ]
        public DateTime RequestedOn { set; get; }


        /// <summary>
        /// ConfirmedByIP and ConfirmedOn carry no Required rule, so a request can be stored before
        /// any confirmation is recorded.
        /// </summary>
        public string ConfirmedByIP { set; get; }

        public DateTime? ConfirmedOn { set; get; }

        [Display(AutoGenerateField = false, AutoGenerateFilter = false)]
        public int Salt { set; get; }


        public string ConfirmationCode { set; get; }
        public int Attempts { set; get; }

        public bool IsValid { set; get; }

        public PasswordResetRequest ()
        {}

    }



}
