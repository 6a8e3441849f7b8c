/*
 * Creates mobile-registration cards for a user and can email the user an HTML enrolment
 * invitation. EnrollMobileCredentialAsync builds the card and saves it together with an
 * admin-activity record. Only after that save does it optionally send mail, using
 * CreateEnrollMailMessage to build the message. GetMobileCredentials reads back a user's enabled
 * mobile cards. The database context is always supplied by the caller; the helper keeps only
 * injected services and holds no per-call state.
 */
namespace ProtectorNet.Mobile
{
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using ProtectorNet.Auth;
    using ProtectorNet.Auth.Abstract;
    using ProtectorNet.CommonActors;
    using ProtectorNet.Config.Abstract;
    using ProtectorNet.Db;
    using ProtectorNet.MultiTenant.Abstract;
    using ProtectorNet.Database.SQL;
    using ProtectorNet.Lang;
    using global::MimeKit;
    using Utils = MimeKit.Utils;
    using MimeKit.Text;
    using MailKit.Net.Smtp;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ProtectorNet.MultiTenant.Database;

    using ProtectorNet.Database;
    using ACE.Server;
    using AdminActivity;
    using System.IO;
    using Notifications;
    using ProtectorNet.EmailConfig;
    using MailKit.Security;


    /// <summary>
    /// Implements IMobileCredentialHelper over injected tenant, email-configuration, path and
    /// admin-activity services.
    /// </summary>
    public class MobileCredentialHelper : IMobileCredentialHelper
    {
        private readonly IDatabaseOperations _dbOperations;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly AuthOptions _authOptions;
        protected readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        protected readonly ITenantDatabaseLocator _dbLocator;
        protected readonly ILinkingManager _linkingManager;
        private readonly MessageGenerator _messageGenerator;
        protected readonly IAdminActivityFactory _adminActivityFactory;
        protected readonly IPathLocator _pathLocator;

        public MobileCredentialHelper(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, MessageGenerator messageGenerator,
            IAdminActivityFactory adminActivityFactory, IDatabaseOperations databaseOperations, AuthOptions authOptions, IEmailConfigManager emailConfigManager, IPathLocator pathLocator)
        {
            _linkingManager = linkingManager;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbLocator = dbLocator;
            _messageGenerator = messageGenerator;
            _adminActivityFactory = adminActivityFactory;
            _authOptions = authOptions;
            _dbOperations = databaseOperations;
            _emailConfigManager = emailConfigManager;
            _pathLocator = pathLocator;
        }

        /// <param name="pinNumber">Provide a pin number otherwise random pin will set.</param>
        public async Task<Card> EnrollMobileCredentialAsync(MainDatabaseContext db, IAdminSession session, User user,string webAddr, string name, bool hasVisitorAccessLink, int? pinNumber, bool sendEnrollmentEmail)
        {
            // The card number comes from QueryUnusedCard, asked for a value between 1 and
            // 999999999 under the mobile site code across the user's partition ids, and is cast to
            // int. Only a null PIN triggers a random one: GetInt32(1, 999999999) excludes its
            // upper bound, so the result lies in 1..999999998, and a supplied 0 is kept as is. The
            // registration expiry is seven days after creation; a card made at 10:00 UTC on day 1
            // expires at 10:00 UTC on day 8.
            var card = new Card
            {
                Name = name,
                CredentialType = CredentialType.MobileCredential,
                SiteCode = _authOptions.MobileCredentialSiteCode,
                CardNumber = (int)(await _dbOperations.QueryUnusedCard(db.Database.GetDbConnection(), user.Partitions
                    .Select(e => e.PartitionId).ToList(), _authOptions.MobileCredentialSiteCode, 1, 999999999)),
                PinNumber = pinNumber ?? RandomNumberGenerator.GetInt32(1, 999999999),
                User = user,
                AssignedOn = DateTime.UtcNow,
                CustomerId = session.CustomerId,
                MobileCredential = new()
                {
                    RegistrationKey = Guid.NewGuid().ToString("N"),
                    RegistrationExpiry = DateTime.UtcNow.AddDays(7),
                    CreatedOn = DateTime.UtcNow,
                    HasVisitorAccessLink = hasVisitorAccessLink
                }
            };

            // FirstAsync throws when the session's customer is missing, and because this runs
            // before any save, no card is stored in that case.
            Customer customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstAsync();

            // The card, its mobile credential and the activity record are committed by a single
            // SaveChangesAsync.
            user.Cards.Add(card);
            _adminActivityFactory.Create(db, user, ActivityType.Added, card);
            await db.SaveChangesAsync();

            if (sendEnrollmentEmail)
            {
                var emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
                // The card is already saved at this point, so a missing email configuration still
                // leaves the credential enrolled, although the caller receives null.
                if (emailConfig == null)
                    return null;

                var hasVisitorAccess = card.MobileCredential.HasVisitorAccessLink ? 0 : 1;
                // The customer's own web address takes priority; the webAddr argument is used only
                // when it is null or empty.
                var webAddress = customer.WebAddress;
                if (string.IsNullOrEmpty(webAddress))
                    webAddress = webAddr;
                try
                {
                    // Any failure from connecting, authenticating, building or sending the message
                    // is caught below and written to the console. The saved card is therefore
                    // still returned even when no mail went out.
                    using (var client = new SmtpClient())
                    {
                        // SecureSocketOptions.Auto lets MailKit choose SSL or STARTTLS based on
                        // the port and what the server offers.
                        await client.ConnectAsync(emailConfig.HostAddress, emailConfig.HostPort, SecureSocketOptions.Auto);

                        // Authentication is skipped entirely when no password is configured, so
                        // the server must accept unauthenticated relay in that setup.
                        if (!string.IsNullOrEmpty(emailConfig.Password))
                            await client.AuthenticateAsync(emailConfig.Username, emailConfig.Password);

                        await client.SendAsync(
                            CreateEnrollMailMessage(user, card, emailConfig.ReplyAddress, hasVisitorAccess, webAddress)
                        );

                        // Passing true sends QUIT so the server ends the session cleanly before
                        // the client is disposed.
                        await client.DisconnectAsync(true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                await db.SaveChangesAsync();
            }    

            return card;
        }

        /// <summary>
        /// Builds the invitation from the vendor HTML template and returns it unsent; the caller
        /// owns connecting and sending.
        /// </summary>
        public MimeMessage CreateEnrollMailMessage(User user, Card card, string from, int hasVisitorAccessPermission, string uri )
        {
            MimeMessage message = new MimeMessage();

            var builder = new BodyBuilder
            {
                TextBody = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName)
            };

            // The access token id is used only when the registration key is exactly the empty
            // string; a null key is passed through as null.
            var key = card.MobileCredential.RegistrationKey != string.Empty? card.MobileCredential.RegistrationKey : card.MobileCredential.AccessTokenId;

            // Set URL for the CTA button
            var url = $"{Vendor.MobileCredentialLink}?key={key}&visitorAccess={hasVisitorAccessPermission}&serverAddress={uri}";
            
            // Prepare the content
            var templatePath = Vendor.MobileCredentialEmail;            
            // The template text is filled by plain string replacement of #name# tokens with
            // localized email strings and vendor values.
            var htmlMessage = templatePath.Replace("#credentialEnrollment#", Emails.CredentialEnrollment);           
            htmlMessage = htmlMessage.Replace("#credentialEnrollmentHeadline#", Emails.CredentialEnrollmentHeadline);            
            htmlMessage = htmlMessage.Replace("#manualRegistrationMessage#", Emails.ManualRegistrationMessage);            
            htmlMessage = htmlMessage.Replace("#whatnext#", Emails.WhatsNext);            
            htmlMessage = htmlMessage.Replace("#followSteps#", Emails.FollowTheSteps);            
            htmlMessage = htmlMessage.Replace("#installMessage#", Emails.InstallMessage);            
            htmlMessage = htmlMessage.Replace("#buttonMessage#", Emails.ButtonMessage);            
            htmlMessage = htmlMessage.Replace("#enroll#", Emails.Enroll);            
            htmlMessage = htmlMessage.Replace("#connectWithUs#", Emails.ConnectWithUs);            
            htmlMessage = htmlMessage.Replace("#appname#", Vendor.MobileAppName);            
            // The display name and the enrolment URL are HTML-encoded before insertion; the other
            // values are inserted exactly as stored.
            htmlMessage = htmlMessage.Replace("#username#", System.Net.WebUtility.HtmlEncode(user.DisplayName));
            htmlMessage = htmlMessage.Replace("#appstorelink#", Vendor.AppStoreLink);
            htmlMessage = htmlMessage.Replace("#playstorelink#", Vendor.PlayStoreLink);
            htmlMessage = htmlMessage.Replace("#url#", System.Net.WebUtility.HtmlEncode(url));
            // The year is taken from the server's local clock, not UTC.
            htmlMessage = htmlMessage.Replace("#year#", DateTime.Now.Year.ToString());
            htmlMessage = htmlMessage.Replace("#companyname#", " " + Vendor.CompanyName + " ");
            htmlMessage = htmlMessage.Replace("#allRightsReserved#", Emails.AllRightsReserved + " ");
            htmlMessage = htmlMessage.Replace("#companyaddress#", Vendor.CompanyAddress);
            htmlMessage = htmlMessage.Replace("#companyphonenumber#", Vendor.CompanyPhoneNumber);
            htmlMessage = htmlMessage.Replace("#companyemail#", Vendor.CompanyEmail);
            htmlMessage = htmlMessage.Replace("#appname#", Vendor.MobileAppName);
            htmlMessage = htmlMessage.Replace("#companyWebsite#", Vendor.Website);
            htmlMessage = htmlMessage.Replace("#linkedinlink#", Vendor.linkedinlink);
            htmlMessage = htmlMessage.Replace("#instagramlink#", Vendor.Instagramlink);
            htmlMessage = htmlMessage.Replace("#link#", System.Net.WebUtility.HtmlEncode(url));

            // Prepare attachments
            var pathImg = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images");

            // Each image is embedded as a linked resource with a freshly generated Content-ID. The
            // matching {:name} placeholder is replaced with that id, so the template can reference
            // the image through a cid link. LinkedResources.Add reads the file from disk, so a
            // missing image throws, and EnrollMobileCredentialAsync's catch absorbs it.
            var mailImagePath = pathImg + "/mail.png";
            var mailImage = builder.LinkedResources.Add(mailImagePath);
            mailImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:email}", mailImage.ContentId);

            var websiteImagePath = pathImg + "/website.png";
            var websiteImage = builder.LinkedResources.Add(websiteImagePath);
            websiteImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:website}", websiteImage.ContentId);

            var linkedinImagePath = pathImg + "/linkedin.png";
            var linkedinImage = builder.LinkedResources.Add(linkedinImagePath);
            linkedinImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:linkedin}", linkedinImage.ContentId);


            var instagramImagePath = pathImg + "/instagram.png";
            var instagramImage = builder.LinkedResources.Add(instagramImagePath);
            instagramImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:Instagram}", instagramImage.ContentId);

            var appstoreImagePath = pathImg + "/App-Store.png";
            var appstoreImage = builder.LinkedResources.Add(appstoreImagePath);
            appstoreImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:appStoreImage}", appstoreImage.ContentId);

            var playstoreImagePath = pathImg + "/Google-play.png";
            var playstoreImage = builder.LinkedResources.Add(playstoreImagePath);
            playstoreImage.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:playStoreImage}", playstoreImage.ContentId);

            var hcHeaderAttachmentPath = pathImg + "/header-mobileApp.jpg";
            var hcHeaderAttachment = builder.LinkedResources.Add(hcHeaderAttachmentPath);
            hcHeaderAttachment.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:hcHeader}", hcHeaderAttachment.ContentId);
            
            var logoFooterAttachmentPath = pathImg + "/logo-footer.png";
            var logoFooterAttachment = builder.LinkedResources.Add(logoFooterAttachmentPath);
            logoFooterAttachment.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:logo-footer}", logoFooterAttachment.ContentId);

            var logoAttachmentPath = pathImg + "/logo.png";
            var logoAttachment = builder.LinkedResources.Add(logoAttachmentPath);
            logoAttachment.ContentId = Utils.MimeUtils.GenerateMessageId();
            htmlMessage = htmlMessage.Replace("{:logo}", logoAttachment.ContentId);                                                            
            
            // create email message 
            message.To.Add(new MailboxAddress("", user.Email));
            // The subject uses the same formatted string as the plain-text body, so both show the
            // product name.
            message.Subject = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName);            
            message.From.Add(new MailboxAddress("", from));                                    
            builder.HtmlBody = htmlMessage;
            // ToMessageBody combines the text body, the HTML body and the linked images into the
            // MIME structure.
            message.Body = builder.ToMessageBody();                                

            return message;
        }

        /// <summary>
        /// Returns the user's cards of either mobile registration type that pass FilterSoftDeleted
        /// and are not disabled. Each card's MobileCredential is eagerly loaded, and an empty list
        /// is returned when none match.
        /// </summary>
        public async Task<IEnumerable<Card>> GetMobileCredentials(MainDatabaseContext db, int userId)
        {
            return await db.Cards.FilterSoftDeleted().Where(a => a.UserId == userId
                                                      && (a.CredentialType == CredentialType.MobileCredential || a.CredentialType == CredentialType.WLMobileCredential)
                                                      && a.Disabled == false).Include(u=>u.MobileCredential).ToListAsync();
        }
    }
    /// <summary>
    /// When enrolment is called through this interface, sendEnrollmentEmail defaults to true, so
    /// the invitation email is attempted unless a caller passes false.
    /// </summary>
    public interface IMobileCredentialHelper
    {
        Task<IEnumerable<Card>> GetMobileCredentials(MainDatabaseContext db, int userId);

        /// <param name="pinNumber">Provide a pin number otherwise random pin will set.</param>
        Task<Card> EnrollMobileCredentialAsync(MainDatabaseContext db, IAdminSession session, User user, string webAddress, string name, bool hasVisitorAccessLink, int? pinNumber, bool sendEnrollmentEmail = true);
        MimeMessage CreateEnrollMailMessage(User user, Card card,  string from, int hasVisitorAccessPermission,string uri);                
    }
}
