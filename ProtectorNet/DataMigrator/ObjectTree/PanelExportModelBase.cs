using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtectorNet.DataMigrator.Exporter;
using System.Linq;


namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Base panel object for importer/exporter
    /// </summary>
    public abstract class PanelExportModelBase 
    {
        /// <summary>
        /// Unlike the partition and action models, this base class does not apply defaults in its
        /// constructor.
        /// </summary>
        public PanelExportModelBase()
        {
        }

        /// <summary>
        /// Gets or sets identifier
        /// </summary>
        [YamlMember("$i")]  
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets panel name
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets panel model name
        /// </summary>
        [YamlMember("model")]
        public string PanelModel { get; set; }

        /// <summary>
        /// Gets or sets description
        /// </summary>
        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets panel pass
        /// </summary>
        [YamlMember("pass")]
        [DefaultValue(0)]
        public int PanelPassword { get; set; }

        /// <summary>
        /// Gets or sets installation status
        /// </summary>
        [YamlMember("install")]
        [DefaultValue(true)]
        public bool Installed { get; set; }

        /// <summary>
        /// Gets or sets aes mode
        /// </summary>
        [YamlMember("aes")]
        [DefaultValue(AESMode.Disabled)]
        public AESMode AesFlag { get; set; }

        /// <summary>
        /// Gets or sets aes key
        /// </summary>
        [YamlMember("aesKey")]
        [DefaultValue(null)]
        public string AesKey { get; set; }

        /// <summary>
        /// Gets or sets lcd back light duty
        /// </summary>
        [YamlMember("lcdDuty")]
        [DefaultValue(50)]
        public int LcdBackLightDuty { get; set; }

        /// <summary>
        /// Gets or sets lcd back light on time in minutes
        /// </summary>
        [YamlMember("lcdOnTIme")]
        [DefaultValue(120)]
        public int LcdBackLightOnTime { get; set; }

        /// <summary>
        /// Gets or sets lcd back light mode
        /// </summary>
        [YamlMember("lcdMode")]
        [DefaultValue(LcdBackLightMode.AlwaysOn)]
        public LcdBackLightMode LcdBackLightMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tamper is enabled
        /// </summary>
        [YamlMember("tamper")]
        [DefaultValue(true)]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// Gets or sets tamper sensitivity
        /// </summary>
        [YamlMember("tamperSensitivity")]
        [DefaultValue(30)]
        public int TamperSensorSensitivity { get; set; }

        /// <summary>
        /// Gets or sets update priority
        /// </summary>
        [YamlMember("priority")]
        [DefaultValue(PanelUpdatePriority.Normal)]
        public PanelUpdatePriority UpdatePriority { get; set; }

        /// <summary>
        /// Gets or sets held open buzzer behaviour
        /// </summary>
        [YamlMember("longHOBuzzer")]
        [DefaultValue(false)]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// Gets or sets integrated motion status
        /// </summary>
        [YamlMember("motion")]
        [DefaultValue(true)]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// Gets or sets running mode
        /// </summary>
        [YamlMember("mode")]
        [DefaultValue(PanelRunMode.Regular)]
        public PanelRunMode RunningMode { get; set; }

        /// <summary>
        /// Gets or sets auto trigger panel
        /// </summary>
        [YamlMember("fwAuto")]
        [DefaultValue(true)]
        public bool AutoFirmwareUpdate { get; set; }

        /// <summary>
        /// Gets or sets firmware type
        /// </summary>
        [YamlMember("fwType")]
        public FirmwareDeviceType FirmwareType { get; set; }

        /// <summary>
        /// Network settings of the panel
        /// </summary>
        [YamlMember("net")]
        public NetworkSettings Network { get; set; }

        /// <summary>
        /// Card formats assigned to this panel
        /// </summary>
        [YamlMember("card")]
        public CardFormatSettings CardFormats { get; set; }

        /// <summary>
        /// Ignore card site code while matching card holder
        /// </summary>
        [YamlMember("ignoreSiteCode")]
        [DefaultValue(false)]
        public bool IgnoreSiteCode { get; set; }

        /// <summary>
        /// Suppress unknown card formats (SSC) events
        /// </summary>
        [YamlMember("supressUnknown")]
        [DefaultValue(false)]
        public bool SuppressUnknownCardFormats { get; set; }

        /// <summary>
        /// Suppress invalid card formats events
        /// </summary>
        [YamlMember("supressInvalid")]
        [DefaultValue(false)]
        public bool SuppressInvalidCardReads { get; set; }

        /// <summary>
        /// Override sites card formats
        /// </summary>
        [YamlMember("overrideSiteCF")]
        [DefaultValue(false)]
        public bool OverrideSiteCardFormats { get; set; }

        /// <summary>
        /// Remap site code 0 events on this panel
        /// </summary>
        [YamlMember("remapSite0")]
        [DefaultValue(false)]
        public bool RemapSiteCode0 { get; set; }

        /// <summary>
        /// Site information
        /// </summary>
        [YamlMember("site")]
        public SiteExportModel Site { get; set; }

        /// <summary>
        /// Forced open buzzer additional time option
        /// </summary>
        [YamlMember("foBuzzTime")]
        [DefaultValue((short)2)]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// Block notifications for forced open if door got closed within certain amount of seconds
        /// </summary>
        [YamlMember("foBlock")]
        [DefaultValue((short)2)]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        /// <summary>
        /// Gets or sets osdp code
        /// </summary>
        [YamlMember("osdpCode")]
        [DefaultValue(1)]
        public int? OSDPCode { get; set; }
        /// <summary>
        /// Number of iO8 expanders attached to the panel
        /// </summary>
        [YamlMember("exp")]
        public int Expanders { get; set; }

        /// <summary>
        /// Gets or sets readers
        /// </summary>
        [YamlMember("readers")]
        public List<ReaderExportModelBase> Readers { get; set; } = new List<ReaderExportModelBase>();

        /// <summary>
        /// Gets or sets doors
        /// </summary>
        [YamlMember("doors")]
        public List<DoorExportModelBase> Doors { get; set; } = new List<DoorExportModelBase>();

        /// <summary>
        /// Handle import side common properties
        /// </summary>
        protected void HandleCommonImportProperties(Customer customer, IImportContainer importContainer, HardwarePanel model)
        {
            // Common fields go onto the stored panel; Id is not copied, so the stored record keeps
            // its own key.
            model.Name = this.Name;
            model.Description = this.Description;
            model.PanelPassword = this.PanelPassword;
            model.Installed = this.Installed;
            model.AesFlag = this.AesFlag;
            model.AesKey = this.AesKey;
            model.LcdBackLightDuty = this.LcdBackLightDuty;
            model.LcdBackLightMode = this.LcdBackLightMode;
            model.LcdBackLightOnTime = this.LcdBackLightOnTime;
            model.TamperSensorEnabled = this.TamperSensorEnabled;
            model.TamperSensorSensitivity = this.TamperSensorSensitivity;
            model.UpdatePriority = this.UpdatePriority;
            model.ContinuousHeldOpenBuzzer = this.ContinuousHeldOpenBuzzer;
            model.IntegratedMotionEnabled = this.IntegratedMotionEnabled;
            model.RunningMode = this.RunningMode;
            model.AutoFirmwareUpdate = this.AutoFirmwareUpdate;
            model.NumberOfIO8Expanders = this.Expanders;
            model.IgnoreSiteCode = this.IgnoreSiteCode;
            model.SuppressUnknownCardFormatEvents = this.SuppressUnknownCardFormats;
            model.SuppressInvalidCardFormatEvents = this.SuppressInvalidCardReads;
            model.RemapSiteCode0 = this.RemapSiteCode0;
            model.OverrideSitesCardFormats = this.OverrideSiteCardFormats;
            // FirmwareType is exported but never written back here, because on export it is looked
            // up from the panel model rather than read from the panel itself.
            model.PanelModel = this.PanelModel;

            // The forced-open timings and the OSDP code exist only on door panels; for any other
            // panel type these exported values are ignored.
            if (model is DoorPanel dp)
            {
                dp.ForcedOpenBlockingTimeAfterDoorClosed = ForcedOpenBlockingTimeAfterDoorClosed;
                dp.ForcedOpenBuzzerAdditionalTime = ForcedOpenBuzzerAdditionalTime;
                dp.OSDPCode = this.OSDPCode;
            }

            // Network and card format sections are optional in the file; when one is absent, the
            // stored panel keeps its current settings for that section.
            this.Network?.PopulateFromExportModel(customer, importContainer, model);
            this.CardFormats?.PopulateFromExportModel(customer, importContainer, model);
        }

        /// <summary>
        /// Handle export side common properties
        /// </summary>
        protected void HandleCommonExportProperties(ContainerExportModel container, HardwarePanel model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;
            PanelPassword = model.PanelPassword;
            Installed = model.Installed;
            AesFlag = model.AesFlag;
            AesKey = model.AesKey;
            // The stored backlight values are cast to int because the export properties are int.
            LcdBackLightDuty = (int)model.LcdBackLightDuty;
            LcdBackLightMode = model.LcdBackLightMode;
            LcdBackLightOnTime = (int)model.LcdBackLightOnTime;
            TamperSensorEnabled = model.TamperSensorEnabled;
            TamperSensorSensitivity = model.TamperSensorSensitivity;
            UpdatePriority = model.UpdatePriority;
            ContinuousHeldOpenBuzzer = model.ContinuousHeldOpenBuzzer;
            IntegratedMotionEnabled = model.IntegratedMotionEnabled;
            RunningMode = model.RunningMode;
            AutoFirmwareUpdate = model.AutoFirmwareUpdate;
            Expanders = model.NumberOfIO8Expanders;
            IgnoreSiteCode = model.IgnoreSiteCode;
            SuppressUnknownCardFormats = model.SuppressUnknownCardFormatEvents;
            SuppressInvalidCardReads = model.SuppressInvalidCardFormatEvents;
            RemapSiteCode0 = model.RemapSiteCode0;
            OverrideSiteCardFormats = model.OverrideSitesCardFormats;

            // For panels that are not door panels, these fields keep whatever values they had
            // before, typically their declared defaults.
            if (model is DoorPanel dp)
            {
                ForcedOpenBlockingTimeAfterDoorClosed = dp.ForcedOpenBlockingTimeAfterDoorClosed;
                ForcedOpenBuzzerAdditionalTime = dp.ForcedOpenBuzzerAdditionalTime;
                OSDPCode = dp.OSDPCode;
            }

            PanelModel = model.PanelModel;
            // GetRequiredService throws if no IPanelModelManager is registered. An unknown model
            // name only leaves FirmwareType unset.
            var renbelixPanelModel = serviceProvider.GetRequiredService<IPanelModelManager>().FindPanelModelSync(model.PanelModel);
            if (renbelixPanelModel != null)
                FirmwareType = renbelixPanelModel.FirmwareDeviceType;

            // These two sections are always exported, even though import treats them as optional.
            Network = new NetworkSettings().PopulateFromModel(container, model, _log, serviceProvider);

            CardFormats = new CardFormatSettings().PopulateFromModel(container, model, _log, serviceProvider);

            // Soft-deleted readers, those with a DeletedOn value, are skipped. The PRS check
            // decides the reader subtype, and the casts in the fill step rely on the create step
            // making the same choice.
            model.Readers?.Where(a => !a.DeletedOn.HasValue).ProjectInto(Readers, _log, 
                (ProtectorNet.Db.Reader m) =>
                {
                    if(model.Is<HardwarePanel>().PRS())
                        return new PRSReaderExportModel();

                    return new ODMReaderExportModel();
                },
                (ProtectorNet.Db.Reader m, ReaderExportModelBase em) =>
                {
                    if (model.Is<HardwarePanel>().PRS())
                        ((PRSReaderExportModel)em).PopulateFromModel(container, m, _log, serviceProvider);
                    else
                        ((ODMReaderExportModel)em).PopulateFromModel(container, m, _log, serviceProvider);
                });

            // Soft-deleted doors are skipped. The door type is tested in a fixed order; if Door
            // shares a base with the other types, keep this order.
            model.Doors?.Where(a => !a.DeletedOn.HasValue).ProjectInto(Doors, _log,
                            (m) =>
                            {
                                if (m is ProtectorNet.Db.Door)
                                    return new DoorExportModel();
                                else if (m is ProtectorNet.Db.UnmanagedDoor)
                                    return new UnmanagedDoorExportModel();
                                else if (m is ProtectorNet.Db.MonitoredDoor)
                                    return new MonitoredDoorExportModel();

                                // Doors of any other type produce null, and the fill step then
                                // leaves them unpopulated.
                                return (DoorExportModelBase)null;
                            },
                            (m, em) =>
                            {
                                // The fill step picks the branch from the exported object's type,
                                // so it always matches the object created above.
                                if (em is DoorExportModel)
                                    ((DoorExportModel)em).PopulateFromModel(container, m as ProtectorNet.Db.Door, _log, serviceProvider);
                                else if (em is UnmanagedDoorExportModel)
                                    ((UnmanagedDoorExportModel)em).PopulateFromModel(container, m as ProtectorNet.Db.UnmanagedDoor, _log, serviceProvider);
                                else if (em is MonitoredDoorExportModel)
                                    ((MonitoredDoorExportModel)em).PopulateFromModel(container, m as ProtectorNet.Db.MonitoredDoor, _log, serviceProvider);
                            });

            // Site must already be in the container's partitions, so partitions have to be
            // exported before panels. If no matching partition and site are found, Site is null.
            Site = container.Partitions.SelectMany(p => p.Sites, (p, s) => new { p, s }).Where(a => a.p.Id == model.PartitionId && a.s.Id == model.SiteId).Select(a => a.s).FirstOrDefault();
        }

    }
}
