/*
 * Holds one access credential as a plain settable object with its card, PIN and site-code values,
 * owner and flags. Description attributes supply display text for most properties, and the class
 * carries no serialization contract of its own.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    public class CredentialInfo
    {
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("VisitorPass")]
        public bool VisitorPass { get; set; } = false;

        [Description("Credential Card Number")]
        public uint CardNumber { get; set; } = 0;

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; } = 0;

        [Description("Credential Site Code")]
        public int SiteCode { get; set; } = 0;

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; } = false;

        [Description("Unique Credential Id")]
        public int Id { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Defaults to null, so readers must check it before using Item1 or Item2.
        /// </summary>
        public Tuple<string, string> EncryptionString { get; set; } = null;

        public bool Enrolled { get; set; } = false;
    }
}
