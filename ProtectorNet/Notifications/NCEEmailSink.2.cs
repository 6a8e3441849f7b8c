/*
 * Delivers notifications by email through a producer and consumer queue. Execute works out
 * recipient addresses, either from an alert rule's recipient list or from rule results ranked by
 * priority, and posts a wrapper onto an in-memory buffer. Init starts a background loop that takes
 * wrappers one at a time, builds an HTML body and sends one message with every recipient in Bcc,
 * using the tenant's email configuration. Shutdown stops Execute from queuing more items, and send
 * or build errors are logged rather than passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using System.Threading.Tasks.Dataflow;

namespace ProtectorNet.Notifications
{
    public class NCEEmailSink : INotificationSink
    {
        private readonly INotificationDataManager _dataManager;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly ILogger<NCEEmailSink> _log;
        private readonly MessageGenerator _messageGenerator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Unbounded queue between Execute, which produces, and the single consumer loop started by
        /// Init; posting does not wait for sending.
        /// </summary>
        private readonly BufferBlock<NotificationWrapper> _buffer = new BufferBlock<NotificationWrapper>();

        /// <summary>
        /// Set by Shutdown; it makes Execute drop new notifications and lets the consumer loop exit
        /// once the buffer reports no more output.
        /// </summary>
        private bool _blockAdd;

        public NCEEmailSink(
            MessageGenerator messageGenerator,
            INotificationDataManager dataManager,
            IEmailConfigManager emailConfigManager,
            IMultiTenantConfigurationManager multiTenantConfigManager,
            ILogger<NCEEmailSink> log,
            ITenantDatabaseLocator dbLocator,
            IDatabaseOperations databaseOperations,
            WebServerOptions webServerOptions)
        {
            Disabled = false;
            _messageGenerator = messageGenerator;
            _dataManager = dataManager;
            _emailConfigManager = emailConfigManager;
            _multiTenantConfigManager = multiTenantConfigManager;
            _dbLocator = dbLocator;
            _databaseOperations = databaseOperations;
            _log = log;
            _webServerOptions = webServerOptions;
        }

        //Interface Members
        public string SinkType => "Email";

        public bool Disabled { get; private set; }
        public bool IsInitialized { get; private set; }
        public int QueueDepth { get; private set; }
        public int Priority => 9;

        /// <summary>
        /// Starts the consumer loop without awaiting it, so it keeps running in the background
        /// after Init returns; a second call while initialized throws.
        /// </summary>
        public Task Init()
        {
            if (IsInitialized)
                throw new Exception("Email sink already initialized");

            var consumer = ConsumeAsync(_buffer);
            IsInitialized = true;

            return Task.FromResult(true);
        }

        /// <summary>
        /// Marks the sink stopped and blocks further queuing. Only when finishWork is false is the
        /// buffer completed, which lets OutputAvailableAsync return false once the remaining items
        /// are drained and so ends the consumer loop.
        /// </summary>
        public Task Shutdown(bool finishWork)
        {
            IsInitialized = false;
            Disabled = true;
            _blockAdd = true;

            if (!finishWork)
                _buffer.Complete();

#pragma warning disable 4014
            //not async but required to call async interface
            return Task.FromResult(true);
#pragma warning restore 4014
        }

        /// <summary>
        /// Collects recipient addresses and queues at most one wrapper per notification; nothing is
        /// queued after shutdown, for a null notification, or when no address is found.
        /// </summary>
        public async Task Execute(Guid tenantId, IProcessableNotification notification,
            IReadOnlyDictionary<string, RuleResult> ruleResults, IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, string context = null, IAlertRule alertRule = null)
        {
            if (_blockAdd || notification == null)
                return;

            List<string> destinations = new List<string>();
            
            // The alert rule decides recipients only if its RuleId parses as an integer; otherwise
            // the rule results decide, but the alert rule still travels in the wrapper and adds
            // the acknowledgement block.
            if (alertRule != null && int.TryParse(alertRule.RuleId, out var ruleId))
            {
                var db = await _dbLocator.LocateDatabase(tenantId);
                // Each recipient is an administrator id; administrators that are missing or have
                // no address are skipped.
                var recipients = await _databaseOperations.QueryAlertRecipients(db.Database.GetDbConnection(), ruleId);
                foreach (var recipient in recipients)
                {
                    var admin = await _dataManager.GetAdmin(tenantId, recipient);
                    if (admin != null && !string.IsNullOrEmpty(admin.EmailAddress))
                        destinations.Add(admin.EmailAddress);
                }
            }
            else
            {

                // Entries run by ascending RulePriority, and the "_system" entry ends the scan.
                // Example: "5" allow at 1, "_system" allow at 2, "7" deny at 3, with partition
                // administrators 5, 6 and 7: admin 5 is added directly, then the partition list
                // minus 5 and 7 adds admin 6, and admin 7 gets nothing.
                foreach (var ruleResult in ruleResults.OrderBy(e => e.Value.RulePriority))
                {
                    if (ruleResult.Key == "_system")
                    {
                        // A system deny stops the scan, keeping only the addresses already added
                        // from higher-ranked entries.
                        if (ruleResult.Value.IsDenyRule)
                        {
                            break;
                        }
                        else
                        {
                            var adminList = await _dataManager.GetAdminsByPartition(tenantId, notification.PartitionId);
                            // Every key ranked before "_system", and every deny key, must parse as
                            // an integer or int.Parse throws here; those administrators are
                            // excluded from the partition list, since their own entry decides for
                            // them.
                            var exceptionList = ruleResults.OrderBy(e => e.Value.RulePriority)
                                .TakeWhile(e => e.Key != "_system")
                                .Concat(ruleResults.Where(e => e.Key != "_system" && e.Value.IsDenyRule))
                                .Select(e => int.Parse(e.Key));
                            // exceptionList is a lazy query, so it is evaluated again for each
                            // administrator tested.
                            destinations.AddRange(adminList.Where(e => !string.IsNullOrEmpty(e.EmailAddress) && !exceptionList.Contains(e.Id)).Select(e => e.EmailAddress));
                            break;
                        }
                    }
                    else if (!ruleResult.Value.IsDenyRule && int.TryParse(ruleResult.Key, out var adminId))
                    {
                        // Reached only for non-deny entries with integer keys; deny entries and
                        // non-integer keys add nothing.
                        var admin = await _dataManager.GetAdmin(tenantId, adminId);
                        if (admin != null && !string.IsNullOrEmpty(admin.EmailAddress))
                            destinations.Add(admin.EmailAddress);
                    }
                }
            }


            if (destinations.Count > 0)
            {
                // The customer lookup is awaited while the wrapper is built, so it runs on the
                // caller of Execute, not on the consumer.
                _buffer.Post(new NotificationWrapper {
                    Notification = notification,
                    Customer = await _dataManager.GetCustomer(tenantId, notification.CustomerId),
                    Recepients = destinations.ToArray(),
                    TenantId = tenantId,
                    AlertRule = alertRule
                });
            }
        }

        //internal processing logic

        private async Task<bool> ProcessItem(NotificationWrapper msg)
        {
            // Without an email configuration for this tenant and customer the item is dropped;
            // every path returns true, so the result does not show whether a message went out.
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(msg.TenantId, msg.Notification.CustomerId);

            if (emailConfig != null)
            {
                using (var message = new MailMessage())
                {
                message.From = new MailAddress(emailConfig.ReplyAddress);
                // ResourceManager.GetString returns null for an unknown key, in which case the
                // subject ends with the separator alone.
                message.Subject = Vendor.ProductName + ": " + Enums.ResourceManager.GetString("StateId_" + msg.Notification.NotificationType);
                message.IsBodyHtml = true;
                var body = await BuildEmailBody(msg.TenantId, msg);
                // A null body means BuildEmailBody failed and logged it; the message is disposed
                // and nothing is sent.
                if (body == null)
                    return true;
                message.Body = body;

                // Every recipient goes in Bcc, so they do not see each other's addresses, and one
                // message covers the whole list.
                foreach (var address in msg.Recepients)
                    if (!string.IsNullOrEmpty(address))
                        message.Bcc.Add(address);

                using (var client = emailConfig.GetClient())
                {
                    try
                    {
                        // Send holds up the consumer loop until it finishes; a failure is logged
                        // and the item is not tried again.
                        client.Send(message);
                    }
                    catch (Exception e)
                    {
                        _log.LogError(e, "Failure to send email message");
                    }
                }
                }
            }

            return true;
        }

        /// <summary>
        /// Renders the HTML body from the message text, the local time of occurrence and, for
        /// alerts, an acknowledgement block. Any exception is caught, logged and turned into a null
        /// return.
        /// </summary>
        private async Task<string> BuildEmailBody(Guid tenantId, NotificationWrapper msg)
        {
            try
            {
                // A notification that is not a StoredNotification leaves asStored null, which ends
                // in an exception inside this try and a null body.
                var asStored = msg.Notification as StoredNotification;
                var msgOld = await _messageGenerator.ConvertToOld(tenantId, asStored);
                var type = Enums.ResourceManager.GetString("StateId_" + msg.Notification.NotificationType);

                var alertMessage = "";

                if (msg.AlertRule != null)
                {
                    // The link joins the customer's server address, the configured web port and
                    // the notification id under the alerts route; a null Customer throws here and
                    // gives a null body.
                    var link = $"https://{msg.Customer.ServerAddress}:{_webServerOptions.Port}#alerts/" + msg.Notification.Id.ToString();

                    // The rule message and the link are both HTML-encoded before insertion; for
                    // plain notifications this stays empty and the template's slot adds nothing.
                    alertMessage = $@"
                    <tr>
                        <td colspan='4'>
                        <strong>This notification is configured as an alert and requires your acknowledgement.</strong>
                        </td>
                    </tr>
                    <tr>
                        <td colspan='4'>
                            <table width='100%;' cellspacing='0' cellpadding='2' border='0' style='font-size: 14px'>
                                <tr>
                                    <td style='width: 120px; font-weight: bold; color: #091239'>Message:</td>
                                    <td>{WebUtility.HtmlEncode(msg.AlertRule.Message)}</td>
                                </tr>
                            </table>
                            <p>Click <a href='{WebUtility.HtmlEncode(link)}'>here</a> to acknowledge the alert in the {Vendor.ProductName} software</p>
                        </td>
                    </tr>
                    ";
                }


                // Message text comes from MessageNotification when present, otherwise from the
                // converted older form; the time uses a 12-hour clock with an AM/PM designator.
                string template =
                    $@"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{Vendor.ProductName} {type}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td style='width: 35px'>
                                    <img src='http://downloads.vendor.example/ftp/public/LogoSmall.png' /></td>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{Vendor.ProductName}</h1>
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
                                <td colspan='4' style='text-align: right'>{type}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>{WebUtility.HtmlEncode(
                                asStored.MessageNotification != null
                                    ? asStored.MessageNotification.Message
                                    : msgOld.Message)
                                }</b><br />
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='2'>
                                    <table width='100%;' cellspacing='0' cellpadding='2' border='0' style='font-size: 14px'>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Generated On:</td>
                                            <td>{msg.Notification.OccuredOnLocal.ToString("yyyy-MM-dd hh:mm:ss tt")}</td>
                                        </tr>
                                    </table>
                                </td>
                            </tr>
                            {alertMessage}
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because {Vendor.ProductName} has been configured to send email notifications for this event type.  This may be configured within the Protector.Net software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>";

                // A failed build is logged and returns null, so no message is sent.
                return template;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to Generate Email");
            }

            return null;
        }

        /// <summary>
        /// Processes one item at a time, so emails go out in queue order, and an exception from
        /// ProcessItem is logged before the loop moves on. The loop runs while _blockAdd is unset,
        /// and after Shutdown only while the buffer still reports output.
        /// </summary>
        private async Task<ISourceBlock<NotificationWrapper>> ConsumeAsync(ISourceBlock<NotificationWrapper> source)
        {
            while (!_blockAdd || await source.OutputAvailableAsync())
            {
                var msg = await source.ReceiveAsync();
                try
                {
                    await ProcessItem(msg);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Error saving notification");
                }
            }

            return source;
        }
        /// <summary>
        /// Per-notification snapshot queued by Execute and read by ProcessItem; as a struct it is
        /// copied into the buffer by value.
        /// </summary>
        private struct NotificationWrapper
        {
            public Guid TenantId;
            public Customer Customer;
            public IProcessableNotification Notification;
            public string[] Recepients;
            public IAlertRule AlertRule;
        }
    }
}
