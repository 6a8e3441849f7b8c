/*
 * Registers the system clock, next-occurrence calculator and date format-string builder as
 * singletons, so every consumer shares one instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DateHelpers;

namespace ProtectorNet;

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
