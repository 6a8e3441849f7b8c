/*
 * Exposes HTTP endpoints that report the status of each controller returned by the service
 * manager, read and write the server and dealer settings held by the multi-tenant configuration
 * manager, start, stop or restart a service chosen by category, and ask the system manager to
 * reboot or reset to factory. Reads need any authenticated user, while every change needs the
 * SystemAdmin role. Each service action fetches a fresh list from GetServices and acts on the
 * first controller whose Category matches the route value.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using App.SystemManager.Lang;
using CommonValidators;
using System.ComponentModel.DataAnnotations;

namespace App.SystemManager.Controllers {
    /// <summary>
    /// All state is the injected collaborators, so an instance holds nothing between requests
    /// beyond what those objects keep.
    /// </summary>
    public class SystemService : SystemManagerBaseController {
        public const string WebServiceName = "ProtectorWebServer";
        
        public const string SqlServicePrefix = "MSSQL$";

        private readonly ILogger<SystemService> _logger;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly WebServerOptions _webServerOptions;
        private readonly IPathLocator _pathLocator;
        private readonly ISettingsManager _settingsManager;
        private readonly ISystemManager _systemManager;
        private readonly IServiceManager _serviceManager;

        public SystemService(ILogger<SystemService> logger,
            IMultiTenantConfigurationManager multiTenantConfigurationManager, WebServerOptions options, 
            IPathLocator pathLocator, ISettingsManager settingsManager, ISystemManager systemManager, 
            IServiceManager serviceManager) {
            _logger = logger;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _webServerOptions = options;
            _pathLocator = pathLocator;
            _settingsManager = settingsManager;
            _systemManager = systemManager;
            _serviceManager = serviceManager;
        }
            
        [Authorize]
        [HttpGet("/api/SystemInfo")]
        public async Task<SystemInfoResponse> QueryServiceStatus() {
            // Statuses are awaited one after another in list order, so the request takes the sum
            // of all GetStatus calls, and an exception from any one fails the whole response.
            List<ServiceStatusDetails> serviceList = new List<ServiceStatusDetails>();

            List<IServiceController> services = _serviceManager.GetServices();
            foreach (IServiceController service in services) {
                serviceList.Add(new ServiceStatusDetails {
                    Id = service.Id,
                    Name = service.Name,
                    ServiceType = service.Category,
                    Status = await service.GetStatus()
                });
            }
             
            // With no controllers, Services is an empty list rather than null.
            return new SystemInfoResponse {
                Services = serviceList
            };
        }
        
        
        [Authorize]
        [HttpGet("/api/SystemInfo/Settings")]
        public ActionResult<SystemSettings> QuerySystemInfo() {
            // ConnectionString is filled only when the caller is in SystemAdmin and is null for
            // everyone else; WebPort comes from the web server options, not the configuration
            // manager.
            return Ok(new SystemSettings {
                ServerAddress = _multiTenantConfigurationManager.ServerAddress,
                DealerName = _multiTenantConfigurationManager.DealerName,
                DealerPhone = _multiTenantConfigurationManager.DealerPhone,    
                DealerEmail = _multiTenantConfigurationManager.DealerEmail,
                DealerSite = _multiTenantConfigurationManager.DealerSite,
                ConnectionString = User.IsInRole("SystemAdmin") ? _webServerOptions.ConnectionString : null,
                WebPort = _webServerOptions.Port
            });
        }


        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/SystemInfo/Settings")]
        public async Task<GenericResponse> SetSystemSettings(SetSystemSettings request) {
            // Each field is copied as sent, so a null in the request overwrites the stored value;
            // ConnectionString and WebPort in the request are not applied here.
            _multiTenantConfigurationManager.ServerAddress = request.ServerAddress;
            _multiTenantConfigurationManager.DealerName = request.DealerName;
            _multiTenantConfigurationManager.DealerSite = request.DealerSite;
            _multiTenantConfigurationManager.DealerPhone = request.DealerPhone;
            _multiTenantConfigurationManager.DealerEmail = request.DealerEmail;

            // The values are assigned before Save, so if Save fails the manager keeps them in
            // memory without persisting them.
            await _multiTenantConfigurationManager.Save();
            
            return new GenericResponse();
        }

        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/SystemInfo/StartService/{ServiceType}")]
        public async Task<ServiceResponse> StartService([FromRoute] ServiceCategory serviceType) {
            List<IServiceController> services = _serviceManager.GetServices();
            // If several controllers share a category, only the first in GetServices order is
            // started.
            IServiceController service = services.FirstOrDefault(e => e.Category == serviceType);
            // An unknown category becomes an InvalidOperationException carrying the localized
            // ServiceInvalid text.
            if (service == null) throw new InvalidOperationException(SysManager.ServiceInvalid);
            
            await service.Start();
            
            return new ServiceResponse();
        }
        
        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/SystemInfo/StopService/{ServiceType}")]
        public async Task<ServiceResponse> StopService([FromRoute] ServiceCategory serviceType) {
            List<IServiceController> services = _serviceManager.GetServices();
            // Same lookup as StartService: first match by category, or the ServiceInvalid
            // exception.
            IServiceController? service = services.FirstOrDefault(e => e.Category == serviceType);
            if (service == null) throw new InvalidOperationException(SysManager.ServiceInvalid);
            await service.Stop();
            return new ServiceResponse();
        }
        
        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/SystemInfo/RestartService/{ServiceType}")]
        public async Task<ServiceResponse> RestartService([FromRoute] ServiceCategory serviceType) {
            List<IServiceController> services = _serviceManager.GetServices();
            // Same lookup again; Restart is left entirely to the matched controller.
            IServiceController? service = services.FirstOrDefault(e => e.Category == serviceType);
            if (service == null) throw new InvalidOperationException(SysManager.ServiceInvalid);
            await service.Restart();
            return new ServiceResponse();
        }
        
        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/SystemInfo/DoReboot")]
        public async Task<ActionResult<DoRebootResponse>> RebootServer() {
            // The same literal 5 is passed to Reboot and reported as Timer, so the two must be
            // changed together.
            await _systemManager.Reboot(5);
            return Ok(new DoRebootResponse(5));
        }
        
        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/System/ResetToFactory")]
        public async Task<IActionResult> ResetToFactory() {
            // Passes true to ResetToFactory and returns an empty 200 once that call has completed.
            await _systemManager.ResetToFactory(true);
            return Ok();
        }
    }

    /// <summary>
    /// One entry per controller in SystemInfoResponse; ServiceType carries the controller's
    /// Category.
    /// </summary>
    public class ServiceStatusDetails {
        public String Id { get; set; }
        
        public ServiceCategory ServiceType { get; set; }
        
        public String Name { get; set; }
        
        public ServiceStatus Status { get; set; }
    }
    
    public class SystemInfoResponse {
        public List<ServiceStatusDetails> Services { get; set; }
    }

    /// <summary>
    /// DoRebootRequest.Timeout is never read by RebootServer, which always uses 5.
    /// </summary>
    public class DoRebootRequest {
        public int? Timeout { get; set; }
    }

    /// <summary>
    /// The parameterless constructor leaves Timer at 0 and lets serializers create an instance; the
    /// other sets Timer directly.
    /// </summary>
    public class DoRebootResponse {
        public int Timer { get; set; }

        public DoRebootResponse() {
        }

        public DoRebootResponse(int timer) {
            Timer = timer;
        }
    }
    
    public class DoShutdownRequest {
        public int? Timeout { get; set; }
    }

    /// <summary>
    /// Same shape as DoRebootResponse: Timer is 0 unless set through the constructor.
    /// </summary>
    public class DoShutdownResponse {
        public int Timer { get; set; }

        public DoShutdownResponse() {
        }

        public DoShutdownResponse(int timer) {
            Timer = timer;
        }
    }
    
    /// <summary>
    /// Empty body returned by start, stop and restart once the controller call has finished.
    /// </summary>
    public class ServiceResponse {
    }

    /// <summary>
    /// Used as the POST body for settings, so it accepts ConnectionString and WebPort even though
    /// SetSystemSettings ignores them.
    /// </summary>
    public class SetSystemSettings : SystemSettings {
    }
    /// <summary>
    /// The validation attributes apply to SetSystemSettings too because it inherits every property.
    /// </summary>
    public class SystemSettings {
        /// <summary>
        /// ServerAddress may be at most 64 characters; a null value passes.
        /// </summary>
        [StringLength(64)] 
        public String ServerAddress { get; set; }
        
        /// <summary>
        /// DealerName may not contain any of the listed punctuation characters.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public String DealerName { get; set; }
        
        /// <summary>
        /// DealerPhone must be exactly 10 characters; StringLength lets a null value pass.
        /// </summary>
        [StringLength(10, MinimumLength = 10)]
        public String DealerPhone { get; set; }
        
        /// <summary>
        /// DealerSite is limited only in length, with no format check.
        /// </summary>
        [StringLength(255)]
        public String DealerSite { get; set; }
        
        /// <summary>
        /// DealerEmail must be at most 255 characters and look like an address; EmailAddress also
        /// lets null pass.
        /// </summary>
        [StringLength(255)]
        [EmailAddress]
        public String DealerEmail { get; set; }
        
        /// <summary>
        /// Set only on reads and only for SystemAdmin callers.
        /// </summary>
        public String ConnectionString { get;  set; }
        
        /// <summary>
        /// Reported from the web server options; changing it here has no effect on the server.
        /// </summary>
        public int WebPort { get; set; }
    }
}
