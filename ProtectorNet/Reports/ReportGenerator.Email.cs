/*
 * Builds a time-tracking report in the chosen format and emails it as an attachment to the
 * requesting administrator. SendUserTimeTrackingEmail picks the builder for the attachment type
 * and returns false if the builder yields null. Otherwise it asks _reportQueries for a file name
 * with the matching extension and hands the content to one of three send helpers. Each helper
 * loads the tenant's mail settings, addresses the message to the session's email with the report
 * name as subject, and attaches the content as a base64 part. It then adds non-empty Cc addresses
 * and sends over SMTP, catching and logging its own errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.EmailConfig;


namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Returns false when a builder yields null, or when building, naming or sending throws.
        /// Returns true once a send helper returns, which also happens when no mail configuration
        /// exists, because the helpers skip that case without signalling.
        /// </summary>
        public async Task<bool> SendUserTimeTrackingEmail(MainDatabaseContext db, IAdminSession session, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds, string reportName, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
        {
            try
            {
                // Any value other than CSV or PDF falls through to the HTML branch.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await UserTimeTrackingCSV(db, session, request, inReaderIds, outReaderIds);
                    // Null from the builder means there is nothing to send, so the method stops
                    // before a file name is generated or any mail is attempted.
                    if (csv == null) return false;

                    var fileName = await _reportQueries.GenerateFileName(ProtectorNet.Lang.Reporting.File_TimeTracking, "csv", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var pdf = await UserTimeTrackingPDF(db, session, request, inReaderIds, outReaderIds);
                    if (pdf == null) return false;

                    // The extension passed here must match the attachment type. The rest of the
                    // name comes from the request and the session's date format and 24-hour clock
                    // setting.
                    var fileName = await _reportQueries.GenerateFileName(ProtectorNet.Lang.Reporting.File_TimeTracking, "pdf", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    var htmlContent = await UserTimeTrackingHTML(db, session, request, inReaderIds, outReaderIds);
                    if (htmlContent == null) return false;

                    var fileName = await _reportQueries.GenerateFileName(ProtectorNet.Lang.Reporting.File_TimeTracking, "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }
                return true;
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); return false; }
        }

        /// <summary>
        /// Sends the HTML twice: once as the message body and once as a file attachment, so
        /// recipients can read it inline and also save it.
        /// </summary>
        private async Task SendEmailHtml(Guid tenantId, string toEmailAddress, string htmlContent, string fileName, string reportName, List<string> ccAdmins)
        {
            // All three helpers pass 1 as the second argument. A null result ends the method
            // silently, with no log line and no mail.
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(tenantId, 1);
            if (emailConfig == null) return;

            try
            {
                // Both usings stay open until after SendAsync, because MimeContent reads from the
                // stream only when the message is written out.
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {
                    // AutoFlush pushes each write straight into the MemoryStream, so the stream
                    // holds the HTML without an explicit Flush call.
                    writer.AutoFlush = true;
                    await writer.WriteAsync(htmlContent);
                    var mimeMessage = new MimeMessage();
                    // Each address is used as its own display name, here and in the To and Cc
                    // entries.
                    mimeMessage.From.Add(new MailboxAddress(emailConfig.ReplyAddress, emailConfig.ReplyAddress));
                    mimeMessage.To.Add(new MailboxAddress(toEmailAddress, toEmailAddress));
                    mimeMessage.Subject = reportName;
                    var builder = new BodyBuilder { TextBody = "" };
                    builder.HtmlBody = htmlContent;
                    var attachment = new MimePart("application", "html")
                    {
                        Content = new MimeContent(stream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = fileName
                    };
                    builder.Attachments.Add(attachment);
                    mimeMessage.Body = builder.ToMessageBody();
                    // A null list adds no Cc recipients. Null or empty entries are skipped, and
                    // duplicates are added as given.
                    if (ccAdmins != null)
                    {
                        foreach (var address in ccAdmins)
                            if (!string.IsNullOrEmpty(address))
                                mimeMessage.Cc.Add(new MailboxAddress(address, address));
                    }

                    using (var client = new SmtpClient())
                    {
                        // Auto lets MailKit choose SSL or STARTTLS based on the port and what the
                        // server offers.
                        await client.ConnectAsync(emailConfig.HostAddress, emailConfig.HostPort, SecureSocketOptions.Auto);
                        // An empty password means the server is used without authentication, even
                        // if a username is configured.
                        if (!string.IsNullOrEmpty(emailConfig.Password))
                            await client.AuthenticateAsync(emailConfig.Username, emailConfig.Password);
                        await client.SendAsync(mimeMessage);
                        // Passing true sends QUIT before the connection is closed.
                        await client.DisconnectAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message text is logged here; the exception is rethrown so
                // SendUserTimeTrackingEmail reports failure.
                Console.WriteLine(e.Message);
                throw;
            }
        }
        /// <summary>
        /// Follows the same flow as SendEmailHtml, except the body stays empty text and the CSV
        /// bytes travel only as an attachment.
        /// </summary>
        private async Task SendEmailCSV(Guid tenantId, string toEmailAddress, byte[] csv, string fileName, string reportName, List<string> ccAdmins)
        {
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(tenantId, 1);
            if (emailConfig == null) return;

            try
            {
                // Wrapping the array gives a stream positioned at 0, so the whole CSV is read when
                // the attachment is encoded.
                using (var stream = new MemoryStream(csv))
                {
                    var mimeMessage = new MimeMessage();
                    mimeMessage.From.Add(new MailboxAddress(emailConfig.ReplyAddress, emailConfig.ReplyAddress));
                    mimeMessage.To.Add(new MailboxAddress(toEmailAddress, toEmailAddress));
                    mimeMessage.Subject = reportName;
                    var builder = new BodyBuilder { TextBody = "" };
                    var attachment = new MimePart("application", "csv")
                    {
                        Content = new MimeContent(stream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = fileName
                    };
                    builder.Attachments.Add(attachment);

                    mimeMessage.Body = builder.ToMessageBody();
                    if (ccAdmins != null)
                    {
                        foreach (var address in ccAdmins)
                            if (!string.IsNullOrEmpty(address))
                                mimeMessage.Cc.Add(new MailboxAddress(address, address));
                    }

                    using (var client = new SmtpClient())
                    {
                        await client.ConnectAsync(emailConfig.HostAddress, emailConfig.HostPort, SecureSocketOptions.Auto);
                        if (!string.IsNullOrEmpty(emailConfig.Password))
                            await client.AuthenticateAsync(emailConfig.Username, emailConfig.Password);
                        await client.SendAsync(mimeMessage);
                        await client.DisconnectAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Follows the same flow as SendEmailCSV, with the PDF bytes sent as an application/pdf
        /// attachment.
        /// </summary>
        private async Task SendEmailPDF(Guid tenantId, string toEmailAddress, byte[] pdf, string fileName, string reportName, List<string> ccAdmins)
        {
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(tenantId, 1);
            if (emailConfig == null) return;

            try
            {
                using (var stream = new MemoryStream(pdf))
                {
                    var mimeMessage = new MimeMessage();
                    mimeMessage.From.Add(new MailboxAddress(emailConfig.ReplyAddress, emailConfig.ReplyAddress));
                    mimeMessage.To.Add(new MailboxAddress(toEmailAddress, toEmailAddress));
                    mimeMessage.Subject = reportName;
                    var builder = new BodyBuilder { TextBody = "" };
                    var attachment = new MimePart("application", "pdf")
                    {
                        Content = new MimeContent(stream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = fileName
                    };
                    builder.Attachments.Add(attachment);

                    mimeMessage.Body = builder.ToMessageBody();
                    if (ccAdmins != null)
                    {
                        foreach (var address in ccAdmins)
                            if (!string.IsNullOrEmpty(address))
                                mimeMessage.Cc.Add(new MailboxAddress(address, address));
                    }

                    using (var client = new SmtpClient())
                    {
                        await client.ConnectAsync(emailConfig.HostAddress, emailConfig.HostPort, SecureSocketOptions.Auto);
                        if (!string.IsNullOrEmpty(emailConfig.Password))
                            await client.AuthenticateAsync(emailConfig.Username, emailConfig.Password);
                        await client.SendAsync(mimeMessage);
                        await client.DisconnectAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                // As in the other helpers, a failure caught here is rethrown so the caller returns
                // false.
                Console.WriteLine(e.Message);
                throw;
            }
        }
    }

}
