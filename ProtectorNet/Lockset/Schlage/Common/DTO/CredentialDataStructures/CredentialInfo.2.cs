/*
 * Holds one credential's settings as a plain object with no data contract, so its properties carry
 * Description attributes as readable metadata rather than serialized key names.
 */
using System.ComponentModel;

using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    public class CredentialInfo
    {
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("VisitorPass")]
        public bool VisitorPass { get; set; }

        /// <summary>
        /// CardNumber is unsigned, while PinNumber and SiteCode are signed ints.
        /// </summary>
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

        /// <summary>
        /// UserId, EncryptionString and Enrolled carry no Description attribute, unlike the
        /// properties above them, so code that reads those attributes finds nothing on these three.
        /// </summary>
        public int UserId { get; set; }
        public Tuple<string, string> EncryptionString { get; set; }


        public bool Enrolled { get; set; }
    }
}
