/*
 * Runs OpenAI tool calls that create users and credentials or produce activity reports for one
 * tenant. Each method opens the tenant database through _tenantDatabaseLocator, deserializes the
 * tool-call JSON with _openAIArgsMapper, turns names from the arguments into record IDs, and then
 * calls the web API through SendJSONAsync with the caller's auth token. Results leave two ways:
 * AdministratorClients pushes events on the "openai" channel to the administrator's connections,
 * and SendResponseToOpenAIRun returns tool output keyed by toolCallId. On normal completion the
 * report methods always answer the run, while the credential methods answer it only on failure.
 * The database is disposed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.Obsidian.Features.OpenAI;
public partial class OpenAIHandler : IObsidianFeature
{
    /// <summary>
    /// Finds an existing user by full name and posts one new credential for them; the database
    /// serves only the name lookup, and the credential itself is created by the API call.
    /// </summary>
    private async Task AddCredentialsToUser(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
        try
        {
            var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddCredentialsArgs>(args);

            // Compares the lowercased "first last" form with the lowercased argument, so "ann LEE"
            // matches FirstName "Ann" and LastName "Lee"; when several users share that name, the
            // first row returned is used.
            var user = db.Users.FilterSoftDeleted().Where(e => e.FirstName.ToLower() + " " + e.LastName.ToLower() == argums.UserName.ToLower()).FirstOrDefault();
            if (user != null)
            {
                var credsStringType = argums.CredentialType.ToLower();
                // The "pin" test runs first, so any text containing "pin", such as "Card and PIN",
                // becomes PinOnly; CardAndPin is chosen only when the text contains neither "pin"
                // nor "qr".
                CredentialType credentialType = credsStringType.Contains("pin") ? CredentialType.PinOnly : credsStringType.Contains("qr") ? CredentialType.QRCode : CredentialType.CardAndPin;

                OpenAIAddCredential addCreds = new()
                {
                    credentialType = credentialType,
                };

                if (credentialType == CredentialType.PinOnly)
                {
                    // A PIN that is not numeric makes int.Parse throw, which ends the method
                    // through the finally block without notifying the clients or the run.
                    if (argums.PIN != null)
                        addCreds.PinNumber = int.Parse(argums.PIN);
                }
                else if (credentialType == CredentialType.CardAndPin)
                {
                    // These fields are skipped only when they are the empty string; the card
                    // number is parsed as unsigned, so a negative value throws.
                    if (argums.SiteCode != "")
                        addCreds.SiteCode = int.Parse(argums.SiteCode);
                    if (argums.CardNumber != "")
                        addCreds.CardNumber = uint.Parse(argums.CardNumber);
                    if (argums.PIN != null)
                        addCreds.PinNumber = int.Parse(argums.PIN);
                }
                else if (credentialType == CredentialType.QRCode)
                {
                    // QR credentials carry only this fixed site code, with no card number or PIN.
                    addCreds.SiteCode = 60000;
                }

                var response = await this.SendJSONAsync<OpenAIAddCredentialsResponse>($"/users/{user.Id}/credentials", HttpMethod.Post, addCreds, authToken);

                string message = "Credentials Added Successfully. Do not forget to update panels to add credentials to panels";
                // A response with no user ID and no credential counts as failure, and the API's
                // status message is appended to the text that goes to both the clients and the
                // run.
                if (response.UserId == 0 && response.Credential == null)
                {
                    message = "Error occured while adding user " + argums.UserName + " " + response.ResponseStatus.Message;
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed"));
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
                }
                else
                {
                    // The credential's name is overwritten with the requested user name before the
                    // credential is sent inside the function-call event.
                    response.Credential.Name = argums.UserName;
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIFunctionCallEvent(_tenantId, _administratorId, "", response, toolCallId, response.UserId, "FunctionCall-CredAdded"));
                }
            }
            else
            {
                // When no user matches, the same error text goes to the clients and back to the
                // run, so the run is not left waiting.
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, "Error occured while adding credential to user " + argums.UserName + " User does not exist.", "Run Failed"));
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error occured while adding credential to user " + argums.UserName + " User does not exist.");
            }
        }
        finally
        {
            if (db != null)
                db.Dispose();
        }
    }


    /// <summary>
    /// Finds a user by full name, as AddCredentialsToUser does, and asks the API to create a mobile
    /// credential for them.
    /// </summary>
    private async Task AddMobileCredentialsForUser(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
        try
        {
            var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddMobileCredsArgs>(args);

            var user = db.Users.FilterSoftDeleted().Where(e => e.FirstName.ToLower() + " " + e.LastName.ToLower() == argums.Name.ToLower()).FirstOrDefault();
            if (user != null)
            {
                var email = argums.Email;
                var isVisitorPassAllowed = argums.AllowVisitorPass;
                var visitorPassMaxDuration = argums.VisitorPassMaxDuration;
                // The request carries only the visitor-pass flag and the maximum duration, taken
                // directly from the arguments.
                OpenAIMobileCreds addMobileCreds = new()
                {
                    HasVisitorAccessLink = isVisitorPassAllowed,
                    VisitorPassMaxDuration = visitorPassMaxDuration

                };

                var response = await this.SendJSONAsync<Card>($"/users/{user.Id}/MobileCredential", HttpMethod.Post, addMobileCreds, authToken);

                string message = "Successfully added Mobile credential to user " + argums.Name + "Dont forget to update panels to add credentials to panels";
                // The returned card is treated as failed only when both its user ID and its own ID
                // are zero.
                if (response.UserId == 0 && response.Id == 0)
                {
                    message = "Error occured while adding mobile credentials for " + argums.Name + " ";
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed"));
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
                }
                else
                {
                    response.Name = argums.Name;
                    // The event carries the user ID from the local lookup, not the one in the
                    // returned card.
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIFunctionCallEvent(_tenantId, _administratorId, "", response, toolCallId, user.Id, "FunctionCall-MobileCredsAdded"));
                }
            }
            else
            {
                string message = "Error occured while adding mobile credential to user " + argums.Name + " User does not exist.";
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed"));
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
            }
        }
        finally
        {
            if (db != null)
                db.Dispose();
        }
    }

    /// <summary>
    /// Builds a user-activity report query, fetches one page, and returns a compact JSON list to
    /// the run; using disposes the database when the method ends.
    /// </summary>
    private async Task GenerateUserActivityReport(string args, Guid tenantId, int administratorId, string authToken, string toolCallId)
    {
        using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);

        var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddUserReportArgs>(args);
        // Parsed only to measure the span; the URL below embeds the raw argument strings.
        // Unparseable dates throw here, before any request is made.
        var startDate = DateTime.Parse(argums.StartTime);
        var stopDate = DateTime.Parse(argums.StopTime);
        // Asks for the first page of up to 1000 rows, excluding deleted records, with the server's
        // local standard time-zone name.
        var url = $"/Reports/UserActivity?startDate={argums.StartTime}&stopDate={argums.StopTime}&TimeZone={TimeZoneInfo.Local.StandardName}&IncludeDeleted=false&CurrentPage=1&PageSize=1000";

        var userList = new List<int>();
        var notificationTypes = new List<string>();

        // Usernames are compared against each user's lowercased "first last" form; with no names
        // given, the list stays empty.
        if (argums.Usernames != null && argums.Usernames.Length > 0)
            userList = db.Users.FilterSoftDeleted().Where(e => argums.Usernames.Contains(e.FirstName.ToLower() + " " + e.LastName.ToLower())).Select(e => e.Id).ToList();

        // Spaces become underscores, so "Door Forced Open" is sent as "Door_Forced_Open"; a
        // missing list leaves the empty one.
        notificationTypes = argums.NotificationTypes == null ? notificationTypes : argums.NotificationTypes.ToList().ConvertAll(s => s.Replace(" ", "_"));//change to "_"

        // IDs are joined in brackets, e.g. [4,9], and an empty list becomes [].
        url += $"&selectedUsers=[{string.Join(",", userList)}]";
        url += $"&notificationTypes=[{string.Join(",", notificationTypes)}]";

        string jsonReport = "";

        // Only whole days count: 1 Jan to 1 Jul 2024 is 182 days and is refused, while a span of
        // 180 days and 23 hours counts as 180 and passes.
        if ((stopDate - startDate).Days > 180)
            jsonReport = JsonConvert.SerializeObject("Report time exceeds allowed time to generate report");
        else
        {
            var response = await this.SendJSONAsync<UserActivityReportResponse>(url, HttpMethod.Get, null, authToken);

            // Each row is reduced to four fields, and LocalTime is turned into text with the
            // current culture's format.
            jsonReport = JsonConvert.SerializeObject(response.Results.Select(e => new OpenAIReport
            {
                EventDescription = e.EventDescription,
                LocalTime = e.LocalTime.ToString(),
                Message = e.Message,
                NotificationIdentifier = e.NotificiationIdentifier
            }));
        }

        await SendResponseToOpenAIRun(tenantId, administratorId, toolCallId, jsonReport);
    }

    /// <summary>
    /// Door-activity version of the report flow, which resolves door names instead of user names.
    /// </summary>
    private async Task GenerateDoorActivityReport(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

        try
        {
            var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddDoorReportArgs>(args);
            var linkedStore = await _linkCredentialStore.Load();

            var startDate = DateTime.Parse(argums.StartTime);
            var stopDate = DateTime.Parse(argums.StopTime);


            var url = $"/Reports/DoorActivity?startDate={argums.StartTime}&stopDate={argums.StopTime}&TimeZone={TimeZoneInfo.Local.StandardName}&IncludeDeleted=false&CurrentPage=1&PageSize=1000";

            var doorList = new List<int>();
            var notificationTypes = new List<string>();

            // Door names are compared with each door's lowercased name as whole values, not as
            // substrings.
            if (argums.DoorNames != null && argums.DoorNames.Length > 0)
                doorList = db.Doors.FilterSoftDeleted().Where(e => argums.DoorNames.Contains(e.Name.ToLower())).Select(e => e.Id).ToList();

            notificationTypes = argums.NotificationTypes == null ? notificationTypes : argums.NotificationTypes.ToList().ConvertAll(s => s.Replace(" ", "_"));

            url += $"&selecteddoors=[{string.Join(",", doorList)}]";
            url += $"&notificationTypes=[{string.Join(",", notificationTypes)}]";

            string jsonReport = "";

            // The test is >=, so a span of exactly 180 whole days is already refused here.
            if ((stopDate - startDate).Days >= 180)
                jsonReport = JsonConvert.SerializeObject("Report time exceeds allowed time to generate report");
            else
            {
                var response = await this.SendJSONAsync<UserActivityReportResponse>(url, HttpMethod.Get, null, authToken);

                jsonReport = JsonConvert.SerializeObject(response.Results.Select(e => new OpenAIReport
                {
                    EventDescription = e.EventDescription,
                    LocalTime = e.LocalTime.ToString(),
                    Message = e.Message,
                    NotificationIdentifier = e.NotificiationIdentifier
                }));
            }

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, jsonReport);
        }
        finally
        {
            if (db != null)
                db.Dispose();
        }
    }
    /// <summary>
    /// Camera-activity version of the report flow, which resolves names against AllCameras.
    /// </summary>
    private async Task GenerateCameraActivityReport(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
        try
        {
            var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddCameraReportArgs>(args);
            var linkedStore = await _linkCredentialStore.Load();

            var startDate = DateTime.Parse(argums.StartTime);
            var stopDate = DateTime.Parse(argums.StopTime);

            var url = $"/Reports/CameraActivity?startDate={argums.StartTime}&stopDate={argums.StopTime}&TimeZone={TimeZoneInfo.Local.StandardName}&IncludeDeleted=false&CurrentPage=1&PageSize=1000";

            var cameraList = new List<int>();
            var notificationTypes = new List<string>();

            if (argums.CameraNames != null && argums.CameraNames.Length > 0)
                cameraList = db.AllCameras.FilterSoftDeleted().Where(e => argums.CameraNames.Contains(e.Name.ToLower())).Select(e => e.Id).ToList();

            notificationTypes = argums.NotificationTypes == null ? notificationTypes : argums.NotificationTypes.ToList().ConvertAll(s => s.Replace(" ", "_"));

            url += $"&selectedcameras=[{string.Join(",", cameraList)}]";
            url += $"&notificationTypes=[{string.Join(",", notificationTypes)}]";

            string jsonReport = "";

            // As with doors, 180 whole days or more is refused before any request is sent.
            if ((stopDate - startDate).Days >= 180)
                jsonReport = JsonConvert.SerializeObject("Report time exceeds allowed time to generate report");
            else
            {
                var response = await this.SendJSONAsync<DoorActivityReportResponse>(url, HttpMethod.Get, null, authToken);

                jsonReport = JsonConvert.SerializeObject(response.Results.Select(e => new OpenAIReport
                {
                    EventDescription = e.EventDescription,
                    LocalTime = e.LocalTime.ToString(),
                    Message = e.Message,
                    NotificationIdentifier = e.NotificiationIdentifier
                }));
            }

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, jsonReport);
        }
        finally
        {
            if (db != null)
                db.Dispose();
        }
    }


    /// <summary>
    /// Creates a user and then one credential for them in two API calls; if the second call fails,
    /// the user created by the first remains.
    /// </summary>
    private async Task AddUserAndCredentials(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

        try
        {
            var argums = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddUserAndCredentialsArgs>(args);

            // AsEnumerable moves filtering into memory so the case-insensitive Contains overload
            // can run; a partition matches when any requested text is a substring of its name, so
            // "main" matches "Main Lobby", and a null Partitions list matches nothing.
            List<int> partitionsList = db.Partitions.FilterSoftDeleted().AsEnumerable().Where(e => argums.Partitions?.Any(y => e.Name.Contains(y, StringComparison.OrdinalIgnoreCase)) == true).Select(e => e.Id).ToList();
            List<int> apgs = new();
            // Access groups match the same substring way; without the list, the user gets no
            // groups. Custom fields with null entries or blank names are dropped, and a missing
            // list becomes empty.
            if (argums.AccessGroups != null)
                apgs = db.AccessPrivilegeGroups.FilterSoftDeleted().AsEnumerable().Where(e => argums.AccessGroups.Any(y => e.Name.Contains(y, StringComparison.OrdinalIgnoreCase))).Select(e => e.Id).ToList();

            //only add users to default security level
            var user = new OpenAIAddUser
            {
                FirstName = argums.FirstName,
                LastName = argums.LastName,
                SecurityLevelId = 1,
                Partitions = partitionsList,
                AccessGroups = apgs,
                EmailAddress = argums.Email,
                IsMaster = argums.IsMaster,
                IsSupervisor = argums.IsSupervisor,
                CustomFields = argums.CustomFields?
                    .Where(c => !string.IsNullOrWhiteSpace(c?.Name))
                    .Select(c => new UserCustomFieldValue
                    {
                        Name = c!.Name,
                        Value = c.Value
                    }).ToList()
                    ?? new()

            };

            var response = await this.SendJSONAsync<GenericAddResponse>($"/users", HttpMethod.Post, user, authToken);
            string message = "";

            // A null response or a zero ID stops the flow before any credential is attempted.
            if (response == null || response.Id == 0)
            {
                message = "Error occured while adding " + argums.FirstName + " " + argums.LastName + "Please try again.";
                await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed"));
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
            }
            else
            {
                // Credential type and fields are chosen by the same rules as in
                // AddCredentialsToUser, including "pin" taking priority over "qr".
                var credsStringType = argums.CredentialType.ToLower();
                CredentialType credentialType = credsStringType.Contains("pin") ? CredentialType.PinOnly : credsStringType.Contains("qr") ? CredentialType.QRCode : CredentialType.CardAndPin;

                OpenAIAddCredential addCreds = new()
                {
                    credentialType = credentialType,
                };

                if (credentialType == CredentialType.PinOnly)
                {
                    if (argums.PIN != null)
                        addCreds.PinNumber = int.Parse(argums.PIN);
                }
                else if (credentialType == CredentialType.CardAndPin)
                {
                    if (argums.SiteCode != "")
                        addCreds.SiteCode = int.Parse(argums.SiteCode);
                    if (argums.CardNumber != "")
                        addCreds.CardNumber = uint.Parse(argums.CardNumber);
                    if (argums.PIN != null)
                        addCreds.PinNumber = int.Parse(argums.PIN);
                }
                else if (credentialType == CredentialType.QRCode)
                {
                    addCreds.SiteCode = 60000;
                }
                // The credential is posted to the ID returned by the create call, not found by a
                // name lookup.
                var responseCreds = await this.SendJSONAsync<OpenAIAddCredentialsResponse>($"/users/{response.Id}/credentials", HttpMethod.Post, addCreds, authToken);
                message = "Credentials added to user " + argums.FirstName + " " + argums.LastName + "along with credentials. Dont forget to update panels to add credentials to panels";

                // Only a missing credential counts as failure here; on success the event carries
                // the original arguments rather than the API response.
                if (responseCreds.Credential == null)
                {
                    message = "Error occured while adding user" + argums.FirstName + " " + argums.LastName;
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIResponseEvent(_tenantId, _administratorId, message, "Run Failed"));
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);
                }
                else
                    await AdministratorClients(_tenantId, _administratorId).SendAsync("openai", new OpenAIFunctionCallEvent(_tenantId, _administratorId, "", argums, toolCallId, responseCreds.UserId, "FunctionCall-UserAndCredsAdded"));
            }
        }
        finally
        {
            if (db != null)
                db.Dispose();
        }
    }
}
