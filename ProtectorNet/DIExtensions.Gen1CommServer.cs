/*
 * Wires up the controller communication side of the server in three steps that must run in order.
 * AddGen1CommServer binds configuration sections into settings objects and registers them with the
 * services for panel state, byte tables, notifications, firmware files and the TCP and UDP
 * servers. UseGen1CommServer then resolves the two servers from the built provider and starts
 * them. SchedulePanelTasks registers a daily job that disables inactive cards across tenants.
 * Singletons are shared by every transient that depends on them, so their state outlives any
 * single resolve.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.ByteTables;
using ProtectorNet.Controllers.Gen1.CommServer;
using ProtectorNet.Controllers.Gen1.Firmware;
using ProtectorNet.Database.SQL;
using ProtectorNet.Holidays;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.ByteTable;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using ProtectorNet.TaskManager;
using ProtectorNet.UDPFirmwareUpdater;
using ProtectorNet.UDPFirmwareUpdater.Hex;
using ProtectorNet.UDPFirmwareUpdater.Server;

namespace ProtectorNet {
	public static partial class DIExtensions {
		public static IServiceCollection AddGen1CommServer(this IServiceCollection serviceCollection, IConfiguration config) {
			var tcpServerConfig = new TCPServerConfiguration();
			// Bind copies the values under this section onto the object once, at registration, so
			// later configuration changes never reach the registered instance; keys missing from
			// configuration keep the property defaults.
			config.Bind("Gen1Controllers:Communication:TCP", tcpServerConfig);
			serviceCollection.AddSingleton(tcpServerConfig);

			var hexFileManangerConfig = new HexFileManagerConfig();
			config.Bind("Gen1Controllers:Firmware:HexFileManager", hexFileManangerConfig);
			serviceCollection.AddSingleton(hexFileManangerConfig);

			var section = config.GetSection("Gen1Controllers:Firmware:Overrides");

			// Receives the configuration section itself rather than a bound settings object.
			serviceCollection.AddSingleton<FirmwareOverrides>(new FirmwareOverrides(section));

			// Transient, so each resolve yields a new session object.
			serviceCollection.AddTransient<IClientUpdateSession, ClientUpdateSession>();

			var udpServerConfig = new UDPFirmwareServerSettings();
			config.Bind("Gen1Controllers:Firmware:UDPServer", udpServerConfig);
			serviceCollection.AddSingleton(udpServerConfig);
			
			var stateMgrConfig = new StateManagerConfig();
			config.Bind("Gen1Controllers:StateManager", stateMgrConfig);
			serviceCollection.AddSingleton(stateMgrConfig);

			var byteTableOptions = new ByteTableOptions();
			config.Bind("Gen1Controllers:ByteTables", byteTableOptions);
			serviceCollection.AddSingleton(byteTableOptions);

			serviceCollection.AddTransient<IByteTableDirector, ByteTableDirectorDeployed>();

			// Singleton, so every transient director, processor and manager that resolves it
			// shares one instance.
			serviceCollection.AddSingleton<IPanelStateManager, InMemoryPanelStateManager>();

			serviceCollection.AddTransient<NotificationFactory>();

			serviceCollection.AddTransient<IPanelDataManager, PanelDataManagerV1>();

			serviceCollection.AddTransient<IWebServerLink, LocalWebServerLink>();
			serviceCollection.AddSingleton<LocalCommServerLink>();

			serviceCollection.AddTransient<INotificationManager, NotificationManager>();

			serviceCollection.AddSingleton<IPanelTypeTracker, PanelTypeTracker>();
			
			serviceCollection.AddSingleton<FirmwareUpdateUnlock>();
			serviceCollection.AddTransient<IUnknownPanelTracker, UnknownPanelTracker>();
			serviceCollection.AddSingleton<IFirmwareUpdateNotifier, FirmwareUpdateNotifier>();

			serviceCollection.AddTransient<IPanelDirector, PanelDirectorV1>();
			serviceCollection.AddTransient<IEventProcessor, EventProcessor>();

			// The UDP server and CommunicationServer are singletons, so the instances started by
			// UseGen1CommServer are the same ones that other services receive.
			serviceCollection.AddSingleton<IUDPFirmwareUpdateServer, UDPFirmwareUpdateServer>();

			serviceCollection.AddSingleton<CommunicationServer>();

			serviceCollection.AddTransient<IPanelFirmwareUpdateManager, LocalPanelFirwmareUpdateManager>();

			serviceCollection.AddSingleton<FirmwareStore>();
			serviceCollection.AddSingleton<IHexFileManager, HexFileManager>();
			serviceCollection.AddSingleton<IPanelModelManager, PanelModelManager>();
			serviceCollection.AddTransient<UserConflictMerger>();
			serviceCollection.AddSingleton<IRawCardDataSubscription, RawCardDataSubscription>();
			serviceCollection.AddSingleton<ITempUserManager, TempUserManager>();

			serviceCollection.AddTransient<ProtectorNet.ByteTable.DuplicatePINTableProcessor>();

			return serviceCollection;
		}


		public static IApplicationBuilder UseGen1CommServer(this IApplicationBuilder appBuilder) {
			// GetRequiredService throws InvalidOperationException when the type was never
			// registered, so startup fails here if AddGen1CommServer did not run.
			var commmServer = appBuilder.ApplicationServices.GetRequiredService<CommunicationServer>();
			if (commmServer == null) throw new Exception("Communication server not registered.  Please call AddGen1CommServer before calling UseGen1CommServer");

			// Start runs on the thread pool and its task is not awaited, so this method returns at
			// once and both servers start alongside the rest of startup.
			Task.Run(() => commmServer.Start());

			var udpFirmwareServer = appBuilder.ApplicationServices.GetRequiredService<IUDPFirmwareUpdateServer>();
			if (udpFirmwareServer == null) throw new Exception("UDP firmware sever server not registered.  Please call AddGen1CommServer before calling UseGen1CommServer");
			Task.Run(() => udpFirmwareServer.Start());

			return appBuilder;
		}

		public static void SchedulePanelTasks(this IApplicationBuilder appBuilder) {
			var taskManager = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
			var multiTenantConfigurationManager = appBuilder.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
			var tenantDatabaseLocator = appBuilder.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();
			var databaseOperations = appBuilder.ApplicationServices.GetRequiredService<IDatabaseOperations>();
			var holidayGenerator = appBuilder.ApplicationServices.GetRequiredService<IHolidayGenerator>();
			var loggerFact = appBuilder.ApplicationServices.GetRequiredService<ILoggerFactory>();
			var panelStateManager = appBuilder.ApplicationServices.GetRequiredService<IPanelStateManager>();
			var odysseyLink = appBuilder.ApplicationServices.GetRequiredService<IOdysseyDSRLink>();
			// Each dependency is resolved once here and captured by the scheduled job, so every
			// run uses these same instances; GetRequiredService throws if any one of them is not
			// registered.
			var enageLink = appBuilder.ApplicationServices.GetRequiredService<IEngageLink>();

			DayOfWeekMultiSelection everyday = DayOfWeekMultiSelection.Sunday | DayOfWeekMultiSelection.Monday |
											   DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday |
											   DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday |
											   DayOfWeekMultiSelection.Saturday;

			// CreateLogger<ILogger> uses the ILogger type's full name as the log category.
			var logger = loggerFact.CreateLogger<ILogger>();

			// The job body is built now by calling DisableInactiveCredential with the captured
			// dependencies, and it is scheduled daily on all seven weekdays in the server's local
			// time zone.
			taskManager.Schedule("***System Auto Purge Card***", TimeZoneInfo.Local, everyday, 0, 0, TimeSpan.FromHours(1), TaskType.System,
										DisableInactiveCards.DisableInactiveCredential(
											multiTenantConfigurationManager,
											tenantDatabaseLocator,
											databaseOperations,
											panelStateManager,
											logger,
											odysseyLink,
											enageLink
										)
								);
		}
	}
}
