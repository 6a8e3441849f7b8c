/*
 * Connects an assistant service, reached over a SignalR client connection, to this product's REST
 * API and its notification hub. StartAsync registers two handlers on that connection. Streamed
 * assistant messages are relayed unchanged as "openai" events to one administrator's hub group.
 * Function-call requests are looked up by name in functionMap and run against the tenant's API
 * using a signing key stored per administrator. MethodHandler rewrites the shared WebAddress field
 * from the tenant's first customer row on every dispatch. Outcomes reach the browser through hub
 * events and reach the assistant run through SendResponseToOpenAIRun.
 */
using ProtectorNet.Db;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.RealTime;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using System.Reflection.Metadata;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.NCE;
using System.Net.Http.Json;
using ProtectorNet.DateHelpers;
using System.Text.Json;
using System;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Obsidian.Features.OpenAI
{
    public partial class OpenAIHandler : IObsidianFeature
    {
        /// <summary>
        /// Always reports the OpenAI vendor flag for this feature, whatever the tenant.
        /// </summary>
        public VendorFeatureFlags? FeatureFlag => VendorFeatureFlags.OpenAI;
        /// <summary>
        /// Assigned only in StartAsync, so it stays null until StartAsync has run.
        /// </summary>
        private ObsidianSignalRClientV2 _signalRClient; 

        protected readonly IHubContext<NotificationHub> _rtCommunicator;
        private readonly HttpClient _httpClient;
        private readonly OpenAIArgsMapper _openAIArgsMapper;
        private readonly IOpenAISignInKeyStore _openAISignInKeyStore;
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly ObsidianHTTPClient _obsidianHTTPClient;
        private readonly LinkCredentialStore _linkCredentialStore;
        /// <summary>
        /// Keys are matched against OpenAIMethodResponse.FunctionName with the default
        /// case-sensitive string comparer, so "List_Users" does not find "list_users" and falls
        /// through to the "No action named" reply. Each delegate receives the raw JSON argument
        /// string, tenant id, administrator id, auth token and tool call id.
        /// </summary>
        private readonly Dictionary<string, Func<string, Guid, int, string, string, Task>> functionMap;
        public string Name => "OpenAI";
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Instance state rather than a local: it holds the address of whichever tenant the most
        /// recent MethodHandler call resolved, and every call on this instance overwrites it.
        /// </summary>
        private string WebAddress;

        private const int TokenExhaustionBuffer = 10000;

        // The hub group of one administrator of a tenant, which NotificationHub joins on connect.
        private IClientProxy AdministratorClients(Guid tenantId, int administratorId) =>
            _rtCommunicator.Clients.Group($"tenant::{tenantId}::direct::administrator::{administratorId}");

        /// <summary>
        /// Stores the injected services, builds a private HttpClient that asks for JSON, and fills
        /// functionMap once, so the set of callable actions is fixed for the handler's lifetime.
        /// </summary>
        public OpenAIHandler(IHubContext<NotificationHub> rtCommunicator,
            IOpenAISignInKeyStore openAISignInKeyStore,
            ITenantDatabaseLocator tenantDatabaseLocator, ObsidianHTTPClient obsidianHttpClient,
            LinkCredentialStore linkCredentialStore, WebServerOptions webServerOptions)
        {
            _rtCommunicator = rtCommunicator;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _obsidianHTTPClient = obsidianHttpClient;
            _linkCredentialStore = linkCredentialStore;
            _webServerOptions = webServerOptions;

            // UseProxy = false makes requests from this client go out directly rather than through
            // a configured system proxy.
            _httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ((sender, cert, chain, sslPolicyErrors) => true),
                UseProxy = false
            });

            // Every request sent through _httpClient carries an Accept header of application/json.
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            _openAIArgsMapper = new OpenAIArgsMapper();
            _openAISignInKeyStore = openAISignInKeyStore;
            _linkCredentialStore = linkCredentialStore;
            // Every entry forwards all five arguments unchanged to a method of the same shape, so
            // adding an action means adding a key here plus a method with that signature.
            functionMap = new()
            {
                ["add_user"] = (args, tenantId, administratorId, authToken, toolCallId) => AddUserToOdyssey(args, tenantId, administratorId, authToken, toolCallId),
                ["add_credentials"] = (args, tenantId, administratorId, authToken, toolCallId) => AddCredentialsToUser(args, tenantId, administratorId, authToken, toolCallId),
                ["get_user_activity_report"] = (args, tenantId, administratorId, authToken, toolCallId) => GenerateUserActivityReport(args, tenantId, administratorId, authToken, toolCallId),
                ["get_door_activity_report"] = (args, tenantId, administratorId, authToken, toolCallId) => GenerateDoorActivityReport(args, tenantId, administratorId, authToken, toolCallId),
                ["add_mobile_credentials"] = (args, tenantId, administratorId, authToken, toolCallId) => AddMobileCredentialsForUser(args, tenantId, administratorId, authToken, toolCallId),
                ["add_user_and_credentials"] = (args, tenantId, administratorId, authToken, toolCallId) => AddUserAndCredentials(args, tenantId, administratorId, authToken, toolCallId),
                ["add_one_time_door_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => AddDoorOTRSchedule(args, tenantId, administratorId, authToken, toolCallId),
                ["get_camera_activity_report"] = (args, tenantId, administratorId, authToken, toolCallId) => GenerateCameraActivityReport(args, tenantId, administratorId, authToken, toolCallId),
                ["get_system_overview"] = (args, tenantId, administratorId, authToken, toolCallId) => GetSystemOverview(args, tenantId, administratorId, authToken, toolCallId),
                ["list_reference_data"] = (args, tenantId, administratorId, authToken, toolCallId) => ListReferenceData(args, tenantId, administratorId, authToken, toolCallId),

                // 1] User management
                ["list_users"] = (args, tenantId, administratorId, authToken, toolCallId) => ListUsers(args, tenantId, administratorId, authToken, toolCallId),
                ["get_user"] = (args, tenantId, administratorId, authToken, toolCallId) => GetUser(args, tenantId, administratorId, authToken, toolCallId),
                ["update_user"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateUser(args, tenantId, administratorId, authToken, toolCallId),
                ["update_user_apgs"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateUserApgs(args, tenantId, administratorId, authToken, toolCallId),

                // 2] Access privilege groups
                ["list_apgs"] = (args, tenantId, administratorId, authToken, toolCallId) => ListApgs(args, tenantId, administratorId, authToken, toolCallId),
                ["get_apg"] = (args, tenantId, administratorId, authToken, toolCallId) => GetApg(args, tenantId, administratorId, authToken, toolCallId),
                ["add_apg"] = (args, tenantId, administratorId, authToken, toolCallId) => AddApg(args, tenantId, administratorId, authToken, toolCallId),
                ["update_apg"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateApg(args, tenantId, administratorId, authToken, toolCallId),
                ["update_apg_devices"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateApgDevices(args, tenantId, administratorId, authToken, toolCallId),

                // 3] Timezones (schedules)
                ["list_schedules"] = (args, tenantId, administratorId, authToken, toolCallId) => ListSchedules(args, tenantId, administratorId, authToken, toolCallId),
                ["get_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => GetSchedule(args, tenantId, administratorId, authToken, toolCallId),
                ["add_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => AddSchedule(args, tenantId, administratorId, authToken, toolCallId),
                ["update_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateSchedule(args, tenantId, administratorId, authToken, toolCallId),

                // 4] Holidays
                ["list_holidays"] = (args, tenantId, administratorId, authToken, toolCallId) => ListHolidays(args, tenantId, administratorId, authToken, toolCallId),
                ["add_holiday"] = (args, tenantId, administratorId, authToken, toolCallId) => AddHoliday(args, tenantId, administratorId, authToken, toolCallId),
                ["update_holiday"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateHoliday(args, tenantId, administratorId, authToken, toolCallId),
                ["assign_holiday_to_group"] = (args, tenantId, administratorId, authToken, toolCallId) => AssignHolidayToGroup(args, tenantId, administratorId, authToken, toolCallId),

                // 5] Doors
                ["list_doors"] = (args, tenantId, administratorId, authToken, toolCallId) => ListDoors(args, tenantId, administratorId, authToken, toolCallId),
                ["get_door"] = (args, tenantId, administratorId, authToken, toolCallId) => GetDoor(args, tenantId, administratorId, authToken, toolCallId),
                ["update_door"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateDoor(args, tenantId, administratorId, authToken, toolCallId),
                ["pulse_door"] = (args, tenantId, administratorId, authToken, toolCallId) => PulseDoor(args, tenantId, administratorId, authToken, toolCallId),
                ["override_door"] = (args, tenantId, administratorId, authToken, toolCallId) => OverrideDoor(args, tenantId, administratorId, authToken, toolCallId),
                ["resume_door"] = (args, tenantId, administratorId, authToken, toolCallId) => ResumeDoor(args, tenantId, administratorId, authToken, toolCallId),

                // 6] Elevators / floors
                ["list_elevators"] = (args, tenantId, administratorId, authToken, toolCallId) => ListElevators(args, tenantId, administratorId, authToken, toolCallId),
                ["list_floors"] = (args, tenantId, administratorId, authToken, toolCallId) => ListFloors(args, tenantId, administratorId, authToken, toolCallId),
                ["update_elevator"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateElevator(args, tenantId, administratorId, authToken, toolCallId),
                ["update_floor"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateFloor(args, tenantId, administratorId, authToken, toolCallId),
                ["override_floor"] = (args, tenantId, administratorId, authToken, toolCallId) => OverrideFloor(args, tenantId, administratorId, authToken, toolCallId),
                ["pulse_floor"] = (args, tenantId, administratorId, authToken, toolCallId) => PulseFloor(args, tenantId, administratorId, authToken, toolCallId),

                // 7] Reports
                ["run_report"] = (args, tenantId, administratorId, authToken, toolCallId) => RunReport(args, tenantId, administratorId, authToken, toolCallId),
                ["list_report_schedules"] = (args, tenantId, administratorId, authToken, toolCallId) => ListReportSchedules(args, tenantId, administratorId, authToken, toolCallId),
                ["add_report_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => AddReportSchedule(args, tenantId, administratorId, authToken, toolCallId),
                ["update_report_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateReportSchedule(args, tenantId, administratorId, authToken, toolCallId),
                ["delete_report_schedule"] = (args, tenantId, administratorId, authToken, toolCallId) => DeleteReportSchedule(args, tenantId, administratorId, authToken, toolCallId),

                // 8] Notifications
                ["list_notification_rules"] = (args, tenantId, administratorId, authToken, toolCallId) => ListNotificationRules(args, tenantId, administratorId, authToken, toolCallId),
                ["get_notification_rule"] = (args, tenantId, administratorId, authToken, toolCallId) => GetNotificationRule(args, tenantId, administratorId, authToken, toolCallId),
                ["add_notification_rule"] = (args, tenantId, administratorId, authToken, toolCallId) => AddNotificationRule(args, tenantId, administratorId, authToken, toolCallId),
                ["update_notification_rule"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateNotificationRule(args, tenantId, administratorId, authToken, toolCallId),

                // 9] Live camera rules
                ["list_live_camera_rules"] = (args, tenantId, administratorId, authToken, toolCallId) => ListLiveCameraRules(args, tenantId, administratorId, authToken, toolCallId),
                ["add_live_camera_rule"] = (args, tenantId, administratorId, authToken, toolCallId) => AddLiveCameraRule(args, tenantId, administratorId, authToken, toolCallId),
                ["update_live_camera_rule"] = (args, tenantId, administratorId, authToken, toolCallId) => UpdateLiveCameraRule(args, tenantId, administratorId, authToken, toolCallId),

                // 10] Cameras
                ["list_cameras"] = (args, tenantId, administratorId, authToken, toolCallId) => ListCameras(args, tenantId, administratorId, authToken, toolCallId),
                ["get_camera"] = (args, tenantId, administratorId, authToken, toolCallId) => GetCamera(args, tenantId, administratorId, authToken, toolCallId),
            };
        }

        /// <summary>
        /// Only registers callbacks; it does not start the connection. "ReceiveAssistantStream" and
        /// "OpenAIMethodHandler" each deliver a tenant Guid, an administrator int and a typed
        /// payload.
        /// </summary>
        public Task StartAsync(ObsidianSignalRClientV2 signalRServer, CancellationToken ct)
        {
            _signalRClient = signalRServer;
            _signalRClient.Connection.On<Guid, int, OpenAIStreamResponse>("ReceiveAssistantStream", ProcessOpenAIResponse);
            _signalRClient.Connection.On<Guid, int, OpenAIMethodResponse>("OpenAIMethodHandler", MethodHandler);
            return Task.CompletedTask;
        }


        public Task StopAsync(CancellationToken ct) => Task.CompletedTask;

        public Task OnAuthorized() => Task.CompletedTask;

        public Task OnDisconnection() => Task.CompletedTask;

        /// <summary>
        /// Relays each streamed chunk's message, message type and response id as they arrive, with
        /// no buffering. A failed hub send is printed and swallowed, so it never propagates back
        /// into the SignalR client callback.
        /// </summary>
        public async Task ProcessOpenAIResponse(Guid _tenantId, int _administratorId, OpenAIStreamResponse streamResponse)
        {
            try
            {
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, streamResponse.Message,
                streamResponse.MessageType, streamResponse.ResponseId));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Order matters here: resolve the signing key and the tenant address, reject if there is
        /// no key, send two status events, check the token budget, then dispatch. Any failure
        /// inside the called action is turned into a text reply to the assistant run instead of an
        /// exception.
        /// </summary>
        public async Task MethodHandler(Guid _tenantId, int _administratorId, OpenAIMethodResponse methodResponse)
        {
            Console.WriteLine(methodResponse.FunctionName + methodResponse.FunctionArguments);
            var methodName = methodResponse.FunctionName;
            var arguments = methodResponse.FunctionArguments;
            // Fetched before the database lookup, but checked only after WebAddress has been set.
            // An empty or null key stops the call further down.
            var authToken = _openAISignInKeyStore.GetOpenAISigningKey(_tenantId, _administratorId);
            // The using declaration disposes this context when MethodHandler returns, on every
            // return path.
            using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            // Only the first customer row is read. Its WebAddress takes priority over the server
            // address fallback on the next line.
            var customer = db.Customers.FirstOrDefault();
            WebAddress = customer.WebAddress;
            if (string.IsNullOrEmpty(WebAddress)) WebAddress = "https://" + "" + customer.ServerAddress + ":" + _webServerOptions.Port;
            if (string.IsNullOrEmpty(authToken))
            {
                // With no signing key, only the browser gets a "Run Failed" event. No tool output
                // is sent to the assistant run.
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, "error occured while making a request to Odyssey", "Run Failed", ""));
                return;
            }
            // These two status events always go out, in this order, before the budget check. The
            // browser therefore sees "Function Response Started" even when the budget check then
            // stops the call.
            await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, "", "Run Completed", ""));
            await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, "", "Function Response Started", ""));
            // When the budget is exhausted, the notice goes through Clients.All, which reaches
            // every connected hub client rather than just this administrator's group, and no
            // function runs.
            if (await IsTokenBudgetExhausted(_tenantId))
            {
                await _rtCommunicator.Clients.All.SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, "Token Usage for this request exceeded. Please subscribe to AI Package to continue using AI Assistant.", "Run Failed", ""));
                return;
            }

            // Dispatch via the function map instead of a long switch statement
            if (functionMap.TryGetValue(methodName, out var fn))
            {
                try
                {
                    // Awaited inside the try block, so exceptions thrown asynchronously by the
                    // action are caught here.
                    await fn(arguments, _tenantId, _administratorId, authToken, methodResponse.CallId);
                }
                catch (Exception ex)
                {
                    // Only the exception message goes back as tool output, for example "The
                    // requested action failed: Timeout". This lets the assistant run carry on
                    // instead of waiting.
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, methodResponse.CallId,
                        $"The requested action failed: {ex.Message}");
                }
                // Returning here stops a known function from also receiving the unknown-action
                // reply below.
                return;
            }

            // An unrecognised name is answered to the assistant run only. The browser gets no
            // failure event for it.
            await SendResponseToOpenAIRun(_tenantId, _administratorId,
                methodResponse.CallId, $"No action named '{methodName}' is available.");
        }

        /// <summary>
        /// Resolves partition and access group names to ids, posts the new user to /users, and
        /// reports the result to both the browser and the assistant run when the add fails, or only
        /// to the browser when it succeeds.
        /// </summary>
        private async Task AddUserToOdyssey(string argums, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            // Converts the raw JSON argument string into AddUserArgs before any database work
            // starts.
            var userArgs = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddUserArgs>(argums);
            // Declared outside the try block so that the finally clause can dispose the context
            // even if a later step throws.
            MainDatabaseContext? db = null;
            try
            {
            db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            var linkedStore = await _linkCredentialStore.Load();
            // AsEnumerable pulls every non-deleted partition into memory, because the
            // StringComparison overload of Contains runs client-side. Matching is a
            // case-insensitive substring test, so "north" selects both "North Wing" and
            // "Northgate". If Partitions is null, the ?. yields null, "== true" fails, and the
            // list ends up empty.
            var partitionsList = db.Partitions
               .FilterSoftDeleted()
               .AsEnumerable()
               .Where(e => userArgs.Partitions?.Any(y => e.Name.Contains(y, StringComparison.OrdinalIgnoreCase)) == true)
               .Select(e=>e.Id).ToList();

                // Stays empty when AccessGroups is null. Otherwise it uses the same in-memory,
                // case-insensitive substring matching as the partitions.
                var apgs = new List<int>();
                if(userArgs.AccessGroups!=null)
                 apgs = db.AccessPrivilegeGroups
              .FilterSoftDeleted()
              .AsEnumerable()
              .Where(e => userArgs.AccessGroups.Any(y => e.Name.Contains(y, StringComparison.OrdinalIgnoreCase)))
              .Select(e => e.Id)
              .ToList();


                // SecurityLevelId is fixed at 1 whatever the arguments say. Custom fields that are
                // null or have a blank name are dropped, and a null CustomFields becomes an empty
                // list, so the API always receives a list.
                var user = new OpenAIAddUser()
                {
                    FirstName = userArgs.FirstName,
                    LastName = userArgs.LastName,
                    SecurityLevelId = 1,
                    Partitions = partitionsList,
                    AccessGroups = apgs,
                    EmailAddress = userArgs.Email,
                    IsMaster=userArgs.IsMaster, 
                    IsSupervisor = userArgs.IsSupervisor,
                    CustomFields = userArgs.CustomFields
                    ?.Where(c => !string.IsNullOrWhiteSpace(c?.Name))
                    .Select(c => new UserCustomFieldValue
                    {
                        Name = c.Name,
                        Value = c.Value
                    })
                    .ToList() ?? new List<UserCustomFieldValue>()

                };

                // Posts the built user to the tenant API with this administrator's signing key and
                // reads the reply as OpenAIAddUsersResponse.
                var response = await this.SendJSONAsync<OpenAIAddUsersResponse>($"/users",
                    HttpMethod.Post,
                    user, authToken: authToken);

                var message = $"User {userArgs.FirstName} {userArgs.LastName} Added Successfully. Dont forget to update panels to add credentials to panels";
                // A returned Id of 0 counts as failure. The message then includes
                // ResponseStatus.Message from the API reply and is sent both to the browser and to
                // the assistant run.
                if (response.Id == 0)
                {
                    message = $"Error occured while adding user " + $"{userArgs.FirstName} {userArgs.LastName}" + $" {response.ResponseStatus.Message}";

                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed", ""));
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
                    return;
                }

                // On success, the browser receives a "FunctionCall-UserAdded" event carrying the
                // parsed arguments, the tool call id and the new user's id.
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIFunctionCallEvent(_tenantId, _administratorId, "", userArgs, toolCallId, response.Id, "FunctionCall-UserAdded", ""));
            }
            finally { db?.Dispose(); }
        }
    }
}
