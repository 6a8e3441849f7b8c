/*
 * Extension method on the service collection that adds no registrations and returns the same
 * collection, so calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Valerus;
using ProtectorNet.MultiTenant;
using System.Net.Http.Json;

namespace ProtectorNet.Cameras.Valerus
{
    public static class DIExtensiosn
    {
        public static IServiceCollection AddValerusIntegration(this IServiceCollection services)
        {
            return services;
        }
    }
}
