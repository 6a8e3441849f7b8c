using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.RENBELIX;

namespace ProtectorNet;

public static partial class DIExtensions
{
    /// <summary>
    /// Registers the alarm-panel services. RENBELIXIxroViamands must stay registered, because
    /// AlarmFactory resolves it by its concrete type. RENBELIXServerProcess is a singleton, so every
    /// consumer shares one instance.
    /// </summary>
    public static IServiceCollection AddRENBELIXIntegration(this IServiceCollection services, IConfiguration config)
    {
        services.AddTransient<IAlarmLinking, Alarm.RENBELIX.Services.AlarmLinkingService>();
        services.AddSingleton<IAlarmToWebLink, RENBELIXAlarmToWebLink>();
        services.AddSingleton<IAlarmFactory, AlarmFactory>();

        services.AddTransient<RENBELIXIxroViamands>();
        services.AddSingleton<RENBELIXServerProcess>();
        services.AddHostedService<RENBELIXFeature>();
        return services;
    }
}
