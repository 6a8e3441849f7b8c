/*
 * Holds one function call: message type, function name, its arguments as raw text and its call id.
 */
using System.Text.Json.Nodes;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

    public class OpenAIMethodResponse
    {
        public string MessageType { get; set; } = default!;

        public string FunctionName { get; set; } = default!;

        public string FunctionArguments { get; set; } = default!;

        public string CallId { get; set; } = default!;
    }
