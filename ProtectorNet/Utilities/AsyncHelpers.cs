/*
 * Runs an async body over a sequence with bounded parallelism, one worker task per partition.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Utilities {

  public static class AsyncHelpers {

    public static Task ForEachAsync<T>(this IEnumerable<T> source, int dop, Func<T, Task> body) {
      return Task.WhenAll(
          from partition in Partitioner.Create(source).GetPartitions(dop)
          select Task.Run(async delegate {
            using (partition) {
              // Items within one partition run one after another.
              while (partition.MoveNext())
                await body(partition.Current);
            }
          }));
    }
  }
}
