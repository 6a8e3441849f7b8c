/*
 * Builds metadata for the members of the Permissions enum by reading their attributes through
 * reflection. LookupMetadata turns one member into a PermissionMetadata, or null if the member is
 * excluded. LoadPermissions runs it over every enum value and keeps the non-null results in a
 * shared concurrent dictionary. GetPermissions hands out that same dictionary, not a copy, so it
 * stays empty until LoadPermissions has been called.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Auth
{
    public class PermissionManager : IPermissionManager
    {
        private readonly IVendorFeatures _vendorFeatures;
        private readonly ILogger<PermissionManager> _logger;
        /// <summary>
        /// Filled only by LoadPermissions. TryAdd keeps any entry already stored, so calling
        /// LoadPermissions again adds only keys that are still missing.
        /// </summary>
        private readonly ConcurrentDictionary<Permissions, PermissionMetadata> _permissions = new ConcurrentDictionary<Permissions, PermissionMetadata>();

        public PermissionManager(IVendorFeatures vendorFeatures, ILogger<PermissionManager> logger)
        {
            _vendorFeatures = vendorFeatures;
            _logger = logger;
        }

        /// <summary>
        /// Gets all supported permissions and their metadata (key is permission, value are the metadata values)
        /// </summary>
        public IDictionary<Permissions, PermissionMetadata> GetPermissions() => _permissions;

        public PermissionMetadata LookupMetadata(Permissions permission)
        {
            var metadata = new PermissionMetadata { Id = permission };

            var vendorFeatureAttr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<VendorFeatureAttribute>();

            // A member gated by a vendor feature is dropped unless every bit of its Feature value
            // is set in FeatureFlags, because that is how HasFlag works.
            if (vendorFeatureAttr != null && !_vendorFeatures.FeatureFlags.HasFlag(vendorFeatureAttr.Feature))
                return null;

            var permAttr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();

            // Members without a PermissionAttribute, such as None, get a warning and no metadata.
            if (permAttr == null)
            {
                _logger.LogWarning($"Permission {permission} does not have a Permission attribute");
                return null;
            }

            metadata.Category = permAttr.Category;
            metadata.Scope = permAttr.Scope;
            metadata.Actor = permAttr.ActorType;
            metadata.Icon = permAttr.Icon;

            var prereqAttr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionPrerequisitesAttribute>();

            // If these attributes are missing, Prerequsites and Subsitutes keep whatever defaults
            // PermissionMetadata gives them.
            if (prereqAttr != null)
                metadata.Prerequsites = prereqAttr.Prerequisites;

            var substitutesAttr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionSubstitutesAttribute>();

            if (substitutesAttr != null)
                metadata.Subsitutes = substitutesAttr.Substitutes;

            return metadata;
        }

        public void LoadPermissions()
        {
            foreach (Permissions permission in Enum.GetValues(typeof(Permissions)))
            {
                var metadata = LookupMetadata(permission);

                if (metadata == null) continue;

                _permissions.TryAdd(permission, metadata);
            }
        }
    }
}
