/*
 * Handles cardholder support tasks: converting and storing profile photos, choosing PINs that are
 * not near PINs already in use, setting QR payloads, emailing QR credentials and checking
 * lock-vendor credential requests. Photos go through GetImage to become PNG bytes, then
 * HandleImages saves them under fixed names that DeleteUserProfileImages later removes.
 * GenerateRandomPinOnlyPinNumber keeps drawing candidates and passes each to
 * EnsurePinOnlySelectionIsSecure, which rejects exact and nearby matches.
 * EnsurePinIsUniqueForPinOnlyRecords checks only for exact matches. Cards with SiteCode 0 are the
 * PIN-only records that both PIN checks look at, and the QR and vendor helpers change the
 * credential or request objects they are given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Kaba;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.NCE;
using ProtectorNet.Reports;
using ProtectorNet.Storage;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Lockset.Schlage.Common;
using MimeKit;
using QRCoder;
using SkiaSharp;
using System.Security.Cryptography;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    using ProtectorNet.WebServices;
    using ProtectorNet.Kaba.Enums;

    /// <summary>
    /// User Operations
    /// </summary>
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Sets QRPayload in place on every QRCode credential in the list, using the encoder from
        /// the customer's QR settings.
        /// </summary>
        private static async Task ApplyQRPayload(MainDatabaseContext db, IAdminSession session, IEnumerable<CredentialInfo> credentials)
        {
            var qrCredentials = credentials?
                .Where(e => e != null && e.Type == CredentialType.QRCode)
                .ToList();

            // Returning here means the settings query is never run when there is no QR credential,
            // including when the list is null.
            if (qrCredentials == null || qrCredentials.Count == 0) return;

            // The settings are loaded once and shared by all credentials in the batch, so every
            // payload uses the same encoder.
            var qrSettings = await db.GetQRSettings(session.CustomerId);
            var encoder = qrSettings.Encoder;

            foreach (var credential in qrCredentials)
            {
                var encoded = QRCredentialEncoder.Encode(
                    encoder, credential.SiteCode, credential.CardNumber);
                credential.QRPayload = encoded.Payload;
            }
        }

        /// <summary>
        /// The single-credential form wraps its argument in an array. A null credential is dropped
        /// by the filter and nothing happens.
        /// </summary>
        private static Task ApplyQRPayload(MainDatabaseContext db, IAdminSession session, CredentialInfo credential)
            => ApplyQRPayload(db, session, new[] { credential });

        /// <summary>
        /// Removes the three photo slots that HandleImages writes: userId.png for the cardholder
        /// and userId-1.png and userId-2.png for the accessories, all under the tenant's and user's
        /// folder.
        /// </summary>
        private async Task DeleteUserProfileImages(Guid tenantId, IAdminSession session, int userId)
        {
            await _fileStorage.DeleteFileAsync($"Uploads/UserProfilePictures/{tenantId}/{userId}/{userId.ToString()}" + ".png",
                session, UploadType.UserProfilePicture, userId + ".png");

            await _fileStorage.DeleteFileAsync($"Uploads/UserProfilePictures/{tenantId}/{userId}/{userId.ToString()}" + "-1.png",
                session, UploadType.UserProfilePicture, userId + "-1.png");

            await _fileStorage.DeleteFileAsync($"Uploads/UserProfilePictures/{tenantId}/{userId}/{userId.ToString()}" + "-2.png",
                session, UploadType.UserProfilePicture, userId + "-2.png");

        }

        /// <summary>
        /// Turns a data-URL style string into PNG bytes. Whatever the upload format, the image is
        /// decoded and then encoded again as PNG.
        /// </summary>
        private byte[] GetImage(string data)
        {
            // The 7 added below is the length of "base64,", so decoding starts just after the
            // marker.
            var indexOfBase = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);

            var rawImage = Convert.FromBase64String(data[(indexOfBase + 7)..]);

            // The limit counts a megabyte as 1,000,000 bytes and is checked on the decoded bytes
            // before decoding. For example, a limit of 5 allows 5,000,000 bytes.
            if (rawImage.Length > (_uiOptions.MaxUserProfileSizeInMB * 1000000))
                throw new InvalidOperationException($"Image Exceeds {_uiOptions.MaxUserProfileSizeInMB}MB");

            using var userProfileBitmap = UploadHelper.DecodeImage(rawImage);

            return UploadHelper.EncodePng(userProfileBitmap);
        }
        /// <summary>
        /// Saves whichever images are non-null under the user's id. It returns the path of the last
        /// image saved, in the order cardholder, accessory, second accessory, or an empty string if
        /// none was given.
        /// </summary>
        private async Task<string> HandleImages(IAdminSession session, int userid,
           byte[] cardHolderImage, byte[] accessoryImage, byte[] accessory2Image)
        {
            var filePath = "";
            
            if (cardHolderImage != null)
            {
                filePath = await _fileStorage.SaveFileAsync(cardHolderImage, session, userid.ToString(),
                    UploadType.UserProfilePicture, userid.ToString() + ".png");
            }


            if (accessoryImage != null)
            {
                filePath = await _fileStorage.SaveFileAsync(accessoryImage, session, userid.ToString(),
                    UploadType.UserProfilePicture, userid.ToString() + "-1.png");
            }

            if (accessory2Image != null)
            {
                filePath = await _fileStorage.SaveFileAsync(accessory2Image, session, userid.ToString(),
                    UploadType.UserProfilePicture, userid.ToString() + "-2.png");
            }

            return filePath;
        }

        /// <summary>
        /// Returns a PIN with exactly PINGenerationLength digits that also passes the nearby-PIN
        /// check. It returns 0 after 1000 rejected candidates, so callers must treat 0 as failure.
        /// </summary>
        private async Task<int> GenerateRandomPinOnlyPinNumber(MainDatabaseContext db, User user, IAdminSession session)
        {
            // With a length of 6, min is 100000 and max is 999999.
            var min = (int)Math.Pow(10, _authenticationOptions.PINGenerationLength - 1);
            var max = (int)Math.Pow(10, _authenticationOptions.PINGenerationLength) - 1;

            for (var i = 0; i < 1000; i++)
            {
                var pin = (int)await _databaseOperations.QueryUnusedPin(db.Database.GetDbConnection(), min, max);

                // Each candidate is rejected when it, or any PIN near it, is already held by a
                // PIN-only card, unless the customer allows duplicate PINs.
                var result = await EnsurePinOnlySelectionIsSecure(db, user, session, pin);

                if (result == ValidationResult.Success)
                    return pin;
            }

            return 0; // Fails to find the a random pin among 1000 tries.
        }

        /// <summary>
        /// RandomNumberGenerator.GetInt32 excludes its upper bound, so the value falls between 1
        /// and 999999998. No database check is made.
        /// </summary>
        private async Task<int> GenerateRandomCardAndPinPinNumber()
        {
            // Generate 32 bit number.
            return RandomNumberGenerator.GetInt32(1, 999999999);

        }


        /// <summary>
        /// Builds and sends the QR-code email. The QR image is attached, and the HTML template has
        /// its branding placeholders filled in and its image tokens linked to embedded resources.
        /// </summary>
        private async Task EmailQRCode(EmailConfig.EmailConfig emailConfig, string cardNumber, string sender, string receiver)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // The QR code encodes the card number as text, with error-correction level Q.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(cardNumber, QRCodeGenerator.ECCLevel.Q, false, false, QRCodeGenerator.EciMode.Default);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);

            // GetGraphic(20, ...) draws each QR module as 20 pixels and returns PNG bytes.
            using var qrCodeBuffer = new MemoryStream(qrCode.GetGraphic(20, true));


            var message = new MimeMessage
            {
                Subject = Lang.Emails.QRCodeSubject
            };
            message.From.Add(new MailboxAddress("", emailConfig.ReplyAddress));
            message.To.Add(new MailboxAddress("", receiver));

            var builder = new BodyBuilder();
            //load email template from file
            var templatePath = System.IO.Path.Combine(_pathLocator.HcKeyEmailAssetPath, "templates", "qrcode.html");


            // The template is read from HcKeyEmailAssetPath/templates/qrcode.html on every call.
            // It throws if the file is missing.
            var emailBody = await System.IO.File.ReadAllTextAsync(templatePath);
            emailBody = emailBody.Replace("#appname#", Lang.Vendor.ProductName);
            // The year comes from the server's local clock.
            emailBody = emailBody.Replace("#year#", DateTime.Now.Year.ToString());
            emailBody = emailBody.Replace("#companyname#", " " + Lang.Vendor.CompanyName + " ");
            emailBody = emailBody.Replace("#allRightsReserved#", Lang.Emails.AllRightsReserved + " ");
            emailBody = emailBody.Replace("#companyaddress#", Lang.Vendor.CompanyAddress);
            emailBody = emailBody.Replace("#companyphonenumber#", Lang.Vendor.CompanyPhoneNumber);
            emailBody = emailBody.Replace("#companyemail#", Lang.Vendor.CompanyEmail);
            emailBody = emailBody.Replace("#companyWebsite#", Lang.Vendor.Website);
            emailBody = emailBody.Replace("#linkedinlink#", Lang.Vendor.linkedinlink);
            emailBody = emailBody.Replace("#instagramlink#", Lang.Vendor.Instagramlink);

            // The QR image is attached as a file with the fixed content id "qrcode", separate from
            // the linked images below.
            builder.Attachments.Add(new MimePart("image", "png")
            {
                Content = new MimeContent(qrCodeBuffer, ContentEncoding.Default),

                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = "qrcode.png",
                ContentId = "qrcode"
            });
            // Each key is an image file under the images folder, and each value is the name of its
            // token in the template, written as "{:value}".
            var attachments = new Dictionary<string, string>
            {
                {"header-QRcode.jpg", "hcHeader"},
                {"instagram.png", "Instagram"},
                {"linkedin.png", "linkedin"},
                {"mail.png", "email"},
                {"website.png", "website"},
                {"logo.png", "logo"},
                {"logo-footer.png", "logo-footer"}
            };
            

            foreach (var attachment in attachments)
            {
                var attachmentPath = System.IO.Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images", attachment.Key);

                var image = builder.LinkedResources.Add(attachmentPath);

                // Each linked image gets a newly generated content id, and the matching token in
                // the body is replaced with it. This must happen before HtmlBody is assigned
                // below, or the body would keep the raw tokens.
                image.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();

                emailBody = emailBody.Replace("{:" + attachment.Value + "}", image.ContentId);
            }

            builder.HtmlBody = emailBody;
          

       
            message.Body = builder.ToMessageBody();

            await emailConfig.SendEmail(message);
        }


        /// <summary>
        /// Works out which credential kind the request holds and checks or fills in its fields in
        /// place. On failure it returns with only ErrorMessage set.
        /// </summary>
        private AddKabaCredentialResponse HandleKabaCredentialValidation(AddCredentialRequest request, Guid tenantId, User user)
        {
            var response = new AddKabaCredentialResponse();

            // The mobile path is chosen when the type is KabaMobile with an empty mobile string,
            // or whenever the mobile string is non-empty. Otherwise a request with no PIN is a
            // card, and one with a PIN is a PIN credential.
            switch ((request.CredentialType == CredentialType.KabaMobileCredential && request.KabaMobileCredential == "")
                    || !string.IsNullOrEmpty(request.KabaMobileCredential)
                ? KabaFunctions.MOBILE
                : !request.PinNumber.HasValue
                    ? KabaFunctions.RFID
                    : KabaFunctions.CODE)
            {
                case KabaFunctions.RFID:

                    // KabaCredentialRFID must be non-null in this branch and exactly 8 characters
                    // long.
                    if (request.KabaCredentialRFID.Length != 8)
                    {
                        response.ErrorMessage = "Dormakaba Card Credential must be 8 digits";
                        return response;
                    }

                    // The RFID is read as hexadecimal, so "0000001A" becomes card number 26. Eight
                    // hex digits always fit in a uint, and non-hex characters are rejected.
                    try
                    {
                        request.CardNumber = (uint)Convert.ToInt64(request.KabaCredentialRFID, 16);
                    }
                    catch (FormatException)
                    {
                        response.ErrorMessage = "Dormakaba Card Credential must be 8 hexadecimal digits";
                        return response;
                    }
                    request.SiteCode = 80; //hardcoded For kaba cards because no site code, it uses custom formatting
                    break;
                case KabaFunctions.CODE:
                    // The check counts the digits of the number, so only values from 100000 to
                    // 999999 pass. A PIN such as 012345 arrives as 12345 and is rejected.
                    if (request.PinNumber.ToString().Length != 6)
                    {
                        response.ErrorMessage = "Dormakaba Pin Credential must be 6 digits";
                        return response;
                    }
                    
                    break;
                case KabaFunctions.MOBILE:
                    // For mobile credentials the credential string becomes the name, and card
                    // number and site code are set to fixed values.
                    request.Name = request.KabaMobileCredential;
                    request.CardNumber = 0;
                    request.SiteCode = 1;
                    // validate request.KabaCredentialRFID, no validation required, only need access to admin activity logging, and encoding
                    // any other functionality will be done by kaba configurator
                    break;
                // This branch is never reached, because the selection above always yields one of
                // the three cases.
                default:
                    break;
            }

            return response;
        }
     

        /// <summary>
        /// Holds the validation outcome of adding a card together with the card. Card is null
        /// unless one is given.
        /// </summary>
        public class AddCardForUserResult
        {
            public AddCardForUserResult(ValidationResult validationResult, Card card = null)
            {
                ValidationResult = validationResult;
                Card = card;
            }

            public ValidationResult ValidationResult { get; }

            public Card Card { get; }
        }

        /// <summary>
        /// Same pairing as AddCardForUserResult, for mobile credentials.
        /// </summary>
        public class AddMobileCredForUserResult
        {
            public AddMobileCredForUserResult(ValidationResult validationResult, Card card = null)
            {
                ValidationResult = validationResult;
                Card = card;
            }

            public ValidationResult ValidationResult { get; }

            public Card Card { get; }
        }

        /// <summary>
        /// Rejects a PIN only when a live PIN-only card with the same number exists. Unlike
        /// EnsurePinOnlySelectionIsSecure, it does not check nearby PINs or the customer's
        /// AllowDuplicatePINs setting.
        /// </summary>
        private async Task<ValidationResult> EnsurePinIsUniqueForPinOnlyRecords(MainDatabaseContext db, User user, IAdminSession session, int pinNumber)
        {
            if (_authenticationOptions.UniquePINByPartition)
            {
                // This runs if UniquePINByPartition=true
                // Will pull Partitions attached to the user, check if its already in use
                var userPartitions = user.Partitions.Select(e => e.PartitionId);

                // The matching cards are loaded with their users' partitions, then filtered in
                // memory. A clash counts only if the card's user shares at least one partition
                // with this user, and cards without a user are ignored.
                var existingPIN = (await db.Cards.Where(e =>
                    e.CustomerId == session.CustomerId &&
                    e.DeletedOn == null &&
                    e.SiteCode == 0 &&
                    e.PinNumber == pinNumber).Include(a => a.User)
                    .ThenInclude(a => a.Partitions).ToListAsync()).Any(e =>
                        e.User != null &&
                        e.User.Partitions.Select(f => f.PartitionId).Any(f => userPartitions.Contains(f)));

                if (existingPIN)
                    return new ValidationResult(Lang.Validation.PINNotAvailable, new[] { nameof(AddCredentialRequest.PinNumber) });
            }
            else
            {
                // This runs if UniquePINByPartition=false 
                if (await db.Cards.AnyAsync(a =>
                    a.CustomerId == session.CustomerId && a.DeletedOn == null && a.SiteCode == 0 && a.UserId != null && a.PinNumber == pinNumber))
                    return new ValidationResult(Lang.Validation.PINNotAvailable, new[] { nameof(AddCredentialRequest.PinNumber) });
            }

            return ValidationResult.Success;
        }



        //One Way PIN selection, prevents CardXChip PINS. Distro Desktop selects off their own algorithim
        // but for future API reliance, this also returns a validation error for CardXChip PIN selection
        private async Task<ValidationResult> EnsurePinOnlySelectionIsSecure(MainDatabaseContext db, User user, IAdminSession session, int pinNumber)
        {
            // Builds a list of PINs too close to the candidate, then refuses the candidate if it
            // or any listed PIN is held by a live PIN-only card.
            var excludePins = new List<int>();
            var offsetProtection = 3;
            // Each key is a digit and its list holds the amounts to add to that digit. Every
            // result stays in the range 0 to 9, so replacing a digit never changes the PIN's
            // length.
            var guardDefinitions = new Dictionary<int, List<int>>
                    {
                        { 1, new List<int> { 1, +3 } },
                        { 2, new List<int> { -1, +1, +3 } },
                        { 3, new List<int> { -1, +3 } },
                        { 4, new List<int> { +1, -3, +3 } },
                        { 5, new List<int> { +1, -3, +3, -1 } },
                        { 6, new List<int> { -3, +3, -1 } },
                        { 7, new List<int> { -3, -1 } },
                        { 8, new List<int> { -3, -1, +1 } },
                        { 9, new List<int> { -3, -1 } },
                        { 0, new List<int> { +8 } }
                    };

            // The PIN is padded to at least three digits, so 5 becomes "005".
            var pinString = pinNumber.ToString("D3");

            // This adds every PIN within 3 of the candidate. For 123 that is 120, 121, 122, 124,
            // 125 and 126.
            for (var i = offsetProtection * -1; i <= offsetProtection; i++)
                if (i != 0) excludePins.Add(i + pinNumber);


            // Each digit is replaced in turn by itself plus each of its guard values. For "123"
            // the first digit gives 223 and 423, the second gives 113, 133 and 153, and the third
            // gives 122 and 126.
            for (var i = 0; i < pinString.Length; i++)
            {
                var val = Convert.ToInt16(pinString[i].ToString());
                foreach (var guard in guardDefinitions[val])
                    excludePins.Add(Convert.ToInt32(pinString.Remove(i, 1).Insert(i, (val + guard).ToString())));
            }


            // When the customer allows duplicate PINs, every check is skipped and even an exact
            // match passes.
            var allowDuplicatePINs = await db.Customers.Where(a => a.Id == session.CustomerId).Select(a => a.AllowDuplicatePINs).FirstAsync();

            if (!allowDuplicatePINs)
            {
                if (_authenticationOptions.UniquePINByPartition)
                {
                    // This runs if UniquePINByPartition=true
                    // Will pull Partitions attached to the user, check if its already in use
                    var userPartitions = user.Partitions.Select(e => e.PartitionId);

                    // As in the exact-match check, cards are loaded and then filtered in memory by
                    // shared partition, but here a nearby PIN also counts as a clash.
                    var existingPIN = (await db.Cards.Where(e =>
                        e.CustomerId == session.CustomerId &&
                        e.DeletedOn == null &&
                        e.SiteCode == 0 &&
                        (excludePins.Contains(e.PinNumber) || e.PinNumber == pinNumber)).Include(a => a.User)
                        .ThenInclude(a => a.Partitions).ToListAsync()).Any(e =>
                            e.User != null &&
                            e.User.Partitions.Select(f => f.PartitionId).Any(f => userPartitions.Contains(f)));

                    if (existingPIN)
                        return new ValidationResult(Lang.Validation.PINNotAvailable, new[] { nameof(AddCredentialRequest.PinNumber) });
                }
                else
                {
                    // This runs if UniquePINByPartition=false 
                    if (db.Cards.Any(a =>
                        a.CustomerId == session.CustomerId && a.DeletedOn == null && a.SiteCode == 0 && a.UserId != null &&
                        (excludePins.Contains(a.PinNumber) || a.PinNumber == pinNumber)))
                        return new ValidationResult(Lang.Validation.PINNotAvailable, new[] { nameof(AddCredentialRequest.PinNumber) });
                }
            }
            return ValidationResult.Success;
        }
    }
}
