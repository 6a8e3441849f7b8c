/*
 * A stored file as the file storages hand it back: its content stream with its name, content type,
 * ETag and last modified time in UTC ticks, as far as the backend knows them.
 */
using System.IO;

namespace ProtectorNet.Storage.Models
{
    public class BlobDto
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ETag { get; set; }
        public long Ticks { get; set; }
        public Stream Content { get; set; }
    }
}
