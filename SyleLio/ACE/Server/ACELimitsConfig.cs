/*
 * Holds the configurable limits for ACE actions: HTTP request limits, an email recipient limit,
 * JavaScript sandbox limits, a global action timeout ceiling and a list of disabled actions.
 * ActionScheduler takes this object and reads MaxActionTimeout, in seconds, to cap each action's
 * own timeout, with 0 meaning no ceiling.
 */
namespace ProtectorNet.ACE.Server
{
    public class ACELimitsConfig
    {
        /// <summary>
        /// Each section starts as a fresh instance, so callers can read nested limits without null
        /// checks even when nothing sets the section.
        /// </summary>
        public HTTPRequestConfig HTTPRequest { get; set; } = new HTTPRequestConfig();
        public EmailConfig Email { get; set; } = new EmailConfig();
        public JavascriptConfig Javascript { get; set; } = new JavascriptConfig();
        /// <summary>
        /// Maximum length in seconds before an ACE action will timeout. Only applies to actions with timeout support.
        /// </summary>
        public int MaxActionTimeout { get; set; } = 0; //Default no timeout

        /// <summary>
        /// List of disabled actions
        /// </summary>
        public List<string>? DisabledActions { get; set; } = null;

        /// <summary>
        /// The prohibited list may mix single addresses and CIDR ranges; a response size of 0 means
        /// no cap on HTTP payloads.
        /// </summary>
        public class HTTPRequestConfig
        {
            /// <summary>
            /// List of denied addresses to reference. Includes Cidr notation for addresses listed.
            /// </summary>
            public List<string>? ProhibitedAddressList { get; set; }

            /// <summary>
            /// 0 for no limit. Controls the maximum size of a payload that ACE can consume from an HTTP Action.
            /// </summary>
            public long HTTPMaxResponseSize { get; set; } = 0;
        }

        public class EmailConfig
        {
            /// <summary>
            /// There is no initializer, so this is 0 unless it is set.
            /// </summary>
            public int RecipientLimit { get; set; }
        }

        /// <summary>
        /// Every numeric limit here has no initializer and so starts at 0; only
        /// StringCompilationAllowed has a default, true, which allows eval and the Function
        /// constructor unless it is turned off.
        /// </summary>
        public class JavascriptConfig
        {
            public long MemoryLimit { get; set; }

            /// <summary>
            /// Default timeout for javascript execution
            /// </summary>
            public int Timeout { get; set; }

            /// <summary>
            /// Maximum number of statements that are allowed to be executed.
            /// </summary>
            public int MaxStatements { get; set; }

            /// <summary>
            /// Maximum nested calls
            /// </summary>
            public int MaxRecursionDepth { get; set; }

            /// <summary>
            /// Maximum scripting execution stack
            /// </summary>
            public int MaxExecutionStackCount { get; set; }

            /// <summary>
            /// Maximum evaluation time for a regex pattern.
            /// </summary>
            public int RegexTimeout { get; set; }

            /// <summary>
            /// Maximum items allowed in an array.
            /// </summary>
            public uint MaxArraySize { get; set; }

            /// <summary>
            ///   Allows or disallows string compilation
            ///   The scripts "eval" and "Function" constructor are string-based
            ///   and therefore can be used for malicious purposes.
            /// </summary>
            public bool StringCompilationAllowed { get; set; } = true;
        }
    }
}
