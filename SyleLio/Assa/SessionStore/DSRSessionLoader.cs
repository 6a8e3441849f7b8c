/*
 * Loads a tenant's lock-server rows from its database into the shared session store and marks each
 * server's panel status online or offline. AddDSRConnections drives the flow: it opens a scoped
 * tenant database, reads the non-soft-deleted server rows, optionally narrows them to one
 * partition, and adds each one to the store. The store's answer decides which of the two status
 * methods runs, and the online path also pushes door statuses for that server's access points.
 * RegisterDSRForCallback only walks connections already held in the store, so it does nothing for
 * a tenant until connections have been added.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.SessionStore
{
	/*---------------------------------------------------------------------------------------------------*/
	public class DSRSessionLoader
	{
		private readonly ILogger<DSRSessionLoader> _log;
		/// <summary>
		/// Each public method creates its own DI scope from this factory, so the tenant database
		/// locator and the context it returns live only for that call.
		/// </summary>
		private readonly IServiceScopeFactory _serviceScopeFactory;
		private readonly IOdysseyDSRLink _odysseyDSRLink;
		private readonly WebServerOptions _webServerOptions;
		private readonly IStatusTracker _statusTracker;
		private readonly ITimeProvider _timeProvider;
		private readonly IDSRAccessPointLink _dsrAccessPointLink;
		private readonly IDeviceFeatureCache _featureCache;
		/*---------------------------------------------------------------------------------------------------*/
		public DSRSessionLoader(ILogger<DSRSessionLoader> log, IServiceScopeFactory serviceScopeFactory, IOdysseyDSRLink odysseyDSRLink, WebServerOptions webServerOptions, IStatusTracker statusTracker, ITimeProvider timeProvider, IDSRAccessPointLink dsrAccessPointLink, IDeviceFeatureCache featureCache)
		{
			_log = log;
			_serviceScopeFactory = serviceScopeFactory;
			_odysseyDSRLink = odysseyDSRLink;
			_webServerOptions = webServerOptions;
			_statusTracker = statusTracker;
			_timeProvider = timeProvider;
			_dsrAccessPointLink = dsrAccessPointLink;
			_featureCache = featureCache;
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task AddDSRConnections(Guid tenantId, IDSRSessionStore dsrSessionStore, int? partitionId = null)
		{
			var session = dsrSessionStore.GetSessionsByTenant(tenantId).FirstOrDefault();

			// The scope and the database context are disposed when the method returns, so neither
			// may be kept by anything called from here beyond this call.
			using var scope = _serviceScopeFactory.CreateScope();
			var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
			using var db = await dbLocator.LocateDatabase(tenantId);
			var customer = db.Customers.FirstOrDefault();

			if (session == null)
			{
				session = new DSRSession(tenantId);
			}

				//nb - all DSRs associated with the tenant, even if the tenant has multiple partitions/sites associated.
				var query = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

				// When the tenant has no active server rows, nothing is logged, added or marked.
				if (query.Count() > 0)
				{
					// The partition filter runs in memory after every tenant row has been loaded;
					// with partitionId 3 and rows in partitions 1 and 3, only the partition-3 rows
					// go on.
					if(partitionId.HasValue)
						query = query.Where(e => e.PartitionId == partitionId.Value).ToList();

					var dsrConnections = query.ToList();
					_log.LogDebug("Loading {0} DSR Connections for {1}", dsrConnections.Count(), partitionId.HasValue ? $"Partition {partitionId}" : $"Tenant {tenantId}");

					foreach (var connection in dsrConnections)
					{
						try
						{
							var accessControlEndPoint = string.Format(connection.IsHttp != true ? "https://{0}:{1}/dsr/AccessControl?wsdl" : "http://{0}:{1}/dsr/AccessControl?wsdl", connection.DSRAddress, connection.DSRPort);
							var managementControlEndPoint = string.Format(connection.IsHttp != true ? "https://{0}:{1}/dsr/Management?wsdl" : "http://{0}:{1}/dsr/Management?wsdl", connection.DSRAddress, connection.DSRPort);

							var dsrClientWs = new DSRClientWS(accessControlEndPoint, managementControlEndPoint, false);

							// The store files every connection under the tenant's single session,
							// and its result chooses the status path below.
							var response = dsrSessionStore.TryAddConnection(tenantId, connection.DSRAddress, connection.DSRPort, connection.PartitionId, connection.SiteId, connection.IsHttp);

							_log.LogDebug("DSR Connection Status {0} of DSR with DSR Address {1}", response, connection.DSRAddress);

							// Result blocks on the task returned by the store; false is recorded
							// as an offline panel and is not retried here.
							if (response.Result)
							{
								await AddUpdatePanelStatusOnline(tenantId, connection, db);
							}
							else
							{
								await AddUpdatePanelStatusOffline(tenantId, connection);
							}
						}
						catch (Exception e)
						{
							// A failure on one server is logged with its row id and the loop
							// continues, so one bad row does not stop the remaining servers
							// loading.
							_log.LogError(e, "Failed to load DSR Connections {0}: {1}", connection.Id.ToString(), e.InnerException?.Message ?? e.Message);
						}

					}
					_log.LogDebug("Loaded {0} DSR Connections in ms", dsrConnections.Count());
				}
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task RegisterDSRForCallback(Guid tenantId, IDSRSessionStore dSRSessionStore)
		{
			var session = dSRSessionStore.GetSessionsByTenant(tenantId).FirstOrDefault();
			// A tenant with no session in the store gets no callback registration.
			if (session == null) return;

			using var scope = _serviceScopeFactory.CreateScope();
			var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
			using var db = await dbLocator.LocateDatabase(tenantId);
			var customer = db.Customers.FirstOrDefault();

			foreach (var connection in session.Connections)
			{
				try
				{
					var clientWS = connection.ClientWS;

					// Each server is asked to call back to the tenant's first customer's server
					// address on this web server's configured port; the response is not inspected,
					// and a throw for one connection is logged while the loop moves on.
					var response = _odysseyDSRLink.RegisterDSRForCallback(tenantId, connection.ServerAddress,
																		  connection.Port,
																		  customer.ServerAddress,
																		  _webServerOptions.Port);
				}
				catch (Exception ex)
				{
					_log.LogError(ex.Message, ex);		
				}							
			}
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task AddUpdatePanelStatusOnline(Guid tenantId, AssaDSR dsr, MainDatabaseContext db)
		{
			// GetOrAdd builds the panel entity only the first time for this tenant, category and
			// server id; later calls get the same entity, and the factory casts the id to uint and
			// carries MAC, partition and site.
			var dsrStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, dsr.Id, e => new PanelStatusEntity(tenantId, (uint)dsr.Id, dsr.PanelMacAddress, PanelEntityType.AssaDSR, dsr.PartitionId, dsr.SiteId, _timeProvider, _featureCache));
			dsrStatus.UpdateState("Connection", "Online", null);

			// When the link has no client for this address, or that client yields no management
			// interface, the panel stays marked online but no door statuses are pushed.
			var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);

			if (dsrClientWS == null)
				return;

			var mgmtService = dsrClientWS.CreateConfiguredManagementInterfaceClient();

			if (mgmtService == null)
				return;

			// Only non-soft-deleted access points whose ParentDSRID equals this server's id are
			// loaded, and each is added or refreshed under the panel's status entity.
			var doors = await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.ParentDSRID == dsr.Id).ToListAsync();

			foreach (var accessPoint in doors)
			{
				_dsrAccessPointLink.AddUpdateDoorStatus(tenantId, dsrStatus, accessPoint);
			}
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task AddUpdatePanelStatusOffline(Guid tenantId, AssaDSR dsr)
		{
			// Uses the same factory as the online path, so a server first seen offline gets the
			// entity that a later online call updates; its doors are left untouched.
			var dsrStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, dsr.Id, e => new PanelStatusEntity(tenantId, (uint)dsr.Id, dsr.PanelMacAddress, PanelEntityType.AssaDSR, dsr.PartitionId, dsr.SiteId, _timeProvider, _featureCache));
			dsrStatus.UpdateState("Connection", "Offline", null);
		}
		/*---------------------------------------------------------------------------------------------------*/ /*---------------------------------------------------------------------------------------------------*/
	}
}
