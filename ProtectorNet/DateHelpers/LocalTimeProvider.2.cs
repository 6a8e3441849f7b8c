/*
 * Supplies the machine's current local and UTC clock readings from DateTime.
 */
namespace ProtectorNet.DateHelpers
{
    public class LocalTimeProvider : ITimeProvider
    {
        public DateTime Now() => DateTime.Now;

        public DateTime UtcNow() => DateTime.UtcNow;
    }
}
