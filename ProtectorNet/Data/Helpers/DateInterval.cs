/*
 * Last is 0, so casting First through Fourth yields 1 to 4.
 */
namespace ProtectorNet.Data.Helpers
{
    public enum DateInterval
    {
        Last,
        First,
        Second,
        Third,
        Fourth
    }
}
