/*
 * Caps the size of a user profile in megabytes, five by default.
 */
namespace ProtectorNet.Config.Abstract
{
    public class UIOptions
    {
        public int MaxUserProfileSizeInMB { get; set; } = 5;
    }
}
