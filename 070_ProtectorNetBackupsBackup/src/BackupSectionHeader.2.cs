using ProtectorNet.Client.Model.Enums;

namespace ProtectorNet.Backups.Backup
{
}
