/*
 * Describes one stored credential for display. This covers its name, type, card and site numbers,
 * PIN, whether it is disabled or enrolled, its visitor pass flag, and its unique id. PinNumber is
 * a plain int rather than nullable here.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.UserManager
{
    public class CredentialInfo
    {
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("VisitorPass")]
        public bool VisitorPass { get; set; }

        [Description("Credential Card Number")]
        public uint CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }

        public bool Enrolled { get; set; }

        /// <summary>
        /// These are stored as plain ints rather than as the CardType and CredentialAction enums.
        /// </summary>
        public int CardType { get; set; }

        [Description("Credential Action for Assa Abloy Lockset")]
        public int CredentialAction { get; set; }
    }
}
