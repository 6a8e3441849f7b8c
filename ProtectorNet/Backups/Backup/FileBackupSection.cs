/*
 * Section that backs up one file or the files directly inside a folder. At save time,
 * CreateBackupEntry opens each file read-only and adds it as "{ContentType}/{file name}". The
 * document disposes those streams after the zip is saved. On restore, RestoreFiles extracts every
 * entry under the content type's folder from the archive the document was opened from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using Ionic.Crc;
using System.Security.Cryptography;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
    public class FileBackupSection : BackupSection
    {
        public const int fileCountMaxByte = 64;
        public const int fileSizeMaxByte = 32;
        public const int fileNameMaxByteSize = 128;
        public const int maxFilesAllowed = 100000;
        public string FolderOrFilePath { get; internal set; }

        /// <summary>
        /// Checks the disk on every access, so the answer can change between calls. A missing path
        /// and a plain file both give false.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                if (Directory.Exists(FolderOrFilePath)) return true;
                else return false;
            }
        }

        internal FileBackupSection(BackupDocument document)
            : base(document)
        {
            
        }

        /// <summary>
        /// Only top-level files are taken, because GetFiles is not recursive. They are sorted by
        /// full path, and any file named ".sectionHeader" is skipped, since it would share the JSON
        /// header entry's name. Entry names keep only the file name: C:\img\a.jpg under
        /// ProfileImages becomes "ProfileImages/a.jpg".
        /// </summary>
        public override void CreateBackupEntry(ZipFile file)
        {
            this.ValidateBackup();

            var filesToArchive = new List<string>();
            if (IsFolder)
            {
                filesToArchive.AddRange(
                    new DirectoryInfo(FolderOrFilePath)
                    .GetFiles().OrderBy(a => a.FullName).Where(e=>e.Name!=".sectionHeader").Select(a => a.FullName));
            }
            else
            {
                if(!File.Exists(this.FolderOrFilePath))
                    throw new FileNotFoundException(FolderOrFilePath);

                filesToArchive.Add(this.FolderOrFilePath);
            }

            foreach (var fileToArchive in filesToArchive)
            {
                // Left open until the zip is saved, because the entry is read from it then.
                // FileShare.Read lets other readers keep the file open.
                var fileStream = new FileStream(fileToArchive, FileMode.Open,FileAccess.Read,FileShare.Read);

                this.Document.RegisterReadStreamForCleanup(fileStream);

                var fentry = file.AddEntry(string.Format("{0}/{1}", Header.ContentType, Path.GetFileName(fileToArchive)), fileStream);

                if (this.Document.Header.EncryptionScheme != BackupEncryptionScheme.None
                    &&
                    !string.IsNullOrEmpty(this.Document.EncryptionParaphrase))
                {
                    fentry.Password = Document.EncryptionParaphrase;
                }

                // With compression None the entry is still deflated, at Level1; otherwise it uses
                // Level5.
                if (this.Document.Header.CompressionScheme != BackupCompressionScheme.None)
                {
                    fentry.CompressionLevel = CompressionLevel.Level5;
                }
                else
                {
                    fentry.CompressionLevel = CompressionLevel.Level1;
                }
            }


        }

        /// <summary>
        /// Restored sections carry only the header. FolderOrFilePath stays null, so the section can
        /// be restored but not saved again: CreateBackupEntry would throw FileNotFoundException.
        /// </summary>
        internal static BackupSection ReadFromFile(BackupDocument document, IBackupSectionHeader header, ZipFile file)
        {
            var section = new FileBackupSection(document)
            {
                Header = header
            };


            return section;


        }

        public override void Validate()
        {
            this.ValidationMessage = null;
            this.IsValid = true;
        }

        /// <summary>
        /// Requires a document opened with OpenFile or OpenFileFromStream, since entries come from
        /// Document.ReadStream. The prefix match ignores case, so "profileimages/a.jpg" counts for
        /// ProfileImages. Returns the paths written.
        /// </summary>
        public string[] RestoreFiles(string restoreTo)
        {
            var filesRestored = new List<string>();




            var filesToRestore =
                    this.Document.ReadStream.Entries.Where(e => e.FileName.StartsWith(Header.ContentType.ToString() + "/", StringComparison.CurrentCultureIgnoreCase)
                        && !e.FileName.EndsWith(".sectionHeader"));

            if (!Directory.Exists(restoreTo))
            {
                Directory.CreateDirectory(restoreTo);
            }

            foreach (var fileToRestore in filesToRestore.Where(a => !a.IsDirectory))
            {
                if (this.Document.Header.EncryptionScheme != BackupEncryptionScheme.None
                    &&
 !string.IsNullOrEmpty(this.Document.EncryptionParaphrase))
                {
                    // The password must be set on the entry before OpenReader for an encrypted
                    // entry to decrypt.
                    fileToRestore.Password = Document.EncryptionParaphrase;
                }

                // Only the last path part is used and FileMode.Create overwrites, so an existing
                // file of the same name in restoreTo is replaced.
                var fileDestPath = Path.Combine(restoreTo, Path.GetFileName(fileToRestore.FileName));



                using (CrcCalculatorStream crccs = fileToRestore.OpenReader())
                {
                    // Copies in 1 KB blocks: a 2,500-byte file takes blocks of 1024, 1024 and 452.
                    var buffer = new byte[1024];

                    int nBytesRead = 0;
                    int nBytesWritten = 0;

                    int actualNBytesRead = 0;
                    int actualNBytesWritten = 0;

                    using (var reStream = new FileStream(fileDestPath, FileMode.Create))
                    {
                        while ((nBytesRead = crccs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            actualNBytesRead += nBytesRead;
                            reStream.Write(buffer, 0, nBytesRead);

                            nBytesWritten = nBytesRead;

                            actualNBytesWritten += nBytesWritten;
                        }
                    }

                    if (actualNBytesRead != actualNBytesWritten)
                    {
                        throw new InvalidOperationException($"FIle Expected {actualNBytesRead} bytes to by written, however {actualNBytesWritten} bytes were written");
                    }

                    // AES entries may store no CRC; their data is checked by the cipher's own MAC.
                    if (crccs.Crc != fileToRestore.Crc
                        && fileToRestore.Encryption != EncryptionAlgorithm.WinZipAes128
                        && fileToRestore.Encryption != EncryptionAlgorithm.WinZipAes256)
                    {
                        throw new InvalidDataException($"CRC mismatch for entry {fileToRestore.FileName}");
                    }

                    filesRestored.Add(fileDestPath);
                }

            }

            return filesRestored.ToArray();
            
        }

        private string RemoveExtraPaddingFromFileName(string fileName)
        {
            var numChars = 0;
            for (int i = fileName.Length - 1; i >= 0; i--)
            {
                if (fileName[i] == 0)
                {
                    numChars++;
                }
            }

            return fileName.Substring(0, fileName.Length - numChars); 
        }
        /// <summary>
        /// Checks only that the path is non-empty and exists now. The files are opened at save
        /// time, so they must still exist then. Data stays null because the content comes from
        /// disk.
        /// </summary>
        public static FileBackupSection CreateNew(BackupDocument document, BackupContentType dataType, BackupSectionOptions options,string fileOrFolderPath)
        {
            if (string.IsNullOrEmpty(fileOrFolderPath)) throw new ArgumentNullException("fileOrFolderPath");

            if (fileOrFolderPath.Length == 0)
                throw new ArgumentOutOfRangeException("Expected atleast 1 fileOrFolderPath");

            if(!Directory.Exists(fileOrFolderPath) && !File.Exists(fileOrFolderPath))
                throw new FileNotFoundException("File/Folder Not Found",fileOrFolderPath);

            return new FileBackupSection(document)
            {
                Header = new BackupSectionHeader(dataType, options),
                Data = null,
                FolderOrFilePath=fileOrFolderPath
            };
        }

    }
}
