/*
 * Registers paths, each tied to a tenant id, and starts watching them asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.FileWatcher;

   public interface IFileWatcher
   {
      void AddWatcher(string path, Guid tenantId);
      Task Start();
   }
