/*
 * Events pushed per tenant and administrator carry streamed text, its type and a response id.
 * OpenAIFunctionCallEvent extends this with tool call arguments, a tool call id, a device id, undo
 * method, route and body, and a message key with parameters. OpenAIStreamResponse is a lighter
 * shape with a message type, message and response id.
 */
using System;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIResponseEvent
   {
      public Guid TenantId { get; set; }
      public int AdministratorId { get; set; }
      public string StreamResponse { get; set; } = default!;
      public string StreamResponseType { get; set; }
      public string ResponseId { get; set; } = default!;
      /// <summary>
      /// Every property is set here from its positional argument; the response id may be left out
      /// (an empty string).
      /// </summary>
      public OpenAIResponseEvent(Guid _tenantId, int _administratorId, string _streamText, string streamResponseType, string responseId = "")
      {
         TenantId = _tenantId;
         AdministratorId = _administratorId;
         StreamResponse = _streamText;
         StreamResponseType = streamResponseType;
         ResponseId = responseId;
      }
   }

   public class OpenAIFunctionCallEvent : OpenAIResponseEvent
   {
      public object? Arguments { get; set; }
      public string ToolCallId { get; set; }
      public int DeviceId { get; set; }
      public string UndoMethod { get; set; }
      public string UndoRoute { get; set; }
      public object UndoBody { get; set; }
      public string MessageKey { get; set; }
      public object MessageParams { get; set; }
      /// <summary>
      /// Only the first three arguments are required; with those alone, ToolCallId is null,
      /// DeviceId 0, and the stream type and response id are empty strings rather than null. Note
      /// that the stream type is the seventh argument here but the fourth on the base.
      /// </summary>
      public OpenAIFunctionCallEvent(
         Guid _tenantId, 
         int _administratorId, 
         string _streamText, 
         object? _arguments = null, 
         string _toolCallId = null,
         int _deviceId = 0,
         string _streamResponseType = "",
         string _responseId = ""
      ) 
         : base(_tenantId, _administratorId, _streamText, _streamResponseType, _responseId)
      {
         // The undo properties, MessageKey and MessageParams are not set by this constructor and
         // stay null until assigned.
         Arguments = _arguments;
         ToolCallId = _toolCallId;
         DeviceId = _deviceId;
      }
   }
   
   public class OpenAIStreamResponse
   {
      public string MessageType { get; set; } = default!;
      public string Message { get; set; }
      public string ResponseId { get; set; }

   }
