using Microsoft.Extensions.DependencyInjection;

namespace SyleLio.Cameras.Hikvision;

public static class DIExtensiosn
{
    public static IServiceCollection AddHikvisionIntegration(this IServiceCollection services)
    {

        return services;
    }
}
