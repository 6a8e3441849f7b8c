/*
 * Registers the RENBELIX alarm integration with the container and picks a lifetime for each part. The
 * session store, data manager, web link and factory are single shared instances. The SignalR
 * connection lives per scope, and sessions, linking and command services are created fresh on
 * every resolve.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.RENBELIX;
using ProtectorNet.Alarm.RENBELIX.Services;
using ProtectorNet.Alarm.RENBELIX.SignalR;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddRENBELIXIntegration(this IServiceCollection services, IConfiguration config)
        {
            services.AddTransient<RENBELIXSession>();
            services.AddSingleton<ProtectorNet.Alarm.Abstract.SignalR.IDSCSessionStore, RENBELIXSessionStore>();
            services.AddScoped<SignalRDSCConnection>();
            services.AddTransient<IAlarmLinking, AlarmLinkingService>();
            services.AddSingleton<RENBELIXAlarmToWebLink>();
            services.AddSingleton<RENBELIXDataManager>();
            services.AddSingleton<IAlarmFactory, AlarmFactory>();
            services.AddTransient<RENBELIXIxroViamands>();

            return services;
        }
    }
}
