/*
 * Builds a backup archive as a DotNetZip ZipFile and reopens one for restore. When writing, a JSON
 * document header goes into the ".header" entry. Then, for each section, a JSON section header
 * goes into "{ContentType}/.sectionHeader" and the section adds its own content entries. Every
 * stream handed to the zip is kept in readStreamsInUse and disposed only after Save, because the
 * zip reads entry streams at save time. When reading, the ".header" entry gives the list of
 * section types; each type's section header is deserialized and BackupSection.ReadSection builds
 * the section, which keeps using the ZipFile held in readStream until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;
using Ionic.Crc;
using Newtonsoft.Json;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
    /// <summary>
    /// Holds one header and at most one section per content type. Dispose it after writing or
    /// restoring so that open file and zip streams are released.
    /// </summary>
    public sealed class BackupDocument:IBackupDocument,IDisposable
    {
        /// <summary>
        /// AddSection refuses a new section once the count reaches this value, and
        /// GenerateSectionId draws ids from 0 to MaxSections - 1, that is 0..65534.
        /// </summary>
        public const int MaxSections = 65535;

        public IBackupDocumentHeader Header {get;set;}
        /// <summary>
        /// Must stay a List&lt;BackupSection&gt;, because AddSection adds through an 'as' cast to
        /// that type.
        /// </summary>
        public IEnumerable<BackupSection> Sections { get; set; }
        public int SectionCount {
            // Enumerates Sections on every call.
            get { return Sections.Count(); }
        }
        public bool IsValid { get; set; }
        public string ValidationMessage { get; set; }
        public string EncryptionParaphrase { get; set; }
        /// <summary>
        /// Shared by every document; GenerateSectionId draws from it.
        /// </summary>
        private static Random random = null;
        internal static byte[] sectionSeperator;


        /// <summary>
        /// Runs once before the type is first used, so random exists before any id is generated.
        /// </summary>
        static BackupDocument()
        {
            random = new Random();

            var magicNum = (byte)77;
            BackupDocument.sectionSeperator = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                if (i >= 0 && i < 128)
                {
                    sectionSeperator[i] = (byte)i;
                }
                else if (i >= 128 && i < 192)
                {
                    sectionSeperator[i] = magicNum;
                }
                else
                {
                    sectionSeperator[i] = (byte)i;
                }
            }
        }

        /// <summary>
        /// Streams and writers handed to the zip while writing, plus the source stream when
        /// reading. CleanupReadStreams disposes and empties it.
        /// </summary>
        private List<IDisposable> readStreamsInUse=new List<IDisposable>();
        /// <summary>
        /// Set only by OpenFileFromStream. FileBackupSection.RestoreFiles reads its entries, so it
        /// has to stay open until Dispose.
        /// </summary>
        private ZipFile readStream=null;

        internal ZipFile ReadStream
        {
            get { return readStream; }
        }

        internal BackupDocument()
        {
            this.Sections = new List<BackupSection>();
            this.Header = new BackupDocumentHeader();
        }

        internal BackupDocument(DateTime backupTime)
        {
            this.Sections = new List<BackupSection>();
            this.Header = new BackupDocumentHeader() { BackupDate = backupTime };
        }



        /// <summary>
        /// With updateHeader true (building a new document), the content type must not already be
        /// present, the section gets a random identifier unique within the document, and the header
        /// totals are recomputed. OpenFileFromStream passes false, so the header read from the
        /// archive is kept as it is and no id is assigned.
        /// </summary>
        public void AddSection(BackupSection section,bool updateHeader=true)
        {
            if (section == null)throw new ArgumentNullException("section");

            // Throws once 65535 sections exist, before the section is touched.
            if (!(this.SectionCount < BackupDocument.MaxSections))
            {
                throw new InvalidOperationException(string.Format("Maximum Number of Sections has been Reached ({0})", MaxSections));
            }

            // Sections need Document while writing, for the encryption settings and for
            // registering their streams.
            section.Document = this;

            if (updateHeader)
            {
                if (this.Header.SectionTypes.Contains(section.Header.ContentType))
                {
                    throw new InvalidOperationException("Section of this content type already exists");
                }


                // The current section is not in Sections yet, so its own Identifier does not block
                // any drawn value.
                this.Header.SectionTypes.Add(section.Header.ContentType);

                var newSectionID = GenerateSectionId(this.Sections.Select(a => a.Identifier).ToArray());

                section.Identifier = newSectionID;
            }


            (this.Sections as List<BackupSection>).Add(section);

            if(updateHeader) UpdateHeader();

        }

        /// <summary>
        /// Recomputes the stored totals from Sections: identifiers 12 and 300 give NumberofSections
        /// 2 and SectionIdentifierSum 312. IsValid is true only if every section reports IsValid,
        /// and sections stay false until their Validate runs. So call Validate on each section
        /// before adding it, or call this method again afterwards. With no sections, IsValid is
        /// true.
        /// </summary>
        public void UpdateHeader()
        {

            var identifierSum = 0;
            foreach (var section in this.Sections)
            {
                identifierSum += section.Identifier;
            }

            (this.Header as BackupDocumentHeader).NumberofSections = SectionCount;
            (this.Header as BackupDocumentHeader).SectionIdentifierSum = identifierSum;
            (this.Header as BackupDocumentHeader).IsValid = !this.Sections.Where(a => !a.IsValid).Any();
        }

        /// <summary>
        /// Name of the JSON section header entry, for example "SQLRaw/.sectionHeader". The writers
        /// and OpenFileFromStream both use this method, so the names match.
        /// </summary>
        internal static string GetSectionHeaderFileName(BackupContentType contentType)
        {
            return string.Format("{0}/.sectionHeader", contentType);
        }

        /// <summary>
        /// Writes the whole archive to the caller's stream, which is left open for the caller.
        /// </summary>
        public void WriteFileToStream(Stream streamToWriteTo)
        {

            using (var zipFile = new ZipFile())
            {
                // Switches to Zip64 only when sizes or entry counts exceed the classic zip limits.
                zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;


                // ".header" is added first; it carries the list of section types a reader needs.
                WriteDocumentHeader(zipFile);

                foreach (var section in Sections)
                {
                    var serializer = new JsonSerializer();
                    var stream = new MemoryStream();
                    
                    // The MemoryStream must stay open until Save below, since the zip reads entry
                    // streams only then. CleanupReadStreams disposes it afterwards.
                    RegisterReadStreamForCleanup(stream);

                    var sWriter = new StreamWriter(stream);

                    serializer.Serialize(sWriter, section.Header);
                    sWriter.Flush();
                    // Rewind after Flush so the entry starts at the first byte of the JSON, not at
                    // its end.
                    stream.Position = 0;

                    zipFile.AddEntry(GetSectionHeaderFileName(section.Header.ContentType), stream);

                    // The section type adds its own content entries and registers their streams on
                    // this document.
                    section.CreateBackupEntry(zipFile);
                }

                zipFile.Save(streamToWriteTo);

            }

            // Runs only after Save, when the zip has consumed every entry stream. If Save throws,
            // this is skipped and the streams stay listed until Dispose.
            this.CleanupReadStreams();

        }

        /// <summary>
        /// FileMode.Create replaces an existing file at path.
        /// </summary>
        public void WriteFile(string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                WriteFileToStream(fileStream);
            }
        }

        /// <summary>
        /// Same steps as WriteFileToStream, but the archive is saved into memory, copied to an
        /// array and returned as Base64. The whole archive is therefore held in memory several
        /// times over.
        /// </summary>
        public string GetByteString()
        {
            var byteStream = new MemoryStream();
            using (var zipFile = new ZipFile())
            {
                zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;


                WriteDocumentHeader(zipFile);

                foreach (var section in Sections)
                {
                    var serializer = new JsonSerializer();
                    var stream = new MemoryStream();

                    RegisterReadStreamForCleanup(stream);

                    var sWriter = new StreamWriter(stream);

                    serializer.Serialize(sWriter, section.Header);
                    sWriter.Flush();
                    stream.Position = 0;

                    zipFile.AddEntry(GetSectionHeaderFileName(section.Header.ContentType), stream);

                    section.CreateBackupEntry(zipFile);
                }

                zipFile.Save(byteStream);
            }

            var bytes = byteStream.ToArray();

            this.CleanupReadStreams();

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Releases the zip opened for reading, then any streams still registered. Sections of an
        /// opened document cannot restore files after this.
        /// </summary>
        public void Dispose()
        {
            if (readStream != null)
            {
                readStream.Dispose();
            }
            this.CleanupReadStreams();
        }

        /// <summary>
        /// Disposes each registered object and swallows errors, so one failure does not leave the
        /// rest open. The list is then emptied, so a second call does nothing. A writer and its
        /// stream may both be listed; disposing the stream after the writer has closed it is
        /// harmless.
        /// </summary>
        private void CleanupReadStreams()
        {
            foreach (var reader in readStreamsInUse)
            {
                try
                {
                    reader.Dispose();
                }
                catch
                {
                }


            }
            readStreamsInUse.Clear();
        }

        /// <summary>
        /// Entry point for writing. Any encryption scheme other than None needs a non-empty
        /// paraphrase, which later becomes each entry's zip password. A missing backupDate uses the
        /// local time now.
        /// </summary>
        public static BackupDocument CreateNew(Version softwareVersion, BackupCompressionScheme compressionScheme, BackupEncryptionScheme encryptionScheme, string paraphrase = null, DateTime? backupDate = null)
        {
            if (encryptionScheme != BackupEncryptionScheme.None && string.IsNullOrEmpty(paraphrase))
            {
                throw new ArgumentNullException("paraphrase");
            }

            return new BackupDocument()
            {
                Header = new BackupDocumentHeader(softwareVersion, compressionScheme, encryptionScheme)
                {
                    BackupDate = backupDate ?? DateTime.Now,
                    SoftwareVersion = softwareVersion
                },
                EncryptionParaphrase = paraphrase
            };
        }

        /// <summary>
        /// The zip keeps reading from stream, so both are kept on the document and released by
        /// Dispose. Every type listed in the document header needs its "{type}/.sectionHeader"
        /// entry; if one is missing, First throws InvalidOperationException.
        /// </summary>
        public static BackupDocument OpenFileFromStream(Stream stream)
        {
            var zipFile = ZipFile.Read(stream);

            var document = new BackupDocument()
            {
                readStream = zipFile
            };
            document.RegisterReadStreamForCleanup(stream);

            var documentHeader = ReadDocumentHeader(zipFile);

            document.Header = documentHeader;

            foreach (var section in document.Header.SectionTypes)
            {
                IBackupSectionHeader sectionHeader = null;

                var entry =
                    zipFile.Entries.Where(
                        a => a.FileName == BackupDocument.GetSectionHeaderFileName(section)).First();

                var serializer = new JsonSerializer();

                // Copies the entry in 50-byte reads until Read returns 0. A 120-byte header takes
                // reads of 50, 50 and 20, then a final 0.
                var buffer = new byte[50];

                var bytesRead = new List<byte>();
                {
                    var bytesReadCount = 0;
                    using (CrcCalculatorStream csStream = entry.OpenReader())
                    {
                        bytesReadCount = csStream.Read(buffer, 0, buffer.Length);
                        while (bytesReadCount > 0)
                        {
                            bytesRead.AddRange(buffer.Take(bytesReadCount));
                            bytesReadCount = csStream.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
                using (var sectionHeaderStream = new MemoryStream(bytesRead.ToArray()))
                using (var reader = new StreamReader(sectionHeaderStream))
                using (JsonTextReader jReader = new JsonTextReader(reader))
                {
                    // Only ContentType and Options are stored in this JSON.
                    sectionHeader = serializer.Deserialize<BackupSectionHeader>(jReader);
                }

                var backupSection = BackupSection.ReadSection(document, sectionHeader, zipFile);
                // Passing false keeps the header values and type list exactly as read, and the
                // section gets no new identifier.
                document.AddSection(backupSection,false);
            }

            return document;

        }

        /// <summary>
        /// On failure the file is closed before rethrowing. On success the stream belongs to the
        /// returned document.
        /// </summary>
        public static BackupDocument OpenFile(string path)
        {
            var stream = new FileStream(path, FileMode.Open);
            
            try
            {
                return BackupDocument.OpenFileFromStream(stream);
            }
            catch (Exception ex)
            {
                stream.Dispose();
                throw ex;
            }

        }

        /// <summary>
        /// Draws from 0..65534 and tries again on a collision: with used ids {5, 9}, a draw of 9
        /// leads to another draw. Each retry is a recursive call.
        /// </summary>
        static int GenerateSectionId(int[] usedids)
        {

            var next = random.Next(0, BackupDocument.MaxSections);
            if (usedids.Contains(next))
            {//already exists try again
                return GenerateSectionId(usedids);
            }
            return next;
        }

        /// <summary>
        /// Reads the ".header" JSON as UTF-8, with a VersionConverter for SoftwareVersion. With no
        /// ".header" entry, entry is null and the read throws.
        /// </summary>
        private static IBackupDocumentHeader ReadDocumentHeader(ZipFile zipFile)
        {
            var serializer = new JsonSerializer();
            var entry = zipFile.Entries.Where(a => a.FileName == ".header").FirstOrDefault();

            var buffer = new byte[50];

            var bytesRead = new List<byte>();
            {
                var bytesReadCount = 0;
                using (CrcCalculatorStream csStream = entry.OpenReader())
                {
                    bytesReadCount = csStream.Read(buffer, 0, buffer.Length);
                    while (bytesReadCount > 0)
                    {
                        bytesRead.AddRange(buffer.Take(bytesReadCount));
                        bytesReadCount = csStream.Read(buffer, 0, buffer.Length);
                    }
                }
            }

            return JsonConvert.DeserializeObject<BackupDocumentHeader>(Encoding.UTF8.GetString(bytesRead.ToArray()), new VersionConverter());


        }



        /// <summary>
        /// Anything registered here is disposed by the next CleanupReadStreams or by Dispose.
        /// </summary>
        internal void RegisterReadStreamForCleanup(IDisposable stream)
        {
            readStreamsInUse.Add(stream);
        }

        /// <summary>
        /// The header type is a [DataContract], so Newtonsoft writes only its [DataMember]
        /// properties. The writer and stream are both registered because the entry is read at Save
        /// time.
        /// </summary>
        private void WriteDocumentHeader(ZipFile zipFile)
        {
            var serializer = new JsonSerializer();
            var headerStream = new MemoryStream();
            var sWriter = new StreamWriter(headerStream);

            RegisterReadStreamForCleanup(sWriter);
            RegisterReadStreamForCleanup(headerStream);

            serializer.Serialize(sWriter, this.Header);
            sWriter.Flush();
            headerStream.Position = 0;

            zipFile.AddEntry(".header", headerStream);
        }



    }
}
