namespace ProtectorNet.DateHelpers
{
    public interface ITimeProvider
    {
        /// <summary>
        /// Provides the UTC time of this location/system.
        /// </summary>
        DateTime UtcNow();
        /// <summary>
        /// Gets the DateTime of .Net Core's DateTime.Now
        /// </summary>
        DateTime Now();
    }
}
