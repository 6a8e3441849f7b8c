/*
 * Registers the activity factory and the message generator as transient services, so each
 * resolution gets a new instance, and returns the same collection so registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.AdminActivity;

public static class DIExtensions
{
    /// <summary>
    /// Register all dependency injection services for admin activity log logic
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddAdminLogFactories(this IServiceCollection services)
    {
        services.AddTransient<IAdminActivityFactory, AdminActivityFactory>(); 
        services.AddTransient<IAdminActivityMessageGenerator, AdminActivityMessageGenerator>();

        return services;
    }
}
