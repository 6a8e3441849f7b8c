/*
 * Describes a mobile credential as returned after an edit: the owning user's id, the credential's
 * own id, its type, card number, PIN and site code, its disabled flag and its visitor-pass
 * settings. Each Description attribute holds readable text for its property.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;
using System.ComponentModel;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class EditMobileCredentialResponse
    {
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }

        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        /// <summary>
        /// Unsigned here, so card numbers from 0 to 4,294,967,295 fit.
        /// </summary>
        [Description("Credential Card Number")]
        public uint CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Has visitor pass access link")]

        public bool VisitorPass { get; set; }

        /// <summary>
        /// Nullable, unlike the other values, so this one can be absent.
        /// </summary>
        [Description("Max duration of visitor pass")]

        public float? VisitorPassMaxDuration { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }
    }
}
