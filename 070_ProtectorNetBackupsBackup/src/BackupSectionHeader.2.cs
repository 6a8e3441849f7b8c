
namespace ProtectorNet.Backups.Backup
{
}
