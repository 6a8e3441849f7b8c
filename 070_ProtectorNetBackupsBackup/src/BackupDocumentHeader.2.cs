namespace ProtectorNet.Backups.Backup
{
}
