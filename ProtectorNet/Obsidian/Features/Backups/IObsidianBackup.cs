/*
 * Uploads a tenant's backup data to a storage container given by a SAS URI and a container name: a
 * new backup, one already at a path, or a migrator string.
 */
using System;
using System.Threading.Tasks;


namespace ProtectorNet.Obsidian.Features.Backups;

   public interface IObsidianBackup
   {
      public Task UploadNewBackup(Guid tenantId, string sasURI, string containerName);
      public Task UploadCreatedBackup(Guid tenantId, string path, string sasURI, string containerName);
      public Task UploadDataMigrator(Guid tenantId, string sasURI, string containerName, string migratorString);
   }
