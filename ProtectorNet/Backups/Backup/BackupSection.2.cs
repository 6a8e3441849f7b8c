using System.Xml.Serialization;

using ProtectorNet.Backups.Backup;
using Ionic.Zip;
using System.Security.Cryptography;
using Ionic.Zlib;


namespace ProtectorNet.Backups.Backup
{
}
