using System;
using System.IO;
using System.Threading.Tasks;

namespace App.SystemManager.UpdateManager
{
    /// <summary>
    /// Keeps an uploaded software update and installs it, reporting its progress.
    /// </summary>
    public interface IUpdateManager
    {
        bool Active { get; }
        int Percent { get; }
        string Message { get; }
        Task<UpdateFile> Save(Stream updateFile);
        Task Update(Guid updateFileGUID);
    }
}
