namespace ProtectorNet.WebAPI.Common
{
    /// <summary>
    /// Helpers for building validation results.
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// The one member name a ValidationResult names, as the sequence its constructor takes.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
