/*
 * Holds one user-interface limit, the maximum profile size, defaulting to 5.
 */
namespace ProtectorNet.Config.Abstract
{
    public class UIOptions
    {
        public int MaxUserProfileSizeInMB { get; set; } = 5;
    }
}
