/*
 * Holds the include options of the user list report and converts them to and from a compact string
 * of single-letter codes. ToString writes one letter per set option. Parse reads them back by
 * testing whether each letter appears anywhere in the string, so letter order and repeated letters
 * make no difference.
 */
using System;
using System.Linq;
using System.Text;

namespace ProtectorNet.Reports
{
    public struct UserListIncludes
    {
        public bool IncludeCustomFields { get; set; }
        public bool IncludeAccessGroups { get; set; }
        public bool IncludePermissions { get; set; }

        public bool IncludeExpiredUsers { get; set; }
        public bool IncludeActiveUsers { get; set; }
        public bool OnlyDisabled { get; set; }

        public bool OneCardOnly { get; set; }
        /// <summary>
        /// Letters are written in the fixed order p, a, f, d, e or u, then 1; for example,
        /// permissions plus custom fields with only active users gives "pfu".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new();
            if(IncludePermissions)
                stringBuilder.Append("p");
            if(IncludeAccessGroups)
                stringBuilder.Append("a");
            if(IncludeCustomFields)
                stringBuilder.Append("f");
            if (OnlyDisabled)
                stringBuilder.Append("d");
            // A user-state letter is written only when exactly one of active and expired is set;
            // both set or both clear writes neither letter.
            if (IncludeExpiredUsers && !IncludeActiveUsers)
                stringBuilder.Append("e");
            if (!IncludeExpiredUsers && IncludeActiveUsers)
                stringBuilder.Append("u");
            if (OneCardOnly)
                stringBuilder.Append("1");

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Letters match case-insensitively, so "PF" and "pf" give the same flags, and any other
        /// characters are ignored.
        /// </summary>
        public static UserListIncludes Parse(string stringData)
        {
            var includeActive = false;
            var includeExpired = false;
            var includeAccessGroups = false;
            var includePermissions = false;
            var includeCustomFields = false;
            var disabled = false;
            var oneCard = false;

            // Null or empty input skips every check and leaves all flags false, including both
            // user states; so a value with only active and expired set writes "" and reads back
            // with both clear.
            if(!string.IsNullOrEmpty(stringData))
            {
                if(stringData.Contains("u", StringComparison.CurrentCultureIgnoreCase))
                    includeActive = true;
                if(stringData.Contains("e", StringComparison.CurrentCultureIgnoreCase))
                    includeExpired = true;
                if(stringData.Contains("a", StringComparison.CurrentCultureIgnoreCase))
                    includeAccessGroups = true;
                if (stringData.Contains("f", StringComparison.CurrentCultureIgnoreCase))
                    includeCustomFields = true;
                if (stringData.Contains("p", StringComparison.CurrentCultureIgnoreCase))
                    includePermissions = true;
                if (stringData.Contains("d", StringComparison.CurrentCultureIgnoreCase))
                    disabled = true;
                if (stringData.Contains("1", StringComparison.CurrentCultureIgnoreCase))
                    oneCard = true;
                // With neither u nor e present, both user states are set; for example, "pa" yields
                // active and expired users plus permissions and access groups.
                if(!includeActive && !includeExpired)
                {
                    includeExpired = true;
                    includeActive = true;
                }
            }

            return new UserListIncludes
            {
                IncludeActiveUsers = includeActive,
                IncludeCustomFields= includeCustomFields,
                IncludeExpiredUsers = includeExpired,
                IncludeAccessGroups = includeAccessGroups,
                IncludePermissions = includePermissions,
                OnlyDisabled = disabled,
                OneCardOnly = oneCard
            };
        }
    }
}
