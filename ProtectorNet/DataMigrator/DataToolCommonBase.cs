/*
 * Builds the SharpYaml serializer used by the data export and import tools. Each custom YAML tag
 * is mapped to a concrete panel, door or reader export model, so members typed as a base class can
 * be written and read back as the right subclass.
 */
using SharpYaml.Serialization;
using ProtectorNet.DataMigrator.ObjectTree;

namespace ProtectorNet.DataMigrator
{
    public abstract class DataToolCommonBase
    {
        /// <summary>
        /// Creates a new serializer and settings object on every call; nothing is cached between
        /// calls.
        /// </summary>
        protected Serializer GetSerializer()
        {
            // EmitAlias lets an object referenced more than once be written once and aliased. A
            // null key comparer turns off key sorting. Leaving default values out keeps members
            // equal to their DefaultValue attribute out of the output.
            var settings = new SerializerSettings()
            {
                EmitAlias = true,
                ComparerForKeySorting = null,
                EmitDefaultValues = false,
            };

            // A tag written into a file can only be read back while the same tag string is
            // registered for that type, so changing a tag here stops earlier exports from mapping
            // to their classes.
            settings.RegisterTagMapping("tag:yaml.org,2002:odm-door-panel", typeof(ODMDoorPanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:prs-door-panel", typeof(PRSDoorPanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:io64-panel", typeof(IOPanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:prs-io-panel", typeof(PRSIOPanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:ele8-panel", typeof(ELE8PanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:prs-elev-panel", typeof(PRSElevPanelExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:door", typeof(DoorExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:unmanaged-door", typeof(UnmanagedDoorExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:monitored-door", typeof(MonitoredDoorExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:odm-reader", typeof(ODMReaderExportModel));
            settings.RegisterTagMapping("tag:yaml.org,2002:prs-reader", typeof(PRSReaderExportModel));

            return new Serializer(settings);
        }
    }
}
