/*
 * Maps an alarm panel type to its command service and resolves that service from the container, so
 * each call gets whatever lifetime the container registered for it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.RENBELIX.SignalR;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Abstract;
using System.Collections.Concurrent;

namespace ProtectorNet.Alarm.RENBELIX
{
    public class AlarmFactory : IAlarmFactory
    {
        private IServiceProvider _serviceProvider;

        public AlarmFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Only RENBELIX is handled; any other AlarmPanelType value falls to the default branch and
        /// throws NotImplementedException.
        /// </summary>
        public IIxroViamandService GetIxroViamand(AlarmPanelType type)
        {
            switch (type)
            {
                case AlarmPanelType.RENBELIX:
                    // RENBELIXIxroViamands is registered as transient, so each call returns a new
                    // instance.
                    return _serviceProvider.GetRequiredService<RENBELIXIxroViamands>();
                default:
                    throw new NotImplementedException($"IIxroViamandService does not implement {type}");
            }
        }
    }
}
