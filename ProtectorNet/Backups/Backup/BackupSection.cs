/*
 * Base class for a backup section. It holds the section header, the owning document and the
 * validity state, and declares CreateBackupEntry, which adds the section's content to the zip
 * being saved. When an archive is opened, ReadSection chooses the concrete section type from the
 * content type. The class also writes and reads a compact two-byte header entry
 * "{ContentType}/.sh", separate from the JSON ".sectionHeader" entry that BackupDocument handles.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;
using System.Security.Cryptography;
using Ionic.Crc;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
    public abstract class BackupSection
    {
        protected const string sectionHeaderfileName = ".sh";

        /// <summary>
        /// Random id set by BackupDocument.AddSection and summed into the document header.
        /// </summary>
        public virtual int Identifier { get; set; }
        public virtual IBackupSectionHeader Header { get; set; }
        public virtual byte[] Data { get; set; }
        /// <summary>
        /// Stays false until a subclass's Validate sets it; BackupDocument.UpdateHeader reads it.
        /// </summary>
        public virtual bool IsValid { get; protected set; }
        public virtual string ValidationMessage { get; protected set; }
        public BackupDocument Document { get; set; }

        protected BackupSection(BackupDocument document)
        {
            this.Document = document;
        }

        protected BackupSection()
        {
        }

        public abstract void CreateBackupEntry(ZipFile file);
        /// <summary>
        /// Called at the start of CreateBackupEntry, so a document whose paraphrase was cleared
        /// after CreateNew fails before the section adds any entry.
        /// </summary>
        protected virtual void ValidateBackup()
        {
            if (this.Document.Header.EncryptionScheme != BackupEncryptionScheme.None && string.IsNullOrEmpty(this.Document.EncryptionParaphrase))
                throw new InvalidOperationException("Encyrption Paraphrase is null");
        }
        public abstract void Validate();

        /// <summary>
        /// The entry holds exactly two bytes: content type, then options. Each enum is cast to
        /// byte, which keeps only its low 8 bits; a value of 258 would be stored as 2.
        /// </summary>
        protected void WriteSectionHeader(ZipFile zipFile, IBackupSectionHeader sectionHeader)
        {
            //lets keep it simple
            byte[] headerArray =
                new byte[] { (byte)sectionHeader.ContentType, (byte)sectionHeader.Options };

            //now let create a memory stream of that id header
            var headerStream = new MemoryStream(headerArray);
            headerStream.Flush();
            headerStream.Position = 0;

            zipFile.AddEntry(GetHeaderFileName(sectionHeader.ContentType), headerStream);
        }

        /// <summary>
        /// The first byte (the stored content type) is read only to check that the entry is not
        /// empty, and is then overwritten by the options byte. The returned ContentType comes from
        /// the argument. Throws if the entry is missing or empty.
        /// </summary>
        internal static BackupSectionHeader ReadSectionHeader(BackupContentType contentType, ZipFile zipFile)
        {
            var bytesReadBuffer = new byte[1];//1 byte to hold content type,1 to hold options

            var nextBytes = 0;


            if (zipFile.ContainsEntry(GetHeaderFileName(contentType)))
            {
                var headerEntry =
                    zipFile.Entries.Where(a => a.FileName == GetHeaderFileName(contentType)).First();
                using (CrcCalculatorStream crccs = headerEntry.OpenReader())
                {

                    nextBytes = crccs.Read(bytesReadBuffer, 0, 1);
                    if (!(nextBytes == 1)) throw new InvalidOperationException("Invalid Header Size");
                    nextBytes = crccs.Read(bytesReadBuffer, 0, 1);

                    var options = (BackupSectionOptions)bytesReadBuffer[0];

                    return new BackupSectionHeader()
                    {
                        ContentType = contentType,
                        Options = options
                    };

                }



            }
            else throw new InvalidOperationException("Header Not Found");


        }


        /// <summary>
        /// For example, ProfileImages gives "ProfileImages/.sh".
        /// </summary>
        protected static string GetHeaderFileName(BackupContentType contentType)
        {
            return string.Format("{0}/{1}", contentType, sectionHeaderfileName);
        }


        private byte[] CleanParaphrase(string paraphrase, AesCryptoServiceProvider aes)
        {
            var cleanParaphrase =
                (paraphrase.Length > aes.KeySize / 16 ? paraphrase.Substring(0, aes.KeySize / 16) : paraphrase.PadLeft(aes.KeySize / 16, '$'));

            return Encoding.ASCII.GetBytes(cleanParaphrase);

        }

        /// <summary>
        /// Only the listed types can be reopened. Any other content type in a document header makes
        /// opening the archive throw.
        /// </summary>
        internal static BackupSection ReadSection(BackupDocument document, IBackupSectionHeader sectionHeader, ZipFile zipFile)
        {

            switch (sectionHeader.ContentType)
            {
                case BackupContentType.ProfileImages:
                case BackupContentType.SystemManagerDatabase:
                case BackupContentType.SQLBack:
                case BackupContentType.MapImages:
                case BackupContentType.NotificationPictures:
                case BackupContentType.NotificationSounds:
                case BackupContentType.CardImages:
                case BackupContentType.RecordingConfig:
                case BackupContentType.RecordingDatabase:
                case BackupContentType.RecordingKey:
                    return FileBackupSection.ReadFromFile(document, sectionHeader, zipFile);

                case BackupContentType.SQLRaw:
                case BackupContentType.DBDifferential:
                    return TextBackupSection.ReadFromFile(document, sectionHeader, zipFile);

                default:
                    throw new InvalidOperationException("Invalid Content Type");
            }
        }
    }
}
