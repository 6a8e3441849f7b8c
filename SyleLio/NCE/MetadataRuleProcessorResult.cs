/*
 * Collects, for one tenant and one notification, the metadata items and options produced by
 * matching rules, grouped by lower-cased owner id, with ownerless rules filed under "_system".
 * NCEProcessor merges only the "_system" items into the notification and leaves the rest here for
 * sinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.NCE
{
    public class MetadataRuleProcessorResult
    {
        public MetadataRuleProcessorResult(Guid tenantId)
        {
            TenantId = tenantId;
            Results = new Dictionary<string, IEnumerable<string>>();
            Options = new Dictionary<string, Dictionary<string, string>>();
        }

        public Guid TenantId { get; }

        /// <summary>
        /// Gets calculated metadata results
        /// </summary>
        /// <remarks>
        /// Key is always OwnerId
        /// </remarks>
        public Dictionary<string, IEnumerable<string>> Results { get; }

        /// <summary>
        /// Gets the options which should be applied with the metadata results
        /// </summary>
        /// <remarks>
        /// Key is always OwnerId
        /// </remarks>
        public Dictionary<string, Dictionary<string, string>> Options { get; set; }

        /// <summary>
        /// Adds a metadata rule to the results
        /// </summary>
        /// <remarks>
        /// Note: You should NOT prefix the md with the ownerId, this is done automatically for
        /// you. For example, if the result is write then the result will need to be made aviailble to sinks
        /// in the form 'ruleOwner/write' such as 'acme/write'
        /// </remarks>
        public void AddResult(string ownerId, string metadataItem)
        {
            // Values are always List<string> created here, which the cast below relies on; items
            // are lower-cased and duplicates are kept, so the same tag from two rules appears
            // twice.
            string key = string.IsNullOrEmpty(ownerId) ? "_system" : ownerId.ToLower();
            if (!Results.Keys.Contains(key))
                Results.Add(key, new List<string>());

            ((List<string>)Results[key]).Add(metadataItem.ToLower());
        }

        /// <summary>
        /// Adds Optional parameters 
        /// </summary>
        public void AddOptions(string ownerId, Dictionary<string, string> options)
        {
            // A null options map is ignored, so no owner entry is created for it.
            if (options == null)
                return;

            string key = string.IsNullOrEmpty(ownerId) ? "_system" : ownerId.ToLower();
            if (!Options.ContainsKey(key))
                Options[key] = new Dictionary<string, string>();

            // last caller wins
            foreach(var kp in options.Keys)
            {
                if (options.ContainsKey(kp) && options[kp] is not null)
                {
                    // Null and empty values are skipped and cannot clear an earlier value:
                    // {"color":"red"} followed by {"color":""} leaves red, while {"color":"blue"}
                    // replaces it.
                    if (options[kp].Length == 0)
                        continue;

                    Options[key][kp] = options[kp];
                }
            }
        }
    }
}
