/*
 * Holds the door-panel settings that are edited and validated: default input and relay layouts,
 * PIR motion counters and forced-open timings. The constructors shown here both run SetDefaults
 * and create the two configuration lists. A caller then fills those lists with
 * SetupPRSDoorInputsAndRelays or SetupODMDefaultInputsAndRelays. Each of these appends entries
 * linked back to this panel and to the Customer it has at call time. Validate gathers the base
 * class results, the cross-field motion checks, the input and relay checks and a parse check on
 * four IP address strings into one list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;

namespace ProtectorNet.Db
{
	[Serializable]
	[DataContract]
	public sealed partial class DoorPanel : HardwarePanel, IValidatableObject, IAffectPanelChanges
	{
		/// <summary>
		/// Overrides the HardwarePanel hook and hands the whole object to DefaultsModelManager.
		/// Both constructors below call it, so whatever it assigns is the starting state of every
		/// DoorPanel they build.
		/// </summary>
		public sealed override void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}

		/// <summary>
		/// Appends a fixed layout of 32 inputs and 32 relays in four blocks of eight channels.
		/// Block i covers panel indexes 8i to 8i + 7 and serves doors 2i and 2i + 1, so the panel
		/// ends up with doors 0 to 7. Nothing is cleared first, so a second call appends a second
		/// copy. The lists must already exist, and both constructors create them. Customer is read
		/// from this panel when the method runs, so assign it before calling.
		/// </summary>
		public void SetupPRSDoorInputsAndRelays()
		{
			// Input block i: slots 0–2 and 6 belong to door 2i, and slots 3–5 and 7 belong to door
			// 2i + 1. For example, i = 2 gives indexes 16 to 23, doors 4 and 5, and name suffixes
			// 3-1 to 3-6.
			for (int i = 0; i < 4; ++i)
			{
				// Slot 0 is the request-to-exit input of the even door. The name uses the
				// one-based block number, so i = 0 yields the suffix 1-1.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = i * 8,
					DoorIndex = i + i,
					InputUsage = IOInputUsage.RequestToExit,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-1",
				});
				// Slot 1 is the even door's contact. Unlike the exit and alarm inputs around it,
				// it is inverted, has ReportEnd false and is marked DoNotReportEvents.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 1 + i * 8,
					DoorIndex = i + i,
					InputUsage = IOInputUsage.DoorContact,
					IsSupervised = false,
					ReportEnd = false,
					IsInverted = true,
					DoNotReportEvents = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-2",
				});
				// Slot 2 is an auxiliary alarm still tied to the even door 2i; the next slot
				// switches to the odd door.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 2 + i * 8,
					DoorIndex = i + i,
					InputUsage = IOInputUsage.AuxAlarm,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-3",
				});
				// From slot 3 on, DoorIndex is 2i + 1, so for i = 0 this input belongs to door 1
				// while its index on the panel is 3.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 3 + i * 8,
					DoorIndex = i + i + 1,
					InputUsage = IOInputUsage.AuxAlarm,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-4",
				});
				// Slot 4 mirrors slot 0 for the odd door: a request-to-exit input at index 8i + 4.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 4 + i * 8,
					DoorIndex = i + i + 1,
					InputUsage = IOInputUsage.RequestToExit,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-5",
				});
				// Slot 5 mirrors slot 1 for the odd door, with the same inversion and suppressed
				// reporting. As a result, every door in the layout has exactly one contact, at
				// index 8i + 1 or 8i + 5.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 5 + i * 8,
					DoorIndex = i + i + 1,
					InputUsage = IOInputUsage.DoorContact,
					IsSupervised = false,
					ReportEnd = false,
					IsInverted = true,
					DoNotReportEvents = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + (i + 1) + "-6",
				});
				// Slots 6 and 7 are NoUsage placeholders. Their name carries no block number, so
				// all eight such inputs across the four blocks share one name, and only
				// IndexOnPanel and DoorIndex tell them apart.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 6 + i * 8,
					DoorIndex = i + i,
					InputUsage = IOInputUsage.NoUsage,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + Generic.NotApplicable,
				});
				// The second placeholder goes to the odd door, keeping the four-and-four split
				// between the two doors of a block.
				this.InputConfigurationItems.Add(new PRSInputConfiguration
				{
					IndexOnPanel = 7 + i * 8,
					DoorIndex = i + i + 1,
					InputUsage = IOInputUsage.NoUsage,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " " + Generic.NotApplicable,
				});
			}

			// Relay block i uses the same index scheme, 8i to 8i + 7: slots 0–3 belong to door 2i
			// and slots 4–7 to door 2i + 1. Each door gets one lock, two sirens and one NoUsage
			// relay, all with DoNotReportEvents set and IsNormallyClosed false.
			for (int i = 0; i < 4; ++i)
			{
				// Slot 0 is the even door's lock, named with suffix (i + 1)-1.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = i * 8,
					DoorIndex = i + i,
					RelayUsage = IORelayUsage.ProtectLock,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-1",
				});
				// Slots 1 and 2 are both sirens for the even door, named with suffixes -2 and -3.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 1 + i * 8,
					DoorIndex = i + i,
					RelayUsage = IORelayUsage.Siren,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-2",
				});
				// Second siren of the even door, at index 8i + 2, directly below the unused slot
				// 3.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 2 + i * 8,
					DoorIndex = i + i,
					RelayUsage = IORelayUsage.Siren,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-3",
				});
				// Slot 3 is unused but still bound to the even door, so each door of the block
				// keeps four relays.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 3 + i * 8,
					DoorIndex = i + i,
					RelayUsage = IORelayUsage.NoUsage,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + Generic.NotApplicable,
				});
				// Slot 4 is the odd door's lock. The name suffix continues at -4 rather than
				// restarting, so relay names run from -1 to -6 across both doors of a block, while
				// slots 3 and 7 carry no number.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 4 + i * 8,
					DoorIndex = i + i + 1,
					RelayUsage = IORelayUsage.ProtectLock,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-4",
				});
				// Slots 5 and 6 are the odd door's two sirens, named -5 and -6.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 5 + i * 8,
					DoorIndex = i + i + 1,
					RelayUsage = IORelayUsage.Siren,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-5",
				});
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 6 + i * 8,
					DoorIndex = i + i + 1,
					RelayUsage = IORelayUsage.Siren,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + (i + 1) + "-6",
				});
				// Slot 7 closes the block; for i = 3 it is index 31, the last of the 32 relays.
				this.RelayConfigurationItems.Add(new IORelayConfiguration
				{
					IndexOnPanel = 7 + i * 8,
					DoorIndex = i + i + 1,
					RelayUsage = IORelayUsage.NoUsage,
					DoNotReportEvents = true,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " " + Generic.NotApplicable,
				});
			}

		}

		/// <summary>
		/// Appends sixteen inputs and sixteen relays, each at indexes 0 to 15, with values chosen
		/// by panelModel.FirmwareDeviceType. There is one set for ODM, one shared by Gaba8, Gaba4
		/// and ITU8_FLEXI, and one for every other type. Each entry records both a current usage
		/// and a default usage. Input names use the zero-based index (0 to 15), while relay names
		/// use index plus one (1 to 16). Nothing is cleared first, and a null panelModel throws
		/// when its type is read.
		/// </summary>
		public void SetupODMDefaultInputsAndRelays(IPanelModel panelModel)
		{
			// ODM layout with two doors. The second door is expressed through DoorIndex 1, while
			// its inputs keep the plain RegularSensor and OpenerSensor usages; the Door2 variants
			// appear only as recorded defaults.
			if (panelModel.FirmwareDeviceType == FirmwareDeviceType.ODM)
			{
				// Index 0 is door 0's protection input, with the same usage and default in all
				// three branches.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 0,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.DoorProtection,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 0",

				});
				// Index 1 is a regular sensor on door 0, with the same usage and default.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 1,
					InputUsage = IOInputUsageOld.RegularSensor,
					DefaultInputUsage = IOInputUsageOld.RegularSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 1",
				});
				// Index 2 is door 0's opener sensor. It is inverted and has DoNotReportEvents set,
				// the same as in the fallback branch.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 2,
					InputUsage = IOInputUsageOld.OpenerSensor,
					DefaultInputUsage = IOInputUsageOld.OpenerSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 2",
					DoNotReportEvents = true,
				});
				// Index 3 is door 1's counterpart of index 1. Its current usage is RegularSensor
				// with DoorIndex 1, but its default is Door2Protection, so usage and default
				// differ here.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 3,
					InputUsage = IOInputUsageOld.RegularSensor,
					DefaultInputUsage = IOInputUsageOld.Door2Protection,
					DoorIndex = 1,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 3",

				});
				// Index 4 mirrors index 2 for door 1. It is inverted with events suppressed; its
				// current usage is OpenerSensor but its default is Door2OpenerSensor.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 4,
					InputUsage = IOInputUsageOld.OpenerSensor,
					DefaultInputUsage = IOInputUsageOld.Door2OpenerSensor,
					DoorIndex = 1,
					IsSupervised = false,
					IsInverted = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 4",
					DoNotReportEvents = true,
				});
				// Indexes 5 to 15 are spare Unused inputs on door 0, with matching usage and
				// default. Each branch lists all of them, so each branch appends exactly sixteen
				// inputs in index order.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 5,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 5",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 6,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 6",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 7,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 7",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 8,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 8",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 9,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 9",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 10,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 10",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 11,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 11",
				});

				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 12,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 12",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 13,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 13",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 14,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 14",
				});
				// Index 15 is the last input. The relay section starts again at index 0 and names
				// its entries from Output 1.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 15,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 15",
				});


				// Relay index 0 is door 0's lock. It is named Output 1 because relay names count
				// from one, while input names count from zero.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 0,
					RelayUsage = IORelayUsageOld.Door1Lock,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Door1Lock,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 1",

				});
				// Relay index 1 is placed on door 1 and currently acts as a lock (Door1Lock with
				// DoorIndex 1). Its recorded default is Intruder, so this is the one relay in the
				// branch whose usage and default differ.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 1,
					RelayUsage = IORelayUsageOld.Door1Lock,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Intruder,
					DoorIndex = 1,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 2",

				});
				// Index 2 is the siren. It is the only relay in this branch with DoNotReportEvents
				// false, so it is the one output whose events are reported.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 2,
					RelayUsage = IORelayUsageOld.Siren,
					DoNotReportEvents = false,
					DefaultRelayUsage = IORelayUsageOld.Siren,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 3",

				});
				// Indexes 3 to 15 are spare NoUsage relays on door 0 with events suppressed; they
				// bring the relay count for this branch to sixteen.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 3,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 4",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 4,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 5",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 5,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 6",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 6,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 7",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 7,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 8",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 8,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 9",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 9,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 10",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 10,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 11",
				});

				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 11,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 12",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 12,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 13",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 13,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 14",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 14,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 15",
				});
				// Index 15, named Output 16, is the last relay of the ODM layout.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 15,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 16",
				});
			}
			else if (panelModel.FirmwareDeviceType == FirmwareDeviceType.Gaba8 || panelModel.FirmwareDeviceType == FirmwareDeviceType.Gaba4 || panelModel.FirmwareDeviceType == FirmwareDeviceType.ITU8_FLEXI)
			{
				// Gaba8, Gaba4 and ITU8_FLEXI share this layout. The first five inputs all start
				// as DoorProtection, and the first three relays start as NotAssigned. Their
				// defaults carry the specific roles that the ODM branch uses as current values.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 0,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.DoorProtection,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 0",

				});
				// Index 1 has current usage DoorProtection and default RegularSensor; DoorIndex
				// stays 0.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 1,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.RegularSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 1",
				});
				// Index 2 is inverted, like the ODM opener sensor, but sets no DoNotReportEvents,
				// so that flag keeps the value it had when the object was created.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 2,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.OpenerSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 2",
				});
				// Indexes 3 and 4 sit on door 1, with defaults Door2Protection and
				// Door2OpenerSensor. Unlike the ODM branch, index 4 below is not inverted.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 3,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.Door2Protection,
					DoorIndex = 1,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 3",

				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 4,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.Door2OpenerSensor,
					DoorIndex = 1,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 4",
				});
				// Spare inputs 5 to 15 are the same as in the other two branches.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 5,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 5",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 6,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 6",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 7,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 7",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 8,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 8",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 9,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 9",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 10,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 10",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 11,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 11",
				});

				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 12,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 12",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 13,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 13",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 14,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 14",
				});
				// Index 15 ends the inputs for this family.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 15,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 15",
				});


				// Relays 0 to 2 start as NotAssigned, with defaults Door1Lock, Intruder and Siren.
				// Relay 1 is tied to door 1, as in the ODM branch.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 0,
					RelayUsage = IORelayUsageOld.NotAssigned,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Door1Lock,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 1",

				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 1,
					RelayUsage = IORelayUsageOld.NotAssigned,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Intruder,
					DoorIndex = 1,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 2",

				});
				// Relay 2 is again the only relay with DoNotReportEvents false, even though its
				// current usage is NotAssigned.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 2,
					RelayUsage = IORelayUsageOld.NotAssigned,
					DoNotReportEvents = false,
					DefaultRelayUsage = IORelayUsageOld.Siren,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 3",

				});
				// Relays 3 to 15 are NoUsage spares, identical to the ODM branch.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 3,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 4",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 4,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 5",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 5,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 6",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 6,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 7",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 7,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 8",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 8,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 9",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 9,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 10",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 10,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 11",
				});

				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 11,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 12",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 12,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 13",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 13,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 14",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 14,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 15",
				});
				// Output 16 is the last relay for this family.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 15,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 16",
				});
			}
			else
			{
				// Fallback for every other FirmwareDeviceType. All usages equal their defaults.
				// The second door is described by the Door2 usages, while DoorIndex stays 0 for
				// every input and relay.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 0,
					InputUsage = IOInputUsageOld.DoorProtection,
					DefaultInputUsage = IOInputUsageOld.DoorProtection,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 0",

				});
				// Index 1 is a regular sensor on door 0.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 1,
					InputUsage = IOInputUsageOld.RegularSensor,
					DefaultInputUsage = IOInputUsageOld.RegularSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 1",
				});
				// Index 2 is door 0's opener sensor, inverted with events suppressed, the same as
				// in the ODM branch.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 2,
					InputUsage = IOInputUsageOld.OpenerSensor,
					DefaultInputUsage = IOInputUsageOld.OpenerSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = true,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 2",
					DoNotReportEvents = true,
				});
				// Index 3 uses Door2Protection as its current usage, not only as its default, and
				// keeps DoorIndex 0. Here the second door is identified by usage, where the ODM
				// branch uses DoorIndex 1.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 3,
					InputUsage = IOInputUsageOld.Door2Protection,
					DefaultInputUsage = IOInputUsageOld.Door2Protection,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 3",

				});
				// Index 4 is the second door's opener sensor; unlike index 2, it is neither
				// inverted nor marked DoNotReportEvents.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 4,
					InputUsage = IOInputUsageOld.Door2OpenerSensor,
					DefaultInputUsage = IOInputUsageOld.Door2OpenerSensor,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 4",
				});
				// Spare inputs 5 to 15, as in the other branches.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 5,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 5",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 6,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 6",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 7,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 7",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 8,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 8",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 9,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 9",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 10,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 10",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 11,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 11",
				});

				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 12,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 12",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 13,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 13",
				});
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 14,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 14",
				});
				// Index 15 ends the fallback inputs.
				this.InputConfigurationItems.Add(new ODMInputConfiguration
				{
					IndexOnPanel = 15,
					InputUsage = IOInputUsageOld.Unused,
					DefaultInputUsage = IOInputUsageOld.Unused,
					DoorIndex = 0,
					IsSupervised = false,
					IsInverted = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Input + " 15",
				});


				// Relay 0 is the lock, with a matching default.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 0,
					RelayUsage = IORelayUsageOld.Door1Lock,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Door1Lock,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 1",

				});
				// Relay 1 is Intruder as both usage and default and stays on door 0, where the
				// other two branches put it on door 1.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 1,
					RelayUsage = IORelayUsageOld.Intruder,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.Intruder,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 2",

				});
				// Relay 2, the siren, reports events; every other relay in this branch suppresses
				// them.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 2,
					RelayUsage = IORelayUsageOld.Siren,
					DoNotReportEvents = false,
					DefaultRelayUsage = IORelayUsageOld.Siren,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 3",

				});
				// Relays 3 to 15 are NoUsage spares.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 3,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 4",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 4,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 5",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 5,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 6",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 6,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 7",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 7,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 8",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 8,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 9",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 9,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 10",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 10,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 11",
				});

				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 11,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 12",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 12,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 13",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 13,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 14",
				});
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 14,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 15",
				});
				// Output 16 closes the fallback layout; with it, this branch too has appended
				// sixteen relays.
				this.RelayConfigurationItems.Add(new ODMRelayConfiguration
				{
					IndexOnPanel = 15,
					RelayUsage = IORelayUsageOld.NoUsage,
					DoNotReportEvents = true,
					DefaultRelayUsage = IORelayUsageOld.NoUsage,
					DoorIndex = 0,
					IsNormallyClosed = false,
					Customer = this.Customer,
					ParentPanel = this,
					Name = SystemWide.Output + " 16",
				});
			}
		}

		/// <summary>
		/// Range 1 to 16, default 8. ValidatePIRMotions also requires MotionOnDetections to be no
		/// greater than this value. Required cannot fail on a non-nullable short, so only the Range
		/// and that cross-field check constrain it.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Counts, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_MotionTotalSampling_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_MotionTotalSampling_PlaceHolder")]
		[Display(Name = "DoorPanel_MotionTotalSampling_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)8)]
		public short MotionTotalSampling
		{
			get;
			set;
		}

		/// <summary>
		/// Range 1 to 16, default 5. It is valid only when it is at most MotionTotalSampling and
		/// strictly greater than MotionOffDetections. The defaults 8, 5 and 3 satisfy both rules,
		/// since 5 ≤ 8 and 3 &lt; 5.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Counts, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_MotionOnDetections_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_MotionOnDetections_PlaceHolder")]
		[Display(Name = "DoorPanel_MotionOnDetections_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)5)]
		public short MotionOnDetections
		{
			get;
			set;
		}

		/// <summary>
		/// Range 0 to 15, one below the on count's range at each end, which fits the rule that it
		/// must stay strictly below MotionOnDetections. With On = 1, the only accepted value is 0.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Counts, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_MotionOffDetections_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_MotionOffDetections_PlaceHolder")]
		[Display(Name = "DoorPanel_MotionOffDetections_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)3)]
		public short MotionOffDetections
		{
			get;
			set;
		}

		/// <summary>
		/// Stored as a short but limited by Range to 0 to 255, with unit type Seconds_1 and default
		/// 2.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Seconds_1, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_MotionMinimumHoldTime_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_MotionMinimumHoldTime_PlaceHolder")]
		[Display(Name = "DoorPanel_MotionMinimumHoldTime_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)2)]
		public short MotionMinimumHoldTime
		{
			get;
			set;
		}

		/// <summary>
		/// Range 0 to 255, default 2, with the same unit attribute as the hold time. The (short)
		/// cast makes the attribute hold a short, matching the property type, which a plain 2 would
		/// not.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Seconds_1, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_ForcedOpenBuzzerAdditionalTime_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_ForcedOpenBuzzerAdditionalTime_PlaceHolder")]
		[Display(Name = "DoorPanel_ForcedOpenBuzzerAdditionalTime_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)2)]
		public short ForcedOpenBuzzerAdditionalTime
		{
			get;
			set;
		}

		/// <summary>
		/// Narrower than the other timings: Range 0 to 10, default 2.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 10, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[UnitTypeAttribute(UnitTypes.Seconds_1, 1, 1)]
		[FieldDescription(typeof(Lang.InputInfo), "DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_PlaceHolder")]
		[Display(Name = "DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label", ResourceType = typeof(Lang.InputInfo))]
		[DefaultValue((short)2)]
		public short ForcedOpenBlockingTimeAfterDoorClosed
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable and without Required. Null passes validation because RangeAttribute accepts
		/// null, while a non-null value must be 1 to 255. Its DefaultValue is an int, matching the
		/// int? type, unlike the short casts on the properties above.
		/// </summary>
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(1)]
		[Range(1, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		public int? OSDPCode
		{
			get;
			set;
		}

		/// <summary>
		/// Only model.Identifier is kept, so model must not be null. The two lists are created
		/// last, replacing any lists SetDefaults may have assigned, so this constructor always
		/// returns with empty input and relay lists, ready for a Setup method.
		/// </summary>
		public DoorPanel(Customer customer, Partition partition, IPanelModel model, int siteId, string name, string description, string macAddress, int password)
		{ 
			// Runs before the assignments, so the supplied customer, name, address and other
			// arguments take precedence over anything SetDefaults sets on the same properties.
			SetDefaults();
			
			this.Customer = customer;
			this.Partition = partition;
			this.Name = name;
			this.PanelMacAddress = macAddress;
			this.Description = description;
			this.PanelModel = model.Identifier;
			this.SiteId = siteId;
			this.PanelPassword = password;

			// Without these lists, the Setup methods would throw on their first Add.
			this.InputConfigurationItems = new List<PanelInputConfiguration>();
			this.RelayConfigurationItems = new List<PanelRelayConfiguration>();
		}

		/// <summary>
		/// Creates the lists before SetDefaults, the reverse of the other constructor, so they
		/// already exist while SetDefaults runs and anything it adds to them is kept.
		/// </summary>
		public DoorPanel()
		{
			this.InputConfigurationItems = new List<PanelInputConfiguration>();
			this.RelayConfigurationItems = new List<PanelRelayConfiguration>();

			SetDefaults();
		}

		/// <summary>
		/// Collects every problem rather than stopping at the first. Base class results come first,
		/// then the motion counter checks, then inputs, then relays, then one entry per IP field
		/// that fails to parse. The motion results carry no member names, so they apply to the
		/// object as a whole, while each IP error names its field.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> retVal = new List<ValidationResult>();
			retVal.AddRange(base.Validate(validationContext));
			retVal.AddRange(ValidatePIRMotions(validationContext));
			retVal.AddRange(ValidateInputs(validationContext));
			retVal.AddRange(ValidateRelays(validationContext));

			// IP fields validation
			IPAddress ipAddress;
			// Looked up by name through reflection; a name with no matching public property is
			// skipped, so the loop runs whether or not the type declares all four.
			string[] ipFields = new[] { "PanelIPAddress", "PanelSubnetMask", "GatewayIPAddress", "DnsIPAddress" };

			foreach (string ipField in ipFields)
			{
				// GetProperties runs again for each name, and FirstOrDefault yields null when
				// nothing matches, which the check below handles.
				PropertyInfo ipProperty = GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
				if (ipProperty != null)
				{
					// The cast requires the property to be a string; a property with one of these
					// names but another type would throw here.
					string ipAddressStr = (string)ipProperty.GetValue(this, null);
					// Null or empty means the field was left blank and is not an error. Otherwise
					// IPAddress.TryParse decides, and it accepts IPv6 text and shortened IPv4
					// forms as well as dotted quads.
					if (!string.IsNullOrEmpty(ipAddressStr) && !IPAddress.TryParse(ipAddressStr, out ipAddress))
						retVal.Add(new ValidationResult(Lang.Validation.InvalidIPAddress, new[] { ipField }));
				}
			}
			// The list is never null; an empty list means the panel passed every check.
			return retVal;
		}

		/// <summary>
		/// Two cross-field rules on the motion counters: MotionOnDetections must not exceed
		/// MotionTotalSampling, and MotionOffDetections must be strictly less than
		/// MotionOnDetections. Equality passes the first rule but fails the second. For example,
		/// Total 4, On 5, Off 5 yields both errors, while Total 8, On 5, Off 3 yields none.
		/// </summary>
		private IEnumerable<ValidationResult> ValidatePIRMotions(ValidationContext validationContext)
		{
			List<ValidationResult> retVal = new List<ValidationResult>();

			if (MotionOnDetections > MotionTotalSampling)
				retVal.Add(new ValidationResult(Lang.Validation.MotionOnGreaterThanTotal));

			if (MotionOffDetections >= MotionOnDetections)
				retVal.Add(new ValidationResult(Lang.Validation.MotionOnGreaterThanOff));

			return retVal;
		}
	}
}
