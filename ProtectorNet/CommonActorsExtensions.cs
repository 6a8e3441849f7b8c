/*
 * Marks PanelPacketType enum members with attributes, reads them back by reflection, and wires the
 * Gen1 communication services into an ASP.NET Core host. A PanelPacketType field can carry a
 * category attribute (command, response, event or status) and optionally RequiresResponseOfType;
 * the helpers find the field through the value's name. AddGen1CommServer binds five configuration
 * sections into objects, registers those as singleton instances, and registers the services with
 * their lifetimes. UseGen1CommServer must run after it, because it resolves the communication
 * server and the UDP firmware server from the built provider and starts each on the thread pool.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.UDPFirmwareUpdater;
using ProtectorNet.UDPFirmwareUpdater.Server;
using System;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.Notifications;
using Microsoft.AspNetCore.Builder;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.UDPFirmwareUpdater.Hex;

namespace ProtectorNet
{
    /// <summary>
    /// The shared base type lets GetAttribute find whichever category attribute a field has with a
    /// single lookup.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public abstract class PanelPacketTypeDescriptorAttribute : Attribute
    {
    }

    public class PanelCommandAttribute : PanelPacketTypeDescriptorAttribute
    {
    }

    public class PanelResponseAttribute : PanelPacketTypeDescriptorAttribute
    {
    }

    public class PanelEventAttribute : PanelPacketTypeDescriptorAttribute
    {
    }

    public class PanelStatusAttribute : PanelPacketTypeDescriptorAttribute
    {
    }

    public class RequiresResponseOfTypeAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form leaves ResponseTypes null, yet RequiresResponse still counts the
        /// attribute as requiring a response.
        /// </summary>
        public RequiresResponseOfTypeAttribute()
        {
        }

        public RequiresResponseOfTypeAttribute(params ServerPacketType[] responseTypes)
        {
            ResponseTypes = responseTypes;
        }

        public ServerPacketType[] ResponseTypes { get; set; }
    }

    public static class PanelPacketTypeHelpers
    {
        /// <summary>
        /// Returns a boolean value indicating if the PanelPacketDescriptorType requires a response
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static bool RequiresResponse(this PanelPacketType packetType)
        {
            // ToString gives the member name; a value with no named member gives a number instead,
            // so GetField returns null and the result is false.
            var info = typeof(PanelPacketType).GetField(packetType.ToString());

            if (info == null)
                return false;


            var attr = (RequiresResponseOfTypeAttribute[])info.GetCustomAttributes(typeof(RequiresResponseOfTypeAttribute), false);

            // Only the attribute's presence is checked and ResponseTypes is never read, so an
            // empty or null list still returns true.
            return attr.Length > 0;
        }

        /// <summary>
        /// Determines if a panel packet type is of type Command
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static bool IsCommand(this PanelPacketType packetType)
        {
            PanelPacketTypeDescriptorAttribute attr = GetAttribute(packetType);
            // A null attribute, from a field with no category, makes every Is method return false.
            return attr is PanelCommandAttribute;
        }
        /// <summary>
        /// Determines if a Panel Packet Type is of the type Response
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static bool IsResponse(this PanelPacketType packetType)
        {
            PanelPacketTypeDescriptorAttribute attr = GetAttribute(packetType);
            return attr is PanelResponseAttribute;
        }
        /// <summary>
        /// Determines if a Panel Packet Type is of the type status
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static bool IsStatus(this PanelPacketType packetType)
        {
            PanelPacketTypeDescriptorAttribute attr = GetAttribute(packetType);
            return attr is PanelStatusAttribute;
        }
        /// <summary>
        /// Determines if a Panel Packet Type is of the type event
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static bool IsEvent(this PanelPacketType packetType)
        {

            PanelPacketTypeDescriptorAttribute attr = GetAttribute(packetType);


            return attr is PanelEventAttribute;
        }

        private static PanelPacketTypeDescriptorAttribute GetAttribute(PanelPacketType packetType)
        {
            var info = typeof(PanelPacketType).GetField(packetType.ToString());
            if (info == null)
                return null;

            var attrs = (PanelPacketTypeDescriptorAttribute[])info.GetCustomAttributes(typeof(PanelPacketTypeDescriptorAttribute), false);
            // If a field carries more than one category attribute, FirstOrDefault takes whichever
            // GetCustomAttributes lists first, and that order is not guaranteed.
            var attr = attrs.FirstOrDefault();
            return attr;
        }
    }
    public static class DIExtensions {

        public static IServiceCollection AddGen1CommServer(this IServiceCollection serviceCollection, IConfiguration config)
        {
            var serverConfig = new TCPServerConfiguration();
            
            // Bind copies only the keys present in the section, so a missing section leaves the
            // defaults, such as ListenPort 9876.
            config.Bind("Gen1Controllers:Communication:TCP", serverConfig);
                        
            // Registered as a ready instance, so the values are read once here and later
            // configuration changes do not reach it.
            serviceCollection.AddSingleton<TCPServerConfiguration>(serverConfig);

            var hexFileManagerConfig = new HexFileManagerConfig();
            config.Bind("Gen1Controllers:Firmware:HexFileManager", hexFileManagerConfig);
            serviceCollection.AddSingleton<HexFileManagerConfig>(hexFileManagerConfig);
            


            // Transient, so each resolution creates a new session.
            serviceCollection.AddTransient<IClientUpdateSession, ClientUpdateSession>();            
            var udpServerSettings = new UDPFirmwareServerSettings();
            config.Bind("Gen1Controllers:Firmware:UDPServer", udpServerSettings);
            serviceCollection.AddSingleton<UDPFirmwareServerSettings>(udpServerSettings);                
            
            var stateManagerConfig = new StateManagerConfig();
            config.Bind("Gen1Controllers:StateManager", stateManagerConfig);
            serviceCollection.AddSingleton<StateManagerConfig>(stateManagerConfig);

            var byteTableOptions = new ByteTableOptions(); 
            config.Bind("Gen1Controllers:ByteTables", byteTableOptions);
            serviceCollection.AddSingleton<ByteTableOptions>(byteTableOptions);

            serviceCollection.AddTransient<IByteTableDirector, ByteTableDirectorDeployed>();
            // Singleton, so all consumers share one instance.
            serviceCollection.AddSingleton<IPanelStateManager, InMemoryPanelStateManager>();
            serviceCollection.AddTransient<NotificationFactory>();
            serviceCollection.AddTransient<IPanelDataManager, PanelDataManagerV1>();

            serviceCollection.AddTransient<IWebServerLink, LocalWebServerLink>();
            // Registered only under its concrete type, so it must be requested as
            // LocalCommServerLink.
            serviceCollection.AddSingleton<LocalCommServerLink>();
            
            serviceCollection.AddTransient<INotificationManager, NotificationManager>();
            
            serviceCollection.AddSingleton<IPanelTypeTracker, PanelTypeTracker>();
            serviceCollection.AddTransient<IUnknownPanelTracker, UnknownPanelTracker>();
            serviceCollection.AddSingleton<IFirmwareUpdateNotifier, FirmwareUpdateNotifier>();
            serviceCollection.AddTransient<IPanelDirector, PanelDirectorV1>();
            serviceCollection.AddTransient<IEventProcessor, EventProcessor>();
            serviceCollection.AddSingleton<IUDPFirmwareUpdateServer, UDPFirmwareUpdateServer>();            
            // Also registered only as a concrete type; UseGen1CommServer resolves it by this type.
            serviceCollection.AddSingleton<CommunicationServer>();
            serviceCollection.AddTransient<IPanelFirmwareUpdateManager, LocalPanelFirwmareUpdateManager>();
            serviceCollection.AddSingleton<IHexFileManager, HexFileManager>();
            serviceCollection.AddSingleton<IPanelModelManager, PanelModelManager>();


            return serviceCollection;
        }

        public static IApplicationBuilder UseGen1CommServer(this IApplicationBuilder appBuilder)
        {
            // GetRequiredService throws InvalidOperationException when the type is not registered.
            var commmServer = appBuilder.ApplicationServices.GetRequiredService<CommunicationServer>();
            if (commmServer == null)
                throw new Exception("Communication server not registered.  Please call AddGen1CommServer before calling UseGen1CommServer");

            // Start runs on the thread pool and the task is discarded, so this method returns at
            // once and a failure inside Start is not observed here.
            System.Threading.Tasks.Task.Run(() => commmServer.Start());            


            var udpFirmwareServer = appBuilder.ApplicationServices.GetRequiredService<IUDPFirmwareUpdateServer>();
            if (udpFirmwareServer == null)
                throw new Exception("UDP firmware sever server not registered.  Please call AddGen1CommServer before calling UseGen1CommServer");


            System.Threading.Tasks.Task.Run(() => udpFirmwareServer.Start());




            // Returns the same builder so calls can be chained.
            return appBuilder;
        }
    }
}
