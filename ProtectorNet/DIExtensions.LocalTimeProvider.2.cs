/*
 * Registers a local-clock time provider, the next-occurrence calculator and the date format
 * builder as singletons, then returns the same collection so registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DateHelpers;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddLocalTimeProvider(this IServiceCollection services)
        {
            services.AddSingleton<ITimeProvider, LocalTimeProvider>();
            services.AddSingleton<NextOccurenceCalculator>();
            services.AddSingleton<IDateString, DateFormatString>();
            return services;
        }

    }
}
