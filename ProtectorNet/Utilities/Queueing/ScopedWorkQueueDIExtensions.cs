/*
 * Registers the queue as a singleton built from the ScopedWorkQueue configuration section,
 * defaulting to 50 parallel scopes.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ProtectorNet.Utilities.Queueing
{
  public class ScopedWorkQueueOptions {

    public const string Section = "ScopedWorkQueue";

    public int MaxParallelScopes { get; set; } = 50;

  }
  public static class ScopedWorkQueueDIExtensions
  {
    public static IServiceCollection AddScopedWorkQueue (
      this IServiceCollection services, IConfiguration configuration ) {

      // A second call returns early, so the first registration and its configuration binding stay
      // in effect.
      if (services.Any(s => s.ServiceType == typeof(IScopedWorkQueue)))
        return services; // already registered

      // Bind options
      services.AddOptions<ScopedWorkQueueOptions>()
        .Bind(configuration.GetSection( ScopedWorkQueueOptions.Section));

      services.AddSingleton<IScopedWorkQueue>(sp =>
      {
        // Options are read once, when the singleton is first resolved; later configuration changes
        // do not reach the semaphore.
        var options = sp.GetRequiredService<IOptions<ScopedWorkQueueOptions>>().Value;

        return new ScopedWorkQueue(
            maxParallelScopes: options.MaxParallelScopes,
            logger: sp.GetRequiredService<ILogger<ScopedWorkQueue>>(),
            scopeFactory: sp.GetRequiredService<IServiceScopeFactory>());
      });

      return services;
    }
  }
}
