/*
 * Adds several input time spans to a collection in argument order, without clearing it first.
 */
namespace ProtectorNet.Db;

public static class ITZExtensions
{
    public static void AddRange(this ICollection<InputTimeSpan> collection, params InputTimeSpan[] data)
    {
        foreach (InputTimeSpan span in data)
            collection.Add(span);
    }
}
