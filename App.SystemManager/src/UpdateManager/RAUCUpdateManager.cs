/*
 * Stages and installs RAUC update bundles by running the rauc command-line tool. Save writes an
 * uploaded stream to a temporary .raucb file named by a new GUID and reads its metadata with rauc
 * info. Update later takes that GUID, runs rauc install in the background and returns at once.
 * Progress lines from the installer flow through Proc_OutputDataReceived into the shared Active,
 * Percent, Message and Complete properties and are pushed to every UpdateHub client. A completed
 * install then triggers a reboot through ISystemManager.
 */
using App.SystemManager.Hubs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Native.Abstract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using App.SystemManager.Lang;

namespace App.SystemManager.UpdateManager
{
    public class RAUCUpdateManager : IUpdateManager
    {
        private readonly ILogger<RAUCUpdateManager> _logger;
        private readonly IHubContext<UpdateHub> _hubContext;
        private readonly ISystemManager _systemManager;

        /// <summary>
        /// Active keeps a second install from starting while one runs. Update sets it before the
        /// process starts and clears it after the process exits.
        /// </summary>
        public bool Active { get; private set; }
        public int Percent { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Set only by the output handler, when the installer reports 100% with the message
        /// "Installing done.". It is checked after exit to decide whether to reboot.
        /// </summary>
        public bool Complete { get; private set; }

        public RAUCUpdateManager(ILogger<RAUCUpdateManager> logger, IHubContext<UpdateHub> hubContext, ISystemManager systemManager)
        {
            _logger = logger;
            _hubContext = hubContext;
            _systemManager = systemManager;
        }

        public async Task<UpdateFile> Save(Stream updateFile)
        {
            Guid updateFileGUID = Guid.NewGuid();
            var filePath = GetPath(updateFileGUID);

            // delete all old updaates
            var existingUpdates = Directory.GetFiles(Path.GetTempPath(), "*.raucb");
            // Every earlier .raucb bundle in the temp directory is removed first, so only the
            // newest upload stays on disk.
            foreach (var existing in existingUpdates)
                File.Delete(existing);

            //save file
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {

                    await updateFile.CopyToAsync(stream);
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to save update file");
                // A failed write returns null instead of throwing, so callers must check the
                // result.
                return null;
            }

            try
            {
                // Metadata comes from rauc info. Version.Parse throws on a missing or malformed
                // version string; that lands in the catch below, which deletes the just-saved
                // file.
                var details = await GetUpdateDetails(filePath);
                return new UpdateFile
                {
                    Id = updateFileGUID,
                    Size = updateFile.Length,
                    Version = Version.Parse(details.Version),
                    Build = details.Build,
                    Vendor = details.Description,
                };
            }
            catch (Exception ex)
            {
                File.Delete(filePath);
                _logger.LogError(ex, "Unable to parse uploaded update file");
                return null;
            }
        }

        public Task Update(Guid updateFileGUID)
        {
            var filePath = GetPath(updateFileGUID);

            if (Active)
                throw new InvalidOperationException(SysManager.UpdateAlreadyActive);
            if (!File.Exists(filePath))
                throw new ArgumentException(SysManager.UpdateFileNotFound, "updateFileGUID");

            Active = true;
            Percent = 0;
            Message = string.Empty;

            // The install runs on a separate task while this method returns a completed task at
            // once. Callers follow progress through the properties or the "updateStatus" hub
            // messages, not by awaiting.
            Task task = Task.Factory.StartNew(async () =>
            {
                using (Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "rauc",
                        WorkingDirectory = "/usr/bin", 
                        ArgumentList = { "install", filePath },
                        RedirectStandardOutput = true
                    }
                })
                {
                    // The handler is attached before Start and BeginOutputReadLine is called after
                    // it, so each progress line is routed to Proc_OutputDataReceived.
                    proc.OutputDataReceived += Proc_OutputDataReceived;

                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.WaitForExit();

                    Active = false;

                    // The reboot happens only if the output included the completion line.
                    if (Complete)
                        await _systemManager.Reboot();
                }
                
            });
            return Task.CompletedTask;
        }

        public async Task<UpdateFileDetails> GetUpdateDetails(string filePath)
        {
            using (Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "rauc",
                    WorkingDirectory = "/usr/bin",
                    ArgumentList = { "info", "--output-format=json", filePath },
                    RedirectStandardOutput = true
                }
            })
            {
                proc.Start();
                using(var procOutput = proc.StandardOutput)
                {
                    // The whole standard output is read before deserialising, since rauc info is
                    // asked to print a single JSON document.
                    return JsonConvert.DeserializeObject<UpdateFileDetails>(await procOutput.ReadToEndAsync());
                }
            }
        }

        public string GetPath(Guid guid)
        {
            return Path.Combine(Path.GetTempPath(), $"{guid}.raucb");
        }

        private async void Proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // A line such as "45% Copying image" splits into "45" and " Copying image", giving
                // Percent 45 and Message "Copying image". Lines without a '%' or with a
                // non-numeric prefix are ignored. When the output stream closes e.Data is null,
                // and the resulting exception is caught and logged.
                var split = e.Data.Split('%');
                if(split.Length > 1 && int.TryParse(split[0].Trim(), out int percent))
                {
                    Percent = percent;
                    Message = split[1].Trim();

                    if (Percent == 100 && Message == "Installing done.")
                        Complete = true;

                    // The broadcast is not awaited, so the handler returns without waiting for
                    // delivery to clients.
                    _ = _hubContext.Clients.All.SendAsync("updateStatus", new
                    {
                        Percent = percent,
                        Message = split[1].Trim()
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error parsing install output: {0}", ex.Message);
            }    
        }

        /// <summary>
        /// Mirrors the JSON that rauc info prints. Save reads Version, Build and Description, and
        /// the last one is stored as UpdateFile.Vendor.
        /// </summary>
        public class UpdateFileDetails
        {
            public string Compatiable { get; set; }
            public string Version { get; set; }
            public string Description { get; set; }
            public string Build { get; set; }
            public List<UpdateImage> Images { get; set; }

            public class UpdateImage
            {
                public ImageDetails RootFS { get; set; }

                public class ImageDetails
                {
                    public string Variant { get; set; }
                    public string Filename { get; set; }
                    public string Checksum { get; set; }
                    public int Size { get; set; }
                }
            }
        }
    }

    /// <summary>
    /// Result returned by Save. Id is the GUID later passed to Update to locate the staged bundle.
    /// </summary>
    public class UpdateFile
    {
        public Guid Id { get; set; }
        public long Size { get; set; }
        public Version Version { get; set; }
        public string Vendor { get; set; }
        public string Build { get; set; }
    }
}
