/*
 * Signals an attempt to add a rule whose RuleId is already stored for that tenant.
 */
using System;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE
{
    /// <summary>
    /// Thrown when a rule already exists with a matching id
    /// </summary>
    public class DuplicateRuleException : Exception
    {
        /// <inheritdoc />
        public DuplicateRuleException(INotificationRule newRule)
            : base($"A rule already exists with id {newRule.RuleId}")
        {
        }

        /// <summary>
        /// Uses the same message as the routing-rule overload, so the text alone does not show
        /// which kind of rule collided.
        /// </summary>
        public DuplicateRuleException(INotificationMetadataRule newRule)
            : base($"A rule already exists with id {newRule.RuleId}")
        {
        }
    }
}
