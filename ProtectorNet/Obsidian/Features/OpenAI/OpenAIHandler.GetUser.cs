/*
 * Answers an assistant tool call that asks for one user. It reads the id or name from the call's
 * arguments, opens the tenant's database, fetches the account through the API with the caller's
 * token, and adds the visible custom fields from the database. It then sends one JSON reply, or
 * error text, back to the run under the tool call id.
 */
using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using ProtectorNet.Db;
using ProtectorNet.Obsidian.Features;

namespace ProtectorNet.Obsidian.Features.OpenAI;

public partial class OpenAIHandler : IObsidianFeature
{
    // Requests a user by Id
    private async Task GetUser(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var openAIArgs = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.GetByIdOrNameArgs>(args);

            using var dbContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

            // A supplied id takes precedence; the name lookup runs only when the id is absent.
            int? id = openAIArgs?.Id ?? ResolveUserIdByName(dbContext, openAIArgs?.Name);

            if (id == null)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a user matching the supplied id or name.");
                return;
            }

            var @object = await SendJSONAsync<JObject>("/Users/" + id, HttpMethod.Get, null, authToken);

            // When the API returns nothing or no Result, the reply serializes as "null".
            var user = @object?["Result"];

            // This query still runs when the user is null, and it keeps only fields that appear on
            // the users page and are not deleted.
            var customFieldValues = dbContext.Users.Where(x => x.Id == id.Value)
                .SelectMany(x => x.CustomFieldValues)
                .Where(e => e.DescriptionField.AppearsInUsersPage && e.DescriptionField.DeletedOn == null)
                .Select(e => new { Name = e.DescriptionField.Name, e.Value })
                .ToList();

            var formattedUser = user == null ? null : new
            {
                Id = (int?)user["Id"],
                Name = $"{(string)user["FirstName"]} {(string)user["LastName"]}".Trim(),
                Email = (string)user["Email"],
                IsMaster = (bool?)user["IsMaster"],
                IsSupervisor = (bool?)user["IsSupervisor"],
                Disabled = (bool?)user["Disabled"],
                StartedOn = (string)user["StartedOn"],
                ExpiresOn = (string)user["ExpiresOn"],
                SecurityLevelId = (int?)user["SecurityLevelId"],
                CustomFields = customFieldValues
            };

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(formattedUser));
        }
        catch (Exception e)
        {
            // Database, HTTP and parsing failures reach the assistant as text instead of being
            // thrown.
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error getting user: " + e.Message);
        }
    }

}
