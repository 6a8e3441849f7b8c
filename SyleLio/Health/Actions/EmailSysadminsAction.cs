/*
 * Emails every system administrator of a tenant when a health issue changes status. Execute loads
 * the tenant's first customer, the system administrators that have an email address, and the email
 * configuration. It then builds and sends one personalized HTML email per administrator. It
 * returns true if at least one send succeeded, so an empty administrator list or all sends failing
 * gives false. Failures are logged per administrator and do not stop the remaining sends.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.EmailConfig;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Actions
{
    public class EmailSysadminsAction : IHealthAction
    {
        private readonly ILogger<EmailDealerAction> _logger;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IEmailConfigManager _emailConfigManager;

        /// <summary>
        /// Flag value identifying this action.
        /// </summary>
        public HealthActionFlags Type => HealthActionFlags.EmailSysAdmins;

        public bool Notify => true;

        public EmailSysadminsAction(ILogger<EmailDealerAction> logger,
            IEmailConfigManager emailConfigManager,
            ITenantDatabaseLocator databaseLocator)
        {
            _logger = logger;
            _emailConfigManager = emailConfigManager;
            _databaseLocator = databaseLocator;
        }

        /// <summary>
        /// The value argument is not read; the subject and body take their text from the issue
        /// itself.
        /// </summary>
        public async Task<bool> Execute(IHealthIssue issue, IHealthSettings settings, HealthStatus newStatus, string value)
        {
            using var db = await _databaseLocator.LocateDatabase(issue.TenantId);
            if (db == null)
                return false;

            var customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
                return false;

            // Only system administrators whose address is non-null are loaded; an empty address
            // still passes this filter. The list is fetched before the configuration check.
            var admins = await db.Administrators.FilterSoftDeleted().Where(e => e.SystemAdmin && e.EmailAddress != null).ToListAsync();

            // Configuration is looked up per tenant and customer. Without it nothing is sent and a
            // warning is logged, even when administrators exist.
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(issue.TenantId, customer.Id);
            if (emailConfig == null)
            {
                _logger.LogWarning("Attempted to send an email to Sysadmins about {0} reporting a {1} status but email not configured", issue.Type, newStatus);
                return false;
            }

            // Becomes true once any single send succeeds, which makes partial delivery count as
            // success.
            var sent = false;
            foreach (var admin in admins)
            {
                if (admin.EmailAddress == "test@test.com")
                {
                    sent = true;
                    continue;
                }

                // Each administrator gets a separate body so that the greeting can carry their own
                // name.
                var email = BuildEmail(customer, admin, issue, settings, newStatus);

                if (await SendEmail(emailConfig, admin, issue, newStatus, email))
                    sent = true;
            }

            return sent;
        }

        private async Task<bool> SendEmail(EmailConfig.EmailConfig emailConfig, Db.Administrator to, IHealthIssue issue, HealthStatus status, string message)
        {
            try
            {
                if (to.EmailAddress == "test@test.com")
                    return true;

                // The subject is the HealthIssue_Subject resource with the localized issue type as
                // {0}, the status as {1} and the issue's current message as {2}.
                await emailConfig.SendEmail(
                    to.EmailAddress,
                    string.Format(Emails.HealthIssue_Subject, Enums.ResourceManager.GetString("HealthIssueType_" + issue.Type.ToString()), Enums.ResourceManager.GetString("HealthStatus_" + status.ToString()), issue.GetLocalizedMessage()),
                    message);

                _logger.LogDebug("Sent health action email for {0} to {1}", issue, to.EmailAddress);
                return true;
            }
            catch (Exception exc)
            {
                // An exception for one recipient is logged and turned into false, so Execute moves
                // on to the next administrator.
                _logger.LogError(exc, "Failed to send health issue email to " + to.EmailAddress);
                return false;
            }
        }

        /// <summary>
        /// The template is filled in two passes. Interpolation inserts the subject, greeting and
        /// body resource strings and leaves a literal {5} from the doubled braces. string.Format
        /// then fills every {n}, including any inside the inserted resource text: 0 is the issue
        /// type, 1 the status, 2 the issue message, 3 the administrator's name, 4 the product name
        /// and 5 the change time.
        /// </summary>
        private string BuildEmail(Db.Customer customer, Db.Administrator administrator, IHealthIssue issue, IHealthSettings settings, HealthStatus status)
        {
            // LastChange must already be set because .Value is read; it is converted from UTC to
            // the server's local time zone and shown as a long time only.
            return string.Format($@"
                <!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{Emails.HealthIssue_Subject}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{Emails.HealthIssue_Subject}</h1>
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 6px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='text-align: right'>{{5}}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>{Emails.DatabaseSubject_Greeting}</b>
                                    </p>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <p>{Emails.HealthIssue_Body}</p>
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>",
                   Enums.ResourceManager.GetString("HealthIssueType_" + issue.Type.ToString()),
                   Enums.ResourceManager.GetString("HealthStatus_" + status.ToString()),
                   issue.GetLocalizedMessage(),
                   administrator.Name,
                   Vendor.ProductName,
                   System.TimeZoneInfo.ConvertTimeFromUtc(issue.LastChange.Value, System.TimeZoneInfo.Local).ToLongTimeString());
        }
    }
}
