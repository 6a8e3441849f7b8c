/*
 * Emails a tenant's dealer when a health issue changes status. Execute locates the tenant database
 * and its first customer, and it needs both a dealer address and an email configuration. It then
 * builds an HTML body and sends it with a localized subject made from the issue type, the new
 * status and the issue message. Each missing piece ends the call with false rather than an
 * exception. Send failures are caught and logged, so the caller learns only whether the email went
 * out.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.EmailConfig;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Actions
{
    public class EmailDealerAction : IHealthAction
    {
        private readonly ILogger<EmailDealerAction> _logger;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IEmailConfigManager _emailConfigManager;

        /// <summary>
        /// Flag value identifying this action.
        /// </summary>
        public HealthActionFlags Type => HealthActionFlags.EmailDealer;

        public bool Notify => true;

        public EmailDealerAction(ILogger<EmailDealerAction> logger,
            IEmailConfigManager emailConfigManager,
            ITenantDatabaseLocator databaseLocator)
        {
            _logger = logger;
            _emailConfigManager = emailConfigManager;
            _databaseLocator = databaseLocator;
        }

        /// <summary>
        /// The value argument is not read; all text in the subject and body comes from the issue
        /// itself.
        /// </summary>
        public async Task<bool> Execute(IHealthIssue issue, IHealthSettings settings, HealthStatus newStatus, string value)
        {
            using var db = await _databaseLocator.LocateDatabase(issue.TenantId);
            if (db == null)
                return false;

            // FirstOrDefaultAsync takes one customer without checking for others; its Id selects
            // the email configuration below.
            var customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
                return false;

            if (String.IsNullOrEmpty(customer.DealerEmail))
                return false;

            var emailConfig = await _emailConfigManager.GetEmailConfiguration(issue.TenantId, customer.Id);
            if (emailConfig == null)
            {
                // Only this case is logged; the earlier false returns leave no trace.
                _logger.LogWarning("Attempted to send an email to dealers about {0} reporting a {1} status but email not configured", issue.Type, newStatus);
                return false;
            }

            var email = BuildEmail(customer, issue, settings, newStatus);
            return await SendEmail(emailConfig, customer.DealerEmail, issue, newStatus, email);
        }

        private async Task<bool> SendEmail(EmailConfig.EmailConfig emailConfig, string to, IHealthIssue issue, HealthStatus status, string message)
        {
            try
            {
                // The subject is the HealthIssue_Subject resource formatted with the localized
                // issue type as {0}, the status as {1} and the issue's current message as {2}. The
                // first two are looked up under keys prefixed with "HealthIssueType_" and
                // "HealthStatus_".
                await emailConfig.SendEmail(
                    to,
                    string.Format(Emails.HealthIssue_Subject, Enums.ResourceManager.GetString("HealthIssueType_" + issue.Type.ToString()), Enums.ResourceManager.GetString("HealthStatus_" + status.ToString()), issue.GetLocalizedMessage()),
                    message);

                _logger.LogDebug("Sent health action email for {0} to {1}", issue, to);
                return true;
            }
            catch (Exception exc)
            {
                // Any exception from sending is logged here and turned into false, so a failed
                // email never reaches the caller as an exception.
                _logger.LogError(exc, "Failed to send database warning email to " + to);
                return false;
            }
        }

        /// <summary>
        /// The template is filled in two passes. Interpolation first inserts the subject, greeting
        /// and body resource strings, and the doubled braces leave a literal {5}. string.Format
        /// then fills every {n} placeholder, including any inside the inserted resource text, from
        /// the arguments: 0 is the issue type, 1 the status, 2 the issue message, 3 the dealer
        /// name, 4 the product name and 5 the change time.
        /// </summary>
        private string BuildEmail(Db.Customer customer, IHealthIssue issue, IHealthSettings settings, HealthStatus status)
        {
            // LastChange must already be set because .Value is read. It is converted from UTC to
            // the server's local time zone and shown as a long time without the date.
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
                   customer.DealerName,
                   Vendor.ProductName,
                   System.TimeZoneInfo.ConvertTimeFromUtc(issue.LastChange.Value, System.TimeZoneInfo.Local).ToLongTimeString());
        }
    }
}
