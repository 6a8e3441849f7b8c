/*
 * Queues e-mail notifications and sends them one at a time from a background loop. Execute works
 * out recipient addresses for a processed notification. It uses the alert rule's recipient list
 * from the tenant database when there is one, and this sink's rule results otherwise. It then
 * posts the addresses and the customer record into a BufferBlock. The loop started by Init takes
 * each item, builds the HTML body, embeds camera snapshots as inline images and sends a Bcc-only
 * message through the tenant's e-mail configuration. Shutdown sets a shared flag that stops new
 * items being queued and limits the loop to whatever output the buffer still offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MimeKit;
using MimeKit.Utils;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Common;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Registered as a singleton, so one buffer and one consumer loop serve every tenant.
    /// </summary>
    public class NCEEmailSink: INotificationSink
    {
        private readonly INotificationDataManager _dataManager;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly ILogger<NCEEmailSink> _log;
        private readonly MessageGenerator _messageGenerator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly WebServerOptions _webServerOptions;
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// Set only by Shutdown. While true, Execute drops incoming notifications, and ConsumeAsync
        /// keeps looping only while OutputAvailableAsync reports an item.
        /// </summary>
        private bool _blockAdd;

        private string _folderPath
        {
            get { return Path.Combine(_pathLocator.WebServerPath, "Snapshots"); }
        }

        /// <summary>
        /// Unbounded queue between Execute, the producer, and ConsumeAsync, the only consumer. Post
        /// accepts every item until the block is completed.
        /// </summary>
        private readonly BufferBlock<NotificationWrapper> _buffer = new BufferBlock<NotificationWrapper>();
        
        public NCEEmailSink(IPathLocator pathLocator, MessageGenerator messageGenerator, INotificationDataManager dataManager
            , IEmailConfigManager emailConfigManager, IMultiTenantConfigurationManager multiTenantConfigManager
            , ILogger<NCEEmailSink> log, ITenantDatabaseLocator dbLocator, IDatabaseOperations databaseOperations, WebServerOptions webServerOptions)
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
            _pathLocator = pathLocator;
        }
        #region Sink Properties
        /// <summary>
        /// Also the key into RuleResults.Results in Execute, so it must match the key under which
        /// this sink's rule results are stored.
        /// </summary>
        public string SinkType
        {
            get { return "email"; }
        }

        public bool Disabled { get; private set; }
        
        public bool IsInitialized { get; private set; }

        public int QueueDepth { get; private set; }

        public int Priority
        {
            get { return 9; }
        }
        #endregion
        #region Sink Methods
        /// <summary>
        /// Starts the consumer loop without awaiting it, so the loop runs in the background. A
        /// second call throws, so only one loop ever reads the buffer.
        /// </summary>
        public Task Init()
        {
            if(IsInitialized)
                throw new Exception("Email sink already initialized");
            
            var consumeAsync = ConsumeAsync(_buffer);
            IsInitialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// With finishWork false the buffer is completed, so OutputAvailableAsync returns false
        /// once it is empty and the loop exits. With finishWork true the buffer stays open and
        /// queued items keep being sent.
        /// </summary>
        public Task Shutdown(bool finishWork)
        {
            IsInitialized = false;
            Disabled = true;
            _blockAdd = true;
            if (!finishWork)
                _buffer.Complete();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Queue item holding the notification plus what Execute already looked up, so the consumer
        /// does no rule evaluation or recipient lookup.
        /// </summary>
        private struct NotificationWrapper
        {
            public ProcessedNotification Wrapper;
            public Customer Customer;
            public string[] Recepients;
        }

        /// <summary>
        /// Resolves addresses and queues the notification only when at least one address was found.
        /// Notifications whose alert rule has an integer RuleId take recipients from that rule; all
        /// others use the rule results for this sink.
        /// </summary>
        public async Task Execute(ProcessedNotification wrapper)
        {
            if(_blockAdd || wrapper == null)
                return;

            var destinations = new List<string>();
            if (wrapper.AlertRule != null && int.TryParse(wrapper.AlertRule.RuleId, out var ruleId))
            {
                using (var db = await _dbLocator.LocateDatabase(wrapper.TenantId))
                {
                    // Each recipient id goes through the cached admin lookup. Admins that are
                    // missing or have no e-mail address are skipped.
                    var recipients = await _databaseOperations.QueryAlertRecipients(db.Database.GetDbConnection(), ruleId);
                    foreach (var recipient in recipients)
                    {
                        var admin = await _dataManager.GetAdmin(wrapper.TenantId, recipient);
                        if (admin != null && !string.IsNullOrEmpty(admin.EmailAddress))
                            destinations.Add(admin.EmailAddress);
                    }
                }
            }
            else
            {
                // Rules are visited in ascending RulePriority. A non-deny key that parses as an
                // integer adds that one admin. Reaching "_system" ends the walk: a deny there
                // stops with what was already collected, and an allow adds the partition's admins.
                foreach (var ruleResult in wrapper.RuleResults.Results[SinkType].OrderBy(e => e.Value.RulePriority))
                {
                    if (ruleResult.Key == "_system")
                    {
                        if (ruleResult.Value.IsDenyRule)
                            break;

                        var adminList = await _dataManager.GetAdminsByPartition(wrapper.TenantId, wrapper.Notification.PartitionId);
                        
                        // Every key ranked before "_system", and every deny key, is parsed with
                        // int.Parse, so a non-numeric key throws here. The query is deferred and is
                        // re-evaluated on each Contains call below.
                        var exceptionList=  wrapper.RuleResults.Results[SinkType]
                            .OrderBy(e => e.Value.RulePriority)
                            .TakeWhile(e => e.Key != "_system")
                            .Concat(wrapper.RuleResults.Results[SinkType].Where(e => e.Key != "_system" && e.Value.IsDenyRule))
                            .Select(e => int.Parse(e.Key));

                        // Example: rule "12" deny at priority 1, rule "7" allow at priority 2, and
                        // "_system" allow at priority 5. Admin 7 is added by its own rule. Then
                        // every partition admin except 12 and 7 is added, so admin 7 is not
                        // duplicated and admin 12 stays out.
                        destinations.AddRange(adminList.Where(e => !string.IsNullOrEmpty(e.EmailAddress) && !exceptionList.Contains(e.Id)).Select(e => e.EmailAddress));

                        break;
                    }
                    else if (!ruleResult.Value.IsDenyRule && int.TryParse(ruleResult.Key, out var adminId))
                    {
                        var admin = await _dataManager.GetAdmin(wrapper.TenantId, adminId);
                        if (admin != null && !string.IsNullOrEmpty(admin.EmailAddress))
                            destinations.Add(admin.EmailAddress);
                    }
                }
            }

            // The customer is looked up only when something will be sent. The item goes on the
            // queue without waiting for the send.
            if (destinations.Count > 0)
            {
                _buffer.Post(new NotificationWrapper()
                {
                    Wrapper = wrapper,
                    Customer = await _dataManager.GetCustomer(wrapper.TenantId, wrapper.Notification.CustomerId),
                    Recepients = destinations.ToArray()
                });
            }
        }

        /// <summary>
        /// Sends one queued notification. When the tenant has no e-mail configuration, the item is
        /// dropped and true is still returned. Exceptions propagate to ConsumeAsync, which logs
        /// them.
        /// </summary>
        private async Task<bool> ProcessItem(NotificationWrapper msg)
        {
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(msg.Wrapper.TenantId, msg.Wrapper.Notification.CustomerId);
            if (emailConfig != null)
            {
                var asStored = msg.Wrapper.Notification as StoredNotification;
                var mimeMessage = new MimeMessage();
                mimeMessage.From.Add(new MailboxAddress(emailConfig.ReplyAddress, emailConfig.ReplyAddress));
                mimeMessage.Subject = $"{Vendor.ProductName}: {Enums.ResourceManager.GetString("StateId_" + msg.Wrapper.Notification.NotificationType)}";

                var emailBody = await BuildEmailBody(msg.Wrapper.TenantId, msg);
                if (emailBody == null)
                    return false;

                var builder = new BodyBuilder()
                {
                    TextBody = ""
                };

                // The snapshot task is awaited here, so this send, and every item queued behind
                // it, waits for snapshot capture to finish.
                if (msg.Wrapper.OnSnapshot != null)
                {
                    var snapshots = await msg.Wrapper.OnSnapshot.Task;

                    var snapshotHTML = $"";

                    foreach (var snapshot in snapshots)
                    {
                        if (snapshot.Snapshot != null)
                        {
                            // Each non-null snapshot becomes an inline attachment named after the
                            // sanitized camera name and gets a fresh Content-ID, which the img tag
                            // references. Cameras without an image are left out.
                            var resource = builder.LinkedResources.Add($"{Sanitize(snapshot.CameraName)}.png", snapshot.Snapshot);
                            resource.ContentId = MimeUtils.GenerateMessageId();
                            snapshotHTML = snapshotHTML + $"<img src='cid:{resource.ContentId}' style='width: 100%' />";
                        }
                    }

                    // Replaces the :snapshot placeholder in the template with the image tags. When
                    // there is no snapshot source it is replaced with nothing.
                    emailBody = emailBody.Replace(":snapshot", snapshotHTML);
                }
                else
                    emailBody = emailBody.Replace(":snapshot", "");

                builder.HtmlBody = emailBody;
                
                var message = new MimeMessage();
                message.From.Add(new MailboxAddress("", emailConfig.ReplyAddress));
                // The subject is the product name plus the localized text found under "StateId_"
                // followed by the notification type.
                message.Subject = $"{Vendor.ProductName}: {Enums.ResourceManager.GetString("StateId_" + msg.Wrapper.Notification.NotificationType)}";
                // ToMessageBody combines the empty text part, the HTML part and the linked images
                // into one multipart body.
                message.Body = builder.ToMessageBody();

                // Recipients are added only as Bcc, so no recipient sees the others. Empty entries
                // are skipped.
                foreach (var address in msg.Recepients)
                {
                    if (!string.IsNullOrEmpty(address))
                        message.Bcc.Add(new MailboxAddress(address, address));
                }
                await emailConfig.SendEmail(message);
            }
            return true;
        }

        /// <summary>
        /// Removes spaces and the listed punctuation from a camera name; the result names the
        /// inline attachment. For example, "Lobby Cam #1" becomes "LobbyCam1". A null name throws.
        /// </summary>
        private static string Sanitize(string s)
        {
            var items = new List<string> {" ", "`", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "{", "}", ":", ";", @"""", "\"", ",", ".", "?", "/", "'"};
            items.ForEach(e =>
            {
                s = s.Replace(e, string.Empty);
            });

            return s;
        }

        /// <summary>
        /// Fills an HTML template with the event type, the message, the local time, an optional
        /// alert block and a :snapshot placeholder that ProcessItem replaces. Any exception is
        /// logged and null is returned.
        /// </summary>
        private async Task<string> BuildEmailBody(Guid tenantId, NotificationWrapper msg)
        {
            try
            {
                var asStored = msg.Wrapper.Notification as StoredNotification;
                // Supplies the fallback message text when the stored notification carries no
                // MessageNotification.
                var msgOld = await _messageGenerator.ConvertToOld(tenantId, asStored, null);

                var type = Enums.ResourceManager.GetString("StateId_" + msg.Wrapper.Notification.NotificationType);

                var alertMessage = "";
                if (msg.Wrapper.AlertRule != null)
                {
                    // Built only for alert notifications: the customer's server address and the
                    // configured web server port, with the notification's unique id in the alerts
                    // route.
                    var link = $@"https://{msg.Customer.ServerAddress}:{_webServerOptions.Port}#alerts/{msg.Wrapper.Notification.UniqueId}";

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
                                    <td>{WebUtility.HtmlEncode(msg.Wrapper.AlertRule.Message)}</td>
                                </tr>
                            </table>
                            <p>Click <a href='{WebUtility.HtmlEncode(link)}'>here</a> to acknowledge the alert in the {Vendor.ProductName} software</p>
                        </td>
                    </tr>
                    ";
                }

                // Message text, alert message and link are HTML-encoded; the product name and type
                // text are inserted as they are. The time uses a 12-hour clock with AM/PM, so
                // 14:05:00 shows as 02:05:00 PM.
                var content = $@"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{Vendor.ProductName} {type}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td style='width: 35px'></td>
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
                                        <b style='color: #333; font-size: 16px;'>{WebUtility.HtmlEncode(asStored.MessageNotification != null ? asStored.MessageNotification.Message : msgOld.Message)}</b><br />
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='2'>
                                    <table width='100%;' cellspacing='0' cellpadding='2' border='0' style='font-size: 14px'>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Generated On:</td>
                                            <td>{msg.Wrapper.Notification.OccuredOnLocal.ToString("yyyy-MM-dd hh:mm:ss tt")}</td>
                                        </tr>
                                    </table>
                                </td>
                            </tr>
                            {alertMessage}
                            <tr>
                                <td colspan='3'>
                                    :snapshot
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
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because {Vendor.ProductName} has been configured to send email notifications for this event type.  This may be configured within the {Vendor.ProductName} software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>";
                return content;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to Generate Email");
                return null;
            }
        }

        /// <summary>
        /// Each item is awaited to completion before the next is received, so messages go out one
        /// at a time in queue order. Before shutdown the loop waits in ReceiveAsync. After shutdown
        /// it continues only while OutputAvailableAsync reports an item. A failed item is logged
        /// with its inner exception's message when there is one, and the loop goes on.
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
                catch (Exception ex)
                {
                    _log.LogError("Failed to send email: {0}", ex.InnerException?.Message ?? ex.Message);
                }
            }
            return source;
        }
        #endregion
    }
}
