/*
 * Builds a CSV download of the users visible to the current admin session. It runs the filtered
 * and ordered user-list query, then replaces the PIN on each row the session may not see. It then
 * builds two lists in step: header names and expressions that turn a row into a cell string. The
 * fixed columns come first, followed by the optional permission, access-group and custom-field
 * columns that the request's include flags select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

using Microsoft.EntityFrameworkCore;

using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;

#nullable disable
namespace ProtectorNet.WebServices.ReportsService
{
  public partial class ReportsController : SydeRo
  {
    public async Task<IActionResult> ListUsers(UserListReportCSV request, List<OrderBy> orderBy)
    {
      MainDatabaseContext mc = await this.GetDb().ConfigureAwait(false);
      HCCustomSession hcs = await this.GetAdminSession().ConfigureAwait(false);
      // Include flags and the custom-field query are parsed before the query is built, because
      // BuildUserListQuery receives the request and the later column choices read IncludeFlags.
      request.IncludeFlags = UserListIncludes.Parse(request?.Include);
      request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);
      IQueryable<UserListView> queryable = await this.BuildUserListQuery((ProtectorNet.Db.MainDatabaseContext) mc, request, hcs, orderBy).ConfigureAwait(false);
      List<UserListView> results = await queryable.ToListAsync().ConfigureAwait(false);
      // The combined permission mask decides PIN visibility below: a deny entry always wins, and
      // otherwise an allow is needed at the global, partition or actor level.
      PermissionResult effective = new PermissionResult((ProtectorNet.Auth.Abstract.IAdminSession) hcs, Permissions.ManageSelf | Permissions.ManageProtectedUsers | Permissions.ManageUsers | Permissions.EnumerateUsers, new Permissions?());
      foreach (UserListView result in results)
      {
        // For example, a row in partition 5 with 5 in PartitionDeny is masked even when
        // GlobalAllow is true. A row in partition 7, with no global allow, is shown only if 7 is
        // in PartitionAllow or its UserId is in ActorAllow.
        if (effective.PartitionDeny.Any<int>((Func<int, bool>) (p => p == result.PartitionId)) || effective.ActorDeny.Contains(result.UserId))
          result.PinNumber = Generic.Unavailable;
        else if (!effective.GlobalAllow && !effective.PartitionAllow.Any<int>((Func<int, bool>) (p => p == result.PartitionId)) && !effective.ActorAllow.Contains(result.UserId))
          result.PinNumber = Generic.Unavailable;
      }
      // Custom field definitions are limited to the session's customer and to fields not
      // soft-deleted, and their options are loaded so option values can be mapped to names.
      Task<List<UserDescriptionField>> task = mc.UserDescriptionFields.Include<UserDescriptionField, ICollection<UserDescriptionFieldOption>>((Expression<Func<UserDescriptionField, ICollection<UserDescriptionFieldOption>>>)(e => e.FieldOptions)).BindCustomer<UserDescriptionField>(hcs.CustomerId).FilterSoftDeleted<UserDescriptionField>().ToListAsync<UserDescriptionField>();
      List<UserDescriptionField> customFields = await task.ConfigureAwait(false);
      // Headers here and expressions in test are added in matching pairs, so header i describes
      // expression i; any new column must be added to both lists at the same position.
      List<string> columns = new List<string>()
      {
        Reporting.Column_FirstName,
        Reporting.Column_LastName,
        Reporting.Column_Classification,
        Reporting.Column_SiteCode,
        Reporting.Column_CardNumber,
        Reporting.Column_PIN,
        Reporting.Column_CrisisLevel,
        Reporting.Column_StartDate,
        Reporting.Column_ExpiresOn,
        Reporting.Column_UserDisabled,
        Reporting.Column_CardDisabled
      };
      var test = new List<Expression<Func<UserListView, string>>>();
      test.Add((Expression<Func<UserListView, string>>) (a => a.FirstName));
      test.Add((Expression<Func<UserListView, string>>) (a => a.LastName));
      test.Add((Expression<Func<UserListView, string>>) (a => this.GetUserListClassification(a)));
      test.Add((Expression<Func<UserListView, string>>) (a => a.SiteCode.ToString()));
      test.Add((Expression<Func<UserListView, string>>) (a => a.CardNumber.ToString()));
      test.Add((Expression<Func<UserListView, string>>) (a => a.PinNumber));
      test.Add((Expression<Func<UserListView, string>>) (a => a.CrisisLevel));
      // Empty start or expiry dates give a null cell; set dates are converted to the server's
      // local time before formatting.
      test.Add((Expression<Func<UserListView, string>>) (a => a.StartWorkingDate != null ? a.StartWorkingDate.Value.ToLocalTime().ToString() : (string) null));
      test.Add((Expression<Func<UserListView, string>>) (a => a.LastWorkingDate != null ? a.LastWorkingDate.Value.ToLocalTime().ToString() : (string) null));
      test.Add((Expression<Func<UserListView, string>>) (a => a.UserDisabled.ToString()));
      test.Add((Expression<Func<UserListView, string>>) (a => a.CardDisabled.ToString()));
      if (request.IncludeFlags.IncludePermissions)
      {
        columns.Add(Reporting.Column_TripleSwipe);
        test.Add((Expression<Func<UserListView, string>>) (a => a.CanTripleSwipe.ToString()));
        columns.Add(Reporting.Column_AutoOpener);
        test.Add((Expression<Func<UserListView, string>>) (a => a.AutoOpenerEnabled.ToString()));
        columns.Add(Reporting.Column_FirstCardIn);
        test.Add((Expression<Func<UserListView, string>>) (a => a.FirstCardInEnabled.ToString()));
        columns.Add(Reporting.Column_DisengageEmergencyAlarm);
        test.Add((Expression<Func<UserListView, string>>) (a => a.CanDisengageEmergencyAlarm.ToString()));
      }
      if (request.IncludeFlags.IncludeAccessGroups)
      {
        columns.Add(Reporting.Column_AccessGroups);
        test.Add((Expression<Func<UserListView, string>>) (a => string.Join<string>(",", (IEnumerable<string>) a.AccessGroups)));
      }
      if (request.IncludeFlags.IncludeCustomFields)
      {
        // Each remaining field adds one column, named after the field, in the order the
        // definitions were loaded.
        foreach (UserDescriptionField cf in customFields)
        {
          columns.Add(cf.Name);
          if (cf.Type == UserDescriptionType.Options)
            test.Add((Expression<Func<UserListView, string>>) (a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => cf.FieldOptions.Where(e => e.Id.ToString() == b.Value).Select(e => e.Name).FirstOrDefault()).FirstOrDefault()));
          else
            test.Add((Expression<Func<UserListView, string>>) (a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault()));
        }
      }
      // The rows are already materialised, so the expressions run against in-memory lists.
      byte[] bytes = this.GenerateCSVContent<UserListView>(results, columns.ToArray(), test.ToArray());
      return (IActionResult) new FileContentResult(bytes, "application/csv")
      {
        FileDownloadName = await this.GenerateFileName(Reporting.File_UserList, "csv", new DateTime?(), (string) null).ConfigureAwait(false)
      };
    }
  }
}
