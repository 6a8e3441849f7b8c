using System;

namespace ProtectorNet.NCE
{
    /// <summary>
    /// Thrown when a rule expression could not be parsed
    /// </summary>
    public class FailedToParseRuleException : Exception
    {
        /// <inheritdoc />
        public FailedToParseRuleException(Exception ex)
            : base($"Failed to parse rule", ex)
        { }
    }
}
