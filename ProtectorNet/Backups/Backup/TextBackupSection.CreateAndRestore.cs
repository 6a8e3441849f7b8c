/*
 * Stores one block of text as a single entry in the backup zip and reads it back. CreateNew turns
 * the text into ASCII bytes. CreateBackupEntry adds them under the section's content-type folder,
 * applying the document's password and compression settings. RestoreContent finds that same entry
 * in the document's open archive and decodes it, so both sides must build the entry name the same
 * way.
 */
using System.IO;
using Ionic.Crc;
using Ionic.Zip;
using Ionic.Zlib;

namespace ProtectorNet.Backups.Backup
{
    /// <summary>
    /// Represents a Backup Section that encapsulates raw Text values
    /// </summary>
    public partial class TextBackupSection : BackupSection
    {
        /// <summary>
        /// Entry name inside the type folder; for SQLRaw the full entry name is SQLRaw/.content.
        /// </summary>
        protected const string sectionContentFileName = ".content";

        internal static BackupSection ReadFromFile(BackupDocument document, IBackupSectionHeader header, ZipFile file)
        {
            // First throws when no entry matches, so a header without its content entry fails
            // here; the text itself is read later by RestoreContent.
            var entry = file.Entries.Where(a => a.FileName == $"{header.ContentType}/{sectionContentFileName}").First();
            var data = new List<byte>();

            return new TextBackupSection(document) { Header = header };
        }

       

        public string RestoreContent()
        {
            var entry = Document.ReadStream.Entries.Where(a => a.FileName == $"{Header.ContentType}/{sectionContentFileName}").FirstOrDefault();
            if (entry == null) throw new InvalidOperationException("Section Content Not Found");

            // Same condition as on writing, so the reader supplies a password exactly when the
            // writer set one.
            if (Document.Header.EncryptionScheme != BackupEncryptionScheme.NoEncryption && !string.IsNullOrEmpty(Document.EncryptionParaphrase))
            {
                entry.Password = Document.EncryptionParaphrase;
            }

            var bytes = new byte[1024];
            var bytesBackup = new List<byte>();

            var bytesRead = 0;
            // Reads in 1024-byte chunks until Read returns zero; a 2500-byte entry gives reads of
            // 1024, 1024, 452 and then 0.
            using (CrcCalculatorStream zippedStream = entry.OpenReader())
            {
                bytesRead = zippedStream.Read(bytes, 0, bytes.Length);
                bytesBackup.AddRange(bytes.Take(bytesRead));
                while (bytesRead > 0)
                {
                    bytesRead = zippedStream.Read(bytes, 0, bytes.Length);
                    bytesBackup.AddRange(bytes.Take(bytesRead));
                }
            }

            return System.Text.Encoding.ASCII.GetString(bytesBackup.ToArray());
        }

        /// <summary>
        /// Creates a new backup section
        /// </summary>
        /// <param name="document"></param>
        /// <param name="dataType"></param>
        /// <param name="options"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static TextBackupSection CreateNew(BackupDocument document, 
            BackupContentType dataType,
            BackupSectionOptions options,
            string content)
        {            
            // Empty text is rejected as well, with ArgumentNullException.
            if (string.IsNullOrEmpty(content)) throw new ArgumentNullException(nameof(content));
            // Only the two text content types are accepted.
            if (dataType != BackupContentType.DBDifferential && dataType != BackupContentType.SQLRaw) throw new ArgumentOutOfRangeException($"Invalid Data Type");

            // The base64 round trip leaves Data equal to the ASCII bytes of content, and
            // characters outside ASCII become question marks.
            var backup = new TextBackupSection(document)
            {
                Header = new BackupSectionHeader(dataType, options),
                
                Data = Convert.FromBase64String(EncodeTo64(content))
                
            };

            return backup;
        }

#region helpers
        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes
                  = System.Text.Encoding.ASCII.GetBytes(toEncode);
            return Convert.ToBase64String(toEncodeAsBytes);
        }

        private static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes
                = Convert.FromBase64String(encodedData);
            return System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
        }        

        /// <summary>
        /// Appends spaces until the length is a multiple of four, so 10 characters become 12 and 8
        /// stay 8.
        /// </summary>
        private static string PadStringData(string baseString)
        {
            var mod = baseString;

            if(mod.Length % 4 == 0)
            {
                return mod;
            }
            else
            {
                while(mod.Length % 4 != 0)
                {
                    mod += " ";
                }
            }
            
            return mod;
        }

#endregion

    }

}
