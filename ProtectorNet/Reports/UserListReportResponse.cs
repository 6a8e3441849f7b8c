/*
 * Result types for the user reports: UserListView rows for the user list report and UsersView rows
 * for the users report.
 */
namespace ProtectorNet.Reports
{
    public class UserListReportResponse : ReportResponse<UserListView>
    {
    }

    public class UsersReportResponse: ReportResponse<UsersView>
    {

    }
}
