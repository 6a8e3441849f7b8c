/*
 * Per-section header holding the content type and options. BackupDocument serializes it as JSON
 * into "{ContentType}/.sectionHeader" and reads it back on open. As a [DataContract] type, only
 * ContentType and Options go into the JSON; ContentLength and the validity fields are not stored.
 */
using System.Runtime.Serialization;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
    [DataContract]
    public class BackupSectionHeader : IBackupSectionHeader
    {
        [DataMember]
        public BackupContentType ContentType { get; set; }
        [DataMember]
        public BackupSectionOptions Options { get; set; }

        public int ContentLength { get; set; }
        public bool IsValid { get; protected set; }

        public string ValidationMessage { get; protected set; }


        public BackupSectionHeader(BackupContentType dataType, BackupSectionOptions options)
        {
            this.ContentType = dataType;
            this.Options = options;
        }

        /// <summary>
        /// Needed by the JSON deserializer in OpenFileFromStream.
        /// </summary>
        public BackupSectionHeader()
        {

        }

    }
}
