/*
 * Extends IServiceCollection with a Hikvision hook that registers no services and returns the same
 * collection, so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Cameras.Hikvision;

public static class DIExtensiosn
{
    public static IServiceCollection AddHikvisionIntegration(this IServiceCollection services)
    {

        return services;
    }
}
