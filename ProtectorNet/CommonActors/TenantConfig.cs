/*
 * Abstract base for one tenant's settings: connection string, name, dealer contact fields, Enabled
 * and Activated flags, and three string lists for endpoints, MAC addresses and integration ids.
 * Outside code reads the lists only as IEnumerable and changes them through the Add, Remove and
 * Update methods, where each Update swaps in a whole new list.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommonActors
{
    public abstract class TenantConfig
    {
        /// <summary>
        /// EndPoints and the other two properties return these same list objects, so enumerating
        /// one while another call edits it makes List throw InvalidOperationException.
        /// </summary>
        private readonly List<string> _endpoints = new List<string>();
        private readonly List<string> _macAddresses = new List<string>();
        private readonly List<string> _RENBELIXIntegrationIds = new List<string>();

        /// <summary>
        /// Protected, so instances come only from subclasses such as the solo and multi-tenant
        /// configs.
        /// </summary>
        protected TenantConfig() { }

        public Guid Id { get; set; }
        public string ConnectionString { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public IEnumerable<string> EndPoints => _endpoints;
        public IEnumerable<string> AssociatedMacAddresses => _macAddresses;
        public IEnumerable<string> RENBELIXIntegrationIds => _RENBELIXIntegrationIds;
        public string ServerAddress { get; set; }
        public string DealerEmail { get; set; }
        public string DealerName { get; set; }
        public string DealerPhone { get; set; }
        public string DealerSite { get; set; }
        public bool Activated { get; set; }

        /// <summary>
        /// Add checks neither duplicates nor null, and Remove drops only the first match: adding
        /// "a" twice then removing "a" leaves one "a".
        /// </summary>
        public void AddEndpoint(string ep) => _endpoints.Add(ep);
        public void RemoveEndpoint(string ep) => _endpoints.Remove(ep);
        public void UpdateEndpoints(IEnumerable<string> endpoints)
        {
            // A null argument leaves the list untouched rather than clearing it; pass an empty
            // sequence to empty it.
            if (endpoints == null) return;
            _endpoints.Clear();
            _endpoints.AddRange(endpoints);
        }

        public void AddMacAddress(string mac) => _macAddresses.Add(mac);
        public void RemoveMacAddress(string mac) => _macAddresses.Remove(mac);
        public void UpdateMacAddresses(IEnumerable<string> macAddresses)
        {
            if (macAddresses == null) return;
            _macAddresses.Clear();
            _macAddresses.AddRange(macAddresses);
        }
        public void AddIntegrationId(string ep) => _RENBELIXIntegrationIds.Add(ep);
        public void RemoveIntegrationId(string ep) => _RENBELIXIntegrationIds.Remove(ep);
        /// <summary>
        /// Same null rule as the other updates; the sequence passed replaces the integration id
        /// list.
        /// </summary>
        public void UpdateIntegrationId(IEnumerable<string> endpoints)
        {
            if (endpoints == null) return;
            _RENBELIXIntegrationIds.Clear();
            _RENBELIXIntegrationIds.AddRange(endpoints);
        }
    }
}
