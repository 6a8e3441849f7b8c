using System.Threading.Tasks;

namespace ProtectorNet.ServerAnnouncer
{
    /// <summary>
    /// Both methods return tasks so that callers can start and stop the announcer without blocking.
    /// </summary>
    public interface IAnnouncer
    {
        /// <summary>
        /// Start the announcer
        /// </summary>
        Task Start();

        /// <summary>
        /// Stop the announcer
        /// </summary>
        Task Stop();
    }
}
