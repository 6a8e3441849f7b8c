using System.Xml.Serialization;
using ProtectorNet.Client.Model.Enums;

using ProtectorNet.Backups.Backup;
using Ionic.Zip;
using System.Security.Cryptography;
using Ionic.Zlib;


namespace ProtectorNet.Backups.Backup
{
}
