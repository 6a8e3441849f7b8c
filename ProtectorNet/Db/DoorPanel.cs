/*
 * Builds and checks the stored configuration of a door controller panel. The setup methods append
 * fixed input and relay layouts to InputConfigurationItems and RelayConfigurationItems: an
 * eight-door layout built in a loop, and three sixteen-slot layouts chosen by the model's firmware
 * device type. Every item they add points back at this panel and copies its customer. The
 * constructors create both lists empty and apply defaults, so a setup method is called afterwards
 * to fill them. Validate gathers base, motion-sampling, input, relay and IP-address checks into
 * one list, and the motion rules tie MotionTotalSampling, MotionOnDetections and
 * MotionOffDetections together.
 */
namespace ProtectorNet.Db
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using ProtectorNet.Controllers.Gen1.Abstract;
    using ProtectorNet.PanelChangeTracker;
    using Lang = ProtectorNet.Lang;
    using ProtectorNet.ModelBinder;

    /// <summary>
    /// Door panel (Controller) entity, occured as a mini-server, capable fo controlling connected doors, dealing with inputs, 
    /// and providing access to system after validation of provided credentials
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed partial class DoorPanel : HardwarePanel, IValidatableObject, IAffectPanelChanges
    {
        /// <inheritdoc />
        public override sealed void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
        
        /// <summary>
        /// Set up the default inputs and relays reserved for a pre-defined hardware
        /// </summary>
        public void SetupPRSDoorInputsAndRelays()
        {
            // Builds eight doors in four passes. Pass i owns slots i*8 to i*8+7 and doors 2i and
            // 2i+1, so i = 2 fills input and relay slots 16 to 23 for doors 4 and 5 and names the
            // first input "Input 3-1". Within a pass, the even door gets sensor, locker and exit
            // button at offsets 0 to 2, and the odd door gets exit button, sensor and locker at
            // offsets 3 to 5. Offsets 6 and 7 stay NotApplicable. Relays at offsets 0 and 4 are
            // the door relays. Lockers are inverted and have DoNotReportEvents set. Items are only
            // appended, so a second call adds another 64.
            var panel = this;

            //Door Inputs => 32 in total. Each 2 Door, has 8 inputs. Each 4 Doors share 16 inputs. 
            for (int i = 0; i < 4; i++)
            {
                //Input 1-1 (door sensor, offset 0 bit, first two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = (i * 8),
                    DoorIndex = (i + i),
                    InputUsage = IOInputUsage.DoorSensor,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-1",
                });

                //Input 1-2 (Locker, offset 1 bit, first two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 1),
                    DoorIndex = (i + i),
                    InputUsage = IOInputUsage.Locker,
                    IsSupervised = false,
                    ReportEnd = false,
                    IsInverted = true,
                    DoNotReportEvents = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-2",
                });

                //Input 1-3 (Button, offset 2 bit, first two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 2),
                    DoorIndex = (i + i),
                    InputUsage = IOInputUsage.ExitButton,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-3",
                });

                //Input 2-4 (Button, offset 3 bit, second two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 3),
                    DoorIndex = (i + i + 1),
                    InputUsage = IOInputUsage.ExitButton,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-4",
                });

                //Input 2-5 (door sensor, offset 4 bit, second two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 4),
                    DoorIndex = (i + i + 1),
                    InputUsage = IOInputUsage.DoorSensor,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-5",
                });

                //Input 2-6 (Locker, offset 5 bit, second two doors)
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 5),
                    DoorIndex = (i + i + 1),
                    InputUsage = IOInputUsage.Locker,
                    IsSupervised = false,
                    ReportEnd = false,
                    IsInverted = true,
                    DoNotReportEvents = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + (i + 1) + "-6",
                });

                //Input 1-7 (no use, offset 6 bit) [Generic]
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 6),
                    DoorIndex = (i + i),
                    InputUsage = IOInputUsage.NotApplicable,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + Lang.Generic.NotApplicable,
                });

                //Input 2-8 (no use, offset 7 bit) [Generic]
                panel.InputConfigurationItems.Add(new PRSInputConfiguration
                {
                    IndexOnPanel = ((i * 8) + 7),
                    DoorIndex = (i + i + 1),
                    InputUsage = IOInputUsage.NotApplicable,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + Lang.Generic.NotApplicable,
                });
            }

            //Door Relays => 32 in total.
            for (int i = 0; i < 4; i++)
            {
                //Relay 1-1 (Door, offset 0 bit, first door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = (i * 8),
                    DoorIndex = (i + i),
                    RelayUsage = IORelayUsage.Door,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-1",
                });

                //Relay 1-2 (None, offset 1 bit, first door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 1),
                    DoorIndex = (i + i),
                    RelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-2",
                });

                //Relay 1-3 (None, offset 2 bit, first door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 2),
                    DoorIndex = (i + i),
                    RelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true ,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-3",
                });

                //Relay 1-4 (no use, offset 3 bit, first door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 3),
                    DoorIndex = (i + i),
                    RelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + Lang.Generic.NotApplicable,
                });

                //Relay 2-1 (Door, offset 4 bit, second door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 4),
                    DoorIndex = (i + i + 1),
                    RelayUsage = IORelayUsage.Door,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-4",
                });

                //Relay 2-2 (None, offset 5 bit, second door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 5),
                    DoorIndex = (i + i + 1),
                    RelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-5",
                });

                //Relay 2-3 (None, offset 6 bit, second door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 6),
                    DoorIndex = (i + i + 1),
                    RelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + (i + 1) + "-6",
                });

                //Relay 2-4 (no use, offset 7 bit, second door)
                panel.RelayConfigurationItems.Add(new IORelayConfiguration
                {
                    IndexOnPanel = ((i * 8) + 7),
                    DoorIndex = (i + i + 1),
                    RelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " " + Lang.Generic.NotApplicable,
                });
            }
        }

        /// <summary>
        /// Fills sixteen input slots and sixteen relay slots, IndexOnPanel 0 to 15, with ODM items
        /// whose layout depends only on panelModel.FirmwareDeviceType; panelModel itself is never
        /// stored, and a null panelModel throws at the first comparison. Each item carries both a
        /// current usage and a DefaultInputUsage or DefaultRelayUsage. Inputs are named by their
        /// index, "Input 0" to "Input 15", while relays are named by index plus one, so slot 0 is
        /// "Output 1". Virtual slots are named V-1, V-2 and so on. Most slots with no role get
        /// NotApplicable, while virtual slots and input 0 get None.
        /// </summary>
        public void SetupODMDefaultInputsAndRelays(IPanelModel panelModel)
        {
            // Every item gets ParentPanel set to this panel and Customer copied from this.Customer
            // as it stands at call time, so Customer needs to be assigned before this runs for the
            // items to carry it. Nothing clears the two lists or checks for an existing
            // IndexOnPanel. Calling this on a panel that already has items, or after
            // SetupPRSDoorInputsAndRelays, therefore leaves duplicate slot numbers. Both lists
            // must already exist, which every constructor ensures.
            var panel = this;

            // Picks one of three layouts. For TRDv1_POE there are two doors: inputs 1 and 2 belong
            // to door 0, inputs 3 and 4 to door 1, inputs 5 to 8 and relays 3 to 7 are virtual,
            // relays 0 and 1 are assigned to doors 0 and 1, and relay 2 is OpenByReader. For
            // TRDv1_SPEED, TRDv1_WiFi and TRDv1_Zero the physical slots are the same, but every
            // current usage is None, the intended role sits only in the default usage, and there
            // are no virtual slots. Any other type gets one door with every slot on door 0, relay
            // 1 as backlight, and virtual slots laid out as for POE. In all three branches, relay
            // 2 is the only relay that reports events.
            if (panelModel.FirmwareDeviceType == FirmwareDeviceType.TDM)
            {
                //Input 0 (none, offset 0 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + 0,
                });

                //Input 1 (door sensor, offset 1 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsage.DoorSensor,
                    DefaultInputUsage = IOInputUsage.DoorSensor,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + 1,
                });

                //Input 2 (Locker, offset 2 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsage.Locker,
                    DefaultInputUsage = IOInputUsage.Locker,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + 2,
                    DoNotReportEvents = true,
                });

                //Input 3 (door sensor, offset 3 bit, second door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsage.DoorSensor,
                    DefaultInputUsage = IOInputUsage.Button,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + 3,
                });

                //Input 4 (Locker, offset 4 bit, second door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsage.Locker,
                    DefaultInputUsage = IOInputUsage.ExitButton,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " " + 4,
                    DoNotReportEvents = true,
                });

                //Input 5 (no use, offset 5 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-1",
                    Virtual = true,
                });

                //Input 6 (no use, offset 6 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-2",
                    Virtual = true,
                });

                //Input 7 (no use, offset 7 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-3",
                    Virtual = true,
                });

                //Input 8 (no use, offset 8 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-4",
                    Virtual = true,
                });


                //Input 9 (no use, offset 9 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 9",
                });

                //Input 10 (no use, offset 10 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 10",
                });

                //Input 11 (no use, offset 11 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 11",
                });

                //Input 12 (no use, offset 12 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 12",
                });

                //Input 13 (no use, offset 13 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 13",
                });

                //Input 14 (no use, offset 14 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 14",
                });

                //Input 15 (no use, offset 15 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 15",
                });


                //Relay 0 (Door 1, offset 0 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsage.Door,
                    DefaultRelayUsage = IORelayUsage.Door,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 1",
                });
                
                //Relay 1 (Door 2, offset 1 bit, second door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsage.Door,
                    DefaultRelayUsage = IORelayUsage.BackLight,
                    DoNotReportEvents = true,
                    DoorIndex = 1,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 2",
                });

                //Relay 2 (Open By Reader, offset 2 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsage.OpenByReader,
                    DefaultRelayUsage = IORelayUsage.OpenByReader,
                    DoNotReportEvents = false,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 3",
                });
                
                //Relay 3 (Virtual Disclosure Channel 1)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-1",
                    Virtual = true,
                });
                
                //Relay 4 (Virtual Disclosure Channel 2)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-2",
                    Virtual = true,
                });
                
                //Relay 5 (Virtual Disclosure Discover Mode)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-3",
                    Virtual = true,
                });
                
                //Relay 6 (Virtual Disclosure Debug)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-4",
                    Virtual = true,
                });
                
                //Relay 7 (Virtual Disclosure Normal Mode)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-5",
                    Virtual = true,
                });

                
                //Relay 8 (no use, offset 8 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 9",
                });

                //Relay 9 (no use, offset 9 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 10",
                });

                //Relay 10 (no use, offset 10 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 11",
                });

                //Relay 11 (no use, offset 11 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 12",
                });

                //Relay 12 (no use, offset 12 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 13",
                });

                //Relay 13 (no use, offset 13 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 14",
                });

                //Relay 14 (no use, offset 14 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 15",
                });

                //Relay 15 (no use, offset 15 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 16",
                });
            }
            else if (panelModel.FirmwareDeviceType == FirmwareDeviceType.ODM ||
                     panelModel.FirmwareDeviceType == FirmwareDeviceType.ODM_WIFI ||
                panelModel.FirmwareDeviceType == FirmwareDeviceType.ODM)
            {
                //Input 0 (none, offset 0 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 0",
                });

                //Input 1 (Door Sensor by default, offset 1 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.DoorSensor,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 1",
                });

                //Input 2 (Locker by default, offset 2 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.Locker,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 2",
                });

                //Input 3 (Button by default, offset 3 bit, second door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.Button,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 3",
                });

                //Input 4 (Exit Button by default, offset 4 bit, second door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.ExitButton,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 4",
                });

                
                //Input 5 (no use, offset 5 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 5",
                });

                //Input 6 (no use, offset 6 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 6",
                });

                //Input 7 (no use, offset 7 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 7",
                });

                //Input 8 (no use, offset 8 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 8",
                });

                //Input 9 (no use, offset 9 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 9",
                });

                //Input 10 (no use, offset 10 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 10",
                });

                //Input 11 (no use, offset 11 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 11",
                });

                //Input 12 (no use, offset 12 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 12",
                });

                //Input 13 (no use, offset 13 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 13",
                });

                //Input 14 (no use, offset 14 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 14",
                });

                //Input 15 (no use, offset 15 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 15",
                });


                //Relay 0 (Door by default, offset 0 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.Door,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 1",
                });

                //Relay 1 (Backlight by default, offset 1 bit, second door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.BackLight,
                    DoNotReportEvents = true,
                    DoorIndex = 1,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 2",
                });

                //Relay 2 (Open By Reader by default, offset 2 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.OpenByReader,
                    DoNotReportEvents = false,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 3",
                });

                //Relay 3 (no use, offset 3 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 4",
                });

                //Relay 4 (no use, offset 4 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 5",
                });

                //Relay 5 (no use, offset 5 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 6",
                });

                //Relay 6 (no use, offset 6 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 7",
                });

                //Relay 7 (no use, offset 7 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 8",
                });

                //Relay 8 (no use, offset 8 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 9",
                });

                //Relay 9 (no use, offset 9 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 10",
                });

                //Relay 10 (no use, offset 10 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 11",
                });

                //Relay 11 (no use, offset 11 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 12",
                });

                //Relay 12 (no use, offset 12 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 13",
                });

                //Relay 13 (no use, offset 13 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 14",
                });

                //Relay 14 (no use, offset 14 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 15",
                });

                //Relay 15 (no use, offset 15 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 16",
                });
            }
            else
            {
                //Input 0 (none, offset 0 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 0",
                });

                //Input 1 (door sensor, offset 1 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsage.DoorSensor,
                    DefaultInputUsage = IOInputUsage.DoorSensor,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 1",
                });

                //Input 2 (Locker, offset 2 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsage.Locker,
                    DefaultInputUsage = IOInputUsage.Locker,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 2",
                    DoNotReportEvents = true,
                });

                //Input 3 (Button, offset 3 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsage.Button,
                    DefaultInputUsage = IOInputUsage.Button,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 3",
                });

                //Input 4 (Exit Button, offset 4 bit, first door)
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsage.ExitButton,
                    DefaultInputUsage = IOInputUsage.ExitButton,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 4",
                });

                //Input 5 (no use, offset 5 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-1",
                    Virtual = true,
                });

                //Input 6 (no use, offset 6 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-2",
                    Virtual = true,
                });

                //Input 7 (no use, offset 7 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-3",
                    Virtual = true,
                });

                //Input 8 (no use, offset 8 bit, it's virtual input) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsage.None,
                    DefaultInputUsage = IOInputUsage.None,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " V-4",
                    Virtual = true,
                });


                //Input 9 (no use, offset 9 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 9",
                });

                //Input 10 (no use, offset 10 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 10",
                });

                //Input 11 (no use, offset 11 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 11",
                });

                //Input 12 (no use, offset 12 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 12",
                });

                //Input 13 (no use, offset 13 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 13",
                });

                //Input 14 (no use, offset 14 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 14",
                });

                //Input 15 (no use, offset 15 bit) [Generic]
                panel.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsage.NotApplicable,
                    DefaultInputUsage = IOInputUsage.NotApplicable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Input + " 15",
                });


                //Relay 0 (Door 1, offset 0 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsage.Door,
                    DefaultRelayUsage = IORelayUsage.Door,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 1",
                });
                
                //Relay 1 (Backlight, offset 1 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsage.BackLight,
                    DefaultRelayUsage = IORelayUsage.BackLight,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 2",
                });

                //Relay 2 (Open By Reader, offset 2 bit, first door)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsage.OpenByReader,
                    DefaultRelayUsage = IORelayUsage.OpenByReader,
                    DoNotReportEvents = false,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 3",
                });
                
                //Relay 3 (Virtual Disclosure Channel 1)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-1",
                    Virtual = true,
                });
                
                //Relay 4 (Virtual Disclosure Channel 2)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-2",
                    Virtual = true,
                });
                
                //Relay 5 (Virtual Disclosure Discover Mode)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-3",
                    Virtual = true,
                });
                
                //Relay 6 (Virtual Disclosure Debug)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-4",
                    Virtual = true,
                });
                
                //Relay 7 (Virtual Disclosure Normal Mode)
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsage.None,
                    DefaultRelayUsage = IORelayUsage.None,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " V-5",
                    Virtual = true,
                });

                
                //Relay 8 (no use, offset 8 bit) [Generic] 
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 9",
                });

                //Relay 9 (no use, offset 9 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 10",
                });

                //Relay 10 (no use, offset 10 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 11",
                });

                //Relay 11 (no use, offset 11 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 12",
                });

                //Relay 12 (no use, offset 12 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 13",
                });

                //Relay 13 (no use, offset 13 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 14",
                });

                //Relay 14 (no use, offset 14 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 15",
                });

                //Relay 15 (no use, offset 15 bit) [Generic]
                panel.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsage.NotApplicable,
                    DefaultRelayUsage = IORelayUsage.NotApplicable,
                    DoNotReportEvents = true,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = this.Customer,
                    ParentPanel = panel,
                    Name = Lang.SystemWide.Output + " 16",
                });
            }
        }

        #region PIR sensors

        /// <summary>
        /// A panel receives data from it's configured motion sensors PIRs. It keeps updating a value, which is representing
        /// total sum of (Acceptable) zeros PIRs, detected during Total Sampling Period. Due to each PIR update sequence is not same,
        /// go a high chance from a PIR to be zero when other sensor detects motion
        /// i.e. (110110000100000000000000000000000000000000 --> 34 zero detected) does not mean a motion has been detected. it depends on MotionOffDetections value.
        /// Meaning that, we won't report an off, unless this sampling period finds number of zeros reaches MotionOffDetections value to report a switch-off
        /// </summary>
        /// <example>If total sampling is 5, and, x is a motion detected (exsiting data is ); [][][][x][] --> The result against zeros (no motion) will be 5</example>
        /// <example>If total sampling is 5, and, x is a motion detected (exsiting data is x[x][]); [x][][x][][] --> The result against zeros (no motion) will be 3</example>
        /// <example>If total sampling is 5, and, x is a motion detected (exsiting data is x[][][][]); [][x][][][] --> The result against zeros (no motion) will be 5</example>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)8)]
        [UnitType(UnitTypes.PIRSampling, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionTotalSampling_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionTotalSampling_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_MotionTotalSampling_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short MotionTotalSampling { get; set; }

        /// <summary>
        /// Passing from a sampling span period (<see cref="MotionTotalSampling"/>), total number of zeros detected should not be less than this value
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)5)]
        [UnitType(UnitTypes.PIRSampling, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionOnDetections_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionOnDetections_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_MotionOnDetections_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short MotionOnDetections { get; set; }

        /// <summary>
        /// Passing from a sampling span period (<see cref="MotionTotalSampling"/>), total number of zeros detected should be more than this value to report a motion off
        /// </summary>
        /// <keywords>
        /// motion receive error report check mechanism
        /// </keywords>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)3)]
        [UnitType(UnitTypes.PIRSampling, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionOffDetections_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionOffDetections_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_MotionOffDetections_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short MotionOffDetections { get; set; }

        /// <summary>
        /// The time that has to elapse before motion no-motion is reported
        /// </summary>
        /// <keywords>
        /// added new feature for normalizing motion off report
        /// </keywords>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionMinimumHoldTime_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_MotionMinimumHoldTime_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_MotionMinimumHoldTime_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short MotionMinimumHoldTime { get; set; }

        /// <summary>
        /// The additional time span the buzzer sounds on a forced open
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ForcedOpenBuzzerAdditionalTime_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ForcedOpenBuzzerAdditionalTime_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_ForcedOpenBuzzerAdditionalTime_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// The time after the door has closed during which forced open detection is blocked
        /// </summary>
        /// <keywords>
        /// Added new features for controlling buzzer notifications
        /// </keywords>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), Range(0, 10, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember, DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description)), PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding()]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        #endregion

        #region Osdp

        /// <summary>Secure Channel Base Key – SC uses a default SCBK when the field is not present.
        /// The Default SCBK is the AES-128 value: X‘30 31 32 33 34 35 36 37 38 39 3A 3B 3C 3D 3E 3F’ (ASCII ‘0123456789:;<=>?’).
        /// The ACU indicates but does not store the SCBK in the device. Upon entering secure channel mode the SCBK is set
        /// to the Default SCBK by PD indicating reply COMSET.</summary>
        [DefaultValue(1), DataMember, SupportsModelBinding()]
        [Range(1, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int? OSDPCode { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a panel for a site given by its id. Defaults are applied first and the arguments
        /// afterwards, so any member SetDefaults also sets ends up with the argument's value. The
        /// password is stored whole, unlike in the other constructor. model must not be null,
        /// because its Identifier is read. Only the two configuration lists are created here; Doors
        /// is not assigned.
        /// </summary>
        public DoorPanel(Customer customer, Partition partition, IPanelModel model, int siteId, string name, string description, string macAddress, int password)
        {
            // Runs before the assignments below, so those assignments take precedence over
            // whatever values it applies.
            this.SetDefaults();

            // Items created by either setup method copy this Customer, so it has to be in place
            // before a setup method is called.
            this.Customer = customer;
            this.Partition = partition;
            this.Name = name;
            // Stored exactly as given; nothing in this constructor parses or checks the address
            // format.
            this.PanelMacAddress = macAddress;
            this.Description = description;
            // Only the model's Identifier is kept, not the model object. A later
            // SetupODMDefaultInputsAndRelays call therefore needs the model passed in again.
            this.PanelModel = model.Identifier;
            // Sets the site by its key only, whereas the other constructor sets the Site
            // navigation instead.
            this.SiteId = siteId;
            // Keeps the full int, as the other constructor does.
            this.PanelPassword = password;
            // A fresh empty list replaces anything SetDefaults may have left, so the panel starts
            // with no inputs until a setup method adds sixteen or thirty-two.
            this.InputConfigurationItems = new List<PanelInputConfiguration>();
            // Relays start empty in the same way; the setup methods append sixteen or thirty-two
            // of them.
            this.RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }

        /// <summary>
        /// Creates a panel attached to a Site object and a model identifier given as a string. Here
        /// every assignment comes first and SetDefaults runs last. Wherever SetDefaults sets a
        /// member that was also assigned here, the default therefore replaces the argument. The
        /// password is kept as given, and Doors, the two configuration lists and
        /// TamperSensorEnabled are all initialized explicitly.
        /// </summary>
        public DoorPanel(Customer customer, Partition partition, string panelModel, Site site, string name,
            string description, string macAddress, int password)
        {
            this.Customer = customer;
            this.Partition = partition;
            this.Name = name;
            this.PanelMacAddress = macAddress;
            this.Description = description;
            // Takes the model identifier as plain text, so nothing here checks that it names a
            // known model.
            this.PanelModel = panelModel;
            // Sets the Site navigation rather than a SiteId key.
            this.Site = site;
            // The password is kept as given, so the [Range(0, 9999)] check later sees the number
            // the caller passed.
            this.PanelPassword = password;
            // This constructor is the only one that assigns Doors; the others leave it untouched.
            this.Doors = new List<DoorBase>();
            // The lists are replaced before SetDefaults runs, so anything SetDefaults puts into
            // them is kept.
            this.InputConfigurationItems = new List<PanelInputConfiguration>();
            this.RelayConfigurationItems = new List<PanelRelayConfiguration>();
            // Assigned before SetDefaults, so if SetDefaults also sets this member, its value
            // replaces false.
            this.TamperSensorEnabled = false;
            // Because this call comes after all the assignments, moving it to the top, as in the
            // first constructor, would let the arguments win instead.
            this.SetDefaults();
        }

        /// <summary>
        /// Creates a panel with only the two configuration lists and the defaults. Customer,
        /// Partition and the other members keep whatever SetDefaults gives them. A setup method run
        /// on such a panel copies whatever Customer holds at that moment into every item.
        /// </summary>
        public DoorPanel()
        {
            // The lists are created before SetDefaults, so they already exist whenever it runs.
            this.InputConfigurationItems = new List<PanelInputConfiguration>();
            this.RelayConfigurationItems = new List<PanelRelayConfiguration>();
            // Unlike the other constructors, there are no arguments here for the defaults to be
            // overwritten by or to overwrite.
            this.SetDefaults();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Collects every failure instead of stopping at the first one: base checks, the
        /// motion-sampling rules, the input and relay checks, then one result per IP field that is
        /// set but does not parse. An empty list means every check passed. The order of the steps
        /// only decides the order of the messages.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();
            // Base results come first in the list, ahead of the panel-specific checks.
            result.AddRange(base.Validate(validationContext));
            // Adds the cross-field motion rules. The per-property Range attributes alone would
            // allow, for example, MotionOnDetections 10 with MotionTotalSampling 8.
            result.AddRange(ValidatePIRMotions(validationContext));
            result.AddRange(ValidateInputs(validationContext));
            result.AddRange(ValidateRelays(validationContext));

            // Property names that are looked up by reflection below. A name with no matching
            // public property is skipped without any error, so renaming one of these properties
            // without updating its string here drops its check.
            string[] ipFields = { "PanelIPAddress", "PanelSubnetMask", "GatewayIPAddress", "DnsIPAddress" };
            // Needed only as the out target of TryParse; the parsed address is discarded and the
            // property keeps its text.
            IPAddress ipValue;
            foreach (string ipField in ipFields)
            {
                // GetType() is DoorPanel, and GetProperties returns its public properties,
                // including inherited ones, so these fields may be declared on a base class. The
                // search is repeated for each field on every validation.
                var prop = GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
                if (prop != null)
                {
                    // The cast requires the property to be string-typed; a property of any other
                    // type would throw InvalidCastException here.
                    var value = ((string)prop.GetValue(this, null));
                    // Blank or missing addresses are allowed; only text that is present gets
                    // parsed. An empty DnsIPAddress, for example, yields no error.
                    if (string.IsNullOrEmpty(value)) continue;
                    if (!IPAddress.TryParse(value, out ipValue))
                        result.Add(new ValidationResult(Lang.Validation.InvalidIPAddress, new String[] { ipField }));
                }
            }


            // Never null; the list holds zero or more results.
            return result;
        }

        /// <summary>
        /// The input and relay checks: each configured input and relay validates itself.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateInputs(ValidationContext validationContext)
            => (InputConfigurationItems ?? new List<PanelInputConfiguration>()).SelectMany(a => a.Validate(new ValidationContext(a)));

        private IEnumerable<ValidationResult> ValidateRelays(ValidationContext validationContext)
            => (RelayConfigurationItems ?? new List<PanelRelayConfiguration>()).SelectMany(a => a.Validate(new ValidationContext(a)));

        /// <summary>
        /// Enforces the ordering MotionOffDetections &lt; MotionOnDetections &lt;=
        /// MotionTotalSampling, which the per-property Range attributes cannot express. With the
        /// defaults 3, 5 and 8, both checks pass. Neither result carries member names, so both are
        /// reported against the panel as a whole. The context argument is not read.
        /// </summary>
        private IEnumerable<ValidationResult> ValidatePIRMotions(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            // Equal values pass: MotionOnDetections 8 with MotionTotalSampling 8 is accepted,
            // while 9 with 8 is rejected.
            if (this.MotionOnDetections > this.MotionTotalSampling)
                result.Add(new ValidationResult(Lang.Validation.MotionOnGreaterThanTotal));

            // Written as "not less than", so equality fails: Off 5 with On 5 is rejected, while
            // Off 4 with On 5 is accepted. Off 0 always passes, because the Range on
            // MotionOnDetections keeps it at least 1.
            if (!(this.MotionOffDetections < this.MotionOnDetections))
                result.Add(new ValidationResult(Lang.Validation.MotionOnGreaterThanOff));

            // Empty when both rules hold. The two checks are independent, so both errors can
            // appear together; for example, On 9, Total 8 and Off 9 produce both.
            return result;
        }
        #endregion
    }
}
