/*
 * Serves the update API to SystemAdmin users only. It reads the version list from the update site,
 * compares it with the running assembly's version and adds the update manager's progress. It
 * fetches changelogs from the same site. It hands uploaded update files to the update manager and
 * asks the manager to install one by Guid id. Beyond the injected services and the configured
 * site, the controller keeps no state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common;
using System.Net;
using System.Reflection;
using ProtectorNet.CommonActors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using App.SystemManager.Lang;
using App.SystemManager.UpdateManager;
using Microsoft.Extensions.Configuration;

namespace App.SystemManager.Controllers {
    
    [Authorize(Roles = "SystemAdmin")]
    public class UpdateService : SystemManagerBaseController {

        private readonly IVendorFeatures _vendorFeatures;
        private readonly IUpdateManager _updateManager;
        // The update site, Update:Server in the settings (scheme and host, e.g. http://127.0.0.1:11009);
        // without it the site of the code.
        private readonly string _updateServer;

        public UpdateService(IVendorFeatures vendorFeatures, IUpdateManager updateManager, IConfiguration configuration) {
            _vendorFeatures = vendorFeatures;
            _updateManager = updateManager;
            _updateServer = configuration["Update:Server"];
        }

        /// <summary>
        /// A failed version lookup doesn't fail this request; the response then carries only the
        /// current version and the manager's progress.
        /// </summary>
        [HttpGet("/api/Update")]
        public async Task<IActionResult> QueryVersionDetails() {
            SoftwareVersionResponse versionDetails = await GetSoftwareVersion();

            return new OkObjectResult(new QueryUpdateStatusResponse(versionDetails, _updateManager));
        }
        
        [HttpGet("/api/Update/Changelog/{Release}")]
        public async Task<IActionResult> QueryChangelog([FromRoute] string release) {
            // Only the comparison with release lowers the value, so Release or RELEASE pass but
            // beta must be lower case. The value goes into the file name as given, e.g.
            // VersionType X and beta fetch /content/changelogs/X-beta.md.
            if (release.ToLower() != "release" && release != "beta") throw new ArgumentException($"Release value must be release or beta");
            
            using WebClient webClient = new WebClient();
            // Each request to the update site sends this same User-Agent header.
            webClient.Headers.Add("User-Agent", "Nobody");
            string response = await webClient.DownloadStringTaskAsync($"{_updateServer ?? "https://www.updates.example"}/content/changelogs/{_vendorFeatures.VersionType}-{release}.md");
            
            return new OkObjectResult(response);
        }

        [HttpPost("/api/Update/Upload")]
        public async Task<IActionResult> SaveUpdateFile([FromForm] IFormFile uploadFile) {
            if (uploadFile == null) throw new ArgumentException(SysManager.UpdateFileRequired, nameof(uploadFile));
            
            // The upload stream stays open until Save completes and is disposed when the method
            // returns.
            await using Stream fileStream = uploadFile.OpenReadStream();
            UpdateFile response = await _updateManager.Save(fileStream);

            // A null result from Save marks the file as not a valid update.
            if (response == null) throw new ArgumentException(SysManager.UpdateFileNotValid);
            return Ok(response);
        }

        [HttpPost("/api/Update/Install/{Id}")]
        public async Task<IActionResult> InstallUpdate([FromRoute] Guid id) {
            // Guid.Empty is rejected with the same message as a missing upload.
            if (id == Guid.Empty) throw new ArgumentException(SysManager.UpdateFileRequired, nameof(id));

            await _updateManager.Update(id);
            
            return Ok();
        }

        /// <summary>
        /// Downloads softwareVersions.json, takes the property named after VersionType and maps it
        /// to a SoftwareVersionResponse. A missing property or any exception, including a network
        /// error or a body that isn't a JSON object, yields null.
        /// </summary>
        private async Task<SoftwareVersionResponse?> GetSoftwareVersion() {
            try {
                using WebClient webClient = new WebClient();
                webClient.Headers.Add("User-Agent", "Nobody");
                string response =
                    await webClient.DownloadStringTaskAsync(
                        $"{_updateServer ?? "http://www.updates.example"}/content/softwareVersions.json");
                JObject jObject = JsonConvert.DeserializeObject(response) as JObject;
                JToken? vendorSpecific = jObject.SelectToken(_vendorFeatures.VersionType);
                if (vendorSpecific == null) return null;
                return vendorSpecific.ToObject<SoftwareVersionResponse>();
            }
            catch (Exception) {
                return null;
            }
        }
    }

    /// <summary>
    /// Shape of one vendor entry in softwareVersions.json; the versions stay strings until
    /// QueryUpdateStatusResponse parses them.
    /// </summary>
    public class SoftwareVersionResponse {
        public String ReleaseVersion { get; set; }
        
        public DateTime ReleaseDate { get; set; }
     
        public String BetaVersion { get; set; }
        
        public DateTime BetaDate { get; set; }
    }
    
    public class QueryUpdateStatusResponse {

        public Version CurrentVersion { get; set; }
        
        public Version ReleaseVersion { get; set; }
        
        public DateTime ReleaseDate { get; set; }
        
        public bool ReleaseNewer { get; set; }
        
        public Version BetaVersion { get; set; }
        
        public DateTime BetaDate { get; set; }
        
        public bool BetaNewer { get; set; }
        
        public bool Active { get; set; }
        
        public int Percent { get; set; }
        
        public String Message { get; set; }


        /// <summary>
        /// The current version is that of the assembly holding this code; the progress fields are a
        /// snapshot of the update manager taken at construction.
        /// </summary>
        public QueryUpdateStatusResponse(SoftwareVersionResponse response, IUpdateManager updateManager) {
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            CurrentVersion = assemblyName.Version;

            Active = updateManager.Active;
            Percent = updateManager.Percent;
            Message = updateManager.Message;
            
            // With no version data, or with a version string that Version.TryParse rejects, that
            // channel's fields keep their defaults: a null version, DateTime.MinValue and false.
            if (response != null) {
                Version releaseVersion;
                if (Version.TryParse(response.ReleaseVersion, out releaseVersion)) {
                    ReleaseVersion = releaseVersion;
                    ReleaseDate = response.ReleaseDate;
                    ReleaseNewer = ReleaseVersion > CurrentVersion;
                }

                Version betaVersion;
                // The beta channel is parsed on its own, so a bad beta string leaves the release
                // fields unaffected.
                if (Version.TryParse(response.BetaVersion, out betaVersion)) {
                    BetaVersion = betaVersion;
                    BetaDate = response.BetaDate;
                    BetaNewer = BetaVersion > CurrentVersion;
                }

            }
        }
        
    }
}
