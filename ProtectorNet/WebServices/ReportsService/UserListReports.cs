using System;
using System.Linq;
using System.Text;

namespace ProtectorNet.WebServices.ReportsService
{
    using CommonActors;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Shared filter model for the user list report in all its output forms.
    /// </summary>
    public class UserListReportBase : ReportBase
    {
        /// <summary>
        /// Gets or sets the list of value characters for IncludeFlags.
        /// </summary>
        public string Include { get; set; }

        /// <summary>
        /// Gets the include flags computed using Include.
        /// </summary>
        public UserListIncludes IncludeFlags { get; set; }

        /// <summary>
        /// Gets or sets the name of the custom field to include in the report.
        /// </summary>
        public string CustomField { get; set; }

        /// <summary>
        /// Gets or sets the filtering criteria on the custom field values.
        /// </summary>
        public CustomFieldQuery CustomFieldQuery { get; set; }

        /// <summary>
        /// Gets or sets the partition id for which a report should be generated.
        /// </summary>
        public int? PartitionId { get; set; }

        /// <summary>
        /// Gets or sets the access group id for which a report should be generated.
        /// </summary>
        public int? AccessGroupId { get; set; }

        /// <summary>
        /// Gets or sets how to filter users by their source.
        /// If null no filtering is done, users of all types are included.
        /// Otherwise, only the selected type of users are included.
        /// </summary>
        public ObjectSource? UserSource { get; set; }
    }

    /// <summary>
    /// A model to generate user list report with filters.
    /// </summary>
    public class UserListReport : UserListReportBase
    {
    }

    /// <summary>
    /// A model to generate user list CSV file with filters.
    /// </summary>
    public class UserListReportCSV : UserListReportBase
    {
    }

    public class UserListReportHTML : UserListReportBase
    {
    }

    /// <summary>
    /// Represents the result model for the user list report.
    /// </summary>
    public class UserListReportResponse : ReportResponse<UserListView>
    {
    }

    /// <summary>
    /// Extra data to generate the user list.
    /// </summary>
    public struct UserListIncludes
    {
        /// <summary>
        /// Include values of all the custom fields.
        /// </summary>
        public bool IncludeCustomFields { get; set; }

        /// <summary>
        /// Include access groups user is assigned.
        /// </summary>
        public bool IncludeAccessGroups { get; set; }

        /// <summary>
        /// Include permissions.
        /// </summary>
        public bool IncludePermissions { get; set; }

        /// <summary>
        /// Chooses expired users. Parse never leaves this and IncludeActiveUsers both false, except
        /// when the input is null or empty.
        /// </summary>
        public bool IncludeExpiredUsers { get; set; }

        public bool IncludeActiveUsers { get; set; }

        /// <summary>
        /// Set by the "d" letter.
        /// </summary>
        public bool OnlyDisabled { get; set; }

        /// <summary>
        /// Set by the "1" letter.
        /// </summary>
        public bool OneCardOnly { get; set; }

        /// <summary>
        /// Builds the letter string that Parse reads back. Only the order "p", "a", "f", "d", then
        /// the user-state letter, then "1" is produced.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (IncludePermissions)
                sb.Append("p");
            if (IncludeAccessGroups)
                sb.Append("a");
            if (IncludeCustomFields)
                sb.Append("f");
            if (OnlyDisabled)
                sb.Append("d");
            // A user-state letter is written only when exactly one of the two states is on. When
            // both are on, no letter is written, and Parse restores both from the default.
            if (IncludeExpiredUsers && !IncludeActiveUsers)
                sb.Append("e");
            if (!IncludeExpiredUsers && IncludeActiveUsers)
                sb.Append("u");
            if (OneCardOnly)
            {
                sb.Append("1");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each letter turns on one flag, wherever it appears and in any case: "u" active, "e"
        /// expired, "a" access groups, "f" custom fields, "p" permissions, "d" only disabled, "1"
        /// one card only. Unknown letters are ignored. A null or empty string returns every flag
        /// false, because the active/expired default below is only applied inside this branch.
        /// </summary>
        public static UserListIncludes Parse(string stringData)
        {
            bool IncludeActiveUsers = false
                ,
                IncludeExpiredUsers = false
                ,
                IncludeAccessGroups = false
                ,
                IncludeCustomFields = false
                ,
                IncludePermissions = false
                ,
                IncludeDisabled = false
                ,
                IncludeOnlyOneCard = false;

            if (!string.IsNullOrEmpty(stringData))
            {
                if (stringData.Contains("u", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeActiveUsers = true;
                }
                if (stringData.Contains("e", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeExpiredUsers = true;
                }
                if (stringData.Contains("a", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeAccessGroups = true;
                }
                if (stringData.Contains("f", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeCustomFields = true;
                }
                if (stringData.Contains("p", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludePermissions = true;
                }
                if (stringData.Contains("d", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeDisabled = true;
                }
                if (stringData.Contains("1", StringComparison.CurrentCultureIgnoreCase))
                {
                    IncludeOnlyOneCard = true;
                }
                // When neither "u" nor "e" is given, both user states are included. So "pa" lists
                // active and expired users with permissions and access groups.
                if (IncludeActiveUsers == false && IncludeExpiredUsers == false)
                {
                    IncludeExpiredUsers = true;
                    IncludeActiveUsers = true;
                }
            }
            return new UserListIncludes()
            {
                IncludeActiveUsers = IncludeActiveUsers,
                IncludeCustomFields = IncludeCustomFields,
                IncludeExpiredUsers = IncludeExpiredUsers,
                IncludeAccessGroups = IncludeAccessGroups,
                IncludePermissions = IncludePermissions,
                OnlyDisabled = IncludeDisabled,
                OneCardOnly = IncludeOnlyOneCard
            };
        }
    }
}
