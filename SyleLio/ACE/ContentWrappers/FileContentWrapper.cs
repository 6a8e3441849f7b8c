namespace ProtectorNet.ACE.ContentWrappers
{
    using System.IO;

    /// <summary>
    ///     A file (an attachment, a camera snapshot) with its name and MIME type. The bytes are
    ///     copied when the wrapper is made, so a stream may be disposed afterwards. Get reads
    ///     "FileName", "MimeType" and "Length".
    /// </summary>
    public class FileContentWrapper : IContentWrapper
    {
        public FileContentWrapper(Stream content, string fileName, string mimeType)
        {
            using (var ms = new MemoryStream())
            {
                content.CopyTo(ms);
                this.Content = ms.ToArray();
            }

            this.FileName = fileName;
            this.MimeType = mimeType;
        }

        public FileContentWrapper(byte[] content, string fileName, string mimeType)
        {
            this.Content = content;
            this.FileName = fileName;
            this.MimeType = mimeType;
        }

        public object Content { get; private set; }

        public string FileName { get; }

        public string MimeType { get; }

        public object Get(string pathToResult)
        {
            switch (pathToResult)
            {
                case nameof(this.FileName): return this.FileName;
                case nameof(this.MimeType): return this.MimeType;
                case "Length": return (this.Content as byte[])?.Length;
                default: return null;
            }
        }

        public void Set(object content)
        {
            this.Content = content;
        }
    }
}
