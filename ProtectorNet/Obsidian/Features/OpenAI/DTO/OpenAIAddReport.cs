/*
 * Ties a report's JSON text to an administrator, a previous response id and a tool call id.
 */
using System.Text.Json.Nodes;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddReport
   {
      public int AdministratorId { get; set; } = default!;
      public string PrevResponseId { get; set; } = default!;
      public string ToolCallId { get; set; } = default!;
      public string JsonReport { get; set; } = default!;
   }
