/*
 * The request and response shapes of the LDAP controller's domain routes (/api/LDAP/Domains...):
 * a domain to add or update, the configured domains with their user and group counts, the
 * domains the AD manager finds, and a connection test.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.AD;

namespace ProtectorNet.WebServices.LDAPService {
    public class LDAPDomainRequest {
        public string DomainFQDN { get; set; }
        public string? ServerFQDN { get; set; }
        public string? ForestFQDN { get; set; }
        public string? GroupRootOU { get; set; }
        public string? NetBiosName { get; set; }
        public string? UpnSuffixes { get; set; }
        public bool Enabled { get; set; }
    }

    public class LDAPDomainItem {
        public int Id { get; set; }
        public string DomainFQDN { get; set; }
        public string? ServerFQDN { get; set; }
        public string? ForestFQDN { get; set; }
        public string? GroupRootOU { get; set; }
        public string? NetBiosName { get; set; }
        public string? UpnSuffixes { get; set; }
        public bool Enabled { get; set; }
        public bool IsPrimary { get; set; }
        public DateTime? LastSync { get; set; }
        public string Kind { get; set; }
        public int Users { get; set; }
        public int Groups { get; set; }
    }

    public class LDAPDomainsResponse {
        public List<LDAPDomainItem> Results { get; set; }
    }

    public class LDAPAvailableDomainsResponse {
        public List<ADAvailableDomain> Results { get; set; }
    }

    public class LDAPDomainTestRequest {
        public string DomainFQDN { get; set; }
        public string? ServerFQDN { get; set; }
        public string? ForestFQDN { get; set; }
    }

    public class LDAPDomainTestResponse {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string? ServerUsed { get; set; }
    }
}
