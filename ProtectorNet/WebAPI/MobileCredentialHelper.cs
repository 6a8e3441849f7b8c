/*
 * Enrolls, updates and emails mobile credentials, builds BLE credential payloads for a device, and
 * edits visitor access links. EnrollMobileCredential saves a new Card with its MobileCredential
 * and an activity record. It then sends the HTML message from CreateEnrollMailMessage through the
 * email configuration for the session's tenant and customer. GenerateWLMobileCredential encodes
 * the card's site code and number into a bit stream, derives a payload and key for a device id,
 * and stores the payload on the card's MobileCredential. UpdateMobileCredential and
 * UpdateVisitorAccess apply named properties from a generic update request to tracked entities and
 * save through the caller's context.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using MimeKit;
using ProtectorNet.ACE.Server;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.EmailConfig;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Controllers;
using ProtectorNet.Notifications;
using ProtectorNet.WebServices;
using ProtectorNet.WebAPI.UserControllers.BLEService;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using ProtectorNet.WebAPI.Controllers.MobileCredentialService;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.Extensions.Logging;
using ProtectorNet.AdminActivity;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Security.Cryptography;
using ProtectorNet.Email;

namespace ProtectorNet.WebAPI
{
   public class MobileCredentialHelper : IMobileCredentialHelper
    {
      /// <summary>
      /// Used only to log failures while attaching images to the enrollment email.
      /// </summary>
      private readonly ILogger<MobileCredentialHelper> _logger;
      private readonly IDatabaseOperations _dbOperations;
      private readonly IEmailConfigManager _emailConfigManager;
      private readonly AuthOptions _authOptions;

      protected readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
      protected readonly ITenantDatabaseLocator _dbLocator;
      protected readonly ILinkingManager _linkingManager;
      private readonly  MessageGenerator _messageGenerator;
      private readonly IPanelDataManager _panelDataManager;
      protected readonly IAdminActivityFactory _adminActivityFactory;
      /// <summary>
      /// Supplies the asset folder whose images subfolder holds the pictures linked into the
      /// enrollment email.
      /// </summary>
      protected readonly IPathLocator _pathLocator;

      public MobileCredentialHelper(
              ILogger<MobileCredentialHelper> logger,
              IMultiTenantConfigurationManager multiTenantConfigurationManager,
              ITenantDatabaseLocator dbLocator,
              ILinkingManager linkingManager,
              IPanelDataManager panelDataManager,
              MessageGenerator messageGenerator,
              IAdminActivityFactory adminActivityFactory,
              IDatabaseOperations databaseOperations,
              AuthOptions authOptions,
              IEmailConfigManager emailConfigManager,
              IPathLocator pathLocator
           )
      {
         _logger = logger;
         _linkingManager = linkingManager;
         _multiTenantConfigurationManager = multiTenantConfigurationManager;
         _dbLocator = dbLocator;
         _panelDataManager = panelDataManager;
         _messageGenerator = messageGenerator;
         _adminActivityFactory = adminActivityFactory;
         _authOptions = authOptions;
         _dbOperations = databaseOperations;
         _emailConfigManager = emailConfigManager;
         _pathLocator = pathLocator;
      }

      /// <summary>
      /// Returns null when no email configuration exists for the tenant and customer. By then the
      /// card and its activity record have already been saved.
      /// </summary>
      public async Task<Card> EnrollMobileCredential(
         MainDatabaseContext db,
         HCCustomSession session,
         HttpRequest Request,
         User user,
         string name,
         bool hasVisitorAccessLink,
         int? pinNumber,
         float? visitorPassMaxDuration)
      {
         /// Add the new user card 
         Card card = new Card
         {
            Name = name,
            CredentialType = CredentialType.MobileCredential,
            SiteCode = _authOptions.MobileCredentialSiteCode
         };

         // The search for a free number receives the user's partition ids together with the mobile
         // site code and the bounds 1 and 999999999. Those bounds fit in int, so the cast below
         // keeps the value.
         uint credNum = await _dbOperations.QueryUnusedCard(db.Database.GetDbConnection(),
                                                            user.Partitions.Select(e => e.PartitionId).ToList(),
                                                            _authOptions.MobileCredentialSiteCode,
                                                            1,
                                                            999999999);
         card.CardNumber = (int)credNum;
         // Without a supplied PIN a random one is drawn. GetInt32 excludes its upper bound, so the
         // PIN lies between 1 and 999999998.
         card.PinNumber = pinNumber ?? RandomNumberGenerator.GetInt32(1, 999999999);
         card.User = user;
         card.AssignedOn = DateTime.UtcNow;
         card.CustomerId = session.CustomerId;
         // The key is 32 hex digits with no hyphens and expires seven days after creation in UTC.
         // VisitorPassMaxDuration is stored as given, and null is allowed.
         card.MobileCredential = new MobileCredential
         {
            RegistrationKey = Guid.NewGuid().ToString("N"),
            RegistrationExpiry = DateTime.UtcNow.AddDays(7),
            CreatedOn = DateTime.UtcNow,
            HasVisitorAccessLink = hasVisitorAccessLink,
            VisitorPassMaxDuration = visitorPassMaxDuration
         };

         var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstAsync();

         user.Cards.Add(card);
         _adminActivityFactory.Create(db, user, ActivityType.AddedChildToTarget, card);
         // The card is persisted before the email configuration is looked up, so a missing
         // configuration still leaves the card stored.
         await db.SaveChangesAsync();


         EmailConfig.EmailConfig emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);

         // Without email config we cant send mobile credential keys
         if (emailConfig == null) return null;

         int hasVisitorAccess = card.MobileCredential.HasVisitorAccessLink ? 0 : 1;

         await db.SaveChangesAsync();
         RequestHeaders header = Request.GetTypedHeaders();
         string webAddress = customer.WebAddress;
         // The customer's WebAddress is preferred for serverAddress. Otherwise the Referer header
         // is used, and with no Referer the value is null.
         if (string.IsNullOrEmpty(webAddress)) webAddress = header.Referer?.ToString();
         // SendEmail is awaited, so an exception from sending propagates and the final save below
         // does not run.
         await emailConfig.SendEmail(CreateEnrollMailMessage(user, card, emailConfig.ReplyAddress, hasVisitorAccess, webAddress));
         await db.SaveChangesAsync();
         return card;

      }

      /// <summary>
      /// Builds a BLE credential for one device. deviceId must be hex text with an even number of
      /// digits, because Convert.FromHexString throws FormatException otherwise. cardType selects
      /// the format given to the bit-stream encoder.
      /// </summary>
      public async Task<WaveCredentialResponse> GenerateWLMobileCredential(MainDatabaseContext db, User user, Card card, string deviceId, string cardType = "w-56")
      {
         byte[] byteDeviceId = Convert.FromHexString(deviceId);

         BitStream bitStream = BLEHelpers.GenerateCredentialToBitStream(card.SiteCode, card.CardNumber, cardType);

         // When the encoder returns empty data, a response carrying only a message is returned,
         // and neither the card nor the database is touched.
         if (bitStream != null && bitStream.Data.Length == 0)
            return new WaveCredentialResponse
            {
               CardNumber = card.CardNumber.ToString(),
               CredentialPayloadHEX = "",
               SiteCode = card.SiteCode.ToString(),
               DeviceIdHEX = "",
               DiversifiedKeyHEX = "",
               Message = "Card format is not supported. Please provide either 36 bit card",
               UserId = user.Id,
               Email = user.Email
            };


         byte[] masterProdKey = {  0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                   0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                   0x00, 0x00, 0x00, 0x00 };
         byte[] credentialProdKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                      0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                      0x00, 0x00, 0x00, 0x00 };

         // The payload is derived from the card's bit stream, the device id bytes and the two keys
         // above.
         AccessPayload genAccessPayload = BLEHelpers.GenerateAccessCredentialPayload(bitStream,
                                                                                        byteDeviceId,
                                                                                        masterProdKey,
                                                                                        credentialProdKey);
         // The card's BLE fields and CreatedOn change only when a payload is produced. The save
         // below runs in either case.
         if (genAccessPayload.CredentialPayload != null)
         {
            card.MobileCredential.WaveBLEDeviceId = deviceId;
            card.MobileCredential.WaveBLECredentialPayLoad = Convert.ToHexString(genAccessPayload.CredentialPayload);
            card.MobileCredential.CreatedOn = DateTime.UtcNow;
         }

         await db.SaveChangesAsync();

         // A missing payload is returned as an empty hex string. DiversifiedKey is always
         // converted, and Convert.ToHexString throws on null.
         string credsPayload = genAccessPayload.CredentialPayload != null ? Convert.ToHexString(genAccessPayload.CredentialPayload) : "";
         string keyHEX = Convert.ToHexString(genAccessPayload.DiversifiedKey);
         var waveCredResp = new WaveCredentialResponse()
         {
            CardNumber = card.CardNumber.ToString(),
            SiteCode = card.SiteCode.ToString(),
            CredentialPayloadHEX = credsPayload,
            DiversifiedKeyHEX = Convert.ToHexString(genAccessPayload.DiversifiedKey),
            DeviceIdHEX = deviceId,
            UserId = user.Id
         };
         return waveCredResp;
      }

      public async Task<EditMobileCredentialResponse> UpdateMobileCredential(
         MainDatabaseContext db,
         HCCustomSession session,
         HttpRequest Request,
         User user,
         Card card,
         MobileCredential mobileCred,
         [FromBody] GenericUpdateRequest request)
      {

         // Names are matched case-insensitively, and only the first entry with a non-null value is
         // used. bool.Parse accepts "true" or "false" in any letter case.
         if (request.Properties.Where(e => e.Name.ToLower() == "visitorpass" && e.Value != null).Any())
            mobileCred.HasVisitorAccessLink = bool.Parse(request.Properties.Where(e => e.Name.ToLower() == "visitorpass" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString());

         if (request.Properties.Where(e => e.Name.ToLower() == "name" && e.Value != null).Any())
            card.Name = request.Properties.Where(e => e.Name.ToLower() == "name" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString();

        
         // A visitorpassmaxduration entry whose value is null or empty clears the limit to null.
         // Any other value is read with float.Parse, which uses the current culture's decimal
         // separator.
         if (request.Properties.Where(e => e.Name.ToLower() == "visitorpassmaxduration").Any())
         {
                  var visitorPassMaxDuration = request.Properties.Where(e => e.Name.ToLower() == "visitorpassmaxduration" && e.Value != null).Select(e => e.Value).FirstOrDefault();
                  mobileCred.VisitorPassMaxDuration = visitorPassMaxDuration == null || visitorPassMaxDuration == "" ? null : float.Parse(visitorPassMaxDuration.ToString());
         }

         card.CredentialType = CredentialType.MobileCredential;
         card.MobileCredential = mobileCred;
         // Without a visitor access link the duration is forced to 0, not null, whatever the
         // request sent. For example, visitorpass=false with visitorpassmaxduration=4 stores 0.
         card.MobileCredential.VisitorPassMaxDuration = card.MobileCredential.HasVisitorAccessLink ? card.MobileCredential.VisitorPassMaxDuration : 0;

         // Each of the user's partitions has its own panel cache key. For example, partition 5,
         // site code 100 and unsigned number 42 give "Comm::Card::5::100::42". These entries and
         // the "Card::id" message entry are cleared before saving.
         foreach (var partition in user.Partitions)
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Card::{partition.PartitionId}::{card.SiteCode}::{card.UnsignedCardNumber}");

         _messageGenerator.ClearCacheEntry(session.TenantId, $"Card::{card.Id}");

         await db.SaveChangesAsync();

         // Values are read back from the card after saving. A null UserId is reported as 0.
         var editMobileCredsResponse = new EditMobileCredentialResponse
         {
            Id = card.Id,
            UserId = card.UserId.GetValueOrDefault(),
            Name = card.Name,
            PinNumber = card.PinNumber,
            SiteCode = card.SiteCode,
            Type = CredentialType.MobileCredential,
            VisitorPass = card.MobileCredential.HasVisitorAccessLink,
            VisitorPassMaxDuration = card.MobileCredential.VisitorPassMaxDuration,
            CardNumber = card.UnsignedCardNumber,
            Disabled = card.Disabled
         };

         return editMobileCredsResponse;

      }

      public async Task<VisitorAccessLinkInfo> UpdateVisitorAccess(
         MainDatabaseContext db,
         HCCustomSession session,
         HttpRequest Request,
         User user,
         VisitorAccessLink visitorAccessLink,
         [FromBody] GenericUpdateRequest request)
      {

         // Each property is optional, and an absent one leaves its field unchanged. "disabled" is
         // read with bool.Parse.
         if (request.Properties.Where(e => e.Name.ToLower() == "disabled" && e.Value != null).Any())
            visitorAccessLink.Disabled =
               bool.Parse(request.Properties.
               Where(e => e.Name.ToLower() == "disabled" && e.Value != null).
               Select(e => e.Value).
               FirstOrDefault().
               ToString());

         // A numofuses entry whose value is null or empty resets NumOfUses to 0. Other text goes
         // through int.Parse, which throws FormatException if it is not a whole number.
         if (request.Properties.Where(e => e.Name.ToLower() == "numofuses").Any())
         {
            var numOfUses =
               request.Properties.
               Where(e => e.Name.ToLower() == "numofuses" && e.Value != null).
               Select(e => e.Value).
               FirstOrDefault()?.
               ToString();

            visitorAccessLink.NumOfUses = numOfUses != null && numOfUses != ""
               ? int.Parse(numOfUses)
               : 0;
         }

         if (request.Properties.Where(e => e.Name.ToLower() == "startedon" && e.Value != null).Any())
         {
            // The date is parsed with the current culture. AdjustToUniversal converts text that
            // carries a zone marker or offset into UTC.
            var startedDate = DateTime.Parse(request.Properties.Where(e => e.Name.ToLower() == "startedon" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString(), null, DateTimeStyles.AdjustToUniversal);

            visitorAccessLink.StartedOn = startedDate;
         }

         if (request.Properties.Where(e => e.Name.ToLower() == "expireson" && e.Value != null).Any())
         {
            // ExpiresOn follows the same parsing rules as StartedOn.
            var expiresOn = DateTime.Parse(request.Properties.Where(e => e.Name.ToLower() == "expireson" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString(), null, DateTimeStyles.AdjustToUniversal);

            visitorAccessLink.ExpiresOn = expiresOn;
         }


         // A single save stores all changed fields. The response then copies the stored values,
         // including CreatedOn, which this method never changes.
         await db.SaveChangesAsync();

         VisitorAccessLinkInfo visitorAccessLinkInfo = new VisitorAccessLinkInfo
         {
            Id = visitorAccessLink.Id,
            ExpiresOn = visitorAccessLink.ExpiresOn,
            NumOfUses = visitorAccessLink.NumOfUses,
            StartedOn = visitorAccessLink.StartedOn,
            Disabled = visitorAccessLink.Disabled,
            CreatedOn = visitorAccessLink.CreatedOn
         };

         return visitorAccessLinkInfo;
      }

      /// <summary>
      /// Fills the HTML template by replacing #name# placeholders with localized texts, vendor
      /// values and the enrollment link. It then links the images as inline resources, whose
      /// content ids replace {:name} placeholders in the page.
      /// </summary>
      public MimeMessage CreateEnrollMailMessage(User user, Card card, string from, int hasVisitorAccessPermission, string uri)
      {
         var message = new MimeMessage();
         // The plain-text body holds only the formatted subject line, not the enrollment link.
         var builder = new BodyBuilder
         {
            TextBody = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName),
         };
         // The registration key is used unless it equals the empty string, in which case
         // AccessTokenId is taken.
         var registration_Key = card.MobileCredential.RegistrationKey != String.Empty ? card.MobileCredential.RegistrationKey : card.MobileCredential.AccessTokenId;
         // The key's query parameter name comes from Vendor.MobileCredentialKeyLabel, followed by
         // the visitorAccess flag and the server address.
         string pathOnUserDevice = $"{Vendor.MobileCredentialLink}?{Vendor.MobileCredentialKeyLabel}={registration_Key}&visitorAccess={hasVisitorAccessPermission}&serverAddress={uri}";

         var emailhtmlPage = Vendor.MobileCredentialEmail;

         emailhtmlPage = emailhtmlPage.Replace("#credentialEnrollment#", Emails.CredentialEnrollment);
         emailhtmlPage = emailhtmlPage.Replace("#credentialEnrollmentHeadline#", Emails.CredentialEnrollmentHeadline);
         emailhtmlPage = emailhtmlPage.Replace("#manualRegistrationMessage#", Emails.ManualRegistrationMessage);
         emailhtmlPage = emailhtmlPage.Replace("#whatnext#", Emails.WhatsNext);
         emailhtmlPage = emailhtmlPage.Replace("#followSteps#", Emails.FollowTheSteps);
         emailhtmlPage = emailhtmlPage.Replace("#installMessage#", Emails.InstallMessage);
         emailhtmlPage = emailhtmlPage.Replace("#buttonMessage#", Emails.ButtonMessage);
         emailhtmlPage = emailhtmlPage.Replace("#enroll#", Emails.Enroll);
         emailhtmlPage = emailhtmlPage.Replace("#connectWithUs#", Emails.ConnectWithUs);
         emailhtmlPage = emailhtmlPage.Replace("#appname#", Vendor.MobileAppName);
         emailhtmlPage = emailhtmlPage.Replace("#username#", user.DisplayName);
         emailhtmlPage = emailhtmlPage.Replace("#appstorelink#", Vendor.AppStoreLink);
         emailhtmlPage = emailhtmlPage.Replace("#playstorelink#", Vendor.PlayStoreLink);
         // Both #url# and #link# receive this same enrollment link.
         emailhtmlPage = emailhtmlPage.Replace("#url#", pathOnUserDevice);
         // The year is taken from the server's local clock.
         emailhtmlPage = emailhtmlPage.Replace("#year#", DateTime.Now.Year.ToString());
         // The company name is padded with a space on each side before insertion.
         emailhtmlPage = emailhtmlPage.Replace("#companyname#", " " + Vendor.CompanyName + " ");
         emailhtmlPage = emailhtmlPage.Replace("#allRightsReserved#", Emails.AllRightsReserved + " ");
         emailhtmlPage = emailhtmlPage.Replace("#companyaddress#", Vendor.CompanyAddress);
         emailhtmlPage = emailhtmlPage.Replace("#companyphonenumber#", Vendor.CompanyPhoneNumber);
         emailhtmlPage = emailhtmlPage.Replace("#companyemail#", Vendor.CompanyEmail);
         emailhtmlPage = emailhtmlPage.Replace("#companyWebsite#", Vendor.Website);
         emailhtmlPage = emailhtmlPage.Replace("#linkedinlink#", Vendor.linkedinlink);
         emailhtmlPage = emailhtmlPage.Replace("#instagramlink#", Vendor.Instagramlink);
         emailhtmlPage = emailhtmlPage.Replace("#link#", pathOnUserDevice);

         string emailHtmlPath = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images");
         var emailHtmlFiles = new Dictionary<string, string>() {
             { "mail.png", "email" },
             { "website.png", "website" },
             { "linkedin.png", "linkedin" },
             { "Instagram.png", "Instagram" },
             { "App-Store.png", "appStoreImage" },
             { "Google-play.png", "playStoreImage" },
             { "header-mobileApp.jpg", "hcHeader" }, { "logo-footer.png", "logo-footer" }, { "logo.png", "logo" } };
         // Each file is read from the images folder. For example, mail.png gets a fresh message-id
         // content id that replaces "{:email}". A file that fails to attach is logged and skipped,
         // leaving its placeholder in the page, while the others still attach.
         foreach (var file in emailHtmlFiles)
         {
            try
            {
               var emailImage = builder.LinkedResources.Add(Path.Combine(emailHtmlPath, file.Key));
               emailImage.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();

               emailhtmlPage = emailhtmlPage.Replace($"{{:{file.Value}}}", emailImage.ContentId);
            }
            catch (Exception ex)
            {
               _logger.LogError(ex,"Failed to attach image {0} to mobile credential enrollment email", file.Key);
            }
         }

         // Recipient and sender are added without display names.
         message.To.Add(new MailboxAddress("", user.Email));
         message.Subject = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName);
         message.From.Add(new MailboxAddress("", from));

         // The HTML body is set only after all replacements, so the page sent includes the inline
         // image content ids.
         builder.HtmlBody = emailhtmlPage;
         message.Body = builder.ToMessageBody();
         return message;
      }
   }

   }
