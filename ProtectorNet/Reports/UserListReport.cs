/*
 * Declares the user list report requests. Include options arrive both as a compact letter string
 * and as parsed UserListIncludes flags, alongside an optional custom-field filter and nullable
 * partition, access group and user source filters, with empty subclasses for each output format.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Reports
{
    public class UserListReportBase : ReportBase
    {
        public string Include { get; set; }
        public UserListIncludes IncludeFlags { get; set; }
        public string CustomField { get; set; }
        public CustomFieldQuery CustomFieldQuery { get; set; }

        public int? PartitionId { get; set; }
        public int? AccessGroupId { get; set; }
        public CommonActors.ObjectSource? UserSource { get; set; }
    }

    public class UserListReport : UserListReportBase
    {

    }

    public class UserListReportCSV : UserListReportBase
    {

    }

    public class UserListReportHTML : UserListReportBase
    {

    }

    public class UserListReportPDF : UserListReportBase
    {

    }


}
