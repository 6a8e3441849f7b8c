/*
 * Carries a door's tracked status out of an action as a result object: the constructor copies all
 * sixteen status fields of a DoorStatusEntity into matching properties, one assignment each, and
 * the class does no other work.
 */
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

using ProtectorNet.Controllers;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Utilities;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// A new DoorStatusEntity field reaches callers only if both a property here and an assignment
    /// in the constructor are added.
    /// </summary>
    public class GetDoorStatusActionResult : IActionResult
    {
        /// <summary>
        /// Nullable, so a value the entity leaves null passes through as null instead of a default.
        /// </summary>
        public DoorStatus? Position { get; set; }

        public DoorLockState? Lock { get; set; }

        public DoorTimeZoneMode? TimeZone { get; set; }

        public OverrideType? Override { get; set; }

        public OutputStatus? AutoOpener { get; set; }

        public InputStatus? REX { get; set; }

        public InputStatus? Motion { get; set; }

        public InputStatus? OpenerREX { get; set; }

        public InputStatus? OpenerRTE { get; set; }

        public uint? CrisisLevel { get; set; }

        public InputStatus? Mantrap { get; set; }

        public bool? Armed { get; set; }

        public ConnectionStatus? Connection { get; set; }

        public TamperStatus? Tamper { get; set; }

        public BatteryStatus? Battery { get; set; }

        public SignalStrength? Signal { get; set; }

        /// <summary>
        /// result is dereferenced on the first assignment, so a null entity throws
        /// NullReferenceException before any property is set.
        /// </summary>
        public GetDoorStatusActionResult(DoorStatusEntity result)
        {
            Position = result.Position;
            Lock = result.Lock;
            TimeZone = result.TimeZone;
            Override = result.Override;
            AutoOpener = result.AutoOpener;
            REX = result.REX;
            Motion = result.Motion;
            OpenerREX = result.OpenerREX;
            OpenerRTE = result.OpenerRTE;
            CrisisLevel = result.CrisisLevel;
            Mantrap = result.Mantrap;
            Armed = result.Armed;
            Connection = result.Connection;
            Tamper = result.Tamper;
            Battery = result.Battery;
            Signal = result.Signal;
        }
    }
}
