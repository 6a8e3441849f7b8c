using System;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;

namespace ProtectorNet.Alarm.RENBELIX;

public class AlarmFactory : IAlarmFactory
{
    private IServiceProvider _serviceProvider;
    public AlarmFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Only Envisalink panels are supported. Any other panel type throws NotImplementedException
    /// rather than returning null. The factory is a singleton, so transient RENBELIXIxroViamands come
    /// from the root provider.
    /// </summary>
    public IIxroViamandService GetIxroViamand(AlarmPanelType type)
    {
        switch (type)
        {
            case AlarmPanelType.Envisalink:
                return _serviceProvider.GetRequiredService<RENBELIXIxroViamands>();
            default:
                throw new NotImplementedException($"IIxroViamandService does not implement {type}");
        }
    }
}
