/*
 * Declares the settable properties that describe an alarm panel type: its name, its AlarmPanelType
 * value, and how many partitions and zones it supports.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    public interface ITypeModel
    {
        string Name { get; set; }
        AlarmPanelType Type { get; set; }
        int NumOfPartitionsSupported { get; set; }
        int NumOfZonesSupported { get; set; }
    }
}
