/*
 * Shapes the reply to linking a mobile credential to a user. It carries the user id, a
 * ResponseStatus for the outcome, and a nested CredentialInfo with the credential's name, type,
 * card, PIN, site code, disabled flag and id.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class AssociateMobileCredentialResponse
    {
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
      
        [Description("Credential Info")]
        public CredentialInfo Credential { get; set; }
    }

    public class CredentialInfo
    {
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        /// <summary>
        /// Signed int here, whereas the edit response carries the card number as uint.
        /// </summary>
        [Description("Credential Card Number")]
        public int CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }

        /// <summary>
        /// Nullable, so a credential with no recorded grant can still be described.
        /// </summary>
        [Description("Last Access Granted")]
        public DateTime? LastAccessGranted { get; set; }
    }
}
