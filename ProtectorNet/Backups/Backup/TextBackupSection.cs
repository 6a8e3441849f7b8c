/*
 * Section whose content is text held in Data. CreateBackupEntry decodes Data, re-encodes it as
 * ASCII in chunks and adds the result as the single entry "{ContentType}/.content", using the
 * document's password and compression settings.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using ProtectorNet.Lang;

using Ionic.Zip;
using Ionic.Zlib;

namespace ProtectorNet.Backups.Backup
{
    public partial class TextBackupSection : BackupSection
    {
        protected TextBackupSection(BackupDocument document)
            : base(document)
        {



        }



        public override void CreateBackupEntry(ZipFile file)
        {
            this.ValidateBackup();

            // (2048)^2 = 4,194,304 characters per read, so most texts are read in one pass.
            var chunkSize =
                (int)Math.Pow(1024*2,2);

            var buffer = new Char[chunkSize];
            // Data must be set; a null Data makes the MemoryStream constructor throw. The reader
            // decodes the bytes as UTF-8 unless a byte order mark says otherwise.
            using (StreamReader streamReader = new StreamReader(new MemoryStream(Data)))
            {
                var actualNCharsRead = 0;
                var writtenNBytes = 0;
                // Created outside the using, so it stays open for the zip to read at save time.
                MemoryStream stream = new MemoryStream((int)streamReader.BaseStream.Length);
                
                var nCharsRead = 0;
                while((nCharsRead=streamReader.Read(buffer,0,chunkSize))>0)
                {
                    actualNCharsRead += nCharsRead;

                    // ASCII turns any non-ASCII character into '?', at one byte per character.
                    // UTF-8 "café" is 5 bytes in Data but 4 characters, and is written as "caf?".
                    var bytes = Encoding.ASCII.GetBytes(buffer, 0, nCharsRead);


                    writtenNBytes += nCharsRead;
                    stream.Write(bytes, 0, nCharsRead);

                }
                

                if (actualNCharsRead != writtenNBytes)
                {
                    throw new InvalidOperationException($"Expected {actualNCharsRead} characters to be written to backup, but {writtenNBytes} characters was written instead");
                }







                stream.Position = 0L;
                var fentry=file.AddEntry(string.Format("{0}/.content", Header.ContentType), stream);//formats already zipped

                if (this.Document.Header.EncryptionScheme != BackupEncryptionScheme.None
                && !string.IsNullOrEmpty(this.Document.EncryptionParaphrase))
                {
                    fentry.Password = Document.EncryptionParaphrase;
                }

                // Here compression None stores the entry uncompressed, unlike FileBackupSection,
                // which still uses Level1.
                if (this.Document.Header.CompressionScheme != BackupCompressionScheme.None)
                {
                    fentry.CompressionLevel = CompressionLevel.Default;
                }
                else
                {
                    fentry.CompressionLevel = CompressionLevel.None;
                }
                

            }
            

        }

        public override void Validate()
        {
            this.ValidationMessage = null;
            this.IsValid = true;
        }



    }
}
