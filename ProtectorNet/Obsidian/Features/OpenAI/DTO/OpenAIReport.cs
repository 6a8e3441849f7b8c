/*
 * Holds a notification identifier, event description and local time as text, plus an optional
 * message.
 */
namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

    public class OpenAIReport
    {
        public string? Message { get; set; } = default!;
        public string NotificationIdentifier { get; set; } = default!;
        public string EventDescription { get; set; } = default!;
        public string LocalTime { get; set; } = default!;
    }
