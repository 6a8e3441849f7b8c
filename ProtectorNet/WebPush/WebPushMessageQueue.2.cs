/*
 * Routes push messages to per-host send queues. Each Send method opens a DI scope to locate the
 * tenant database, checks its arguments, loads the customer, picks the target subscriptions
 * through the data manager and wraps each one. Enqueue parses the endpoint host and hands the
 * wrapper to that host's EndpointServerQueue, creating and starting one on first use. Queues for
 * different hosts send in parallel, while each host is served in order. Start stops and discards
 * all existing host queues.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.WebPush
{
    public class WebPushMessageQueue : IWebPushMessageQueue
    {
        /// <summary>
        /// Maps a host name to its queue; queues stay until Start clears them, and nothing else
        /// removes them.
        /// </summary>
        readonly ConcurrentDictionary<String, EndpointServerQueue> serverQueues = new ConcurrentDictionary<String, EndpointServerQueue>();
                                
        readonly IServiceProvider _serviceProvider;
        readonly IServiceScopeFactory _serviceScopeFactory;
        
        readonly IDatabaseOperations _dbOperations;
        readonly IWebPushDataManager _dataManager;

        public WebPushMessageQueue(IWebPushDataManager webPushDataManager, IDatabaseOperations dbOperations, IServiceProvider serviceProvider, IServiceScopeFactory serviceScopeFactory)
        {
            _dataManager = webPushDataManager;
            _serviceProvider = serviceProvider;
            _serviceScopeFactory = serviceScopeFactory;
            _dbOperations = dbOperations;
        }

        /// <summary>
        /// Skips a subscription with a missing or malformed endpoint, so one bad
        /// subscription does not abort the rest of the caller's loop.
        /// </summary>
        void Enqueue(WebPushMessageWrapper message)
        {
            if (String.IsNullOrEmpty(message.Subscription.Endpoint))
                return;

            if (!Uri.TryCreate(message.Subscription.Endpoint, UriKind.Absolute, out var endpointUri))
                return;

            // Only the host is the key: endpoints on one host share a queue, its 300-item limit
            // and any rate-limit pause, whatever their path.
            var host = endpointUri.Host;
            
            // The lookup and add are not atomic: two threads seeing a new host together may both
            // build a queue; only the one stored in the dictionary is kept and used. Each is
            // started before it is added, since until it starts its Enqueue returns false.
            if (!serverQueues.TryGetValue(host, out var endpointQueue))
            {
                // The data manager, time provider and logger are resolved from the root provider;
                // host fills the string parameter.
                var created = ActivatorUtilities.CreateInstance<EndpointServerQueue>(_serviceProvider, host);

                created.Start();

                endpointQueue = serverQueues.GetOrAdd(host, created);

                // Stopping the unused queue ends its background loop.
                if (endpointQueue != created)
                    created.Stop();
            }

            // The result is ignored: a message is dropped without notice when the host queue is
            // full or stopped.
            endpointQueue.Enqueue(message);
        }
        
        public Boolean IsInitialized {
            get;
            protected set;
        }

        public Boolean Disabled {
            get;
            protected set;
        }

        public void Start()
        {
            // Clear out any old queues and corresponding threads
            foreach(var queue in serverQueues.Values)
                queue.Stop();

            // Stopped queues cannot restart, since their token stays cancelled, so they are
            // dropped and the next message to each host builds a fresh one.
            serverQueues.Clear();
            IsInitialized = true;
        }

        public void Stop()
        {
        }

        public async Task SendAdmin(Guid tenantId, int customerId, int partitionId, int administratorId, String messageType, List<object> data)
        {
            // The scope and the database it yields last only for this call; the wrappers carry the
            // loaded customer and subscription objects, which the host queue reads after the scope
            // is gone.
            using (IServiceScope scope = _serviceScopeFactory.CreateScope())
            {
                ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                var db = await dbLocator.LocateDatabase(tenantId);

                // Arguments are checked only after the database lookup, so the lookup runs even
                // for a call that then throws.
                if (String.IsNullOrEmpty(messageType))
                    throw new ArgumentNullException("messageType");

                if (data == null)
                    throw new ArgumentNullException("data");

                var customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                // An unknown customer throws; when called from NCEWebPushSink, that ends the item
                // and ConsumeAsync logs it.
                if (customer == null)
                    throw new ArgumentException("customer");

                // This administrator's subscriptions in this partition, possibly from the
                // ten-minute cache.
                var recipients = await _dataManager.GetPushSubscriptions(tenantId, partitionId, administratorId);

                foreach (var sub in recipients)
                {
                    // All wrappers share the same data list instance.
                    Enqueue(new WebPushMessageWrapper()
                    {
                        TenantId = tenantId,
                        Customer = customer,
                        MessageType = messageType,
                        Subscription = sub,
                        Data = data
                    });
                }
            }
        }

        public async Task SendAdmin(Guid tenantId, int customerId, int administratorId, String messageType, List<object> data)
        {
            using (IServiceScope scope = _serviceScopeFactory.CreateScope())
            {
                ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                var db = await dbLocator.LocateDatabase(tenantId);

                if (String.IsNullOrEmpty(messageType))
                    throw new ArgumentNullException("messageType");

                if (data == null)
                    throw new ArgumentNullException("data");

                var customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                if (customer == null)
                    throw new ArgumentException("customer");

                var recipients = await _dataManager.GetPushSubscriptions(tenantId, administratorId);

                foreach (var sub in recipients)
                {
                    Enqueue(new WebPushMessageWrapper()
                    {
                        TenantId = tenantId,
                        Customer = customer,
                        MessageType = messageType,
                        Subscription = sub,
                        Data = data
                    });
                }
            }
        }

        public async Task SendAll(Guid tenantId, int customerId, int partitionId, String messageType, List<object> data)
        {
            using (IServiceScope scope = _serviceScopeFactory.CreateScope())
            {
                ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                
                var db = await dbLocator.LocateDatabase(tenantId);
                
                if (String.IsNullOrEmpty(messageType))
                    throw new ArgumentNullException("messageType");

                if (data == null)
                    throw new ArgumentNullException("data");

                var customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                if (customer == null)
                    throw new ArgumentException("customer");

                // Every subscription of the partition; this is the broadcast NCEWebPushSink uses
                // when a wrapper has no destinations.
                var recipients = await _dataManager.GetPushSubscriptions(tenantId, partitionId);

                foreach (var sub in recipients)
                {
                    Enqueue(new WebPushMessageWrapper()
                    {
                        TenantId = tenantId,
                        Customer = customer,
                        MessageType = messageType,
                        Subscription = sub,
                        Data = data
                    });
                }
            }
        }

        /// <summary>
        /// Targets one subscription by id; the customer is still loaded, since its email and keys
        /// sign the message.
        /// </summary>
        public async Task SendSubcription(Guid tenantId, int customerId, int subscriptionId, String messageType, List<object> data)
        {
            using (IServiceScope scope = _serviceScopeFactory.CreateScope())
            {
                ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                
                var db = await dbLocator.LocateDatabase(tenantId);
                
                if (String.IsNullOrEmpty(messageType))
                    throw new ArgumentNullException("messageType");

                if (data == null)
                    throw new ArgumentNullException("data");

                var customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                if (customer == null)
                    throw new ArgumentException("customer");

                var recipient = await _dataManager.GetPushSubscription(tenantId, subscriptionId);
                // Unlike the other Send methods, a missing target throws rather than sending
                // nothing.
                if (recipient == null)
                    throw new ArgumentException("subscriptionId");

                Enqueue(new WebPushMessageWrapper()
                {
                    TenantId = tenantId,
                    Customer = customer,
                    MessageType = messageType,
                    Subscription = recipient,
                    Data = data
                });                
            }
        }
    }
}
