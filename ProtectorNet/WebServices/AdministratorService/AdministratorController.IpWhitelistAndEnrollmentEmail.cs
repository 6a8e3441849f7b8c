/*
 * Checks an administrator's pipe-separated allowed-address list and builds enrollment invitation
 * e-mails. The check accepts an empty list. Otherwise each entry must either end in an asterisk or
 * parse as an IP address, and the first bad entry is reported. One builder makes a single HTML
 * string by filling localized text and then applying positional format arguments. The other fills
 * a vendor HTML template by token replacement, embeds images from the e-mail asset folder as
 * linked resources, and returns a ready MimeKit message addressed to the administrator.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using ProtectorNet;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ProtectorNet.Db;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.WebAPI.Common;
using LinqKit;
using ProtectorNet.ModelBinder;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth.Abstract;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Database;
using ProtectorNet.EmailConfig;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// Completes synchronously through Task.FromResult. It only reads the value, and a non-null
        /// value is required because ToString is called on it directly.
        /// </summary>
        private Task<ValidationResult> ValidateIpWhitelist(MainDatabaseContext db, Administrator admin,
            PropertyInfo property,
            object value)
        {
            var val = value?.ToString();

            // A blank list means no restriction to check, so it passes at once.
            if (string.IsNullOrEmpty(val))
                return Task.FromResult(ValidationResult.Success);

            var ips = val.Split('|');

            foreach (var entry in ips)
            {
                // Any entry ending in '*' is accepted without further checks, so "192.168.*"
                // passes and so does any other text with a trailing asterisk.
                if (entry.EndsWith("*", StringComparison.CurrentCultureIgnoreCase)) continue;

                if (!IPAddress.TryParse(entry, out var ip))
                {
                    return Task.FromResult(new ValidationResult("Invalid IP given in whitelist: " + entry));
                }
            }

            return Task.FromResult(ValidationResult.Success);

        }

        /// <summary>
        /// The expiry must have UTC or Unspecified kind, because ConvertTimeFromUtc throws for a
        /// Local-kind value. The date is shown in the server's local time zone.
        /// </summary>
        private string BuildEnrollmentEmail(Customer customer, Administrator administrator, string url, DateTime expiry)
        {
            // Formatting runs in two stages. Interpolation first inserts the localized strings,
            // then string.Format fills any {0} to {3} they contain: {0} product name, {1}
            // administrator name, {2} URL, {3} expiry as a long date. A literal brace in the
            // inserted text would make string.Format throw.
            return string.Format($@"
                <!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
	                <title>{Lang.Emails.Enrollment_Subject}</title>
                </head>

                <body style='min-width: 75%; padding: 20px; margin: 0 auto;'>
	                <div>
		                <table cellspacing='0' cellpadding='0' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
			                <tr>
				                <td colspan='4' style='background-color: #f9fafd; border-top-left-radius: 6px; border-top-right-radius: 6px; padding: 10px; border: 1px solid #edf2f9 !important'>

					                <h1 style='margin: 0 0 5px 0; padding: 0; color: #344050; font-size: 20px'>{Lang.Emails.Enrollment_Subject}</h1>
				                </td>
			                </tr>
			                <tr style='background-color: #fff'>
				                <td colspan='4' style='font-size: 16px; padding: 10px; border-left: 1px solid #edf2f9; border-right: 1px solid #edf2f9'>
					                <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
						                <b style='color: #333; font-size: 16px;'>{Lang.Emails.Enrollment_Greeting}</b>
					                </p>
					                <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
						                <p>{Lang.Emails.Enrollment_Overview}</p>
						                <p>{Lang.Emails.Enrollment_Link}</p>
						                <p>{Lang.Emails.Enrollment_Expiry}</p>
					                </p>
				                </td>
			                </tr>
			                <tr>
				                <td colspan='4' style='background-color: #f9fafd; border-bottom-left-radius: 6px; border-bottom-right-radius: 6px; padding: 10px; border: 1px solid #edf2f9 !important'>&nbsp;</td>
			                </tr>
		                </table>
	                </div>
                </body>
                </html>
                ",
                Lang.Vendor.ProductName,
                administrator.Name,
                url,
                TimeZoneInfo.ConvertTimeFromUtc(expiry, TimeZoneInfo.Local).ToLongDateString());
        }

        /// <summary>
        /// Builds a multipart message with a plain-text fallback and an HTML body. Every image file
        /// named below must exist under the asset path, or adding it as a linked resource fails.
        /// </summary>
        private MimeKit.MimeMessage BuildNewEnrollmentEmail(Customer cutomer, Administrator administrator, string url,
            DateTime expiry, EmailConfig.EmailConfig emailConfig)
        {
            var signupEmail = new MimeKit.MimeMessage();
            // The plain-text part is only the formatted subject line, not the full invitation.
            var builder = new MimeKit.BodyBuilder
            {
                TextBody = string.Format(Lang.Emails.Enrollment_Subject, Lang.Vendor.ProductName)
            };

            // The template is a vendor resource string. Tokens that do not appear in it are simply
            // left alone by Replace.
            var emailBody = Lang.Vendor.AdministratorInviteEmail;

            // Localized phrases are substituted first so that tokens inside them, such as
            // #username# or #expiry#, are filled by the later replacements. Reversing the order
            // would leave those tokens raw.
            emailBody = emailBody.Replace("#administratorEnrollment#", Lang.Emails.AdministratorEnrollment);
            emailBody = emailBody.Replace("#administratorEnrollmentHeadline#", Lang.Emails.AdministratorEnrollmentHeadline);
            emailBody = emailBody.Replace("#enroll#", Lang.Emails.Enroll);
            emailBody = emailBody.Replace("#expiryNote#", Lang.Emails.expirtyNote);
            emailBody = emailBody.Replace("#connectWithUs#", Lang.Emails.ConnectWithUs);
            emailBody = emailBody.Replace("#allrightsReserved#", Lang.Emails.AllRightsReserved);

            emailBody = emailBody.Replace("#companyName#", Lang.Vendor.CompanyName);
            // string.Replace is ordinal and case-sensitive. A null replacement value removes the
            // token rather than throwing.
            emailBody = emailBody.Replace("#username#", administrator.Name);
            emailBody = emailBody.Replace("#softwareName#", Lang.Vendor.ProductName);
            emailBody = emailBody.Replace("#url#", url);
            emailBody = emailBody.Replace("#website#", Lang.Vendor.Website);
            emailBody = emailBody.Replace("#companyEmail#", Lang.Vendor.CompanyEmail);
            // #companyEmail# is replaced before #email#, and the two never overlap, so both
            // receive the company address.
            emailBody = emailBody.Replace("#email#", Lang.Vendor.CompanyEmail);
            emailBody = emailBody.Replace("#linkedinLink#", Lang.Vendor.linkedinlink);
            emailBody = emailBody.Replace("#instagramLink#", Lang.Vendor.Instagramlink);

            emailBody = emailBody.Replace("#year#", DateTime.Now.Year.ToString());
            emailBody = emailBody.Replace("#companyAddress#", Lang.Vendor.CompanyAddress);
            emailBody = emailBody.Replace("#companyPhone#", Lang.Vendor.CompanyPhoneNumber);

            // SpecifyKind forces UTC so that ConvertTimeFromUtc never throws, whatever kind the
            // caller passed. Unlike the other builder, this makes any expiry safe here.
            emailBody = emailBody.Replace("#expiry#", TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(expiry, DateTimeKind.Utc), TimeZoneInfo.Local).ToLongDateString());

            // All embedded images are read from the images subfolder of the configured e-mail
            // asset path.
            string imagesFolder = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images");

            //Embed email logo image
            string path = Path.Combine(imagesFolder, "mail.png");
            // LinkedResources.Add reads the file from disk and attaches it as a related part of
            // the HTML body.
            var image = builder.LinkedResources.Add(path);
            // A freshly generated message-id gives the part a unique Content-Id per message.
            image.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            // The token is replaced with the bare Content-Id, so the template must reference the
            // image through that id for it to display inline.
            emailBody = emailBody.Replace("{:emailLogo}", image.ContentId);


            //Embed email website logo image
            var webLogoPath = Path.Combine(imagesFolder, "website.png");
            var webLogo = builder.LinkedResources.Add(webLogoPath);
            webLogo.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            emailBody = emailBody.Replace("{:website}", webLogo.ContentId);


            //Embed email linkedin logo image
            var linkedinLogoPath = Path.Combine(imagesFolder, "linkedin.png");
            var linkedinLogo = builder.LinkedResources.Add(linkedinLogoPath);
            linkedinLogo.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            emailBody = emailBody.Replace("{:linkedinLogo}", linkedinLogo.ContentId);

            //Embed email instagram logo image
            var instagramLogoPath = Path.Combine(imagesFolder, "instagram.png");
            var instagramLogo = builder.LinkedResources.Add(instagramLogoPath);
            instagramLogo.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            emailBody = emailBody.Replace("{:instagramLogo}", instagramLogo.ContentId);

            //Embed email logo footer image
            string logoFooterImagePath = Path.Combine(imagesFolder, "logo-footer.png");
            var logoFooterImage = builder.LinkedResources.Add(logoFooterImagePath);
            logoFooterImage.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            emailBody = emailBody.Replace("{:logoFooter}", logoFooterImage.ContentId);

            //Embed email logo image
            string logoImagePath = Path.Combine(imagesFolder, "logo.png");
            var logoImage = builder.LinkedResources.Add(logoImagePath);
            logoImage.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            // "{:logo}" is not a substring of "{:logoFooter}" because of the closing brace, so
            // replacing the footer token first leaves no clash.
            emailBody = emailBody.Replace("{:logo}", logoImage.ContentId);

            //Embed email header image
            string hcHeaderImgPath = Path.Combine(imagesFolder, "sw-header.jpg");
            var HCHeaderImage = builder.LinkedResources.Add(hcHeaderImgPath);
            HCHeaderImage.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            emailBody = emailBody.Replace("{:hcHeader}", HCHeaderImage.ContentId);

            // Add To
            signupEmail.To.Add(new MimeKit.MailboxAddress("", administrator.EmailAddress));

            // Add From
            signupEmail.From.Add(new MimeKit.MailboxAddress("", emailConfig.ReplyAddress));

            // The HTML body is set only after every token, including the Content-Ids, has been
            // substituted.
            builder.HtmlBody = emailBody;

            signupEmail.Subject = string.Format(Lang.Emails.Enrollment_Subject, Lang.Vendor.ProductName);

            // ToMessageBody combines the text part, the HTML part and the linked images into one
            // MIME body.
            signupEmail.Body = builder.ToMessageBody();

            return signupEmail;
        }
    }
}
