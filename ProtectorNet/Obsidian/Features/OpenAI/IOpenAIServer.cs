using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using System;
using System.Net.Http;
using System.Threading.Tasks;


namespace ProtectorNet.Obsidian.Features.OpenAI;

   /// <summary>
   /// Sends a request by route and HTTP method with an optional body, wrapping each reply in an
   /// OpenAIResponse of the expected type. Two helpers post a thread message for a tenant, linked
   /// server and administrator, and fetch AI usage info.
   /// </summary>
   public interface IOpenAIServer
   {
      Task<OpenAIServer.OpenAIResponse<T>> SendRequest<T>(string route, HttpMethod method, object? body = null);
      Task<OpenAIServer.OpenAIResponse<OpenAIServer.PostMessageResponse>> AddMessageToResponses(
         Guid tenantId,
         int linkedServerId,
         int administratorId,
         OpenAIServer.ThreadMessageRequest messageRequest
      );
      Task<OpenAIServer.OpenAIResponse<OpenAIServer.AIUsageInfo>> GetAIUsageInfo(Guid tenantId, int linkedServerId);
   }
