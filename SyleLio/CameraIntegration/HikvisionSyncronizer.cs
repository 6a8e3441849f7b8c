/*
 * Synchronizes one tenant's camera records with the proxied input channels of a recorder over
 * ISAPI, including model details, PTZ abilities and presets. SyncronizeCameras sets the
 * process-wide certificate check, opens the tenant database, and loads both the channel list and
 * the channel status list. For each channel it asks HikvisionISAPI whether PTZ is supported and,
 * if so, fetches the channel's presets. It then creates a new camera or updates the one whose
 * SourceId matches, reconciling its stored presets. Cameras not stamped with this run's sync id
 * are flagged as failed at the end.
 */
namespace ProtectorNet.CameraIntegration
{
    using Microsoft.Extensions.Logging;
    using ProtectorNet.Cameras.Abstract;
    using ProtectorNet.Utilities;
    public class HikvisionSyncronizer : ICameraSyncronizer
    {
        private readonly MultiTenant.Database.ITenantDatabaseLocator _dbLocator;

        private readonly Microsoft.Extensions.Logging.ILogger<HikvisionSyncronizer> _log;
        private readonly DateHelpers.ITimeProvider _timeProvider;

        public HikvisionSyncronizer(Microsoft.Extensions.Logging.ILogger<HikvisionSyncronizer> log, MultiTenant.Database.ITenantDatabaseLocator dbLocator, DateHelpers.ITimeProvider timeProvider)
        {
            this._log = log;
            this._dbLocator = dbLocator;
            this._timeProvider = timeProvider;
        }

        public bool SupportsGroups => false;

        /// <summary>
        /// This throws NotSupportedException for every call, and SupportsGroups returns false to
        /// match.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            throw new NotSupportedException();
        }

        // Cameras
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string>? groups = null)
        {
            // This replaces the ServicePointManager callback for the whole process, not only for
            // this integrator. Server certificates are then accepted only when there are no SSL
            // policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, e, f, @as) => @as == System.Net.Security.SslPolicyErrors.None;
            // This single id is stamped on each camera seen in this run, and the final loop uses
            // it to find the cameras that the recorder did not report.
            var syncId = Guid.NewGuid().ToString();
            this._log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                using (var db = await this._dbLocator.LocateDatabase(tenantId))
                {
                    var api = new Cameras.Hikvision.HikvisionISAPI(integrator);
                    var deviceList = await GetDeviceList(integrator);
                    // Both lists are fetched before the loop, so if either request fails the run
                    // ends as InternalError before any camera is added or changed.
                    var statusList = await GetDeviceStatusList(integrator);

                    foreach (var syncCam in deviceList.InputProxyChannels)
                    {
                        // Abilities start at NONE and the preset list starts empty, so a channel
                        // without PTZ gets no abilities and, if the camera is new, no presets.
                        var abilities = Cameras.Abstract.Enums.CameraAbilities.NONE;

                        var presets = new List<Cameras.Hikvision.DTOs.PTZPreset>();
                        // PTZ support is checked per channel through the ISAPI helper, using the
                        // channel id as text. This means each channel costs at least one extra
                        // device request.
                        if (await api.SupportsPTZ(syncCam.id.ToString()))
                        {
                            // PTZ support grants pan, tilt, zoom and preset together; no finer
                            // check is made.
                            abilities = Cameras.Abstract.Enums.CameraAbilities.PTZ_PAN | Cameras.Abstract.Enums.CameraAbilities.PTZ_TILT | Cameras.Abstract.Enums.CameraAbilities.PTZ_ZOOM | Cameras.Abstract.Enums.CameraAbilities.PTZ_PRESET;
                            var list = await api.GetPresets(syncCam.id.ToString());
                            presets = list;
                        }

                        // The as cast returns null when an associated camera is not a
                        // ThirdPartyCamera, and the channel is then added as a new camera. With
                        // duplicate SourceIds, the first match wins.
                        var matchingDbCamera = integrator.AssociatedCameras.Where(a => a.SourceId == syncCam.id.ToString()).FirstOrDefault() as Db.ThirdPartyCamera;

                        if (matchingDbCamera is null)
                        {
                            // A new camera starts as UNAUTHED, and an empty channel name falls
                            // back to the source IP address. Only the presets marked Enabled are
                            // copied onto it.
                            db.AllCameras.Add(new Db.ThirdPartyCamera()
                            {
                                Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.sourceInputPortDescriptor.ipAddress : syncCam.name.Sanitize(),
                                CameraIntegrator = integrator as Db.CameraIntegrator,
                                PartitionId = integrator.PartitionId,
                                LastSynced = _timeProvider.Now(),
                                SyncFailed = false,
                                LastSyncId = syncId,
                                CameraState = Cameras.Abstract.Enums.CameraStates.UNAUTHED,
                                SourceId = syncCam.id.ToString(),
                                SourceAddr = syncCam.sourceInputPortDescriptor.ipAddress,
                                Model = syncCam.sourceInputPortDescriptor.model,
                                FirmwareVersion = syncCam.sourceInputPortDescriptor.firmwareVersion,
                                SerialNumber = syncCam.sourceInputPortDescriptor.serialNumber,
                                Abilities = abilities,
                                PTZPresets = presets.Where(e => e.Enabled).Select(e => new Db.CameraPreset() { Name = e.Name, SourceId = e.Id, CreatedOn = DateTime.UtcNow, LastUpdated = DateTime.UtcNow }).ToList()
                            });
                        }
                        else
                        {
                            matchingDbCamera.Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.sourceInputPortDescriptor.ipAddress : syncCam.name.Sanitize();
                            matchingDbCamera.LastSynced = _timeProvider.Now();
                            matchingDbCamera.SyncFailed = false;
                            matchingDbCamera.LastSyncId = syncId;
                            // A matched camera is set to AUTHED here, whereas a camera added in
                            // the branch above starts as UNAUTHED.
                            matchingDbCamera.CameraState = Cameras.Abstract.Enums.CameraStates.AUTHED;
                            matchingDbCamera.SourceId = syncCam.id.ToString();
                            matchingDbCamera.SourceAddr = syncCam.sourceInputPortDescriptor.ipAddress;
                            matchingDbCamera.Model = syncCam.sourceInputPortDescriptor.model;
                            matchingDbCamera.FirmwareVersion = syncCam.sourceInputPortDescriptor.firmwareVersion;
                            matchingDbCamera.SerialNumber = syncCam.sourceInputPortDescriptor.serialNumber;
                            // Abilities are overwritten on every run, so a camera that no longer
                            // reports PTZ drops to NONE. Its stored presets stay as they are,
                            // because the reconciliation block below is skipped.
                            matchingDbCamera.Abilities = abilities;

                            if (abilities.HasFlag(Cameras.Abstract.Enums.CameraAbilities.PTZ_PRESET))
                            {
                                // Stored presets whose SourceId the device no longer reports are
                                // collected first. For example, with stored presets 1, 2 and 3 and
                                // device presets 2, 3 and 4, preset 1 is collected.
                                var missingPresets = matchingDbCamera.PTZPresets.Where(e => !presets.Any(f => f.Id == e.SourceId)).ToList();

                                // The ToList above takes a snapshot, so removing items here does
                                // not change the sequence being iterated.
                                foreach (var missing in missingPresets)
                                    matchingDbCamera.PTZPresets.Remove(missing);

                                // Presets with an unknown id are added and known ones are renamed,
                                // so in the example preset 4 is added and presets 2 and 3 take the
                                // device's names. Enabled is not checked on this path.
                                foreach (var preset in presets)
                                {
                                    var existing = matchingDbCamera.PTZPresets.FirstOrDefault(e => e.SourceId == preset.Id);
                                    if (existing == default)
                                        matchingDbCamera.PTZPresets.Add(new Db.CameraPreset() { Name = preset.Name, SourceId = preset.Id, CreatedOn = DateTime.UtcNow, LastUpdated = DateTime.UtcNow });
                                    else
                                        existing.Name = preset.Name;
                                }
                            }
                        }
                    }

                    foreach (var camera in integrator.AssociatedCameras)
                    {
                        // An associated camera whose LastSyncId differs from this run's id was not
                        // among the reported channels, so it is flagged SyncFailed.
                        if (camera.LastSyncId != syncId)
                            camera.SyncFailed = true;
                    }

                    return new SyncronizerResult()
                    {
                        Integrator = integrator,
                        SyncId = syncId
                    };
                }
            }
            catch (SyncronizeFailedException ex)
            {
                // A SyncronizeFailedException is rethrown without being wrapped again.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other error, including failures from HikvisionISAPI, HTTP or XML
                // deserialization, is wrapped with the message InternalError and keeps the
                // original exception as its inner exception.
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// This sends a GET request for the proxied input channels using Digest authentication. The
        /// stored password is base64 text, so it is decoded and read as UTF-8 before use.
        /// </summary>
        private async Task<Cameras.Hikvision.DTOs.InputProxyChannelList> GetDeviceList(IThirdPartyCameraIntegrator integrator)
        {
            var request = System.Net.WebRequest.Create(integrator.Address + "/ISAPI/ContentMgmt/InputProxy/channels");

            request.Method = "GET";
            var credCache = new System.Net.CredentialCache();
            credCache.Add(new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority)), "Digest", new System.Net.NetworkCredential(integrator.Username, System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(integrator.Password))));
            request.Credentials = credCache;

            var ser = new System.Xml.Serialization.XmlSerializer(typeof(Cameras.Hikvision.DTOs.InputProxyChannelList));
            var response = await request.GetResponseAsync();
            using (var reader = new System.Xml.XmlTextReader(response.GetResponseStream()))
            {
                // With namespaces off, namespaced response elements still bind to the DTO's root.
                // A null resolver leaves external DTDs and entities unresolved.
                reader.Namespaces = false;
                reader.XmlResolver = null;
                return (Cameras.Hikvision.DTOs.InputProxyChannelList)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// This makes the same authenticated request as GetDeviceList, but to the channel status
        /// path, and deserializes the response into the status list DTO.
        /// </summary>
        private async Task<Cameras.Hikvision.DTOs.InputProxyChannelStatusList> GetDeviceStatusList(IThirdPartyCameraIntegrator integrator)
        {
            var request = System.Net.WebRequest.Create(integrator.Address + "/ISAPI/ContentMgmt/InputProxy/channels/status");

            request.Method = "GET";
            var credCache = new System.Net.CredentialCache();
            credCache.Add(new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority)), "Digest", new System.Net.NetworkCredential(integrator.Username, System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(integrator.Password))));
            request.Credentials = credCache;

            var ser = new System.Xml.Serialization.XmlSerializer(typeof(Cameras.Hikvision.DTOs.InputProxyChannelStatusList));
            var response = await request.GetResponseAsync();
            using (var reader = new System.Xml.XmlTextReader(response.GetResponseStream()))
            {
                reader.Namespaces = false;
                reader.XmlResolver = null;
                return (Cameras.Hikvision.DTOs.InputProxyChannelStatusList)ser.Deserialize(reader);
            }
        }
    }
}
