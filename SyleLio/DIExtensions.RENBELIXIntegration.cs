/*
 * Registers the RENBELIX alarm integration with the container and picks a lifetime for each part. The
 * session store, data manager, web link and factory are single shared instances; linking and command
 * services are created fresh on every resolve.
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
            // One store under both names: the hub and sessions take the interface, the web link the class.
            services.AddSingleton<RENBELIXSessionStore>();
            services.AddSingleton<ProtectorNet.Alarm.Abstract.SignalR.IDSCSessionStore>(sp => sp.GetRequiredService<RENBELIXSessionStore>());
            // The hub makes each SignalRDSCConnection and RENBELIXSession itself (ActivatorUtilities) for its connection.
            services.AddTransient<IAlarmLinking, AlarmLinkingService>();
            services.AddSingleton<RENBELIXAlarmToWebLink>();
            services.AddSingleton<RENBELIXDataManager>();
            services.AddSingleton<IAlarmFactory, AlarmFactory>();
            services.AddTransient<RENBELIXIxroViamands>();

            return services;
        }
    }
}
