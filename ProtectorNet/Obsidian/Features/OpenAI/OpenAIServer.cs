/*
 * The assistant's side of the cloud portal: its routes under openai/ (a message for an administrator's
 * conversation, a tool's answer as a report, the tenant's token usage), called with the portal access
 * token through ObsidianHTTPClient. The portal answers in an OpenAIResponse envelope; a failed call
 * comes back as one with IsSuccess false and the error's message.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Features.OpenAI;

public class OpenAIServer : IOpenAIServer
{
    private readonly ObsidianHTTPClient _httpClient;

    public OpenAIServer(ObsidianHTTPClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<OpenAIResponse<T>> SendRequest<T>(string route, HttpMethod method, object? body = null)
    {
        try
        {
            return await _httpClient.SendJSONAsync<OpenAIResponse<T>>("openai/" + route, method, body, await _httpClient.GetAccessToken())
                ?? new OpenAIResponse<T> { IsSuccess = true };
        }
        catch (Exception ex)
        {
            return new OpenAIResponse<T> { IsSuccess = false, ErrorMessage = ex.Message };
        }
    }

    public Task<OpenAIResponse<PostMessageResponse>> AddMessageToResponses(Guid tenantId, int linkedServerId, int administratorId, ThreadMessageRequest messageRequest) =>
        SendRequest<PostMessageResponse>($"server/{linkedServerId}/tenant/{tenantId}/administrator/{administratorId}/responses", HttpMethod.Post, messageRequest);

    public Task<OpenAIResponse<AIUsageInfo>> GetAIUsageInfo(Guid tenantId, int linkedServerId) =>
        SendRequest<AIUsageInfo>($"server/{linkedServerId}/tenant/{tenantId}/AIUsageInfo", HttpMethod.Get);

    /// <summary>The portal's envelope around every answer.</summary>
    public class OpenAIResponse<T>
    {
        public bool IsSuccess { get; set; }
        public T? ResponseObject { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>The portal's answer to a message: the response it started, whose text streams back over the hub.</summary>
    public class PostMessageResponse
    {
        public string ResponseId { get; set; } = default!;
    }

    /// <summary>An administrator's message to the assistant, continuing the previous response unless a new thread is asked for.</summary>
    public class ThreadMessageRequest
    {
        public string Message { get; set; } = default!;
        public string? PrevResponseId { get; set; }
        public bool AddNewThread { get; set; }
        public string? DateTimeInstructions { get; set; }
    }

    /// <summary>The tenant's assistant tokens: allotted and used.</summary>
    public class AIUsageInfo
    {
        public int AllowedToken { get; set; }
        public int UsageToken { get; set; }
    }

    /// <summary>A report the browser ran for a tool call, handed back to the assistant.</summary>
    public class ReportRequest
    {
        public string PrevResponseId { get; set; } = default!;
        public string ToolCallId { get; set; } = default!;
        public string JsonReport { get; set; } = default!;
    }

    /// <summary>A conversation to keep in the administrator's chat history.</summary>
    public class SaveChatRequest
    {
        public string SaveChatJSON { get; set; } = default!;
        public string ChatTitle { get; set; } = default!;
    }

    /// <summary>A kept conversation, replaced by its new text and title.</summary>
    public class UpdateChatRequest
    {
        public string ChatId { get; set; } = default!;
        public string SaveChatJSON { get; set; } = default!;
        public string ChatTitle { get; set; } = default!;
    }
}
