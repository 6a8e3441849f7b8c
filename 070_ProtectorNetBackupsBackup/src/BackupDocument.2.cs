using Ionic.Zip;
using Ionic.Zlib;
using Ionic.Crc;
using Newtonsoft.Json;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
}
