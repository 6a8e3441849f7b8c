/*
 * Fans a message out to every push target chosen by tenant, partition, administrator or single
 * subscription, routing each target to a per-host server queue. Each public send opens a DI scope
 * to locate the tenant database, validates the message type and data, and loads the dealer
 * customer. It then wraps the customer, message and one subscription per target. Browser
 * subscriptions come from the data manager's cached reads. App device tokens are read directly and
 * sent as a synthetic subscription whose Endpoint is "Obsidian".
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Notifications.Sinks.WebPush;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebPush
{
    public class WebPushMessageQueue : IWebPushMessageQueue
    {
        /// <summary>
        /// Server queues keyed by endpoint host, or by "Obsidian" for device tokens. Entries stay
        /// until Start clears them.
        /// </summary>
        readonly ConcurrentDictionary<string, IServerQueue> serverQueues;
        readonly IServiceProvider _serviceProvider;
        readonly IServiceScopeFactory _serviceScopeFactory;
        readonly IDatabaseOperations _dbOperations;
        readonly IWebPushDataManager _dataManager;

        public WebPushMessageQueue(IWebPushDataManager webPushDataManager,
            IDatabaseOperations dbOperations,
            IServiceProvider serviceProvider,
            IServiceScopeFactory serviceScopeFactory)
        {
            serverQueues = new ConcurrentDictionary<string, IServerQueue>();
            _dataManager = webPushDataManager;
            _serviceProvider = serviceProvider;
            _serviceScopeFactory = serviceScopeFactory;
            _dbOperations = dbOperations;
        }

        /// <summary>
        /// Creates and starts a server queue the first time a host is seen, then hands the message
        /// to that queue.
        /// </summary>
        void Enqueue(WebPushMessageWrapper message)
        {
            // A subscription with a missing or malformed endpoint is skipped, so recipients after
            // it in the calling send are still queued.
            if (string.IsNullOrEmpty(message.Subscription.Endpoint))
                return;

            Uri endpointUri = null;
            if (message.Subscription.Endpoint != "Obsidian" &&
                !Uri.TryCreate(message.Subscription.Endpoint, UriKind.Absolute, out endpointUri))
                return;

            string endpointHost = message.Subscription.Endpoint == "Obsidian"
                ? "Obsidian"
                : endpointUri.Host;
            
            if (!serverQueues.TryGetValue(endpointHost, out IServerQueue sq))
            {
                try
                {
                    // ActivatorUtilities resolves the constructor's services from the provider and
                    // passes endpointHost as the host string.
                    IServerQueue q = message.Subscription.Endpoint == "Obsidian"
                        ? (IServerQueue)ActivatorUtilities.CreateInstance<ObsidianServerQueue>(
                            _serviceProvider,
                            endpointHost)
                        : (IServerQueue)ActivatorUtilities.CreateInstance<EndpointServerQueue>(
                            _serviceProvider,
                            endpointHost);

                    // The queue is started before it is in the dictionary, since until it starts
                    // its Enqueue returns false. A queue added first by another send is used instead.
                    q.Start();

                    sq = serverQueues.GetOrAdd(endpointHost, q);
                    if (!ReferenceEquals(sq, q))
                        q.Stop();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }

            // The server queue's bool result is not passed back, so the caller cannot tell whether
            // the message was queued.
            sq.Enqueue(message);
        }

        #region IWebPushMessageQueue

        public bool IsInitialized { get; protected set; }
        public bool Disabled { get; protected set; }

        /// <summary>
        /// Stops every existing server queue and empties the dictionary, so the next send creates
        /// fresh queues per host.
        /// </summary>
        public void Start()
        {
            foreach (IServerQueue sq in serverQueues.Values)
                sq.Stop();
            serverQueues.Clear();
            
            // Only IsInitialized is set here; Disabled is left unchanged.
            IsInitialized = true;
        }
        
        public void Stop()
        {
        }
        
        /// <summary>
        /// Send a message to an admin (and any of their other devices)
        /// </summary>
        /// <param name="tenantId">The product id (tenant identifier)</param>
        /// <param name="customerId">Id of the dealer on behalf of whom these push notifications are being sent</param>
        /// <param name="partitionId">The web push group partition</param>
        /// <param name="administratorId">The administrator Id to send the push notification to</param>
        /// <param name="messageType">Unique message id to identify the type of message being sent</param>
        /// <param name="data">An array of JSON data blobs that are to be injected into the message template</param>
        public async Task SendAdmin(Guid tenantId, int customerId, int partitionId, int administratorId, string messageType, List<object> data)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            
            // A new scope per call gives each send its own ITenantDatabaseLocator. Disposing the
            // scope at the end of the method releases the scoped services together with the
            // context.
            ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);

            // An empty messageType or null data throws before any customer or subscription lookup.
            if (string.IsNullOrEmpty(messageType))
                throw new ArgumentNullException(nameof(messageType));
            
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The customer supplies the dealer email and VAPID keys that sign every message in
            // this call.
            Customer customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
            
            // A missing customer throws ArgumentException whose message is the text "customer".
            if (customer == null)
                throw new ArgumentException(nameof(customer));
            
            // Browser subscriptions for this admin within the partition, served from the tenant
            // cache for up to ten minutes.
            IEnumerable<AdministratorPushSubscription> recipients
                = await _dataManager.GetPushSubscriptions(tenantId, partitionId, administratorId);

            // The app device token is read from the database on every call and is not cached.
            string adminPushToken = await _dbOperations.QueryPushTokenForAdmin(
                db.Database.GetDbConnection(),
                administratorId);
            
            foreach (AdministratorPushSubscription recipient in recipients)
            {
                // Each wrapper is a new struct, but all of them share the same customer and data
                // list instances.
                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    Subscription = recipient,
                    Data = data
                });
            }

            // The device token travels as a synthetic subscription with Endpoint "Obsidian", which
            // Enqueue routes to an ObsidianServerQueue. Its Id is left at the default.
            if (!string.IsNullOrEmpty(adminPushToken))
                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    Data = data,
                    Subscription = new AdministratorPushSubscription()
                    {
                        AdministratorId = administratorId,
                        Endpoint = "Obsidian"
                    },
                    PushToken = adminPushToken
                });
        }
        
        /// <summary>
        /// Send a message to an admin (and any of their other devices)
        /// </summary>
        /// <param name="tenantId">The product id (tenant identifier)</param>
        /// <param name="customerId">Id of the dealer on behalf of whom these push notifications are being sent</param>
        /// <param name="administratorId">The administrator Id to send the push notification to</param>
        /// <param name="messageType">Unique message id to identify the type of message being sent</param>
        /// <param name="data">An array of JSON data blobs that are to be injected into the message template</param>
        public async Task SendAdmin(Guid tenantId, int customerId, int administratorId, string messageType, List<object> data)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            
            ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);

            if (string.IsNullOrEmpty(messageType))
                throw new ArgumentNullException(nameof(messageType));
            
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Customer customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
            
            if (customer == null)
                throw new ArgumentException(nameof(customer));

            IEnumerable<AdministratorPushSubscription> recipients
                = await _dataManager.GetPushSubscriptions(tenantId, administratorId);
            
            foreach (AdministratorPushSubscription recipient in recipients)
            {
                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    Subscription = recipient,
                    Data = data
                });
            }

            // The same device-token step as the partition overload, taken after the browser
            // subscriptions have been queued.
            string adminPushToken = await _dbOperations.QueryPushTokenForAdmin(
                db.Database.GetDbConnection(),
                administratorId);

            if (!string.IsNullOrEmpty(adminPushToken))
            {
                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    PushToken = adminPushToken,
                    Data = data,
                    Subscription = new AdministratorPushSubscription()
                    {
                        AdministratorId = administratorId,
                        Endpoint = "Obsidian"
                    }
                });
            }
        }

        /// <summary>
        /// Sends to every cached subscription in the partition, then to every admin device token in
        /// it.
        /// </summary>
        public async Task SendAll(Guid tenantId, int customerId, int partitionId, string messageType, List<object> data)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            
            ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);
            
            if (string.IsNullOrEmpty(messageType))
                throw new ArgumentNullException(nameof(messageType));
            
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            
            Customer customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
            
            if (customer == null)
                throw new ArgumentException(nameof(customer));
            
            // All browser subscriptions in the partition, served from the tenant cache for up to
            // ten minutes.
            IEnumerable<AdministratorPushSubscription> recipients
                = await _dataManager.GetPushSubscriptions(tenantId, partitionId);
            
            foreach (AdministratorPushSubscription recipient in recipients)
            {
                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    Subscription = recipient,
                    Data = data
                });
            }

            // Tokens come from one partition-wide query and carry no administrator, so
            // AdministratorId is set to 0 on each synthetic subscription.
            IEnumerable<string> adminPushTokens = await _dbOperations.QueryPushTokensForAllAdmins(
                db.Database.GetDbConnection(), partitionId);
            
            foreach (string adminPushToken in adminPushTokens)
            {
                // Null or empty tokens in the result are skipped, not sent.
                if (!string.IsNullOrEmpty(adminPushToken))
                {
                    Enqueue(new WebPushMessageWrapper()
                    {
                        TenantId = tenantId,
                        Customer = customer,
                        MessageType = messageType,
                        PushToken = adminPushToken,
                        Data = data,
                        Subscription = new AdministratorPushSubscription()
                        {
                            AdministratorId = 0,
                            Endpoint = "Obsidian"
                        }
                    });
                }
            }
        }
        
        /// <summary>
        /// Sends to exactly one subscription. Unlike the other sends, no device token is added.
        /// </summary>
        public async Task SendSubcription(Guid tenantId, int customerId, int subscriptionId, string messageType, List<object> data)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            
            ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);
            
            if (string.IsNullOrEmpty(messageType))
                throw new ArgumentNullException(nameof(messageType));
            
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            
            Customer customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
            
            if (customer == null)
                throw new ArgumentException(nameof(customer));
            
            AdministratorPushSubscription recipient
                = await _dataManager.GetPushSubscription(tenantId, subscriptionId);

            // An unknown subscriptionId throws ArgumentException whose message is the text
            // "subscriptionId".
            if (recipient == null)
                throw new ArgumentException(nameof(subscriptionId));

            Enqueue(new WebPushMessageWrapper()
            {
                TenantId = tenantId,
                Customer = customer,
                MessageType = messageType,
                Subscription = recipient,
                Data = data
            });
        }
        #endregion
    }
}
