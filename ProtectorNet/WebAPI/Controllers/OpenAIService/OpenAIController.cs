/*
 * Serves the AI assistant endpoints under /api/openai: usage info, sending a message, posting a
 * report back into a conversation, and saving, listing, updating and deleting chat history. Calls
 * that reach IOpenAIServer first load LinkCredentialStore and pass its LinkedServerId along with
 * the session's tenant ID and, where needed, the administrator ID. Chat history calls go to
 * ChatHistoryStore and always pass the session's administrator and tenant, never IDs supplied by
 * the caller for those two. Callers authenticate by cookie, API key or the odysseykey scheme.
 */
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features.OpenAI;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using static ProtectorNet.Obsidian.Features.OpenAI.OpenAIServer;
using ProtectorNet.WebServices;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ProtectorNet.Auth;
using ProtectorNet.AdminActivity;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebAPI.Controllers.OpenAIService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class OpenAIController : SydeRo
{
    private readonly IOpenAIServer _openAIServer;
    private readonly LinkCredentialStore _linkKeystore;
    private readonly IOpenAISignInKeyStore _openAISignInKeyStore;
    private readonly ChatHistoryStore _chatHistoryStore;

    public OpenAIController(
        LinkCredentialStore linkKeystore,
        IOpenAIServer openAIServer,
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator, 
        ILinkingManager linkingManager, 
        IAdminActivityFactory adminActivityFactory, 
        IPrivilegeCache privilegeCache, 
        IOpenAISignInKeyStore openAISignInKeyStore, 
        ChatHistoryStore chatHistoryStore)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _linkKeystore = linkKeystore;
        _openAIServer = openAIServer;
        _openAISignInKeyStore = openAISignInKeyStore;
        _chatHistoryStore = chatHistoryStore;
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpGet("/api/openai/AIUsageInfo")]
    public async Task<IActionResult> GetAIUsageInfo()
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();
        var linkKeyStore = await _linkKeystore.Load();
        // Only the tenant and linked server IDs are sent; the administrator is not part of this
        // query.
        var response = await _openAIServer.GetAIUsageInfo(session.TenantId, linkKeyStore.LinkedServerId);
        return Ok(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpGet("/api/openai/responses/history")]
    public async Task<IActionResult> QueryChatHistoryByAdmin()
    {
        var session = await GetAdminSession();
        var response = _chatHistoryStore.QueryChatHistoryForAdmin(session.AdministratorId, session.TenantId);
        // Only a null result gives BadRequest, and the body of that response is then null.
        if(response != null) return Ok(response);
        return BadRequest(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpPost("/api/openai/responses/message")]
    public async Task<IActionResult> SetupAIResponses([FromBody]ThreadMessageRequest threadMessageRequest)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();
        var linkKeyStore = await _linkKeystore.Load();
        // Replaces any client-supplied value with the server's local clock and TimeZoneInfo.Local,
        // whose text form is its display name. The instruction therefore carries the host's time
        // rather than the browser's.
        threadMessageRequest.DateTimeInstructions = $" Current Date and Time is {DateTime.Now}Time zone is {TimeZoneInfo.Local}";
        // A signing key is requested when the client asks for a new thread, or when none exists
        // yet for this administrator in this tenant. Otherwise the key store is left as it is
        // before the message is sent.
        if (threadMessageRequest.AddNewThread || string.IsNullOrEmpty(_openAISignInKeyStore.GetOpenAISigningKey(session.TenantId, session.AdministratorId)))
            _openAISignInKeyStore.TryAddOpenAISigningKey(session.TenantId, session.AdministratorId);
        var response = await _openAIServer.AddMessageToResponses(session.TenantId, linkKeyStore.LinkedServerId, session.AdministratorId, threadMessageRequest);
        // The response object is the body in both cases, so only the status code tells failure
        // from success.
        if(!response.IsSuccess) return BadRequest(response);
        return Ok(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpPost("/api/openai/responses/report")]
    public async Task<IActionResult> PostReportToOpenAI([FromBody] ReportRequest request)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();
        var linkKeyStore = await _linkKeystore.Load();
        // PrevResponseId, ToolCallId and JsonReport are copied from the request unchanged; the
        // administrator comes from the session, not from the body.
        OpenAIAddReport reportResponse = new()
        {
            AdministratorId = session.AdministratorId,
            PrevResponseId = request.PrevResponseId,
            ToolCallId = request.ToolCallId,
            JsonReport = request.JsonReport
        };
        // The route embeds the linked server, tenant and administrator IDs. For example, server 7,
        // tenant 2 and administrator 15 give server/7/tenant/2/administrator/15/reports.
        var sendReportResponse = await _openAIServer.SendRequest<Task>($"server/{linkKeyStore.LinkedServerId}/tenant/{session.TenantId}/administrator/{session.AdministratorId}/reports", HttpMethod.Post, reportResponse);
        // A null response counts as a failure, the same as one whose IsSuccess is false.
        if(sendReportResponse == null || !sendReportResponse.IsSuccess) return BadRequest(sendReportResponse);
        return Ok(sendReportResponse);
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpPost("/api/openai/responses/save")]
    public async Task<IActionResult> SaveChatHistory([FromBody] SaveChatRequest request)
    {
        var session = await GetAdminSession();
        // Each save creates a new record with a fresh GUID as its ID, and that ID is the body
        // returned on success.
        var newChatHistory = new ChatHistoryStore.ChatHistory
        {
            AdministratorId = session.AdministratorId,
            ChatHistoryId = Guid.NewGuid().ToString(),
            ChatJSON = request.SaveChatJSON,
            ChatTitle = request.ChatTitle,
            CreatedAt = DateTime.UtcNow
        };
        var response = _chatHistoryStore.Save(newChatHistory, session.TenantId);
        if (response) return Ok(newChatHistory.ChatHistoryId);
        return BadRequest(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Allow_AIAssistant)]
    [HttpPut("/api/openai/responses/update")]
    public async Task<IActionResult> UpdateChatHistory([FromBody] UpdateChatRequest request)
    {
        var session = await GetAdminSession();
        var newChatHistory = new ChatHistoryStore.ChatHistory
        {
            AdministratorId = session.AdministratorId,
            ChatHistoryId = request.ChatId,
            ChatJSON = request.SaveChatJSON,
            ChatTitle = request.ChatTitle,
            CreatedAt = DateTime.UtcNow
        };
        // The target chat is picked by the request's ChatId together with the session's
        // administrator and tenant. The object passed along has CreatedAt set to the current UTC
        // time, and on success the title, not the ID, is returned.
        var response = _chatHistoryStore.UpdateChatHistory(session.AdministratorId, session.TenantId, request.ChatId,newChatHistory);
        if (response) return Ok(request.ChatTitle);
        return BadRequest(response);
    }
    
    [HttpDelete("/api/openai/responses/delete/{chatHistoryId}")]
    public async Task<IActionResult> DeleteChatHistory([FromRoute]string chatHistoryId)
    {
        var session = await GetAdminSession();
        // Deletion is scoped by the session's administrator and tenant plus the chat ID from the
        // route. The boolean result is the body in both the Ok and the BadRequest case.
        var response = _chatHistoryStore.DeleteChatHistory(session.AdministratorId, session.TenantId, chatHistoryId);
        if (response) return Ok(response);
        return BadRequest(response);
    }
}
