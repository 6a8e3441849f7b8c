/*
 * Holds a notification style's identifier and its display settings: an optional colour, image and
 * sound, and whether the colour is a background.
 */
namespace ProtectorNet.WebServices.NotificationService
{
    public class ScopedNotificationStyle
    {
        public Guid Id { get; set; }


        public string? Color { get; set; }
        public string? Image { get; set; }
        public string? Sound { get; set; }
        public bool IsBackgroundColor { get; set; }
    }
}
