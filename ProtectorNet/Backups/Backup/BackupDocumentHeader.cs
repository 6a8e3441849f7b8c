/*
 * Document-level header, stored as JSON in the ".header" entry. It holds the schemes, date,
 * version and the list of section content types that OpenFileFromStream walks to find sections. As
 * a [DataContract] type, only its [DataMember] properties are serialized, so HeaderLength, IsValid
 * and ValidationMessage are never saved and come back at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Backups.Backup
{
    [DataContract]
    internal class BackupDocumentHeader : IBackupDocumentHeader
    {
        public int HeaderLength { get; internal set; }
        [DataMember]
        public int NumberofSections { get; internal set; }
        [DataMember]
        public DateTime BackupDate { get; internal set; }
        [DataMember]
        public Version SoftwareVersion { get; internal set; }
        [DataMember]
        public BackupCompressionScheme CompressionScheme { get; internal set; }
        [DataMember]
        public BackupEncryptionScheme EncryptionScheme { get; internal set; }
        [DataMember]
        public int SectionIdentifierSum { get; internal set; }

        public bool IsValid { get; internal set; }
        public string ValidationMessage { get; internal set; }
        /// <summary>
        /// Sections are added in this order and read back in this order. BackupDocument.AddSection
        /// checks this list to reject a second section of the same type.
        /// </summary>
        [DataMember]
        public List<BackupContentType> SectionTypes { get; set; }

        public BackupDocumentHeader(Version version,
            BackupCompressionScheme compressionScheme,
            BackupEncryptionScheme encryptionScheme)
        {
            this.CompressionScheme = compressionScheme;
            this.SoftwareVersion = version;
            this.EncryptionScheme = encryptionScheme;
            this.SectionTypes = new List<BackupContentType>();
        }

        /// <summary>
        /// Used by deserialization and by BackupDocument's constructors. The list is created here
        /// so AddSection can add to it at once.
        /// </summary>
        public BackupDocumentHeader()
        {
            this.SectionTypes = new List<BackupContentType>();
        }

        private void MarkAsInvalid(string reason)
        {
            this.IsValid = false;
            this.ValidationMessage = reason;
        }

        private void MarkAsValid()
        {
            this.IsValid = true;
            this.ValidationMessage = null;
        }
    }
}
